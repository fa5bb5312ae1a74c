namespace TalviMex.Manager
{
    /// <summary>
    /// Defines term type enum
    /// </summary>
    public enum TermType : byte
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0,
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
        Bracket,
        /// <summary>
        /// Marks the place of a function's argument in a built-in template
        /// </summary>
        ArgumentIndicator,
        // Older names that the worksheet controls (002) use for the same four kinds:
        // numbers, names and texts are operands, "(" is a bracket, signs are operators.
        Number = Operand,
        Numeral = Operand,
        Variable = Operand,
        Identifier = Operand,
        Word = Operand,
        Constant = Operand,
        Text = Operand,
        OpenPar = Bracket,
        DelimetrTerm = Operator,
        Sign = Operator,
        Punctuator = Operator,
        CommonFunction = Function,
        // Names the symbolic part (009) uses for the same kinds.
        Operation = Operator,
        FunctionOrOperator = Operator,
        Brackets = Bracket,
        // Name the evaluator (002 Decision) uses for signs such as the definition arrow.
        Symbol = Operator,
        // Name the worksheet file plugin (008) uses for a term whose kind is not stated.
        Undefined = Unknown
    }
}
