/*
 * Draws and manages a horizontal dividing line on a page, with optional collapse and evaluation
 * state. A "top" line has a small box at its left end. Mouse clicks inside that box flip the
 * collapsed flag, raise collapsedChanged and record an undo step. The Evaluate property repaints
 * and records an undo step when its value changes. UndoRedoManager chooses between a record of the
 * shared properties and a UnReDO_AreaMemory snapshot of the two flags. UnReDoAccept restores those
 * flags and raises the same event, so listeners stay in step after undo or redo.
 */
using System.Drawing;
using System.Windows.Forms;
using TalviMex;

namespace TalviMex.Control
{
    /// <summary>
    /// Page ellement deviding line.
    /// </summary>
    public partial class AreaControl : CommonControl
    {
        /// <summary>
        /// Informations about UnReDo record for AreaControl class.
        /// </summary>
        internal class UnReDO_AreaMemory : UnReDO_Common
        {
            /// <summary>
            /// These two flags are copied into the record at push time and written back to the
            /// control by UnReDoAccept; UndoRedoManager compares the live fields against them to
            /// decide whether a new step is needed.
            /// </summary>
            public bool collapsed;
            public bool evaluate;
            public UnReDO_AreaMemory(bool collapsed, bool evaluate)
                : base()
            {
                this.collapsed = collapsed;
                this.evaluate = evaluate;
            }
        }

        /// <summary>
        /// When true, OnPaint draws a collapse box at the left and OnMouseDown treats clicks with X
        /// from 2 to 9 as toggles; when false, only a plain line is drawn.
        /// </summary>
        public bool top;
        public bool collapsed;
        public bool evaluate;
        /// <summary>
        /// The field is assigned before RePainter and UndoRedoManager because both read it: the
        /// paint draws the not-evaluated marker from it, and the undo manager compares it with the
        /// current record. Assigning the same value does nothing, so no duplicate undo step is
        /// pushed.
        /// </summary>
        public bool Evaluate
        {
            get { return this.evaluate; }
            set {
                if (this.evaluate != value)
                {
                    this.evaluate = value;
                    RePainter();
                    UndoRedoManager("evaluate");
                }
            }
        }

        /// <summary>
        /// A CollapseStatusEventHandler delegate that represents the method to handle the event when the CollapsedChanged event is raised.
        /// </summary>
        internal event CollapseStatusEventHandler collapsedChanged;

        /// <summary>
        /// Defaults are evaluated, not a top line, and expanded.
        /// </summary>
        public AreaControl()
            : base()
        {
            this.evaluate = true;
            this.top = false;
            this.collapsed = false;
            Init();
        }
        /// <summary>
        /// Copies the three flags after the base copy constructor; Clone relies on this overload.
        /// </summary>
        public AreaControl(AreaControl value)
            : base((CommonControl)value)
        {
            this.evaluate = value.evaluate;
            this.top = value.top;
            this.collapsed = value.collapsed;
            Init();
        }
        private void Init()
        {
        }

