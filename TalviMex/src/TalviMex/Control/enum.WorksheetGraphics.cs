/*
 * Callback signature whose handler must assign the out Graphics before returning, given a Bitmap.
 */
using System.Windows.Forms;
using System.Drawing;

namespace TalviMex.Control
{
    public delegate void WorksheetGraphicsEventHandler(out Graphics g, Bitmap bmp);
}
