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
    /// The worksheet through CanvasControl.Insert, its single command entry, fed as its keyboard
    /// handling feeds it: one Insert per key press, commands by name (UNDO, REDO).
    /// </summary>
    public class WorksheetTests : IDisposable
    {
        readonly Form form;
        readonly CanvasControl canvas;

        public WorksheetTests()
        {
            Started.Ensure();
            form = new Form();
            canvas = new CanvasControl();
            form.ClientSize = new Size(800, 600);
            canvas.Dock = DockStyle.Fill;
            form.Controls.Add(canvas);
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        /// <summary>
        /// Each key as OnKeyPress hands it on; between keys, waits until the evaluation thread and
        /// any smooth move have ended (a recalculation asked for meanwhile would be dropped),
        /// pumping messages, since the thread reports to the canvas through Invoke.
        /// </summary>
        void Type(params string[] keys)
        {
            Type(canvas, keys);
        }

        internal static void Type(CanvasControl canvas, params string[] keys)
        {
            foreach (string key in keys)
            {
                canvas.Insert(key);
                DateTime until = DateTime.Now.AddSeconds(30);
                do
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                    Assert.True(DateTime.Now < until, "evaluation did not end");
                } while (canvas.IsEvalutionInProgress || !CommonControl.ReadyToChangeLocation());
            }
        }

        MathControl Region(int index)
        {
            return Assert.IsType<MathControl>(canvas.CanvasControls[index]);
        }

        internal static string Text(Term[] terms)
        {
            return string.Join(" ", terms.Select(t => t.Text));
        }

        /// <summary>The right side of the region's "=": its result.</summary>
        internal static string Result(MathControl region)
        {
            int sign = Manager.Expression.IndexOf(region.Terms, new[] { new Term("=", TermType.Operator, 2) });
            Assert.NotEqual(-1, sign);
            return Text(Manager.Expression.Localizer(region.Terms, sign)[1]);
        }

        [Fact]
        public void DefinitionFeedsTheRegionBelow()
        {
            // x:=5, Enter (leaves the region), Down (one cell lower), x=
            Type("x", ":", "5", "\r", "DOWN", "x", "=");
            Assert.Equal(2, canvas.CanvasControls.Count);
            Assert.Equal("x 5 ←", Text(Region(0).Terms));
            Assert.True(Region(1).Location.Y >= Region(0).Bottom);
            Assert.Equal("5", Result(Region(1)));
            Assert.Equal("", Region(1).ErrorText);
        }

        [Fact]
        public void UndefinedVariableErrorReachesTheRegion()
        {
            Type("y", "=");
            MathControl region = Region(0);
            Assert.Equal(Errors.UnresolvedVariable, region.errorId);
            Assert.Equal(EvaluationException.GetErrorText(Errors.UnresolvedVariable), region.ErrorText);
            Assert.NotEqual("", region.ErrorText);
            // the term marked is y
            Assert.Equal(0, region.error);
            Assert.Equal("#", Result(region));
        }

        [Fact]
        public void UndoAndRedoAnInsertion()
        {
            Type("2", "+", "3", "\r");
            Assert.Equal("2 3 +", Text(Region(0).Terms));

            Type("UNDO");
            Assert.Equal("2 # +", Text(Region(0).Terms));
            Type("REDO");
            Assert.Equal("2 3 +", Text(Region(0).Terms));

            // Undone step by step, the region itself goes; redone, it comes back whole.
            for (int i = 0; i < 10 && canvas.CanvasControls.Count > 0; i++)
                Type("UNDO");
            Assert.Empty(canvas.CanvasControls);
            for (int i = 0; i < 10; i++)
                Type("REDO");
            Assert.Equal("2 3 +", Text(Region(0).Terms));
        }
    }
}
