using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TalviMex.Control;
using TalviMex.Manager;
using TalviMex.Math;
using Xunit;
using Functions = torronex.Function;

namespace TalviMex.Tests
{
    /// <summary>
    /// The plot plugin (007, Plot.dll as the start loads it from Plugins/) and the plot region it
    /// makes (002's PlotRegion): made by its menu, evaluated by the worksheet and as the worksheet
    /// evaluates the regions of plugins (Evaluation.ReEvaluateRegions: a Store over the
    /// definitions above, then OnEvaluation), and exported as its "Save as" does. Only functions
    /// that do not rest on operators (operators go through the hidden strings).
    /// </summary>
    public class PlotTests
    {
        public PlotTests()
        {
            Started.Ensure();
        }

        static Term V(string name) { return new Term(name, TermType.Operand, 0); }

        static Term F(string name, int args) { return new Term(name, TermType.Function, args); }

        static PluginInfo Plugin()
        {
            return GlobalParams.Plugins.Single(p => Path.GetFileName(p.Location) == "Plot.dll");
        }

        /// <summary>A plot region from the plugin's Plots menu: item 0 is "2D plot", 1 "3D plot".</summary>
        static PlotRegion NewPlot(int item, params Term[] formula)
        {
            MenuButton plots = ((IPluginCustomRegion)Plugin().Plugin).MenuItems[0];
            MenuButtonArgs args = new MenuButtonArgs { MenuButton = plots.Children[item] };
            plots.Children[item].Action(args);
            PlotRegion region = Assert.IsType<PlotRegion>(args.CurrentRegion);
            region.Terms = formula;
            return region;
        }

        static PlotRegion NewPlot2D(params Term[] formula)
        {
            return NewPlot(0, formula);
        }

        static void Evaluate(PlotRegion region, List<Definition> above)
        {
            using (Store store = new Store(above))
            {
                store.FractionsTypeNumeric = GlobalParams.FractionsTypeNumeric;
                region.OnEvaluation(store);
            }
        }

        [Fact]
        public void PlotPluginLoadsEnabledWithItsMenu()
        {
            Assert.True(Plugin().Enabled);
            MenuButton plots = ((IPluginCustomRegion)Plugin().Plugin).MenuItems[0];
            Assert.Equal(GlobalParams.StringsGUI[151], plots.Text);
            Assert.Equal(2, plots.Children.Count);
        }

        [Fact]
        public void Plot2DEvaluatesItsPointsThroughTheEvaluator()
        {
            PlotRegion region = NewPlot2D(V("x"), F(Functions.Sin, 1));
            Evaluate(region, new List<Definition>());
            AssertSinePlot(region);
        }

        [Fact]
        public void PlotTypedOnTheWorksheetIsEvaluatedThere()
        {
            // sin(x) and Enter typed into the plot; the worksheet evaluates it.
            TypeIntoPlot((worksheet, region) =>
            {
                Assert.Equal(new[] { "x", Functions.Sin }, region.Terms.Select(t => t.Text));
                AssertSinePlot(region);
            }, "s", "i", "n", "(", "x", "\r");
        }

        /// <summary>
        /// As a user does it: a 2D plot from the menu, placed on a worksheet in a form as the main
        /// window places it, then the keys typed into it, waiting between keys until the worksheet
        /// is idle (WorksheetTestBase.Type).
        /// </summary>
        static void TypeIntoPlot(Action<CanvasControl, PlotRegion> check, params string[] keys)
        {
            Form form = new Form();
            CanvasControl worksheet = new CanvasControl();
            form.ClientSize = new Size(800, 600);
            worksheet.Dock = DockStyle.Fill;
            form.Controls.Add(worksheet);
            form.Show();
            try
            {
                MenuButton plots = ((IPluginCustomRegion)Plugin().Plugin).MenuItems[0];
                MenuButtonArgs args = new MenuButtonArgs { MenuButton = plots.Children[0] };
                plots.Children[0].Action(args);
                PlotRegion region = Assert.IsType<PlotRegion>(args.CurrentRegion);
                worksheet.AddPluginRegion(region, new Point(18, 18), true, true);
                WorksheetTestBase.Type(worksheet, keys);
                check(worksheet, region);
            }
            finally
            {
                form.Dispose();
            }
        }

        [Fact]
        public void PlotLeftByAClickElsewhereIsEvaluated()
        {
            // A click on empty space (no Enter) commits the plot as it commits a formula.
            TypeIntoPlot((worksheet, region) => AssertSinePlot(region), "s", "i", "n", "(", "x", "mouse|700|550");
        }

