namespace TalviMex.Manager
{
    /// <summary>
    /// Defines optimization type enum
    /// </summary>
    public enum OptimizationType : byte
    {
        /// <summary>
        /// None
        /// </summary>
        None,
        /// <summary>
        /// Symbolic
        /// </summary>
        Symbolic,
        /// <summary>
        /// Numeric
        /// </summary>
        Numeric
    }
}
