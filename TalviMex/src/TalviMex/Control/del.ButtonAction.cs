/*
 * Callback signatures for menu button actions, for building a RegionBase from a string, and for
 * notifications about a RegionEvaluable.
 */
using System.Windows.Forms;
using TalviMex.Manager;

namespace TalviMex.Control
{
    public delegate void ButtonAction(MenuButtonArgs args);

    public delegate RegionBase DragAndDropAction(string args);

    public delegate void EvaluateActionEventHandler(RegionEvaluable sender);
}
