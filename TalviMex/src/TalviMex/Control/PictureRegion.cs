/*
 * A drawable picture region: the user sketches freehand lines with the mouse onto an off-screen
 * bitmap, and can drag three handles to resize the region. OnMouseDown picks a gesture (corner,
 * bottom or right handle for resizing, otherwise drawing), OnMouseMove carries it out, and
 * OnMouseUp ends it. The bitmap is kept ScreenFactorAccept(8) smaller than Size in each direction;
 * CheckBitmap rebuilds it at paint time when the two drift apart, keeping the old pixels. Images
 * can be loaded from a file, a stream or a Bitmap, and the region is then resized to fit them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using TalviMex.Manager;

namespace TalviMex.Control
{
	/// <summary>
	/// Summary description for PictureRegion.
	/// </summary>
	public class PictureRegion : RegionBase
	{
        /// <summary>
        /// Canvas that strokes are drawn into and that OnPaint copies to the screen; gr draws into
        /// whichever bitmap is current.
        /// </summary>
        Bitmap bit;
        Graphics gr;
        /// <summary>
        /// True between a mouse-down outside the handles and the next mouse-up; drawstart then
        /// holds the last point reached.
        /// </summary>
        private bool draw = false;
        private Pen pen = new System.Drawing.Pen(System.Drawing.Color.Black);
        private Point drawstart = new Point(0, 0);
        private bool sizing = false;
        /// <summary>
        /// Last mouse position during a resize, so each move applies only the change since the
        /// previous move.
        /// </summary>
        private Point sizepoint = new Point(0, 0);
        private sizemode mode = sizemode.Both;
        public PictureRegion()
        {
            base.Size = new Size(227, 100);

            // With ScreenFactorAccept(8) equal to 8, this default size gives a blank white 219x92
            // canvas.
            InitImage();
        }
        /// <summary>
        /// Clones another PictureRegion object.
        /// </summary>
        /// <param name="value">PictureRegion to be cloned.</param>
        public PictureRegion(PictureRegion value) : base((RegionBase)value)
        {
            // Assigns the same Bitmap object rather than a copy, so strokes on either region
            // appear in both.
            LoadImageBitmap(value.bit);
        }

        public override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Runs before drawing so a resize since the last paint yields a canvas of the new
            // size.
            CheckBitmap();
            e.Graphics.DrawImage(bit, e.ClipRectangle.X, e.ClipRectangle.Y);

            // The three handle squares mark the bottom-right corner, right middle and bottom
            // middle; the hit tests below still apply when they are not drawn.
            if (Focused && GlobalParams.Platform != PlatformType.Pocket)
            {
                e.Graphics.FillRectangle(brush[0], e.ClipRectangle.X + Size.Width - GlobalParams.ScreenFactorAccept(13), e.ClipRectangle.Y + Size.Height - GlobalParams.ScreenFactorAccept(13), GlobalParams.ScreenFactorAccept(6), GlobalParams.ScreenFactorAccept(6));
                e.Graphics.FillRectangle(brush[0], e.ClipRectangle.X + Size.Width - GlobalParams.ScreenFactorAccept(13), e.ClipRectangle.Y + Size.Height / 2 - GlobalParams.ScreenFactorAccept(11), GlobalParams.ScreenFactorAccept(6), GlobalParams.ScreenFactorAccept(6));
                e.Graphics.FillRectangle(brush[0], e.ClipRectangle.X + Size.Width / 2 - GlobalParams.ScreenFactorAccept(11), e.ClipRectangle.Y + Size.Height - GlobalParams.ScreenFactorAccept(13), GlobalParams.ScreenFactorAccept(6), GlobalParams.ScreenFactorAccept(6));
            }

        }

        public override CursorType GetCursorType(MouseEventArgs e)
        {
            if (e.X > Size.Width - GlobalParams.ScreenFactorAccept(16))
                if (e.Y > Size.Height - GlobalParams.ScreenFactorAccept(16))
                    return CursorType.SizeNWSE;

            // Bottom-middle zone: for Width 227 at factor 1, Width/2 is 113, so X from 102 to 108,
            // covering the square painted at 102.
            if (e.X > Size.Width / 2 - GlobalParams.ScreenFactorAccept(12))
                if (e.X < Size.Width / 2 - GlobalParams.ScreenFactorAccept(4))
                    if (e.Y > Size.Height - GlobalParams.ScreenFactorAccept(16))
                        return CursorType.SizeV;

            if (e.X > Size.Width - GlobalParams.ScreenFactorAccept(16))
                if (e.Y > Size.Height / 2 - GlobalParams.ScreenFactorAccept(12))
                    if (e.Y < Size.Height / 2 - GlobalParams.ScreenFactorAccept(4))
                        return CursorType.SizeH;

            return base.GetCursorType(e);
        }
        public override void OnMouseDown(MouseEventArgs e)
        {
            // Handle checks come before the drawing branch, so pressing a handle never starts a
            // stroke.
            if (!Focused) { Focused = true; RePainter(); }

            if (e.X > Size.Width - GlobalParams.ScreenFactorAccept(16))
                if (e.Y > Size.Height - GlobalParams.ScreenFactorAccept(16))
                { sizing = true; sizepoint = new Point(e.X, e.Y); mode = sizemode.Both; return; }

            if (e.X > Size.Width / 2 - GlobalParams.ScreenFactorAccept(12))
                if (e.X < Size.Width / 2 - GlobalParams.ScreenFactorAccept(4))
                    if (e.Y > Size.Height - GlobalParams.ScreenFactorAccept(16))
                    {
                        sizing = true; sizepoint = new Point(e.X, e.Y); mode = sizemode.Vertical;
                        return;
                    }

            if (e.X > Size.Width - GlobalParams.ScreenFactorAccept(16))
                if (e.Y > Size.Height / 2 - GlobalParams.ScreenFactorAccept(12))
                    if (e.Y < Size.Height / 2 - GlobalParams.ScreenFactorAccept(4))
                    {
                        sizing = true; sizepoint = new Point(e.X, e.Y); mode = sizemode.Horisontal;
                        return;
                    }


            // A second press while already drawing keeps the current start point.
            if (draw == true)
                return;

            draw = true;
            drawstart.X = e.X; drawstart.Y = e.Y;
        }
        public override void OnMouseUp(MouseEventArgs e)
        {
            draw = false;
            sizing = false;
        }
        public override void OnMouseMove(MouseEventArgs e)
        {
            if (!draw)
            {
                if (sizing)
                {
                    Size newsize = new Size();
                    switch (mode)
                    {
                        case sizemode.Both:
                            // Example: Size 227x100, sizepoint (220,95), mouse at (230,90) gives
                            // 237x95.
                            newsize = new Size(Size.Width + (e.X - sizepoint.X), Size.Height + (e.Y - sizepoint.Y));
                            break;
                        case sizemode.Vertical:
                            newsize = new Size(Size.Width, Size.Height + (e.Y - sizepoint.Y));
                            break;
                        case sizemode.Horisontal:
                            newsize = new Size(Size.Width + (e.X - sizepoint.X), Size.Height);
                            break;
                    }
                    // Neither side can drop below 50, whatever the drag direction.
                    Size = new Size(newsize.Width < 50 ? 50 : newsize.Width, newsize.Height < 50 ? 50 : newsize.Height);
                    // Resetting the reference point stops the same offset being applied again on
                    // the next move.
                    sizepoint = new Point(e.X, e.Y);
                    RePainter();
                }
                else
                    RePainter();
            }
            else
            {
                if (!draw) return;

                PaintStruture ps;
                ps.x1 = drawstart.X;
                ps.y1 = drawstart.Y;
                ps.x2 = e.X;
                ps.y2 = e.Y;
                // The four lines, shifted by one pixel right, down and both, make each segment
                // about two pixels thick.
                gr.DrawLine(pen, ps.x1 + 1, ps.y1, ps.x2 + 1, ps.y2);
                gr.DrawLine(pen, ps.x1, ps.y1 + 1, ps.x2, ps.y2 + 1);
                gr.DrawLine(pen, ps.x1 + 1, ps.y1 + 1, ps.x2 + 1, ps.y2 + 1);
                gr.DrawLine(pen, ps.x1, ps.y1, ps.x2, ps.y2);

                // Each segment starts where the previous one ended, so consecutive moves form a
                // connected stroke.
                drawstart.X = ps.x2; drawstart.Y = ps.y2;

                RePainter();
            }
        }

        private enum sizemode
        {
            Horisontal,
            Vertical,
            Both
        }

        private struct PaintStruture
        {
            public int x1, y1;
            public int x2, y2;
        }

        public void Clear(bool ClearCapturedLines)
        {
            try
            {
                // Clearing the field first means InitImage has no old image to copy, leaving a
                // blank white canvas.
                bit = null;
                InitImage();
                RePainter();
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void CheckBitmap()
        {
            try
            {
                // The canvas is rebuilt whenever its size differs from Size minus
                // ScreenFactorAccept(8) in either direction.
                if (bit == null || bit.Width != Size.Width - GlobalParams.ScreenFactorAccept(8) || bit.Height != Size.Height - GlobalParams.ScreenFactorAccept(8))
                    InitImage();
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void InitImage()
        {
            try
            {
                Bitmap oldbit = bit;
                // constructor generates OnChange event which calls InitImage(). Substiture oldbit field value to avoid naster access.
                bit = new Bitmap(Size.Width - GlobalParams.ScreenFactorAccept(8), Size.Height - GlobalParams.ScreenFactorAccept(8));
                gr = Graphics.FromImage(bit);
                gr.Clear(Color.White);
                // Old content is copied at the top-left, so growing adds white margin to the right
                // and bottom and shrinking crops it.
                if (oldbit != null) gr.DrawImage(oldbit, 0, 0);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void SetPenColor(Color penColour)
        {
            // Only later strokes use the new colour; lines already on the bitmap keep theirs.
            pen = new Pen(penColour);
        }

        public void LoadImage(string ImageFileName)
        {
            try
            {
                // The outer Bitmap constructor copies the loaded image into a new bitmap, which
                // Graphics.FromImage can then draw on.
                bit = new Bitmap(new Bitmap(ImageFileName));
                gr = Graphics.FromImage(bit);

                // Sizing the region to the image plus the margin matches what CheckBitmap expects,
                // so the image is not rebuilt at paint time.
                Size = new Size(bit.Size.Width + GlobalParams.ScreenFactorAccept(8), bit.Size.Height + GlobalParams.ScreenFactorAccept(8));

                RePainter();
            }
            catch (Exception)
            {
                throw;
            }
        }
        public void LoadImageFromStream(Stream ImageFileStream)
        {
            try
            {
                bit = new Bitmap(new Bitmap(ImageFileStream));
                gr = Graphics.FromImage(bit);

                Size = new Size(bit.Size.Width + GlobalParams.ScreenFactorAccept(8), bit.Size.Height + GlobalParams.ScreenFactorAccept(8));

                RePainter();
            }
            catch (Exception)
            {
                throw;
            }

        }
        public void LoadImageBitmap(Bitmap ImageFileStream)
        {
            try
            {
                // The caller's Bitmap is used directly and is drawn on by later strokes.
                bit = ImageFileStream;
                gr = Graphics.FromImage(bit);

                Size = new Size(bit.Size.Width + GlobalParams.ScreenFactorAccept(8), bit.Size.Height + GlobalParams.ScreenFactorAccept(8));

                RePainter();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public Bitmap ExportImage()
        {
            // Returns the live canvas, not a copy; later strokes or loads affect what the caller
            // holds.
            return bit;
        }
        public override RegionBase Clone()
        {
            return new PictureRegion(this);
        }
    }
}
