/*
 * Callback signature that passes only the RegionBase raising the notification.
 */
using System.Windows.Forms;
using TalviMex.Manager;

namespace TalviMex.Control
{
    public delegate void RegionEventHandler(RegionBase sender);
}
