using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TalviMex.Control;
using TalviMex.Manager;
using TalviMex.Math;
using Xunit;

namespace TalviMex.Tests
{
    /// <summary>
    /// The worksheet's own file (.sm) through the calls the main window's File menu makes
    /// (SaveToXML into the file, OpenXML of the file into a new worksheet), a link between
    /// worksheets, units in expressions and the worksheet's settings.
    /// </summary>
    public class FileJobTests : IDisposable
    {
        readonly Form form;

        public FileJobTests()
        {
            Started.Ensure();
            form = new Form();
            form.ClientSize = new Size(800, 600);
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        /// <summary>A new worksheet in the window, as the main window places it.</summary>
        CanvasControl Canvas()
        {
            CanvasControl canvas = new CanvasControl();
            canvas.Dock = DockStyle.Fill;
            form.Controls.Add(canvas);
            return canvas;
        }

        static string Save(CanvasControl canvas, string name)
        {
            string path = Path.Combine(Path.GetTempPath(), name);
            using (FileStream stream = File.Create(path))
                canvas.SaveToXML(stream, true);
            return path;
        }

        /// <summary>
        /// Waits, pumping messages, at least 0.3 s (an evaluation asked for may not have started
        /// yet) and until the worksheet's evaluation has ended.
        /// </summary>
        static void Wait(CanvasControl canvas)
        {
            DateTime until = DateTime.Now.AddSeconds(30), started = DateTime.Now.AddMilliseconds(300);
            do
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
                Assert.True(DateTime.Now < until, "evaluation did not end");
            } while (canvas.IsEvalutionInProgress || DateTime.Now < started);
        }

        /// <summary>
        /// The region's context menu, as the main window offers it on a right click: the click
        /// selects the region, and the plugin whose new regions have its type gives the menu.
        /// </summary>
        static MenuButton[] ContextMenu(CanvasControl canvas, CommonControl region)
        {
            canvas.Insert("mouse|" + (region.Location.X + 6) + "|" + (region.Location.Y + 6));
            Wait(canvas);
            IPluginCustomRegion plugin = CanvasControl.CustomRegionPlugins.Select(p => (IPluginCustomRegion)p.Plugin).First(p => p.CreateNew().GetType() == region.GetType());
            return plugin.GetContextMenuItems(new MenuContext { CurrentRegions = new[] { region } });
        }

        static void Click(MenuButton button, CommonControl region)
        {
            button.Action(new MenuButtonArgs { MenuButton = button, CurrentRegion = region });
            region.Invalidate();
        }

        [Fact]
        public void WorksheetRoundTripsThroughItsOwnFile()
        {
            // A definition (as typing ":" makes it), a result, a text and a picture
            // (PluginTests.Worksheet), saved and opened as the File menu does for .sm.
            CanvasControl canvas = PluginTests.Worksheet();
            ((MathControl)canvas.CanvasControls[0]).Terms = new[] { new Term("a", TermType.Operand, 0), new Term("3", TermType.Operand, 0), new Term("←", TermType.Operator, 2) };
            ((MathControl)canvas.CanvasControls[1]).Terms = new[] { new Term("a", TermType.Operand, 0), new Term("3", TermType.Operand, 0), new Term("=", TermType.Operator, 2) };
            int decimalPlaces = GlobalParams.DecimalPlaces;
            string path;
            try
            {
                GlobalParams.DecimalPlaces = 3;
                path = Save(canvas, "FileJobTests.sm");
                GlobalParams.DecimalPlaces = 6;
                CanvasControl opened = Canvas();
                Assert.True(opened.OpenXML(path, true, false));
                Wait(opened);
                Assert.Equal(3, GlobalParams.DecimalPlaces);

                Assert.Equal(canvas.CanvasControls.Select(r => r.GetType()), opened.CanvasControls.Select(r => r.GetType()));
                Assert.Equal(canvas.CanvasControls.Select(r => r.Location), opened.CanvasControls.Select(r => r.Location));
                Assert.Equal("a 3 ←", WorksheetTests.Text(((MathControl)opened.CanvasControls[0]).Terms));
                Assert.Equal("3", WorksheetTests.Result((MathControl)opened.CanvasControls[1]));
                Assert.Equal("hello", ((TextControl)opened.CanvasControls[2]).Text);
                Assert.Equal(PluginTests.Image(canvas.CanvasControls[3]).Size, PluginTests.Image(opened.CanvasControls[3]).Size);
            }
            finally
            {
                GlobalParams.DecimalPlaces = decimalPlaces;
            }
        }

