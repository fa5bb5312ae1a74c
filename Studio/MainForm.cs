using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TalviMex.Control;
using TalviMex.Manager;

namespace TalviMex
{
    /// <summary>
    /// The main window: the worksheet fills it; the File menu and the plugins' menus stand above it.
    /// Every other command goes through the worksheet's own keyboard handling.
    /// </summary>
    class MainForm : Form
    {
        const string SheetFilter = "TalviMex Studio (*.sm)|*.sm";

        CanvasControl canvas;

        public MainForm()
        {
            ClientSize = new Size(800, 600);
            KeyPreview = true;
            AllowDrop = true;
            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("File");
            file.DropDownItems.Add("New", null, (sender, e) => SetCanvas(new CanvasControl(), null));
            file.DropDownItems.Add("Open...", null, (sender, e) => Open());
            // The worksheet keeps the name of its file, also when a link opens another one in its place.
            file.DropDownItems.Add("Save", null, (sender, e) => Save(string.IsNullOrEmpty(canvas.selfFile) ? null : canvas.selfFile));
            file.DropDownItems.Add("Save As...", null, (sender, e) => Save(null));
            menu.Items.Add(file);
            foreach (PluginInfo info in CanvasControl.CustomRegionPlugins)
                if (info.Enabled)
                    foreach (MenuButton button in ((IPluginCustomRegion)info.Plugin).MenuItems)
                        menu.Items.Add(MenuItem(button, null));
            SetCanvas(new CanvasControl(), null);
            // What a plot's export reports: the file written, or why it failed.
            StatusStrip status = new StatusStrip();
            ToolStripStatusLabel statusText = new ToolStripStatusLabel();
            status.Items.Add(statusText);
            PlotRegion.StatusChanged += (region, text) => statusText.Text = text;
            Controls.Add(status);
            Controls.Add(menu);
            MainMenuStrip = menu;
            // The worksheet scrolls through its own OnMouseWheel, which is not the Control override.
            MouseWheel += (sender, e) => canvas.OnMouseWheel(canvas.PointToClient(PointToScreen(e.Location)), e.Delta);
            Shown += (sender, e) => canvas.Focus();
            DragEnter += (sender, e) => e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
            DragDrop += (sender, e) => Drop((string[])e.Data.GetData(DataFormats.FileDrop));
        }

        void SetCanvas(CanvasControl value, string name)
        {
            if (canvas != null)
            {
                Controls.Remove(canvas);
                canvas.Dispose();
            }
            canvas = value;
            canvas.Dock = DockStyle.Fill;
            canvas.MouseUp += Canvas_MouseUp;
            Controls.Add(canvas);
            canvas.BringToFront();
            canvas.selfFile = name ?? string.Empty;
            Text = (name == null ? string.Empty : Path.GetFileName(name) + " - ") + GlobalParams.Info.Title;
            canvas.Focus();
        }

        /// <summary>
        /// A plugin's menu button; its action may create a region, which goes to the insertion point,
        /// or act on the given region.
        /// </summary>
        ToolStripItem MenuItem(MenuButton button, CommonControl region)
        {
            if (button.Text == "-")
                return new ToolStripSeparator();
            ToolStripMenuItem item = new ToolStripMenuItem(button.Text, button.Icon);
            item.Checked = button.Checked;
            item.Enabled = button.Enabled;
            item.Visible = button.Visible;
            item.ShortcutKeyDisplayString = button.ShortcutKeyDisplayString;
            if (button.ShortcutKey != Keys.None && ToolStripManager.IsValidShortcut(button.ShortcutKey))
                item.ShortcutKeys = button.ShortcutKey;
            foreach (MenuButton child in button.Children)
                item.DropDownItems.Add(MenuItem(child, region));
            if (button.Action != null)
                item.Click += (sender, e) =>
                {
                    MenuButtonArgs args = new MenuButtonArgs { MenuButton = button, CurrentRegion = region };
                    // A button that saves names the file types it writes; the path chosen goes with it.
                    if (!string.IsNullOrEmpty(button.SaveFileFilter))
                        using (SaveFileDialog dialog = new SaveFileDialog { Filter = button.SaveFileFilter })
                        {
                            if (dialog.ShowDialog(this) != DialogResult.OK)
                                return;
                            args.DialogPath = dialog.FileName;
                        }
                    button.Action(args);
                    if (region != null)
                        region.Invalidate();
                    else if (args.CurrentRegion != null)
                        canvas.AddPluginRegion(args.CurrentRegion);
                };
            return item;
        }

        static IPluginCustomRegion PluginOf(CommonControl region)
        {
            foreach (PluginInfo info in CanvasControl.CustomRegionPlugins)
            {
                CommonControl created = info.Enabled ? ((IPluginCustomRegion)info.Plugin).CreateNew() : null;
                if (created != null && created.GetType() == region.GetType())
                    return (IPluginCustomRegion)info.Plugin;
            }
            return null;
        }

