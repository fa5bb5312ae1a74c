using System;

namespace TalviMex.Manager
{
    /// <summary>
    /// Information about an assembly: the program itself, a plugin or a dependency of either.
    /// </summary>
    public class AssemblyInfo
    {
        public AssemblyInfo(string title, Version version, Guid publicGuid)
            : this(title, string.Empty, string.Empty, version, publicGuid) { }

        public AssemblyInfo(string title, string description, string company, Version version, Guid publicGuid)
        {
            Title = title; Description = description; Company = company; Version = version; PublicGuid = publicGuid;
        }

        public string Title { get; private set; }
        public string Description { get; private set; }
        public string Company { get; private set; }
        public Version Version { get; private set; }
        /// <summary>
        /// The GUID under which others declare their dependency on this assembly.
        /// </summary>
        public Guid PublicGuid { get; private set; }

        public override string ToString()
        {
            return Title + " " + Version;
        }
    }
}
