using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TalviMex.Control;
using TalviMex.Manager;
using Xunit;

namespace TalviMex.Tests
{
    /// <summary>
    /// A worksheet (CanvasControl) docked in a shown form for each test, fed through
    /// CanvasControl.Insert, its single command entry, as its keyboard handling feeds it.
    /// </summary>
    public abstract class WorksheetTestBase : IDisposable
    {
        readonly Form form;
        protected readonly CanvasControl canvas;

        protected WorksheetTestBase()
        {
            Started.Ensure();
            form = new Form();
            canvas = new CanvasControl();
            form.ClientSize = new Size(800, 600);
            canvas.Dock = DockStyle.Fill;
            form.Controls.Add(canvas);
            form.Show();
        }

        public virtual void Dispose()
        {
            form.Dispose();
        }

        protected void Type(params string[] keys)
        {
            Type(canvas, keys);
        }

        /// <summary>
        /// Each key as OnKeyPress hands it on; between keys, waits until the evaluation thread and
        /// any smooth move have ended (a recalculation asked for meanwhile would be dropped),
        /// pumping messages, since the thread reports to the canvas through Invoke.
        /// </summary>
        internal static void Type(CanvasControl canvas, params string[] keys)
        {
            foreach (string key in keys)
            {
                canvas.Insert(key);
                Settle(canvas);
            }
        }

        /// <summary>Pumps messages until the evaluation and the smooth move have ended.</summary>
        internal static void Settle(CanvasControl canvas)
        {
            DateTime until = DateTime.Now.AddSeconds(30);
            do
            {
                Application.DoEvents();
                Thread.Sleep(10);
                Assert.True(DateTime.Now < until, "evaluation did not end");
            } while (canvas.IsEvalutionInProgress || !CommonControl.ReadyToChangeLocation());
        }

        protected MathControl Region(int index)
        {
            return Assert.IsType<MathControl>(canvas.CanvasControls[index]);
        }

        internal static string Text(Term[] terms)
        {
            return string.Join(" ", terms.Select(t => t.Text));
        }

        /// <summary>The right side of the region's "=" (or of the sign given): its result.</summary>
        internal static string Result(MathControl region, string sign = "=")
        {
            int i = Manager.Expression.IndexOf(region.Terms, new[] { new Term(sign, TermType.Operator, 2) });
            Assert.NotEqual(-1, i);
            return Text(Manager.Expression.Localizer(region.Terms, i)[1]);
        }
    }
}
