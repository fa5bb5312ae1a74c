namespace TalviMex.Manager
{
    /// <summary>
    /// Describes one argument of a function.
    /// </summary>
    public class ArgumentInfo
    {
        public ArgumentInfo(ArgumentSections section) { this.section = section; }

        private ArgumentSections section;

        public override string ToString() { return section.ToString(); }
    }
}
