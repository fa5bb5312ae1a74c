/*
 * Plugs a plot region type into the host: Initialize fills the dependency list and import menu and
 * hooks the shared animation timer, and the interface getters return those fields afterwards.
 * Import handlers create and size new PlotRegion instances. The context menu is rebuilt from a
 * region's state each time it opens, and its handlers act on the region carried by MenuButtonArgs.
 * Export renders one bitmap, or one bitmap per animation frame, and hands them to
 * ExportCurrentGraph on a background thread.
 */
using System;
using System.Windows.Forms;
using TalviMex.Manager;
using System.Drawing;
using System.Threading;

namespace TalviMex.Control
{
    public partial class Implementer : IPluginCustomRegion, TalviMex.Manager.IPlugin, System.IDisposable
    {
        /// <summary>
        /// Set only in Initialize, so the getters below return null until Initialize has run; the
        /// same holds for the two menu and file-type fields.
        /// </summary>
        private TalviMex.Manager.AssemblyInfo[] dependences;
        private MenuButton[] menuImport;
        private DragAndDropFileType[] FileTypesItems;

        #region IPluginCustomRegion Members

        MenuButton[] IPluginCustomRegion.MenuItems
        {
            get
            {
                return menuImport;
            }
        }

        DragAndDropFileType[] IPluginCustomRegion.DragAndDropFileTypes
        {
            get
            {
                return FileTypesItems;
            }
        }

        bool IPluginCustomRegion.IsCurrentClipboardSupported
        {
            get
            {
                // Only Unicode text on the clipboard counts as supported; other formats report
                // false.
                IDataObject fileData = Clipboard.GetDataObject();
                return fileData.GetDataPresent(DataFormats.UnicodeText);
            }
        }

        RegionBase IPluginCustomRegion.CreateNew()
        {
            return new PlotRegion();
        }

        MenuButton[] IPluginCustomRegion.GetContextMenuItems(RegionBase reg)
        {
            PlotRegion plot = reg as PlotRegion;

            // The menu is built fresh on every call, so check marks and enabled states always
            // mirror the region's current state rather than a cached menu.
            MenuButton pause = new MenuButton(GlobalParams.StringsGUI[156], new ButtonAction(pause_Click));
            MenuButton freeze = new MenuButton(GlobalParams.StringsGUI[530], new ButtonAction(freeze_Click));
            MenuButton export = new MenuButton(GlobalParams.StringsGUI[525]);
            MenuButton animation = new MenuButton(GlobalParams.StringsGUI[526]);
            MenuButton separetor0 = new MenuButton("-");
            MenuButton plotsaveas = new MenuButton(GlobalParams.StringsGUI[76] + "\u2026", new ButtonAction(exportMenu_Click));

            pause.Checked = plot.Paused();
            freeze.Checked = plot.Frozen();
            plotsaveas.SaveFileFilter = "Portable network graphic(*.png)|*.png|Windows metafiles(*.wmf)|*.wmf|All files|*.*";

            // Fixed speed choices; the one equal to AnimationSpeed gets a check mark, and all of
            // them are disabled while the mode is -1, the same value that checks the radio item
            // below.
            foreach (int n in new int[] { 1, 2, 5, 10, 20, 25, 50 })
            {
                MenuButton speedButton = new MenuButton(n.ToString(), new ButtonAction(speed_Click));
                if (n == plot.AnimationSpeed)
                {
                    speedButton.Checked = true;
                }
                if (plot.AnimationMode() == -1)
                {
                    speedButton.Enabled = false;
                }
                animation.AppendChild(speedButton);
            }

            MenuButton animationMode = new MenuButton(GlobalParams.StringsGUI[534], new ButtonAction(animationMode_Click));
            MenuButton reverseAnimation = new MenuButton(GlobalParams.StringsGUI[535], new ButtonAction(reverseAnimation_Click));

            MenuButton radio = new MenuButton(GlobalParams.StringsGUI[533], new ButtonAction(animationRadio_Click));
            MenuButton once = new MenuButton(GlobalParams.StringsGUI[531], new ButtonAction(animationOnce_Click));
            MenuButton looped = new MenuButton(GlobalParams.StringsGUI[532], new ButtonAction(animationLooped_Click));

            animationMode.ShortcutKey = Keys.Alt | Keys.Right;
            reverseAnimation.ShortcutKey = Keys.Alt | Keys.Left;

            // Exactly one of these three is checked for modes -1, 1 and 0; any other mode value
            // leaves all three unchecked.
            radio.Checked = (plot.AnimationMode() == -1);
            once.Checked = (plot.AnimationMode() == 1);
            looped.Checked = (plot.AnimationMode() == 0);

            animation.AppendChild(new MenuButton("-"));
            animation.AppendChild(animationMode);
            animation.AppendChild(reverseAnimation);

            animation.AppendChild(new MenuButton("-"));
            animation.AppendChild(radio);
            animation.AppendChild(once);
            animation.AppendChild(looped);
            // With no current variable, the whole animation submenu, speeds and modes included, is
            // disabled.
            if (string.IsNullOrEmpty(plot.CurrentVariable))
            {
                animation.Enabled = false;
            }

            // With no variables, the submenu offers the item bound to hvgm_click only when
            // CurrentVariable is null; an empty-string CurrentVariable gets a disabled item
            // instead.
            if (plot.Variables.Count == 0)
            {
                if (plot.CurrentVariable == null)
                {
                    export.AppendChild(GlobalParams.StringsGUI[527], new ButtonAction(hvgm_click));
                }
                else
                {
                    MenuButton currentButton = new MenuButton(GlobalParams.StringsGUI[528]);
                    currentButton.Enabled = false;
                    export.AppendChild(currentButton);
                }
            }
            else
            {
                // The extra item and separator appear only when a current variable is set; each
                // variable then becomes one entry, checked when it matches CurrentVariable.
                if (!string.IsNullOrEmpty(plot.CurrentVariable))
                {
                    export.AppendChild(new MenuButton(GlobalParams.StringsGUI[90], new ButtonAction(everythingButton_Click)));
                    export.AppendChild(new MenuButton("-"));
                }

                foreach (string region in plot.Variables)
                {
                    MenuButton currentButton = new MenuButton(region, new ButtonAction(currentButton_Click));
                    if (region == plot.CurrentVariable)
                    {
                        currentButton.Checked = true;
                    }
                    export.AppendChild(currentButton);

                }
            }

            // Order of this array is the order of the top-level context entries.
            return new MenuButton[] { pause, freeze, export, animation, separetor0, plotsaveas };
        }

