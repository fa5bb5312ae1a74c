/*
 * Holds the shared state and behaviour of controls drawn on a canvas: position, size, colours,
 * font, selection, focus and error state. It exposes events through which the host repaints,
 * calculates and shows errors or results. Setters that change what is visible call RePainter,
 * which raises repainting with the area to redraw. The location, border, font and colour setters
 * also push a snapshot of that state onto a per-control undo/redo list. When
 * GlobalParams.IsSmoothMoving is set, a location change on a top-level control is animated by one
 * static timer shared by all controls. PrePainter records the first "creation" snapshot, and UnDo
 * can only step back to it, never past it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using TalviMex.Manager;

namespace TalviMex.Control
{
    public delegate void ControlEvaluationStateEventHandler(CommonControl sender, bool state);

    /// <summary>
    /// Receives the control and the canvas rectangle it needs redrawn, as computed by RePainter.
    /// </summary>
    internal delegate void RePaintMe(CommonControl sender, System.Drawing.Rectangle rect);
    public delegate void CalculateActionEventHandler(CalculateType e, CommonControl sender);
    public delegate void CalculationResultEvalEventHandler(CommonControl sender, Term[] eval, Term[] result, CalculateType value);
    internal delegate void ErrorProviderEventHandler(Exception e, int Position, Term value, CommonControl sender);
    public delegate void CommonActionEventHandler(CommonControl sender);
    public delegate void CalculationErrorEvalEventHandler(Exception e, CommonControl sender, Term[] ei, Definition[] param, CalculateType value);
    internal delegate void HistoryChangedEventHandler(CommonControl sender);
    /// <summary>
    /// Gets coordinates already offset by the paint clip origin, because CustomLineDrawing shifts
    /// them before raising the event.
    /// </summary>
    public delegate void NeedToDrawCustomLineEventHandler(PaintEventArgs e, System.Drawing.Pen pen, int x1, int y1, int x2, int y2);
    public delegate void ControlFocusChangedEventHandler(CommonControl sender);
    public delegate void AvailableTermsListEventHandler(CommonControl sender);

    /// <summary>
    /// This is the base class that should service all the controls
    /// </summary>
    public partial class CommonControl : IComparable<CommonControl>
    {

        #region public variables

        ///<summary>location on the canvas</summary>
        private Point location;
        /// <summary>
        /// The setter goes through ChangeLocation, which reports whether the point changed, so an
        /// undo snapshot is pushed only for a real move.
        /// </summary>
        public Point Location
        {
            get { return location; }
            set { if (ChangeLocation(value)) UndoRedoManager("location"); }
        }
        
        /// <summary>
        /// asistent variable to set the redraw region of control in initial state
        /// </summary>
        private Size PreviousSize;

        /// <summary>
        /// Setting a different value calls Resize, which compares against PreviousSize rather than
        /// the old value of this field.
        /// </summary>
        private Size size;
        ///<summary>control dimension</summary>
        public virtual Size Size
        {
            get { return size; }
            set { if (size != value) { size = value; Resize(); } }
        }

        ///<summary>user id of control</summary>
        public string uid;
        public string referer;

        public bool IsChildControl;

        private bool selected;
        ///<summary>identificator of select control</summary>
        public bool Selected
        {
            get { return selected; }
            set { if (selected != value) { selected = value; RePainter(); } }
        }

        private bool inDate;
        ///<summary> true if the control is the user data entry</summary>
        public virtual bool InDate
        {
            get { return inDate; }
            // Leaving data-entry mode clears the error text, and through the ErrorText setter also
            // resets errorId.
            set { if (value == false) ErrorText = ""; inDate = value; }
        }

        private bool focused;
        ///<summary>Indicates that control has the focus</summary>
        public virtual bool Focused
        {
            get { return focused; }
            set
            {
                // The focus event fires only on an actual change, so repeated assignments of the
                // same value stay silent.
                if (focused != value)
                {
                    focused = value;
                    if (onControlFocusChanged != null) onControlFocusChanged(this);
                }
            }
        }

        private bool border;
        ///<summary>Indicates that the control would have been outlined</summary>
        public virtual bool Border
        {
            get { return border; }
            // A changed value is pushed to history; constructors and UnReDoAccept write the field
            // directly, so they record nothing.
            set { if (border != value) { border = value; UndoRedoManager("border"); } }
        }

        private int fontHeight;
        ///<summary>Font size of control</summary>
        public int FontHeight
        {
            get { return fontHeight; }
            // ChangeFont may replace an out-of-range value with the global default, so the stored
            // height can differ from the value assigned.
            set { if (fontHeight != value) { ChangeFont(value); UndoRedoManager("fontheight"); } }
        }

        public int Bottom { get { return Location.Y + Size.Height; } }
        public int Right { get { return Location.X + Size.Width; } }

        private Color textColor;
        public virtual Color TextColor
        {
            get
            {
                return textColor;
            }
            set
            {
                if (textColor != value)
                {
                    textColor = value;
                    // Only slot 0 of the pen and brush arrays follows the text colour; the other
                    // slots are left as they are.
                    pen[0] = new System.Drawing.Pen(textColor);
                    brush[0] = new SolidBrush(textColor);
                    UndoRedoManager("textcolor");
                }
            }
        }

        private Color selectedTextColor;
        public Color SelectedTextColor
        {
            get
            {
                return selectedTextColor;
            }
            set
            {
                // Unlike TextColor, this setter rebuilds no brush and pushes no history entry; the
                // brush arrays take their selection colours from GlobalParams.ControlColors.
                if (selectedTextColor != value)
                {
                    selectedTextColor = value;
                }
            }
        }

        private Color backColor;
        public virtual Color BackColor
        {
            get
            {
                return backColor;
            }
            set
            {
                if (backColor != value)
                {
                    backColor = value;
                    // Slot 1 of the brush array is the background brush.
                    brush[1] = new SolidBrush(backColor);
                    UndoRedoManager("backcolor");
                }
            }
        }

        private Color selectedBackColor;
        public Color SelectedBackColor
        {
            get
            {
                return selectedBackColor;
            }
            set
            {
                if (selectedBackColor != value)
                {
                    selectedBackColor = value;
                }
            }
        }

        private Color warningColor;
        public Color WarningColor
        {
            get
            {
                return warningColor;
            }
            set
            {
                if (warningColor != value)
                {
                    warningColor = value;
                }
            }
        }

        /// <summary>
        /// ChangeColors fills pen as [text colour, ControlColors[1]], and brush as [text, back,
        /// ControlColors[3], ControlColors[1], ControlColors[4]].
        /// </summary>
        protected Pen[] pen;
        public Brush[] brush;
        
        public Font Font;
        /// <summary>
        /// Stays disabled until something enables it; its tick handler disables it after 300 ms, so
        /// "enabled" marks a short window after an event.
        /// </summary>
        protected System.Windows.Forms.Timer dblclick;
        protected Brush blackBrush;

        // textual and internal errors handling and error message support
        public string remoteControl;

        private string errorText;
        public virtual string ErrorText
        {
            get { return errorText; }
            set
            {
                // An empty or null text also resets errorId to the (Errors)(-1) value that the
                // constructors use.
                if (string.IsNullOrEmpty(value))
                    errorId = (Errors)(-1);
                errorText = value;
            }
        }
        public Errors errorId;
        #endregion

        #region Undo/Redo
        /// <summary>
        /// Index of the current snapshot in UnReDO; -1 means no snapshot has been taken since
        /// creation or UnReInit.
        /// </summary>
        protected int UnReDoPoint;
        /// <summary>
        /// Index of the last snapshot that can be redone; it equals UnReDoPoint right after each
        /// push.
        /// </summary>
        protected int UnReDoMaximum;

        protected List<UnReDO_Common> UnReDO;
        #endregion

        #region constructor
        public CommonControl()
        {
            // Init runs first so the timers, history list and default state exist before font and
            // colours are applied.
            Init();

            // Fields are assigned directly instead of through the setters, so construction neither
            // pushes undo entries nor repaints.
            border = false;
            size = new Size(5, 5);
            errorId = (Errors)(-1);
            IsChildControl = false;

            // default values...
            ChangeFont(GlobalParams.FontHeight);
            ChangeColors(GlobalParams.ControlColors[0], GlobalParams.ControlColors[2]);
        }

        public CommonControl(CommonControl value)
        {
            // Copies border, size, error id, child flag, font and colours. Location, ids,
            // selection, history and the selected and warning colours come fresh from Init.
            Init();

            border = value.border;
            size = value.size;
            errorId = value.errorId;
            IsChildControl = value.IsChildControl;
            ChangeFont(value.FontHeight);
            ChangeColors(value.TextColor, value.BackColor);
        }

        /// <summary>
        /// Shared counter that gives each control its own hash value; on reaching int.MaxValue it
        /// wraps to int.MinValue.
        /// </summary>
        static int HashInc = 0;
        int hashInc;
        private void Init()
        {
            HashInc++;
            if (HashInc == int.MaxValue) HashInc = int.MinValue;
            hashInc = HashInc;
            remoteControl = string.Empty;

            UnReDoPoint = -1;
            UnReDoMaximum = -1;
            UnReDO = new List<UnReDO_Common>();

            // Going through the property resets errorId to (Errors)(-1) as well.
            ErrorText = "";
            location = new Point(0, 0);
            PreviousSize = new Size(5, 5);
            selected = false;
            focused = false;
            inDate = false;
            selectedTextColor = GlobalParams.ControlColors[1];
            selectedBackColor = GlobalParams.ControlColors[3];
            warningColor = GlobalParams.ControlColors[4];
            blackBrush = new SolidBrush(Color.Black);

            dblclick = new Timer();
            dblclick.Enabled = false;
            dblclick.Interval = 300;
            dblclick.Tick += new EventHandler(dblclick_Tick);

            // The location timer is static, so it is stopped only when no control is animating;
            // otherwise creating a control would halt moves already running.
            if (ctrlsInMove == 0) lctchange.Enabled = false;
            lctchange.Interval = 20;
            // Matches the 20 ms timer interval, so in lctchange_Tick one interval of elapsed time
            // counts as a factor of 1.
            lctSpan = new TimeSpan(0, 0, 0, 0, 20);
        }
        #endregion

        #region events
        internal event RePaintMe repainting;
        internal event CalculateActionEventHandler CalculateMe;
        internal event ErrorProviderEventHandler errorprovider;
        internal event CommonActionEventHandler OnLinkClick;
        internal event CommonActionEventHandler OnResize;
        internal event HistoryChangedEventHandler historyChanged;
        internal event NeedToDrawCustomLineEventHandler drawCustomLine;
        internal event CalculationErrorEvalEventHandler onShowError;
        internal event CalculationResultEvalEventHandler onShowResult;
        public event ControlEvaluationStateEventHandler setControlEvaluationState;
        internal event ControlFocusChangedEventHandler onControlFocusChanged;
        internal event AvailableTermsListEventHandler onShowAvailableTermsList;
        /// <summary>
        /// Static, so it is raised once for all controls, when the last running animation finishes.
        /// </summary>
        internal static event SmoothLocationChangedEventHandler onSmoothLocationChanged;
        #endregion

        #region local functions

        /// <summary>
        /// True when smooth moving is off or no control is currently animating.
        /// </summary>
        public static bool ReadyToChangeLocation()
        {
            return (!GlobalParams.IsSmoothMoving || !lctchange.Enabled);
        }

        /// <summary>
        /// True when smooth moving is off, or when this control's drawn position has caught up with
        /// its location field.
        /// </summary>
        public bool ReadyToPaint()
        {
            return (!GlobalParams.IsSmoothMoving || this.location == this.realLocation);
        }

        Point resultLocation;
        Point realLocation;
        protected static Timer lctchange = new Timer();
        static int ctrlsInMove = 0;
        DateTime lctStart;
        TimeSpan lctSpan;

        /// <summary>
        /// Returns whether the location changed. Top-level controls under smooth moving start an
        /// animation, while child controls jump at once. The jump repaints both the old area and
        /// the new one.
        /// </summary>
        bool ChangeLocation(Point value)
        {
            if (location != value)
            {
                if (!IsChildControl && GlobalParams.IsSmoothMoving)
                {
                    // realLocation keeps the on-screen start point. location briefly holds the
                    // target, so undo snapshots and callers see the destination until the first
                    // tick.
                    realLocation = location;
                    location = value;
                    resultLocation = value;
                    ctrlsInMove++;
                    // DateTime.MaxValue makes the first tick's elapsed time negative, which then
                    // clamps to a factor of 1, so the first step covers half the distance.
                    lctStart = DateTime.MaxValue;
                    lctchange.Tick += new EventHandler(lctchange_Tick);
                    lctchange.Enabled = true;
                }
                else
                {
                    RePainter();
                    realLocation = value;
                    location = value;
                    resultLocation = value;
                    RePainter();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each tick moves the control a fraction of its remaining distance towards resultLocation
        /// and repaints before and after. Once the target is reached it unsubscribes and, if it was
        /// the last mover, stops the shared timer.
        /// </summary>
        void lctchange_Tick(object sender, EventArgs e)
        {
            // Restores the animated position, since ChangeLocation set location to the target.
            if (location != realLocation) location = realLocation;
            if (resultLocation == location)
            {
                lctchange.Tick -= new EventHandler(lctchange_Tick);
                if ((--ctrlsInMove) <= 0)
                {
                    lctchange.Enabled = false;
                    ctrlsInMove = 0;
                    if (onSmoothLocationChanged != null) onSmoothLocationChanged();
                }
                return;
            }

            RePainter();

            // percent is elapsed time over 20 ms, clamped to at least 1. The step fraction 1 -
            // 0.5^percent is therefore at least 0.5. Example: 40 ms elapsed gives 2, so the
            // control moves 0.75 of the remaining distance.
            double percent = (DateTime.Now - lctStart).TotalMilliseconds / lctSpan.TotalMilliseconds;
            if (percent < 1) percent = 1;
            percent = 1 - System.Math.Pow(0.5, percent);
            
            location = new Point(
                (int)(location.X + (resultLocation.X - location.X) * percent),
                (int)(location.Y + (resultLocation.Y - location.Y) * percent));

            // Snaps to the target within 2 px, so integer truncation cannot leave the control
            // short of it and the end condition is reached.
            if (System.Math.Abs(location.X - resultLocation.X) < 2) location.X = resultLocation.X;
            if (System.Math.Abs(location.Y - resultLocation.Y) < 2) location.Y = resultLocation.Y;

            realLocation = location;

            lctStart = DateTime.Now;

            RePainter();
        }

        /// <summary>
        /// Rebuilds every pen and brush from scratch.
        /// </summary>
        private void ChangeColors(Color textColor, Color backColor)
        {
            Color defTextColor = SystemColors.WindowText;
            Color defBackColor = SystemColors.Window;

            // A colour whose ARGB equals the system default is stored as the system colour itself.
            // Color equality distinguishes the two, so later comparisons against SystemColors
            // values match.
            if (textColor.ToArgb() == defTextColor.ToArgb())
                this.textColor = defTextColor;
            else
                this.textColor = textColor;

            if (backColor.ToArgb() == defBackColor.ToArgb())
                this.backColor = defBackColor;
            else
                this.backColor = backColor;

            pen = new Pen[] {
                new Pen(this.textColor), 
                new Pen(GlobalParams.ControlColors[1])
            };

            brush = new SolidBrush[] {
                new SolidBrush(this.textColor),
                new SolidBrush(this.backColor),
                new SolidBrush(GlobalParams.ControlColors[3]),
                new SolidBrush(GlobalParams.ControlColors[1]),
                new SolidBrush(GlobalParams.ControlColors[4])
            };
        }

        /// <summary>
        /// Example: a value of 0 with a global height of 0 sets the global to 10 and uses 10. Any
        /// value below 1 falls back to the global height.
        /// </summary>
        private void ChangeFont(int value)
        {
            fontHeight = value;
            if (fontHeight < 1)
            {
                if (GlobalParams.FontHeight < 1)
                    GlobalParams.FontHeight = 10;
                fontHeight = GlobalParams.FontHeight;
            }

            Font = new Font(FontFamily.GenericMonospace, fontHeight, FontStyle.Regular);
        }

        private void dblclick_Tick(object sender, EventArgs e)
        {
            dblclick.Enabled = false;
        }
        #endregion

        #region virtual function

        /// <summary>
        /// This function is called when the size of the control is changed.
        /// </summary>
        protected virtual void Resize()
        {
            // The check uses PreviousSize, which RePainter updates after every redraw request.
            if (PreviousSize.Width != Size.Width || PreviousSize.Height != Size.Height)
            {
                RePainter();
                if (OnResize != null) OnResize(this);
            }
        }
        #endregion

        #region external function
        /// <summary>
        /// This function is called when the user clicks on the control link.
        /// </summary>
        public void LinkClick()
        {
            if (OnLinkClick != null) OnLinkClick(this);
        }
        /// <summary>
        /// Outer function to calculate the control.
        /// </summary>
        /// <param name="e">Calculation type</param>
        /// <param name="sender">Control that starts the calculation</param>
        public void NeedToCalculate(CalculateType e, CommonControl sender)
        {
            // The event always reports this control as the sender; the sender argument is not
            // passed on.
            if (CalculateMe != null) CalculateMe(e, this);
        }

        public void ShowAvailableTermsList()
        {
            if (onShowAvailableTermsList != null) onShowAvailableTermsList(this);
        }

        public void ShowError(Exception e, Term[] ei, Definition[] param, CalculateType value)
        {
            if (onShowError != null)
                onShowError(e, this, ei, param, value);
        }

        public void ShowResult(Term[] ei, Term[] tstr2, CalculateType value)
        {
            if (onShowResult != null) onShowResult(this, ei, tstr2, value);
        }

        public void SetEvaluationState(bool state)
        {
            if (this.setControlEvaluationState != null)
                this.setControlEvaluationState(this, state);
        }

        //to handle internal errors
        public void dec_errorprovider_nu(Exception e, int Position, Term value)
        {
            if (errorprovider != null)
                errorprovider(e, Position, value, this);
        }
        #endregion

        public UnReDO_Common UnDo()
        {
            // UnReDoPoint must be above 0, so the first snapshot ("creation") is the oldest state
            // an undo can restore.
            if (UnReDoPoint > 0 && UnReDO.Count > UnReDoPoint)
            {
                UnReDoPoint--;
                UnReDoAccept(UnReDO[UnReDoPoint]);
                return UnReDO[UnReDoPoint];
            }
            return null;
        }

        public UnReDO_Common ReDo()
        {
            // Redo needs a stored snapshot after the current one that still lies within
            // UnReDoMaximum.
            if (UnReDoPoint >= 0 && UnReDO.Count > UnReDoPoint + 1 && UnReDoMaximum > UnReDoPoint)
            {
                UnReDoPoint++;
                UnReDoAccept(UnReDO[UnReDoPoint]);
                return UnReDO[UnReDoPoint];
            }
            return null;
        }

        /// <summary>
        /// Records which property triggered the snapshot in referer, then saves the control's
        /// current state.
        /// </summary>
        public virtual void UndoRedoManager(string referer)
        {
            this.referer = referer;
            UnReDoPush(new UnReDO_Common());
        }

        protected void UnReDoPush(UnReDO_Common action)
        {
            // Under smooth moving the animation target is recorded, not an intermediate position.
            action.Location = GlobalParams.IsSmoothMoving ? resultLocation : Location;
            action.TextColor = TextColor;
            action.BackColor = BackColor;
            action.FontHeight = FontHeight;
            action.Border = Border;
            // After undos the entries beyond the current point are discarded. Example: 5 entries
            // with the point at 2 removes indices 3 and 4, and the new snapshot goes to 3. After
            // UnReInit (point -1) this clears the whole list.
            if (UnReDoMaximum != UnReDoPoint)
                UnReDO.RemoveRange(UnReDoPoint + 1, UnReDO.Count - UnReDoPoint - 1);
            UnReDoPoint++;
            UnReDoMaximum = UnReDoPoint;
            UnReDO.Add(action);
            if (historyChanged != null) historyChanged(this);
        }

        /// <summary>
        /// Reads UnReDO[UnReDoPoint], which is the same entry UnDo and ReDo pass in. It calls the
        /// private helpers rather than the setters, so applying history pushes no new snapshot.
        /// </summary>
        protected virtual void UnReDoAccept(UnReDO_Common unReDO_Common)
        {
            ChangeLocation(UnReDO[UnReDoPoint].Location);
            ChangeColors(UnReDO[UnReDoPoint].TextColor, UnReDO[UnReDoPoint].BackColor);
            ChangeFont(UnReDO[UnReDoPoint].FontHeight);
            border = UnReDO[UnReDoPoint].Border;
            PrePainter();
            RePainter();
        }

        /// <summary>
        /// Only the point is reset. The next push sees UnReDoMaximum differ from -1 and removes
        /// every old entry, which restarts the history.
        /// </summary>
        public virtual void UnReInit()
        {
            UnReDoPoint = -1;
        }

        /// <summary>
        /// Request to redraw a part of the canvas.
        /// </summary>
        public void RePainter()
        {
            // The rectangle is inset 2 px from the location and uses the larger of the current and
            // previous size minus 4. Example: shrinking from 80 to 50 wide still invalidates 76
            // px, so the old area gets cleared.
            if (repainting != null)
                repainting(this, new System.Drawing.Rectangle(
                                    Location.X + 2,
                                    Location.Y + 2, 
                                     (Size.Width > PreviousSize.Width)?Size.Width - 4: PreviousSize.Width - 4, 
                                     (Size.Height > PreviousSize.Height)?Size.Height - 4: PreviousSize.Height - 4
                                     ));
            PreviousSize.Width = Size.Width;
            PreviousSize.Height = Size.Height;
        }

        public Bitmap GetImage(Color bgColor)
        {
            // Focus is cleared on the field directly, so the image is drawn without the focused
            // look and no focus event fires.
            bool bFocused = focused;
            if (bFocused) focused = false;
            PrePainter();
            // The bitmap is 8 px smaller than Size in each dimension; a side of 8 or less gives a
            // non-positive size, which the Bitmap constructor rejects.
            var bitmap = new Bitmap(Size.Width - 8, Size.Height - 8);
            var graphics = Graphics.FromImage(bitmap);
            graphics.Clear(bgColor);
            var pea = new PaintEventArgs(graphics, new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height));
            OnPaint(pea);
            if (bFocused) focused = true;
            return bitmap;
        }

        public Bitmap GetImage()
        {
            return GetImage(System.Drawing.Color.White);
        }

        public virtual CursorType GetCursorType(MouseEventArgs point)
        {
            return CursorType.Arrow;
        }

        public virtual void PrePainter()
        {
            // Takes the "creation" snapshot on the first paint after construction or UnReInit.
            if (UnReDoPoint == -1) UndoRedoManager("creation");
        }

        protected void CustomLineDrawing(PaintEventArgs e, Pen pen, int x1, int y1, int x2, int y2)
        {
            // Coordinates are relative to the clip rectangle's origin. With smooth graphics
            // enabled and a handler attached, drawing is left to that handler; otherwise a plain
            // GDI+ line is drawn.
            if (GlobalParams.IsSmoothGraphics && drawCustomLine != null)
                drawCustomLine(e, pen, e.ClipRectangle.X + x1, e.ClipRectangle.Y + y1, e.ClipRectangle.X + x2, e.ClipRectangle.Y + y2);
            else
                e.Graphics.DrawLine(pen, e.ClipRectangle.X + x1, e.ClipRectangle.Y + y1, e.ClipRectangle.X + x2, e.ClipRectangle.Y + y2);
        }

        #region internal function
        public virtual void Action(string referer)
        {}
        #endregion

        #region Mouse and Paint events handler

        public virtual void OnMouseDown(MouseEventArgs e) { }
        public virtual void OnMouseMove(MouseEventArgs e) { }
        public virtual void OnMouseUp(MouseEventArgs e) { }
        public virtual void OnPaint(PaintEventArgs e) { }

        /// <summary>
        /// A copy of the control (used when regions are duplicated); each kind of control returns
        /// a copy of its own type.
        /// </summary>
        public virtual CommonControl Clone()
        {
            // The base copy keeps only what the copy constructor takes; it gets a new hash id and
            // an empty history.
            return new CommonControl(this);
        }

        #endregion


        public override int GetHashCode()
        {
            // Fixed per instance at creation, so it does not change when the control moves or
            // changes state.
            return hashInc;
        }

        int IComparable<CommonControl>.CompareTo(CommonControl other)
        {
            int ret;
            // Orders controls top to bottom, then left to right. Example: (10,5) against (3,7)
            // gives 5 - 7 = -2, so the first comes earlier.
            ret = this.Location.Y - other.Location.Y;
            if (ret != 0) return ret;
            else return this.Location.X - other.Location.X;
        }
    }
}
