/*
 * Tests the region and file-type plugins by finding each one by its DLL name in
 * GlobalParams.Plugins and driving it through the same calls the main window makes. Click runs a
 * menu button with a MenuButtonArgs and returns whatever region the action left in CurrentRegion.
 * Picture properties are read by reflection, since the picture type is only reached as RegionBase.
 * Worksheet builds a four-region sheet; RoundTrip saves it to a MemoryStream with the save plugin
 * for the extension, rewinds, and reads it back with the open plugin.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TalviMex.Control;
using TalviMex.Manager;
using Xunit;
using RegionBase = TalviMex.Control.CommonControl;

namespace TalviMex.Tests
{
    /// <summary>
    /// The region plugins (001 pictures, 010 texts) and the file-type plugins (008 .cws/.scz,
    /// 004 images), as the start loads them from Plugins/ through PluginsManager, reached through
    /// the calls the main window makes: menu actions, context menus, dropped files, and
    /// SaveFileType/OpenFileType with a FileContext.
    /// </summary>
    public class PluginTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the plugins are set up by Started.Ensure
        /// ahead of every test.
        /// </summary>
        public PluginTests()
        {
            Started.Ensure();
        }

        static PluginInfo Plugin(string file)
        {
            // Single throws when no plugin, or more than one, has this file name, so a missing or
            // duplicated DLL fails here.
            return GlobalParams.Plugins.Single(p => Path.GetFileName(p.Location) == file);
        }

        static IPluginCustomRegion RegionPlugin(string file)
        {
            // The cast throws InvalidCastException if the plugin does not implement
            // IPluginCustomRegion.
            return (IPluginCustomRegion)Plugin(file).Plugin;
        }

        /// <summary>The file-type plugin that handles the extension, as the File menu finds it.</summary>
        static IPlugin FileTypePlugin(string extension)
        {
            // Only enabled plugins are searched. First takes the earliest in GlobalParams.Plugins
            // order whose handled types list the extension, passed with its dot as in ".png", and
            // throws when none does.
            return GlobalParams.Plugins.Where(p => p.Enabled).Select(p => p.Plugin).OfType<IPluginHandleFileTypes>()
                .First(p => p.FileTypesHandled.Any(t => t.Extensions.Contains(extension)));
        }

        /// <summary>Runs a menu button as the main window's menu does and returns the region it made.</summary>
        static RegionBase Click(MenuButton button, RegionBase current = null)
        {
            // CurrentRegion is passed in so that context-menu actions can act on an existing
            // region.
            MenuButtonArgs args = new MenuButtonArgs { MenuButton = button, CurrentRegion = current };
            button.Action(args);
            // Actions that create a region write it here. If an action leaves the field alone, the
            // region passed in comes back unchanged.
            return args.CurrentRegion;
        }

        static bool ReadOnly(RegionBase picture)
        {
            // GetValue returns object, so the cast requires the property to be a bool. A type
            // without ReadOnly gives a null PropertyInfo and throws here.
            return (bool)picture.GetType().GetProperty("ReadOnly").GetValue(picture);
        }

        internal static Bitmap Image(RegionBase picture)
        {
            return (Bitmap)picture.GetType().GetProperty("Image").GetValue(picture);
        }

        [Fact]
        public void RegionAndFileTypePluginsLoadEnabled()
        {
            // The file name is passed as the assertion message, so a failure names the DLL that is
            // not enabled.
            foreach (string file in new[] { "Picture.dll", "Text.dll", "ImageFileType.dll", "TalviMexFileType.dll" })
                Assert.True(Plugin(file).Enabled, file);
            Assert.NotEmpty(RegionPlugin("Picture.dll").MenuItems);
            Assert.NotEmpty(RegionPlugin("Text.dll").MenuItems);
        }

        [Fact]
        public void BlankPictureFromTheMenuIsPlacedDrawsAndTakesStrokes()
        {
            MenuButton insert = RegionPlugin("Picture.dll").MenuItems[0];
            // The menu's caption must be the entry from the GUI string table, so the test depends
            // on the loaded strings.
            Assert.Equal(GlobalParams.StringsGUI[81], insert.Text);
            // The first child of the insert menu makes the blank picture; Children[1] onward are
            // not used here.
            RegionBase picture = Click(insert.Children[0]);
            Assert.Equal("PictureRegion", picture.GetType().Name);
            Assert.False(ReadOnly(picture));

            CanvasControl canvas = new CanvasControl();
            canvas.AddPluginRegion(picture, new Point(18, 18), true, true);
            Assert.Contains(picture, canvas.CanvasControls);

            using (Bitmap bitmap = new Bitmap(300, 200))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                picture.DrawToBitmap(graphics, Point.Empty);
                // A fresh blank picture paints white, checked at a point well inside its corner.
                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(20, 20).ToArgb());
            }

            // A duplicate (Ctrl+drag) keeps its own bitmap: strokes on the original stay out of it.
            RegionBase copy = picture.Clone();
            // Press at (10, 10), drag to (60, 10), release: a horizontal stroke along y = 10,
            // which passes through (30, 10).
            picture.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
            picture.OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, 60, 10, 0));
            picture.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, 60, 10, 0));
            Assert.Equal(Color.Black.ToArgb(), Image(picture).GetPixel(30, 10).ToArgb());
            Assert.Equal(Color.White.ToArgb(), Image(copy).GetPixel(30, 10).ToArgb());
        }

        [Fact]
        public void PictureContextMenuTogglesReadOnlyAndResetsSize()
        {
            IPluginCustomRegion plugin = RegionPlugin("Picture.dll");
            RegionBase picture = Click(plugin.MenuItems[0].Children[0]);
            MenuContext context = new MenuContext { CurrentRegions = new[] { picture } };

            MenuButton[] items = plugin.GetContextMenuItems(context);
            // Item 0 starts checked and item 1 disabled on an editable picture. After one click
            // the picture is read-only, item 0 is unchecked and item 1 is enabled.
            Assert.True(items[0].Checked);
            Assert.False(items[1].Enabled);
            Click(items[0], picture);
            Assert.True(ReadOnly(picture));

            items = plugin.GetContextMenuItems(context);
            Assert.False(items[0].Checked);
            Assert.True(items[1].Enabled);
            // The expected size is the image plus 8 px, a 4 px margin on each side. For example, a
            // 200×100 image gives 208×108.
            Size own = new Size(Image(picture).Width + 8, Image(picture).Height + 8);
            picture.Size = new Size(400, 300);
            Click(items[1], picture);
            Assert.Equal(own, picture.Size);

            // A second click restores editing, so item 0 is a toggle.
            Click(items[0], picture);
            Assert.False(ReadOnly(picture));
        }

        [Fact]
        public void TextRegionFromTheMenuAndFromADroppedFile()
        {
            IPluginCustomRegion plugin = RegionPlugin("Text.dll");
            // The Text plugin's first menu item is the action itself; the picture menu has
            // children instead.
            RegionBase text = Click(plugin.MenuItems[0]);
            Assert.IsType<TextControl>(text);
            CanvasControl canvas = new CanvasControl();
            canvas.AddPluginRegion(text, new Point(18, 18), true, true);
            using (Bitmap bitmap = new Bitmap(300, 200))
            using (Graphics graphics = Graphics.FromImage(bitmap))
                text.DrawToBitmap(graphics, Point.Empty);

            // Exactly one drop type of the Text plugin may list ".txt".
            DragAndDropFileType drop = plugin.DragAndDropFileTypes.Single(t => t.Extensions.Contains(".txt"));
            // A fixed name in the temp folder, overwritten on each run.
            string path = Path.Combine(Path.GetTempPath(), "PluginTests.txt");
            File.WriteAllText(path, "hello");
            RegionBase dropped = drop.Action(path);
            Assert.Equal("hello", ((TextControl)dropped).Text);
            // Neither plugin claims ".xyz", so a file with that extension makes no region.
            Assert.DoesNotContain(RegionPlugin("Picture.dll").DragAndDropFileTypes.Concat(plugin.DragAndDropFileTypes), t => t.Extensions.Contains(".xyz"));
        }

        /// <summary>A worksheet with a definition, a result, a text and a picture.</summary>
        internal static CanvasControl Worksheet()
        {
            CanvasControl canvas = new CanvasControl();
            MathControl definition = new MathControl();
            // Terms are in postfix order: both operands, then the operator with ChildCount 2,
            // which together read a := 2.5.
            definition.Terms = new[] { new Term("a", TermType.Operand, 0), new Term("2.5", TermType.Operand, 0), new Term(":=", TermType.Operator, 2) };
            canvas.AddPluginRegion(definition, new Point(18, 18), false, false);
            MathControl result = new MathControl();
            result.Terms = new[] { new Term("a", TermType.Operand, 0), new Term("2.5", TermType.Operand, 0), new Term("=", TermType.Operator, 2) };
            // The regions sit 54 px apart (y 18, 72, 126, 180). The round-trip test indexes them
            // in this order: the definition, the result, the text, then the picture.
            canvas.AddPluginRegion(result, new Point(18, 72), false, false);
            TextControl text = (TextControl)Click(RegionPlugin("Text.dll").MenuItems[0]);
            text.Text = "hello";
            canvas.AddPluginRegion(text, new Point(18, 126), false, false);
            RegionBase picture = Click(RegionPlugin("Picture.dll").MenuItems[0].Children[0]);
            canvas.AddPluginRegion(picture, new Point(18, 180), false, false);
            return canvas;
        }

        static List<RegionBase> RoundTrip(CanvasControl canvas, string fileName)
        {
            // The context built from the file name supplies the Extension that picks the plugin.
            // Separate contexts are used for saving and opening.
            FileContext saveContext = new FileContext(fileName);
            using (MemoryStream stream = new MemoryStream())
            {
                Assert.True(((IPluginSaveFileTypes)FileTypePlugin(saveContext.Extension)).SaveFileType(stream, new RegionsEnumerator(canvas.CanvasControls), saveContext));
                // The stream is rewound; otherwise the open plugin would start reading at the end
                // of what was just written.
                stream.Position = 0;
                List<RegionBase> regions = new List<RegionBase>();
                FileContext openContext = new FileContext(fileName);
                // The open plugin appends the regions it reads to the list, and the asserts below
                // expect them in saved order.
                Assert.True(((IPluginOpenFileTypes)FileTypePlugin(openContext.Extension)).OpenFileType(stream, regions, openContext));
                return regions;
            }
        }

        [Theory]
        [InlineData("sheet.cws")]
        [InlineData("sheet.scz")]
        public void WorksheetRoundTripsThroughTheFilePlugin(string fileName)
        {
            CanvasControl canvas = Worksheet();
            // A plot of sin(x) and an empty string: a function, and an after-evaluation part (after
            // a "," with two children) holding an empty string.
            RegionEvaluable plot = (RegionEvaluable)Click(RegionPlugin("Plot.dll").MenuItems[0].Children[0]);
            // In postfix, x is followed by sin with one child. Then comes the empty string term,
            // and "," joins the two with ChildCount 2.
            plot.Terms = new[] { new Term("x", TermType.Operand, 0), new Term(torronex.Function.Sin, TermType.Function, 1), new Term("\"\"", TermType.Undefined, 0), new Term(",", TermType.Operator, 2) };
            canvas.AddPluginRegion(plot, new Point(18, 300), false, false);
            // The plot is added fifth, so it comes back at index 4.
            List<RegionBase> regions = RoundTrip(canvas, fileName);

            // Types and locations are compared in sequence, so the file must keep both the region
            // order and the positions.
            Assert.Equal(canvas.CanvasControls.Select(r => r.GetType()), regions.Select(r => r.GetType()));
            Assert.Equal(canvas.CanvasControls.Select(r => r.Location), regions.Select(r => r.Location));
            // The two math regions are compared term by term as Text, Type and ChildCount joined,
            // for example "aOperand0".
            for (int i = 0; i < 2; i++)
                Assert.Equal(((MathControl)canvas.CanvasControls[i]).Terms.Select(t => t.Text + t.Type + t.ChildCount),
                    ((MathControl)regions[i]).Terms.Select(t => t.Text + t.Type + t.ChildCount));
            Assert.Equal(plot.Terms.Select(t => t.Text + t.Type + t.ChildCount), ((RegionEvaluable)regions[4]).Terms.Select(t => t.Text + t.Type + t.ChildCount));
            Assert.Equal("hello", ((TextControl)regions[2]).Text);
            // The picture is checked by its image size only.
            Assert.Equal(Image(canvas.CanvasControls[3]).Size, Image(regions[3]).Size);

            // The regions read are placed on a new worksheet as the File menu places them.
            CanvasControl opened = new CanvasControl();
            foreach (RegionBase region in regions)
                opened.AddPluginRegion(region, region.Location, false, false);
            // The count is five: the four regions from Worksheet plus the plot.
            Assert.Equal(5, opened.CanvasControls.Count);
        }

        [Fact]
        public void AFileThatIsNotAWorksheetIsRefused()
        {
            List<RegionBase> regions = new List<RegionBase>();
            using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes("not a worksheet")))
                Assert.ThrowsAny<System.Xml.XmlException>(() => ((IPluginOpenFileTypes)FileTypePlugin(".cws")).OpenFileType(stream, regions, new FileContext("other.cws")));
            // The list stays empty, so no region was added before the failure.
            Assert.Empty(regions);
        }

        [Fact]
        public void WorksheetExportsAsPng()
        {
            CanvasControl canvas = Worksheet();
            // Index 3 is the picture, the fourth region Worksheet adds.
            RegionBase picture = canvas.CanvasControls[3];
            // The same stroke as in the picture test, along the picture's row y = 10.
            picture.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
            picture.OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, 60, 10, 0));
            picture.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, 60, 10, 0));
            FileContext context = new FileContext("sheet.png");
            // WorksheetSize sets the size of the exported image, checked below as 400×320.
            context.WorksheetSize = new Size(400, 320);
            using (MemoryStream stream = new MemoryStream())
            {
                Assert.True(((IPluginSaveFileTypes)FileTypePlugin(".png")).SaveFileType(stream, new RegionsEnumerator(canvas.CanvasControls), context));
                stream.Position = 0;
                using (Bitmap image = new Bitmap(stream))
                {
                    Assert.Equal(new Size(400, 320), image.Size);
                    // The picture at (18, 180) is drawn 4 px inside its corner: its stroke at
                    // (30, 10) lands at (52, 194) on the white page.
                    Assert.Equal(Color.Black.ToArgb(), image.GetPixel(52, 194).ToArgb());
                    // (52, 230) lies in the picture's column 30, row 46, below the stroke where
                    // nothing was drawn, so it stays white.
                    Assert.Equal(Color.White.ToArgb(), image.GetPixel(52, 230).ToArgb());
                }
            }
        }
    }
}
