namespace TalviMex.Manager
{
    /// <summary> Special symbols </summary>
    public struct Symbols
    {
        /// <summary> Empty arguments of function </summary>
        public const string EmptyOperand = "#";
        /// <summary> Infinity </summary>
        public const string Infinity = "∞";
        /// <summary> Flag indicates string </summary>
        public const string StringChar = "\"";
        /// <summary> Flag indicates unit </summary>
        public const string UnitChar = "\'";
        /// <summary> Imaginary unit </summary>
        public const string ImaginaryUnit = "i";
        /// <summary> After this part of expression string constants are prohibited </summary>
        public const string AbsoluteChar = "~";
        /// <summary> Definition: the arrow a typed ':' becomes in a math region </summary>
        public const string Assign = "←";
        /// <summary> Bare ':' (the form of a definition the evaluator does not take) </summary>
        public const string RF = ":";
        /// <summary> Division </summary>
        public const string ADiv = "/";
    }
}
