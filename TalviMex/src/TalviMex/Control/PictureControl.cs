/*
 * Implements a resizable drawing pad. Mouse drags are drawn as strokes onto an off-screen bitmap,
 * which OnPaint copies to the screen. OnMouseDown uses where the press lands to decide whether a
 * drag resizes the control through one of three handle zones or draws; OnMouseMove then either
 * changes Size or adds line segments to the bitmap through GraphicsHandle, and OnMouseUp ends both
 * modes. The bitmap is kept ScreenFactorAccept(8) smaller than the control in each dimension and
 * is rebuilt on paint when the sizes no longer match, keeping old strokes at its top-left. Loading
 * an image from a file, stream or bitmap replaces the bitmap and resizes the control to fit it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using NuLib;
using TalviMex.Manager;
namespace TalviMex.Control {
	public class PictureControl : CommonControl {
		private struct LineToDraw {
			public int StartX;
			public int StartY;
			public int EndX;
			public int EndY;
		}
		private enum SizeChangeDirection {
			Horizontal,
			Vertical,
			Both
		}
		#region Data Members
		private Bitmap BackGroundImage; // Stores the extra invisible output bitmap
		private Graphics GraphicsHandle; // Draws onto the background bitmap
		/// <summary>
		/// Set by a press outside the handle zones and cleared on mouse up; while true, OnMouseMove
		/// draws instead of resizing.
		/// </summary>
		private bool IsMathControlWasClicked; // Tells you if a line is being drawn
		private Point LastMouseCoordinates = new Point (0, 0);
		private Pen SignaturePen = new Pen (Color.Black);
		private bool sizeChanging; // Is the signature pad being resized?
		/// <summary>
		/// Pointer position at the last resize step; each move resizes by the offset from here and
		/// then moves it, so changes add up step by step.
		/// </summary>
		private Point sizeStart = new Point (0, 0); // Size modification start
		private SizeChangeDirection sizeDirection = SizeChangeDirection.Both; // Direction of size modification
		#endregion
		#region Constructor/Destructor
		public PictureControl ()
			: base () {
			this.Size = new Size (227, 100);

			// Builds the white bitmap right away from the size just set.
			LoadBackgroundImage ();
		}
		public PictureControl (PictureControl value)
			: base (value) {
			// Hands the source's bitmap object itself to LoadImageBitmap, so both controls hold
			// and draw onto the same Bitmap.
			LoadImageBitmap (value.BackGroundImage);
		}
		#endregion
		#region Painting & Mouse Event
		public override void OnPaint (PaintEventArgs e) {
			// Rebuilds the bitmap first if a resize has left it the wrong size.
			LoadBackgroundImageIfInvalid ();

			e.Graphics.DrawImage (this.BackGroundImage, e.ClipRectangle.X, e.ClipRectangle.Y);

			// When the control is focused, marks the three resize handles with small squares: the
			// bottom-right corner, the middle of the right edge and the middle of the bottom edge,
			// matching the zones tested in GetCursorType and OnMouseDown.
			if (Focused && GlobalParams.Platform != PlatformType.PPC) {
				e.Graphics.FillRectangle (brush [0],
					e.ClipRectangle.X + this.Size.Width - GlobalParams.ScreenFactorAccept (13),
					e.ClipRectangle.Y + this.Size.Height - GlobalParams.ScreenFactorAccept (13),
					GlobalParams.ScreenFactorAccept (6), GlobalParams.ScreenFactorAccept (6));
				e.Graphics.FillRectangle (brush [0],
					e.ClipRectangle.X + this.Size.Width - GlobalParams.ScreenFactorAccept (13),
					e.ClipRectangle.Y + this.Size.Height / 2 - GlobalParams.ScreenFactorAccept (11),
					GlobalParams.ScreenFactorAccept (6), GlobalParams.ScreenFactorAccept (6));
				e.Graphics.FillRectangle (brush [0],
					e.ClipRectangle.X + this.Size.Width / 2 - GlobalParams.ScreenFactorAccept (11),
					e.ClipRectangle.Y + this.Size.Height - GlobalParams.ScreenFactorAccept (13),
					GlobalParams.ScreenFactorAccept (6), GlobalParams.ScreenFactorAccept (6));
			}
		}

		public override CursorType GetCursorType (MouseEventArgs e) {
			// The zones are tested in the same order as in OnMouseDown: the corner within the last
			// 16 scaled units of both sides, then a short stretch left of the bottom edge's
			// middle, then one above the right edge's middle.
			if (e.X > this.Size.Width - GlobalParams.ScreenFactorAccept (16)
			&& e.Y > this.Size.Height - GlobalParams.ScreenFactorAccept (16)) return CursorType.SizeNWSE;
			if (e.X > this.Size.Width / 2 - GlobalParams.ScreenFactorAccept (12)
			&& e.X < this.Size.Width / 2 - GlobalParams.ScreenFactorAccept (4)
			&& e.Y > this.Size.Height - GlobalParams.ScreenFactorAccept (16)) return CursorType.SizeV;
			if (e.X > this.Size.Width - GlobalParams.ScreenFactorAccept (16)
			&& e.Y > this.Size.Height / 2 - GlobalParams.ScreenFactorAccept (12)
			&& e.Y < this.Size.Height / 2 - GlobalParams.ScreenFactorAccept (4)) return CursorType.SizeH;
			return base.GetCursorType (e);
		}

		public override void OnMouseDown (MouseEventArgs e) {
			// The first press only focuses the control and repaints to show the handles, then
			// falls through, so the same press can also start a resize or a stroke.
			if (!Focused) {
				Focused = true;
				RePainter ();
			}
			// The return keeps a press on a handle from also starting a stroke.
			if (e.X > this.Size.Width - GlobalParams.ScreenFactorAccept (16)
			&& e.Y > this.Size.Height - GlobalParams.ScreenFactorAccept (16)) {
				this.sizeChanging = true;
				this.sizeStart = new Point (e.X, e.Y);
				this.sizeDirection = SizeChangeDirection.Both;
				return;
			}

			if (e.X > this.Size.Width / 2 - GlobalParams.ScreenFactorAccept (12)
			&& e.X < this.Size.Width / 2 - GlobalParams.ScreenFactorAccept (4)
			&& e.Y > this.Size.Height - GlobalParams.ScreenFactorAccept (16)) {
				this.sizeChanging = true;
				this.sizeStart = new Point (e.X, e.Y);
				this.sizeDirection = SizeChangeDirection.Vertical;
				return;
			}

			if (e.X > this.Size.Width - GlobalParams.ScreenFactorAccept (16)
			&& e.Y > this.Size.Height / 2 - GlobalParams.ScreenFactorAccept (12)
			&& e.Y < this.Size.Height / 2 - GlobalParams.ScreenFactorAccept (4)) {
				this.sizeChanging = true;
				this.sizeStart = new Point (e.X, e.Y);
				this.sizeDirection = SizeChangeDirection.Horizontal;
				return;
			}

			// A stroke already in progress keeps its last point.
			if (IsMathControlWasClicked) return;



			// Starts a stroke: the press point becomes the first segment's start.
			IsMathControlWasClicked = true;


			LastMouseCoordinates.X = e.X;
			LastMouseCoordinates.Y = e.Y;
		}
		public override void OnMouseUp (MouseEventArgs e) {
			IsMathControlWasClicked = false;
			sizeChanging = false;
		}
		public override void OnMouseMove (MouseEventArgs e) {
			// Whether to draw a line or not
			if (IsMathControlWasClicked == false) {
				// Resizes by how far the pointer moved since the last step. Example: a 227x100
				// control with sizeStart (220,95) and the pointer at (230,90) in Both mode becomes
				// 237x95; any side below 50 is raised to 50.
				if (sizeChanging) {
					Size sizeChange = new Size ();
					if (this.sizeDirection == SizeChangeDirection.Both)
						sizeChange = new Size (Size.Width + e.X - this.sizeStart.X, Size.Height + e.Y - this.sizeStart.Y);
					else if (this.sizeDirection == SizeChangeDirection.Vertical)
						sizeChange = new Size (Size.Width, Size.Height + e.Y - this.sizeStart.Y);
					else if (this.sizeDirection == SizeChangeDirection.Horizontal)
						sizeChange = new Size (Size.Width + e.X - this.sizeStart.X, Size.Height);
					//don't rescale if they are too small.
					this.Size = new Size (sizeChange.Width >= 50 ? sizeChange.Width : 50, sizeChange.Height >= 50 ? sizeChange.Height : 50);
					// Moving the start point makes the next step relative to this one; the bitmap
					// itself is rebuilt at the next paint.
					this.sizeStart = new Point (e.X, e.Y);
					RePainter ();
				} else RePainter ();
				return;
			}
			if (IsMathControlWasClicked) {
				// Each move adds one segment from the previous point to the current one onto the
				// bitmap, using control coordinates unchanged.
				LineToDraw NewLine = new LineToDraw ();

				NewLine.StartX = LastMouseCoordinates.X; // Pick start xy coodinates
				NewLine.StartY = LastMouseCoordinates.Y;

				NewLine.EndX = e.X; // Pick current up mouse xy coordinates
				NewLine.EndY = e.Y;

				//draw the line
				GraphicsHandle.DrawLine (SignaturePen, NewLine.StartX + 1, NewLine.StartY, NewLine.EndX + 1, NewLine.EndY);
				// Together with the line shifted right above, the copies shifted down, down-right
				// and not at all make strokes about two pixels thick.
				GraphicsHandle.DrawLine (SignaturePen, NewLine.StartX, NewLine.StartY + 1, NewLine.EndX, NewLine.EndY + 1);
				GraphicsHandle.DrawLine (SignaturePen, NewLine.StartX + 1, NewLine.StartY + 1, NewLine.EndX + 1, NewLine.EndY + 1);
				GraphicsHandle.DrawLine (SignaturePen, NewLine.StartX, NewLine.StartY, NewLine.EndX, NewLine.EndY);

				// Update last mouse coordinates
				LastMouseCoordinates.X = NewLine.EndX;
				// Carrying the end point forward chains the segments into one continuous stroke.
				LastMouseCoordinates.Y = NewLine.EndY;

				RePainter ();
			}
		}
		#endregion
		#region User Interface

		/// <summary>
		/// The argument is not used; the current bitmap is replaced by a blank one of the same size.
		/// </summary>
		public void Clear (bool ClearCapturedLines) {
			try {
				// Nulling the field first leaves LoadBackgroundImage no old image to copy, so the
				// new bitmap stays white.
				BackGroundImage = null;
				LoadBackgroundImage ();
				RePainter ();
			} catch (Exception) {
				throw;
			}
		}

		private void LoadBackgroundImageIfInvalid () //(if we resized)
		{
			try {
				// The expected size is the control size minus ScreenFactorAccept(8) per dimension,
				// the same margin the Load methods add back.
				if (BackGroundImage == null || BackGroundImage.Width != (this.Size.Width - GlobalParams.ScreenFactorAccept (8)) || BackGroundImage.Height != (this.Size.Height - GlobalParams.ScreenFactorAccept (8)))
					LoadBackgroundImage ();
			} catch (Exception) {
				throw;
			}
		}

		//sets up the background image so we can write on it...
		private void LoadBackgroundImage () {
			try {
				// Old content is copied to the top-left of the new white bitmap, so strokes
				// survive a resize; anything beyond a smaller new size is cut off.
				Bitmap old = BackGroundImage;

				BackGroundImage = new Bitmap (this.Size.Width - GlobalParams.ScreenFactorAccept (8), this.Size.Height - GlobalParams.ScreenFactorAccept (8));
				// Later strokes land on the new bitmap because GraphicsHandle is pointed at it
				// here.
				GraphicsHandle = Graphics.FromImage (BackGroundImage);
				GraphicsHandle.Clear (Color.White);
				if (old != null)
					GraphicsHandle.DrawImage (old, 0, 0);
			} catch (Exception) {
				throw;
			}
		}

		//sets the pen's color...
		public void SetPenColor (Color penColour) {
			// Only strokes drawn after this call use the new color; existing strokes keep theirs.
			SignaturePen = new Pen (penColour);
		}

		public void LoadImage (string ImageFileName) {
			try {
				// Copying into a new Bitmap lets the one read from the file be disposed at the end
				// of the using block while the control keeps its own image.
				using (Bitmap source = new Bitmap (ImageFileName))
					BackGroundImage = new Bitmap (source);
				GraphicsHandle = Graphics.FromImage (BackGroundImage);
				// Setting the size to the image plus the margin makes the next paint find the
				// bitmap valid, so the loaded image is kept rather than rebuilt.
				this.Size = new Size (BackGroundImage.Size.Width + GlobalParams.ScreenFactorAccept (8), BackGroundImage.Size.Height + GlobalParams.ScreenFactorAccept (8));
				RePainter ();
			} catch (Exception) {
				throw;
			}
		}

		public void LoadImageFromStream (Stream ImageFileStream) {
			try {
				// Works the same as LoadImage but reads from the stream, which is left open here.
				using (Bitmap source = new Bitmap (ImageFileStream))
					BackGroundImage = new Bitmap (source);
				GraphicsHandle = Graphics.FromImage (BackGroundImage);
				this.Size = new Size (BackGroundImage.Size.Width + GlobalParams.ScreenFactorAccept (8), BackGroundImage.Size.Height + GlobalParams.ScreenFactorAccept (8));
				RePainter ();
			} catch (Exception) {
				throw;
			}
		}

		public void LoadImageBitmap (Bitmap ImageFileStream) {
			try {
				// Takes the given bitmap object itself, not a copy, so strokes drawn later change
				// it directly.
				BackGroundImage = ImageFileStream;
				GraphicsHandle = Graphics.FromImage (BackGroundImage);
				this.Size = new Size (BackGroundImage.Size.Width + GlobalParams.ScreenFactorAccept (8), BackGroundImage.Size.Height + GlobalParams.ScreenFactorAccept (8));
				RePainter ();
			} catch (Exception) {
				throw;
			}
		}

		public Bitmap ExportImage () {
			// Returns the live bitmap, not a copy: strokes appear in it until a resize swaps in a
			// new one.
			return BackGroundImage;
		}
		#endregion
		public override CommonControl Clone () {
			return new PictureControl (this);
		}
	}
}
