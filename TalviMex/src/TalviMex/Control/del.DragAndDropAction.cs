/*
 * Callback signature for drawing one line segment with the given pen between two points.
 */
using System.Windows.Forms;

namespace TalviMex.Control
{
    public delegate void NeedToDrawCustomLineEventHandler(PaintEventArgs e, System.Drawing.Pen pen, int x1, int y1, int x2, int y2);
}
