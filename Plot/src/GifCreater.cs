using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using GifEncoder;

namespace TalviMex.Control
{
    /// <summary>
    /// Writes the pictures of a plot to a file (Implementer.SaveAsGif): an animated GIF of the
    /// frames, or for a .png path a PNG of the first picture. It runs on an export thread and
    /// reports the file written, or why it failed, through onStatusChanged.
    /// </summary>
    public class GifCreater
    {
        string path;
        /// <summary>
        /// The animation mode of the plot: -1 a single still picture, 0 frames played once, 1
        /// frames looped.
        /// </summary>
        public int imgPerFrame = -1;
        public Image[] images;
        /// <summary>The animation speed in frames per second (PlotRegion.delayTime).</summary>
        public int delayTime = 10;
        public event StatusEventHandler onStatusChanged;

        public GifCreater(string path)
        {
            this.path = path;
        }

        public void Create()
        {
            try
            {
                if (string.Equals(Path.GetExtension(path), ".png", StringComparison.OrdinalIgnoreCase))
                {
                    images[0].Save(path, ImageFormat.Png);
                }
                else
                {
                    // GIF delays are in hundredths of a second; viewers treat less than 2 as slow.
                    int delay = System.Math.Max(2, 100 / System.Math.Max(1, delayTime));
                    using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                    {
                        AnimatedGifWriter writer = new AnimatedGifWriter(stream, images[0].Width, images[0].Height, imgPerFrame == 1);
                        foreach (Image image in images)
                            writer.AddFrame(image, delay);
                        writer.Finish();
                    }
                }
                Report(path);
            }
            catch (Exception e)
            {
                Report(e.Message);
            }
        }

        void Report(string status)
        {
            if (onStatusChanged != null)
                onStatusChanged(null, status);
        }
    }
}
