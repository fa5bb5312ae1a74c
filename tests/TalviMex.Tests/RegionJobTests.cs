using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TalviMex.Control;
using TalviMex.Manager;
using torronex;
using Xunit;

namespace TalviMex.Tests
{
    /// <summary>
    /// Dynamic assistance, text, picture and area regions on the worksheet, through
    /// CanvasControl.Insert and its key handling as the main window's keyboard reaches them.
    /// </summary>
    public class RegionJobTests : WorksheetTestBase
    {
        /// <summary>A key with modifiers, as the canvas's OnKeyDown receives it.</summary>
        void Key(Keys keyData)
        {
            typeof(System.Windows.Forms.Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(canvas, new object[] { new KeyEventArgs(keyData) });
            Settle(canvas);
        }

        T Region<T>(int index) where T : CommonControl
        {
            return Assert.IsType<T>(canvas.CanvasControls[index]);
        }

        [Fact]
        public void CompletionListOffersNamesAndCtrlSpaceTakesTheHighlightedOne()
        {
            Type("r", "a", "t", "e", ":", "5", "\r", "DOWN", "r", "a", "t");
            VariousList list = canvas.Controls.OfType<VariousList>().Single();
            Assert.True(list.Visible);
            string[] names = Enumerable.Range(0, list.Items.Count).Select(i => list.Items[i].Text).ToArray();
            Assert.Contains("rate", names);
            Assert.Contains("tan", names);
            Assert.Contains("km", names);
            Assert.Equal("rate", list.Items[list.SelectedIndex].Text);

            Key(Keys.Control | Keys.Space);
            Assert.False(list.Visible);
            Type("=");
            Assert.Equal("5", Result(Region<MathControl>(1)));

            // A function comes with its brackets: tan(0) = 0.
            Type("\r", "DOWN", "t", "a");
            Assert.True(list.Visible);
            Key(Keys.Control | Keys.Space);
            Type("0", "=");
            Assert.Equal("tan", Region<MathControl>(2).Terms.First(t => t.Type == TermType.Function).Text);
            Assert.Equal("0", Result(Region<MathControl>(2)));
        }

        [Fact]
        public void TextTypedOnTheWorksheetTakesBoldItalicAndUnderline()
        {
            // A quote on an empty spot starts a text; a word and a space turn a formula into one.
            Type("\"", "H", "i", " ", "y", "o", "u", "BOLD", "ITALIC", "\r");
            TextControl first = Region<TextControl>(0);
            Assert.Equal("Hi you", first.Text);
            Assert.True(first.Bold);
            Assert.True(first.Italic);
            Assert.False(first.Underline);

            Type("DOWN", "N", "o", "t", "e", " ", "2", "\r");
            TextControl second = Region<TextControl>(1);
            Assert.Equal("Note 2", second.Text);
            Assert.False(second.Bold);

            // On a selection, each text toggles, in one undo step.
            Type("SELECTALL", "UNDERLINE");
            Assert.True(first.Underline && second.Underline);
            Type("UNDO");
            Assert.False(first.Underline || second.Underline);
            Assert.True(first.Bold);

            // A drag over the first word selects it with its space; Delete takes just those.
            int y = second.Size.Height / 2;
            second.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 2, y, 0));
            second.OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, 6, y, 0));
            second.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, 6, y, 0));
            second.InsertManager("DELETE");
            Assert.Equal("2", second.Text);
        }

        [Fact]
        public void ALinkInATextOpensItsWorksheet()
        {
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "RegionJobTests");
            System.IO.Directory.CreateDirectory(folder);
            CanvasControl sheet = new CanvasControl();
            TextControl target = new TextControl();
            target.Text = "target page";
            target.PrePainter();
            sheet.AddPluginRegion(target, new Point(18, 18), false, false);
            using (System.IO.FileStream stream = System.IO.File.Create(System.IO.Path.Combine(folder, "target.sm")))
                sheet.SaveToXML(stream, true);

            sheet = new CanvasControl();
            TextControl link = new TextControl();
            link.Text = "go";
            link.link = "target.sm";
            link.PrePainter();
            sheet.AddPluginRegion(link, new Point(36, 36), false, false);
            using (System.IO.FileStream stream = System.IO.File.Create(System.IO.Path.Combine(folder, "start.sm")))
                sheet.SaveToXML(stream, true);

            Assert.True(canvas.OpenXML(System.IO.Path.Combine(folder, "start.sm"), true, false));
            TextControl opened = Region<TextControl>(0);
            Assert.Equal("target.sm", opened.link);
            // A click on the link (relative to the worksheet's folder) opens the target.
            Type("mouse|" + (opened.Location.X + 10) + "|" + (opened.Location.Y + 10));
            Assert.Equal("target page", Region<TextControl>(0).Text);
            Assert.Single(canvas.CanvasControls);
        }

        /// <summary>A click on the worksheet (client coordinates), as the mouse gives it.</summary>
        void Click(int x, int y)
        {
            Type("mouse|" + x + "|" + y);
        }

        [Fact]
        public void AnAreaCollapsesOverItsRegionsAndASeparatorInsideDoesNotEndIt()
        {
            Click(100, 100);
            Type("INSERTAREA");
            AreaControl top = Region<AreaControl>(0);
            AreaControl bottom = Region<AreaControl>(1);
            Assert.True(top.top);
            Assert.False(bottom.top);
            Assert.Equal(top.Location.Y + 50, bottom.Location.Y);

            // Inside the area: a separator and a definition; below it, a result.
            Click(100, top.Location.Y + 22);
            Type("INSERTSEPARATOR");
            Assert.True(Region<AreaControl>(1).Single);
            Click(100, top.Location.Y + 40);
            Type("a", ":", "2", "\r");
            Click(100, bottom.Location.Y + 54);
            // (Enter adds the result's empty units place, "# @".)
            Type("a", "=", "\r");
            Assert.Equal(5, canvas.CanvasControls.Count);
            MathControl result = Region<MathControl>(4);
            Assert.Equal("2", Result(result).Split(' ')[0]);

            // The box at the left of the top bar collapses the area.
            Click(top.Location.X + 9, top.Location.Y + 8);
            Assert.True(top.collapsed);
            RegionsEnumerator regions = new RegionsEnumerator(canvas.CanvasControls);
            bool[] visible = new bool[5];
            while (regions.MoveNext())
            {
                visible[regions.CurrentIndex] = regions.Visible;
                if (regions.Current == result)
                    Assert.Equal(50, regions.TopCorrection);
            }
            Assert.Equal(new[] { true, false, false, false, true }, visible);
            // What the area hides takes no clicks: just below the collapsed bar is empty worksheet.
            MathControl hidden = Region<MathControl>(2);
            Click(hidden.Location.X + 8, top.Location.Y + 26);
            Assert.False(hidden.Focused);
            Assert.Equal("2", Result(result).Split(' ')[0]);

            Click(top.Location.X + 9, top.Location.Y + 8);
            Assert.False(top.collapsed);
        }

        /// <summary>A mouse event of the worksheet (client coordinates), as the window sends it.</summary>
        void Mouse(string handler, MouseButtons button, int x, int y)
        {
            typeof(System.Windows.Forms.Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(MouseEventArgs) }, null)
                .Invoke(canvas, new object[] { new MouseEventArgs(button, 1, x, y, 0) });
            Settle(canvas);
        }

        [Fact]
        public void APictureResizesByItsCornerTakesTheRightClickAndIsPasted()
        {
            // The picture plugin's blank picture (menu "Picture"); a drag of its lower right corner
            // makes it larger.
            Click(100, 100);
            IPluginCustomRegion plugin = (IPluginCustomRegion)GlobalParams.Plugins.Single(p => System.IO.Path.GetFileName(p.Location) == "Picture.dll").Plugin;
            MenuButtonArgs args = new MenuButtonArgs { MenuButton = plugin.MenuItems[0].Children[0] };
            args.MenuButton.Action(args);
            CommonControl picture = args.CurrentRegion;
            canvas.AddPluginRegion(picture);
            Size before = picture.Size;
            Point corner = new Point(picture.Right - 6, picture.Bottom - 6);
            Mouse("OnMouseDown", MouseButtons.Left, corner.X, corner.Y);
            Mouse("OnMouseMove", MouseButtons.Left, corner.X + 40, corner.Y + 30);
            Mouse("OnMouseUp", MouseButtons.Left, corner.X + 40, corner.Y + 30);
            Assert.True(picture.Size.Width > before.Width && picture.Size.Height > before.Height, before + " -> " + picture.Size);

            // A right click reaches the window (MouseUp), which offers the plugin's context menu
            // for the region that a click there focuses.
            Click(500, 500);
            Assert.False(picture.Focused);
            MouseButtons released = MouseButtons.None;
            canvas.MouseUp += (sender, e) => released = e.Button;
            Mouse("OnMouseUp", MouseButtons.Right, picture.Location.X + 20, picture.Location.Y + 20);
            Assert.Equal(MouseButtons.Right, released);
            Click(picture.Location.X + 20, picture.Location.Y + 20);
            Assert.True(picture.Focused);

            // Copied and pasted at another place, it comes back with its image and its new size.
            Click(500, 500);
            Type("SELECTALL", "COPY");
            Click(500, 500);
            Type("PASTE");
            Assert.Equal(2, canvas.CanvasControls.Count);
            CommonControl pasted = canvas.CanvasControls.Single(c => c != picture);
            Assert.Equal(picture.GetType(), pasted.GetType());
            Assert.Equal(picture.Size, pasted.Size);
            Assert.Equal(PluginTests.Image(picture).Size, PluginTests.Image(pasted).Size);
        }
    }
}
