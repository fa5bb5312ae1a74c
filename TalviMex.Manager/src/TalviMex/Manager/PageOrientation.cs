namespace TalviMex.Manager
{
    /// <summary>
    /// Defines page orientation enum
    /// </summary>
    public enum PageOrientation
    {
        /// <summary>
        /// Portrait orientation
        /// </summary>
        Portrait,
        /// <summary>
        /// Landscape orientation
        /// </summary>
        Landscape
    }
}
