/*
 * Callback signature reporting a rectangle on behalf of a RegionBase sender.
 */
using System.Windows.Forms;
using System.Drawing;
using TalviMex.Manager;

namespace TalviMex.Control
{
    public delegate void PaintEventHandler(RegionBase sender, Rectangle e);
}
