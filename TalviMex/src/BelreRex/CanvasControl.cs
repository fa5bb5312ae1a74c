/*
 * A scrollable Windows Forms canvas that hosts a list of child CommonControl items and owns its
 * own horizontal and vertical scroll bars, an off-screen bitmap, timers and an Evaluation object
 * whose onEval is hooked in the constructor. Keyboard input becomes Insert calls carrying either
 * literal characters or command words such as UNDO or PASTE. Mouse positions are shifted into
 * canvas space by adding the scroll bar values, then drive one of three modes: dragging the
 * picked-up selection, forwarding to the current child control, or rubber-band selection. Undo
 * history is tracked through UnReDoPoint, whose setter derives unReDoStatus, and Edited compares
 * that point against the edited marker.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using NuLib;

namespace BelreRex {
	public partial class CanvasControl : System.Windows.Forms.Control {
		public string[] title = { string.Empty, string.Empty };
		public string localpath = torronex.LangSelection.ApplicationPath;
		public string selfFile = "";
		public string homeFile = "";
		public string backFile = "";
		public bool drawGrid = true;
		/// <summary>
		/// IsPickedUp switches OnMouseMove into dragging the selected rectangles; it is set once
		/// Ctrl is held while moving over the current control.
		/// </summary>
		private bool mousedown = false, IsPickedUp = false, redcrossvisible = false;
        /// <summary>
        /// Last canvas-space mouse position handled by OnMouseMove, used to skip move events where
        /// the pointer has not actually moved.
        /// </summary>
        private int xPos;
        private int yPos;
		/// <summary>
		/// Index into controls of the child being interacted with; -1 means none, and only then
		/// does the MousePlace setter auto-scroll.
		/// </summary>
		private int current = -1;
		private int xBar = 0, yBar = 0, xBarMax = 0, yBarMax = 0, xBarWidth, yBarHeight;
		/// <summary>
		/// gridSize is the scroll bars' SmallChange and also sets the edge margin for auto-scroll
		/// while dragging.
		/// </summary>
		public int gridSize = torronex.LangSelection.gridSize, ctrlSize = (int)torronex.LangSelection.ScreenResolutionFactor;
		public System.DateTime evalStart;
		public System.DateTime evalEnd;
		public CanvasEditStatus pageState = CanvasEditStatus.Ready;
		private Evaluation eval;
		public System.Threading.Thread evalThread;
		private System.Drawing.Point mousePlace = new System.Drawing.Point(0, 0);
		/// <summary>
		/// During a drag, temp is the new view-space top-left of the reference rectangle, taken as
		/// pointer minus the vid1 grab offset; vid2 acts as a lower limit, and pt is the fixed
		/// corner of the rubber band.
		/// </summary>
		private Point vid1, vid2, temp, pt;
		private BelreRex.CommonControlsArrayList controls = new BelreRex.CommonControlsArrayList();
		private HScrollBar Xbar;
		private VScrollBar Ybar;
		private Timer select2focusTimer = new Timer();
		private Timer sur_timer;
		/// <summary>
		/// Rectangles being dragged, in view coordinates; the last element is the reference that
		/// the others keep their offsets from.
		/// </summary>
		private RECT[] selected;
		private torronex.Collection<int> selected_controls = new torronex.Collection<int>();
		private Bitmap _bmp;
		Graphics _graphics;
		private Pen pen_grid = new Pen(System.Drawing.Color.FromArgb(230, 230, 230));
		private Pen pen_redcross = new Pen(System.Drawing.Color.Red);
		private Pen pen_black = new Pen(System.Drawing.Color.Black);
		private Pen pen_gray = new Pen(System.Drawing.Color.Gray);
		private Brush brush_control = new System.Drawing.SolidBrush(System.Drawing.SystemColors.Control);
		private Color selColor = Color.FromArgb(0, 120, 200);
		private ErrorControl currentError;
		Timer smartTimer;
		Timer smartDec;
		bool flag;
		int edited = -1;
		/// <summary>
		/// Rubber-band rectangle in view coordinates, kept normalized so Left &lt;= Right and Top
		/// &lt;= Bottom.
		/// </summary>
		private RECT rc = new RECT();
		private string smartChar = "1", smartIndex = "1";
		private CursorStatus currentCursor = new CursorStatus(-1, CursorType.Arrow);
		private Rectangle curElt = new Rectangle();
		private ArrayList surprise = new ArrayList();
		Brush whiteBrush = new SolidBrush(Color.White);
		private ClipboardStatus clipboardStatus;
		private UnReDoStatus unReDoStatus;
		private CanvasStatus fullPageStatus;
		/// <summary>
		/// -1 means no undo history; see the UnReDoPoint setter for how this and UnReDoMaximum map
		/// to unReDoStatus.
		/// </summary>
		private int unReDoPoint = -1;
		private int UnReDoMaximum = -1;
		private torronex.Collection<UnReDO_Canvas> UnReDO = new torronex.Collection<UnReDO_Canvas>();
		private string hash;
		private torronex.Collection<CommonControl> cacheControls = new torronex.Collection<CommonControl>();
		private torronex.Collection<Rectangle> selCtrls = new torronex.Collection<Rectangle>();
		private torronex.Collection<CustomLine> linesToDraw = new torronex.Collection<CustomLine>();
		private int[] selected_controls_ctrl = new int[0];
		public Hashtable canvasInfo = new Hashtable();
		private int selStatus;
		/// <summary>
		/// Subtracted from the control's Y when forwarding mouse moves, so events land in the
		/// child's own coordinates.
		/// </summary>
		private int currentDelta;
		private Brush sur_brush;
		private Brush sur_brushG;
		private Brush sur_brushB;
		private Brush sur_brushR;
		private Brush sur_brushY;
		private Random sur_random;
		private int sur_y;
		private bool cacheStatus;
		private bool intoApplyTag;
		private int currentPos;
		private Timer errordisplay_timer;
		private string uri1 = "http://schemas.mathsoft.com/worksheet30";
		private string uri2 = "http://schemas.mathsoft.com/math30";
		private int errortimer_inc = 1;
		private Size currenterror_size = new Size();
		/// <summary>
		/// Both timers are one-shot: each tick handler disables its own timer. Setting UnReDoPoint
		/// to -1 while UnReDoMaximum is still -1 makes the setter choose NoHistory.
		/// </summary>
		public CanvasControl() {
			InitializeComponent();
			smartTimer = new Timer();
			smartTimer.Interval = 1000;
			smartTimer.Tick += new EventHandler(smartTimer_Tick);
			smartDec = new Timer();
			smartDec.Interval = 400;
			smartDec.Tick += new EventHandler(smartDec_Tick);
			UnReDoPoint = -1;
			UnReDoMaximum = UnReDoPoint;
			eval = new Evaluation();
			eval.onEval += new EvalAction(Evaluation_onEval);
		}

		public event OnPageStatusChanged onPageStatusChanged;

		/// <summary>
		/// The setter stores the point and, when no child is current and the scroll bars exist,
		/// scrolls so the point plus one grid cell stays visible. For example, with Width 500,
		/// Ybar.Width 17, Xbar.Value 0 and gridSize 20, X = 470 gives 490 &gt; 483, so Xbar.Value
		/// grows by Grider(27). Points left of or above the view scroll back by Grider of the
		/// (negative) gap.
		/// </summary>
		private Point MousePlace {
			get {
				return mousePlace;
			}
			set {
				mousePlace = value;
				if (current == -1 &&
					(
					Width > gridSize &&
					Height > gridSize &&
					Ybar != null &&
					Xbar != null
					)) {
					if (mousePlace.X + gridSize > Width - Ybar.Width + Xbar.Value)
						Xbar.Value += Grider(mousePlace.X + 2 * gridSize - (Width - Ybar.Width + Xbar.Value));
					if (mousePlace.Y + gridSize > Height - Xbar.Height + Ybar.Value)
						Ybar.Value += Grider(mousePlace.Y + 2 * gridSize - (Height - Xbar.Height + Ybar.Value));
					if (mousePlace.X < Xbar.Value)
						Xbar.Value += Grider(mousePlace.X - Xbar.Value);
					if (mousePlace.Y < Ybar.Value)
						Ybar.Value += Grider(mousePlace.Y - Ybar.Value);
				}
			}
		}

		public CommonControlsArrayList CanvasControls {
			get {
				return controls;
			}
		}

		/// <summary>
		/// Drawable area inside the scroll bars; for example, a 100x50 control with a scroll bar
		/// width of 17 gives 83x33.
		/// </summary>
		private Size CanvasSize {
			get {
				System.Drawing.Size baseSize = new Size(Width - torronex.LangSelection.ScrollBarWidth, Height - torronex.LangSelection.ScrollBarWidth);
				return baseSize;
			}
		}

		/// <summary>
		/// A new canvas has both edited and UnReDoPoint at -1, so it reads as unedited; any undo or
		/// redo step that moves the point away from the recorded value makes it edited.
		/// </summary>
		public bool Edited {
			get {
				return this.edited != this.UnReDoPoint;
			}
		}

		public bool IsSelected {
			get {
				return selected_controls != null && selected_controls.Count > 0;
			}
		}

		/// <summary>
		/// Status rules: a point from 0 up to UnReDoMaximum-1 gives FullHistory; a point of 0 or
		/// more at or past the maximum gives NoForward; -1 with a maximum of 0 or more gives
		/// NoBack; anything else gives NoHistory.
		/// </summary>
		private int UnReDoPoint {
			get {
				return unReDoPoint;
			}
			set {
				unReDoPoint = value;
				if (unReDoPoint > -1 && unReDoPoint < UnReDoMaximum)
					unReDoStatus = UnReDoStatus.FullHistory;
				else if (unReDoPoint > -1)
					unReDoStatus = UnReDoStatus.NoForward;
				else if (UnReDoMaximum >= 0 && unReDoPoint < UnReDoMaximum)
					unReDoStatus = UnReDoStatus.NoBack;
				else
					unReDoStatus = UnReDoStatus.NoHistory;
			}
		}

		private void smartDec_Tick(object sender, EventArgs e) {
			this.smartDec.Enabled = false;
		}

		/// <summary>
		/// The timer is disabled first, so StartCacheHistory runs once per arming rather than every
		/// second.
		/// </summary>
		void smartTimer_Tick(object sender, EventArgs e) {
			this.smartTimer.Enabled = false;
			this.StartCacheHistory();
		}
		#region INITIALIZECOMPONENT
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			// 
			// Xbar
			// 
			this.Xbar = new HScrollBar();
			this.Xbar.ValueChanged += new EventHandler(ScrollBars_ValueChanged);
			// 
			// Ybar
			// 
			this.Ybar = new VScrollBar();
			this.Ybar.ValueChanged += new EventHandler(ScrollBars_ValueChanged);
			// 
			// CanvasControl
			// 
			this.Size = new System.Drawing.Size(100, 50);
			this.Controls.Add(this.Xbar);
			this.Controls.Add(this.Ybar);
			this.select2focusTimer.Interval = 150;
			this.select2focusTimer.Tick += new EventHandler(select2focusTimer_Tick);
			this.select2focusTimer.Enabled = false;
			// 
			// currentError
			// 
			this.currentError = new ErrorControl();
			this.currentError.Visible = false;
			this.Controls.Add(this.currentError);
			// 
			// errordisplay_timer
			// 
			this.errordisplay_timer = new Timer();
			this.errordisplay_timer.Interval = 10;
			this.errordisplay_timer.Tick += new EventHandler(errordisplay_timer_Tick);
			this.sur_timer = new Timer();
			this.sur_timer.Interval = 50;
			this.sur_timer.Tick += new EventHandler(sur_timer_Tick);
			this.sur_timer.Enabled = false;
		}
		#endregion
		#region EVENTOVERRIDES
		/// <summary>
		/// Rechecks the clipboard for a memory stream, Unicode text or a bitmap to set
		/// clipboardStatus; if the clipboard throws, the previous status is kept. The shared
		/// modifier flags are cleared so key state from before focus was lost does not linger.
		/// </summary>
		protected override void OnGotFocus(EventArgs e) {
			try {
				IDataObject iData = Clipboard.GetDataObject();
				if (iData.GetDataPresent("MemoryStream") || iData.GetDataPresent(DataFormats.UnicodeText) || iData.GetDataPresent(DataFormats.Bitmap))
					this.clipboardStatus = ClipboardStatus.HasData;
				else
					this.clipboardStatus = ClipboardStatus.Empty;
			} catch { }
			torronex.LangSelection.ctrlKeyPressed = false;
			torronex.LangSelection.shiftKeyPressed = false;
			this.PageStatusManager();
		}
		protected override void OnResize(EventArgs eventg) {
			// Guarded because a Bitmap cannot be created with a zero dimension.
			if (this.CanvasSize.Width >= 1 && this.CanvasSize.Height >= 1) {
				// The bitmap and its Graphics are rebuilt only when the interior size changes, and
				// the Graphics is always rebound to the current bitmap.
				if (this._bmp == null || this._bmp.Width != this.CanvasSize.Width || this._bmp.Height != this.CanvasSize.Height) {
					this._bmp = new Bitmap(this.CanvasSize.Width, this.CanvasSize.Height);
					this._graphics = Graphics.FromImage(this._bmp);
				}
				this.Xbar.Size = new System.Drawing.Size(this.Width - torronex.LangSelection.ScrollBarWidth, torronex.LangSelection.ScrollBarWidth);
				this.Xbar.Location = new System.Drawing.Point(0, this.Height - torronex.LangSelection.ScrollBarWidth);
				// LargeChange equals the visible extent, so paging moves one screen; SmallChange
				// moves one grid cell.
				this.Xbar.LargeChange = this.Xbar.Width;
				this.Xbar.SmallChange = gridSize;
				this.Ybar.Size = new System.Drawing.Size(torronex.LangSelection.ScrollBarWidth, this.Height - torronex.LangSelection.ScrollBarWidth);
				this.Ybar.Location = new System.Drawing.Point(this.Width - torronex.LangSelection.ScrollBarWidth, 0);
				this.Ybar.LargeChange = this.Ybar.Height;
				this.Ybar.SmallChange = gridSize;
				this.xBarWidth = this.Xbar.Width;
				this.yBarHeight = this.Ybar.Height;
				this.CanvasResizer();
			}
		}
		/// <summary>
		/// Modifier state lives in shared LangSelection flags that OnKeyPress and OnMouseWheel read
		/// instead of Control.ModifierKeys.
		/// </summary>
		protected override void OnKeyUp(KeyEventArgs e) {
			torronex.LangSelection.ctrlKeyPressed = e.Control;
			torronex.LangSelection.shiftKeyPressed = e.Shift;
			base.OnKeyUp(e);
		}
		/// <summary>
		/// Most branches compare KeyData exactly, so Ctrl+Z and Ctrl+Shift+Z reach different
		/// branches; the KeyValue and Oemplus checks only require Ctrl, so extra modifiers still
		/// match. The first match wins, and the strings go to Insert either as symbols, as a
		/// function name plus "(", or as command words.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e) {
			torronex.LangSelection.ctrlKeyPressed = e.Control;
			torronex.LangSelection.shiftKeyPressed = e.Shift;
			if (e.KeyData == (Keys.P | Keys.Shift | Keys.Control))
				Insert('π'.ToString());
			else if (e.KeyData == (Keys.Z | Keys.Shift | Keys.Control))
				Insert("∞");
			else if (e.Control && e.KeyValue == 190)
				Insert("—");
			else if (e.Control && e.KeyValue == 220)
				Insert(torronex.Function.Nthroot + "(");
			else if (e.KeyData == (Keys.LButton | Keys.ShiftKey | Keys.Space | Keys.Control))
				Insert(torronex.Function.Transpose + "(");
			else if (e.KeyData == (Keys.LButton | Keys.RButton | Keys.ShiftKey | Keys.Space | Keys.Control))
				Insert("≠");
			else if (e.KeyData == (Keys.Back | Keys.ShiftKey | Keys.Space | Keys.Control))
				Insert("†");
			else if (e.KeyData == (Keys.LButton | Keys.Back | Keys.ShiftKey | Keys.Space | Keys.Control))
				Insert("≤");
			else if (e.KeyData == (Keys.ShiftKey | Keys.Space | Keys.Control))
				Insert("≥");
			else if (e.KeyCode == Keys.Oemplus && e.Control)
				Insert("≡");
			else if (e.KeyData == (Keys.T | Keys.Control))
				Insert("INSERTPICTURE");
			else if (e.KeyData == (Keys.Z | Keys.Control))
				Insert("UNDO");
			else if (e.KeyData == (Keys.Y | Keys.Control))
				Insert("REDO");
			else if (e.KeyData == (Keys.X | Keys.Control))
				Insert("CUT");
			else if (e.KeyData == (Keys.C | Keys.Control))
				Insert("COPY");
			else if (e.KeyData == (Keys.V | Keys.Control))
				Insert("PASTE");
			else if (e.KeyData == (Keys.A | Keys.Control))
				Insert("SELECTALL");
			else if (e.KeyData == (Keys.G | Keys.Control))
				Insert("TOGREEK");
			else if (e.KeyData == (Keys.LButton | Keys.MButton | Keys.Back | Keys.Control) || e.KeyData == (Keys.LButton | Keys.MButton | Keys.Back | Keys.Shift))
				Insert("\r");
			else if (e.KeyData == Keys.Prior)
				Insert("PAGEUP");
			else if (e.KeyData == Keys.Next)
				Insert("PAGEDOWN");
			else if (e.KeyData == Keys.Home)
				Insert("HOME");
			else if (e.KeyData == Keys.End)
				Insert("END");
			else if (torronex.LangSelection.Platform == torronex.LangSelection.PlatformType.PocketPc) {
				if (e.KeyValue == 0x77) {//F8
					// Arms a selection mode; a later Enter in OnKeyPress advances selStatus from 1
					// to 2.
					if (this.selStatus == 0)
						this.selStatus = 1;
				} else if (e.KeyValue == 0x78) {
					// Arms smartDec, which switches itself off after 400 ms.
					this.smartDec.Enabled = true;
				}
			}
			base.OnKeyDown(e);
		}
		protected override void OnKeyPress(KeyPressEventArgs e) {
			// On PocketPc, character 27 is turned into a backspace insert and marked handled.
			if (torronex.LangSelection.Platform == torronex.LangSelection.PlatformType.PocketPc && e.KeyChar == 27) {
				Insert("\b");
				e.Handled = true;
			} else if (!torronex.LangSelection.ctrlKeyPressed)
				if (e.KeyChar != 0x1c && e.KeyChar != '\t' && e.KeyChar != (char)16)
					if (!(torronex.LangSelection.shiftKeyPressed && e.KeyChar=='\r'))
					{
						if (torronex.LangSelection.Platform == torronex.LangSelection.PlatformType.PocketPc && e.KeyChar == '\r' && this.selStatus > 0) {
							this.selStatus = 2;
						}
						Insert(e.KeyChar.ToString());
					}
			base.OnKeyPress(e);
		}
		/// <summary>
		/// Left empty so the base class does not clear the background.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e) {
		}
        /// <summary>
        /// Called with a point and a wheel count rather than overriding OnMouseWheel. It first
        /// tries to zoom a focused PlotControl under the pointer; otherwise it scrolls.
        /// </summary>
        public void OnMouseWheel(System.Drawing.Point pnt, int wheel) {
            if (pnt.X < this.CanvasSize.Width - torronex.LangSelection.ScrollBarWidth || pnt.Y < this.CanvasSize.Height - torronex.LangSelection.ScrollBarWidth) {
                for (int i = 0; i < this.controls.Count; i++) {
                    // The scan stops at the first control whose top, in view coordinates, lies
                    // below the pointer, so it relies on controls being ordered by Y.
                    if (this.controls[i].Location.Y - this.Ybar.Value > pnt.Y)
                        break;
                    else if (this.controls[i] is PlotControl && this.controls[i].Focused) {
                        PlotControl ctrl = (PlotControl)this.controls[i];
                        // Converts the pointer into plot-local coordinates by adding the scroll
                        // offsets and removing the 4-pixel inset that is also used when forwarding
                        // mouse moves.
                        System.Drawing.Point ptemp = new Point(pnt.X - this.controls[i].Location.X + this.Xbar.Value - 4, pnt.Y - this.controls[i].Location.Y + this.Ybar.Value - 4);
                        double scale;
                        if (ctrl.GetControlType(ptemp) == "render") {
                            if (wheel > 0)
                                scale = 1.1;
                            else
                                scale = .9;
                            // Outside the Ready state the wheel does nothing at all, not even
                            // scrolling.
                            if (this.pageState != CanvasEditStatus.Ready)
                                return;

                            if ((torronex.LangSelection.shiftKeyPressed || torronex.LangSelection.ctrlKeyPressed) && ((PlotControl)this.controls[i]).PType == PlotType.Plot3D)
                                return;
                            PlotControl c = (PlotControl)this.controls[i];
                            // Shift keeps the X scale at 1 and Ctrl keeps the Y scale at 1; Z
                            // stays at 1 when exactly one of them is held. 3D plots with a
                            // modifier held are rejected just above.
                            c.ren.Scale(torronex.LangSelection.shiftKeyPressed ? 1 : scale, torronex.LangSelection.ctrlKeyPressed ? 1 : scale, torronex.LangSelection.shiftKeyPressed != torronex.LangSelection.ctrlKeyPressed ? 1 : scale);
                            c.ren.Actualize();
                            // Normal plots are recalculated numerically after rescaling, before
                            // the render is refreshed.
                            if (c.ren.PType == PlotType.Normal)
                                c.math_CalculateMe(CalculateType.Numeric, this.controls[i]);
                            c.ren.Refresh();
                            c.ren.Actualize();
                            this.controls[i].RePainter();
                            return;
                        }
                    }
                }
            }
            // Scrolls horizontally when the pointer is in the bottom scroll-bar strip or Shift is
            // held. The value moves by wheel*SmallChange, clamped to [0, Maximum-Width]; for
            // example, Value 10, wheel 1 and SmallChange 20 gives -10, which clamps to 0. A
            // negative max, meaning content narrower than the bar, also resets the value to 0.
            if (pnt.Y >= Height - torronex.LangSelection.ScrollBarWidth && pnt.Y <= Height || torronex.LangSelection.shiftKeyPressed) {
                int value = wheel * this.Xbar.SmallChange;
                int max = this.Xbar.Maximum - this.Xbar.Width;
                if (this.Xbar.Value - value <= max && this.Xbar.Value - value >= 0 && max >= 0)
                    this.Xbar.Value -= value;
                else if (this.Xbar.Value - value > max && max >= 0)
                    this.Xbar.Value = max;
                else if (this.Xbar.Value - value < 0 || max < 0)
                    this.Xbar.Value = 0;
            } else {
                int value = wheel * this.Ybar.SmallChange;
                int max = this.Ybar.Maximum - this.Ybar.Height;
                if (this.Ybar.Value - value <= max && this.Ybar.Value - value >= 0 && max >= 0)
                    this.Ybar.Value -= value;
                else if (this.Ybar.Value - value > max && max >= 0)
                    this.Ybar.Value = max;
                else if (this.Ybar.Value - value < 0 || max < 0)
                    this.Ybar.Value = 0;
            }
        }
		#endregion

		/// <summary>
		/// Sums the vertical space between each collapsed top AreaControl and the next bottom
		/// AreaControl that comes before the given control. For example, a collapsed top at Y 100
		/// followed by a bottom at Y 340 adds 240. If the control is not in the list, every such
		/// pair is counted.
		/// </summary>
		private int AreaCommonDelta(CommonControl control) {
			int AreaCommonDelta = 0;
			int i = 0;

			int dmax = controls.Count;
			int res = -1;
			while (i < dmax) {
				if (control == controls[i])
					break;
				if (controls[i] is AreaControl) {
					AreaControl c = (AreaControl)controls[i];
					if (res != -1 && !c.top) {
						AreaCommonDelta += c.Location.Y - res;
						res = -1;
					} else if (c.top && c.collapsed) {
						res = c.Location.Y;
					}
				}
				i++;
			}
			return AreaCommonDelta;
		}
		#region MouseMove
		protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e) {
			base.OnMouseMove (e);
			// The base handler gets the raw event; after this line, e is in canvas coordinates,
			// with scroll added, clicks 1 and delta 0.
			e = new MouseEventArgs(e.Button, 1, e.X + this.Xbar.Value, e.Y + this.Ybar.Value, 0);
			if (this.mousedown) {
				if (xPos != e.X || yPos != e.Y) {
					if (IsPickedUp && pageState == CanvasEditStatus.Ready) {
						// Edge auto-scroll: within (gridSize-1)/2 pixels of an edge (9 pixels when
						// gridSize is 20), it scrolls one SmallChange if there is room.
						if (e.X - this.Xbar.Value < (this.gridSize - 1) / 2 && this.Xbar.Value >= this.Xbar.SmallChange)
							this.Xbar.Value -= this.Xbar.SmallChange;
						if (e.X - this.Xbar.Value > this.CanvasSize.Width - (this.gridSize - 1) / 2 && this.Xbar.Value <= this.Xbar.Maximum - this.Xbar.Width - this.Xbar.SmallChange)
							this.Xbar.Value += this.Xbar.SmallChange;
						if (e.Y - this.Ybar.Value < (this.gridSize - 1) / 2 && this.Ybar.Value >= this.Ybar.SmallChange)
							this.Ybar.Value -= this.Ybar.SmallChange;
						if (e.Y - this.Ybar.Value > this.CanvasSize.Height - (this.gridSize - 1) / 2 && this.Ybar.Value <= this.Ybar.Maximum - this.Ybar.Height - this.Ybar.SmallChange)
							this.Ybar.Value += this.Ybar.SmallChange;
						// When the pointer is left of or above vid2, vid2 is used instead, so the
						// drag cannot go past that limit.
						if (e.X - vid2.X >= 0 && e.X - vid2.X + this.Xbar.Value <= int.MaxValue)
							temp.X = e.X - vid1.X - this.Xbar.Value;
						else
							temp.X = vid2.X - vid1.X - this.Xbar.Value;
						if (e.Y - vid2.Y >= 0 && e.Y - vid2.Y + this.Ybar.Value <= int.MaxValue)
							temp.Y = e.Y - vid1.Y - this.Ybar.Value;
						else
							temp.Y = vid2.Y - vid1.Y - this.Ybar.Value;
						// The reference rectangle is updated last, so earlier rectangles measure
						// their offsets against its old position; the reference itself lands
						// exactly on temp. Both the old and new areas are invalidated.
						for (int i = 0, b = selected.Length; i < b; i++) {
							Rectangle rt = new Rectangle(selected[i].Left, selected[i].Top, selected[i].Right - selected[i].Left, selected[i].Bottom - selected[i].Top);
							Invalidate(rt);
							int width = selected[i].Right - selected[i].Left;
							int height = selected[i].Bottom - selected[i].Top;
							selected[i].Left = temp.X - (selected[b - 1].Left - selected[i].Left);
							selected[i].Right = selected[i].Left + width;
							selected[i].Top = temp.Y - (selected[b - 1].Top - selected[i].Top);
							selected[i].Bottom = selected[i].Top + height;
							Rectangle rb = new Rectangle(selected[i].Left, selected[i].Top, selected[i].Right - selected[i].Left, selected[i].Bottom - selected[i].Top);
							Invalidate(rb);
						}
					} else if (current != -1) {
						CommonControl e1 = controls[current];
						// Holding Ctrl while moving over the current control selects it and
						// switches to pick-up mode, so later moves drag the selection. The grid
						// cell at MousePlace is repainted in view coordinates.
						if (current != -1 && torronex.LangSelection.ctrlKeyPressed) {
							e1.Selected = true;
							SelectControls(SelectionType.Testing);
							PreSelect(e1, new Point(e.X, e.Y));
							IsPickedUp = true;
							Invalidate(new Rectangle(MousePlace.X - this.Xbar.Value, MousePlace.Y - this.Ybar.Value, this.gridSize, this.gridSize));
						} else if (selected_controls.Count == 0)
							e1.OnMouseMove(new MouseEventArgs(e.Button, 1, e.X - e1.Location.X - 4, e.Y - (e1.Location.Y - currentDelta) - 4, 0));
					} else if (flag) {
						// rt keeps the old band, so the invalidated area below covers both the old
						// and the new rectangle.
						Rectangle rt = new Rectangle(rc.Left, rc.Top, rc.Right - rc.Left, rc.Bottom - rc.Top);
						if (e.X - this.Xbar.Value < (this.gridSize - 1) / 2 && this.Xbar.Value >= this.Xbar.SmallChange)
							this.Xbar.Value -= this.Xbar.SmallChange;
						if (e.X - this.Xbar.Value > this.CanvasSize.Width - (this.gridSize - 1) / 2 && this.Xbar.Value <= this.Xbar.Maximum - this.Xbar.Width - this.Xbar.SmallChange)
							this.Xbar.Value += this.Xbar.SmallChange;
						if (e.Y - this.Ybar.Value < (this.gridSize - 1) / 2 && this.Ybar.Value >= this.Ybar.SmallChange)
							this.Ybar.Value -= this.Ybar.SmallChange;
						if (e.Y - this.Ybar.Value > this.CanvasSize.Height - (this.gridSize - 1) / 2 && this.Ybar.Value <= this.Ybar.Maximum - this.Ybar.Height - this.Ybar.SmallChange)
							this.Ybar.Value += this.Ybar.SmallChange;
						// When the drag goes left of or above the anchor, the anchor side gets +1
						// so the band still includes the anchor pixel.
						if (pt.X - this.Xbar.Value > e.X - this.Xbar.Value) {
							rc.Left = e.X - this.Xbar.Value;
							rc.Right = pt.X - this.Xbar.Value + 1;
						} else {
							rc.Left = pt.X - this.Xbar.Value;
							rc.Right = e.X - this.Xbar.Value;
						}
						if (pt.Y - this.Ybar.Value > e.Y - this.Ybar.Value) {
							rc.Top = e.Y - this.Ybar.Value;
							rc.Bottom = pt.Y - this.Ybar.Value + 1;
						} else {
							rc.Top = pt.Y - this.Ybar.Value;
							rc.Bottom = e.Y - this.Ybar.Value;
						}
						SelectControls(SelectionType.ByRectangle);
						int l = Math.Min(rc.Left, rt.Left);
						int t = Math.Min(rc.Top, rt.Top);
						Rectangle rb = new Rectangle(l, t, Math.Max(rc.Right - rc.Left, rt.Right - l), Math.Max(rc.Bottom - rc.Top, rt.Bottom - t));
						Invalidate(rb);
					}
					// Stored in canvas coordinates to match the comparison at the top of the
					// handler.
					xPos = e.X;
					yPos = e.Y;
				}
			}
		}
		#endregion
	}
}
