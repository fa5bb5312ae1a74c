/*
 * Scrollable editing canvas that holds a list of child controls and turns keyboard, mouse-wheel
 * and focus input into command strings passed to Insert. The key handlers first copy the modifier
 * keys into shared flags in GlobalParams and then map keys to symbols or commands. On the PPC
 * platform, the selStatus value and the smartDec timer turn held keys into a selection, a '+', an
 * '=' or a dash. OnResize lays out the two scroll bars, rebuilds the off-screen bitmap to match
 * the visible area and then calls CanvasResizer. The wheel handler moves the assistance list
 * selection, zooms a focused plot, or scrolls within the bar limits. Undo position is kept as an
 * index whose setter derives the history status that Edited and the page status read.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace TalviMex.Control
{
    public sealed partial class CanvasControl : System.Windows.Forms.Control
    {
        public event PageStatusChangedEventHandler onPageStatusChanged;
        public event PageControlMajorChangeEventHandler	onPageControlMajorChange;

        private int errortimer_inc = 1;
        private Size currenterror_size = new Size();

        #region Consants and Variables

        private System.Windows.Forms.HScrollBar Xbar;
        private System.Windows.Forms.VScrollBar Ybar;

        private System.Windows.Forms.Timer smartTimer, smartDec;

        /// <summary>
        /// Two title strings, both starting empty.
        /// </summary>
        public string[] title = new string[2] { "", "" };
        
        public string localpath = TalviMex.Manager.GlobalParams.ApplicationPath;
        public string selfFile = "";
        public string homeFile = "";
        public string backFile = "";

        public bool drawGrid = true;
        private bool mousedown = false, IsPickedUp = false;

        private Timer select2focusTimer = new System.Windows.Forms.Timer();

        private int xPos = 0, yPos = 0;
        /// <summary>
        /// current == -1 means no child control is active; the MousePlace setter only auto-scrolls
        /// in that state.
        /// </summary>
        private int current = -1, xBar = 0, yBar = 0, xBarMax = 0, yBarMax  = 0, xBarWidth, yBarHeight;

        /// <summary>
        /// Both sizes are read once from GlobalParams when the canvas is created; ctrlSize
        /// truncates the resolution factor to an int.
        /// </summary>
        public int gridSize = TalviMex.Manager.GlobalParams.CanvasGridSize, ctrlSize = (int)TalviMex.Manager.GlobalParams.ScreenResolutionFactor;
        private bool flag;

        /// <summary>
        /// Undo index at which the page was last marked saved; Edited compares it with UnReDoPoint,
        /// so both at -1 means "not edited".
        /// </summary>
        internal int edited = -1;

        public System.DateTime evalStart, evalEnd;

        /// <summary>
        /// Off-screen bitmap that matches CanvasSize; OnResize reallocates it and its Graphics only
        /// when the size actually changes.
        /// </summary>
        private Bitmap _bmp;
        private Graphics _graphics;

        private Pen pen_grid = new Pen(Color.FromArgb(230,230,230)), pen_redcross = new Pen(Color.Red), 
            pen_black = new Pen(Color.Black), pen_gray = new Pen(Color.Gray);
        private Brush  brush_control = new SolidBrush(SystemColors.Control);

        private TalviMex.Math.Evaluation eval;
        public 	System.Threading.Thread evalThread;

        public System.Collections.Hashtable canvasInfo;

        private int v1FontHeight;
        private VariousList vl;
        private ErrorControl vlDesc;

        private System.Drawing.Point mousePlace = new Point(0, 0);
        internal Point MousePlace
        {
          get
          {
              return mousePlace;
          }
          set
          {
              // Scrolls so the new point stays inside the visible area, but only when no control
              // is current and the bars exist. Example with Width 500, Ybar.Width 20, Xbar.Value
              // 0, gridSize 10 and X 485: 495 > 480, so Xbar grows by Grider(485 + 20 - 480) =
              // Grider(25). The last two checks scroll back left or up when the point is before
              // the current scroll value.
              mousePlace = value;
              if (current == -1 && Width > gridSize && Height > gridSize && Ybar != null && Xbar != null)
              {
                  if (mousePlace.X + gridSize > Width - Ybar.Width + Xbar.Value) Xbar.Value += TalviMex.Manager.GlobalParams.Grider(mousePlace.X + 2 * gridSize - (Width - Ybar.Width + Xbar.Value));
                  if (mousePlace.Y + gridSize > Height - Xbar.Height + Ybar.Value) Ybar.Value += TalviMex.Manager.GlobalParams.Grider(mousePlace.Y + 2 * gridSize - (Height - Xbar.Height + Ybar.Value));

                  if (mousePlace.X < Xbar.Value) Xbar.Value += TalviMex.Manager.GlobalParams.Grider(mousePlace.X - Xbar.Value);
                  if (mousePlace.Y < Ybar.Value) Ybar.Value += TalviMex.Manager.GlobalParams.Grider(mousePlace.Y - Ybar.Value);
              }
          }
        }

        private Point vid1 = new Point(), vid2 = new Point(), temp = new Point(), pt = new Point();

        private System.Collections.Generic.List<CommonControl> controls = new List<CommonControl>();
        public System.Collections.Generic.List<CommonControl> CanvasControls
        {
          get
          {
            return controls;
          }
        }

        /// <summary>
        /// Rectangles of the current selection, kept in parallel with selected_controls.
        /// </summary>
        private RECT[] selected;
        private System.Collections.Generic.List<CommonControl> selected_controls = new List<CommonControl>();

        public Size CanvasSize
        {
          get
          {
              // Client size minus one scroll bar thickness on each axis, e.g. a 400x300 control
              // with 16-pixel bars gives 384x284.
              return new Size(Width - TalviMex.Manager.GlobalParams.ScrollBarWidth, Height - TalviMex.Manager.GlobalParams.ScrollBarWidth);
          }
        }

        /// <summary>
        /// true: The page was changed, but hasn't saved yet
        /// false: The page has been saved, or wasn't changed
        /// PAY ATTENTION! The page may be saved, but Edited
        /// property is still TRUE, because edit point cannot
        /// be reset
        /// </summary>
        public bool Edited
        {
          get 
          {
            // A page saved at an undo point and then undone past it counts as edited again,
            // because the saved index no longer matches.
            return !(edited == UnReDoPoint);
          }
        }
      
        /// <summary>
        /// gets whether the canvas has any selected Controls
        /// </summary>
        public bool IsSelected
        {
          get 
          {
            // The null check guards against the list being replaced with null elsewhere.
            return selected_controls != null && selected_controls.Count > 0;
          }
        }

        internal int UnReDoPoint
        {
            get 
            { 
                return unReDoPoint; 
            }
            set
            {
                // Status follows from the point and the maximum. For example, point 2 with maximum
                // 5 gives FullHistory, and point 5 with maximum 5 gives NoForward. Point -1 with
                // maximum 3 gives NoBack, and point -1 with maximum -1 gives NoHistory.
                unReDoPoint = value;
                if (unReDoPoint > -1 && unReDoPoint < UnReDoMaximum) unReDoStatus = UnReDoStatus.FullHistory;
                else if (unReDoPoint > -1) unReDoStatus = UnReDoStatus.NoForward;
                else if (UnReDoMaximum >= 0 && unReDoPoint < UnReDoMaximum) unReDoStatus = UnReDoStatus.NoBack;
                else unReDoStatus = UnReDoStatus.NoHistory;
            }
        }

        /// <summary>
        /// PPC selection state: 0 is idle, 1 means the selection key is held, 2 means a selection
        /// move happened while it was held. OnKeyUp uses 2 to suppress the '+' that a plain tap of
        /// that key inserts.
        /// </summary>
        private int selStatus = 0;
        public CanvasEditStatus pageState = CanvasEditStatus.Editable;

        private ErrorControl currentError = null;

        private string smartChar = "1";
        private string smartIndex = "1";

        int reCalcFrom = -1;
        int reCalcTo = -1;

        private Timer sur_timer = null;
        int currentDelta = 0;
        
        private CommonControl[] selected_controls_ctrl = new CommonControl[0];
        private RECT rc = new RECT();
        List<Rectangle> selCtrls = new List<Rectangle>();
        List<Rectangle> remoteCtrls = new List<Rectangle>();
        List<CustomLine> linesToDraw = new List<CustomLine>();
        
        private Color selColor = Color.FromArgb(0, 120, 200);

        CursorStatus currentCursor = new CursorStatus(-1, CursorType.Arrow);
        Brush sur_brush, sur_brushG, sur_brushB, sur_brushR, sur_brushY;
        Rectangle curElt = new Rectangle();
        ArrayList surprise = new ArrayList();
        Random sur_random;
        int sur_y;
        Brush whiteBrush = new SolidBrush(Color.White);
        private ClipboardStatus clipboardStatus = ClipboardStatus.Empty;
        private UnReDoStatus unReDoStatus = UnReDoStatus.NoHistory;
        CanvasStatus fullPageStatus = null;

        /// <summary>
        /// Highest undo index; -1 means there are no history entries.
        /// </summary>
        private int UnReDoMaximum = -1;
        private int unReDoPoint;

        private List<UnReDO_Canvas> UnReDO;
        string hash;
        private List<CommonControl> cacheControls;
        bool cacheStatus = false;

        #endregion

        #region History_Manager

        private Timer errordisplay_timer;

        #endregion

        /// <summary>
        /// updates the clipboard status and resets
        /// the modifier key flags
        /// </summary>
        /// <param name="e"></param>
        protected override void OnGotFocus(System.EventArgs e)
        {
          // checking if the clipboard contains the supported data
          try
          {
              // Supported clipboard content is a "MemoryStream" format, Unicode text or a bitmap;
              // clipboardStatus drives whether paste is offered.
              IDataObject iData = Clipboard.GetDataObject();
              if(iData.GetDataPresent("MemoryStream") ||
                  iData.GetDataPresent(DataFormats.UnicodeText) ||
                  iData.GetDataPresent(DataFormats.Bitmap))
                  clipboardStatus = ClipboardStatus.HasData;
              else
                  clipboardStatus = ClipboardStatus.Empty;
          }
          catch
          { 
          }

          // Modifier flags are reset because key releases made while another window had focus
          // never reach this control and would otherwise leave a modifier recorded as pressed.
          TalviMex.Manager.GlobalParams.IsAltKeyPressed = false;
          TalviMex.Manager.GlobalParams.IsCtrlKeyPressed = false;
          TalviMex.Manager.GlobalParams.IsShiftKeyPressed = false;

          PageStatusManager(true);
        }

        /// <summary>
        /// intercepts CanvasControl resize and
        /// calls CanvasResizer for resizing
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(System.EventArgs e)
        {
            // A zero or negative canvas size would make the Bitmap constructor throw, so the
            // resize is ignored until there is at least one pixel each way.
            if (CanvasSize.Width < 1 || CanvasSize.Height < 1)
                return;

            if (_bmp == null || _bmp.Width != CanvasSize.Width || _bmp.Height != CanvasSize.Height)
            {
                _bmp = new Bitmap(CanvasSize.Width, CanvasSize.Height);
                _graphics = Graphics.FromImage(_bmp);
            }

            // The horizontal bar runs along the bottom and the vertical bar along the right edge.
            // LargeChange equals the bar length, so one page step moves by one visible view, and
            // SmallChange moves by one grid cell.
            Xbar.Size = new Size(Width - TalviMex.Manager.GlobalParams.ScrollBarWidth, TalviMex.Manager.GlobalParams.ScrollBarWidth);
            Xbar.Location = new Point(0, Height - TalviMex.Manager.GlobalParams.ScrollBarWidth);
            Xbar.LargeChange = Xbar.Width;
            Xbar.SmallChange = gridSize;

            Ybar.Size = new Size(TalviMex.Manager.GlobalParams.ScrollBarWidth, Height - TalviMex.Manager.GlobalParams.ScrollBarWidth);
            Ybar.Location = new Point(Width - TalviMex.Manager.GlobalParams.ScrollBarWidth, 0);
            Ybar.LargeChange = Ybar.Height;
            Ybar.SmallChange = gridSize;

            xBarWidth = Xbar.Width;
            yBarHeight = Ybar.Height;

            // CanvasResizer runs last so it sees the new bar sizes stored just above.
            CanvasResizer();
        }

        public CanvasControl()
        {
          // InitializeComponent must run first because it creates Xbar, Ybar, the error control
          // and the timers that the rest of the canvas uses.
          InitializeComponent();

          canvasInfo = new System.Collections.Hashtable();
          
          this.selColor = Color.FromArgb(0, 120, 200);
          
          this.curElt = new Rectangle();
          this.surprise = new ArrayList();
          
          whiteBrush = new SolidBrush(Color.White);
          currentCursor = new CursorStatus(-1, CursorType.Arrow);
          this.selected_controls_ctrl = new CommonControl[] { };
          this.selCtrls = new List<Rectangle>();
          this.remoteCtrls = new List<Rectangle>();
          this.linesToDraw = new List<CustomLine>();
          
          smartTimer = new System.Windows.Forms.Timer();
          // One-shot timer: its tick disables it and then starts history caching, so each Enabled
          // = true produces at most one StartCacheHistory call.
          smartTimer.Interval = 1000;
          smartTimer.Tick += new EventHandler(smartTimer_Tick);
          smartDec = new System.Windows.Forms.Timer();
          // Stays enabled for 400 ms after the PPC key with value 120 is pressed; OnKeyUp inserts
          // "=" if it is still running and "—" otherwise.
          smartDec.Interval = 400;
          smartDec.Tick += new EventHandler(smartDec_Tick);
          

          edited = -1;
          // The setter runs while UnReDoMaximum is still -1, so the status becomes NoHistory; the
          // maximum is then copied from the point.
          UnReDoPoint = -1;
          UnReDoMaximum = UnReDoPoint;

          UnReDO = new List<UnReDO_Canvas>();

          this.eval = new TalviMex.Math.Evaluation();
          eval.onEvaluation += new EvaluationEventHandler(Evaluation_onEval);

          v1FontHeight = 14;

          // Hidden popup list used for dynamic assistance; its GotFocus handler returns focus to
          // the canvas so typing still goes through the canvas key handlers.
          vl = new VariousList();
          vl.ItemHeight = TalviMex.Manager.GlobalParams.ScreenFactorAccept(16);
          vl.Font = new Font(this.Font.Name, v1FontHeight, FontStyle.Regular);
          vl.Visible = false;
          vl.GotFocus += new EventHandler(vl_GotFocus);
          vl.DoubleClickOccured += new EventHandler(vl_DoubleClick);
          vl.SelectedIndexChanged += new EventHandler(vl_SelectedIndexChanged);

          // Description box shown beside the selected assistance item.
          vlDesc = new ErrorControl();
          vlDesc.Visible = false;
          this.Controls.Add(vlDesc);

          this.Controls.Add(vl);
          
        }




        #region Dynamic_possibilities_assistance_elements


        /// <summary>
        /// return hash for controls
        /// </summary>
        /// <returns></returns>
        private string GetCanvasControlsHash()
        {
            string ret = "";
            // Concatenates the hash codes of every control from last to first, so a change in the
            // list's members or order changes the result.
            for (int i = this.controls.Count - 1; i >= 0; i--)
                ret += this.controls[i].GetHashCode().ToString();
            return ret;
        }

        private void vl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (vl.Visible && vl.SelectedIndex != -1 && vl.Items[vl.SelectedIndex] is DynamicAssistanceItem)
            {
                DynamicAssistanceItem item = (DynamicAssistanceItem)vl.Items[vl.SelectedIndex];
                string description = item.Description;
                // Places the box just right of the list, level with the selected row. For example,
                // list at (100,50), width 150, index 5, scroll 2 and row height 16 give (252, 98).
                vlDesc.Location = new Point(vl.Location.X + vl.Size.Width + 2, vl.Location.Y + (vl.SelectedIndex - vl.GetCurrentScrollBarValue()) * vl.ItemHeight);
                if (!string.IsNullOrEmpty(description))
                {
                    if (item.Answer != null)
                    {
                        // When an item has both a description and an answer, the description is
                        // rendered to an image and stacked above the definition image. The 1-pixel
                        // border of the description image is cropped off, so 120x30 over 100x40
                        // yields a 118x68 bitmap.
                        ErrorControl ec1 = new ErrorControl();
                        ec1.Text = description;
                        ec1.PrePainter();
                        Bitmap bmp1 = ec1.MakeImage();
                        Bitmap bmp2 = GetDefinitionImage(item.Name, item.Variables, item.Answer);
                        // If no definition image can be built, only the description text is shown.
                        if (bmp2 == null)
                        {
                            vlDesc.Image = null;
                            vlDesc.Text = description;
                        }
                        else
                        {
                            Bitmap bmp = new Bitmap(System.Math.Max(bmp1.Width - 2, bmp2.Width), bmp1.Height - 2 + bmp2.Height);
                            using (Graphics gBmp = Graphics.FromImage(bmp))
                            {
                                gBmp.Clear(SystemColors.Info);
                                gBmp.DrawImage(bmp1, 0, 0, new Rectangle(1, 1, bmp1.Width - 2, bmp1.Height - 2), GraphicsUnit.Pixel);
                                gBmp.DrawImage(bmp2, 0, bmp1.Height - 2);
                            }
                            vlDesc.Image = bmp;
                            vlDesc.Text = string.Empty;
                        }
                    }
                    else
                    {
                        vlDesc.Image = null;
                        vlDesc.Text = description;
                    }
                    vlDesc.Show();
                }
                else if (item.Answer != null)
                {
                    // Answer without description: show only the definition image, or a "cannot be
                    // displayed" error text when the image is null.
                    vlDesc.Image = GetDefinitionImage(item.Name, item.Variables, item.Answer);
                    if (vlDesc.Image == null)
                    {
                        vlDesc.Text = TalviMex.Manager.EvaluationException.GetErrorText(TalviMex.Manager.Errors.ControlCanNotBeDisplayed);
                    }
                    else
                    {
                        vlDesc.Text = string.Empty;
                    }
                    vlDesc.Show();
                }
                else if (vlDesc.Visible)
                {
                    // Items with neither description nor answer hide a box left open by a previous
                    // selection.
                    vlDesc.Hide();
                }
            }
            else if (vlDesc.Visible)
            {
                vlDesc.Hide();
            }
        }

        private void vl_DoubleClick(object sender, System.EventArgs e)
        {
            // A double click accepts the item through the same "TAB" command used from the
            // keyboard.
            Insert("TAB");
        }

        private void vl_GotFocus(object sender, EventArgs e)
        {
            this.Focus();
        }
        #endregion







        #region SmartTImer

        private void smartDec_Tick(object sender, System.EventArgs e)
        {
            this.smartDec.Enabled = false;
        }

        private void smartTimer_Tick(object sender, System.EventArgs e)
        {
            this.smartTimer.Enabled = false;
            this.StartCacheHistory();
        }
        #endregion

        #region Dispose Custom

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Creates the scroll bars and timers. The error display timer ticks every 10 ms and the
        /// sur_timer every 50 ms; select2focusTimer (150 ms) and sur_timer start disabled.
        /// </summary>
        private void InitializeComponent()
        {
            // 
            // Xbar, Ybar
            // 
            this.Xbar = new System.Windows.Forms.HScrollBar();
            this.Ybar = new System.Windows.Forms.VScrollBar();
            this.Xbar.ValueChanged += new System.EventHandler(this.ScrollBars_ValueChanged);
            this.Ybar.ValueChanged += new System.EventHandler(this.ScrollBars_ValueChanged);
            this.Size = new System.Drawing.Size(100, 50);
            this.Controls.Add(this.Xbar);
            this.Controls.Add(this.Ybar);

            // 
            // select2focusTimer
            // 
            this.select2focusTimer.Interval = 150;
            this.select2focusTimer.Tick += new System.EventHandler(this.select2focusTimer_Tick);
            select2focusTimer.Enabled = false;

            // 
            // currentError
            // 
            this.currentError = new ErrorControl();
            this.currentError.Visible = false;
            this.Controls.Add(this.currentError);

            this.errordisplay_timer = new System.Windows.Forms.Timer();
            this.errordisplay_timer.Interval = 10;
            this.errordisplay_timer.Tick += new System.EventHandler(this.errordisplay_timer_Tick);
            
            // 
            // sur_timer
            // 
            this.sur_timer = new System.Windows.Forms.Timer(); 
            this.sur_timer.Interval = 50;
            this.sur_timer.Tick += new System.EventHandler(this.sur_timer_Tick);
            this.sur_timer.Enabled = false;
        }



        #region Base_key&mouse

        /// <summary>
        /// intercepts the KeyUp event and inserts appropriate action
        /// in response of the event triggered
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyUp(KeyEventArgs e)
        {
          
            // The flags are refreshed on release as well as on press, so OnKeyPress sees the
            // modifiers still held after this key goes up.
            TalviMex.Manager.GlobalParams.IsAltKeyPressed = e.Alt;
            TalviMex.Manager.GlobalParams.IsCtrlKeyPressed = e.Control;
            TalviMex.Manager.GlobalParams.IsShiftKeyPressed = e.Shift;

            // Navigation commands fire on key release. Each branch compares KeyCode either with a
            // combined Keys value or with a named arrow key plus modifier, and the first match
            // wins.
            if (e.KeyCode == (Keys.LButton | Keys.MButton | Keys.Space | Keys.Control) || (e.KeyCode == Keys.Left && e.Control))	Insert("CLEFT");
            else if (e.KeyCode == (Keys.LButton | Keys.RButton | Keys.MButton | Keys.Space | Keys.Control) || (e.KeyCode == Keys.Right && e.Control))	Insert("CRIGHT");
            else if (e.KeyCode == (Keys.LButton | Keys.MButton | Keys.Space | Keys.Shift) ||
                e.KeyCode == (Keys.LButton | Keys.MButton | Keys.Space | Keys.Shift | Keys.Control) ||
                e.KeyCode == Keys.Left && e.Shift || this.selStatus > 0 && e.KeyCode == Keys.Left)
            {
                // A left move while the PPC selection key is held (status 1) marks that a
                // selection took place, so the later release of that key does not insert '+'.
                if (this.selStatus > 0)
                    this.selStatus = 2;
                Insert("SLEFT");
            }
            else if (e.KeyCode == (Keys.LButton | Keys.RButton | Keys.MButton | Keys.Space | Keys.Shift) ||
                e.KeyCode == (Keys.LButton | Keys.RButton | Keys.MButton | Keys.Space | Keys.Shift | Keys.Control) ||
                e.KeyCode == Keys.Right && e.Shift || this.selStatus > 0 && e.KeyCode == Keys.Right)
            {
                if (this.selStatus > 0)
                    this.selStatus = 2;
                Insert("SRIGHT");
            }
            else if (e.KeyCode == Keys.Left)	Insert("LEFT");
            else if (e.KeyCode == Keys.Right)	Insert("RIGHT");
            else if (e.KeyCode == Keys.Up)		Insert("UP");
            else if (e.KeyCode == Keys.Down)	Insert("DOWN");
            else if (e.KeyCode == Keys.Delete)	Insert("DELETE");
            else if (TalviMex.Manager.GlobalParams.Platform == TalviMex.Manager.PlatformType.PPC)
            {
                // Releasing the PPC key with value 119 inserts '+' only if no selection move
                // happened while it was held. The state then returns to idle either way.
                if (e.KeyValue == 119)
                {
                    if (this.selStatus != 2)
                        Insert("+");
                    this.selStatus = 0;
                }
                else if (e.KeyValue == 120)
                    Insert(this.smartDec.Enabled ? "=" : "—");
            }
            
            base.OnKeyUp(e);
        }

        /// <summary>
        /// intercepts the KeyDown event and inserts appropriate action
        /// in response of the event triggered
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(KeyEventArgs e)
        {

            // KeyData includes the modifier bits, so each KeyData comparison needs the exact
            // combination; for example Ctrl+Shift+Z gives "∞" and only Ctrl+Z gives UNDO.
            TalviMex.Manager.GlobalParams.IsAltKeyPressed = e.Alt;
            TalviMex.Manager.GlobalParams.IsCtrlKeyPressed = e.Control;
            TalviMex.Manager.GlobalParams.IsShiftKeyPressed = e.Shift;

            if (e.KeyData == (Keys.P | Keys.Shift | Keys.Control)) Insert("π");
            else if (e.KeyData == (Keys.Z | Keys.Shift | Keys.Control)) Insert("∞");
            // KeyCode, not KeyValue: under Mono KeyValue carries the modifier bits too.
            else if (e.Control && (int)e.KeyCode == 190) Insert("—");
            else if (e.KeyData == (Keys.Space | Keys.Control))
            {
                // Ctrl+Space toggles: with the list open it accepts the highlighted item,
                // otherwise it opens the assistance list.
                if (this.vl.Visible) Insert("ENTER");
                else ShowDynamicAssistance(null);
            }
            else if (e.Control && (int)e.KeyCode == 220) Insert(Function.Nthroot + "(");
            else if (e.KeyData == (Keys.LButton | Keys.ShiftKey | Keys.Space | Keys.Control)) Insert(Function.Transpose + "(");
            else if (e.KeyData == (Keys.LButton | Keys.RButton | Keys.ShiftKey | Keys.Space | Keys.Control)) Insert("≠");
            else if (e.KeyData == (Keys.Back | Keys.ShiftKey | Keys.Space | Keys.Control)) Insert("†");
            else if (e.KeyData == (Keys.LButton | Keys.Back | Keys.ShiftKey | Keys.Space | Keys.Control)) Insert("≤");
            else if (e.KeyData == (Keys.ShiftKey | Keys.Space | Keys.Control)) Insert("≥");
            else if (e.KeyCode == Keys.Oemplus && e.Control) Insert("≡");
            else if (e.KeyData == (Keys.T | Keys.Control)) Insert("INSERTPICTURE");
            else if (e.KeyData == (Keys.Z | Keys.Control)) Insert("UNDO");
            else if (e.KeyData == (Keys.Y | Keys.Control)) Insert("REDO");
            else if (e.KeyData == (Keys.X | Keys.Control)) Insert("CUT");
            else if (e.KeyData == (Keys.C | Keys.Control) || e.KeyData == (Keys.LButton | Keys.MButton | Keys.Back | Keys.Space | Keys.Control)) Insert("COPY");
            else if (e.KeyData == (Keys.V | Keys.Control) || e.KeyData == (Keys.LButton | Keys.MButton | Keys.Back | Keys.Space | Keys.Shift)) Insert("PASTE");
            else if (e.KeyData == (Keys.A | Keys.Control)) Insert("SELECTALL");
            else if (e.KeyData == (Keys.B | Keys.Control)) Insert("BOLD");
            else if (e.KeyData == (Keys.I | Keys.Control)) Insert("ITALIC");
            else if (e.KeyData == (Keys.U | Keys.Control)) Insert("UNDERLINE");
            else if (e.KeyData == (Keys.G | Keys.Control)) Insert("TOGREEK");
            else if (e.KeyData == (Keys.LButton | Keys.MButton | Keys.Back | Keys.Control) || e.KeyData == (Keys.LButton | Keys.MButton | Keys.Back | Keys.Shift)) Insert("\r");
            else if (e.KeyData == Keys.Prior) Insert("PAGEUP");
            else if (e.KeyData == Keys.Next) Insert("PAGEDOWN");
            else if (e.KeyData == Keys.Home) Insert("HOME");
            else if (e.KeyData == Keys.End) Insert("END");
            else if (TalviMex.Manager.GlobalParams.Platform == TalviMex.Manager.PlatformType.PPC)
            {
                // Pressing the PPC key with value 119 arms selection mode only from idle, so a
                // repeat while a selection is in progress does not reset status 2.
                if (e.KeyValue == 119)
                {
                    if (this.selStatus == 0) this.selStatus = 1;
                }
                else if (e.KeyValue == 120)
                    this.smartDec.Enabled = true;
            }
            
            base.OnKeyDown(e);
        }

        /// <summary>
        /// intercepts the KeyPress event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // On the PPC platform the key char 27 is turned into a backspace, and the key press is
            // marked handled.
            if (TalviMex.Manager.GlobalParams.Platform == TalviMex.Manager.PlatformType.PPC && e.KeyChar == (char)27)
            {
                this.Insert("\b");
                e.Handled = true;
            }
            else if (!TalviMex.Manager.GlobalParams.IsCtrlKeyPressed && e.KeyChar != (char)28 &&
                e.KeyChar != '\t' && e.KeyChar != (char)16 &&
                !(TalviMex.Manager.GlobalParams.IsShiftKeyPressed && e.KeyChar == '\r')
                || TalviMex.Manager.GlobalParams.IsCtrlKeyPressed && TalviMex.Manager.GlobalParams.IsAltKeyPressed)
            {
                // An Enter typed while the PPC selection key is held counts as a selection action,
                // which suppresses the '+' on release.
                if (TalviMex.Manager.GlobalParams.Platform == TalviMex.Manager.PlatformType.PPC && e.KeyChar == '\r' && selStatus > 0)
                    this.selStatus = 2;
                Insert(e.KeyChar.ToString());
            }
            base.OnKeyPress(e);
        }
        #endregion

        // Paint Events.

        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        /// <summary>
        /// responsible for mouse wheel manipulations
        /// </summary>
        /// <param name="pnt"></param>
        /// <param name="wheel"></param>
        public void OnMouseWheel(Point pnt, int wheel)
        {
            // While the assistance list is open, the wheel moves its selection by one row: a
            // negative value moves down and a positive value moves up, clamped to the list bounds.
            if (vl.Visible)
            {
                if (wheel < 0)
                {
                    if (this.vl.SelectedIndex < this.vl.Items.Count - 1)
                        this.vl.SelectedIndex++;
                }
                else if (wheel > 0)
                {
                    if (this.vl.SelectedIndex > 0)
                        this.vl.SelectedIndex--;
                }
            }
            else
            {
                if (pnt.X < CanvasSize.Width - TalviMex.Manager.GlobalParams.ScrollBarWidth || pnt.Y < CanvasSize.Height - TalviMex.Manager.GlobalParams.ScrollBarWidth)
                {
                    // The scan stops at the first control whose top, shifted by the vertical
                    // scroll, lies below the pointer.
                    for (int i = 0; i < controls.Count; i++)
                    {
                        Point loc = controls[i].Location;
                        if (loc.Y - Ybar.Value > pnt.Y)
                            break;
                        if (controls[i] is PlotControl && controls[i].Focused)
                        {
                            // The pointer is converted to the plot's local coordinates by
                            // subtracting the plot location, adding the scroll offsets and
                            // removing a 4-pixel inset.
                            if (((PlotControl)controls[i]).GetControlType(new Point(pnt.X - controls[i].Location.X + Xbar.Value - 4,
                                            pnt.Y - controls[i].Location.Y + Ybar.Value - 4)) == "render")
                            {
                                // Wheel up zooms by 1.1 and wheel down by 0.9.
                                double wf;
                                if (wheel > 0)
                                    wf = 1.1;
                                else
                                    wf = 0.9;

                                // On a non-editable page, a wheel over a plot's render area is
                                // consumed without zooming or scrolling.
                                if (pageState != CanvasEditStatus.Editable)
                                    return;

                                // Zooming a single axis with a modifier is not applied to 3D
                                // plots; the wheel is consumed instead.
                                if (TalviMex.Manager.GlobalParams.IsShiftKeyPressed || TalviMex.Manager.GlobalParams.IsCtrlKeyPressed)
                                    if (((PlotControl)controls[i]).PType == PlotType.Plot3D) return;

                                PlotControl p = (PlotControl)controls[i];
                                // No modifier scales all three axes. Shift scales only the second,
                                // Ctrl only the first, and Shift+Ctrl only the third.
                                p.ren.Scale(!TalviMex.Manager.GlobalParams.IsShiftKeyPressed ? wf : 1, !TalviMex.Manager.GlobalParams.IsCtrlKeyPressed ? wf : 1, (TalviMex.Manager.GlobalParams.IsShiftKeyPressed == TalviMex.Manager.GlobalParams.IsCtrlKeyPressed) ? wf : 1);
                                p.ren.Actualize();

                                // 2D plots are recalculated numerically for the new range before
                                // the renderer refreshes.
                                if (((PlotControl)controls[i]).ren.PType == PlotType.Plot2D)
                                    ((PlotControl)controls[i]).math_CalculateMe(CalculateType.Numeric, controls[i]);
                                p.ren.Refresh();
                                p.ren.Actualize();

                                controls[i].RePainter();

                                return;
                            }
                        }
                        // A plot region of the plot plugin zooms the same way over its canvas.
                        if (controls[i] is PlotRegion && controls[i].Focused && pageState == CanvasEditStatus.Editable)
                        {
                            // Zoom returns true when it handled the wheel; otherwise the wheel
                            // falls through to scrolling.
                            if (((PlotRegion)controls[i]).Zoom(new Point(pnt.X - controls[i].Location.X + Xbar.Value - 4,
                                            pnt.Y - controls[i].Location.Y + Ybar.Value - 4), wheel))
                                return;
                        }
                    }
                }

                // Scrolls horizontally when the pointer is over the bottom bar strip or Shift is
                // held, and vertically otherwise.
                if ((pnt.Y >= Height - TalviMex.Manager.GlobalParams.ScrollBarWidth && pnt.Y <= Height) || TalviMex.Manager.GlobalParams.IsShiftKeyPressed)
                {
                    // A positive wheel value scrolls left or up. The result is clamped to
                    // 0..Maximum - bar length, e.g. Value 5 with dif 10 becomes 0.
                    int dif = wheel * Xbar.SmallChange;
                    int max = Xbar.Maximum - Xbar.Width;
                    if (Xbar.Value - dif <= max && Xbar.Value - dif >= 0 && max >= 0)
                        Xbar.Value -= dif;
                    else if (Xbar.Value - dif > max && max >= 0)
                        Xbar.Value = max;
                    else if (Xbar.Value - dif < 0 || max < 0)
                        Xbar.Value = 0;
                }
                else
                {
                    int dif = wheel * Ybar.SmallChange;
                    int max = Ybar.Maximum - Ybar.Height;
                    if (Ybar.Value - dif <= max && Ybar.Value - dif >= 0 && max >= 0)
                        Ybar.Value -= dif;
                    else if (Ybar.Value - dif > max && max >= 0)
                        Ybar.Value = max;
                    else if (Ybar.Value - dif < 0 || max < 0)
                        Ybar.Value = 0;
                }
            }
        }

        /// <summary>
        /// returns .Y of point in control with respect to other
        /// area controls.
        /// </summary>
        /// <param name="control"></param>
        /// <returns>position of CommonControl Y relatively to area controls</returns>
        int AreaCommonDelta(CommonControl control)
        {
          // Sums the heights hidden by collapsed areas that lie before the given control. A
          // collapsed top marker records its Y, and the next non-top, non-single marker adds the
          // distance: top at 100 and end at 260 add 160.
          int delta = 0;
          int aStart = -1;
          for(int i = 0, l = controls.Count; i < l; i++)
          {
            // If the control is not in the list, the whole list is scanned.
            if( control == controls[i] ) break;
            if( controls[i] is AreaControl )
            {
              AreaControl ac = (AreaControl)controls[i];
              if( aStart != -1 && !ac.top && !ac.Single )
              {
                delta += ac.Location.Y - aStart;
                aStart = -1;
              }
              else if( ac.top && ac.collapsed )
              {
                aStart = ac.Location.Y;
              }
            }
          }
          return delta;
        }
    }
}
