/*
 * Lists the kinds of mouse action: Rotate, Scroll and Scale.
 */
namespace TalviMex.Control
{
    public enum MouseEventType
    {
        Rotate,
        Scroll,
        Scale
    }
}
