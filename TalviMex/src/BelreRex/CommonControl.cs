/*
 * Base for elements placed on the canvas: it holds position, size, colours, font and error state.
 * It reaches its owner only through events: repainting requests a rectangle to redraw, and
 * calculation, result, error and evaluation-state calls are forwarded to whatever handlers are
 * attached. The Location, FontHeight, TextColor and BackColor setters record a snapshot in the
 * UnReDO list through UndoRedoManager. UnDo and ReDo move an index along that list and reapply the
 * stored state. Painting, mouse and action hooks are empty virtuals that derived controls
 * override.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace BelreRex
{
	/// <summary>
	/// Adds the failing element, its index and the owning control to the error id passed to
	/// SSException.
	/// </summary>
	public class ControlException : torronex.SSException
    {
		public int Position;
		public NuLib.EquImage Element;
		public CommonControl Control;

		public ControlException(torronex.Error ErrorId, int Position, NuLib.EquImage Element, CommonControl Control)
			: base(ErrorId)
		{
			this.Position = Position;
			this.Element = Element;
			this.Control = Control;
		}
    }

	public partial class CommonControl
    {
        #region Variables
        public delegate void RePaintMe(CommonControl v, Rectangle e);
		public delegate void CalculateAction(CalculateType e, CommonControl sender);
		public delegate void CommonAction(CommonControl v);
		public delegate void ErrorProvider(Exception e, int Position, NuLib.EquImage value, CommonControl sender);
		public delegate void HistoryChanged(CommonControl v);
		public delegate void ShowCalculationErrorEval(Exception e, CommonControl sender, NuLib.EquImage[] ei, ParamWizard param, CalculateType value);
		public delegate void ShowCalculationResultEval(CommonControl s, NuLib.EquImage[] ei, NuLib.EquImage[] tstr2, CalculateType value);
		public delegate void SetControlEvaluationState(CommonControl s, bool state);
		public delegate void NeedToDrawCustomLine(PaintEventArgs e, Pen pen, int x1, int y1, int x2, int y2);
		private static int HashInc;
		private bool focused;
		private bool border;
		private Point location;
		/// <summary>
		/// Size at the last RePainter call. RePainter redraws the larger of this and the current
		/// size, so shrinking also clears the old area, and Resize compares against it to detect a
		/// change.
		/// </summary>
		private Size PreviousSize;
		private Size size;
		private bool selected;
		private bool inDate;
		private int fontHeight;
		private int hashInc;
		private string errorText;
		private Color textColor;
		private Color selectedTextColor;
		private Color backColor;
		private Color selectedBackColor;
		private Color warningColor;
		/// <summary>
		/// Index 0 holds the text-colour pen and brush, and brush index 1 the background brush. The
		/// colour setters replace these entries.
		/// </summary>
		protected Pen[] pen;
		public Brush[] brush;
		public string uid;
		public torronex.Error errorId;
		protected Font Font;
		protected System.Windows.Forms.Timer dblclick;
		/// <summary>
		/// UnReDoPoint is the index of the current snapshot in UnReDO, -1 before the first one.
		/// UnReDoMaximum is the highest index ReDo may reach.
		/// </summary>
		protected int UnReDoPoint;
		protected int UnReDoMaximum;
		protected torronex.Collection<UnReDO_Common> UnReDO;
		protected Brush blackBrush;
        #endregion Variables

        #region Event
		public event RePaintMe repainting;
		public event CalculateAction CalculateMe;
		public event ErrorProvider errorprovider;
		public event CommonAction OnLinkClick;
		public event CommonAction OnResize;
		public event HistoryChanged historyChanged;
		public event NeedToDrawCustomLine drawCustomLine;
		public event CanvasControl.DoVCalculateMe onCalcEvent;
		public event ShowCalculationErrorEval onShowError;
		public event ShowCalculationResultEval onShowResult;
		public event SetControlEvaluationState setControlEvaluationState;
        #endregion Event

        #region Constructor
		/// <summary>
		/// Takes border, size, error id, font height and colours from value. Location, selection
		/// and undo history are not taken from it.
		/// </summary>
		public CommonControl(CommonControl value)
		{
			Init();
			this.border = value.border;
			this.size = value.size;
			this.errorId = value.errorId;
			// Unlike the FontHeight setter, ChangeFont pushes no undo snapshot.
			this.ChangeFont(value.FontHeight);
			this.ChangeColors(value.TextColor, value.BackColor);
		}
        #endregion

        #region Get/Set
		public Point Location
		{
			get
			{
				return this.location;
			}
			// Only an actual move repaints and pushes an undo snapshot.
			set
			{
				if (this.ChangeLocation(value))
				{
					this.UndoRedoManager();
				}
			}
		}
		public Size Size
		{
			get
			{
				return this.size;
			}
			// Size changes are not recorded for undo; UnReDO_Common has no size.
			set
			{
				if (this.size != value)
				{
					this.size = value;
					this.Resize();
				}
			}
		}
		public bool Selected
		{
			get
			{
				return this.selected;
			}
			set
			{
				if (this.selected != value)
				{
					this.selected = value;
					this.RePainter();
				}
			}
		}
		/// <summary>
		/// Setting false also clears ErrorText, and the ErrorText setter then resets errorId to -1.
		/// </summary>
		public virtual bool InDate
		{
			get
			{
				return this.inDate;
			}
			set
			{
				if (!value)
				{
					this.ErrorText = "";
				}
				this.inDate = value;
			}
		}
		public virtual bool Focused
		{
			get
			{
				return this.focused;
			}
			set
			{
				this.focused = value;
			}
		}
		public virtual bool Border
		{
			get
			{
				return this.border;
			}
			set
			{
				this.border = value;
			}
		}
		public int FontHeight
		{
			get
			{
				return this.fontHeight;
			}
			set
			{
				if (this.fontHeight != value)
				{
					this.ChangeFont(value);
					this.UndoRedoManager();
				}
			}
		}
		public int Bottom
		{
			get
			{
				return this.Location.Y + this.Size.Height;
			}
		}
		public int Right
		{
			get
			{
				return this.Location.X + this.Size.Width;
			}
		}
		public Color TextColor
		{
			get
			{
				return this.textColor;
			}
			set
			{
				if (this.textColor != value)
				{
					this.textColor = value;
					this.pen[0] = new Pen(this.textColor);
					this.brush[0] = new SolidBrush(this.textColor);
					this.UndoRedoManager();
				}
			}
		}
		public Color SelectedTextColor
		{
			get
			{
				return this.selectedTextColor;
			}
			set
			{
				if (this.selectedTextColor != value)
				{
					this.selectedTextColor = value;
				}
			}
		}
		public Color BackColor
		{
			get
			{
				return this.backColor;
			}
			set
			{
				if (this.backColor != value)
				{
					this.backColor = value;
					this.brush[1] = new SolidBrush(this.backColor);
					this.UndoRedoManager();
				}
			}
		}
		public Color SelectedBackColor
		{
			get
			{
				return this.selectedBackColor;
			}
			set
			{
				if (this.selectedBackColor != value)
				{
					this.selectedBackColor = value;
				}
			}
		}
		public Color WarningColor
		{
			get
			{
				return this.warningColor;
			}
			set
			{
				if (this.warningColor != value)
				{
					this.warningColor = value;
				}
			}
		}
		/// <summary>
		/// Null or empty text resets errorId to -1. When both are assigned, set ErrorText before
		/// errorId, as DoPrepareError does, or the id is lost.
		/// </summary>
		public virtual string ErrorText
		{
			get
			{
				return this.errorText;
			}
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					this.errorId = (torronex.Error)(-1);
				}
				this.errorText = value;
			}
		}
        #endregion

		/// <summary>
		/// Repaints at the old location before moving and again after, so both areas refresh.
		/// Returns whether anything changed.
		/// </summary>
		private bool ChangeLocation(Point value)
		{
			if (this.location != value)
			{
				this.RePainter();
				this.location = value;
				this.RePainter();
				return true;
			}
			return false;
		}
		/// <summary>
		/// A height below 1 falls back to LangSelection.fontsize_ISO, which is itself forced to 10
		/// when below 1. For example, 0 with fontsize_ISO 0 yields 10-point Courier New.
		/// </summary>
		private void ChangeFont(int value)
		{
			this.fontHeight = value;
			if (this.fontHeight < 1)
			{
				if (torronex.LangSelection.fontsize_ISO < 1)
				{
					torronex.LangSelection.fontsize_ISO = 10;
				}
				this.fontHeight = torronex.LangSelection.fontsize_ISO;
			}
			this.Font = new Font("Courier New", (float)this.fontHeight, FontStyle.Regular);
		}
		private void dblclick_Tick(object sender, EventArgs e)
		{
			this.dblclick.Enabled = false;
		}
        
		/// <summary>
		/// The Size setter has already stored the new size. This compares it with PreviousSize
		/// before RePainter overwrites that, so a change in either dimension repaints and raises
		/// OnResize.
		/// </summary>
		protected virtual void Resize()
		{
			if (this.PreviousSize.Width != this.Size.Width || this.PreviousSize.Height != this.Size.Height)
			{
				this.RePainter();
				if (this.OnResize != null)
				{
					this.OnResize(this);
				}
			}
		}
        #region Methods
        #region Occuring Events
		public void LinkClick()
		{
			if (this.OnLinkClick != null)
			{
				this.OnLinkClick(this);
			}
		}
		/// <summary>
		/// The sender argument is not passed on; the event always carries this control.
		/// </summary>
		public void NeedToCalculate(CalculateType e, CommonControl sender)
		{
			if (this.CalculateMe != null)
			{
				this.CalculateMe(e, this);
			}
		}
		public void ShowError(Exception e, NuLib.EquImage[] ei, ParamWizard param, CalculateType value)
		{
			if (this.onShowError != null)
			{
				this.onShowError(e, this, ei, param, value);
			}
		}
		public void ShowResult(NuLib.EquImage[] ei, NuLib.EquImage[] tstr2, CalculateType value)
		{
			if (this.onShowResult != null)
			{
				this.onShowResult(this, ei, tstr2, value);
			}
		}
		public void SetEvaluationState(bool state)
		{
			if (this.setControlEvaluationState != null)
				this.setControlEvaluationState(this, state);
		}
		public void dec_errorprovider_nu(Exception e, int Position, NuLib.EquImage value)
		{
			if (this.errorprovider != null)
			{
				this.errorprovider(e, Position, value, this);
			}
		}
        #endregion Occuring Events
		protected virtual void UndoRedoManager()
		{
			this.UnReDoPush(new UnReDO_Common());
		}
		/// <summary>
		/// Fills the snapshot from current state and, when earlier undos left UnReDoPoint below
		/// UnReDoMaximum, first drops the redo entries past it. For example, with snapshots 0..4
		/// and UnReDoPoint 2, entries 3 and 4 go and the new one becomes index 3. historyChanged
		/// fires only from the second snapshot on, since the first push moves -1 to 0.
		/// </summary>
		protected void UnReDoPush(UnReDO_Common action)
		{
			action.Location = this.Location;
			action.TextColor = this.TextColor;
			action.BackColor = this.BackColor;
			action.FontHeight = this.FontHeight;
			if (this.UnReDoMaximum != this.UnReDoPoint)
			{
				this.UnReDO.RemoveRange(this.UnReDoPoint + 1, this.UnReDO.Count - this.UnReDoPoint - 1);
			}
			this.UnReDoPoint++;
			this.UnReDoMaximum = this.UnReDoPoint;
			this.UnReDO.Add(action);
			if (this.UnReDoPoint > 0 && this.historyChanged != null)
			{
				this.historyChanged(this);
			}
		}
		/// <summary>
		/// Restores the snapshot at UnReDoPoint through the Change methods. ChangeLocation and
		/// ChangeFont push nothing, so restoring does not grow the history.
		/// </summary>
		protected virtual void UnReDoAccept(UnReDO_Common unReDO_Common)
		{
			this.ChangeLocation(this.UnReDO[this.UnReDoPoint].Location);
			this.ChangeColors(this.UnReDO[this.UnReDoPoint].TextColor, this.UnReDO[this.UnReDoPoint].BackColor);
			this.ChangeFont(this.UnReDO[this.UnReDoPoint].FontHeight);
			this.PrePainter();
			this.RePainter();
		}
		public virtual void UnReInit()
		{
			this.UnReDoPoint = -1;
		}
		/// <summary>
		/// Stops at index 0, so the first snapshot is never undone. Returns the snapshot now
		/// current, or null.
		/// </summary>
		public UnReDO_Common UnDo()
		{
			if (this.UnReDoPoint > 0 && this.UnReDO.Count > this.UnReDoPoint)
			{
				this.UnReDoPoint--;
				this.UnReDoAccept(this.UnReDO[this.UnReDoPoint]);
				return this.UnReDO[this.UnReDoPoint];
			}
			return null;
		}
		/// <summary>
		/// Moves forward only while a later entry exists up to UnReDoMaximum.
		/// </summary>
		public UnReDO_Common ReDo()
		{
			if (this.UnReDoPoint >= 0 && this.UnReDO.Count > this.UnReDoPoint + 1 && this.UnReDoMaximum > this.UnReDoPoint)
			{
				this.UnReDoPoint++;
				this.UnReDoAccept(this.UnReDO[this.UnReDoPoint]);
				return this.UnReDO[this.UnReDoPoint];
			}
			return null;
		}
		/// <summary>
		/// Requests the area inside a 2-pixel margin, using the larger of the current and previous
		/// width and height. For example, at (10,20) shrinking from 100×50 to 80×40 requests (12,
		/// 22, 96, 46). It then records the current size as previous.
		/// </summary>
		public void RePainter()
		{
			if (this.repainting != null)
			{
				this.repainting(this, new Rectangle(this.Location.X + 2, this.Location.Y + 2, ((this.Size.Width <= this.PreviousSize.Width) ? this.PreviousSize.Width : this.Size.Width) - 4, ((this.Size.Height <= this.PreviousSize.Height) ? this.PreviousSize.Height : this.Size.Height) - 4));
			}
			this.PreviousSize.Width = this.Size.Width;
			this.PreviousSize.Height = this.Size.Height;
		}
		/// <summary>
		/// Paints through OnPaint into a bitmap 8 pixels smaller than Size in each dimension. The
		/// focused flag is cleared during painting and restored afterwards.
		/// </summary>
		public Bitmap GetImage(Color bgColor)
		{
			bool wasfocused = this.focused;
			if (wasfocused)
				this.focused = false;
			this.PrePainter();
			Bitmap tmpBitmap = new Bitmap(Size.Width - 8, Size.Height - 8);
			Graphics g = Graphics.FromImage(tmpBitmap);
			g.Clear(bgColor);
			PaintEventArgs pe = new PaintEventArgs(g, new Rectangle(0, 0, tmpBitmap.Width, tmpBitmap.Height));
			OnPaint(pe);
			if (wasfocused)
				this.focused = true;
			return tmpBitmap;
		}
		public Bitmap GetImage()
		{
			return this.GetImage(Color.White);
		}
		public virtual CursorType GetCursorType(MouseEventArgs point)
		{
			return CursorType.Arrow;
		}
        #endregion Methods
        #region Painting
		/// <summary>
		/// Records the initial snapshot the first time this runs after UnReInit has set UnReDoPoint
		/// to -1.
		/// </summary>
		public virtual void PrePainter()
		{
			if (this.UnReDoPoint == -1)
			{
				this.UndoRedoManager();
			}
		}
		public void Focus()
		{
			this.Focused = true;
		}

		/// <summary>
		/// Coordinates are offsets from the clip rectangle's origin. drawCustomLine draws the line
		/// only when smoothGraphics is on and a handler is attached; otherwise Graphics.DrawLine
		/// does.
		/// </summary>
		protected void CustomLineDrawing(PaintEventArgs e, Pen pen, int x1, int y1, int x2, int y2)
		{
			if (torronex.LangSelection.smoothGraphics && drawCustomLine != null)
				drawCustomLine(e, pen, e.ClipRectangle.X + x1, e.ClipRectangle.Y + y1, e.ClipRectangle.X + x2, e.ClipRectangle.Y + y2);
			else
				e.Graphics.DrawLine(pen, e.ClipRectangle.X + x1, e.ClipRectangle.Y + y1, e.ClipRectangle.X + x2, e.ClipRectangle.Y + y2);
		}
		
		#endregion Painting
        #region Event call
		public virtual void Action(string e)
		{
		}
		public virtual void OnMouseDown(MouseEventArgs e)
		{
		}
		public virtual void OnMouseMove(MouseEventArgs e)
		{
		}
		public virtual void OnMouseUp(MouseEventArgs e)
		{
		}
		public virtual void OnPaint(PaintEventArgs e)
		{
		}
        #endregion

		/// <summary>
		/// Returns the stored hashInc instead of the default object hash.
		/// </summary>
		public override int GetHashCode()
		{
			return this.hashInc;
		}
		public CommonControl()
		{
		}
    }

    /// <summary>
    /// Snapshot that undo and redo restore: location, both colours and font height.
    /// </summary>
    public class UnReDO_Common
    {
		public Point Location;
		public Color TextColor;
		public Color BackColor;
		public int FontHeight;
        public UnReDO_Common()
        {
        }
    }
}
