/*
 * Draws alpha-blended, anti-aliased lines and filled rectangles straight into a bitmap's pixel
 * memory. The constructor locks the whole bitmap as 24-bit BGR and keeps its row pointer and
 * stride. SetColor must then set the colour and opacity that DrawLine and FillRectangle blend in,
 * and Dispose unlocks the bits when drawing is done. DrawLine walks the line one column or one row
 * at a time and hands each step to PlotX or PlotY, which write a stroke-wide run whose two end
 * pixels are weighted by sub-pixel coverage.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace BelreRex
{
    public unsafe class EnhancedGraphics : System.IDisposable
    {
        /// <summary>
        /// Every field is static, so all instances share one locked bitmap, one pointer and one
        /// colour, and constructing another instance points all drawing at its bitmap.
        /// </summary>
        private static byte red;
        private static byte green;
        private static byte blue;
        private static int m;
        private static int width;
        private static int height;
        private static byte* data;
        private static float alpha;
        private static int stride;
        private static Bitmap bmp;
        private static BitmapData bmpData;
        private static int rX;
        private static int rY;
        private static int rW;
        private static int rH;
        private static int x;
        private static int p;
        private static int delta;
        private static byte cRed;
        private static byte cGreen;
        private static byte cBlue;
        private static double revAlpha;

        public EnhancedGraphics(ref Bitmap inBmp)
        {
            bmp         =   inBmp;
            bmpData     =   bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
                            ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            stride      =   bmpData.Stride;
            data        =   (byte*)bmpData.Scan0;

            // Row length in bytes, at 3 per pixel, used for the horizontal bounds checks. height
            // is also scaled by 3, so the row checks compare y*3 against it, which amounts to y <
            // bmp.Height.
            width       =   3 * bmp.Width;
            height      =   3 * bmp.Height;            
        }

        /// <summary>
        /// Explicit implementation, so callers reach it through a using block or an IDisposable
        /// cast. The bitmap stays locked, and data keeps pointing into it, until this runs.
        /// </summary>
        void System.IDisposable.Dispose()
        {
            bmp.UnlockBits(bmpData);
        }

        public void SetColor(Color inColor, byte inAlpha)
        {
            red     =   inColor.R;
            green   =   inColor.G;
            blue    =   inColor.B;
            // Opacity as a fraction from 0 to 1: 255 gives 1.0 and 51 gives 0.2.
            alpha   =   inAlpha / 255F;
        }

        private double fpart(double x)
        {
            // The cast truncates toward zero, so a negative x gives a negative result:
            // fpart(-1.25) is -0.25.
            return x - ((int)x); 
        }

        private double rfpart(double x)
        {
            return 1.0 - fpart(x);
        }

        /// <summary>
        /// Writes a horizontal run at row y around pixel x for steep lines. The first pixel, x -
        /// stroke/2, is blended with weight c1, the inner ones at full opacity, and the last, x +
        /// (int)(stroke/2 + 0.5), with weight c2. For stroke 1 that is x (c1) and x+1 (c2); for
        /// stroke 3 it is x-1 (c1), x, x+1, then x+2 (c2).
        /// </summary>
        private void PlotY(int x, int y, double c1, double c2, int stroke)
        {
            x *= 3;

            // The whole run is dropped if any part of it would fall outside the bitmap; it is not
            // clipped.
            if (x - 3 * (stroke / 2) < 0 || x + 3 * (int)(0.5 + (float)stroke / 2.0) >= width || y < 0 || y * 3 >= height)
                return;

            m = x - 3 * (stroke / 2) + y * stride;
            // Each byte is mixed as colour*alpha*c + (1 - alpha*c)*old, in the blue, green, red
            // order that 24bpp pixels are stored in.
            data[m] = (byte)(blue * alpha * c1 + (1.0 - alpha * c1) * data[m]);
            data[m + 1] = (byte)(green * alpha * c1 + (1.0 - alpha * c1) * data[m + 1]);
            data[m + 2] = (byte)(red * alpha * c1 + (1.0 - alpha * c1) * data[m + 2]);

            for (int i = 3; i < stroke * 3; i += 3)
            {
                m = i + x - 3 * (stroke / 2) + y * stride;
                data[m] = (byte)(blue * alpha + (1.0 - alpha) * data[m]);
                data[m + 1] = (byte)(green * alpha + (1.0 - alpha) * data[m + 1]);
                data[m + 2] = (byte)(red * alpha + (1.0 - alpha) * data[m + 2]);
            }
            m = x + 3 * (int)(0.5 + (float)stroke / 2.0) + y * stride;
            data[m] = (byte)(blue * alpha * c2 + (1.0 - alpha * c2) * data[m]);
            data[m + 1] = (byte)(green * alpha * c2 + (1.0 - alpha * c2) * data[m + 1]);
            data[m + 2] = (byte)(red * alpha * c2 + (1.0 - alpha * c2) * data[m + 2]);
        }

        /// <summary>
        /// Vertical counterpart of PlotY for shallow lines: in column x the run covers rows y -
        /// stroke/2 (weight c1) through y + (int)(stroke/2 + 0.5) (weight c2).
        /// </summary>
        private void PlotX(int x, int y, double c1, double c2, int stroke)
        {
            x *= 3;

            if (x < 0 || x >= width || y - stroke / 2 < 0 || (y + (int)(0.5 + (float)stroke / 2.0)) * 3 >= height)
                return;

            m = x + (y - (stroke / 2)) * stride;
            data[m] = (byte)(blue * alpha * c1 + (1.0 - alpha * c1) * data[m]);
            data[m + 1] = (byte)(green * alpha * c1 + (1.0 - alpha * c1) * data[m + 1]);
            data[m + 2] = (byte)(red * alpha * c1 + (1.0 - alpha * c1) * data[m + 2]);

            for (int i = 1; i < stroke; i++)
            {
                m = x + (y + i - (stroke / 2)) * stride;
                data[m] = (byte)(blue * alpha + (1.0 - alpha) * data[m]);
                data[m + 1] = (byte)(green * alpha + (1.0 - alpha) * data[m + 1]);
                data[m + 2] = (byte)(red * alpha + (1.0 - alpha) * data[m + 2]);
            }

            m = x + (y + (int)(0.5 + (float)stroke / 2.0)) * stride;
            data[m] = (byte)(blue * alpha * c2 + (1.0 - alpha * c2) * data[m]);
            data[m + 1] = (byte)(green * alpha * c2 + (1.0 - alpha * c2) * data[m + 1]);
            data[m + 2] = (byte)(red * alpha * c2 + (1.0 - alpha * c2) * data[m + 2]);
        }

        /// <summary>
        /// Endpoints are swapped so the line is walked left to right. When |dy/dx| &lt; 1 each
        /// column gets one PlotX call; otherwise each row gets one PlotY call.
        /// </summary>
        public void DrawLine(int stroke, int x1, int y1, int x2, int y2)
        {
            int temporary;
            if (x1 > x2)
            {
                temporary = x1; x1 = x2; x2 = temporary;
                temporary = y1; y1 = y2; y2 = temporary;
            }

            double dx = x2 - x1;
            double dy = y2 - y1;

            // With x1 == x2 this is plus or minus infinity (NaN when both ends coincide), which
            // fails the test, so vertical lines take the row-by-row branch.
            double gradient = dy / dx;
            if (gradient < 1.0 && gradient > -1.0)
            {
                double intery = y1 + gradient; 
                for (int i = x1; i <= x2; i++)
                {
                    // The integer part picks the row and the fraction splits the coverage: with a
                    // 1-pixel stroke, intery 4.3 blends row 4 at 0.7 and row 5 at 0.3.
                    PlotX(i, (int)(intery), rfpart(intery), fpart(intery), stroke);
                    intery = intery + gradient;
                }
            }
            else
            {
                // Now the x step per row. For a vertical line this is 0, so interx starts at x2
                // and a and b are ordered so rows run from the smaller y to the larger.
                gradient = dx / dy;

                int a = (int)(y1+0.5);
                int b = (int)(y2 + 0.5);
                
                double interx; 
                if (gradient > 0)
                    interx = x1;
                else
                {
                    // A negative gradient means y falls from left to right, so after a and b are
                    // swapped the walk starts at (x2, y2), the end with the smaller y, and x moves
                    // left by |gradient| per row.
                    interx = x2 + gradient * (b - y2);
                    if (gradient != 0 || b < a)
                    {
                        int t = a;
                        a = b;
                        b = t;
                    }
                }

                for (int i = a; i <= b; i++)
                {
                    PlotY((int)interx, i, rfpart(interx), fpart(interx), stroke);
                    interx = interx + gradient;
                }
            }
        }
        /// <summary>
        /// Blends the colour over the rectangle after clipping it to the bitmap: X = -5 with width
        /// 20 becomes X = 0 with width 15. A width or height of zero or less after clipping draws
        /// nothing.
        /// </summary>
        public void FillRectangle(Rectangle rect)
        {
            rX = (rect.X >= 0) ? rect.X : 0;
            rY = (rect.Y >= 0) ? rect.Y : 0;
            rW = rect.Width - (rX - rect.X);
            rH = rect.Height - (rY - rect.Y);

            if ((rX + rW) * 3 > width)
            {
                rW = width / 3 - rX;
            }
            if ((rY + rH) * 3 > height)
            {
                rH = height / 3 - rY;
            }

            p = rX * 3 + rY * stride;

            // Bytes to skip from the end of one row's run to the start of the next, since stride
            // can exceed the bytes the run covers.
            delta = stride - rW * 3;
            revAlpha = (1.0 - alpha);
            // The colour is premultiplied by alpha once, so the loop only adds revAlpha times the
            // old byte.
            cRed = (byte)(red * alpha);
            cGreen = (byte)(green * alpha);
            cBlue = (byte)(blue * alpha);

            while (rH > 0)
            {
                x = rW;
                while (x > 0)
                {
                    data[p] = (byte)(cBlue + revAlpha * data[p]);
                    p++;

                    data[p] = (byte)(cGreen + revAlpha * data[p]);
                    p++;

                    data[p] = (byte)(cRed + revAlpha * data[p]);
                    p++;

                    x--;
                }
                p += delta;
                rH--;
            }
        }
    }
}