        #endregion

        #region IPlugin Members

        TalviMex.Manager.AssemblyInfo[] TalviMex.Manager.IPlugin.Dependences
        {
            get
            {
                return dependences;
            }
        }

        void TalviMex.Manager.IPlugin.Initialize()
        {
            dependences = new TalviMex.Manager.AssemblyInfo[] {
                new AssemblyInfo("canvas", new Version(0, 90), new Guid("{C14ADD71-C3E8-4434-AE54-18D9AA937E8C}"))
            };

            // Builds one top-level submenu holding the 2D and 3D import entries; only the 2D entry
            // gets an icon and a displayed shortcut.
            MenuButton plots = new MenuButton(GlobalParams.StringsGUI[151]);
            MenuButton import2D = new MenuButton(GlobalParams.StringsGUI[152], new ButtonAction(import2D_Click));
            MenuButton import3D = new MenuButton(GlobalParams.StringsGUI[153], new ButtonAction(import3D_Click));

            import2D.Behavior = MenuButtonBehavior.Recent;
            import2D.Icon = GlobalParams.GetImageFromResources(this.GetType().Assembly, "plot2d");
            import2D.ShortcutKeyDisplayString = "Ctrl+Shift+2";

            import3D.Behavior = MenuButtonBehavior.Recent;

            plots.AppendChild(import2D);
            plots.AppendChild(import3D);
            menuImport = new MenuButton[] { plots };

            // An empty array, so no file types are offered for drag and drop.
            FileTypesItems = new DragAndDropFileType[] { };

            // The timer is static on PlotRegion, so this one handler drives the shared TickCounter
            // for every plot region.
            PlotRegion.timer.Tick += new EventHandler(tick);

        }

        void System.IDisposable.Dispose()
        {
        }

        #endregion

