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
        Smartphone,
        // Names the plot region (002) uses for the desktop and the handheld platform.
        DesignedForWindows = PC,
        DesignedForWindowsMobile = PPC,
        // Name the picture plugin (001) uses for the handheld platform.
        Mobile = PPC,
        // Name the plot plugin (007) uses for the desktop platform.
        Desktop = PC
    }
}
