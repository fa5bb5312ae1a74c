using System;

namespace TalviMex.Drawing
{
    using System.Drawing;
    // using the technique #2 from http://stackoverflow.com/questions/648196/drawing-anti-aliased-text-on-an-hdc
    // to draw anti-aliased lines without using System.Drawing.Graphics

    internal class EnhancedGraphics : IDisposable
    {
        /// <summary>
        /// All drawing state is static, so only one instance may be in use at a time; a second
        /// constructor call retargets every instance.
        /// </summary>
        private static byte red;

        private static byte green;

        private static byte blue;

        private static int m;

        private static int width;

        private static int height;

        private unsafe static byte* data;

        private static float alpha;

        private static int stride;

        private static Bitmap bmp;

        private static System.Drawing.Imaging.BitmapData bmpData;

        // X coordinate of the rectangle
        // Y coordinate of the rectangle
        // rectangle width
        private static int rX;

        private static int rY;

        private static int rW;

        // rectangle height
        private static int rH;

        private static int x;

        private static int p;

        private static int delta;

        // precalculated values
        private static byte cRed;

        private static byte cGreen;

        private static byte cBlue;

        private static double revAlpha;

        #region the constructor

        /// <summary>
        /// Locks the whole bitmap as 24bpp, three bytes per pixel in B, G, R order. width and
        /// height are stored in bytes, e.g. 100 pixels gives 300. The bits stay locked until
        /// Dispose, so dispose before drawing the bitmap any other way.
        /// </summary>
        public unsafe EnhancedGraphics(ref Bitmap inBmp)
        {
            bmp = inBmp;
            bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite,
                                    System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            stride = bmpData.Stride;
            data = (byte*)bmpData.Scan0.ToPointer();
            width = 3 * bmp.Width;
            height = 3 * bmp.Height;
        }

        void IDisposable.Dispose()
        {
            bmp.UnlockBits(bmpData);
        }

        #endregion
        #region public methods

        // Sets helper values for line and filled shapes drawing
        public void SetColor(Color inColor, byte inAlpha)
        {
            red = inColor.R;
            green = inColor.G;
            blue = inColor.B;
            // Alpha scaled to 0..1; 128 gives about 0.5.
            alpha = inAlpha / 255f;
        }

        #endregion
        #region private helpers

        // float extract functions for the line drawing algorithm
        private double fpart(double x)
        {
            // The int cast truncates toward zero, so for negative input the fraction is negative
            // too.
            return x - (int)x;
        }

        private double rfpart(double x)
        {
            return 1 - fpart(x);
        }

        // pixel drawing function connecting x coordinate to pixel array coordinate
        private unsafe void PlotY(int x, int y,
                                  double c1,
                                  double c2,
                                  int stroke)
        {
            x = x * 3;
            if (x - 3 * (stroke / 2) < 0 || x + 3 * (int)(0.5 + (float)stroke / 2) >= width || y < 0 || y * 3 >= height)
                return;

            // starting edge point
            m = x - 3 * (stroke / 2) + y * stride;
            *(data + m) = (byte)(blue * alpha * c1 + (1 - alpha * c1) * *(data + m));
            *(data + m + 1) = (byte)(green * alpha * c1 + (1 - alpha * c1) * *(data + m + 1));
            *(data + m + 2) = (byte)(red * alpha * c1 + (1 - alpha * c1) * *(data + m + 2));

            // stroke points
            for (int i = 3; i < stroke * 3; i += 3)
            {
                m = i + x - 3 * (stroke / 2) + y * stride;
                *(data + m) = (byte)(blue * alpha + (1 - alpha) * *(data + m));
                *(data + m + 1) = (byte)(green * alpha + (1 - alpha) * *(data + m + 1));
                *(data + m + 2) = (byte)(red * alpha + (1 - alpha) * *(data + m + 2));
            }

            // ending edge point
            m = x + 3 * (int)(0.5 + (float)stroke / 2) + y * stride;
            *(data + m) = (byte)(blue * alpha * c2 + (1 - alpha * c2) * *(data + m));
            *(data + m + 1) = (byte)(green * alpha * c2 + (1 - alpha * c2) * *(data + m + 1));
            *(data + m + 2) = (byte)(red * alpha * c2 + (1 - alpha * c2) * *(data + m + 2));
        }

