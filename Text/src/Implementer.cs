/*
 * Plugs a plain-text region type into the host. Initialize fills in the dependency list, a single
 * menu command and a .txt drag-and-drop handler, and the interface properties then hand these out.
 * The menu command and CreateNew each produce an empty TextRegion. Dropping a file yields a
 * TextRegion holding that file's contents decoded as UTF-8. Initialize must run before the
 * properties are read, since the three arrays stay null until then.
 */
using System;
using System.Text;
using TalviMex.Manager;
using TalviMex.Control;
using System.Resources;
using System.Drawing;
using System.Reflection;
using System.IO;

namespace TalviMex.Control
{
    public class Implementer : IPluginCustomRegion, IPlugin, IDisposable
    {
        /// <summary>
        /// Set only by Initialize; before that call the Dependences, MenuItems and
        /// DragAndDropFileTypes properties return null.
        /// </summary>
        private AssemblyInfo[] hostassemblies_;
        private MenuButton[] menuitems_;
        private DragAndDropFileType[] draganddropfiletypes_;

        public Implementer()
        { }

        #region IPluginCustomRegion Members
        MenuButton[] IPluginCustomRegion.MenuItems
        {
            get { return menuitems_; }
        }

        DragAndDropFileType[] IPluginCustomRegion.DragAndDropFileTypes
        {
            get { return draganddropfiletypes_; }
        }

        bool IPluginCustomRegion.IsCurrentClipboardSupported
        {
            get 
            {
                System.Windows.Forms.IDataObject data = System.Windows.Forms.Clipboard.GetDataObject();
                // GetDataObject may return null when the clipboard is empty: nothing to paste.
                return data != null && data.GetDataPresent(System.Windows.Forms.DataFormats.UnicodeText);
            }
        }

        RegionBase IPluginCustomRegion.CreateNew()
        {
            return new TextRegion();
        }
        
        /// <summary>
        /// Returns an empty array whatever the kind, so this plugin offers no context-menu entries.
        /// </summary>
        MenuButton[] IPluginCustomRegion.GetContextMenuItems(MenuContext kind)
        {
            return new MenuButton[0];
        }
	    #endregion
        
        #region IPlugin Members
        AssemblyInfo[] IPlugin.Dependences
        {
            get { return hostassemblies_; }
        }
        
        /// <summary>
        /// Menu action wired up in Initialize: it hands the host a fresh, empty TextRegion through
        /// the event arguments.
        /// </summary>
        void createPlainText(MenuButtonArgs ev)
        {
            TextRegion region = new TextRegion();
            ev.CurrentRegion = region;
        }
        
        /// <summary>
        /// Drop handler for .txt files. If opening or reading fails, the error message is shown in
        /// a message box and the region is still returned with its text unset, rather than the
        /// exception propagating.
        /// </summary>
        RegionBase processDragAndDrop(string path)
        {
            TextRegion region = new TextRegion();
            
            try
            {
                FileStream fs = new FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                try
                {
                    // The buffer is sized to the whole file length, so one Read normally fills it;
                    // each pass decodes the entire buffer as UTF-8 and appends the result.
                    byte[] b = new byte[fs.Length];
                    UTF8Encoding temp = new UTF8Encoding(true);
                    string text = "";
                    while (fs.Read(b, 0, b.Length) > 0)
                    {
                        text += temp.GetString(b, 0, b.Length);
                    }
                    region.Text = text;
                } finally { fs.Dispose(); }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            return region;
        }

        void IPlugin.Initialize()
        {
            // Version 0.90 and this Guid (GlobalParams.Info's) name the host program as the
            // dependency, so changing them changes what the host matches.
            hostassemblies_ = new AssemblyInfo[] { new AssemblyInfo("TextRegion", new Version(0, 90), new Guid("2a2c1842-e921-404c-8a25-2ddf13b8fc5c")) };
            MenuButton item = new MenuButton(
                GlobalParams.StringsGUI[(int)StringsGUI.StringID.textregion_MenuItem],
                 new ButtonAction(this.createPlainText)
            );
            // This only sets the text shown beside the command (Implementer.2.cs's: Ctrl+T is the
            // picture plugin's blank picture).
            item.ShortcutKeyDisplayString = "Ctrl+Shift+T";
            // Marks the command as one that creates a region, which createPlainText supplies
            // through the event arguments.
            item.Behavior = MenuButtonBehavior.CreateNewRegion;
            item.Icon = GlobalParams.GetImageFromResources(
                Assembly.GetExecutingAssembly(), "newregion.ico"
                );
            item.Index = 0;
            menuitems_ = new MenuButton[] { item };
            // Only the .txt extension is registered, and it is routed to processDragAndDrop.
            draganddropfiletypes_ = new DragAndDropFileType[]
            {
                new DragAndDropFileType(new string[] {".txt"},
                    new DragAndDropAction(this.processDragAndDrop))
            };
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Nothing to release: the class holds only the arrays built in Initialize.
        /// </summary>
        void IDisposable.Dispose()
        {
        }
        #endregion
    }
}
