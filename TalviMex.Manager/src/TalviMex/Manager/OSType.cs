namespace TalviMex.Manager
{
    /// <summary>
    /// Defines OS type enum
    /// </summary>
    public enum OSType
    {
        /// <summary>
        /// Undefined
        /// </summary>
        NotDefined,
        /// <summary>
        /// Windows
        /// </summary>
        Windows,
        /// <summary>
        /// Linux
        /// </summary>
        Linux
    }
}
