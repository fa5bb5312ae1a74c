/*
 * Lays out math terms for drawing and keeps undo snapshots of a math element's terms. DrawWizard
 * is called once per term and uses the finish array as a stack of finished subterms. Each call
 * pops the children of a term, shifts them and their descendants by the given offsets through
 * Recurse and Recurse2, and pushes the new parent, so mem ends up as a tree indexed like terms.
 * UndoRedoManager first normalizes terms through CheckForError, then pushes a UnReDO_MathMemory
 * only when something changed. UnReDoAccept restores a snapshot and calls ActiveStateChanger,
 * which recalculates and pulls the watch and sel indices back inside the new terms.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TalviMex;
using TalviMex.Manager;

namespace TalviMex.Control
{
    /// <summary>
    /// Page element for math calculations.
    /// </summary>
    public partial class MathControl : CommonControl
    {
        private enum EquationSide { LeftSide = -1, NoSide, RightSide}

        /// <summary>
        /// Informations about term to be drawn.
        /// </summary>
        public class DrawInfo
        {
            /// <summary>
            /// One entry of the finish stack: the size and vertical center of a finished subterm,
            /// with Priority holding the index of its mem entry.
            /// </summary>
            Size size;
            int center;
            int priority;

            public Size Size
            {
                get { return this.size; }
                set { this.size = value; }
            }
            public int Center
            {
                get { return this.center; }
                set { this.center = value; }
            }
            /// <summary>
            /// The index of the item of the Memory as in to be draw.
            /// </summary>
            public int Priority
            {
                get { return this.priority; }
                set { this.priority = value; }
            }
            /// <summary>
            /// Contruct a DrawInfo class.
            /// </summary>
            /// <param name="size">The size allocated for an item.</param>
            /// <param name="center">The center position of the vertical to be drawn.</param>
            /// <param name="priority">The index of the item of the Memory as in to be draw.</param>
            public DrawInfo(Size size, int center, int priority)
            {
                this.size = size;
                this.center = center;
                this.priority = priority;
            }
        }
        /// <summary>
        /// Informations about term to be drawn.
        /// </summary>
        public class DrawMemory
        {
            public string Text;
            public TermType Type;
            public Point Location;
            public Size Size;
            /// <summary>
            /// Stores the vertical center DrawWizard was given; the children's indices go into pm.
            /// </summary>
            public int Center;
            /// <summary>
            /// Position of children.
            /// </summary>
            public int[] pm;
            /// <summary>
            /// Alternative location of the item.
            /// </summary>
            public Point AltLoc;
            /// <summary>
            /// It is true when the item drawn at 2 locations.
            /// </summary>
            public bool Duplicate;

            /// <summary>
            /// Set when IsUnitName accepts the text; the first character is then dropped from Text.
            /// </summary>
            public bool IsUnit;
            public bool IsCommonFunction;
            public Rectangle FunctionTextBounds;

            public DrawMemory(string text, TermType type, Point location, Size size, int[] pm, int center)
            {
                // For unit names the first character is removed. Text that ends up empty is shown
                // as "#", so every entry has something to draw.
                this.IsUnit = IsUnitName(text);
                this.Text = this.IsUnit ? text.Substring(1) : text;
                if (this.Text.Length == 0) this.Text = "#";

                this.Type = type;
                this.Location = location;
                this.Size = size;
                this.pm = pm;
                this.Center = center;
                this.Duplicate = false;
                this.AltLoc = Point.Empty;
                this.IsCommonFunction = false;
                this.FunctionTextBounds = Rectangle.Empty;
            }
        }
        /// <summary>
        /// Informations about UnReDo record for MathControl class.
        /// </summary>
        internal class UnReDO_MathMemory : UnReDO_Common
        {
            /// <summary>
            /// Built as a new array with one new Term per element, so later resizing of the
            /// control's terms array leaves the snapshot alone.
            /// </summary>
            public Term[] value;
            /// <summary>
            /// Only the first two entries of sel and watch are copied, so both inputs need at least
            /// two elements.
            /// </summary>
            public int[] sel = new int[2];
            public int[] watch = new int[2];
            public bool evaluate;
            public OptimizationType optimize;

            /// <summary>
            /// Used only as the countdown index of the three copy loops.
            /// </summary>
            int inc;

            public UnReDO_MathMemory(Term[] image, int[] sel, int[] watch, bool evaluate, OptimizationType optimize)
            {
                this.value = new Term[image.Length];
                inc = image.Length - 1;
                while (inc >= 0)
                {
                    this.value[inc] = new Term(image[inc]);
                    inc--;
                }
                inc = 1;
                while (inc >= 0)
                {
                    this.sel[inc] = sel[inc];
                    inc--;
                }
                inc = 1;
                while (inc >= 0)
                {
                    this.watch[inc] = watch[inc];
                    inc--;
                }
                this.evaluate = evaluate;
                this.optimize = optimize;
            }
        }

        /// <summary>
        /// Adds pnt to the Location of every descendant of mem[inc], walking down through each
        /// child whose pm is non-empty. A child's AltLoc moves too, but only when the child is
        /// duplicated and its parent is not; a duplicated parent's own alternative position already
        /// carries the child.
        /// </summary>
        private void Recurse2(Point pnt, int inc)
        {
            for (int i = 0, j = mem[inc].pm.Length; i < j; i++)
            {
                mem[mem[inc].pm[i]].Location.X += pnt.X;
                mem[mem[inc].pm[i]].Location.Y += pnt.Y;
                if (!(mem[inc].Duplicate) && mem[mem[inc].pm[i]].Duplicate)
                {
                    mem[mem[inc].pm[i]].AltLoc.X += pnt.X;
                    mem[mem[inc].pm[i]].AltLoc.Y += pnt.Y;
                }
                if (mem[mem[inc].pm[i]].pm != null && mem[mem[inc].pm[i]].pm.Length > 0)
                {
                    // A duplicated child passes the flag on to its children. Each grandchild's
                    // AltLoc is the child's AltLoc plus the grandchild's Location, less the
                    // child's offset from the parent.
                    if (mem[mem[inc].pm[i]].Duplicate)
                    {
                        for (int i2 = 0; i2 < mem[mem[inc].pm[i]].pm.Length; i2++)
                        {
                            mem[mem[mem[inc].pm[i]].pm[i2]].Duplicate = true;
                            mem[mem[mem[inc].pm[i]].pm[i2]].AltLoc.X = mem[mem[inc].pm[i]].AltLoc.X + mem[mem[mem[inc].pm[i]].pm[i2]].Location.X - (mem[mem[inc].pm[i]].Location.X - mem[inc].Location.X);
                            mem[mem[mem[inc].pm[i]].pm[i2]].AltLoc.Y = mem[mem[inc].pm[i]].AltLoc.Y + mem[mem[mem[inc].pm[i]].pm[i2]].Location.Y - (mem[mem[inc].pm[i]].Location.Y - mem[inc].Location.Y);
                        }
                    }
                    Recurse2(pnt, mem[inc].pm[i]);
                }
            }
        }
        /// <summary>
        /// Places pnts.Length finished subterms, read from finish[inc] onward, at their offsets and
        /// moves their subtrees with them. It returns their mem indices in the same order, which
        /// become the new parent's pm.
        /// </summary>
        private int[] Recurse(Point[] pnts, int inc)
        {
            int[] result;
            int[] arraypm = new int[pnts.Length];
            for (int i = 0; i < pnts.Length; i++)
            {
                // Priority links the finish entry to the mem entry to move.
                arraypm[i] = finish[inc + i].Priority;
                mem[arraypm[i]].Location.X += pnts[i].X;
                mem[arraypm[i]].Location.Y += pnts[i].Y;
                if (mem[arraypm[i]].pm != null && mem[arraypm[i]].pm.Length > 0) // Modify positions of children.
                {
                    // Duplication is pushed down to the children here, so Recurse2 finds the flag
                    // on them when it shifts the subtree.
                    if (mem[arraypm[i]].Duplicate)
                    {
                        for (int i2 = 0; i2 < mem[arraypm[i]].pm.Length; i2++)
                        {
                            mem[mem[arraypm[i]].pm[i2]].Duplicate = true;
                            mem[mem[arraypm[i]].pm[i2]].AltLoc.X += mem[mem[arraypm[i]].pm[i2]].Location.X + mem[arraypm[i]].AltLoc.X;
                            mem[mem[arraypm[i]].pm[i2]].AltLoc.Y += mem[mem[arraypm[i]].pm[i2]].Location.Y + mem[arraypm[i]].AltLoc.Y;
                        }
                    }
                    Recurse2(pnts[i], arraypm[i]); // Add it's children to the asking location.
                }
            }
            result = arraypm;
            return result;
        }
        /// <summary>
        /// DrawWizard memorizes into Memory at position <i>i</i> by resizing the element at <i>this.finish</i>.
        /// </summary>
        /// <param name="pageWidth">Width of the term.</param>
        /// <param name="pageHeight">Height of the term.</param>
        /// <param name="pnts">Offsets of the children.</param>
        /// <param name="i">Index of the term.</param>
        /// <param name="center">For vertical specification.</param>
        /// <param name="pntsAlter">Alternative positions for duplicated terms.</param>
        public void DrawWizard(int pageWidth, int pageHeight, Point[] pnts, int i, int center, Point[] pntsAlter)
        {
            // For each non-empty point, marks one of the l mem entries just before i as duplicated
            // and gives it that alternative position; with i 7 and l 2, these are mem[5] and
            // mem[6]. This runs before Recurse so the flags are already set when they spread to
            // children.
            for (int i2 = 0, l = pntsAlter.Length; i2 < l; i2++)
            {
                if (pntsAlter[i2] != Point.Empty)
                {
                    mem[i - l + i2].Duplicate = true;
                    mem[i - l + i2].AltLoc = pntsAlter[i2];
                }
            }
            // The parent is placed at (0,0); its children's indices come from the top pnts.Length
            // entries of the finish stack, which start at finishNum minus pnts.Length.
            mem[i] = new DrawMemory(terms[i].Text, terms[i].Type, new Point(0, 0), new Size(pageWidth, pageHeight), Recurse(pnts, finishNum - pnts.Length), center);
            // The parent takes over the slot of its first child, so the stack now holds the whole
            // subtree in one entry.
            finish[finishNum - pnts.Length].Priority = i;
            finish[finishNum - pnts.Length].Center = center;
            finish[finishNum - pnts.Length].Size = new Size(pageWidth, pageHeight);
            // Pops the children and pushes the parent: with finishNum 5 and two children, the
            // children sit at finish[3] and finish[4], the parent goes to finish[3], and finishNum
            // becomes 4. A leaf with no offsets is written at finish[finishNum] and raises the
            // count by one.
            finishNum -= pnts.Length - 1;
        }
        /// <summary>
        /// DrawWizard memorizes into Memory at position <i>i</i> by resizing the element at <i>this.finish</i>.
        /// </summary>
        /// <param name="pageWidth">Width of the term.</param>
        /// <param name="pageHeight">Height of the term.</param>
        /// <param name="pnts">Offsets of the children.</param>
        /// <param name="i">Index of the term.</param>
        /// <param name="center">For vertical specification.</param>
        public void DrawWizard(int pageWidth, int pageHeight, Point[] pnts, int i, int center)
        {
            // Same stack step as the other overload, without marking any entry as duplicated.
            mem[i] = new DrawMemory(terms[i].Text, terms[i].Type, new Point(0, 0), new Size(pageWidth, pageHeight), Recurse(pnts, finishNum - pnts.Length), center);
            finish[finishNum - pnts.Length].Priority = i;
            finish[finishNum - pnts.Length].Center = center;
            finish[finishNum - pnts.Length].Size = new Size(pageWidth, pageHeight);
            finishNum -= pnts.Length - 1;

        }
        /// <summary>
        /// Gets the array of Terms which are selected.
        /// </summary>
        /// <returns>Array of Term class, which are selected.</returns>
        internal Term[] GetSelectedItems()
        {
            // Both ends must be set; the sel value of -1 that UnReInit uses means nothing is
            // selected and gives null.
            if (sel[0] > -1 && sel[1] > -1)
            {
                return GetItemsRange(sel[0], sel[1]);
            }
            return null;
        }
        /// <summary>
        /// Get the array of Terms from the given index.
        /// </summary>
        /// <param name="start">Index of terms[] from which the elements to be get.</param>
        /// <param name="end">Index of terms[] to where the elements to be get.</param>
        /// <returns>Array of Term class, got from the given index.</returns>
        private Term[] GetItemsRange(int start, int end)
        {
            // Returns null only when both bounds are -1; otherwise the range is inclusive, so
            // start 2 and end 4 give three terms.
            if (start == -1 && end == -1)
            {
                return null;
            }
            else
            {
                Term[] result = new Term[end - start + 1];
                int incStart = start;
                int incResult = 0;
                while (incStart <= end)
                {
                    // The result shares the Term objects with terms; TermsIndexOf builds new ones
                    // instead.
                    result[incResult] = this.terms[incStart];
                    incStart++;
                    incResult++;
                }
                return result;
            }
        }
        /// <summary>
        /// Check for occurence of terms, values variable of present terms.
        /// </summary>
        /// <param name="value">Array of variables which values depent on present terms.</param>
        /// <returns>True: If the variable is present.</returns>
        private bool CalculationNeeder(string[] value)
        {
            // Returns true as soon as any term's Text equals any given name; an empty name list
            // gives false.
            int j = 0;
            for (int i = 0; i < value.Length; i++)
            {
                j = this.terms.Length - 1;
                while (j >= 0)
                {
                    if (this.terms[j].Text == value[i])
                    {
                        return true;
                    }
                    j--;
                }
            }
            return false;
        }
        /// <summary>
        /// Converts the terms to their standard string and parses it back. If the count or any
        /// element compared with != differs, the caller's array is replaced by the parsed one and
        /// true is returned.
        /// </summary>
        internal static bool CheckForError(ref Term[] terms)
        {
            Term[] filtered = Converter.ToTermsStandard(Converter.ToStringStandard(terms));
            bool result = filtered.Length != terms.Length;
            if (!result)
            {
                for (int m = terms.Length - 1; m >= 0; m--)
                {
                    if (terms[m] != filtered[m])
                    {
                        result = true;
                        break;
                    }
                }
            }
            if (result) terms = filtered;
            return result;
        }
        
        public override void UndoRedoManager(string referer)
        {
            // Terms are normalized before comparison, so a snapshot never stores a form that would
            // be rewritten right away.
            if (CheckForError(ref terms)) RePainter();

            if (this.UnReDoPoint >= 0)
            {
                // Changes to the shared properties take priority and are recorded as a plain
                // common step under the caller's referer.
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
                // Against a math snapshot, a push happens only if evaluate, optimize, the term
                // count, or some term's Text, Type or ChildCount differ; the checks run in that
                // order, and the first match sets the referer.
                if (this.UnReDO[this.UnReDoPoint] is UnReDO_MathMemory)
                {
                    bool condition = false;
                    if (this.evaluate != ((UnReDO_MathMemory)this.UnReDO[this.UnReDoPoint]).evaluate)
                    {
                        this.referer = "evaluate";
                        condition = true;
                    }
                    else if (this.optimize != ((UnReDO_MathMemory)this.UnReDO[this.UnReDoPoint]).optimize)
                    {
                        this.referer = "optimize";
                        condition = true;
                    }
                    else
                    {
                        if (this.terms.Length != ((UnReDO_MathMemory)this.UnReDO[this.UnReDoPoint]).value.Length)
                        {
                            this.referer = "terms";
                            condition = true;
                        }
                        else
                        {
                            for (int i = this.terms.Length - 1; i >= 0; i--)
                            {
                                if (this.terms[i].Text != ((UnReDO_MathMemory)this.UnReDO[this.UnReDoPoint]).value[i].Text ||
                                    this.terms[i].Type != ((UnReDO_MathMemory)this.UnReDO[this.UnReDoPoint]).value[i].Type ||
                                    this.terms[i].ChildCount != ((UnReDO_MathMemory)this.UnReDO[this.UnReDoPoint]).value[i].ChildCount)
                                {
                                    this.referer = "terms";
                                    condition = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (!condition) return;
                }
            }
            // A single "#" term is the empty placeholder from UnReInit and is never recorded as a
            // math snapshot.
            if (this.terms.Length == 1 && this.terms[0].Text == "#") return;
            // With no record yet, the first snapshot is always labelled "terms".
            if (this.UnReDoPoint == -1) this.referer = "terms";
            UnReDoPush(new UnReDO_MathMemory(this.terms, this.sel, this.watch, this.evaluate, this.optimize));
        }
        /// <summary>
        /// Restores a new terms array built term by term from the snapshot, plus the first two sel
        /// and watch entries and both options. ActiveStateChanger(false) then recalculates and
        /// clamps the indices to the restored terms before the base class applies the shared
        /// properties.
        /// </summary>
        protected override void UnReDoAccept(UnReDO_Common unReDo_Common)
        {
            if (unReDo_Common is UnReDO_MathMemory)
            {
                UnReDO_MathMemory unReDo_Control = (UnReDO_MathMemory)unReDo_Common;
                this.terms = new Term[unReDo_Control.value.Length];
                int i = this.terms.Length - 1;
                while (i >= 0)
                {
                    this.terms[i] = new Term(unReDo_Control.value[i]);
                    i--;
                }
                i = 1;
                while (i >= 0)
                {
                    this.sel[i] = unReDo_Control.sel[i];
                    i--;
                }
                i = 1;
                while (i >= 0)
                {
                    this.watch[i] = unReDo_Control.watch[i];
                    i--;
                }
                this.evaluate = unReDo_Control.evaluate;
                this.optimize = unReDo_Control.optimize;
                ActiveStateChanger(false);
            }
            base.UnReDoAccept(unReDo_Common);
        }

        public override void UnReInit()
        {
            // Resets to the "#" placeholder, a cursor of 0 and 0, and a selection of -1 and -1.
            this.terms = new Term[] { new Term("#", TermType.Text, 0) };
            this.watch = new int[2];
            this.sel = new int[] { -1, -1 };
            base.UnReInit();
        }
        /// <summary>
        /// InDate acts like a switch if it is true in means value is defined, else it
        /// sholud be updated and redraw continous.
        /// </summary>
        /// <param name="value">True, if the value is defined from terms, else false.</param>
        private void ActiveStateChanger(bool value)
        {
            // Does nothing when InDate already has the requested value. Switching to false lays
            // out again, runs the calculation unless the type is Ending, and clamps the cursor and
            // selection to the current terms. In either direction, error and values are cleared.
            if (this.InDate != value)
            {
                if (!value)
                {
                    PrePainter();
                    CalculateType ctype = GetCalculateType();
                    if (ctype != CalculateType.Ending)
                    {
                        SaveUnits();
                        // CalculationSpliter gives the terms up to an equals sign, so only that
                        // part is passed to Action.
                        this.Action(CalculationSpliter(), null, ctype);
                    }
                    // This triggers when watch[0] is equal to or greater than the length, so the
                    // cursor is moved back onto an existing term before it is used below.
                    if (this.terms.Length <= watch[0])
                    {
                        // With five terms and watch[0] 7, the cursor goes to 3; with a single term
                        // it goes to 0.
                        if (this.terms.Length >= 2)
                        {
                            watch[0] = this.terms.Length - 2;
                        }
                        else
                        {
                            watch[0] = this.terms.Length - 1;
                        }
                    }
                    if (this.terms[watch[0]].Type != TermType.Punctuator)
                    {
                        int l = 0; // Its length
                        l = this.terms[watch[0]].Text.Length;
                        int m;
                        if (this.terms[watch[0]].Type == TermType.Punctuator)
                        {
                            m = 0;
                        }
                        else
                        {
                            m = 1;
                        }
                        // Inside this branch m is always 1, so a text "12" keeps watch[1] at 1 but
                        // resets 3 to -1.
                        if (l - m < watch[1])
                        {
                            watch[1] = -1;
                        }
                    }

                    // A selection end past the array clears the whole selection rather than
                    // trimming it.
                    if (sel[0] >= this.terms.Length || sel[1] >= this.terms.Length)
                    {
                        sel[0] = -1;
                        sel[1] = -1;
                    }
                }
                this.error = -1;
                this.values = null;
                this.InDate = value; // Calculation is over now.
            }
        }
        /// <summary>
        /// Marks the content as out of date, which also recalculates, then lays out and repaints.
        /// </summary>
        internal void SetChanged()
        {
            ActiveStateChanger(false);
            PrePainter(); // Draw the selection
            RePainter();
        }
        private Term[] CalculationSpliter()
        {
            // The layout in mem is built on demand because the search below reads it.
            if (this.mem == null)
            {
                PrePainter();
            }
            int result = 0;
            // Looks for the first mem entry whose Text is "=" or "—"; mem indices match terms
            // indices because DrawWizard fills mem[i] from terms[i].
            while (result < this.mem.Length && this.mem[result].Text != "=" && this.mem[result].Text != "—")
            {
                result++;
            }
            // When found, the first child of that entry marks the last term returned: if pm[0] is
            // 4, terms 0 to 4 come back. When not found, all terms up to mem.Length - 1 are
            // returned.
            return TermsIndexOf(0, (result < this.mem.Length) ? this.mem[result].pm[0] : this.mem.Length - 1);
        }
        private Term[] TermsIndexOf(int start, int end)
        {
            // The range is inclusive and each element is a new Term built from the original.
            Term[] result = new Term[end - start + 1];
            int incStart = start;
            int incResult = 0;
            while (incStart <= end)
            {
                result[incResult] = new Term(this.terms[incStart]);
                incStart++;
                incResult++;
            }
            return result;
        }

        public override CommonControl Clone()
        {
            return new MathControl(this);
        }
        public override string ToString()
        {
            // Non-empty terms print in their standard string form.
            if (terms != null && terms.Length > 0) return Converter.ToStringStandard(terms);
            return base.ToString();
        }
    }
}
