using System;
using System.Drawing;
using System.Windows.Forms;
using TalviMex.Manager;

namespace TalviMex.Control
{
    /// <summary>Shows the result terms of an evaluated region.</summary>
    public delegate void DisplayEventHandler(RegionEvaluable sender, Term[] terms);

    /// <summary>Reports an error, or the end of the evaluation when e is null, of an evaluated region.</summary>
    public delegate void ProgressEventHandler(Exception e, RegionEvaluable sender);

    /// <summary>Reports that a translatable region has switched its language.</summary>
    public delegate void ChangeLanguageEventHandler(RegionTranslatable sender);

    /// <summary>Asks for the given rectangle of a region to be redrawn.</summary>
    public delegate void NeedReDrawEventHandler(CommonControl sender, Rectangle rectangle);

    /// <summary>Draws a line from (x1, y1) to (x2, y2) with the given pen.</summary>
    public delegate void DrawLineEventHandler(PaintEventArgs e, Pen pen, int x1, int y1, int x2, int y2);

    /// <summary>Asks for the evaluation of a region.</summary>
    public delegate void CalculateForRegion(CalculateType type, CommonControl sender);
}
