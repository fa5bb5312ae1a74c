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
    public class FileJobTests : WorksheetTestBase
    {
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
            CanvasControl saved = PluginTests.Worksheet();
            ((MathControl)saved.CanvasControls[0]).Terms = new[] { new Term("a", TermType.Operand, 0), new Term("3", TermType.Operand, 0), new Term("←", TermType.Operator, 2) };
            ((MathControl)saved.CanvasControls[1]).Terms = new[] { new Term("a", TermType.Operand, 0), new Term("3", TermType.Operand, 0), new Term("=", TermType.Operator, 2) };
            int decimalPlaces = GlobalParams.DecimalPlaces;
            string path;
            try
            {
                GlobalParams.DecimalPlaces = 3;
                path = Save(saved, "FileJobTests.sm");
                GlobalParams.DecimalPlaces = 6;
                Assert.True(canvas.OpenXML(path, true, false));
                Wait(canvas);
                Assert.Equal(3, GlobalParams.DecimalPlaces);

                Assert.Equal(saved.CanvasControls.Select(r => r.GetType()), canvas.CanvasControls.Select(r => r.GetType()));
                Assert.Equal(saved.CanvasControls.Select(r => r.Location), canvas.CanvasControls.Select(r => r.Location));
                Assert.Equal("a 3 ←", Text(((MathControl)canvas.CanvasControls[0]).Terms));
                Assert.Equal("3", Result((MathControl)canvas.CanvasControls[1]));
                Assert.Equal("hello", ((TextControl)canvas.CanvasControls[2]).Text);
                Assert.Equal(PluginTests.Image(saved.CanvasControls[3]).Size, PluginTests.Image(canvas.CanvasControls[3]).Size);
            }
            finally
            {
                GlobalParams.DecimalPlaces = decimalPlaces;
            }
        }

        [Fact]
        public void AreaRoundTripsThroughItsOwnFileAsAnArea()
        {
            // An area (top and bottom bar) with a definition inside, collapsed, then saved and opened.
            Type("mouse|100|100", "INSERTAREA");
            AreaControl top = Assert.IsType<AreaControl>(canvas.CanvasControls[0]);
            Type("mouse|100|" + (top.Location.Y + 22), "a", ":", "2", "\r", "mouse|" + (top.Location.X + 9) + "|" + (top.Location.Y + 8));
            Assert.True(top.collapsed);
            CanvasControl opened = new CanvasControl();
            using (MemoryStream stream = new MemoryStream())
            {
                canvas.SaveToXML(stream, true);
                stream.Position = 0;
                Assert.True(opened.OpenXML(stream, true, false));
            }
            Assert.Equal(new[] { typeof(AreaControl), typeof(MathControl), typeof(AreaControl) }, opened.CanvasControls.Select(r => r.GetType()));
            AreaControl openedTop = (AreaControl)opened.CanvasControls[0], openedBottom = (AreaControl)opened.CanvasControls[2];
            Assert.True(openedTop.top && openedTop.collapsed && !openedTop.Single);
            Assert.False(openedBottom.top || openedBottom.Single);
        }
        [Fact]
        public void TypedUnitIsMarkedAndReplacedByItsDefinition()
        {
            // units.xml as the start reads it: km is 1000 m, °C converts from K.
            Assert.Equal("1000 'm *", Text(GlobalParams.BuiltInUnitsLinear["'km"].Relation));
            Assert.Null(GlobalParams.BuiltInUnitsLinear["'m"].Relation);
            Assert.Equal("'K 273.15 -", Text(GlobalParams.BuiltInUnitsNonLinear["'°C"].ConvertFrom));

            // Typed after a number, the unit flag starts a unit name, multiplied with the number.
            Type("2", "'", "k", "m", "\r");
            Term[] typed = ((MathControl)canvas.CanvasControls.Single()).Terms;
            Assert.Equal("2 'km *", Text(typed));

            // The evaluator's preprocessing puts the unit's definition in its place.
            Store store = new Store();
            Assert.Equal("2 1000 'm * *", Text(Decision.Preprocessing(typed, ref store)));
        }

        [Fact]
        public void DecimalPlacesFromTheContextMenuAndFileSettings()
        {
            // "=/" asks for the result as a decimal (the worksheet's own command).
            Type("1", ".", "2", "6", "=/");
            MathControl region = (MathControl)canvas.CanvasControls.Single();
            Assert.Equal("1.26", Result(region));

            MenuButton decimalPlaces = ContextMenu(canvas, region)[0];
            Click(decimalPlaces.Children[1], region);
            Wait(canvas);
            Assert.Equal(1, region.DecimalPlaces);
            Assert.Equal("1.3", Result(region));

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
