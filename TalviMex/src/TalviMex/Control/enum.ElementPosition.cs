namespace TalviMex.Control
{
    /// <summary>Position of control icons.</summary>
    public enum ElementPosition : int
    {
        /// <summary>
        /// Bit flags, so Top and Right can be combined.
        /// </summary>
        Top         = (1 << 0),
        Right       = (1 << 1),
    }
}
