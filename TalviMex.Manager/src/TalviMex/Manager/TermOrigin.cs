namespace TalviMex.Manager
{
    /// <summary>
    /// Defines term origin enum
    /// </summary>
    public enum TermOrigin : byte
    {
        /// <summary> Origin not defined </summary>
        Undefined,
        /// <summary> From base implementation </summary>
        BuiltIn,
        /// <summary> From referenced assembly implementation </summary>
        Plugin,
        /// <summary> Defined by user </summary>
        UserDefined,
        // Names the symbolic part (009) uses for the same origins: what the program itself
        // provides or builds, and the names the user writes.
        Predefined = BuiltIn,
        System = BuiltIn,
        Automatic = BuiltIn,
        Variable = UserDefined,
        // Name the dynamic assistance list (002) uses for what the user defines.
        Local = UserDefined
    }
}
