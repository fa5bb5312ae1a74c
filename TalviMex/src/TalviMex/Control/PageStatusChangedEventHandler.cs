/*
 * Callback carrying the sending CanvasControl and its new CanvasStatus.
 */
namespace TalviMex.Control {
    public delegate void PageStatusChangedEventHandler(CanvasControl sender, CanvasStatus status);
}
