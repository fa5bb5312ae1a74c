using System.Collections.Generic;
using System.Drawing;

namespace TalviMex.Control
{
    /// <summary>
    /// The members that the region classes (RegionEvaluable, RegionTranslatable, RegionsList,
    /// RegionsEnumerator, PlotRegion) call on their base under its later name RegionBase.
    /// Each maps onto the CommonControl member that does the same job.
    /// </summary>
    public partial class CommonControl
    {
        /// <summary>No child regions unless a region registers them.</summary>
        private List<CommonControl> regions = new List<CommonControl>();

        /// <summary>
        /// True once the region has been modified since it was added to a regions list.
        /// </summary>
        public bool changeModyfied;

        /// <summary>
        /// False for a region that paints only its own content (e.g. a description inside another region).
        /// </summary>
        public bool DrawBase { get; set; } = true;

        /// <summary>A region whose layout the user cannot change.</summary>
        public bool FixedLayout { get { return false; } }

        /// <summary>True while the region shows the values of its variables instead of the expression.</summary>
        protected bool showValues;

        /// <summary>Raised when the region asks to be redrawn.</summary>
        public event PaintEventHandler PaintRequested;

        /// <summary>Raised when the size of the region has changed (the canvas's OnResize).</summary>
        public event RegionEventHandler ResizeOccured
        {
            add { OnResize += new CommonActionEventHandler(value); }
            remove { OnResize -= new CommonActionEventHandler(value); }
        }

        /// <summary>Marks a region that is part of another region (CommonControl.IsChildControl).</summary>
        public bool IsChildRegion
        {
            get { return IsChildControl; }
            set { IsChildControl = value; }
        }

        /// <summary>Raised when a rectangle of the region needs to be redrawn (the canvas's repainting).</summary>
        public event NeedReDrawEventHandler onNeedToRedraw
        {
            add { repainting += new RePaintMe(value); }
            remove { repainting -= new RePaintMe(value); }
        }

        /// <summary>Raised to draw a line of the region (the canvas's drawCustomLine).</summary>
        public event DrawLineEventHandler onDrawLine
        {
            add { drawCustomLine += new NeedToDrawCustomLineEventHandler(value); }
            remove { drawCustomLine -= new NeedToDrawCustomLineEventHandler(value); }
        }

        /// <summary>Adds a handler of the region's requests for evaluation (CalculateMe).</summary>
        public void AddCalculateHandler(CalculateForRegion handler)
        {
            CalculateMe += new CalculateActionEventHandler(handler);
        }

        /// <summary>Adds a handler of the region's size changes (OnResize).</summary>
        public void AddSizeChangedHandler(RegionEventHandler handler)
        {
            ResizeOccured += handler;
        }

        /// <summary>Adds a handler of the region's changes, raised with each new history step (historyChanged).</summary>
        public void AddChangedHandler(RegionEventHandler handler)
        {
            historyChanged += new HistoryChangedEventHandler(handler);
        }

        /// <summary>The child regions of this region.</summary>
        public IEnumerable<CommonControl> Regions
        {
            get { return regions; }
        }

        /// <summary>True once the region is placed on a canvas (the canvas listens to its repaints).</summary>
        public bool IsActivated
        {
            get { return repainting != null; }
        }

        /// <summary>The vertical middle of the region, used to line it up with a neighbour.</summary>
        public virtual int Middle
        {
            get { return Size.Height / 2; }
        }

        /// <summary>The size of the region's own content.</summary>
        public virtual Size BaseSize
        {
            get { return Size; }
        }

        /// <summary>The bounds of the region's own content on the canvas.</summary>
        public virtual Rectangle InnerBounds
        {
            get { return new Rectangle(Location, Size); }
        }

        /// <summary>Requests a repaint of the region.</summary>
        public void Invalidate()
        {
            RePainter();
            if (PaintRequested != null) PaintRequested(this, new Rectangle(Location, Size));
        }

        /// <summary>A child region took the focus at the given rectangle; the region becomes focused.</summary>
        internal virtual void SetFocused(CommonControl sender, Rectangle rectangle)
        {
            Focused = true;
        }

        /// <summary>Sends a typed command (a key or an editing command) to the region.</summary>
        public virtual void OnCommandSend(string value)
        {
            Action(value);
        }

        /// <summary>Records a history step for the change named by referer.</summary>
        public virtual void HistoryManager(string referer)
        {
            UndoRedoManager(referer);
        }

        /// <summary>Adds a step to the region's history.</summary>
        protected virtual void PushHistoryStep(UnReDO_Common action)
        {
            UnReDoPush(action);
        }

        /// <summary>Applies the current history step to the region.</summary>
        protected virtual void AcceptHistoryStep(UnReDO_Common action)
        {
            UnReDoAccept(action);
        }

        /// <summary>Copies the region's selected content to the clipboard; false when it has none to copy.</summary>
        public virtual bool Copy()
        {
            return false;
        }

        /// <summary>Pastes the clipboard into the region; false when the region does not take it.</summary>
        public virtual bool Paste()
        {
            return false;
        }
    }
}
