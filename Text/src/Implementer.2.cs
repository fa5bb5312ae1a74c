/*
 * Registers a plain-text region type with the host. Initialize fills the dependency, menu-button
 * and drag-and-drop arrays that the interface properties expose, so those properties return null
 * until it has run. The menu button and the .txt drop handler each hand the host a new TextRegion.
 * The drop handler first loads the file's contents into the region's text. Clipboard pasting is
 * reported as supported only when Unicode text is on the clipboard.
 */
using TalviMex.Manager;
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace TalviMex.Control
{

    public class Implementer :
        IPluginCustomRegion, IPlugin, IDisposable
    {
        /// <summary>
        /// Stays null until IPlugin.Initialize assigns it, as do the two arrays below.
        /// </summary>
        private AssemblyInfo[] dependences;
        private MenuButton[] menuItems;
        private DragAndDropFileType[] dragAndDropFileTypes;

        public Implementer() { }

        #region IPluginCustomRegion Members

        MenuButton[] IPluginCustomRegion.MenuItems => menuItems;
        DragAndDropFileType[] IPluginCustomRegion.DragAndDropFileTypes => dragAndDropFileTypes;

        bool IPluginCustomRegion.IsCurrentClipboardSupported
        {
            get
            {
                // GetDataObject can return null when the clipboard is empty, hence the null check
                // before probing the format.
                IDataObject data = Clipboard.GetDataObject();
                return data != null && data.GetDataPresent(DataFormats.UnicodeText);
            }
        }


        RegionBase IPluginCustomRegion.CreateNew()
        {
            return new TextRegion();
        }


        MenuButton[] IPluginCustomRegion.GetContextMenuItems(RegionBase region)
        {
            // Returns an empty array rather than null, so a text region adds no context-menu
            // entries.
            return new MenuButton[0];
        }

        #endregion

        #region IPlugin Members

        AssemblyInfo[] IPlugin.Dependences => dependences;

        void IPlugin.Initialize()
        {
            // Declares a single dependency on the canvas assembly at version 0.90 or its GUID.
            dependences = new AssemblyInfo[1];
            dependences[0] = new AssemblyInfo
            (
                "canvas",
                new System.Version(0, 90),
                new Guid("282a56fe-17f7-42e6-8826-43a21a4609a9")
            );
            menuItems = new MenuButton[1];
            menuItems[0] = new MenuButton(
                                GlobalParams.StringsGUI[(int)StringsGUIEnum.InsertTextBlock],
                                AddRegionClick);
            menuItems[0].ShortcutKeyDisplayString = "Ctrl+Shift+T";
            menuItems[0].Behavior = MenuButtonBehavior.PushAndStick;
            menuItems[0].Icon = (Image)GlobalParams.GetImageFromResources(Assembly.GetExecutingAssembly(), "TextRegionImage.png");
            menuItems[0].Index = 0;
            dragAndDropFileTypes = new DragAndDropFileType[1];
            dragAndDropFileTypes[0] = new DragAndDropFileType(
                new string[1] { ".txt" },
                AddRegionCreator
            );
        }


        void IDisposable.Dispose()
        {
        }

        #endregion

        private void AddRegionClick(MenuButtonArgs e)
        {
            TextRegion nr = new TextRegion();
            // The host receives the new region through the event argument rather than a return
            // value.
            e.CurrentRegion = nr;
        }

        private RegionBase AddRegionCreator(string fileName)
        {
            TextRegion nr = new TextRegion();

            try
            {
                using (FileStream f = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    // The buffer spans the whole file, so for a 10-byte file the first Read
                    // returns 10, the next returns 0, and the loop decodes once.
                    byte[] b = new byte[f.Length];
                    System.Text.UTF8Encoding temp = new System.Text.UTF8Encoding(true);
                    string t = string.Empty;
                    while (f.Read(b, 0, b.Length) > 0)
                    {
                        t += temp.GetString(b, 0, b.Length);
                    }
                    nr.Text = t;
                }
            }
            catch (Exception ex)
            {
                // On any open or read failure the error is shown and the region is still returned
                // with no text set.
                MessageBox.Show(ex.Message);
            }

            return nr;
        }
    }
}
