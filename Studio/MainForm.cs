using System.Drawing;
using System.Windows.Forms;
using TalviMex.Control;
using TalviMex.Manager;

namespace TalviMex
{
    /// <summary>
    /// The main window: the worksheet fills it.
    /// </summary>
    class MainForm : Form
    {
        readonly CanvasControl canvas = new CanvasControl();

        public MainForm()
        {
            Text = GlobalParams.Info.Title;
            ClientSize = new Size(800, 600);
            canvas.Dock = DockStyle.Fill;
            Controls.Add(canvas);
            // The worksheet scrolls through its own OnMouseWheel, which is not the Control override.
            MouseWheel += (sender, e) => canvas.OnMouseWheel(canvas.PointToClient(PointToScreen(e.Location)), e.Delta);
            Shown += (sender, e) => canvas.Focus();
        }
    }
}
