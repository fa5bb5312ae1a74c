namespace TalviMex.Control
{
    /// <summary>Referers of the history steps that every evaluable region records.</summary>
    public static class HistoryRefererCommon
    {
        /// <summary>The evaluable flag of the region changed.</summary>
        public const string Evaluate = "evaluate";

        /// <summary>The optimization of the region changed.</summary>
        public const string Optimization = "optimization";
    }
}
