/*
 * Declares a callback signature that receives only the sending CommonControl.
 */
namespace TalviMex.Control {
    internal delegate void HistoryChangedEventHandler(CommonControl sender);
}
