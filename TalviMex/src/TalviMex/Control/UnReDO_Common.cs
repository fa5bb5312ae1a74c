/*
 * Undo snapshot base: a control's location, text and back colors, font height and border.
 */
using System.Drawing;

namespace TalviMex.Control
{
    public class UnReDO_Common
    {
        public Point Location;
        public System.Drawing.Color TextColor;
        public System.Drawing.Color BackColor;
        public int FontHeight;
        public bool Border;
    }
}
