namespace TalviMex.Manager
{
    /// <summary>
    /// Defines text alignment enum
    /// </summary>
    public enum TextAlignment
    {
        /// <summary> Default </summary>
        Left = 1,
        /// <summary> Center </summary>
        Center,
        /// <summary> Right </summary>
        Right
    }
}
