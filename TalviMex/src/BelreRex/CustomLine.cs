/*
 * Holds a line segment's two endpoints, stroke width and colour; the constructor takes (x1, y1,
 * x2, y2) in that order.
 */
using System.Drawing;

namespace BelreRex
{
    public class CustomLine
    {
        public Color color;
        public int stroke;
        public int x1, x2, y1, y2;

        public CustomLine(Color color, int stroke, int x1, int y1, int x2, int y2)
        {
            this.color = color;
            this.stroke = stroke;
            this.x1 = x1;
            this.y1 = y1;
            this.x2 = x2;
            this.y2 = y2;
        }
    }
}