        [Fact]
        public void LinkInATextRegionOpensItsTarget()
        {
            CanvasControl target = new CanvasControl();
            MathControl math = new MathControl();
            math.Terms = new[] { new Term("b", TermType.Operand, 0), new Term("7", TermType.Operand, 0), new Term("←", TermType.Operator, 2) };
            target.AddPluginRegion(math, new Point(18, 18), false, false);
            Save(target, "FileJobTarget.sm");

            // The link names the target relative to the worksheet that holds it.
            CanvasControl source = new CanvasControl();
            TextControl text = new TextControl();
            text.Text = "next";
            text.link = "FileJobTarget.sm";
            source.AddPluginRegion(text, new Point(18, 18), false, false);
            string path = Save(source, "FileJobSource.sm");

            CanvasControl canvas = Canvas();
            Assert.True(canvas.OpenXML(path, true, false));
            Wait(canvas);
            TextControl link = Assert.IsType<TextControl>(canvas.CanvasControls.Single());
            Assert.Equal("FileJobTarget.sm", link.link);
            link.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0));
            Wait(canvas);
            Assert.Equal("b 7 ←", WorksheetTests.Text(Assert.IsType<MathControl>(canvas.CanvasControls.Single()).Terms));
        }

        [Fact]
        public void TypedUnitIsMarkedAndReplacedByItsDefinition()
        {
            // units.xml as the start reads it: km is 1000 m, °C converts from K.
            Assert.Equal("1000 'm *", WorksheetTests.Text(GlobalParams.BuiltInUnitsLinear["'km"].Relation));
            Assert.Null(GlobalParams.BuiltInUnitsLinear["'m"].Relation);
            Assert.Equal("'K 273.15 -", WorksheetTests.Text(GlobalParams.BuiltInUnitsNonLinear["'°C"].ConvertFrom));

            // Typed after a number, the unit flag starts a unit name, multiplied with the number.
            CanvasControl canvas = Canvas();
            WorksheetTests.Type(canvas, "2", "'", "k", "m", "\r");
            Term[] typed = ((MathControl)canvas.CanvasControls.Single()).Terms;
            Assert.Equal("2 'km *", WorksheetTests.Text(typed));

            // The evaluator's preprocessing puts the unit's definition in its place.
            Store store = new Store();
            Assert.Equal("2 1000 'm * *", WorksheetTests.Text(Decision.Preprocessing(typed, ref store)));
        }

        [Fact]
        public void DecimalPlacesFromTheContextMenuAndFileSettings()
        {
            CanvasControl canvas = Canvas();
            // "=/" asks for the result as a decimal (the worksheet's own command).
            WorksheetTests.Type(canvas, "1", ".", "2", "6", "=/");
            MathControl region = (MathControl)canvas.CanvasControls.Single();
            Assert.Equal("1.26", WorksheetTests.Result(region));

            MenuButton decimalPlaces = ContextMenu(canvas, region)[0];
            Click(decimalPlaces.Children[1], region);
            Wait(canvas);
            Assert.Equal(1, region.DecimalPlaces);
            Assert.Equal("1.3", WorksheetTests.Result(region));

            // Evaluation off: a changed region is not evaluated again.
            canvas.SetEvalution(false);
            Assert.False(region.Evaluate);
            Assert.Equal(CtrlsEvalutionState.Disabled, canvas.GetEvalutionState());
            canvas.SetOptimization(OptimizationType.NoOpt);
            Assert.Equal(OptimizationType.NoOpt, region.Optimize);

            // The worksheet file plugin writes the worksheet's settings and gives them to the
            // regions it reads.
            int places = GlobalParams.DecimalPlaces;
            try
            {
                GlobalParams.DecimalPlaces = 2;
                IPlugin plugin = GlobalParams.Plugins.Where(p => p.Enabled).Select(p => p.Plugin).OfType<IPluginHandleFileTypes>().First(p => p.FileTypesHandled.Any(t => t.Extensions.Contains(".cws")));
                using (MemoryStream stream = new MemoryStream())
                {
                    Assert.True(((IPluginSaveFileTypes)plugin).SaveFileType(stream, new RegionsEnumerator(canvas.CanvasControls), new FileContext("sheet.cws")));
                    GlobalParams.DecimalPlaces = 4;
                    stream.Position = 0;
                    System.Collections.Generic.List<CommonControl> regions = new System.Collections.Generic.List<CommonControl>();
                    Assert.True(((IPluginOpenFileTypes)plugin).OpenFileType(stream, regions, new FileContext("sheet.cws")));
                    MathControl read = Assert.IsType<MathControl>(regions.Single());
                    Assert.Equal(2, read.DecimalPlaces);
                    Assert.False(read.Evaluate);
                }
            }
            finally
            {
                GlobalParams.DecimalPlaces = places;
            }
        }
    }
}