        /// <summary>
        /// The first click on an unfocused line only focuses and repaints it, unless that click
        /// also lands in the collapse box.
        /// </summary>
        public override void OnMouseDown(MouseEventArgs e)
        {
            if (!base.Focused)
            {
                base.Focused = true;
                RePainter();
            }
            // The box is drawn 8 pixels wide from the clip origin, so only X values 2 to 9 count
            // as hits, and only on a top line.
            if (this.top && e.X > 1 && e.X < 10)
            {
                this.collapsed = !this.collapsed;
                if (this.collapsedChanged != null)
                {
                    this.collapsedChanged(this, this.collapsed);
                }
                // The undo step is recorded after listeners have reacted; with the flag now
                // differing from the last UnReDO_AreaMemory record, the manager labels it
                // "collapsed".
                UndoRedoManager("collapsed");
            }
        }
        /// <summary>
        /// Every coordinate is offset from the clip rectangle's origin, and a fixed row at Y+4
        /// carries the line.
        /// </summary>
        public override void OnPaint(PaintEventArgs e)
        {
            if (base.Focused || this.BackColor.ToArgb() != System.Drawing.Color.White.ToArgb())
            {
                // The background is filled only when the line is focused or has a non-white back
                // colour, so a plain unfocused line stays transparent over the page.
                e.Graphics.FillRectangle(this.brush[1], e.ClipRectangle.X - 1, e.ClipRectangle.Y - 1, this.Size.Width - 6, this.Size.Height - 6);
            }
            int i = 0;
            if (this.top)
            {
                // On a top line the rule starts at X+10 to leave room for the box; with Size.Width
                // 200 it runs from X+10 to X+190.
                e.Graphics.DrawLine(this.pen[i], e.ClipRectangle.X + 10, e.ClipRectangle.Y + 4, e.ClipRectangle.X + this.Size.Width - 10, e.ClipRectangle.Y + 4);
                if (this.collapsed)
                {
                    // This vertical stroke, together with the horizontal one below, turns the
                    // minus sign into a plus while collapsed.
                    e.Graphics.DrawLine(this.pen[i], e.ClipRectangle.X + 4, e.ClipRectangle.Y + 2, e.ClipRectangle.X + 4, e.ClipRectangle.Y + 6);
                }
                e.Graphics.DrawLine(this.pen[i], e.ClipRectangle.X + 2, e.ClipRectangle.Y + 4, e.ClipRectangle.X + 6, e.ClipRectangle.Y + 4);
                e.Graphics.DrawRectangle(this.pen[i], e.ClipRectangle.X, e.ClipRectangle.Y, 8, 8);
            }
            else
            {
                e.Graphics.DrawLine(this.pen[i], e.ClipRectangle.X, e.ClipRectangle.Y + 4, e.ClipRectangle.X + this.Size.Width - 10, e.ClipRectangle.Y + 4);
            }
            if (!this.Evaluate)
            {
                // A 6×6 black square near the right end marks a line that is not evaluated; with
                // Size.Width 200 it spans X+188 to X+194.
                e.Graphics.FillRectangle(this.blackBrush, e.ClipRectangle.X + this.Size.Width - 5 - 7, e.ClipRectangle.Y - 2, 5 + 1, 5 + 1);
            }
        }
        /// <summary>
        /// A change to location, colours, font height or border pushes a plain common record under
        /// the caller's referer and stops there. If the current record is an area snapshot, a push
        /// happens only when one of the flags changed, and "collapsed" wins over "evaluate" when
        /// both differ. With no record yet, or when the current record is of another kind, a new
        /// area snapshot is pushed at once.
        /// </summary>
        public override void UndoRedoManager(string referer)
        {
            if (this.UnReDoPoint >= 0)
            {
                if (this.UnReDO[this.UnReDoPoint].Location != this.Location ||
                    this.UnReDO[this.UnReDoPoint].TextColor != this.TextColor ||
                    this.UnReDO[this.UnReDoPoint].BackColor != this.BackColor ||
                    this.UnReDO[this.UnReDoPoint].FontHeight != this.FontHeight ||
                    this.UnReDO[this.UnReDoPoint].Border != this.Border)
                {
                    this.referer = referer;
                    UnReDoPush(new UnReDO_Common());
                    return;
                }
                if (this.UnReDO[this.UnReDoPoint] is UnReDO_AreaMemory)
                {
                    bool condition = false;
                    if (this.collapsed != ((UnReDO_AreaMemory)this.UnReDO[this.UnReDoPoint]).collapsed)
                    {
                        this.referer = "collapsed";
                        condition = true;
                    }
                    else if (this.evaluate != ((UnReDO_AreaMemory)this.UnReDO[this.UnReDoPoint]).evaluate)
                    {
                        this.referer = "evaluate";
                        condition = true;
                    }

                    if (!condition) return;
                }
            }
            // The snapshot stores the flags' current values, so it becomes the state that later
            // calls compare against.
            UnReDoPush(new UnReDO_AreaMemory(this.collapsed, this.evaluate));
        }
        /// <summary>
        /// Only area snapshots carry flags; the base class then handles the shared parts of any
        /// record.
        /// </summary>
        protected override void UnReDoAccept(UnReDO_Common unReDo_Common)
        {
            if (unReDo_Common is UnReDO_AreaMemory)
            {
                UnReDO_AreaMemory unReDo_Memory = (UnReDO_AreaMemory)unReDo_Common;
                this.collapsed = unReDo_Memory.collapsed;
                this.evaluate = unReDo_Memory.evaluate;
                // Listeners are told about the restored collapsed value even if it has not
                // changed.
                if (collapsedChanged != null)
                {
                    collapsedChanged(this, collapsed);
                }
            }
            base.UnReDoAccept(unReDo_Common);
        }

        public override void UnReInit()
        {
            base.UnReInit();
        }

        /// <summary>
        /// The new instance goes through the copy constructor, so it starts with the same three
        /// flags.
        /// </summary>
        public override CommonControl Clone()
        {
            return new AreaControl(this);
        }
    }
}