        [Fact]
        public void PlotOfAnUndefinedFunctionShowsTheErrorOnTheWorksheet()
        {
            TypeIntoPlot((worksheet, region) =>
            {
                // The worksheet takes the plot's error: its text on the region, the failing name
                // marked in the plot's formula.
                Assert.NotEqual(string.Empty, region.ErrorText);
                Assert.Equal("foo", region.math.Terms[region.math.error].Text);
            }, "f", "o", "o", "(", "x", "mouse|700|550");
        }

        static void AssertSinePlot(PlotRegion region)
        {
            Renderer canvas = region.GetCanvas();
            Assert.Equal(PlotType.Plot2D, canvas.PType);
            Assert.NotNull(canvas.v2d);
            Assert.Single(canvas.v2d);
            int width = canvas.Size.Width, height = canvas.Size.Height;
            // One point per pixel column; each is (x, sin x) in the canvas's offsets:
            // X = (x - x_min) * limits_y - width and Y = (y - y_min) * limits_x - height, with the
            // visible range centred on 0.
            Assert.Equal(width + 1, canvas.v2d[0].Length);
            int points = 0;
            foreach (Vertex2D p in canvas.v2d[0])
            {
                if (p == null)
                    continue;
                double x = (p.X + width / 2.0) / canvas.limits_y;
                double y = (p.Y + height / 2.0) / canvas.limits_x;
                Assert.Equal(System.Math.Sin(x), y, 6);
                points++;
            }
            Assert.Equal(width + 1, points);
        }

        [Fact]
        public void DefinitionsAboveReachThePlot()
        {
            // b := 4 above the plot; the plot of sqrt(b) is the line y = 2.
            PlotRegion region = NewPlot2D(V("b"), F(Functions.Sqrt, 1));
            Evaluate(region, new List<Definition> { new Definition("b", new[] { new Term("4", TermType.Operand, 0) }, new Term[0]) });
            Renderer canvas = region.GetCanvas();
            Assert.NotNull(canvas.v2d[0][0]);
            Assert.Equal(2.0, (canvas.v2d[0][0].Y + canvas.Size.Height / 2.0) / canvas.limits_x, 6);
        }

        [Fact]
        public void AnimationFramesRunOverTheChosenVariable()
        {
            PlotRegion region = NewPlot2D(V("a"), F(Functions.Sqrt, 1));
            Assert.Equal(new[] { "a" }, region.formulas);
            region.userFunction = "a";
            Evaluate(region, new List<Definition>());

            // One frame per value 0 .. 20 of a: the line y = sqrt(a).
            Assert.Equal(21, region.CuttingPlanesAngleA.Length);
            Renderer canvas = region.GetCanvas();
            for (int k = 0; k < region.CuttingPlanesAngleA.Length; k++)
            {
                Vertex2D p = region.CuttingPlanesAngleA[k][0][0];
                Assert.Equal(System.Math.Sqrt(k), (p.Y + canvas.Size.Height / 2.0) / canvas.limits_x, 6);
            }
            // The canvas shows the current frame, and stepping puts another frame on it.
            Assert.Equal(region.CuttingPlanesAngleA[0][0][0].Y, canvas.v2d[0][0].Y);
            canvas.cutPlaneAngle = region.CuttingPlanesAngleA[5];
            Assert.Equal(region.CuttingPlanesAngleA[5][0][0].Y, canvas.v2d[0][0].Y);
        }

        [Fact]
        public void AnimationStepsFramesOnTheTimer()
        {
            PlotRegion region = NewPlot2D(V("a"), F(Functions.Sqrt, 1));
            region.userFunction = "a";
            Evaluate(region, new List<Definition>());
            Renderer canvas = region.GetCanvas();

            // Once (0, the [531] item's value), at 20 frames a second: the frames run to the last
            // one, each shown on the canvas, and the animation stops there.
            region.delayTime = 20;
            region.animationType = (int)PlotType.Plot2D;
            DateTime until = DateTime.Now.AddSeconds(20);
            while (region.animationType != -1)
            {
                Application.DoEvents();
                Thread.Sleep(5);
                Assert.True(DateTime.Now < until, "the animation did not end");
                Assert.Equal(region.CuttingPlanesAngleA[region.frames][0][0].Y, canvas.v2d[0][0].Y);
            }
            Assert.Equal(region.CuttingPlanesAngleA.Length - 1, region.frames);
        }

