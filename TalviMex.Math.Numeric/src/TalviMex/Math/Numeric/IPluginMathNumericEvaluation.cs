using TalviMex.Manager;

namespace TalviMex.Math.Numeric
{
	/// <summary>Provides an extensibility point for plugins in numeric evaluation.</summary>
	public interface IPluginMathNumericEvaluation : IPlugin, IPluginHandleEvaluation
	{
		/// <summary>
		/// Occurs for each term of a numeric evaluation; args are the term's operands, deepest first.
		/// Returns true when the plugin has put the term's value into result.
		/// </summary>
		bool NumericEvaluation(Term value, TNumber[] args, ref TNumber result);
	}
}
