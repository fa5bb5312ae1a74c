using System.Drawing;
using System.Windows.Forms;
using TalviMex.Manager;

namespace TalviMex
{
    /// <summary>
    /// The main window.
    /// </summary>
    class MainForm : Form
    {
        public MainForm()
        {
            Text = GlobalParams.Info.Title;
            ClientSize = new Size(800, 600);
        }
    }
}
