using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TalviMex.Control;
using TalviMex.Manager;
using Xunit;

namespace TalviMex.Tests
{
    /// <summary>
    /// Regions as a whole: selecting, moving, aligning, duplicating and deleting them, their
    /// formatting, undo and redo of those steps, and the clipboard. Keys and commands go through
    /// CanvasControl.Insert as its keyboard handling sends them; the mouse through its own mouse
    /// handlers, as the window calls them.
    /// </summary>
    public class EditingJobTests : WorksheetTestBase
    {
        public override void Dispose()
        {
            GlobalParams.IsCtrlKeyPressed = false;
            base.Dispose();
        }

        /// <summary>A left-button press, moves in five steps, and the release.</summary>
        void Drag(Point from, Point to)
        {
            Mouse("OnMouseDown", from);
            for (int i = 1; i <= 5; i++)
                Mouse("OnMouseMove", new Point(from.X + (to.X - from.X) * i / 5, from.Y + (to.Y - from.Y) * i / 5));
            Mouse("OnMouseUp", to);
            // As after a key: until the evaluation and the smooth move have ended.
            Settle(canvas);
        }

        void Mouse(string handler, Point at)
        {
            typeof(CanvasControl).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(canvas, new object[] { new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0) });
            Application.DoEvents();
        }

        /// <summary>Two definitions, one at each clicked place, then a click on empty space.</summary>
        void TwoRegions()
        {
            Type("mouse|60|40", "a", ":", "1", "\r");
            Type("mouse|240|160", "b", ":", "2", "\r");
            Type("mouse|600|500");
            Assert.Equal(2, canvas.CanvasControls.Count);
        }

        static Point Middle(CommonControl region)
        {
            return new Point(region.Location.X + region.Size.Width / 2, region.Location.Y + region.Size.Height / 2);
        }

        [Fact]
        public void RegionsAreSelectedMovedAlignedDuplicatedAndDeleted()
        {
            TwoRegions();
            CommonControl a = canvas.CanvasControls[0], b = canvas.CanvasControls[1];

            // A rectangle dragged over both selects both.
            Drag(new Point(20, 20), new Point(400, 300));
            Assert.True(a.Selected && b.Selected);

            // Dragging one of them moves both by the same grid-snapped step.
            Point aWas = a.Location, bWas = b.Location;
            Drag(Middle(a), new Point(Middle(a).X + 90, Middle(a).Y + 45));
            Assert.NotEqual(aWas, a.Location);
            Assert.Equal(new Size(bWas.X - aWas.X, bWas.Y - aWas.Y), new Size(b.Location.X - a.Location.X, b.Location.Y - a.Location.Y));

            // ALIGNH puts their left edges at one place.
            Type("ALIGNH");
            Assert.Equal(a.Location.X, b.Location.X);
            Assert.True(a.Selected && b.Selected);

            // Dropped with Ctrl held, the selection is duplicated; the copies stay selected.
            GlobalParams.IsCtrlKeyPressed = true;
            Drag(Middle(a), new Point(Middle(a).X + 300, Middle(a).Y));
            GlobalParams.IsCtrlKeyPressed = false;
            Assert.Equal(4, canvas.CanvasControls.Count);
            Assert.Equal(new[] { "a 1 ←", "a 1 ←", "b 2 ←", "b 2 ←" }, canvas.CanvasControls.Select(c => Text(((MathControl)c).Terms)).OrderBy(t => t));
            Assert.False(a.Selected || b.Selected);

            // DELETE removes the selected copies only.
            Type("DELETE");
            Assert.Equal(new[] { a, b }, canvas.CanvasControls);
        }

        /// <summary>
        /// Nothing in the program calls SetSize, SetColor or SetBorder (no key, command or menu
        /// reaches them); this calls them as a host would, on the selection.
        /// </summary>
        [Fact]
        public void SelectedRegionsTakeFontSizeColourAndBorder()
        {
            TwoRegions();
            Type("SELECTALL");
            canvas.SetSize(20);
            canvas.SetColor(Color.Red, 0);
            canvas.SetBorder();
            foreach (CommonControl region in canvas.CanvasControls)
            {
                Assert.Equal(20, region.FontHeight);
                Assert.Equal(Color.Red, region.TextColor);
                Assert.True(region.Border);
            }
        }

        [Fact]
        public void MoveAndDeleteAreUndoneAndRedone()
        {
            TwoRegions();
            CommonControl a = canvas.CanvasControls[0], b = canvas.CanvasControls[1];
            Point aWas = a.Location, bWas = b.Location;

            Type("SELECTALL");
            Drag(Middle(b), new Point(Middle(b).X + 180, Middle(b).Y + 90));
            Point aMoved = canvas.CanvasControls[0].Location;
            Assert.NotEqual(aWas, aMoved);
            Type("UNDO");
            Assert.Equal(new[] { aWas, bWas }, canvas.CanvasControls.Select(c => c.Location));
            Type("REDO");
            Assert.Equal(aMoved, canvas.CanvasControls[0].Location);

            Type("SELECTALL", "DELETE");
            Assert.Empty(canvas.CanvasControls);
            Type("UNDO");
            Assert.Equal(new[] { "a 1 ←", "b 2 ←" }, canvas.CanvasControls.Select(c => Text(((MathControl)c).Terms)));
            Type("REDO");
            Assert.Empty(canvas.CanvasControls);
        }

        [Fact]
        public void RegionsAndOutsideTextAreCopiedCutAndPasted()
        {
            TwoRegions();
            Type("SELECTALL", "COPY", "mouse|60|400", "PASTE");
            Assert.Equal(4, canvas.CanvasControls.Count);
            CommonControl[] pasted = canvas.CanvasControls.Where(c => c.Selected).ToArray();
            Assert.Equal(new[] { "a 1 ←", "b 2 ←" }, pasted.Select(c => Text(((MathControl)c).Terms)));
            Assert.True(pasted.All(c => c.Location.Y >= 400 - canvas.gridSize));

            // CUT takes the pasted (selected) ones away again; PASTE brings them back elsewhere.
            Type("CUT");
            Assert.Equal(2, canvas.CanvasControls.Count);
            Type("mouse|400|40", "PASTE");
            Assert.Equal(4, canvas.CanvasControls.Count);

            // Text from outside: without spaces a formula, otherwise a text region.
            Clipboard.SetText("c:=3");
            Type("mouse|400|400", "PASTE");
            MathControl formula = Assert.IsType<MathControl>(canvas.CanvasControls.Single(c => c.Focused));
            Assert.Equal("c 3 ←", Text(formula.Terms));
            Clipboard.SetText("two words");
            Type("mouse|400|500", "PASTE");
            Assert.Equal("two words", canvas.CanvasControls.OfType<TextControl>().Single().Text);
        }
    }
}
