/*
 * Holds equation layout records and an undo/redo snapshot, and implements a drawing control backed
 * by an off-screen bitmap. PictureControl keeps BackGroundImage at its own Size less a
 * ScreenFactor(8) margin. Painting rebuilds the bitmap when the sizes drift apart, and each image
 * loader sets Size to the image plus that margin so the two stay matched. GetCursorType reports
 * resize cursors over the same three zones where OnPaint draws grips while focused.
 * UnReDO_MathMemory copies the equation images and the two-element selection and watch arrays when
 * it is built, so later edits to the originals do not alter the snapshot.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using NuLib;
using torronex;
using SyLib;

namespace BelreRex
{
    /// <summary>
    /// Plain holder for a laid-out equation's size, a center value and a priority, all set together
    /// by the constructor.
    /// </summary>
    public class VisEqu
    {
        public Size Size;
        public int Center;
        public int Priority;

        public VisEqu(Size Size, int Center, int Priority)
        {
            this.Size = Size;
            this.Center = Center;
            this.Priority = Priority;
        }
    }

    /// <summary>
    /// Record of one drawn item's text, type, position and size. pm is stored as the caller's array
    /// reference, so changes to that array show through here. Duplicate starts false and AlterLoc
    /// starts as Point.Empty.
    /// </summary>
    public class DrawMemory
    {
        public string Text;
        public EquType Type;
        public Point Location;
        public Size Size;
        public int Center;
        public int[] pm;
        public Point AlterLoc;
        public bool Duplicate;

        public DrawMemory(string Text, EquType Type, Point Location, Size Size, int[] pm, int Center)
        {
            this.Text = Text;
            this.Type = Type;
            this.Location = Location;
            this.Size = Size;
            this.pm = pm;
            Duplicate = false;
            AlterLoc = Point.Empty;
            this.Center = Center;
        }
    }

    public class UnReDO_MathMemory : UnReDO_Common   // for undo, redo
    {
        public EquImage[] value;   // the image array
        public bool evaluate;
        private int inc;
        public int[] sel = new int[2];   // the selection
        public int[] watch = new int[2];   // the view panel tracker

        // constructor equires equation array to be copied, column-row selection array,
        // watch area and maths evaluation to be performed
        public UnReDO_MathMemory(EquImage[] image, int[] sel, int[] watch, bool evaluate)
        {
            // the image is copied
            value = new EquImage[image.Length];
            // Each element goes through the EquImage copy constructor, so the snapshot holds new
            // EquImage objects rather than the caller's references.
            inc = image.Length - 1;
            while (inc >= 0)
            {
                value[inc] = new EquImage(image[inc]);
                inc--;
            }

            // the selection
            inc = 1;
            // Only indices 1 and 0 are copied, so the sel and watch arrays passed in must each
            // have at least two elements, or an IndexOutOfRangeException is thrown. The snapshot's
            // own arrays are fresh, so later changes to the caller's arrays do not reach it.
            while (inc >= 0)
            {
                this.sel[inc] = sel[inc];
                inc--;
            }

            // the watch area
            inc = 1;
            while (inc >= 0)
            {
                this.watch[inc] = watch[inc];
                inc--;
            }

            // the maths evaluation flag
            this.evaluate = evaluate;
        }
    }

    public class PictureControl : CommonControl
    {
        /// <summary>
        /// Off-screen drawing surface. GraphicsHandle draws into it and is recreated whenever this
        /// bitmap is replaced.
        /// </summary>
        Bitmap BackGroundImage;
        Graphics GraphicsHandle;
        Pen SignaturePen;
        Point LastMouseCoordinates;
        bool IsMathControlWasClicked = false;
        bool sizeChanging = false;
        Point sizeStart;
        SizeChangeDirection sizeDirection;

        private struct LineToDraw
        {
            public int StartX;
            public int StartY;
            public int EndX;
            public int EndY;
        }

        /// <summary>
        /// Makes sure the bitmap matches the current size before drawing it at the clip origin.
        /// When focused, except on macOS, three 6-unit squares are drawn: at the bottom-right
        /// corner, the middle of the right edge and the middle of the bottom edge. Each square lies
        /// inside the zone that GetCursorType treats as a resize grip.
        /// </summary>
        public override void OnPaint(PaintEventArgs e)
        {
            LoadBackgroundImageIfInvalid();

            e.Graphics.DrawImage(BackGroundImage, e.ClipRectangle.X, e.ClipRectangle.Y);
            if (Focused && LangSelection.Platform != LangSelection.PlatformType.macOS)
            {
                e.Graphics.FillRectangle(brush[0],
                    e.ClipRectangle.X + Size.Width - LangSelection.ScreenFactor(13),
                    e.ClipRectangle.Y + Size.Height - LangSelection.ScreenFactor(13),
                    LangSelection.ScreenFactor(6), LangSelection.ScreenFactor(6));
                e.Graphics.FillRectangle(brush[0],
                    e.ClipRectangle.X + Size.Width - LangSelection.ScreenFactor(13),
                    e.ClipRectangle.Y + Size.Height / 2 - LangSelection.ScreenFactor(11),
                    LangSelection.ScreenFactor(6), LangSelection.ScreenFactor(6));
                e.Graphics.FillRectangle(brush[0],
                    e.ClipRectangle.X + Size.Width / 2 - LangSelection.ScreenFactor(11),
                    e.ClipRectangle.Y + Size.Height - LangSelection.ScreenFactor(13),
                    LangSelection.ScreenFactor(6), LangSelection.ScreenFactor(6));
            }
        }

        private enum SizeChangeDirection
        {
            Horizontal, Vertical, Both
        }

        /// <summary>
        /// The corner test runs first, so a point in both the corner and an edge zone gets
        /// SizeNWSE. For example, with ScreenFactor returning its argument and a 200x100 control,
        /// (190,95) is past 184 and 84, giving SizeNWSE. The point (95,90) lies between 88 and 96
        /// with Y past 84, giving SizeV.
        /// </summary>
        public override CursorType GetCursorType(MouseEventArgs e)
        {
            if (e.X > Size.Width - LangSelection.ScreenFactor(16))
            {
                if (e.Y > Size.Height - LangSelection.ScreenFactor(16))
                    return CursorType.SizeNWSE;
            }
            if (e.X > Size.Width / 2 - LangSelection.ScreenFactor(12))
            {
                if (e.X < Size.Width / 2 - LangSelection.ScreenFactor(04))
                {
                    if (e.Y > Size.Height - LangSelection.ScreenFactor(16))
                        return CursorType.SizeV;
                }
            }
            if (e.X > Size.Width - LangSelection.ScreenFactor(16))
            {
                if (e.Y > Size.Height / 2 - LangSelection.ScreenFactor(12))
                {
                    if (e.Y < Size.Height / 2 - LangSelection.ScreenFactor(04))
                        return CursorType.SizeH;
                }
            }
            return base.GetCursorType(e);
        }

        public override void OnMouseUp(MouseEventArgs e)
        {
            IsMathControlWasClicked = false;
        }

        public void Clear(bool ClearCapturedLines)
        {
            try
            {
                // Dropping the bitmap first leaves LoadBackgroundImage no old image to copy back,
                // so the result is a blank white surface at the current size.
                BackGroundImage = null;
                LoadBackgroundImage();
                RePainter();
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void LoadBackgroundImageIfInvalid()
        {
            try
            {
                // Rebuilds when there is no bitmap or when either dimension differs from the
                // control size less the margin. After a loader has set Size to the image plus the
                // margin, this test passes and the loaded bitmap is kept.
                if ((BackGroundImage == null) || ((BackGroundImage.Width != (Size.Width - LangSelection.ScreenFactor(8))) || (BackGroundImage.Height != (Size.Height - LangSelection.ScreenFactor(8)))))
                {
                    LoadBackgroundImage();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void LoadBackgroundImage()
        {
            try
            {
                Bitmap oldImage = BackGroundImage;

                // The old content is redrawn at the top-left on a white background. Growing the
                // control keeps the picture and adds white at the right and bottom, while
                // shrinking crops those edges.
                BackGroundImage = new Bitmap(Size.Width - LangSelection.ScreenFactor(8), Size.Height - LangSelection.ScreenFactor(8));
                GraphicsHandle = Graphics.FromImage(BackGroundImage);
                GraphicsHandle.Clear(Color.White);

                // if there was image before, restore at Top Left
                if (oldImage != null)
                    GraphicsHandle.DrawImage(oldImage, 0, 0);   // paints at Top Left
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void SetPenColor(Color penColour)
        {
            // Each call replaces SignaturePen with a new pen of the given colour.
            SignaturePen = new Pen(penColour); // create pen
        }

        public void LoadImage(string ImageFileName)
        {
            try
            {
                // The file bitmap is copied and then disposed, so BackGroundImage is a separate
                // bitmap rather than the object opened from the file.
                using (Bitmap loadedImage = new Bitmap(ImageFileName))
                    BackGroundImage = new Bitmap(loadedImage);
                GraphicsHandle = Graphics.FromImage(BackGroundImage);
                // Setting Size to the image plus the margin keeps it consistent with
                // LoadBackgroundImageIfInvalid. For example, if ScreenFactor(8) is 8, a 300x150
                // image makes the control 308x158.
                Size LoadSize = new Size(BackGroundImage.Size.Width + LangSelection.ScreenFactor(8), BackGroundImage.Size.Height + LangSelection.ScreenFactor(8));
                Size = LoadSize;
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
                // Unlike LoadImage, the bitmap is built straight from the stream, with no
                // intermediate copy.
                BackGroundImage = new Bitmap(ImageFileStream);
                GraphicsHandle = Graphics.FromImage(BackGroundImage);
                Size LoadSize = new Size(BackGroundImage.Size.Width + LangSelection.ScreenFactor(8), BackGroundImage.Size.Height + LangSelection.ScreenFactor(8));
                Size = LoadSize;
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
                // The caller's bitmap object itself becomes the surface, so later drawing here
                // changes that same bitmap.
                BackGroundImage = ImageFileStream;
                GraphicsHandle = Graphics.FromImage(BackGroundImage);
                Size LoadSize = new Size(BackGroundImage.Size.Width + LangSelection.ScreenFactor(8), BackGroundImage.Size.Height + LangSelection.ScreenFactor(8));
                Size = LoadSize;
                RePainter();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public Bitmap ExportImage()
        {
            // Returns the live surface, not a copy. A later resize swaps in a new bitmap and
            // leaves the returned one as it was.
            return BackGroundImage;
        }
    }
}
