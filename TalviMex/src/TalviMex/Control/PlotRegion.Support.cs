using System.Drawing;
using TalviMex.Manager;

namespace TalviMex.Control
{
    /// <summary>Which sides of the plot a drag of a resize handle changes.</summary>
    public enum ResizeType
    {
        None,
        X,
        Y,
        XY
    }

    /// <summary>Indexes into the brush array of a region (CommonControl.brush).</summary>
    internal static class ColorScheme
    {
        /// <summary>The brush of the region's text colour.</summary>
        public const int TextMath = 0;
    }

    /// <summary>Texts that stand for an empty formula.</summary>
    internal static class DefaultTexts
    {
        /// <summary>The placeholder term of an empty formula.</summary>
        public const string Placeholder = "#";
    }

    /// <summary>The variables that a plot formula is drawn over.</summary>
    internal static class Variables
    {
        /// <summary>The horizontal variable of a plot.</summary>
        public static readonly Term variable_x = new Term("x", TermType.Operand, 0);
        /// <summary>The second horizontal variable of a 3D plot.</summary>
        public static readonly Term variable_y = new Term("y", TermType.Operand, 0);
        /// <summary>The variable whose trailing use makes a plot of two curves.</summary>
        public static readonly Term variable_i = new Term("i", TermType.Operand, 0);
        /// <summary>The variable whose trailing use makes a plot of two curves.</summary>
        public static readonly Term variable_j = new Term("j", TermType.Operand, 0);
    }

    /// <summary>A labelled point of a 2D plot: a text drawn at the point, at an angle, in a colour.</summary>
    internal class PlotTextPoint : Vertex2D
    {
        public string text;
        public float textAngle;
        public Color textColor = Color.Black;

        public PlotTextPoint(double x, double y, string text)
            : base(x, y)
        {
            this.text = text;
        }
    }
}
