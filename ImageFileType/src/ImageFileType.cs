/*
 * Exports a worksheet as a raster image file. Initialize fills the dependency and handled-type
 * arrays that the two properties return, so both return null until it has run. SaveFileType draws
 * each visible region onto a white bitmap the size of the worksheet, shifted up by the
 * enumerator's top correction, and writes it to the stream in the format chosen by the file
 * extension.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

using TalviMex;
using TalviMex.Manager;
using TalviMex.Math;
using TalviMex.Control;

namespace ImageFileType
{
    public class ImageFileType: IPluginSaveFileTypes, IPluginHandleFileTypes
    {
        #region members
        private AssemblyInfo[] dependences;
        private FileType[] fileTypesHandled;
        #endregion

        #region IPluginSaveFileType
        bool IPluginSaveFileTypes.SaveFileType(Stream stream, RegionsEnumerator enumerator, FileContext context)
        {
            // Only these four lower-case extensions are accepted; any other extension returns
            // false without writing anything to the stream.
            if (context.Extension == ".png" || context.Extension == ".bmp" || context.Extension == ".gif" || context.Extension == ".jpg")
            {
                Bitmap n = new Bitmap(context.WorksheetSize.Width, context.WorksheetSize.Height);
                using (Graphics graphics = Graphics.FromImage(n))
                {
                    // A new Bitmap starts fully transparent, so clearing gives areas that no
                    // region covers a white background in every output format.
                    graphics.Clear(Color.White);
                    enumerator.FilterInvisible = true;
                    while (enumerator.MoveNext())
                    {
                        // The region's Y is reduced by TopCorrection, so a region at Y=120 with a
                        // TopCorrection of 20 is drawn at y=100.
                        enumerator.Current.DrawToBitmap(graphics, new Point(enumerator.Current.Location.X, enumerator.Current.Location.Y - enumerator.TopCorrection));
                    }
                    ImageFormat format;
                    switch (context.Extension)
                    {
                        case ".bmp":
                            format = ImageFormat.Bmp;
                            break;
                        case ".gif":
                            format = ImageFormat.Gif;
                            break;
                        case ".jpg":
                            format = ImageFormat.Jpeg;
                            break;
                        // Only ".png" reaches this branch, because the extension check above
                        // admits just the four listed extensions.
                        default:
                            format = ImageFormat.Png;
                            break;
                    }
                    n.Save(stream, format);
                }
                return true;
            }
            return false;
        }
        #endregion

        #region IPluginHandleFileType
        FileType[] IPluginHandleFileTypes.FileTypesHandled
        {
            get { return fileTypesHandled; }
        }
        #endregion

        #region IPlugin
        AssemblyInfo[] IPlugin.Dependences
        {
            get { return dependences; }
        }

        /// <summary>
        /// This must be called before FileTypesHandled or Dependences are read, since both return
        /// these fields unchanged.
        /// </summary>
        void IPlugin.Initialize()
        {
            dependences = new AssemblyInfo[]{
                new AssemblyInfo("TalviMex Studio",new Version(0,90),new Guid(0x2a2c1842,0xe921,0x404c,0x8a,0x25,0x2d,0xdf,0x13,0xb8,0xfc,0x5c))
            };
            fileTypesHandled = new FileType[]{
                     new FileType("Image files", new string[]{".png",".bmp",".gif",".jpg"}, FileBehavior.Save)
            };
        }
        #endregion

        void IDisposable.Dispose()
        {

        }
    }
}
