/*
 * Plugs a picture region type into the host: Initialize builds the dependency list, the Insert
 * menu and the drag-and-drop file types, which the interface properties then hand out. The menu
 * handlers and the drop handler create PictureRegion instances, either blank or loaded from a
 * file. The context menu switches a region between read-only and editable, and can also reload the
 * region's image. The properties return null until Initialize has run.
 */
using System;
using TalviMex.Manager;
using TalviMex.Control;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;

namespace TalviMex.Control
{
    class Implementer : IPluginCustomRegion, IPlugin
    {
        /// <summary>
        /// Filled only by Initialize; it stays null before that call.
        /// </summary>
        private AssemblyInfo[] dependences;
        /// <summary>
        /// Holds the single top-level Insert menu, which is built in Initialize.
        /// </summary>
        private MenuButton[] menuButtons;
        /// <summary>
        /// Maps image extensions to InsertPictureFromFile, so dropping a file follows the same path
        /// as picking one in the dialog.
        /// </summary>
        private DragAndDropFileType[] dragAndDropFileTypes;

        #region IPluginCustomRegion Members
        MenuButton[] IPluginCustomRegion.MenuItems
        {
            get
            {
                return menuButtons;
            }
        }

        DragAndDropFileType[] IPluginCustomRegion.DragAndDropFileTypes
        {
            get
            {
                return dragAndDropFileTypes;
            }
        }

        bool IPluginCustomRegion.IsCurrentClipboardSupported
        {
            get
            {
                // Only bitmap data is accepted; other clipboard formats such as a file list, or an
                // empty clipboard (no data object), make this false.
                IDataObject clipboardData = Clipboard.GetDataObject();
                return clipboardData != null && clipboardData.GetDataPresent(DataFormats.Bitmap);
            }
        }

        RegionBase IPluginCustomRegion.CreateNew()
        {
            return new PictureRegion();
        }

        /// <summary>
        /// Only the first selected region is read, so with several regions selected, that region's
        /// state sets up both buttons for all of them.
        /// </summary>
        MenuButton[] IPluginCustomRegion.GetContextMenuItems(MenuContext context)
        {
            MenuButton menuButton =
                new MenuButton(GlobalParams.StringsGUI[155], delegate(MenuButtonArgs args)
                {
                    ((PictureRegion)args.CurrentRegion).LoadImageBitmap(
                       ((PictureRegion)args.CurrentRegion).Image, true);
                });
            MenuButton ReadOnlyMenu =
                new MenuButton(GlobalParams.StringsGUI[13], delegate(MenuButtonArgs args)
                {
                    // When the button is unchecked, the image is redrawn at the region's size less
                    // 8 pixels in each dimension before loading. For example, a 208x108 region
                    // gives a 200x100 bitmap. This fixes the current view as the new source image.
                    if (!args.MenuButton.Checked)
                    {
                        Bitmap imageBitmap = new Bitmap(args.CurrentRegion.Size.Width - 8, args.CurrentRegion.Size.Height - 8);
                        using (Graphics graphics = Graphics.FromImage(imageBitmap))
                            graphics.DrawImage(((PictureRegion)args.CurrentRegion).Image, 0, 0, imageBitmap.Width, imageBitmap.Height);
                        ((PictureRegion)args.CurrentRegion).LoadImageBitmap(imageBitmap, false);
                    }
                    ((PictureRegion)args.CurrentRegion).ReadOnly = args.MenuButton.Checked;
                });
            // Reloading the image is offered only while the region is read-only.
            menuButton.Enabled = ((PictureRegion)context.CurrentRegions[0]).ReadOnly;
            // The check mark shows the editable state, so it is the inverse of ReadOnly.
            ReadOnlyMenu.Checked = !((PictureRegion)context.CurrentRegions[0]).ReadOnly;

            return new MenuButton[] { ReadOnlyMenu, menuButton };
        }
        #endregion

        #region IPlugin Members
        AssemblyInfo[] IPlugin.Dependences
        {
            get
            {
                return dependences;
            }
        }
        // buttons.OnClick:
        private void InsertBlankPicture(MenuButtonArgs args)
        {
            // Replacing CurrentRegion is how an InsertRegion-behaviour button hands its new region
            // back to the host.
            args.CurrentRegion = new PictureRegion();
            ((PictureRegion)args.CurrentRegion).ReadOnly = false;
        }

        // buttons.OnClick:
        private void BrowseAndInsertPictureFromFile(MenuButtonArgs args)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "All image files|*.bmp;*.gif;*.jpeg;*.jpg;*.jpe;*.png;*.ico" + "|" +
                "Bitmap files|*.bmp" + "|" +
                "GIF files|*.gif" + "|" +
                "JPEG files|*.jpeg;*.jpg;*.jpe" + "|" +
                "PNG files|*.png" + "|" +
                "Icon files|*.ico";
            // On cancel, CurrentRegion is left untouched, so nothing is inserted.
            if (openFileDialog.ShowDialog() == DialogResult.OK)
                args.CurrentRegion = InsertPictureFromFile(openFileDialog.FileName);
        }

        /// <summary>
        /// Shared by the file dialog and drag-and-drop. The parameter is a file path despite its
        /// name.
        /// </summary>
        private PictureRegion InsertPictureFromFile(string args)
        {
            PictureRegion pictureRegion = new PictureRegion();
            try
            {
                pictureRegion.LoadImage(args);
            }
            catch (Exception ex)
            {
                // On a load failure, the user sees the exception message and the region is still
                // returned without an image.
                MessageBox.Show(ex.Message);
            }
            return pictureRegion;
        }

        void IPlugin.Initialize()
        {
            // The host application at version 0.90 or later is required, identified by its GUID
            // (GlobalParams.Info).
            dependences = new AssemblyInfo[]
                {
                    new AssemblyInfo("TalviMex Studio", new Version(0, 90), new Guid("2a2c1842-e921-404c-8a25-2ddf13b8fc5c"))
                };

            // The Insert parent has no click handler and only groups the two child buttons.
            MenuButton InsertMenu = new MenuButton(GlobalParams.StringsGUI[81]);

            MenuButton InlineMenu = new MenuButton(GlobalParams.StringsGUI[82], InsertBlankPicture);
            MenuButton FileMenu = new MenuButton(GlobalParams.StringsGUI[83] + "...", BrowseAndInsertPictureFromFile);
            // Both children use InsertRegion behaviour, so the region their handlers assign to
            // CurrentRegion is placed by the host.
            InlineMenu.Behavior = MenuButtonBehavior.InsertRegion;
            InlineMenu.ShortcutKey = Keys.T | Keys.Control;
            InlineMenu.ShortcutKeyDisplayString = "Ctrl+T";
            FileMenu.Behavior = MenuButtonBehavior.InsertRegion;
            FileMenu.Icon = GlobalParams.GetImageFromResources(Assembly.GetExecutingAssembly(), "PictureRegion.Resources.inline_image.png");

            InsertMenu.AppendChild(InlineMenu);
            InsertMenu.AppendChild(FileMenu);

            menuButtons = new MenuButton[]
                {
                   InsertMenu,
                };

            // This extension list matches the dialog's "All image files" filter.
            dragAndDropFileTypes = new DragAndDropFileType[]
                {
                    new DragAndDropFileType(new string[]{ ".png", ".bmp", ".gif", ".jpg", ".jpeg", ".jpe", ".ico"}, InsertPictureFromFile),
                };
        }

        /// <summary>
        /// Nothing is held that needs releasing.
        /// </summary>
        void IDisposable.Dispose()
        {
        }
        #endregion
    }
}
