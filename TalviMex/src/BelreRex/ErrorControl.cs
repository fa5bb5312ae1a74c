/*
 * Draws an error popup with an info-coloured background and a black border. It places each text
 * piece at the position in tint prepared by PrePainter, and a left click hides it.
 */
using System.Windows.Forms;
using System.Drawing;

namespace BelreRex
{
	public partial class ErrorControl : Control
	{
		private Font font = new Font("Microsoft Sans Serif", 8f, FontStyle.Regular);
		private Brush brush = new SolidBrush(Color.Black);
		private string text;
		private Point[] tint;
		private string[] tstr;
		private int Hlen;
		private int WL;

		public ErrorControl()
		{
			this.text = "";
		}
		/// <summary>
		/// Setting Text re-lays it out before invalidating, so the next paint uses current
		/// positions.
		/// </summary>
		public override string Text
		{
			get
			{
				return this.text;
			}
			set
			{
				this.text = value;
				this.PrePainter();
				this.Invalidate();
			}
		}
		/// <summary>
		/// Left empty so no background is drawn; OnPaint fills the whole area itself.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}
		/// <summary>
		/// Runs one paint onto a throwaway 1×1 bitmap so layout happens, then returns Size as it
		/// stands afterwards.
		/// </summary>
		public Size RealSize()
		{
			OnPaint(new PaintEventArgs(Graphics.FromImage(new Bitmap(1, 1)), new Rectangle()));
			return this.Size;
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			if (this.tstr == null)
			{
				this.PrePainter();
			}
			e.Graphics.FillRectangle(new SolidBrush(SystemColors.Info), 0, 0, this.Width, this.Height);
			for (int i = 0; i < this.tstr.Length; i++)
			{
				// A "#" piece is drawn as a filled block sized from WL and Hlen rather than as
				// text.
				if (this.tstr[i] == "#")
				{
					e.Graphics.FillRectangle(this.brush, 3 + this.tint[i].X + 1 + this.WL / 3, this.tint[i].Y + this.Hlen * 2 / 9 + 2, this.WL / 3, this.Hlen / 2 - 1);
				}
				else
				{
					e.Graphics.DrawString(this.tstr[i], this.font, this.brush, (float)(2 + this.tint[i].X), (float)this.tint[i].Y);
				}
			}
			e.Graphics.DrawRectangle(new Pen(Color.Black), 0, 0, this.Width - 1, this.Height - 1);
		}
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				this.Hide();
			}
		}
	}

}
