using System;

namespace TalviMex.Manager
{
    /// <summary>
    /// Defines answer type enum
    /// </summary>
    public enum AnswerType
    {
        /// <summary>
        /// All
        /// </summary>
        All,
        /// <summary>
        /// Real
        /// </summary>
        Real,
        /// <summary>
        /// Imaginary
        /// </summary>
        Imaginary,
        /// <summary>
        /// Single
        /// </summary>
        Single,
        /// <summary>
        /// Standart
        /// </summary>
        Standart
    }
}