        /// <summary>
        /// Shallow lines: one column, stroke spread vertically around y.
        /// </summary>
        private unsafe void PlotX(int x, int y,
                                  double c1,
                                  double c2,
                                  int stroke)
        {
            x = x * 3;
            if (x < 0 || x >= width || y - stroke / 2 < 0 || (y + (int)(0.5 + (float)stroke / 2)) * 3 >= height)
                return;

            // starting edge point
            m = x + (y - stroke / 2) * stride;
            *(data + m) = (byte)(blue * alpha * c1 + (1 - alpha * c1) * *(data + m));
            *(data + m + 1) = (byte)(green * alpha * c1 + (1 - alpha * c1) * *(data + m + 1));
            *(data + m + 2) = (byte)(red * alpha * c1 + (1 - alpha * c1) * *(data + m + 2));

            // stroke points
            for (int i = 1; i < stroke; i++)
            {
                m = x + (y + i - stroke / 2) * stride;
                *(data + m) = (byte)(blue * alpha + (1 - alpha) * *(data + m));
                *(data + m + 1) = (byte)(green * alpha + (1 - alpha) * *(data + m + 1));
                *(data + m + 2) = (byte)(red * alpha + (1 - alpha) * *(data + m + 2));
            }

            // ending edge point
            m = x + (y + (int)(0.5 + (float)stroke / 2)) * stride;
            *(data + m) = (byte)(blue * alpha * c2 + (1 - alpha * c2) * *(data + m));
            *(data + m + 1) = (byte)(green * alpha * c2 + (1 - alpha * c2) * *(data + m + 1));
            *(data + m + 2) = (byte)(red * alpha * c2 + (1 - alpha * c2) * *(data + m + 2));
        }

        #endregion
        #region public drawing methods

        /// <summary>
        /// Endpoints are swapped so x always increases.
        /// </summary>
        public void DrawLine(int stroke, int x1, int y1, int x2, int y2)
        {
            // this function is derived from http://en.wikipedia.org/wiki/Xiaolin_Wu's_line_algorithm
            if (x1 > x2)
            {
                int t;
                t = x1; x1 = x2; x2 = t;
                t = y1; y1 = y2; y2 = t;
            }

            double deltaX = x2 - x1;
            double deltaY = y2 - y1;
            // Vertical lines divide by zero and give infinity, which sends them to the steep
            // branch.
            double gradient = deltaY / deltaX;
            double intery;

            if (gradient < 1 && gradient > -1)
            {
                intery = y1 + gradient;
                for (int i = x1; i <= x2; i++)
                {
                    PlotX(i, (int)intery, rfpart(intery), fpart(intery), stroke);
                    intery = intery + gradient;
                }
            }
            else
            {
                gradient = deltaX / deltaY;
                // In the steep branch the y endpoints are rounded, and the pair is swapped when
                // descending so the loop runs upward.
                int y3 = (int)(y1 + 0.5), y4 = (int)(y2 + 0.5);
                if (gradient > 0)
                    intery = x1;
                else
                {
                    intery = x2 + gradient * (y4 - y2);
                    if (gradient != 0 || y4 < y3)
                    {
                        int t = y3; y3 = y4; y4 = t;
                    }

                }
                for (int i = y3; i <= y4; i++)
                {
                    PlotY((int)intery, i, rfpart(intery), fpart(intery), stroke);
                    intery = intery + gradient;
                }
            }
        }

        #endregion

        // FillRectangle method for filling shapes
        public unsafe void FillRectangle(Rectangle rect)
        {
            // check X coordinate for rect to be bigger than 0
            rX = rect.X < 0 ? 0 : rect.X;
            // check Y coordinate for rect to be bigger than 0
            rY = rect.Y < 0 ? 0 : rect.Y;
            // Width and height shrink by the amount clipped off at the left and top edges.
            rW = rect.Width - (rX - rect.X);
            rH = rect.Height - (rY - rect.Y);

            // check rect width not to be bigger than bmp width
            if ((rX + rW) * 3 > width)
            {
                // Clamps to the bitmap size; width / 3 converts the byte width back to pixels.
                rW = width / 3 - rX;
            }
            // check rect height not to be bigger than bmp height
            if ((rY + rH) * 3 > height)
            {
                rH = height / 3 - rY;
            }

            // initial sample byte index
            p = rX * 3 + rY * stride;

            // Bytes to skip from the end of one filled span to the start of the next row, stride
            // including padding.
            delta = stride - rW * 3;

            // assume color of format RGB
            // precalculated values for the loop
            revAlpha = 1 - alpha;
            // Blend is src*alpha + dst*(1-alpha); the source part is computed once per call. Empty
            // or negative sizes skip the loop.
            cRed = (byte)(red * alpha);
            cGreen = (byte)(green * alpha);
            cBlue = (byte)(blue * alpha);
            while (rH > 0)
            {
                for (x = rW; x > 0; x--)
                {
                    ////The calculations below consist the standard way to draw a pixel combining two color by statistical average
                    //b color is a value of the background of canvas before the pixel have been drawn to it
                    *(data + p) = (byte)(cBlue + revAlpha * *(data + p)); p++;
                    *(data + p) = (byte)(cGreen + revAlpha * *(data + p)); p++;
                    *(data + p) = (byte)(cRed + revAlpha * *(data + p)); p++;
                }
                p += delta;
                rH--;
            }
        }
    }
}
