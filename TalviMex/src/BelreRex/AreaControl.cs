/*
 * A divider control that draws a horizontal line. When `top` is set, it also draws an 8×8 toggle
 * box at the left, and a click inside that box flips `collapsed`. The toggle then raises
 * collapsedChanged and records an undo step. Evaluate switches a small black marker at the right
 * end. UndoRedoManager pushes a UnReDO_AreaMemory snapshot of both flags, and UnReDoAccept
 * restores them and re-raises collapsedChanged, so listeners also follow undo and redo.
 */
using System.Windows.Forms;
using System.Drawing;

namespace BelreRex
{
    public class AreaControl : CommonControl
    {
        public bool top;
        public bool collapsed;
        public bool evaluate;

        public AreaControl()
        {
            evaluate = true;
            top = false;
            collapsed = false;
            Init();
        }

        public AreaControl(AreaControl value) : base(value)
        {
            evaluate = value.evaluate;
            top = value.top;
            collapsed = value.collapsed;
            Init();
        }

        /// <summary>
        /// Holds the combined collapsedChanged handlers. It is null when nothing is subscribed, so
        /// both places that invoke it check for null first.
        /// </summary>
        private CollapseStatusChanged d;

        public event CollapseStatusChanged collapsedChanged
        {
            add
            {
                d = (CollapseStatusChanged)
                    CollapseStatusChanged.Combine(d, value);
            }
            remove
            {
                d =
                    (CollapseStatusChanged)
                    CollapseStatusChanged.Remove(d, value);
            }
        }

        public bool Evaluate
        {
            get
            {
                return evaluate;
            }
            set
            {
                // Assigning the current value does nothing, so no repaint and no duplicate undo
                // entry are made.
                if (evaluate != value)
                {
                    evaluate = value;
                    RePainter();
                    UndoRedoManager();
                }
            }
        }

        private void Init()
        {
        }

        public override void OnMouseDown(MouseEventArgs e)
        {
            if (!Focused)
            {
                Focused = true;
                RePainter();
            }
            // Only a top control reacts to clicks beyond taking focus. X from 2 to 9 falls inside
            // the box drawn from X to X+8.
            if (top)
            {
                if (e.X > 1 && e.X < 10)
                {
                    collapsed = !collapsed;
                    if (d != null)
                    {
                        d(this, collapsed);
                    }
                    UndoRedoManager();
                }
            }
        }

        public override void OnPaint(PaintEventArgs e)
        {
            // The focus fill is 6 pixels narrower and shorter than the control and starts one
            // pixel up and left of the clip origin.
            if (Focused)
            {
                e.Graphics.FillRectangle(brush[3], e.ClipRectangle.X - 1, e.ClipRectangle.Y - 1,
                                                   Size.Width - 6, Size.Height - 6);
            }
            int n = 0;
            if (top)
            {
                // The line sits at y+4, the box's vertical centre, and starts at X+10 to clear the
                // box. The non-top line starts at X instead, and both lines end 10 pixels before
                // the right edge.
                e.Graphics.DrawLine(pen[n],
                    e.ClipRectangle.X + 10, e.ClipRectangle.Y + 4,
                    e.ClipRectangle.X + Size.Width - 10, e.ClipRectangle.Y + 4);

                // The vertical stroke is added only when collapsed, so the box shows a plus when
                // collapsed and a minus when expanded.
                if (collapsed)
                {
                    e.Graphics.DrawLine(pen[n],
                        e.ClipRectangle.X + 4, e.ClipRectangle.Y + 2,
                        e.ClipRectangle.X + 4, e.ClipRectangle.Y + 6);
                }
                e.Graphics.DrawLine(pen[n],
                    e.ClipRectangle.X + 2, e.ClipRectangle.Y + 4,
                    e.ClipRectangle.X + 6, e.ClipRectangle.Y + 4);

                e.Graphics.DrawRectangle(pen[n],
                    e.ClipRectangle.X, e.ClipRectangle.Y, 8, 8);
            }
            else
            {
                e.Graphics.DrawLine(pen[n], e.ClipRectangle.X, e.ClipRectangle.Y + 4,
                    e.ClipRectangle.X + Size.Width - 10, e.ClipRectangle.Y + 4);
            }
            // When evaluation is off, a 6×6 black square is drawn at X+Width-12, two pixels above
            // the clip top.
            if (!Evaluate)
            {
                e.Graphics.FillRectangle(blackBrush,
                    e.ClipRectangle.X + Size.Width - 5-7, e.ClipRectangle.Y-2, 6, 6);
            }
        }

        /// <summary>
        /// If the current entry's location, colours or font height differ, it pushes a plain
        /// UnReDO_Common instead. If the current entry is an area snapshot with equal flags, it
        /// pushes nothing. In every other case, including empty history, it pushes a new snapshot.
        /// Example: the entry holds (collapsed=false, evaluate=true) and a click collapses the
        /// control, so (true, true) is pushed.
        /// </summary>
        protected override void UndoRedoManager()
        {
            if (UnReDoPoint >= 0)
            {
                if (UnReDO[UnReDoPoint].Location != Location ||
                    UnReDO[UnReDoPoint].TextColor != TextColor ||
                    UnReDO[UnReDoPoint].BackColor != BackColor ||
                    UnReDO[UnReDoPoint].FontHeight != FontHeight)
                {
                    UnReDoPush(new UnReDO_Common());
                    return;
                }
                else if (UnReDO[UnReDoPoint] is UnReDO_AreaMemory)
                {
                    bool called = false;
                    if (collapsed != ((UnReDO_AreaMemory)UnReDO[UnReDoPoint]).collapsed)
                    {
                        called = true;
                    }
                    else if (evaluate != ((UnReDO_AreaMemory)UnReDO[UnReDoPoint]).evaluate)
                    {
                        called = true;
                    }
                    if (!called)
                    {
                        return;
                    }
                }
            }
            UnReDoPush(new UnReDO_AreaMemory(collapsed, evaluate));
        }

        /// <summary>
        /// Area snapshots restore both flags and notify listeners before the entry is handed to the
        /// base class.
        /// </summary>
        protected override void UnReDoAccept(UnReDO_Common unReDo_Common)
        {
            if (unReDo_Common is UnReDO_AreaMemory)
            {
                UnReDO_AreaMemory a = (UnReDO_AreaMemory)unReDo_Common;
                collapsed = a.collapsed;
                evaluate = a.evaluate;
                if (d != null)
                {
                    d(this, collapsed);
                }
            }
            base.UnReDoAccept(unReDo_Common);
        }

        public override void UnReInit()
        {
            base.UnReInit();
        }
    }

    /// <summary>
    /// An undo entry carrying AreaControl's collapsed and evaluate flags.
    /// </summary>
    public class UnReDO_AreaMemory : UnReDO_Common
    {
        public bool collapsed;
        public bool evaluate;

        public UnReDO_AreaMemory(bool collapsed, bool evaluate)
        {
            this.collapsed = collapsed;
            this.evaluate = evaluate;
        }
    }
}
