using System.Collections.Generic;

namespace TalviMex.Math.Numeric
{
	/// <summary>
	/// Operator tables of Expression, built on first use: UnaryOperators maps a unary
	/// operator's text to its code, BinaryOperators a binary operator's text to its code.
	/// </summary>
	internal static class OperatorCodes
	{
		internal static Dictionary<string, int> UnaryOperators;
		internal static Dictionary<string, int> BinaryOperators;
	}
}