        [Fact]
        public void UndefinedFunctionDrawsNothingAndDoesNotThrow()
        {
            PlotRegion region = NewPlot2D(V("x"), F("nosuchfunction", 1));
            Evaluate(region, new List<Definition>());
            Renderer canvas = region.GetCanvas();
            Assert.True(canvas.v2d == null || Array.TrueForAll(canvas.v2d, s => s == null || Array.TrueForAll(s, p => p == null)));
            Assert.NotNull(region.DrawToBitmap());
        }

        [Fact]
        public void Plot3DIsDrawn()
        {
            PlotRegion region = NewPlot(1, V("x"), F(Functions.Sin, 1));
            Evaluate(region, new List<Definition>());

            Renderer canvas = region.GetCanvas();
            Assert.Equal(PlotType.Plot3D, canvas.PType);
            Assert.NotNull(canvas.v3d);
            Assert.NotNull(canvas.v3d[0][0, 0]);
            Bitmap picture = (Bitmap)region.DrawToBitmap();
            Assert.True(picture.Width > 100 && picture.Height > 50);

            // A drag on the canvas turns the plot: the surface moves with the axes.
            double x = canvas.v3d[0][0, 0].X, axis = canvas.axisX3D.X;
            region.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 100, 80, 0));
            region.OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, 140, 80, 0));
            region.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, 140, 80, 0));
            Assert.NotEqual(x, canvas.v3d[0][0, 0].X);
            Assert.NotEqual(axis, canvas.axisX3D.X);
        }

        [Fact]
        public void Plot2DIsMovedByADrag()
        {
            PlotRegion region = NewPlot2D(V("x"), F(Functions.Sin, 1));
            Evaluate(region, new List<Definition>());
            Renderer canvas = region.GetCanvas();
            double x = canvas.v2d[0][0].X;
            region.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 100, 80, 0));
            region.OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, 130, 80, 0));
            // (The press is handed to the canvas in its own coordinates, the move in the region's:
            // one pixel apart.)
            Assert.InRange(canvas.v2d[0][0].X - x, 29, 31);
            Assert.Equal(canvas.v2d[0][0].X - x, canvas.transpose_x);
            // Releasing asks for the plot to be evaluated again for its new range.
            region.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, 130, 80, 0));
        }

        [Fact]
        public void GifExportWritesAMultiFrameFile()
        {
            Color[] colours = { Color.Red, Color.Green, Color.Blue };
            Image[] images = new Image[colours.Length];
            for (int i = 0; i < colours.Length; i++)
            {
                Bitmap b = new Bitmap(40, 30);
                using (Graphics g = Graphics.FromImage(b))
                {
                    g.Clear(Color.White);
                    g.FillRectangle(new SolidBrush(colours[i]), 10, 5, 20, 20);
                }
                images[i] = b;
            }
            string path = Path.Combine(Path.GetTempPath(), "plot-test-" + Guid.NewGuid().ToString("N") + ".gif");
            List<string> statuses = new List<string>();
            // The plugin's GifCreater, as its "Save as" runs it (there on an export thread).
            Type type = Plugin().Plugin.GetType().Assembly.GetType("TalviMex.Control.GifCreater");
            object creater = Activator.CreateInstance(type, path);
            type.GetField("images").SetValue(creater, images);
            type.GetField("imgPerFrame").SetValue(creater, 1);
            type.GetField("delayTime").SetValue(creater, 10);
            type.GetEvent("onStatusChanged").AddEventHandler(creater, new StatusEventHandler(delegate(CommonControl region, string status) { statuses.Add(status); }));
            type.GetMethod("Create").Invoke(creater, null);
            try
            {
                Assert.Equal(new[] { path }, statuses);
                byte[] bytes = File.ReadAllBytes(path);
                Assert.Equal("GIF89a", System.Text.Encoding.ASCII.GetString(bytes, 0, 6));
                using (Image gif = Image.FromFile(path))
                {
                    Assert.Equal(40, gif.Width);
                    Assert.Equal(30, gif.Height);
                    Assert.Equal(3, gif.GetFrameCount(FrameDimension.Time));
                    for (int i = 0; i < colours.Length; i++)
                    {
                        gif.SelectActiveFrame(FrameDimension.Time, i);
                        Color c = ((Bitmap)gif).GetPixel(20, 15);
                        Assert.Equal(colours[i].ToArgb(), c.ToArgb());
                        Assert.Equal(Color.White.ToArgb(), ((Bitmap)gif).GetPixel(2, 2).ToArgb());
                    }
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
