using System.Drawing;
using System.Windows.Forms;

namespace TalviMex.Control
{
    /// <summary>
    /// Dragging on the plot canvas, which PlotControl and PlotRegion hand to it: by METype it
    /// rotates (3D), zooms, or moves the plot, step by step from the last mouse position; a 3D plot
    /// also zooms on a right-button drag. OnMouseUp then asks for a new calculation of a moved 2D
    /// plot (CalculateThePlot).
    /// </summary>
    public partial class Renderer
    {
        public override void OnMouseDown(MouseEventArgs e)
        {
            IsClicked = true;
            LastPosition = new Point(e.X, e.Y);
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            if (!IsClicked)
                return;
            if (PType == PlotType.Plot3D)
            {
                if (METype == MouseEventType.Rotate && e.Button != MouseButtons.Right)
                    Rotate(LastPosition.Y - e.Y, LastPosition.X - e.X, 0);
                else if (METype == MouseEventType.Scale || e.Button == MouseButtons.Right)
                {
                    // Dragging up zooms in by 10% a step, any other move zooms out.
                    if (LastPosition.Y - e.Y > 0)
                        Scale(1.1, 1.1, 1.1);
                    else
                        Scale(0.9, 0.9, 0.9);
                }
                else if (METype == MouseEventType.Scroll)
                    Transpose(-(LastPosition.X - e.X), LastPosition.Y - e.Y, 0);
            }
            else if (PType == PlotType.Plot2D)
            {
                // A 2D plot has no rotation: Rotate moves it as Scroll does.
                if (METype == MouseEventType.Scroll || METype == MouseEventType.Rotate)
                    Transpose(-(LastPosition.X - e.X), LastPosition.Y - e.Y, 0);
                else if (METype == MouseEventType.Scale)
                {
                    if (LastPosition.Y - e.Y > 0)
                        Scale(1.1, 1.1, 0);
                    else
                        Scale(0.9, 0.9, 0);
                }
            }
            LastPosition = new Point(e.X, e.Y);
            Refresh();
            Actualize();
        }

        /// <summary>
        /// The plot region's name for subscribing to the canvas's requests for a new calculation
        /// (CalculateThePlot, raised by OnMouseUp after a 2D plot was moved).
        /// </summary>
        public new void AddCalculateHandler(CalculateForRegion handler)
        {
            CalculateThePlot += new CalculateActionEventHandler(handler);
        }
    }
}
