using System;
using TalviMex.Manager;

namespace TalviMex.Control
{
    internal delegate void CalculationErrorEvalEventHandler(Exception e, RegionBase sender, Term[] ei, TalviMex.Math.Store store, CalculateType value);

    internal delegate void CalculationErrorEventHandler(string text, RegionBase sender, bool isNew);

    internal delegate void CalculationResultEvalEventHandler(RegionBase sender, Term[] ei, Term[] tstr2, CalculateType value);

    internal delegate void ErrorProviderEventHandler(Exception e, int position, Term value, RegionEvaluable sender);

    internal delegate void EvaluationEventHandler(string action);
}
