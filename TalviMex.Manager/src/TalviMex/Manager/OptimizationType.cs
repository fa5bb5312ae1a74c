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
        Numeric,
        // Names the worksheet file plugin (008) uses: no optimization, the default one, the least one.
        NoOpt = None,
        AutoOpt = Symbolic,
        MinOpt = Numeric
    }
}
