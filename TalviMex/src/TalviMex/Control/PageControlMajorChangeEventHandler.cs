/*
 * Callback carrying a CommonControl, an UnReDoType kind and a string value.
 */
namespace TalviMex.Control {
    public delegate void PageControlMajorChangeEventHandler(CommonControl sender, UnReDoType type, string value);
}
