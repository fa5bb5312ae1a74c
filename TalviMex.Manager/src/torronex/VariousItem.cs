/*
 * Draws one text row of a list. It fills the row with a highlight color when selected, then
 * shortens the text with "..." until it fits between the scaled left and right margins, and draws
 * it. The owning list sets Focused before each paint, so a selected row looks active only while
 * the list has focus.
 */
using System.Drawing;
using System.Windows.Forms;

namespace torronex
{
	public class VariousItem
	{
		protected string text;

		protected Font mainFont;

		private bool focused;
		private bool selected;

		protected int leftMargin;
		protected int rightMargin;

		#region Constructor

		public VariousItem() : this(string.Empty, 20, 80)
		{
		}

		public VariousItem(string text) : this(text, 20, 80)
		{
		}

		public VariousItem(string text, int leftMargin, int rightMargin)
		{
			this.text = text;
			this.selected = false;

			this.mainFont = new Font(FontFamily.GenericSerif, 9f, FontStyle.Regular);


			// Margins are given for 96 DPI and scaled once, at construction; the defaults 20 and
			// 80 become 25 and 100 at factor 1.25.
			this.leftMargin = LangSelection.ScreenFactor(leftMargin);
			this.rightMargin = LangSelection.ScreenFactor(rightMargin);
		}

		#endregion

		#region Properies

		public virtual string Text
		{
			get { return text; }
		}

		public bool Focused
		{
			get { return focused; }
			set { focused = value; }
		}

		public bool Selected
		{
			get { return selected; }
			set { selected = value; }
		}

		#endregion

		public virtual void OnPaint(PaintEventArgs e)
		{
			if (selected)
				e.Graphics.FillRectangle(
					new SolidBrush(Focused ? SystemColors.Highlight : SystemColors.InactiveCaption),
					e.ClipRectangle);

			string curText = Text;

			// The first pass drops 2 characters and adds "...", and later passes drop 5 (the old
			// "..." plus 2 letters) and add it back. "abcdefgh" becomes "abcdef...", then
			// "abcd...", then "ab...", where it stops because text of 6 or fewer characters is
			// never cut.
			for (int i = curText.Length - 1; i >= 0; i--)
			{
				if (e.Graphics.MeasureString(curText, this.mainFont).Width <= e.ClipRectangle.Width - this.leftMargin - this.rightMargin)
					break;

				if (i == curText.Length - 1 && curText.Length > 3)
					curText = curText.Substring(0, curText.Length - 2) + "...";
				else if (curText.Length > 6)
					curText = curText.Substring(0, curText.Length - 5) + "...";
				else
					break;
			}

			e.Graphics.DrawString(
				curText,
				this.mainFont,
				new SolidBrush(selected ? SystemColors.HighlightText : SystemColors.ControlText),
				e.ClipRectangle.X + this.leftMargin,
				e.ClipRectangle.Y + LangSelection.ScreenFactor(1));
		}
	}
}
