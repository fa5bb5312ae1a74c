/*
 * Mouse handling for an expression editor whose content is a flat array of terms, where a function
 * term comes after its operands and, for matrix-like functions, the row and column counts are its
 * last two operands. A mouse-down records the caret position in watch and may start a selection, a
 * double-click selection or a resize of a Mat, Sys or Line block. Mouse-move then either extends
 * sel or rebuilds terms with a new block size, and mouse-up records a single undo step for a
 * finished resize. The resize state (changeDimention, changeDimentionSource, lastCheck) is valid
 * only between a mouse-down and the following mouse-up.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Windows.Forms;
using TalviMex.Manager;
using TalviMex.Math;

namespace TalviMex.Control
{
    public partial class MathControl : CommonControl
    {
        #region variables
        TalviMex.Manager.Term[] terms;
        TalviMex.Manager.Term[] units;
        TalviMex.Manager.Term[] changeDimentionSource;
        /// <summary>
        /// X and Y hold the mouse-down point, so a drag can be ignored until it leaves a small dead
        /// zone around it.
        /// </summary>
        int X;
        int Y;
        int LC;
        /// <summary>
        /// Index in terms of the function term being resized, or -1 when no resize drag is active.
        /// </summary>
        int changeDimention;
        bool isClicked = false;
        bool evaluate = true;
        bool inEvaluation = false;
        OptimizationType optimize = GlobalParams.DefinitionOptimization;
        System.Windows.Forms.Timer inEvaluationTimer;

        /// <summary>
        /// Pointer position at which the last resize step was applied; further steps are measured
        /// from here.
        /// </summary>
        System.Drawing.Point lastCheck;

        System.Drawing.Pen greenPen;

        System.Drawing.Graphics g;

        public MathControl.DrawInfo[] finish;
        public MathControl.DrawMemory[] mem;
        public TalviMex.Manager.Term ActiveTerm;
        public bool bracket;
        public bool rename = false;
        public System.Drawing.Point bracketPnt1;
        public System.Drawing.Point bracketPnt2;
        /// <summary>
        /// Caret location as returned by MousePlace, with the term index in slot 0; -1 there means
        /// no term is active.
        /// </summary>
        public int[] watch;
        /// <summary>
        /// Selected term range as lowest and highest index; -1 in both slots means nothing is
        /// selected.
        /// </summary>
        public int[] sel;
        public int Inc;
        public int curLineClr;
        public int curFontClr;
        public int finishNum;
        public int error;
        public Definition[] values;
        public List<AssemblyInfo> dependences;
        public List<int> termsToRename;
        public FractionsType fraction_type;
        #endregion variables

        #region properties

        public TalviMex.Manager.Term[] Terms
        {
            get { return terms; }
            set { terms = value; }
        }
        public TalviMex.Manager.Term[] Units
        {
            get { return units; }
            set { units = value; }
        }

        public override string ErrorText
        {
            get { return base.ErrorText; }
            set
            {
                // A cleared error text also resets the error index to -1, so no term stays marked
                // as faulty.
                if (value == "" || value == null)
                {
                    error = -1;
                }
                base.ErrorText = value;
            }
        }
        public override bool Focused
        {
            get { return base.Focused; }
            set
            {
                // Any change of focus, whether gained or lost, drops the active term and ends
                // renaming.
                if (ActiveTerm != Term.Empty)
                {
                    ActiveTerm = TalviMex.Manager.Term.Empty ;
                }

                if (rename)
                {
                    StopRename();
                }

                base.Focused = value;
            }
        }

        /// <summary>
        /// Whether to perform evaluation of the results
        /// </summary>
        public bool Evaluate
        {
            get { return evaluate; }
            set
            {
                if (evaluate != value)
                {
                    evaluate = value;
                    // Cached results are discarded so the next paint does not show values computed
                    // under the old setting.
                    values = null;
                    RePainter();
                    UndoRedoManager("evaluate");
                }
            }
        }

        /// <summary>
        /// Until what stage to optimize the expressions
        /// </summary>
        public OptimizationType Optimize
        {
            get { return optimize; }
            set
            {
                if (optimize != value)
                {
                    optimize = value;
                    UndoRedoManager("optimize");
                }
            }
        }

        public bool InEvaluation
        {
            // The control shows as evaluating once the timer has set the flag, so an evaluation
            // shorter than the timer's delay draws no frame (and leaves none behind).
            get { return inEvaluation; }
            set
            {
                // Setting true only arms the timer; the flag itself is not raised here.
                if (value)
                {
                    inEvaluationTimer.Enabled = true;
                }
                else
                {
                    inEvaluationTimer.Enabled = false;
                    // Repaints only when the evaluation frame was actually shown.
                    if (inEvaluation)
                    {
                        inEvaluation = false;
                        RePainter();
                    }
                }
            }
        }
        #endregion properties

        #region constructors
        public MathControl()
        {
            // A new control starts with a single "#" placeholder operand as both its expression
            // and its units.
            terms = new Term[] { new Term("#", TermType.Operand, 0) };
            units = new Term[] { new Term("#", TermType.Operand, 0) };
            Init();
        }
        public MathControl(MathControl value) : base (value)
        {
            evaluate = value.Evaluate;
            optimize = value.Optimize;
            // Builds a new Term from each source term, so edits to this control's arrays do not
            // touch the source control's arrays.
            terms = new Term[value.terms.Length];
            for (int i = terms.Length - 1; i >= 0; i--)
            {
                terms[i] = new Term(value.terms[i]);
            }
            units = new Term[value.units.Length];
            for (int i = units.Length - 1; i >= 0; i--)
            {
                units[i] = new Term(value.units[i]);
            }
            Init();
        }
        #endregion constructors

        #region methods

        internal void SaveUnits()
        {
            int j = 0;
            // Units are taken only when the expression ends with the two-operand "@" operator;
            // otherwise the current units stay.
            if (terms[terms.Length - 1] == new Term("@", TermType.Operator, 2))
            {
                units = Expression.Localizer(terms, terms.Length - 1, ref j, 1)[0];
            }
        }
        /// <summary>
        /// Rebuilds the resized block from changeDimentionSource, copying the cell terms row by row
        /// and padding new cells with "#". For example, going from 2x2 to 3x2 copies cells 0 to 3
        /// unchanged, adds two "#" cells for the new row, then appends "3", "2" and the function
        /// term with 3*2+2 = 8 operands. The result is null when the stored counts cannot be read
        /// as integers.
        /// </summary>
        private Term[] ChangeFunctionDimentions(int rowsResult, int colsResult)
        {
            int rowsSource = -1;
            int colsSource = -1;
            try
            {
                // The row and column counts are the two terms just before the function term; a
                // parse failure leaves them at -1.
                rowsSource = Convert.ToInt32(changeDimentionSource[changeDimentionSource.Length - 3].Text);
                colsSource = Convert.ToInt32(changeDimentionSource[changeDimentionSource.Length - 2].Text);
            }
            catch { }

            if (rowsSource > -1 && colsSource > -1)
            {
                System.Collections.Generic.List<TalviMex.Manager.Term> result = new System.Collections.Generic.List<TalviMex.Manager.Term>();
                Term[][] source = Expression.Localizer(changeDimentionSource, changeDimentionSource.Length - 1);

                for (int i = 0; i < rowsResult; i++)
                {
                    for (int j = 0; j < colsResult; j++)
                    {
                        if (i < rowsSource && j < colsSource)
                        {
                            // Cells are stored row-major, so source cell (i, j) is group
                            // i*colsSource+j of the localized operands.
                            for (int k = 0, l = source[i * colsSource + j].Length; k < l; k++)
                            {
                                result.Add(new Term(source[i * colsSource + j][k]));
                            }
                        }
                        else
                        {
                            result.Add(new Term("#", TalviMex.Manager.TermType.Operand, 0));
                        }
                    }
                }
                result.Add(new Term(rowsResult.ToString(), TermType.Operand, 0));
                result.Add(new Term(colsResult.ToString(), TermType.Operand, 0));
                result.Add(new Term(changeDimentionSource[changeDimentionSource.Length - 1].Text, TermType.Function, rowsResult * colsResult + 2));

                return result.ToArray();
            }
            return null;
        }
        internal void StartRename()
        {
            // Renaming needs a caret on an existing term.
            if (watch[0] == -1 || watch[0] >= terms.Length)
            {
                return;
            }

            // The flag is set before the scan, so an early return at "@" still leaves renaming on
            // with the indices gathered so far.
            rename = true;
            termsToRename = new List<int>();

            for (int i = 0, l = GetSideElementsLight().Length; i < l; i++)
            {
                // Scanning stops at the units separator, so only occurrences in the expression
                // part are collected.
                if (terms[i].Text == "@")
                {
                    return;
                }
                // Collects every index whose term equals the one under the caret, including the
                // caret's own index.
                if (terms[watch[0]] == terms[i])
                {
                    termsToRename.Add(i);
                }
            }
        }

        internal void StopRename()
        {
            rename = false;
            termsToRename = new List<int>();
        }
        #endregion methods

        #region event overrides
        public override void OnMouseDown(MouseEventArgs e)
        {
            StopRename();

            bool forceRefresh = false;
            // An existing selection forces a repaint at the end, because it is cleared just below.
            if (sel[0] != -1 || sel[1] != -1)
            {
                forceRefresh = true;
            }

            isClicked = true;
            sel[0] = -1;
            sel[1] = -1;

            X = e.X;
            Y = e.Y;

            int[] location = MousePlace(e);

            if (location[0] > -1 && mem[location[0]].Type == TermType.Function)
            {
                // A resize starts only inside the bottom-right corner of the block (six scaled
                // pixels on each side) and only when the block is not on the right side of an
                // equation.
                if ((mem[location[0]].Text == Function.Mat || mem[location[0]].Text == Function.Sys || mem[location[0]].Text == Function.Line) && e.X <= mem[location[0]].Location.X + mem[location[0]].Size.Width && e.X >= mem[location[0]].Location.X + mem[location[0]].Size.Width - GlobalParams.ScreenFactorAccept(6) && e.Y <= mem[location[0]].Location.Y + mem[location[0]].Size.Height && e.Y >= mem[location[0]].Location.Y + mem[location[0]].Size.Height - GlobalParams.ScreenFactorAccept(6) && GetEquationSide(location[0]) != EquationSide.RightSide)
                {
                    lastCheck = new Point(e.X, e.Y);

                    changeDimention = location[0];

                    // The block's terms, from its first operand to the function term, are kept as
                    // the fixed source for every resize step of this drag.
                    changeDimentionSource = GetItemsRange(FirstElement(changeDimention), changeDimention);
                }
                else
                {
                    changeDimention = -1;
                    changeDimentionSource = null;
                }
            }
            else
            {
                changeDimention = -1;
                changeDimentionSource = null;
            }

            // The timer left enabled by the previous press marks a double-click when this press
            // lands on the same caret location; the pressed term then becomes the selection.
            if (dblclick.Enabled && watch[0] >= 0 && location[0] == watch[0] && location[1] == watch[1])
            {
                forceRefresh = true;
                dblclick.Enabled = false;
                sel = new int[] { location[0], location[0] };
                Selecter();
            }
            dblclick.Enabled = true;

            // Repaints only when something visible changed: a new caret location, newly gained
            // focus, or a cleared or newly made selection.
            if (watch[0] != location[0] || watch[1] != location[1] || !base.Focused || forceRefresh)
            {
                base.Focused = true;
                watch = location;
                RePainter();
            }
        }

        public override void OnMouseUp(MouseEventArgs e)
        {
            isClicked = false;
            if (changeDimention != -1)
            {
                // The whole drag becomes one undo step, recorded on release rather than at each
                // intermediate size.
                UndoRedoManager("changedimention");
                changeDimention = -1;
                changeDimentionSource = null;
            }
        }

        public override CursorType GetCursorType(MouseEventArgs e)
        {
            if (mem == null)
            {
                // The layout cache is built on demand, so the hit test below always has boxes to
                // test.
                PrePainter();
            }

            for (int i = 0; i < mem.Length; i++)
            {
                if (mem[i].Location.X < e.X && mem[i].Location.X + mem[i].Size.Width > e.X && mem[i].Location.Y < e.Y && mem[i].Location.Y + mem[i].Size.Height > e.Y)
                {
                    if (mem[i].Type == TermType.Operand)
                    {
                        return CursorType.Text;
                    }
                    else if (mem[i].Type == TermType.Function)
                    {
                        // Inside a named function, the area of its name text gets a text cursor
                        // like an operand.
                        if (mem[i].IsCommonFunction && mem[i].FunctionTextBounds.Contains(e.X - mem[i].Location.X, e.Y - mem[i].Location.Y))
                        {
                            return CursorType.Text;
                        }
                        else if (watch[0] == i)
                        {
                            // The resize cursor is offered only on the active block, using the
                            // same corner zone and right-side rule as OnMouseDown.
                            if ((mem[i].Text == Function.Mat || mem[i].Text == Function.Line || mem[i].Text == Function.Sys) && e.X >= mem[i].Location.X + mem[i].Size.Width - GlobalParams.ScreenFactorAccept(6) && e.Y > mem[i].Location.Y + mem[i].Size.Height - GlobalParams.ScreenFactorAccept(6) && GetEquationSide(i) != EquationSide.RightSide)
                            {
                                return CursorType.SizeNWSE;
                            }
                        }
                    }
                }
            }
            return CursorType.Arrow;
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            if (isClicked)
            {
                if (changeDimention > -1)
                {
                    int i = 0;
                    int j = 0;
                    // A throwaway 1x1 bitmap supplies a Graphics object for measuring one "#"
                    // glyph as the size of a cell step.
                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(new System.Drawing.Bitmap(1, 1)))
                    {
                        System.Drawing.SizeF et = g.MeasureString("#", Font);
                        // The size changes only after the pointer has moved more than one glyph
                        // cell from lastCheck on either axis.
                        if (e.X > lastCheck.X + (int)et.Width + 1 || e.X < lastCheck.X - (int)et.Width - 1 || e.Y > lastCheck.Y + (int)et.Height + 1 || e.Y < lastCheck.Y - (int)et.Height - 1)
                        {
                            // Integer division gives whole cell steps, for example a glyph 14
                            // pixels high and a drag 31 pixels down gives 31/15 = 2 extra rows;
                            // upward or leftward drags give negative steps.
                            i = (e.Y - lastCheck.Y) / ((int)et.Height + 1);
                            j = (e.X - lastCheck.X) / ((int)et.Width + 1);
                        }
                        else
                        {
                            return;
                        }
                    }

                    int first = FirstElement(changeDimention);

                    int rowsSource = -1;
                    int colsSource = -1;
                    int rowsResult = -1;
                    int colsResult = -1;
                    Term[] source = GetItemsRange(first, changeDimention);
                    try
                    {
                        rowsSource = Convert.ToInt32(source[source.Length - 3].Text);
                        colsSource = Convert.ToInt32(source[source.Length - 2].Text);
                    }
                    catch
                    {
                    }
                    rowsResult = rowsSource + i;
                    colsResult = colsSource + j;
                    // Only Mat gains columns; Sys and Line always keep a single column.
                    if (source[source.Length - 1].Text != Function.Mat)
                    {
                        colsResult = 1;
                    }
                    // Sizes below 1x1 are refused, and so are blocks whose counts could not be
                    // read.
                    if (rowsSource > -1 && colsSource > -1 && rowsResult > 0 && colsResult > 0)
                    {
                        Term[] result = ChangeFunctionDimentions(rowsResult, colsResult);
                        // The new array is the terms before the block, then the rebuilt block,
                        // then everything after the old function term.
                        Term[] newTerms = new Term[terms.Length - source.Length + result.Length];
                        int a = 0;
                        int b = 0;
                        for (; a < first; a++)
                        {
                            newTerms[a] = terms[a];
                        }

                        for (; b < result.Length; b++)
                        {
                            newTerms[a] = result[b];
                            a++;
                        }
                        b = changeDimention + 1;
                        for (; b < terms.Length; b++)
                        {
                            newTerms[a] = terms[b];
                            a++;
                        }

                        terms = newTerms;
                        PrePainter();
                        // The function term moves to the end of the rebuilt block, so the drag
                        // index and the caret follow it.
                        changeDimention = first + result.Length - 1;
                        watch = new int[] { changeDimention, watch[1] };
                        // lastCheck resets only on an axis whose size changed, so leftover
                        // movement on the other axis still counts toward its next step.
                        lastCheck = new Point(colsSource != colsResult ? e.X : lastCheck.X, rowsSource != rowsResult ? e.Y : lastCheck.Y);
                        ActiveStateChanger(false);
                        RePainter();
                    }
                }
                else if (watch[0] < terms.Length && watch[0] != -1)
                {
                    // Selection starts only after the pointer leaves a two-pixel dead zone around
                    // the press point.
                    if (e.X < X - 2 || e.X > X + 2 || e.Y < Y - 2 || e.Y > Y + 2)
                    {
                        int[] check = new int[] { sel[0], sel[1] };
                        int i = MousePlace(e)[0];
                        if (i >= 0 && i < terms.Length)
                        {
                            // The selection is kept ordered, with the lower index first, whichever
                            // way the drag goes.
                            if (watch[0] > i)
                            {
                                sel[0] = i;
                                sel[1] = watch[0];
                            }
                            else
                            {
                                sel[0] = watch[0];
                                sel[1] = i;
                            }
                            Selecter();
                            // Repaints only when the drag changed the selected range.
                            if (sel[0] != check[0] || sel[1] != check[1])
                            {
                                RePainter();
                            }
                        }
                    }
                }
            }
        }
        #endregion event overrides
    }
}
