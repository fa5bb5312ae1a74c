using System;
using System.Drawing;
using System.Windows.Forms;
namespace TalviMex.Control {
	/// <summary>
	/// Tooltip alternative
	/// </summary>
	public class ErrorControl : System.Windows.Forms.Control {
		/// <summary>String containing complete text</summary>
		string text;
		/// <summary>Bitmap represent an image that will be displayed instead the text. If this is set to not null, the 'text' field will be ignored</summary>
		Bitmap img;
		/// <summary>Brush for painting the text.</summary>
		Brush brush = new SolidBrush(Color.Black);
		/// <summary>If WordWrap is true, this indicate the maximum width of each ling of text.</summary>
		public int MaxWidth = 200;
		/// <summary>Point where to paint out each words</summary>
		Point[] points;
		/// <summary>String divided in words.</summary>
		string[] lines;
		/// <summary>Height of each line.</summary>
		int dy;
		/// <summary>Witdh of a number.</summary>
		int numW;
		/// <summary>Flags that indicates if to paint the border</summary>
		bool border;
		/// <summary>Flags that indicates if text wrap.</summary>
		bool wordWrap;
		public ErrorControl() {
			text = string.Empty;
			img = null;
			this.Font = new Font("courier new",8,FontStyle.Regular);
			this.WordWrap = true;
			this.Border = true;
		}
		/// <summary>Getter and setter for text property</summary>
		public override string Text {
			get {return text;}
			set {
				text = value;
				PrePainter();
				Invalidate();
			}
		}
		/// <summary>Getter and setter for image property</summary>
		public Bitmap Image {
			get {return img;}
			set {img = value; PrePainter(); Invalidate();}
		}
		/// <summary>Getter and setter for border property</summary>
		public bool Border {
			get {return border;}
			set {border = value;}
		}
		/// <summary>Getter and setter for WordWrap property</summary>
		public bool WordWrap {
			get {return wordWrap;}
			set {wordWrap = value;}
		}
		/// <summary>Prevents to paint the background</summary>
		/// <param name="e">not used</param>
		protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e) {
		}
		/// <summary>Gets the real size of this control</summary>
		/// <returns>Size</returns>
		public Size RealSize() {
			// Paints onto a 1x1 scratch bitmap only to run OnPaint, which calls PrePainter when no
			// layout exists yet, before the size is read.
			OnPaint(new PaintEventArgs(Graphics.FromImage(new Bitmap(1,1)),new Rectangle()));
			return this.Size;
		}
		/// <summary>
		/// Calculates various measures and the size of this control.
		/// </summary>
		public void PrePainter() {
			if(img != null) {
				// An image replaces the text, and the extra 2 pixels leave room for the 1 pixel
				// border.
				this.Size = new Size(img.Width+2,img.Height+2);
				return;
			}
			Graphics gr = Graphics.FromImage(new Bitmap(1,1));
			// The superscript sign becomes "^2" before splitting, so a "²" token never survives
			// here; the superscript branches below only fire for text assigned without passing
			// through this method.
			this.lines = text.Replace("²","^2").Split(' ');
			this.points = new Point[lines.Length];
			dy = (int)gr.MeasureString("abc</,[]b",Font).Height;
			numW  = (int)gr.MeasureString("8",Font).Width;
			int w = (int)gr.MeasureString("99",Font).Width;
			int x = 0;
			int y = 0;
			int curW = 0;
			int curH = 0;
			// Without word wrap the limit is int.MaxValue, so only "." tokens start a new line.
			int baseW = (this.WordWrap ? this.MaxWidth : int.MaxValue);
			for(int i = 0 ; i < lines.Length ; i++) {
				points[i] = new Point(curW,curH);
				int l = (int)gr.MeasureString(lines[i],Font).Width;
				curW += l;
				if(lines[i] == "²" || ((i + 1 < lines.Length) && lines[i+1] == "²")) {
					curW -= 2;
				} else {
					if(curH+dy > y) y = curH + dy;
					// Occurred a newline
					if(curW > baseW){
						// A single word wider than the limit sits alone on its line and raises the
						// limit to its own width, so later lines may grow to match it.
						if(l == curW) { //if lenght of word is greater than MaxWidth
							if(curW > x) x = curW;
							baseW = curW;
						} else {
							// step back to not break the word
							i--;
						}
						curH += dy;
						curW = 0;
					} else if(lines[i] == ".") {
						if(curW > x) x = curW;
						curH += dy;
						curW = 0;
					} else {
						if(curW > x) x = curW;
						// Advances by the width of "99" as the gap between words, because
						// splitting on ' ' drops the spaces.
						curW += w;
					}
				}
			}
			// Adds padding: the words are drawn 2 pixels in and the border takes 1 pixel on each
			// side.
			this.Size = new Size(x+6,y+2);
		}
		/// <summary>Paints out this control.</summary>
		/// <param name="e">Arguments for this event</param>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
			e.Graphics.FillRectangle(new SolidBrush(SystemColors.Info),0,0,Width,Height);
			if(img != null) {
				e.Graphics.DrawImage(img,1,1);
			} else {
				// Text set in the constructor skips PrePainter, so the layout is built lazily on
				// the first paint.
				if(lines == null) PrePainter();
				for(int i = 0 ; i < lines.Length ; i++) {
					if(lines[i] == "²") {
						// Draws the superscript as a small filled block a third of a digit wide,
						// offset above the text baseline.
						e.Graphics.FillRectangle(brush,3+points[i].X+1+numW/3,points[i].Y+dy*2/9+2,numW/3,dy/2-1);
					} else {
						e.Graphics.DrawString(lines[i],Font,brush,2+points[i].X,points[i].Y);
					}
				}
			}
			if(Border) {
				e.Graphics.DrawRectangle(new Pen(Color.Black),0,0,Width-1,Height-1);
			}
		}
		/// <summary>Gets a Bitmap represents this control.</summary>
		/// <returns>Bitmap</returns>
		public Bitmap MakeImage() {
			// Uses the current Size, so call RealSize or set Text first or the bitmap may not fit
			// the content.
			Bitmap img = new Bitmap(this.Size.Width,this.Size.Height);
			using(Graphics gr = Graphics.FromImage(img)) {
				OnPaint(new PaintEventArgs(gr, new Rectangle(0,0,this.Size.Width,this.Size.Height)));
			}
			return img;
		}
		/// <summary>On mouse down hide this control</summary>
		/// <param name="e">arguments for this event</param>
		protected override void OnMouseDown(MouseEventArgs e) {
			if(e.Button == MouseButtons.Left) Hide();
		}
	}
}