        #region Export menu event handler
        private void exportMenu_Click(MenuButtonArgs b)
        {
            PlotRegion plotRegion = b.CurrentRegion as PlotRegion;
            string initialExportedFolder = b.DialogPath;
            Image[] imgs = null;
            int animationMode = plotRegion.AnimationMode();

            // A single still image is used when the mode is -1 or neither frame list has any
            // frames, so a 2D or 3D animation with frames is exported frame by frame.
            if (animationMode == -1 || (plotRegion.Frames2D.Length == 0 && plotRegion.Frames3D.Length == 0))
            {
                imgs = new Image[1];
                imgs[0] = plotRegion.DrawToBitmap();
                animationMode = -1;
            }
            else if (plotRegion.GetPlotType() == PlotType.Plot2D)
            {
                imgs = new Image[plotRegion.Frames2D.Length];
                // Each frame is loaded into the plot, refreshed and actualized before capture, so
                // every bitmap shows that frame; afterwards the frame at CurrentFrame is restored
                // so the visible plot is left as it was.
                for (int i = 0; i < plotRegion.Frames2D.Length; i++)
                {
                    plotRegion.Plot.Frame2D = plotRegion.Frames2D[i];
                    plotRegion.Plot.Refresh();
                    plotRegion.Plot.Actualize();
                    imgs[i] = plotRegion.DrawToBitmap();
                }
                plotRegion.Plot.Frame2D = plotRegion.Frames2D[plotRegion.CurrentFrame];
                plotRegion.Plot.Refresh();
                plotRegion.Plot.Actualize();
            }
            else if (plotRegion.GetPlotType() == PlotType.Plot3D)
            {
                imgs = new Image[plotRegion.Frames3D.Length];
                for (int i = 0; i < plotRegion.Frames3D.Length; i++)
                {
                    plotRegion.Plot.Frame3D = plotRegion.Frames3D[i];
                    plotRegion.Plot.Refresh();
                    plotRegion.Plot.Actualize();
                    imgs[i] = plotRegion.DrawToBitmap();
                }
                plotRegion.Plot.Frame3D = plotRegion.Frames3D[plotRegion.CurrentFrame];
                plotRegion.Plot.Refresh();
                plotRegion.Plot.Actualize();
            }

            // Export runs on a background thread, so the UI stays responsive and the thread will
            // not keep the process alive; progress reaches the region through
            // gifCreater_onStatusChanged, and AnimationSpeed is passed as the time value.
            ExportCurrentGraph p = new ExportCurrentGraph(imgs);
            p.DialogPath = initialExportedFolder;
            p.Time = plotRegion.AnimationSpeed;
            p.onStatusChanged += new StatusEventHandler(plotRegion.gifCreater_onStatusChanged);
            Thread t = new Thread(new ThreadStart(p.Export));
            t.IsBackground = true;
            t.Start();
        }

        #endregion

        #region Import event handlers
        private void import2D_Click(MenuButtonArgs b)
        {
            PlotRegion pr = new PlotRegion();
            // Width is 350 on desktop and 220 elsewhere, with height width/1.5 truncated: 350
            // gives 233 and 220 gives 146, both then passed through ScreenFactorAccept.
            int size = 350;
            if (GlobalParams.Platform != PlatformType.Desktop)
            {
                size = 220;
            }
            pr.Size = new System.Drawing.Size(GlobalParams.ScreenFactorAccept(size), GlobalParams.ScreenFactorAccept((int)(((double)size) / 1.5)));
            // A fixed command string is sent to the new region before the two Recalculate calls;
            // the 3D handler differs only in the last word of this string.
            pr.OnCommandSend("\xf9e3plot\x1:\xa5\xaa\x6:two");
            pr.Recalculate(false);
            pr.Recalculate();
            // Assigning the region to the args is how the new plot is returned to the caller.
            b.CurrentRegion = pr;
        }
        private void import3D_Click(MenuButtonArgs b)
        {
            PlotRegion pr = new PlotRegion();
            int size = 350;
            if (GlobalParams.Platform != PlatformType.Desktop)
            {
                size = 220;
            }
            pr.Size = new System.Drawing.Size(GlobalParams.ScreenFactorAccept(size), GlobalParams.ScreenFactorAccept((int)(((double)size) / 1.5)));
            pr.OnCommandSend("\xf9e3plot\x1:\xa5\xaa\x6:three");
            pr.Recalculate(false);
            pr.Recalculate();
            b.CurrentRegion = pr;
        }
        #endregion

        #region Context="plot" event handlers
        /// <summary>
        /// Passes the inverse of the item's checked state, so clicking toggles pausing relative to
        /// what the menu showed; freeze_Click works the same way.
        /// </summary>
        private void pause_Click(MenuButtonArgs b)
        {
            (b.CurrentRegion as PlotRegion).Paused(!b.MenuItemChecked);
        }
        private void freeze_Click(MenuButtonArgs b)
        {
            (b.CurrentRegion as PlotRegion).Frozen(!b.MenuItemChecked);
        }
        #endregion

        #region Animation
        /// <summary>
        /// Counts timer ticks in a cycle of about one second: the counter runs from 0 up to 1000 /
        /// Interval - 1, using integer division, then wraps to 0. With Interval 50 the limit is 19,
        /// so 20 ticks make one cycle; with Interval above 1000 the limit is -1 and the counter is
        /// reset on every tick.
        /// </summary>
        private static void tick(object sender, EventArgs e)
        {
            if (PlotRegion.TickCounter >= 1000 / PlotRegion.timer.Interval - 1)
            {
                PlotRegion.TickCounter = 0;
            }
            else
            {
                PlotRegion.TickCounter++;
            }
        }
        #endregion
    }
}
