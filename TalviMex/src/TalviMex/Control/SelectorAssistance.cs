/*
 * Two small data holders. CustomLine stores a coloured line segment with its stroke width and
 * endpoints. UnReDoWorksheet stores an array of regions with a current index and a history step
 * type as one undo or redo snapshot.
 */
using System;
using System.Resources;
using System.Windows.Forms;
using System.Drawing;
using TalviMex.Drawing;
using TalviMex.Manager;
using System.Drawing.Drawing2D;

namespace TalviMex.Control
{
    internal class CustomLine
    {
        public int stroke;
        public int x1, x2, y1, y2;
        public Color color;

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

    internal class UnReDoWorksheet
    {
        public RegionBase[] Regions
        {
            get;
            set;
        }

        public HistoryStepType Type
        {
            get;
            set;
        }

        public int Current
        {
            get;
            set;
        }

        public UnReDoWorksheet(RegionBase[] regions, int current, HistoryStepType type)
        {
            Regions = regions;
            Current = current;
            Type = type;
        }
    }
}
