using System;
using TalviMex.Manager;

namespace TalviMex.Math.Numeric
{
	/// <summary>
	/// A name met during numeric evaluation has no definition. The inner exception's message holds
	/// the index of its term.
	/// </summary>
	public class VariableNotDefinedException : EvaluationException
	{
		/// <summary>The name that is not defined.</summary>
		public string Variable;

		public VariableNotDefinedException(string variable, Exception innerException) : base(Errors.UnresolvedVariable, innerException)
		{
			Variable = variable;
		}
	}
}
