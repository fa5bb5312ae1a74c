namespace TalviMex.Manager
{
    /// <summary>
    /// Defines platform type enum
    /// </summary>
    public enum PlatformType
    {
         /// <summary>
        /// Undefined
        /// </summary>
        NotDefined,
        /// <summary>
        /// Personal computer
        /// </summary>
        PC,
        /// <summary>
        /// Handled personal computer
        /// </summary>
        PPC,
        /// <summary>
        /// Smartphone
        /// </summary>
        Smartphone
    }
}
