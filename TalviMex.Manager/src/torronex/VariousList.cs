/*
 * A custom-drawn, single-selection list of VariousItem rows with its own vertical scroll bar. The
 * bar's Value is the index of the first visible row, and its LargeChange is the number of rows
 * that fit. Changing the items resets the scroll and the selection index to 0. Mouse presses,
 * drags and the Up and Down keys all go through the SelectedIndex setter, which scrolls the
 * selection into view and raises SelectedIndexChanged. Painting goes into a cached bitmap that is
 * copied to the screen in one draw, and StopInvalidate/StartInvalidate suspend it during bulk
 * updates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace torronex
{
	public class VariousList : Control
	{
		#region Variables

		private Collection<VariousItem> items;

		public event EventHandler	SelectedIndexChanged;
		/// <summary>Raised when a row is double-clicked (the host takes the selected item).</summary>
		public event EventHandler	DoubleClickOccured;

		/// <summary>
		/// All rows share this height in pixels. The scroll math divides Height by it, so it must
		/// not be 0.
		/// </summary>
		private int itemHeight;
		/// <summary>
		/// An offscreen buffer reused across paints and recreated only when the paint area changes
		/// size.
		/// </summary>
		private Bitmap _bmp = null;
		private Graphics _graphics = null;
		private VScrollBar vScrollBar;
		private int selectedIndex;
		/// <summary>
		/// Lets the ValueChanged handler skip repainting when the value has not actually moved.
		/// </summary>
		private int lastScrollBarValue;
		/// <summary>
		/// While true, OnPaint draws nothing at all.
		/// </summary>
		private bool invalidateOff;
		/// <summary>
		/// True while the mouse button is held after a press inside the list, so moving the mouse
		/// drags the selection.
		/// </summary>
		private bool isClicked;
 
		#endregion

		#region Constructor

		public VariousList() : base()
		{
			this.isClicked = false;
			this.itemHeight = LangSelection.ScreenFactor(20);
			this.lastScrollBarValue = 0;
			this.invalidateOff = false;


			this.vScrollBar = new VScrollBar();
			this.vScrollBar.SmallChange = 1;
			this.vScrollBar.Minimum = 0;
			this.vScrollBar.Value = 0;
			this.vScrollBar.ValueChanged += new EventHandler(this.vScrollBar_ValueChanged);
			this.Controls.Add(this.vScrollBar);

			this.items = new Collection<VariousItem>();
			this.items.ItemsChanged += new EventHandler(this.items_ItemsChanged);
		}

		#endregion

		#region Properties

		public Collection<VariousItem> Items
		{
			get { return items; }
		}

		public int ItemHeight
		{
			get { return itemHeight; }
			set { itemHeight = value; }
		}

		public int SelectedIndex
		{
			get { return selectedIndex; }
			set
			{
				if (items == null) return;

				// Marks at most the row at value as selected, so an out-of-range value marks none.
				// The event below fires on every assignment, even when the index is unchanged.
				for (int i = 0; i < items.Count; i++)
					this.items[i].Selected = (i == value);

				selectedIndex = value;

				// Keeps the selected row visible. Scrolls up when it sits above the first visible
				// row, and down when its top would fall at or below the bottom edge. With Height
				// 100 and rows of 20, selecting index 7 sets Value to 7 - 5 + 1 = 3. With -1 (nothing
				// selected) the scroll stays where it is.
				if (selectedIndex < 0) { }
				else if (selectedIndex - this.vScrollBar.Value < 0)
					this.vScrollBar.Value = selectedIndex;
				else if ((this.selectedIndex - this.vScrollBar.Value) * this.itemHeight >= this.Height)
					this.vScrollBar.Value = this.selectedIndex - (this.Height / this.itemHeight) + 1;

				this.Invalidate();

				if (this.SelectedIndexChanged != null)
				{
					this.SelectedIndexChanged(this, null);
				}
			}
		}

		#endregion

		#region Private Methods

		private void vScrollBar_ValueChanged(object sender, EventArgs e)
		{
			if (this.lastScrollBarValue != this.vScrollBar.Value)
			{
				this.Invalidate();
				this.lastScrollBarValue = this.vScrollBar.Value;
			}
		}

		/// <summary>
		/// Walks rows down from the first visible one. With Value 3, rows 20 high and y 45, rows 3,
		/// 4 and 5 end at 20, 40 and 60, so row 5 is returned. A negative y returns the row above
		/// the first visible one, unless that one is row 0. A y below the last item returns the
		/// current selection.
		/// </summary>
		private int FindItemUnderMouse(int yCoord)
		{
			int startItem = this.vScrollBar.Value;
			int itemBottomCoord = this.itemHeight;

			while (startItem < this.items.Count)
			{
				if (startItem != 0 && yCoord < 0)
					return startItem - 1;

				if (yCoord < itemBottomCoord)
					return startItem;

				startItem++;
				itemBottomCoord += this.itemHeight;
			}

			return SelectedIndex;
		}

		#endregion

		#region Event Handling

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Takes focus first so the selected row is painted in the focused highlight.
			if (!this.Focused)
				this.Focus();

			this.isClicked = true;


			this.SelectedIndex = this.FindItemUnderMouse(e.Y);

			base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (this.isClicked)
				this.SelectedIndex = this.FindItemUnderMouse(e.Y);

			base.OnMouseMove(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			this.isClicked = false;

			base.OnMouseUp(e);
		}

		protected override void OnDoubleClick(EventArgs e)
		{
			if (this.DoubleClickOccured != null)
				this.DoubleClickOccured(this, e);

			base.OnDoubleClick(e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);

			if (e.KeyCode == Keys.Up)
			{
				// With nothing selected, Up starts from Count, so it selects the last item; with 5
				// items it selects 4.
				if (this.selectedIndex == -1)
					this.selectedIndex = this.Items.Count;

				if (this.SelectedIndex - 1 >= 0)
				{
					int lastSelectedIndex = this.SelectedIndex - 1;

					if ((lastSelectedIndex - this.vScrollBar.Value) * this.itemHeight >= this.Height)
						this.vScrollBar.Value = lastSelectedIndex - (this.Height / this.itemHeight) + 1;
					else if ((lastSelectedIndex - this.vScrollBar.Value) * this.itemHeight < 0)
						this.vScrollBar.Value = lastSelectedIndex;

					this.SelectedIndex = lastSelectedIndex;
				}
			}
			// Down with nothing selected (-1) selects item 0.
			if (e.KeyCode == Keys.Down)
			{
				if (this.SelectedIndex + 1 < this.items.Count)
				{
					int nextSelectedIndex = this.SelectedIndex + 1;

					if ((nextSelectedIndex - this.vScrollBar.Value) * this.itemHeight < 0)
						this.vScrollBar.Value = nextSelectedIndex;
					else if ((nextSelectedIndex - this.vScrollBar.Value) * this.itemHeight >= this.Height)
						this.vScrollBar.Value = nextSelectedIndex - (this.Height / this.itemHeight) + 1;

					this.SelectedIndex = nextSelectedIndex;
				}
			}
		}

		/// <summary>
		/// Index of the first visible row.
		/// </summary>
		public int GetCurrentScrollBarValue()
		{
			return this.vScrollBar.Value;
		}

		/// <summary>
		/// Scrolls so that the item at index is the first visible row, as far as the list allows.
		/// A negative index leaves the scroll unchanged.
		/// </summary>
		public void MakeFirst(int index)
		{
			if (index < 0) return;
			// The largest Value that still fills a whole page. With 10 items (Maximum 9) and 4
			// visible rows (LargeChange 4), max is 6, so MakeFirst(8) scrolls to 6.
			int max = System.Math.Max(0, this.vScrollBar.Maximum - this.vScrollBar.LargeChange + 1);
			this.vScrollBar.Value = System.Math.Min(index, max);
		}

		public void StopInvalidate()
		{
			this.invalidateOff = true;
		}

		/// <summary>
		/// Paired with StopInvalidate. It repaints once, after all the changes.
		/// </summary>
		public void StartInvalidate()
		{
			this.invalidateOff = false;

			this.Invalidate();
		}

		private void items_ItemsChanged(object sender, EventArgs e)
		{
			this.vScrollBar.SuspendLayout();

			this.vScrollBar.Minimum = 0;

			// Maximum is the last item index, so Value ranges over item indexes; with no items it
			// stays 0.
			if (this.items.Count == 0)
				this.vScrollBar.Maximum = this.items.Count;
			else
				this.vScrollBar.Maximum = this.items.Count - 1;
			
			this.vScrollBar.Value = 0;

			this.vScrollBar.ResumeLayout();

			// Only the field is reset. No item's Selected flag changes and SelectedIndexChanged is
			// not raised.
			this.selectedIndex = 0;
		}

		protected override void OnResize(EventArgs e)
		{
			// Snaps the height down to whole rows, so 105 with rows of 20 becomes 100.
			this.Size = new Size(this.Width, (this.Height / this.itemHeight) * this.itemHeight);
			this.vScrollBar.Size = new Size(LangSelection.ScrollBarWidth, this.Height);
			this.vScrollBar.Location = new Point(this.Width - this.vScrollBar.Width, 0);
			this.vScrollBar.LargeChange = this.Height / this.itemHeight;

			if ((this.selectedIndex - this.vScrollBar.Value) * this.itemHeight >= this.Height)
				this.vScrollBar.Value = this.selectedIndex - (this.Height / this.itemHeight) + 1;

			// Pulls Value back so the last page ends at Maximum: with Maximum 9, LargeChange 5 and
			// Value 7, 5 + 7 - 1 = 11 exceeds 9 by 2, so Value becomes 5.
			if (this.vScrollBar.LargeChange + this.vScrollBar.Value - 1 > this.vScrollBar.Maximum)
				this.vScrollBar.Value -= (this.vScrollBar.LargeChange + this.vScrollBar.Value - 1 - this.vScrollBar.Maximum);

			this.Invalidate();

			base.OnResize(e);
		}

		protected override void OnLostFocus(EventArgs e)
		{
			this.Invalidate();
			base.OnLostFocus(e);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			this.Invalidate();
			base.OnGotFocus(e);
		}

		#endregion

		#region Paint Functions

		/// <summary>
		/// Left empty so the background is not erased before OnPaint draws the whole area from the
		/// buffer.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (!invalidateOff)
			{
				// The bar shows only when there are more items than visible rows: 5 rows with 6
				// items gives Maximum 5, so it shows.
				this.vScrollBar.Visible = this.vScrollBar.LargeChange <= this.vScrollBar.Maximum;
				int itemsPaintedHeight = 0;

				if (e.Graphics == null || e.ClipRectangle.Width == 0 || e.ClipRectangle.Height == 0)
					return;

				// Replaces the clip with the full area minus the visible bar, so rows never draw
				// under the scroll bar.
				e = new PaintEventArgs(e.Graphics, new Rectangle(0, 0, this.Width - (this.vScrollBar.Visible ? this.vScrollBar.Width : 0), this.Height));

				if (this._bmp == null || this._bmp.Width != e.ClipRectangle.Width || this._bmp.Height != e.ClipRectangle.Height)
				{
					this._bmp = new Bitmap(e.ClipRectangle.Width, e.ClipRectangle.Height);
					this._graphics = Graphics.FromImage(this._bmp);
				}

				this._graphics.Clear(Color.White);

				try
				{
					int startItem = this.vScrollBar.Value;

					while (startItem < this.items.Count)
					{
						if (itemsPaintedHeight > this.Height)
							break;

						// Passes the list's focus to each row so a selected row uses the focused
						// or unfocused highlight.
						this.items[startItem].Focused = this.Focused;

						items[startItem].OnPaint(
							new PaintEventArgs(
							this._graphics,
							new Rectangle(
							 0,
							 itemsPaintedHeight,
							 e.ClipRectangle.Width,
							 this.itemHeight)));

						startItem++;
						itemsPaintedHeight += this.itemHeight;
					}
				}
				catch { }

				this._graphics.DrawRectangle(
					new Pen(Color.Black),
					0,
					0,
					this.Width - 1,
					this.Height - 1);

				// Copies the finished buffer to the screen in one draw.
				e.Graphics.DrawImage(this._bmp, 0, 0);
			}
		}

		#endregion
	}
}
