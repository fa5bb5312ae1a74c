/*
 * Callback with a control and a bool; SetEvaluation_onShowResult has this shape.
 */
namespace TalviMex.Control {
    public delegate void ControlEvaluationStateEventHandler(CommonControl sender, bool state);
}
