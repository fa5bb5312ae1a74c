/*
 * Connects a plot region type to the host application. Initialize builds the dependency list and a
 * menu that creates regions, and hooks a counter onto the shared PlotRegion timer. The explicit
 * interface members return these arrays and create new, empty PlotRegion instances. The context
 * menu reads the first selected PlotRegion, and each item's delegate changes that region's
 * display, animation or formula settings when clicked. Saving renders one still image, or one
 * frame per cutting-plane angle, restores the renderer to the current frame, and then hands the
 * images to a GifCreater that runs on a background thread.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;
using TalviMex.Manager;
using TalviMex.Control;
using TalviMex.Math;
using System.Reflection;
using GifEncoder;
using System.IO;

namespace TalviMex.Control
{
    public partial class Implementer : IPluginCustomRegion, IPlugin, IDisposable
    {
        /// <summary>
        /// These three arrays stay null until IPlugin.Initialize assigns them, so the interface
        /// properties below return null if they are read before that.
        /// </summary>
        private AssemblyInfo[] dependence;
        private MenuButton[] menuItems;
        private DragAndDropFileType[] dragAndDropSupport;

        public Implementer()
        {
        }
        MenuButton[] IPluginCustomRegion.MenuItems { get { return this.menuItems; } }
        DragAndDropFileType[] IPluginCustomRegion.DragAndDropFileTypes { get { return this.dragAndDropSupport; } }
        bool IPluginCustomRegion.IsCurrentClipboardSupported
        {
            get 
            {
                // Only Unicode text counts as supported clipboard content, and a null data object
                // yields false.
                IDataObject data = Clipboard.GetDataObject();
                return data != null && data.GetDataPresent(DataFormats.UnicodeText);
            }
        }
        RegionBase IPluginCustomRegion.CreateNew()
        {
            return new PlotRegion();
        }
        /// <summary>
        /// Builds the image list on the calling thread, because every frame needs the region's
        /// renderer, and leaves only the encoding to the worker thread.
        /// </summary>
        private void SaveAsGif(MenuButtonArgs e)
        {
            PlotRegion region = (PlotRegion)e.CurrentRegion;
            int i;
            // The renderer is the region's live canvas, so changing its angle changes what
            // DrawToBitmap captures and what the user sees.
            Renderer renderer = region.GetCanvas();
            GifCreater gifCreater = new GifCreater(e.DialogPath);
            gifCreater.imgPerFrame = region.animationType;
            // A stopped animation, one with no cutting-plane angles, or a PNG file produces a single
            // still image of the plot as shown. imgPerFrame is then forced to -1.
            if (region.animationType == -1 || (region.CuttingPlanesAngleA.Length == 0 && region.CuttingPlanesAngleB.Length == 0)
                || string.Equals(Path.GetExtension(e.DialogPath), ".png", StringComparison.OrdinalIgnoreCase))
            {
                gifCreater.images = new Image[] { region.DrawToBitmap() };
                gifCreater.imgPerFrame = -1;
            }
            else if (region.CurrentPlotType == PlotType.Plot2D)
            {
                // There is one frame per entry of CuttingPlanesAngleA. Each pass sets the angle,
                // refreshes and actualizes the renderer, and then takes a snapshot, so image i
                // shows angle i.
                gifCreater.images = new Image[region.CuttingPlanesAngleA.Length];
                for (i = 0; i < region.CuttingPlanesAngleA.Length; ++i)
                {
                    renderer.cutPlaneAngle = region.CuttingPlanesAngleA[i];
                    renderer.Refresh();
                    renderer.Actualize();
                    gifCreater.images[i] = region.DrawToBitmap();
                }
                // Returns the renderer to the angle of the region's current frame so the plot on
                // screen looks as it did before the export. region.frames must be a valid index
                // into CuttingPlanesAngleA.
                renderer.cutPlaneAngle = region.CuttingPlanesAngleA[region.frames];
                renderer.Refresh();
                renderer.Actualize();
            }
            else if (region.CurrentPlotType == PlotType.Plot3D)
            {
                // This is the 3D counterpart of the loop above and uses the second angle set,
                // CuttingPlanesAngleB, through cutPlaneAngleB.
                gifCreater.images = new Image[region.CuttingPlanesAngleB.Length];
                for (i = 0; i < region.CuttingPlanesAngleB.Length; ++i)
                {
                    renderer.cutPlaneAngleB = region.CuttingPlanesAngleB[i];
                    renderer.Refresh();
                    renderer.Actualize();
                    gifCreater.images[i] = region.DrawToBitmap();
                }
                // Restores cutPlaneAngleB to the current frame. region.frames must also index
                // CuttingPlanesAngleB.
                renderer.cutPlaneAngleB = region.CuttingPlanesAngleB[region.frames];
                renderer.Refresh();
                renderer.Actualize();
            }
            gifCreater.onStatusChanged += new StatusEventHandler(region.gifCreater_onStatusChanged);
            gifCreater.delayTime = region.delayTime;
            // The encoder runs on a background thread, so the menu action returns at once.
            // IsBackground means this thread does not keep the process alive.
            Thread t = new Thread(new ThreadStart(gifCreater.Create));
            t.IsBackground = true;
            t.Start();
        }
        MenuButton[] IPluginCustomRegion.GetContextMenuItems(MenuContext arg)
        {
            MenuButton smCoord = new MenuButton(GlobalParams.StringsGUI[156], new ButtonAction(ShowAttributes));
            MenuButton reflect = new MenuButton(GlobalParams.StringsGUI[530], new ButtonAction(Reflect));
            MenuButton plots = new MenuButton(GlobalParams.StringsGUI[525]);
            MenuButton animationSpeed = new MenuButton(GlobalParams.StringsGUI[526]);
            MenuButton separator = new MenuButton("-");
            MenuButton saveCur = new MenuButton(GlobalParams.StringsGUI[76] + "...", new ButtonAction(SaveAsGif));

            // The checked states copy the first selected region. The ShowAttributes and Reflect
            // handlers set the negation of Checked, so a click flips the current value.
            smCoord.Checked = ((PlotRegion)arg.CurrentRegions[0]).ShowAttributes;
            reflect.Checked = ((PlotRegion)arg.CurrentRegions[0]).Reflection;
            saveCur.SaveFileFilter = "GIF (*.Gif)|*.Gif|Portable network graphic(*.png)|*.png";

            // These are the delay choices. The one equal to the region's delayTime is shown
            // checked, and all are disabled while animation is stopped (animationType -1).
            foreach (int intValue in new int[] { 1, 2, 5, 10, 20, 25, 50 })
            {
                string str = intValue.ToString();
                // The delegate captures arg and looks up CurrentRegions[0] at click time. It turns
                // the label back into a number, so clicking "25" sets delayTime to 25.
                MenuButton button5 = new MenuButton(str, new ButtonAction(delegate(MenuButtonArgs e)
                {
                    ((PlotRegion)arg.CurrentRegions[0]).delayTime = GetNumber(e.Text);
                }));
                if (intValue == ((PlotRegion)arg.CurrentRegions[0]).delayTime)
                {
                    button5.Checked = true;
                }
                if (((PlotRegion)arg.CurrentRegions[0]).animationType == -1)
                {
                    button5.Enabled = false;
                }
                animationSpeed.AppendChild(button5);
            }
            MenuButton autorotation = new MenuButton(GlobalParams.StringsGUI[534], new ButtonAction(delegate(MenuButtonArgs e)
            {
                // autoRotation and autoScroll are static, so a toggle affects every PlotRegion.
                // The click also switches this region to 3D animation (auto-scroll switches it to
                // 2D).
                PlotRegion.autoRotation = !PlotRegion.autoRotation;
                ((PlotRegion)arg.CurrentRegions[0]).animationType = (int)PlotType.Plot3D;
            }));
            MenuButton autoScroll = new MenuButton(GlobalParams.StringsGUI[535], new ButtonAction(delegate(MenuButtonArgs e)
            {
                PlotRegion.autoScroll = !PlotRegion.autoScroll;
                ((PlotRegion)arg.CurrentRegions[0]).animationType = (int)PlotType.Plot2D;
            }));
            MenuButton stop = new MenuButton(GlobalParams.StringsGUI[533], new ButtonAction(delegate(MenuButtonArgs e)
            {
                ((PlotRegion)arg.CurrentRegions[0]).animationType = -1;
            }));
            MenuButton animation2D = new MenuButton(GlobalParams.StringsGUI[531], new ButtonAction(delegate(MenuButtonArgs e)
            {
                ((PlotRegion)arg.CurrentRegions[0]).animationType = (int)PlotType.Plot2D; ;
            }));
            MenuButton animation3D = new MenuButton(GlobalParams.StringsGUI[532], new ButtonAction(delegate(MenuButtonArgs e)
            {
                ((PlotRegion)arg.CurrentRegions[0]).animationType = (int)PlotType.Plot3D;
            }));
            autorotation.ShortcutKey = Keys.LButton | Keys.RButton | Keys.MButton | Keys.Space | Keys.Alt;
            autoScroll.ShortcutKey = Keys.LButton | Keys.MButton | Keys.Space | Keys.Alt;
            stop.Checked = ((PlotRegion)arg.CurrentRegions[0]).animationType == -1;
            // Each mode item is checked for the value its own handler sets.
            animation2D.Checked = ((PlotRegion)arg.CurrentRegions[0]).animationType == (int)PlotType.Plot2D;
            animation3D.Checked = ((PlotRegion)arg.CurrentRegions[0]).animationType == (int)PlotType.Plot3D;

            animationSpeed.AppendChild(new MenuButton("-"));
            animationSpeed.AppendChild(autorotation);
            animationSpeed.AppendChild(autoScroll);
            animationSpeed.AppendChild(new MenuButton("-"));
            animationSpeed.AppendChild(stop);
            animationSpeed.AppendChild(animation2D);
            animationSpeed.AppendChild(animation3D);

            // The whole animation submenu is disabled while no function is selected, whether
            // userFunction is null or empty.
            if (string.IsNullOrEmpty(((PlotRegion)arg.CurrentRegions[0]).userFunction))
            {
                animationSpeed.Enabled = false;
            }
            // With no formulas there are two cases. If userFunction is null, the submenu offers an
            // evaluate action. Otherwise, including an empty string, it shows a disabled
            // placeholder.
            if (((PlotRegion)arg.CurrentRegions[0]).formulas.Count == 0)
            {
                if (((PlotRegion)arg.CurrentRegions[0]).userFunction == null)
                {
                    plots.AppendChild(GlobalParams.StringsGUI[527], new ButtonAction(delegate(MenuButtonArgs e)
                    {
                        ((PlotRegion)arg.CurrentRegions[0]).EvaluateClick();
                    }));
                }
                else
                {
                    MenuButton noFormulas = new MenuButton(GlobalParams.StringsGUI[528]);
                    noFormulas.Enabled = false;
                    plots.AppendChild(noFormulas);
                }
            }
            else if (!string.IsNullOrEmpty(((PlotRegion)arg.CurrentRegions[0]).userFunction))
            {
                // With formulas present and a function selected, this item first clears the
                // selection back to null, and a separator follows it.
                plots.AppendChild(new MenuButton(GlobalParams.StringsGUI[90], new ButtonAction(delegate(MenuButtonArgs e)
                {
                    ((PlotRegion)arg.CurrentRegions[0]).userFunction = null;
                })));
                plots.AppendChild(new MenuButton("-"));
            }
            foreach (string formula in ((PlotRegion)arg.CurrentRegions[0]).formulas)
            {
                // Each formula's label is its own text, so a click makes that text the region's
                // userFunction. The item matching the current function is checked.
                MenuButton button3 = new MenuButton(formula, new ButtonAction(delegate(MenuButtonArgs e)
                {
                    ((PlotRegion)arg.CurrentRegions[0]).userFunction = e.Text;
                }));
                if (formula == ((PlotRegion)arg.CurrentRegions[0]).userFunction)
                {
                    button3.Checked = true;
                }
                plots.AppendChild(button3);
            }
            // The order of this array is the order of the items in the context menu.
            MenuButton[] buttonArray = new MenuButton[] { smCoord, reflect, plots, animationSpeed, separator, saveCur };
            return buttonArray;
        }
        AssemblyInfo[] IPlugin.Dependences
        {
            get { return this.dependence; }
        }
        private void AnimationClick(MenuButtonArgs e)
        {
            PlotRegion pr = (new PlotRegion());
            // The base size is 350 on desktop and 220 on other platforms, with a height of lim /
            // 1.5 truncated, e.g. 350 gives 350×233 and 220 gives 220×146, before screen scaling.
            int lim = 350;
            if (GlobalParams.Platform != PlatformType.Desktop)
            {
                lim = 220;
            }
            pr.Size = new Size(GlobalParams.ScreenFactorAccept(lim), GlobalParams.ScreenFactorAccept((int)(lim / 1.5)));
            // The command string is the only thing that differs from PlotterClick, which otherwise
            // follows the same steps.
            pr.OnCommandSend("animation");
            // SetDefaultCoordSys is called twice, first with false and then with its default
            // argument, before the region is returned through e.CurrentRegion.
            pr.SetDefaultCoordSys(false);
            pr.SetDefaultCoordSys();
            e.CurrentRegion = pr;
        }
        private void PlotterClick(MenuButtonArgs e)
        {

            PlotRegion pr = new PlotRegion();
            int lim = 350;
            if (GlobalParams.Platform != PlatformType.Desktop)
            {
                lim = 220;
            }
            pr.Size = new Size(GlobalParams.ScreenFactorAccept(lim), GlobalParams.ScreenFactorAccept((int)(lim / 1.5)));
            // Same sizing and coordinate setup as AnimationClick, with the "plotter" command
            // instead.
            pr.OnCommandSend("plotter");
            pr.SetDefaultCoordSys(false);
            pr.SetDefaultCoordSys();
            e.CurrentRegion = pr;
        }
        /// <summary>
        /// The number a speed button shows as its label (the labels are plain integers).
        /// </summary>
        private static int GetNumber(string text)
        {
            return int.Parse(text);
        }
        private void ShowAttributes(MenuButtonArgs e)
        {
            ((PlotRegion)e.CurrentRegion).ShowAttributes = !e.MenuButton.Checked;
        }
        private void Reflect(MenuButtonArgs e)
        {
            ((PlotRegion)e.CurrentRegion).Reflection = !e.MenuButton.Checked;
        }

        void IPlugin.Initialize()
        {
            // The host application at version 0.90 or later is required, identified by its GUID
            // (GlobalParams.Info).
            this.dependence = new AssemblyInfo[] { new AssemblyInfo("PlotRegion", new Version(0, 90), new Guid("2a2c1842-e921-404c-8a25-2ddf13b8fc5c")) };
            // The plugin contributes one top-level menu holding two items that create regions,
            // plotter and animation.
            MenuButton[] buttonArray = new MenuButton[1];
            MenuButton regionMenu = new MenuButton(GlobalParams.StringsGUI[151]);
            MenuButton plotter = new MenuButton(GlobalParams.StringsGUI[152], new ButtonAction(PlotterClick));
            MenuButton animation = new MenuButton(GlobalParams.StringsGUI[153], new ButtonAction(AnimationClick));
            plotter.Behavior = MenuButtonBehavior.RegionCreator;
            plotter.Icon = GlobalParams.GetImageFromResources(Assembly.GetExecutingAssembly(), "plotter.bmp");
            plotter.ShortcutKeyDisplayString = "";
            animation.Behavior = MenuButtonBehavior.RegionCreator;
            regionMenu.AppendChild(plotter);
            regionMenu.AppendChild(animation);
            buttonArray[0] = regionMenu;
            this.menuItems = buttonArray;
            // An empty array, rather than null, signals that no file types are accepted for drag
            // and drop.
            dragAndDropSupport = new DragAndDropFileType[] { };
            // The counter cycles over about one second of timer ticks. With an Interval of 50 the
            // limit is 1000 / 50 - 1 = 19, so it runs 0 to 19 and wraps. With an Interval above
            // 1000 the limit is -1, so the counter stays at 0.
            PlotRegion.et.Tick += new EventHandler(delegate(object sender, EventArgs e)
            {
                if (PlotRegion.counter >= 1000 / PlotRegion.et.Interval - 1)
                {
                    PlotRegion.counter = 0;
                }
                else PlotRegion.counter++;
            });
        }

        void IDisposable.Dispose()
        {
        }
    }
}
