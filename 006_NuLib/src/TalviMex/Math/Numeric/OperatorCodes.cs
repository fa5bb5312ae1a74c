using System.Collections.Generic;

namespace TalviMex.Math.Numeric
{
	/// <summary>
	/// Operator tables of Expression, built on first use: af maps a unary operator's text to its code,
	/// ag a binary operator's text to its code.
	/// </summary>
	internal static class OperatorCodes
	{
		internal static Dictionary<string, int> af;
		internal static Dictionary<string, int> ag;
	}
}