        /// <summary>
        /// A right click selects the region under the mouse and offers its plugin's context menu.
        /// </summary>
        void Canvas_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                return;
            canvas.Insert("mouse|" + e.X + "|" + e.Y);
            CommonControl region = canvas.CanvasControls.Find(c => c.Focused || c.Selected);
            IPluginCustomRegion plugin = region == null ? null : PluginOf(region);
            if (plugin == null)
                return;
            MenuButton[] items = plugin.GetContextMenuItems(new MenuContext { CurrentRegions = new[] { region } });
            if (items == null || items.Length == 0)
                return;
            ContextMenuStrip menu = new ContextMenuStrip();
            foreach (MenuButton button in items)
                menu.Items.Add(MenuItem(button, region));
            menu.Show(canvas, e.Location);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // The worksheet pastes its own data, text and pictures; anything else is offered to the plugins.
            if (keyData == (Keys.Control | Keys.V) && canvas.Focused)
            {
                // Reading the clipboard lets the key's release through under X11, so the paste is sent from here.
                IDataObject data;
                // Mono's X11 clipboard throws on some data of other programs: nothing is pasted then.
                try { data = Clipboard.GetDataObject(); }
                catch (Exception) { return true; }
                if (data == null || data.GetDataPresent("MemoryStream") || data.GetDataPresent(DataFormats.Text) || data.GetDataPresent(DataFormats.Bitmap))
                    canvas.Insert("PASTE");
                else
                {
                    foreach (PluginInfo info in CanvasControl.CustomRegionPlugins)
                    {
                        IPluginCustomRegion plugin = (IPluginCustomRegion)info.Plugin;
                        if (!info.Enabled || !plugin.IsCurrentClipboardSupported)
                            continue;
                        CommonControl region = plugin.CreateNew();
                        if (region.Paste())
                        {
                            canvas.AddPluginRegion(region);
                            break;
                        }
                    }
                }
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// A dropped file goes to the plugin whose drag-and-drop types name its extension.
        /// </summary>
        void Drop(string[] files)
        {
            foreach (string file in files)
                foreach (PluginInfo info in CanvasControl.CustomRegionPlugins)
                    if (info.Enabled && ((IPluginCustomRegion)info.Plugin).DragAndDropFileTypes != null)
                        foreach (DragAndDropFileType type in ((IPluginCustomRegion)info.Plugin).DragAndDropFileTypes)
                            if (Array.IndexOf(type.Extensions, Path.GetExtension(file).ToLower()) >= 0)
                            {
                                CommonControl region = type.Action(file);
                                if (region != null)
                                    canvas.AddPluginRegion(region);
                            }
        }

        /// <summary>
        /// The worksheet's own format and the file types the loaded plugins handle with the given behaviour.
        /// </summary>
        static string Filter(FileBehavior behavior)
        {
            string filter = SheetFilter;
            foreach (PluginInfo info in GlobalParams.Plugins)
                if (info.Enabled && info.Plugin is IPluginHandleFileTypes)
                    foreach (FileType type in ((IPluginHandleFileTypes)info.Plugin).FileTypesHandled)
                        if ((type.Behavior & behavior) != 0)
                            filter += "|" + type.Description + " (" + type.JoinExtensions() + ")|" + type.JoinExtensions();
            return filter;
        }

        /// <summary>
        /// The plugin that handles the file's extension with the given behaviour; none for the worksheet's own format.
        /// </summary>
        static IPluginHandleFileTypes PluginFor(FileContext context, FileBehavior behavior)
        {
            foreach (PluginInfo info in GlobalParams.Plugins)
                if (info.Enabled && info.Plugin is IPluginHandleFileTypes)
                    foreach (FileType type in ((IPluginHandleFileTypes)info.Plugin).FileTypesHandled)
                        if ((type.Behavior & behavior) != 0 && Array.IndexOf(type.Extensions, context.Extension) >= 0)
                            return (IPluginHandleFileTypes)info.Plugin;
            return null;
        }

        void Open()
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = Filter(FileBehavior.Open) })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                // The worksheet is read into a new canvas, so a file that fails leaves the open one as it was.
                CanvasControl opened = new CanvasControl();
                try
                {
                    FileContext context = new FileContext(dialog.FileName);
                    IPluginOpenFileTypes plugin = (IPluginOpenFileTypes)PluginFor(context, FileBehavior.Open);
                    if (plugin == null)
                    {
                        // OpenXML shows its own error.
                        if (!opened.OpenXML(dialog.FileName, true, false))
                        {
                            opened.Dispose();
                            return;
                        }
                    }
                    else
                    {
                        List<CommonControl> regions = new List<CommonControl>();
                        using (FileStream stream = File.OpenRead(dialog.FileName))
                            if (!plugin.OpenFileType(stream, regions, context))
                                throw new EvaluationException(Errors.FileHasWrongFormat);
                        opened.PageModel = context.PageModel;
                        foreach (CommonControl region in regions)
                            opened.AddPluginRegion(region, region.Location, false, false);
                        opened.ReCalcInThread(0, opened.CanvasControls.Count - 1);
                    }
                }
                catch (Exception e)
                {
                    opened.Dispose();
                    MessageBox.Show(this, e is EvaluationException ? e.Message : EvaluationException.GetErrorText(Errors.FileHasWrongFormat) + Environment.NewLine + e.Message, GlobalParams.Info.Title);
                    return;
                }
                SetCanvas(opened, dialog.FileName);
            }
        }

        void Save(string name)
        {
            if (name == null)
                using (SaveFileDialog dialog = new SaveFileDialog { Filter = Filter(FileBehavior.Save) })
                {
                    if (dialog.ShowDialog(this) != DialogResult.OK)
                        return;
                    name = dialog.FileName;
                }
            FileContext context = new FileContext(name);
            IPluginSaveFileTypes plugin = (IPluginSaveFileTypes)PluginFor(context, FileBehavior.Save);
            using (FileStream stream = File.Create(name))
            {
                if (plugin == null)
                    canvas.SaveToXML(stream, true);
                else
                {
                    context.WorksheetSize = canvas.CanvasSize;
                    plugin.SaveFileType(stream, new RegionsEnumerator(canvas.CanvasControls), context);
                }
            }
            // An export is not the worksheet's file: Save goes on writing the file it was opened from or saved to.
            if (plugin == null || PluginFor(context, FileBehavior.Open) != null)
            {
                canvas.selfFile = name;
                Text = Path.GetFileName(name) + " - " + GlobalParams.Info.Title;
            }
        }
    }
}
