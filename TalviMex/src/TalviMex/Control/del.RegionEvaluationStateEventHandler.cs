/*
 * Callback signatures: one with no arguments, and one reporting a region together with a boolean
 * state.
 */
using System.Windows.Forms;
using TalviMex.Manager;

namespace TalviMex.Control
{
    public delegate void SmoothLocationChangedEventHandler();

    public delegate void RegionEvaluationStateEventHandler(RegionBase sender, bool state);
}
