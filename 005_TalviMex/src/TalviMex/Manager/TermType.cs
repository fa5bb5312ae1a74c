namespace TalviMex.Manager
{
    /// <summary>
    /// Defines term type enum
    /// </summary>
    public enum TermType : byte
    {
        /// <summary>
        /// Operand
        /// </summary>
        Operand = 1,
        /// <summary>
        /// Operator
        /// </summary>
        Operator,
        /// <summary>
        /// Function
        /// </summary>
        Function,
        /// <summary>
        /// Bracket
        /// </summary>
        Bracket
    }
}
