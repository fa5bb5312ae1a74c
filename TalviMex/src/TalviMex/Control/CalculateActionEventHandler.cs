/*
 * Declares a callback taking a CalculateType and the sending CommonControl.
 */
namespace TalviMex.Control {
    internal delegate void CalculateActionEventHandler(CalculateType e, CommonControl sender);
}
