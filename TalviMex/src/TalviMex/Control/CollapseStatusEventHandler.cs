/*
 * Declares a callback carrying the sending CommonControl and its collapsed flag.
 */
namespace TalviMex.Control {
    internal delegate void CollapseStatusEventHandler(CommonControl sender, bool collapsed);
}
