/*
 * A page region that holds a bitmap. It can draw freehand strokes into the bitmap, resize with
 * three handles and save the image as PNG inside XML. The bitmap is always kept
 * ScreenFactorAccept(8) smaller than Size on each axis. Every method that replaces Image also
 * resets GraphicsHandle, so strokes from OnMouseMove land in the bitmap currently shown.
 * OnMouseDown decides whether a press starts a resize or a stroke, OnMouseMove carries it out, and
 * OnMouseUp ends both. ratio (height/width) is shared by the constructors, the loaders, InitLayout
 * and the corner drag, so the aspect ratio survives layout and resizing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using TalviMex.Manager;

namespace TalviMex.Control
{
    public class PictureRegion : RegionBase
    {
		/// <summary>
		/// Drawing surface bound to Image. It must be reassigned whenever Image is replaced, or
		/// strokes would go to a bitmap that is no longer displayed.
		/// </summary>
		private Graphics GraphicsHandle;
		/// <summary>
		/// Used only for strokes drawn after it is set. SetPenColor replaces it without touching
		/// existing pixels.
		/// </summary>
		private Pen SignaturePen = new Pen(Color.Black);
		/// <summary>
		/// One stroke segment, from the previous mouse position to the current one.
		/// </summary>
		private struct LineToDraw
		{
			public int StartX;
			public int StartY;
			public int EndX;
			public int EndY;
		}
		/// <summary>
		/// End point of the last drawn segment, which becomes the start of the next one.
		/// </summary>
		private Point LastMouseCoordinates = new Point(0, 0);
        /// <summary>
        /// True from a mouse press outside the resize handles until mouse up.
        /// </summary>
        private bool isMouseDraw;
        /// <summary>
        /// True while a resize handle is being dragged. OnMouseMove checks it only when no stroke
        /// is in progress.
        /// </summary>
        private bool sizeChanging;
        /// <summary>
        /// Height divided by width. The corner drag uses it to keep proportions, and InitLayout
        /// uses it to scale height when width is capped.
        /// </summary>
        private double ratio = 1.0d;
        /// <summary>
        /// Mouse position at the previous move during an edge drag. It is updated on every move, so
        /// each move adds only the change since the last one.
        /// </summary>
        private Point sizeStart = new Point(0, 0);
        private SizeChangeDirection sizeDirection = SizeChangeDirection.Both;
        private enum SizeChangeDirection
        {
            Horizontal = 0,
            Vertical = 1,
            Both = 2
        }
        #region Memebers

        public Bitmap Image { get; set; }

        public bool ReadOnly { get; set; }

        #endregion

        /// <summary>
        /// Default region is 227x100 and read-only, with ratio 100/227 ≈ 0.4405. It starts with a
        /// white bitmap sized to the region minus the margin.
        /// </summary>
        public PictureRegion()
            : base()
        {
            ReadOnly = true;
            Size = new Size(227, 100);
            ratio = (double)Size.Height / (double)Size.Width;
            LoadBackgroundImage();
        }

        public PictureRegion(PictureRegion value) : base(value){
            ReadOnly = value.ReadOnly;
            ratio = value.ratio;
            // The new region gets its own copy of the source's bitmap, so strokes drawn on one
            // region stay in that region.
            LoadImageBitmap(new Bitmap(value.Image), false);
        }

        /// <summary>
        /// When the parent page is active, the region's width is capped to the page width minus
        /// left and right margins, and height follows ratio. For example, a page 800 wide with
        /// margins 50 and 50 gives 700, so a 900-wide region with ratio 0.5 becomes 700x350.
        /// </summary>
        public override void InitLayout()
        {
            if (Parent != null && Parent.PageModel.Active)
            {
                int minWidth = Parent.PageModel.Size.Width - Parent.PageModel.Margins.Left - Parent.PageModel.Margins.Right;
                if (Size.Width > minWidth)
                {
                    Size = new Size(minWidth, (int)(minWidth * ratio));
                }
            }
            base.InitLayout();
        }

        public override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Editable regions rebuild the bitmap after a resize so new strokes have room.
            // Read-only regions keep their bitmap and let DrawImage scale it.
            if (!ReadOnly)
                LoadBackgroundImageIfInvalid();
            // The bitmap is stretched to Size minus the margin, whatever its own pixel size.
            e.Graphics.DrawImage(Image, e.ClipRectangle.X, e.ClipRectangle.Y, Size.Width - GlobalParams.ScreenFactorAccept(8), Size.Height - GlobalParams.ScreenFactorAccept(8));

            // Draw change handlers
            if (!FixedLayout && Focused && GlobalParams.Platform != PlatformType.Mobile)
            {
                // The three 6x6 handles sit at the bottom-right corner, the middle of the right
                // edge and the middle of the bottom edge. They lie inside the hit zones tested in
                // GetCursorType and OnMouseDown.
                e.Graphics.FillRectangle(brush[0], e.ClipRectangle.X + Size.Width - GlobalParams.ScreenFactorAccept(13), e.ClipRectangle.Y + Size.Height - GlobalParams.ScreenFactorAccept(13), GlobalParams.ScreenFactorAccept(6), GlobalParams.ScreenFactorAccept(6));
                e.Graphics.FillRectangle(brush[0], e.ClipRectangle.X + Size.Width - GlobalParams.ScreenFactorAccept(13), e.ClipRectangle.Y + Size.Height / 2 - GlobalParams.ScreenFactorAccept(11), GlobalParams.ScreenFactorAccept(6), GlobalParams.ScreenFactorAccept(6));
                e.Graphics.FillRectangle(brush[0], e.ClipRectangle.X + Size.Width / 2 - GlobalParams.ScreenFactorAccept(11), e.ClipRectangle.Y + Size.Height - GlobalParams.ScreenFactorAccept(13), GlobalParams.ScreenFactorAccept(6), GlobalParams.ScreenFactorAccept(6));
            }
        }

        /// <summary>
        /// Hit zones are tested in the same order as OnMouseDown, so the cursor shown matches the
        /// resize that a press would start. With a factor of 1 and a size of 227x100, the corner
        /// zone is x&gt;211 and y&gt;84, the bottom zone is 101&lt;x&lt;109 and y&gt;84, and the
        /// right zone is x&gt;211 and 38&lt;y&lt;46.
        /// </summary>
        public override CursorType GetCursorType(MouseEventArgs e)
        {
            if (!FixedLayout)
            {
                if (e.X > Size.Width - GlobalParams.ScreenFactorAccept(16))
                    if(e.Y > Size.Height - GlobalParams.ScreenFactorAccept(16))
                        return CursorType.SizeNWSE;
            }
            if (!FixedLayout)
            {
                if (e.X > Size.Width / 2 - GlobalParams.ScreenFactorAccept(12) && e.X < Size.Width / 2 - GlobalParams.ScreenFactorAccept(4))
                    if (e.Y > Size.Height - GlobalParams.ScreenFactorAccept(16))
                        return CursorType.SizeV;
            }
            if (!FixedLayout)
            {
                if (e.X > Size.Width - GlobalParams.ScreenFactorAccept(16))
                    if (e.Y > Size.Height / 2 - GlobalParams.ScreenFactorAccept(12) && e.Y < Size.Height / 2 - GlobalParams.ScreenFactorAccept(4))
                        return CursorType.SizeH;
            }
            return base.GetCursorType(e);
        }

        /// <summary>
        /// A press inside a handle zone starts a resize and returns before any stroke state is set.
        /// Any other press starts a stroke, even on a read-only region; OnMouseMove then draws
        /// nothing for it. With FixedLayout every press is treated as a stroke start.
        /// </summary>
        public override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (!FixedLayout)
            {
                if (e.X > Size.Width - GlobalParams.ScreenFactorAccept(16))
                    if (e.Y > Size.Height - GlobalParams.ScreenFactorAccept(16))
                    {
                        sizeChanging = true;
                        sizeStart = new Point(e.X, e.Y);
                        sizeDirection = SizeChangeDirection.Both;
                        return;
                    }
            }
            if (!FixedLayout)
            {
                if (e.X > Size.Width / 2 - GlobalParams.ScreenFactorAccept(12) && e.X < Size.Width / 2 - GlobalParams.ScreenFactorAccept(4))
                    if (e.Y > Size.Height - GlobalParams.ScreenFactorAccept(16))
                    {
                        sizeChanging = true;
                        sizeStart = new Point(e.X, e.Y);
                        sizeDirection = SizeChangeDirection.Vertical;
                        return;
                    }
            }
            if (!FixedLayout)
            {
                if (e.X > Size.Width - GlobalParams.ScreenFactorAccept(16))
                    if (e.Y > Size.Height / 2 - GlobalParams.ScreenFactorAccept(12) && e.Y < Size.Height / 2 - GlobalParams.ScreenFactorAccept(4))
                    {
                        sizeChanging = true;
                        sizeStart = new Point(e.X, e.Y);
                        sizeDirection = SizeChangeDirection.Horizontal;
                        return;
                    }
            }
            // A second press during an active stroke leaves the recorded start point unchanged.
            if (isMouseDraw) return;
            isMouseDraw = true;
            LastMouseCoordinates.X = e.X;
            LastMouseCoordinates.Y = e.Y;
        }

        /// <summary>
        /// Ends both a stroke and a resize, whichever was active.
        /// </summary>
        public override void OnMouseUp(MouseEventArgs e)
        {
            isMouseDraw = false;
            sizeChanging = false;
        }

		public override void OnMouseMove(MouseEventArgs e)
		{
            if (!isMouseDraw)
            {
                if (sizeChanging)
                {
                    Size newSize = new Size();
                    if (sizeDirection == SizeChangeDirection.Both)
                    {
                        int newWidth, newHeight;
                        // Compares how far the pointer is past a point 9 pixels inside the
                        // bottom-right corner on each axis, and the axis pulled farther drives the
                        // new size. For example, at 227x100 with the pointer at (250,95): 32 is
                        // not less than 4, so width = 259 and height = (int)(259*0.4405) = 114.
                        if (e.X - (Size.Width - 9) < e.Y - (Size.Height - 9))
                        {
                            newHeight = e.Y + 9;
                            // ratio is not changed here, so the corner drag keeps the current
                            // proportions.
                            newWidth = (int)(newHeight / ratio);
                        }
                        else
                        {
                            newWidth = e.X + 9;
                            newHeight = (int)(newWidth * ratio);
                        }
                        newSize = new Size(newWidth, newHeight);
                    }
                    else if (sizeDirection == SizeChangeDirection.Vertical)
                    {
                        // Edge drags change one dimension by the movement since the last move,
                        // with a minimum of 20. ratio is then recomputed, so a later corner drag
                        // keeps the new shape.
                        newSize = new Size(Size.Width, System.Math.Max(20, Size.Height + (e.Y - sizeStart.Y)));
                        ratio = (double)(newSize.Height) / (double)(newSize.Width);
                    }
                    else if (sizeDirection == SizeChangeDirection.Horizontal)
                    {
                        newSize = new Size(System.Math.Max(20, Size.Width + (e.X - sizeStart.X)), Size.Height);
                        ratio = (double)(newSize.Height) / (double)(newSize.Width);
                    }
                   
                    // Final clamp to at least 20x20, which also covers the corner branch where no
                    // minimum was applied.
                    Size = new Size(newSize.Width >= 20 ? newSize.Width : 20, newSize.Height >= 20 ? newSize.Height : 20);
                    sizeStart = new Point(e.X, e.Y);
                    Invalidate();
                    return;
                }
            }
            else
            {
                if (!ReadOnly)
                {
                    LineToDraw NewLine = new LineToDraw();
                    NewLine.StartX = LastMouseCoordinates.X;
                    NewLine.StartY = LastMouseCoordinates.Y;
                    NewLine.EndX = e.X;
                    NewLine.EndY = e.Y;
                    // The segment is drawn four times, offset by (1,0), (0,1), (1,1) and (0,0),
                    // which gives a stroke about two pixels thick.
                    GraphicsHandle.DrawLine(SignaturePen, NewLine.StartX + 1, NewLine.StartY, NewLine.EndX + 1, NewLine.EndY);
                    GraphicsHandle.DrawLine(SignaturePen, NewLine.StartX, NewLine.StartY + 1, NewLine.EndX, NewLine.EndY + 1);
                    GraphicsHandle.DrawLine(SignaturePen, NewLine.StartX + 1, NewLine.StartY + 1, NewLine.EndX + 1, NewLine.EndY + 1);
                    GraphicsHandle.DrawLine(SignaturePen, NewLine.StartX, NewLine.StartY, NewLine.EndX, NewLine.EndY);

                    LastMouseCoordinates.X = NewLine.EndX;
                    LastMouseCoordinates.Y = NewLine.EndY;
                    // Strokes are drawn straight into the bitmap, and repainting shows them.
                    Invalidate();
                }
            }
		}

        public void Clear(bool ClearCapturedLines)
		{
            try
            {
                // Setting Image to null first makes LoadBackgroundImage produce a blank white
                // bitmap instead of copying the old strokes.
                Image = null;
                LoadBackgroundImage();
                Invalidate();
                if (!(ClearCapturedLines))
                    return;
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
                // A rebuild is needed when there is no bitmap or its size no longer equals Size
                // minus the margin, for example after a handle drag.
                if (Image == null || (Image.Width != Size.Width - GlobalParams.ScreenFactorAccept(8) || Image.Height != Size.Height - GlobalParams.ScreenFactorAccept(8)))
                    LoadBackgroundImage();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Replaces the bitmap with one sized to the region minus the margin. The previous bitmap
        /// is copied unscaled at the top-left, so strokes survive a resize: they are cropped when
        /// the region shrinks, and the new area is white when it grows.
        /// </summary>
        private void LoadBackgroundImage()
		{
            try
            {
                var oldImage = Image;
                Image = new Bitmap(Size.Width - GlobalParams.ScreenFactorAccept(8), Size.Height - GlobalParams.ScreenFactorAccept(8));
                GraphicsHandle = Graphics.FromImage(Image);
                // Filling with white before copying the old image gives a white background, since
                // a new Bitmap starts transparent.
                GraphicsHandle.Clear(Color.White);
                if (oldImage != null)
                    GraphicsHandle.DrawImage(oldImage, 0, 0);
            }
            catch (Exception)
            {
                throw;
            }
		}

        public void SetPenColor(Color penColour)
		{
            SignaturePen = new Pen(penColour);
		}

        public void LoadImage(string ImageFileName)
        {
            try
            {
                // The file's bitmap is copied into a new Bitmap, and the region is sized to the
                // image plus the margin so the bitmap matches what LoadBackgroundImageIfInvalid
                // expects. For example, with a margin of 8, a 200x100 image gives a 208x108 region
                // and a ratio of about 0.519.
                Image = new Bitmap(new Bitmap(ImageFileName));
                GraphicsHandle = Graphics.FromImage(Image);
                Size = new Size(Image.Size.Width + GlobalParams.ScreenFactorAccept(8), Image.Size.Height + GlobalParams.ScreenFactorAccept(8));
                ratio = (double)Size.Height / (double)Size.Width;
                Invalidate();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same as LoadImage but from a stream, and without Invalidate. FromXml uses it and may
        /// restore the previous size afterwards.
        /// </summary>
        public void LoadImageFromStream(Stream ImageFileStream)
		{
            try
            {
                Image = new Bitmap(new Bitmap(ImageFileStream));
                GraphicsHandle = Graphics.FromImage(Image);
                Size = new Size(Image.Size.Width + GlobalParams.ScreenFactorAccept(8), Image.Size.Height + GlobalParams.ScreenFactorAccept(8));
                ratio = (double)Size.Height / (double)Size.Width;
            }
            catch (Exception)
            {
                throw;
            }
		}

        public void LoadImageBitmap(Bitmap ImageFileStream, bool resize)
        {
            try
            {
                // The given bitmap is kept as-is rather than copied, so later strokes change the
                // caller's bitmap. Without resize the region keeps its size, and an editable
                // region will copy this bitmap into a new one on the next paint if the sizes
                // differ.
                Image = ImageFileStream;
                GraphicsHandle = Graphics.FromImage(Image);
                if (resize)
                {
                    Size = new Size(Image.Size.Width + GlobalParams.ScreenFactorAccept(8), Image.Size.Height + GlobalParams.ScreenFactorAccept(8));
                    ratio = (double)Size.Height / (double)Size.Width;
                }
                Invalidate();
            }
            catch (Exception)
            {
                throw;
            }
        }

		/// <summary>
		/// Returns the live bitmap, so later strokes also appear in it.
		/// </summary>
		public Bitmap ExportImage()
		{
			return Image;
		}

        #region Writting & Reading

        public override RegionBase Clone()
        {
            return new PictureRegion(this);
        }

        public override void ToXml(XmlTextWriter writer, FileParsingContext parsingContext)
        {
            // The attribute is written only when the region is editable; FromXml keeps its current
            // ReadOnly value when it is absent. It must come before the child element, since
            // attributes cannot follow child content.
            if (!ReadOnly) writer.WriteAttributeString("readOnly", ReadOnly.ToString().ToLower());
            // The current bitmap is saved as PNG and written as base64 inside a raw element,
            // before the base class output.
            writer.WriteStartElement("raw");
            writer.WriteAttributeString("format", "png");
            writer.WriteAttributeString("encoding", "base64");
            MemoryStream stream = new MemoryStream();
            ExportImage().Save(stream, ImageFormat.Png);
            byte[] bytes = stream.ToArray();
            writer.WriteBase64(bytes, 0, bytes.Length);
            writer.WriteEndElement();
            base.ToXml(writer, parsingContext);
        }

        public override void FromXml(XmlTextReader reader, FileParsingContext parsingContext)
        {
            string readOnly = reader.GetAttribute("readOnly");
            if (!string.IsNullOrEmpty(readOnly)) ReadOnly = System.Convert.ToBoolean(readOnly);
            MemoryStream ImageFileStream = new MemoryStream();
            // Reads nodes until the end of the picture element, leaving the reader past it for
            // base.FromXml.
            while (reader.Read())
            {
                reader.MoveToContent();
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "raw")
                {
                    string format = reader.GetAttribute("format");
                    string encoding = reader.GetAttribute("encoding");
                    Stack stack = new Stack();
                    int length = 0;
                    byte[] buffer = new byte[50];
                    do
                    {
                        // Reads the content in 50-byte chunks, as base64 when so marked or when no
                        // format is given and as BinHex otherwise. It loops until the reader has
                        // moved off the raw element.
                        if (encoding == "base64" || string.IsNullOrEmpty(format)) 
                            length = reader.ReadBase64(buffer, 0, 50);
                        else 
                            length = reader.ReadBinHex(buffer, 0, 50);
                        for (int i = 0; i < length; i++) 
                            stack.Push(buffer[i]);
                    } while (reader.Name == "raw");
                    // Stack.ToArray returns bytes in pop order, last pushed first, so the loop
                    // writes them back to front. For example, pushes of A,B,C come out as C,B,A,
                    // and image[2]=C, image[1]=B, image[0]=A.
                    object[] bytes = stack.ToArray();
                    byte[] image = new byte[bytes.Length];
                    for (int i = 0; i < bytes.Length; i++) 
                        image[bytes.Length - i - 1] = (byte)bytes[i];
                    // Only bmp or png data is kept; other formats leave the stream empty, and no
                    // image is loaded.
                    if (format == "bmp" || format == "png")
                    {
                        ImageFileStream = new MemoryStream(image.Length);
                        ImageFileStream.Write(image, 0, image.Length);
                        ImageFileStream.Position = 0;
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement && 
                    reader.Name == "picture")
                {
                    break;
                }
            }
            if(ImageFileStream.Length > 0)
            {
                // Loading sets Size to the image size. Read-only regions get their previous size
                // back and recompute ratio, so the picture is scaled into the saved layout;
                // editable regions take the image's size.
                System.Drawing.Size tempSize = Size;
                LoadImageFromStream(ImageFileStream);
                if (ReadOnly)
                {
                    Size = tempSize;
                    ratio = (double)Size.Height / (double)Size.Width;
                }
            }
            ImageFileStream.Close();
            base.FromXml(reader, parsingContext);
        }

        /// <summary>
        /// Returns true only when the clipboard held a bitmap. The region is then resized to fit
        /// the pasted image.
        /// </summary>
        public override bool Paste()
        {
            IDataObject clipboardObj = Clipboard.GetDataObject();

            if (clipboardObj != null && clipboardObj.GetDataPresent(DataFormats.Bitmap))
            {
                var image = (Bitmap)clipboardObj.GetData(DataFormats.Bitmap);
                if (image != null)
                {
                    LoadImageBitmap(image, true);
                    return true;
                }
            }
            return false;
        }

        #endregion

    }
}
