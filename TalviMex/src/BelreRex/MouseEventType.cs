/*
 * Lists three mouse interaction modes: rotate, scroll and scale.
 */
namespace BelreRex
{
    using System.Windows.Forms;
	using torronex;
    public enum MouseEventType
    {
        Rotate,
        Scroll,
        Scale
    }
}
