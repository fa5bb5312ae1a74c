/*
 * Delegate signatures for reporting calculation errors, kernel messages with a position and term,
 * and evaluation progress.
 */
using System;
using TalviMex.Manager;

namespace TalviMex.Control
{
    internal delegate void CalculationErrorEventHandler(string text, RegionBase sender, bool isNew);

    internal delegate void KernelMessageEventHandler(Exception e, int position, Term value, RegionEvaluable sender);

    internal delegate void EvaluationEventHandler(string action);
}
