/*
 * Callback signature pairing a RegionBase with a text message about it.
 */
using System.Windows.Forms;
using TalviMex.Manager;

namespace TalviMex.Control
{
    public delegate void StatusEventHandler(RegionBase region, string message);
}
