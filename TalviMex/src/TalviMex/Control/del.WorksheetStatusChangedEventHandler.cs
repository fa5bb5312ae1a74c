/*
 * Callback signatures for worksheet status changes and for region changes described by a history
 * step kind and a string value.
 */
using System.Windows.Forms;
using TalviMex.Manager;

namespace TalviMex.Control
{
    public delegate void WorksheetStatusChangedEventHandler(Worksheet sender, WorksheetStatus status);

    public delegate void WorksheetChangeEventHandler(RegionBase sender, HistoryStepType type, string value);
}
