using System;
using TalviMex.Manager;

namespace TalviMex.Math
{
    /// <summary>Provides an extensibility point for plugins in the evaluation optimization on low levels.</summary>
    public interface IPluginLowLevelEvaluation : IPlugin, IPluginHandleEvaluation, IDisposable
    {
        /// <summary>Occurs when a evaluation of an expression is proceeding (Low Level).</summary>
        bool ExpressionEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result);
    }
}
