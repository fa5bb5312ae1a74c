namespace TalviMex.Manager
{
    /// <summary> Parentheses </summary>
    public struct Brackets
    {
        /// <summary>
        /// Left Visible
        /// </summary>
        public const string LeftVisible = "(";
        /// <summary>
        /// Right Visible
        /// </summary>
        public const string RightVisible = ")";
        /// <summary>
        /// Left Invisible
        /// </summary>
        public const string LeftInvisible = "{";
        /// <summary>
        /// Right Invisible
        /// </summary>
        public const string RightInvisible = "}";
    }
}
