using System;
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
    public class RegionJobTests : IDisposable
    {
        readonly Form form;
        readonly CanvasControl canvas;

        public RegionJobTests()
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

        void Type(params string[] keys)
        {
            WorksheetTests.Type(canvas, keys);
        }

        /// <summary>A key with modifiers, as the canvas's OnKeyDown receives it.</summary>
        void Key(Keys keyData)
        {
            typeof(System.Windows.Forms.Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(canvas, new object[] { new KeyEventArgs(keyData) });
            Type();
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
            Assert.Equal("5", WorksheetTests.Result(Region<MathControl>(1)));

            // A function comes with its brackets: tan(0) = 0.
            Type("\r", "DOWN", "t", "a");
            Assert.True(list.Visible);
            Key(Keys.Control | Keys.Space);
            Type("0", "=");
            Assert.Equal("tan", Region<MathControl>(2).Terms.First(t => t.Type == TermType.Function).Text);
            Assert.Equal("0", WorksheetTests.Result(Region<MathControl>(2)));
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
    }
}
