/*
 * Edits a math expression held as a flat array of EquImage tokens in postfix order: each operator,
 * parenthesis or function follows its operands and gives their count in ChildCount, and "#" marks
 * an empty slot. Typed keys reach InsertManager through Action(string), which moves the caret,
 * changes the selection, deletes or inserts by building a new array, then records undo and calls
 * PrePainter and RePainter. The caret is kept in watch and the selection in sel. The layout array
 * mem shares token indices with image. An expression ending in "=" or "—" is an equation whose
 * right side Action fills with a result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NuLib;
using torronex;

namespace BelreRex
{
    public partial class MathControl : CommonControl
    {
        /// <summary>
        /// Tokens in postfix order, so a subtree always ends with its root and starts at
        /// FirstElement(root). For a+b*c the array is a, b, c, *, +. Edits replace the whole array
        /// rather than resizing it, so any reference to an old array goes stale after an edit.
        /// </summary>
        EquImage[] image;
        /// <summary>
        /// Tokens of the Mat, Line or Sys function being resized by dragging. The last entry is the
        /// function and the two before it hold its row and column counts. OnMouseUp sets it back to
        /// null.
        /// </summary>
        EquImage[] changeDimentionSource;
        /// <summary>
        /// Layout records indexed like image. pm holds the indices of a token's children in order,
        /// and Location, Size and AlterLoc are used for hit-testing and drawing. Members that read
        /// it call PrePainter first when it is null.
        /// </summary>
        DrawMemory[] mem;
        /// <summary>
        /// Recurse reads finish[inc + i].Priority as an index into mem, so each entry names the
        /// layout record it moves.
        /// </summary>
        VisEqu[] finish;
        int finishNum;
        int X;
        int Y;
        int a;
        int b;
        int c;
        int LC;
        /// <summary>
        /// Index state of a drag-resize, with -1 meaning no resize is in progress. OnMouseUp checks
        /// it to record a single undo step once the drag ends.
        /// </summary>
        int changeDimention;
        bool isClicked;
        bool bracket;
        bool evaluate;
        bool inEvaluation;
        /// <summary>
        /// Caret: [0] is the token index and [1] the position inside that token. On an operand, [1]
        /// is the index of the character the caret follows, with -1 meaning before the first
        /// character. On any other token, 0 means after the token and -1 before its subtree.
        /// </summary>
        public int[] watch;
        /// <summary>
        /// Selection as an inclusive token range with -1 in both slots when empty. Selecter orders
        /// it so sel[0] &lt;= sel[1] and widens it to whole subtrees.
        /// </summary>
        public int[] sel;
        Point HLS;
        Point HLE;
        Point VLS;
        Point VLE;
        Point lastCheck;
        Point s1;
        Point s2;
        Pen greenPen;
        /// <summary>
        /// Graphics built over a 1x1 bitmap in MousePlace, used only to measure text widths for
        /// caret placement.
        /// </summary>
        Graphics g;
        /// <summary>
        /// Error marker, with -1 meaning no error. It is reset when ErrorText is cleared, after a
        /// paste and on every edit-state change.
        /// </summary>
        public int error;
        /// <summary>
        /// Cached parameters, set to null whenever evaluation is toggled or the edit state changes,
        /// so they are rebuilt for the current expression.
        /// </summary>
        public ParamWizard values;
        public FractionType fraction_type;
        /// <summary>
        /// Delays the visible in-evaluation state: setting InEvaluation only arms it, and the flag
        /// is raised when it ticks. Evaluations that end before the tick never repaint as in
        /// evaluation.
        /// </summary>
        Timer inEvaluationTimer;

        /// <summary>
        /// Starts with a single empty placeholder and evaluation switched on.
        /// </summary>
        public MathControl()
        {
            evaluate = true;
            image = new EquImage[1];
            image[0] = new EquImage("#", EquType.Operand, 0);
            Init();
        }
        /// <summary>
        /// Deep-copies every token through the EquImage copy constructor so the two controls never
        /// share token objects. The backward loop order does not matter.
        /// </summary>
        public MathControl(MathControl value)
            : base((CommonControl)value)
        {
            evaluate = value.Evaluate;
            image = new EquImage[value.image.Length];
            for (int i = image.Length - 1; i >= 0; i--)
                image[i] = new EquImage(value.image[i]);
            Init();
        }
        /// <summary>
        /// Returns and replaces the live array itself, with no copy, layout refresh or undo entry.
        /// Callers that set it, such as Action(EquImage[]), must call PrePainter afterwards.
        /// </summary>
        public EquImage[] IMG
        {
            get { return image; }
            set { image = value; }
        }
        public override string ErrorText
        {
            get { return base.ErrorText; }
            // Both null and "" count as clearing the error, and only then is error reset to -1. A
            // non-empty text leaves error as it was.
            set
            {
                if (value == "" || value == null)
                    error = -1;
                base.ErrorText = value;
            }
        }
        public bool Evaluate
        {
            get { return evaluate; }
            // Acts only on a real change: it drops the cached values, repaints and records an undo
            // step. UndoRedoManager compares evaluate, so a toggle alone is enough to produce a
            // new undo entry.
            set
            {
                if (evaluate != value)
                {
                    evaluate = value;
                    values = null;
                    RePainter();
                    UndoRedoManager();
                }
            }
        }
        public bool InEvaluation
        {
            // Reports true as soon as the timer is armed, so callers see the state at once even
            // though painting waits for the tick.
            get { return inEvaluation || inEvaluationTimer.Enabled; }
            // Setting false stops a pending tick and repaints only if the flag had already become
            // visible, so a cancelled evaluation causes no extra repaint.
            set
            {
                if (value)
                    inEvaluationTimer.Enabled = true;
                else
                {
                    inEvaluationTimer.Enabled = false;
                    if (inEvaluation)
                    {
                        inEvaluation = false;
                        RePainter();
                    }
                }
            }
        }
        /// <summary>
        /// Builds the token list of the resized Mat, Line or Sys function from
        /// changeDimentionSource. If the old row or column text does not parse, rows or cols stays
        /// -1, the catch swallows the exception and null is returned. Cells are row-major, so cell
        /// (r, c) is argument r * cols + c. Example: 2x2 to 3x2 copies arguments 0 to 3, adds two
        /// "#" cells for row 2, then "3", "2" and the function with ChildCount 3 * 2 + 2 = 8.
        /// </summary>
        EquImage[] ChangeFunctionDimentions(int rowsResult, int colsResult)
        {
            int rows = -1, cols = -1;
            try
            {
                rows = Convert.ToInt32(
                    changeDimentionSource[changeDimentionSource.Length - 3].Text);
                cols = Convert.ToInt32(
                    changeDimentionSource[changeDimentionSource.Length - 2].Text);
            }
            catch { }
            if (rows > -1 && cols > -1)
            {
                Collection<EquImage> value = new Collection<EquImage>();
                // Splits the function at the last index into its argument sub-expressions, one
                // array per argument in argument order. The cells come first and the two size
                // operands last.
                OPZAlg[] localized = OPZAlg
                    .Localizer(changeDimentionSource,
                    changeDimentionSource.Length - 1);
                // Cells inside the old bounds get fresh copies of their tokens. Cells outside them
                // get "#", so growing adds empty cells and shrinking drops the cells beyond the
                // new size.
                for (int r = 0; r < rowsResult; r++)
                    for (int c = 0; c < colsResult; c++)
                        if (r < rows && c < cols)
                            for (int co = 0, i = localized[r * cols + c].arr.Length;
                                co < i; co++)
                                value.Add(
                                    new EquImage(localized[r * cols + c].arr[co]));
                        else
                            value.Add(new EquImage("#", EquType.Operand, 0));
                // The size operands and the function token must come last, because in postfix
                // order a function follows all of its arguments.
                value.Add(new EquImage(rowsResult.ToString(), EquType.Operand, 0));
                value.Add(new EquImage(colsResult.ToString(), EquType.Operand, 0));
                value.Add(new EquImage(changeDimentionSource[changeDimentionSource
                    .Length - 1].Text, EquType.Function,
                    rowsResult * colsResult + 2));
                return value.ToArray();
            }
            else
                return null;
        }
        /// <summary>
        /// Ends a click. If a resize drag was running, one undo step is recorded for the whole drag
        /// and the resize state is cleared.
        /// </summary>
        public override void OnMouseUp(MouseEventArgs e)
        {
            isClicked = false;
            if (changeDimention != -1)
            {
                UndoRedoManager();
                changeDimention = -1;
                changeDimentionSource = null;
            }
        }
        /// <summary>
        /// Hit-tests the layout boxes in index order, with every edge excluded. An operand gives a
        /// text cursor. The caret's own Mat, Line or Sys function gives a diagonal resize cursor
        /// when the pointer is in its lower-right corner, six scaled units on each side, and the
        /// function is not on the right side of an equation. Any other hit lets the scan go on, so
        /// a later enclosing box can still decide.
        /// </summary>
        public override CursorType GetCursorType(MouseEventArgs e)
        {
            if (mem == null)
                PrePainter();
            for (int i = 0; i < mem.Length; i++)
            {
                if (mem[i].Location.X < e.X
                    && mem[i].Location.X + mem[i].Size.Width > e.X
                    && mem[i].Location.Y < e.Y
                    && mem[i].Location.Y + mem[i].Size.Height > e.Y)
                {
                    if (mem[i].Type == EquType.Operand)
                        return CursorType.Text;
                    if (mem[i].Type == EquType.Function && watch[0] == i)
                    {
                        // The right side of an equation is the part Action fills with a computed
                        // result, so it never offers the resize handle.
                        if (((mem[i].Text == Function.Mat || mem[i].Text == Function.Line
                            || mem[i].Text == Function.Sys)
                            && e.X >= mem[i].Location.X + mem[i].Size.Width
                                - LangSelection.ScreenFactor(6)
                            && e.Y > mem[i].Location.Y + mem[i].Size.Height
                                - LangSelection.ScreenFactor(6))
                            && GetEquationSide(i) != EquationSide.RightSide)
                            return CursorType.SizeNWSE;
                    }
                }
            }
            return CursorType.Arrow;
        }
        /// <summary>
        /// Each drawing helper places its shape relative to the token's layout box, offset by the
        /// clip origin. If the token is marked Duplicate, the same shape is drawn again at AlterLoc
        /// with brush[0] or pen[0].
        /// </summary>
        void CustomFillRectangle(PaintEventArgs e, int brushNo, int x1, int y1, int x2, int y2, int memNo)
        {
            e.Graphics.FillRectangle(brush[brushNo],
                e.ClipRectangle.X + mem[memNo].Location.X + x1,
                e.ClipRectangle.Y + mem[memNo].Location.Y + y1, x2, y2);
            if (mem[memNo].Duplicate)
                e.Graphics.FillRectangle(brush[0],
                    e.ClipRectangle.X + mem[memNo].AlterLoc.X + x1,
                    e.ClipRectangle.Y + mem[memNo].AlterLoc.Y + y1, x2, y2);
        }
        void CustomDrawRectangle(PaintEventArgs e, int penNo, int x1, int y1, int x2, int y2, int memNo)
        {
            e.Graphics.DrawRectangle(pen[penNo],
                e.ClipRectangle.X + mem[memNo].Location.X + x1,
                e.ClipRectangle.Y + mem[memNo].Location.Y + y1, x2, y2);
            if (mem[memNo].Duplicate)
                e.Graphics.DrawRectangle(pen[0],
                    e.ClipRectangle.X + mem[memNo].AlterLoc.X + x1,
                    e.ClipRectangle.Y + mem[memNo].AlterLoc.Y + y1, x2, y2);
        }
        void CustomDrawEllipse(PaintEventArgs e, int penNo, int x1, int y1, int x2, int y2, int memNo)
        {
            e.Graphics.DrawEllipse(pen[penNo],
                e.ClipRectangle.X + mem[memNo].Location.X + x1,
                e.ClipRectangle.Y + mem[memNo].Location.Y + y1, x2, y2);
            if (mem[memNo].Duplicate)
                e.Graphics.DrawEllipse(pen[0],
                    e.ClipRectangle.X + mem[memNo].AlterLoc.X + x1,
                    e.ClipRectangle.Y + mem[memNo].AlterLoc.Y + y1, x2, y2);
        }
        void CustomStringDrawing(PaintEventArgs e, string text, int brushNo,
            int x1, int y1, int memNo)
        {
            e.Graphics.DrawString(text, Font, brush[brushNo],
                 e.ClipRectangle.X + mem[memNo].Location.X + x1,
                 e.ClipRectangle.Y + mem[memNo].Location.Y + y1);
            if (mem[memNo].Duplicate)
                e.Graphics.DrawString(text, Font, brush[0],
                    e.ClipRectangle.X + mem[memNo].AlterLoc.X + x1,
                    e.ClipRectangle.Y + mem[memNo].AlterLoc.Y + y1);
        }
        /// <summary>
        /// Unlike the other helpers, it adds no clip origin itself. It passes box-relative end
        /// points, and for duplicates the AlterLoc-relative points, to the overload that takes a
        /// Pen.
        /// </summary>
        void CustomLineDrawing(PaintEventArgs e, int penNo, int x1, int y1, int x2, int y2, int memNo)
        {
            CustomLineDrawing(e, pen[penNo],
                mem[memNo].Location.X + x1, mem[memNo].Location.Y + y1, mem[memNo].Location.X + x2, mem[memNo].Location.Y + y2);
            if (mem[memNo].Duplicate)
                CustomLineDrawing(e, pen[0],
                    mem[memNo].AlterLoc.X + x1, mem[memNo].AlterLoc.Y + y1, mem[memNo].AlterLoc.X + x2, mem[memNo].AlterLoc.Y + y2);
        }
        /// <summary>
        /// One-shot: it disables itself first, then raises the flag and repaints only if the flag
        /// was not already up.
        /// </summary>
        void inEvaluatioTimer_Tick(object sender, EventArgs e)
        {
            inEvaluationTimer.Enabled = false;
            if (!inEvaluation)
            {
                inEvaluation = true;
                RePainter();
            }
        }
        /// <summary>
        /// LeftSide is -1, NoSide 0 and RightSide 1.
        /// </summary>
        public enum EquationSide { LeftSide = -1, NoSide, RightSide }
        /// <summary>
        /// Sides exist only when the last token, the root, is "=" or "—". Any index before the
        /// first token of the right operand's subtree is left. Example: a, b, +, 5, = has pm[1]
        /// pointing at 3, so indices 0 to 2 are left and 3 onwards, including the "=" itself, are
        /// right.
        /// </summary>
        public EquationSide GetEquationSide(int index)
        {
            if (mem != null)
                if (mem[mem.Length - 1].Type == EquType.Relationship)
                    if (mem[mem.Length - 1].Text == "=" || mem[mem.Length - 1].Text == "—")
                        if (FirstElement(mem[mem.Length - 1].pm[1]) > index)
                            return EquationSide.LeftSide;
                        else
                            return EquationSide.RightSide;
            return EquationSide.NoSide;
        }
        /// <summary>
        /// With exactly one token selected and a root of "←", ":", "=" or "—", returns the tokens
        /// of whichever operand holds the selection, as given by Localizer. The first operand's
        /// token count is the boundary. In every other case, including Localizer not yielding two
        /// parts, the whole image is returned.
        /// </summary>
        public EquImage[] GetSideElements()
        {
            if (image != null && image[image.Length - 1].Type == EquType.Relationship
                && sel[0] != -1 && sel[0] == sel[1])
                if (image[image.Length - 1].Text == "←" || image[image.Length - 1].Text == ":"
                    || image[image.Length - 1].Text == "=" || image[image.Length - 1].Text == "—")
                {
                    OPZAlg[] localized = OPZAlg.Localizer(image, image.Length - 1);
                    if (localized != null && localized.Length == 2)
                        if (sel[0] < localized[0].arr.Length)
                            return localized[0].arr;
                        else
                            return localized[1].arr;
                }
            return image;
        }
        /// <summary>
        /// Widens the selection until it covers whole subtrees. It first pulls in every descendant
        /// of each selected operator, then extends the end to any node whose subtree the selection
        /// enters from the left, and to any node with two or more children touched by the
        /// selection, then pulls in descendants again. Example: a, b, +, c, * with sel [0,1] ends
        /// as [0,2], so a+b is selected.
        /// </summary>
        void Selecter()
        {
            if (sel[0] != -1 && sel[1] != -1)
            {
                // Shift-selection can be dragged backwards, so the ends are swapped before any
                // index loop runs from sel[0] to sel[1].
                if (sel[0] > sel[1])
                {
                    int value = sel[1];
                    sel[1] = sel[0];
                    sel[0] = value;
                }
                for (int i = sel[0]; i <= sel[1]; i++)
                    if (mem[i].Type != EquType.Operand)
                        ChildSelecter(i);
                if (sel[0] != sel[1])
                {
                    // launchPad is where node i's subtree starts. A selection that begins before
                    // it and ends inside it would cut the subtree in two, so the end moves to i to
                    // take the whole node.
                    for (int i = sel[0]; i < mem.Length; i++)
                        if (mem[i].pm != null && mem[i].pm.Length > 0)
                        {
                            int launchPad = FirstElement(mem[i].pm[0]);
                            if (sel[1] < i && sel[1] >= launchPad && sel[0] < launchPad)
                                sel[1] = i;
                        }
                    // ParentSelecter is checked before sel[1] is updated, so in the a+b example
                    // node 2 qualifies while node 4 has only one selected child and is left out.
                    for (int i = sel[0]; i < mem.Length; i++)
                        if (ParentSelecter(i))
                            if (i > sel[1])
                                sel[1] = i;
                }
                // The second pass is needed because the end may now sit on an operator whose left
                // operands lie before sel[0].
                for (int i = sel[0]; i <= sel[1]; i++)
                    if (mem[i].Type != EquType.Operand)
                        ChildSelecter(i);
            }
        }
        /// <summary>
        /// Recurses down to leaves, meaning operands or childless tokens, and moves whichever
        /// selection end the leaf lies beyond. It does nothing when there is no selection.
        /// </summary>
        void ChildSelecter(int inc)
        {
            if (sel[0] < 0 || sel[1] < 0)
                return;
            if (mem[inc].Type != EquType.Operand && mem[inc].pm.Length > 0)
                for (int i = 0; i < mem[inc].pm.Length; i++)
                    ChildSelecter(mem[inc].pm[i]);
            else if (inc < sel[0])
                sel[0] = inc;
            else if (inc > sel[1])
                sel[1] = inc;
        }
        /// <summary>
        /// True when the token is a selected leaf, or when at least two of its children lead to
        /// selected tokens. A token with one child counts only by its own index, so a unary
        /// operator counts only when it is itself inside the range.
        /// </summary>
        bool ParentSelecter(int inc)
        {
            if (sel[0] < 0 || sel[1] < 0)
                return false;
            int counter = 0;
            if (mem[inc].pm != null && mem[inc].pm.Length > 1)
            {
                for (int i = 0; i < mem[inc].pm.Length; i++)
                {
                    if (ParentSelecter(mem[inc].pm[i]))
                        counter++;
                    if (counter == 2)
                        return true;
                }
            }
            else if (inc >= sel[0] && inc <= sel[1])
                return true;
            return false;
        }
        /// <summary>
        /// Follows first children down to the leftmost token of a subtree, which in postfix order
        /// is its lowest index. Example: in a, b, + the call on 2 returns 0.
        /// </summary>
        int FirstElement(int inc)
        {
            if (mem[inc].Type != EquType.Operand && mem[inc].pm.Length > 0)
                return FirstElement(mem[inc].pm[0]);
            else
                return inc;
        }
        /// <summary>
        /// Returns {token index, character index} for a mouse point. The token index is -1 when no
        /// box is hit and the character index is -1 when the pointer is near none of the
        /// characters. Only the first box hit counts, because of the locInfo[0] guard and the
        /// break.
        /// </summary>
        int[] MousePlace(MouseEventArgs e)
        {
            if (mem == null)
                PrePainter();
            g = Graphics.FromImage(new Bitmap(1, 1));
            int[] locInfo = new int[2] { -1, 0 };
            for (int i = 0; i < mem.Length; i++)
            {
                if (mem[i].Location.X < e.X && mem[i].Location.X + mem[i].Size.Width > e.X
                    && mem[i].Location.Y < e.Y && mem[i].Location.Y + mem[i].Size.Height > e.Y
                    && locInfo[0] == -1)
                {
                    locInfo[0] = i;
                    int j = 0;
                    string value = "";
                    bool controler = false;
                    for (j = 0; j < mem[i].Text.Length; j++)
                    {
                        value += mem[i].Text[j];
                        // For operands, character j matches when the pointer lies within half that
                        // character's width of the right edge of the first j + 1 characters, less
                        // 2, so the caret lands after character j. If "1" and "12" measure 8 and
                        // 16 and each character is 8 wide, j = 0 covers offsets 2 to 10 and j = 1
                        // covers 10 to 18.
                        float size = g.MeasureString(value, Font).Width,
                            width = g.MeasureString(mem[i].Text[j].ToString(), Font).Width / 2f;
                        // Operators and functions are one target: the window is the box width
                        // centred on its right edge, so only the box's right half matches.
                        if (mem[i].Type != EquType.Operand)
                        {
                            size = mem[i].Size.Width;
                            width = mem[i].Size.Width / 2;
                        }
                        if (e.X > mem[i].Location.X + size - width - 2 && e.X < mem[i].Location.X + size + width - 2)
                        {
                            locInfo[1] = j;
                            controler = true;
                            break;
                        }
                    }
                    if (!controler)
                        locInfo[1] = -1;
                    break;
                }
            }
            return locInfo;
        }
        /// <summary>
        /// Collapses a selection: the caret goes to the selection's last token, at its end for an
        /// operand or after it for any other token, and the selection is cleared. A last token
        /// beyond mem falls back to token 0.
        /// </summary>
        void IMEndPoint()
        {
            if (sel[0] != -1 && sel[1] != -1)
            {
                watch[0] = sel[1];
                if (watch[0] >= mem.Length)
                    watch[0] = 0;
                watch[1] = mem[watch[0]].Type != EquType.Operand ? 0 : mem[watch[0]].Text.Length - 1;
                sel[0] = sel[1] = -1;
            }
        }
        /// <summary>
        /// Finds the token that consumes value. Walking forward, j counts pending operands: each
        /// operand adds one, and each other token uses ChildCount of them and produces one. The
        /// first token that drops j to zero is the parent. Example: in a, b, +, c, * it returns 2
        /// for 0 and 4 for 2. The root, with no parent, returns itself.
        /// </summary>
        protected int FindParent(int value)
        {
            int i = value + 1, j = 0;
            for (; i < image.Length; i++)
            {
                if (image[i].Type != EquType.Operand)
                    j -= image[i].ChildCount - 1;
                else
                    j++;
                if (j <= 0)
                    return i;
            }
            return value;
        }
        /// <summary>
        /// Decides where a binary operator attaches by climbing from value. The caret moves up
        /// while the parent is a relationship of priority at most 8 whose priority is not below the
        /// new operator's, and value is that parent's last child. Climbing stops at the root, at a
        /// parenthesis or function parent, or when the rule fails. The caret in watch is updated on
        /// the way.
        /// </summary>
        protected int FindParent2(int value, EquImage insert)
        {
            int parent = FindParent(value);
            if (parent == value || mem[parent].Type == EquType.Operand
                || mem[parent].Type == EquType.Parenthesis || mem[parent].Type == EquType.Function)
            {
                if (mem[value].Type == EquType.Function)
                    watch[1] = 0;
                watch[0] = value;
                return value;
            }
            else if (Conversion.Priority(insert.Text) <= Conversion.Priority(mem[parent].Text)
                && Conversion.Priority(mem[parent].Text) <= 8
                && mem[parent].pm[mem[parent].pm.Length - 1] == value)
            {
                watch[0] = parent;
                watch[1] = 0;
                return FindParent2(parent, insert);
            }
            return value;
        }
        /// <summary>
        /// Handles one key or token string. Navigation and deletion keys return early. Everything
        /// else builds imageTemp, or rewrites image directly for superscripts, separators and sized
        /// matrices, and then splices imageTemp in around the caret according to its kind. Callers
        /// are expected to rebuild mem with PrePainter between calls, because many steps read mem
        /// with image indices.
        /// </summary>
        protected void InsertManager(string value)
        {
            // Nothing happens when the caret is out of range or the key is empty, ")", "{" or "}".
            if (watch[0] < 0 || watch[0] >= image.Length || value == "" || value == ")" || value == "{" || value == "}") return;
            if (value == ":") value = "←";
            EquImage empty = new EquImage("#", EquType.Operand, 0);
            // Enter, "=" and "—" do not insert anything: they ask for a calculation of the
            // matching kind, record undo and return.
            if (value == "\r" || value == "=" || value == "—")
            {
                CalculateType type = CalculateType.Numeric;
                if (value == "—") type = CalculateType.Symbolic;
                else if (value == "\r") type = CalculateType.Ending;
                NeedToCalculate(type, null);
                UndoRedoManager();
                return;
            }
            else if (value == "\\") value = Function.Sqrt + "(";
            else if (value == "[") value = Function.El + "(";
            else if (value == "]") value = Function.Line + "(";

            #region Movements
            // Left-type keys. CLEFT jumps to the start of the operand, SLEFT extends the
            // selection, and a plain Left with a selection only collapses it to its start.
            if (value == "LEFT" || value == "CLEFT" || value == "SLEFT" || value == "UP")
            {
                if (value == "SLEFT")
                {
                    if (sel[0] == -1 || sel[1] == -1)
                    {
                        sel[0] = watch[0];
                        sel[1] = watch[0];
                        Selecter();
                    }
                }
                else if (sel[0] != -1)
                {
                    if (watch[0] < sel[0])
                        watch[0] = sel[0];
                    watch[1] = -1;
                    sel[0] = sel[1] = -1;
                    return;
                }
                // The caret is inside or after the token. On an operand it moves back one
                // character. On another token it moves to the end of its last child and keeps
                // stepping to lower indices past the size operands within two places before a Mat,
                // Sys or Line, which are skipped.
                if (watch[1] > -1)
                {
                    if (image[watch[0]].Type == EquType.Operand)
                    {
                        if (value == "CLEFT")
                            watch[1] = -1;
                        else
                            watch[1] -= 1;
                    }
                    else
                        for (int i = mem[watch[0]].pm[mem[watch[0]].pm.Length - 1]; i >= 0; i--)
                        {
                            int parent = FindParent(i);
                            if (parent - i <= 2 && (image[parent].Text == Function.Mat
                                || image[parent].Text == Function.Sys
                                || image[parent].Text == Function.Line))
                                continue;
                            watch[0] = i;
                            if (image[watch[0]].Type == EquType.Operand)
                                watch[1] = image[watch[0]].Text.Length - 1;
                            else
                                watch[1] = 0;
                            break;
                        }
                    // After the move, shift-selection anchors sel[0] at the new caret, lets
                    // Selecter widen it, and then clamps the caret to the start of the selection.
                    if (value == "SLEFT")
                    {
                        sel[0] = watch[0];
                        Selecter();
                        if (sel[0] > watch[0])
                            watch[0] = sel[0];
                        watch[1] = -1;
                    }
                    return;
                }
                else
                {
                    // The caret is before the token. When the token's subtree starts where its
                    // parent's subtree starts, it is the leftmost child, so Left climbs to the
                    // parent instead of leaving the parent.
                    int startIndex = watch[0];
                    if (image[watch[0]].Type != EquType.Operand)
                    {
                        if (FirstElement(FindParent(watch[0])) == FirstElement(watch[0]))
                        {
                            watch[0] = FindParent(watch[0]);
                            if (value == "SLEFT")
                            {
                                sel[0] = watch[0];
                                Selecter();
                                if (sel[0] > watch[0])
                                    watch[0] = sel[0];
                                watch[1] = -1;
                            }
                            return;
                        }
                        else
                            startIndex = FirstElement(watch[0]);
                    }
                    else if (FirstElement(FindParent(watch[0])) == watch[0])
                    {
                        watch[0] = FindParent(watch[0]);
                        watch[1] = -1;
                        if (value == "SLEFT")
                        {
                            sel[0] = watch[0];
                            Selecter();
                            if (sel[0] > watch[0])
                                watch[0] = sel[0];
                            watch[1] = -1;
                        }
                        return;
                    }
                    // Otherwise the caret steps to the token just before the subtree's first
                    // token, at its end.
                    if (startIndex > -1)
                    {
                        watch[0] = startIndex - 1;
                        if (image[watch[0]].Type == EquType.Operand)
                            watch[1] = image[watch[0]].Text.Length - 1;
                        else
                            watch[1] = 0;
                    }
                    if (value == "SLEFT")
                    {
                        sel[0] = watch[0];
                        Selecter();
                        if (sel[0] > watch[0])
                            watch[0] = sel[0];
                        watch[1] = -1;
                    }
                    return;
                }
            }
            else if (value == "RIGHT" || value == "CRIGHT" || value == "SRIGHT" || value == "DOWN")
            {
                // Right-type keys. CRIGHT jumps to the operand's end, SRIGHT extends the
                // selection, and a plain Right with a selection only collapses it to its end.
                if (value == "SRIGHT")
                {
                    if (sel[0] == -1 || sel[1] == -1)
                    {
                        sel[0] = watch[0];
                        sel[1] = watch[0];
                        Selecter();
                    }
                }
                else if (sel[1] != -1)
                {
                    watch[0] = sel[1];
                    if (image[watch[0]].Type == EquType.Operand)
                        watch[1] = image[watch[0]].Text.Length - 1;
                    else
                        watch[1] = 0;
                    sel[0] = sel[1] = -1;
                    return;
                }
                int startIndex = watch[0];
                // Inside an operand and not at its last character, the caret advances one
                // character, or all the way to the end for CRIGHT.
                if (watch[1] < image[watch[0]].Text.Length - 1)
                    if (image[watch[0]].Type == EquType.Operand)
                    {
                        if (value == "CRIGHT")
                            watch[1] = image[watch[0]].Text.Length - 1;
                        else
                            watch[1] += 1;
                        return;
                    }
                    else if (watch[1] != 0)
                    {
                        startIndex = FirstElement(watch[0]);
                        for (int i = watch[0] - 1; i >= 0; i--)
                            if (startIndex == FirstElement(i))
                            {
                                watch[0] = i;
                                return;
                            }
                    }
                // Otherwise the caret leaves this subtree, using the parent of startIndex to
                // decide where it lands.
                if (startIndex + 1 < image.Length)
                {
                    int parent = FindParent(startIndex);
                    // When the next token is the parent itself, or only a Mat, Sys or Line size
                    // operand lies between, the caret goes after the parent, since size operands
                    // are never caret stops.
                    if (parent - (startIndex + 1) == 0 || (parent - (startIndex + 1) <= 2 && (image[parent].Text == Function.Mat || image[parent].Text == Function.Sys || image[parent].Text == Function.Line)))
                    {
                        watch[0] = parent;
                        watch[1] = 0;
                    }
                    else
                    {
                        watch[1] = -1;
                        // Otherwise the caret goes before the largest subtree that starts at the
                        // next token: i scans down from the parent, so the first match is the
                        // outermost one.
                        for (int i = parent; i >= startIndex + 1; i--)
                        {
                            if (startIndex + 1 == FirstElement(FindParent(i)))
                            {
                                watch[0] = FindParent(i);
                                if (value == "SRIGHT")
                                {
                                    sel[1] = watch[0];
                                    Selecter();
                                    if (sel[1] < watch[0])
                                        watch[0] = sel[1];
                                    if (image[watch[0]].Type == EquType.Operand)
                                        watch[1] = image[watch[0]].Text.Length - 1;
                                    else
                                        watch[1] = 0;
                                }
                                return;
                            }
                        }
                        watch[0] = startIndex + 1;
                    }
                }
                if (value == "SRIGHT")
                {
                    sel[1] = watch[0];
                    Selecter();
                    if (sel[1] < watch[0])
                        watch[0] = sel[1];
                    if (image[watch[0]].Type == EquType.Operand)
                        watch[1] = image[watch[0]].Text.Length - 1;
                    else
                        watch[1] = 0;
                }
                return;
            }
            else if (value == " ")
            {
                // Space clears the selection and jumps to the next relationship, function or
                // parenthesis after the caret, wrapping to 0 at the end of the array.
                sel[0] = sel[1] = -1;
                if (watch[0] + 1 >= image.Length)
                    watch[0] = 0;
                if (watch[1] > 0)
                    watch[1] = 0;
                for (int j = watch[0] + 1; j < image.Length; j++)
                    if (image[j].Type == EquType.Relationship || image[j].Type == EquType.Function || image[j].Type == EquType.Parenthesis)
                    {
                        watch[0] = j;
                        break;
                    }
                return;
            }
            #endregion Movements
            #region Deletion
            else if (value == "DELETE")
            {
                // DELETE acts only on a selection. One token is blanked to "#" in place. A range
                // is replaced by one placeholder, so the length drops by sel[1] - sel[0]: five
                // tokens with sel [0,2] become "#" followed by the old tokens 3 and 4.
                if (sel[0] != -1 && sel[1] != -1)
                {
                    if (sel[0] == sel[1])
                    {
                        image[sel[0]].Text = "#";
                        watch[1] = 0;
                    }
                    else if (sel[0] != sel[1])
                    {
                        EquImage[] tmp = new EquImage[image.Length - (sel[1] - sel[0])];
                        int i = 0;
                        for (; i < sel[0]; i++)
                            tmp[i] = image[i];
                        watch[0] = i;
                        watch[1] = 0;
                        tmp[i++] = empty;
                        int j = sel[1] + 1;
                        while (i < tmp.Length)
                        {
                            tmp[i] = image[j];
                            i++;
                            j++;
                        }
                        image = tmp;
                    }
                    sel[0] = sel[1] = -1;
                    ActiveStateChanger(false);
                }
                return;
            }
            else if (value == "\b" || value == "BACK")
            {
                // Backspace with a selection works like DELETE.
                if (sel[0] != -1 && sel[1] != -1)
                {
                    if (sel[0] == sel[1])
                    {
                        image[sel[0]].Text = "#";
                        watch[1] = 0;
                    }
                    else if (sel[0] != sel[1])
                    {
                        EquImage[] tmp = new EquImage[image.Length - (sel[1] - sel[0])];
                        int i = 0;
                        for (; i < sel[0]; i++)
                            tmp[i] = image[i];
                        watch[0] = i;
                        watch[1] = 0;
                        tmp[i++] = empty;
                        int j = sel[1] + 1;
                        while (i < tmp.Length)
                        {
                            tmp[i] = image[j];
                            i++;
                            j++;
                        }
                        image = tmp;
                    }
                    sel[0] = sel[1] = -1;
                    ActiveStateChanger(false);
                }
                else if (watch[1] == -1)
                {
                    // The caret is before a token, so the first enclosing structure ahead of it is
                    // searched for. A binary relationship whose right operand starts at or before
                    // the caret is handled first; otherwise a non-operand whose subtree starts at
                    // or before the caret gets selected, so the next backspace removes it.
                    for (int i = watch[0] + 1; i < image.Length; i++)
                    {
                        if (image[i].Type == EquType.Relationship &&
                            image[i].ChildCount == 2 && watch[0] <= i &&
                            watch[0] >= FirstElement(mem[i].pm[1]))
                        {
                            // The first backspace only turns the operator into "$". Backspacing
                            // again acts on the "$".
                            if (image[i].Text != "$")
                                image[i].Text = "$";
                            else if (FirstElement(mem[i].pm[0]) == i - 2)
                            {
                                EquImage[] tmp = new EquImage[image.Length - 2];
                                int j = 0;
                                for (; j < mem[i].pm[0]; j++)
                                    tmp[j] = image[j];
                                watch[0] = j;
                                string xyz = (image[watch[0]].Text != "#" ? image[watch[0]].Text : "") + (image[watch[0] + 1].Text != "#" ? image[watch[0] + 1].Text : "");
                                tmp[j++] = xyz == "" ? empty : new EquImage(xyz, EquType.Operand, 0);
                                watch[1] = tmp[j - 1].Text.Length - 1;
                                for (; j < tmp.Length; j++)
                                    tmp[j] = image[j + 2];
                                image = tmp;
                            }
                            else if (image[watch[0]].Text == "#")
                            {
                                EquImage[] tmp = new EquImage[image.Length - 2];
                                int j = 0;
                                for (; j < watch[0]; j++)
                                    tmp[j] = image[j];
                                watch[0] = j - 1;
                                if (tmp[watch[0]].Type == EquType.Operand)
                                    watch[1] = tmp[watch[0]].Text.Length - 1;
                                else
                                    watch[1] = 0;
                                for (; j < tmp.Length; j++)
                                    tmp[j] = image[j + 2];
                                image = tmp;
                            }
                            break;
                        }
                        else if (image[i].Type != EquType.Operand && FirstElement(i) <= watch[0])
                        {
                            sel[0] = FirstElement(i);
                            sel[1] = i;
                            break;
                        }
                    }
                    ActiveStateChanger(false);
                }
                else if (image[watch[0]].Type == EquType.Operand)
                {
                    // Removes the character before the caret. A one-character operand becomes "#"
                    // instead of empty text. Example: "123" with the caret after "2" becomes "13"
                    // with the caret after "1".
                    if (watch[1] > -1)
                    {
                        if (image[watch[0]].Text.Length == 1)
                            image[watch[0]].Text = "#";
                        else
                            image[watch[0]].Text = image[watch[0]].Text.Remove(watch[1], 1);
                        watch[1] -= 1;
                    }
                    ActiveStateChanger(false);
                }
                else if (watch[1] == 0)
                {
                    // The caret is after an operator or function: its whole subtree becomes the
                    // selection, so the next backspace deletes it.
                    sel[0] = FirstElement(watch[0]);
                    sel[1] = watch[0];
                }
                return;
            }
            #endregion Deletion

            #region Appendage
            EquImage imageTemp = null;
            // Operands are taken to be any value not matched by the branches above.
            if (value == "(")
                imageTemp = new EquImage("(", EquType.Parenthesis, 1);
            else if (Conversion.Priority(value) <= 11
                && value != LangSelection.fun.ToString())
                imageTemp = new EquImage(value, EquType.Relationship,
                    (((value != "!" && value != "~"
                    && ((watch[1] != -1 && image[watch[0]].Text != "#")
                    || (value != "+" && value != "-" && value != "%" && value != "±")))
                    || (sel[0] != -1 || sel[1] != -1)) ? 2 : 1));
            else if (value.StartsWith("^") && value != "^")
            {
                // Superscript text such as "^2" adds its exponent after the caret token as an
                // operand and a binary "^", with a unary "-" between them for a negative exponent.
                // When the caret is on an operator, a "(" first wraps the subtree that operator
                // closes, so a, b, +, "^2" becomes a, b, +, (, 2, ^. The caret moves onto the new
                // "^".
                IMEndPoint();
                string sup = value.TrimStart(new char[] { '^' });
                if (sup.StartsWith("-"))
                {
                    sup = sup.TrimStart(new char[] { '-' });
                    if (image[watch[0]].Type == EquType.Relationship)
                    {
                        EquImage[] tmp = new EquImage[image.Length + 4];
                        int i = 0;
                        for (; i <= watch[0]; i++)
                            tmp[i] = image[i];
                        tmp[i++] = new EquImage("(", EquType.Parenthesis, 1);
                        tmp[i++] = new EquImage(sup, EquType.Operand, 0);
                        tmp[i++] = new EquImage("-", EquType.Relationship, 1);
                        tmp[i++] = new EquImage("^", EquType.Relationship, 2);
                        for (; i < tmp.Length; i++)
                            tmp[i] = image[i - 4];
                        watch[0] += 4;
                        watch[1] = 0;
                        image = tmp;
                    }
                    else
                    {
                        EquImage[] tmp = new EquImage[image.Length + 3];
                        int i = 0;
                        for (; i <= watch[0]; i++)
                            tmp[i] = image[i];
                        tmp[i++] = new EquImage(sup, EquType.Operand, 0);
                        tmp[i++] = new EquImage("-", EquType.Relationship, 1);
                        tmp[i++] = new EquImage("^", EquType.Relationship, 2);
                        for (; i < tmp.Length; i++)
                            tmp[i] = image[i - 3];
                        watch[0] += 3;
                        watch[1] = 0;
                        image = tmp;
                    }
                }
                else if (image[watch[0]].Type == EquType.Relationship)
                {
                    EquImage[] tmp = new EquImage[image.Length + 3];
                    int i = 0;
                    for (; i <= watch[0]; i++)
                        tmp[i] = image[i];
                    tmp[i++] = new EquImage("(", EquType.Parenthesis, 1);
                    tmp[i++] = new EquImage(sup, EquType.Operand, 0);
                    tmp[i++] = new EquImage("^", EquType.Relationship, 2);
                    for (; i < tmp.Length; i++)
                        tmp[i] = image[i - 3];
                    watch[0] += 3;
                    watch[1] = 0;
                    image = tmp;
                }
                else
                {
                    EquImage[] tmp = new EquImage[image.Length + 2];
                    int i = 0;
                    for (; i <= watch[0]; i++)
                        tmp[i] = image[i];
                    tmp[i++] = new EquImage(sup, EquType.Operand, 0);
                    tmp[i++] = new EquImage("^", EquType.Relationship, 2);
                    for (; i < tmp.Length; i++)
                        tmp[i] = image[i - 2];
                    watch[0] += 2;
                    watch[1] = 0;
                    image = tmp;
                }
            }
            else if (value == LangSelection.fun.ToString())
            {
                // The argument separator climbs from the caret to the nearest function ancestor,
                // raises its ChildCount and inserts a placeholder after the direct argument i. The
                // caret moves there unless the argument was empty. With no function ancestor the
                // loop stops at the root and nothing changes.
                for (int j, i = watch[0]; i != (j = FindParent(i)); i = j)
                    if (image[j].Type == EquType.Function)
                    {
                        image[j].ChildCount++;
                        EquImage[] tmp = new EquImage[image.Length + 1];
                        int i1 = 0;
                        for (; i1 <= i; i1++)
                            tmp[i1] = image[i1];
                        tmp[i1++] = empty;
                        for (; i1 < tmp.Length; i1++)
                            tmp[i1] = image[i1 - 1];
                        image = tmp;
                        if (image[i].Text != "#")
                        {
                            watch[0] = i + 1;
                            watch[1] = 0;
                        }
                        break;
                    }
            }
            else if (value != "(" && value.EndsWith("("))
            {
                // A name followed by "(" becomes a function token whose argument count comes from
                // this table, with 1 as the default. The counts for Mat, Sys and Line include the
                // two size operands: Mat's 6 is 2x2 cells plus 2, and Sys and Line's 4 is 2 cells
                // plus 2.
                int childCount = 1;
                string text = value.TrimEnd(new char[] { '(' });
                if (text == Function.El || text == Function.WFile || text == Function.Mod
                    || text == Function.Nthroot || text == Function.While
                    || text == Function.Log || text == Function.Perc
                    || text == Function.Col || text == Function.Row
                    || text == Function.Diff || text == Function.Xy2pol
                    || text == Function.Pol2xy || text == Function.Round
                    || text == Function.Solve
                    || text == Function.Range)
                    childCount = 2;
                else if (text == Function.Lim || text == Function.For
                    || text == Function.Alg || text == Function.Minor
                    || text == Function.Vminor || text == Function.If)
                    childCount = 3;
                else if (text == Function.Sys || text == Function.Line || text == Function.Int
                    || text == Function.Sum || text == Function.Product)
                    childCount = 4;
                else if (text == Function.Submatrix)
                    childCount = 5;
                else if (text == Function.Mat)
                    childCount = 6;
                imageTemp = new EquImage(text, EquType.Function, childCount);
            }
            else if (value.StartsWith(Function.Mat + "(") && value.EndsWith(")"))
            {
                // A sized matrix such as Function.Mat followed by "(3;2)": the first split yields
                // "3" at index 1, the second yields "2" at index 1, giving 3 rows and 2 columns.
                int row = Convert.ToInt32(value.Split(new char[] { '(', ';', ',' })[1]),
                    col = Convert.ToInt32(value.Split(new char[] { ';', ',', ')' })[1]);
                // Before a unary operator, the new matrix becomes that operator's left operand.
                // The matrix tokens go in front of the operand's subtree, and the operator, now
                // moved by rows * cols + 3 places, is replaced by a binary copy. The caret goes to
                // the first new cell.
                if (watch[1] == -1 && image[watch[0]].Type == EquType.Relationship
                    && image[watch[0]].ChildCount == 1)
                {
                    int align = 0;
                    // align is set when the next token is a non-parenthesis with priority below 9.
                    // A "(" after the new binary operator then wraps it as one unit.
                    if (watch[0] + 1 < image.Length && image[watch[0]].Type ==
                        EquType.Relationship && Conversion.Priority(image[watch[0] + 1].Text) < 9
                        && image[watch[0] + 1].Type != EquType.Parenthesis)
                        align = 1;
                    EquImage[] tmp = new EquImage[image.Length + row * col + 3 + align];
                    int i = 0, j = 0, size = FirstElement(mem[watch[0]].pm[0]), last = size;
                    for (j = 0; j < size; j++)
                        tmp[i++] = image[j];
                    for (j = 0; j < row * col + 2; j++)
                        tmp[i++] = new EquImage(empty);
                    tmp[i - 2].Text = row.ToString();
                    tmp[i - 1].Text = col.ToString();
                    tmp[i++] = new EquImage(Function.Mat, EquType.Function, row * col + 2);
                    while (i <= watch[0] + 1 + row * col + 2)
                        tmp[i++] = image[size++];
                    tmp[watch[0] + 1 + row * col + 2] = new EquImage(image[watch[0]].Text,
                        EquType.Relationship, 2);
                    if (align != 0)
                        tmp[i++] = new EquImage("(", EquType.Parenthesis, 1);
                    for (; i < tmp.Length; i++)
                        tmp[i] = image[size++];
                    image = tmp;
                    watch[0] = last;
                    watch[1] = 0;
                }
                else
                {
                    // Otherwise the caret token becomes the first cell, followed by rows * cols -
                    // 1 placeholders, the two sizes and the function, so the array grows by rows *
                    // cols + 2.
                    EquImage[] tmp = new EquImage[image.Length + row * col + 2];
                    int i = 0;
                    for (; i <= watch[0]; i++)
                        tmp[i] = image[i];
                    for (int j = 1; j < row * col; j++)
                        tmp[i++] = empty;
                    tmp[i++] = new EquImage(row.ToString(), EquType.Operand, 0);
                    tmp[i++] = new EquImage(col.ToString(), EquType.Operand, 0);
                    tmp[i++] = new EquImage(Function.Mat, EquType.Function, row * col + 2);
                    for (; i < tmp.Length; i++)
                        tmp[i] = image[i - (row * col + 2)];
                    image = tmp;
                    watch[1] = 0;
                }
            }
            else
                imageTemp = new EquImage(value, EquType.Operand, 0);
            #endregion Appendage
            // Leaving the edit state here rebuilds mem, which the splicing below reads with image
            // indices.
            ActiveStateChanger(false);
            if (imageTemp == null || watch[0] < 0 || watch[0] >= image.Length)
                return;
            if (imageTemp.Type == EquType.Operand)
            {
                // A selection is first replaced by a placeholder through the backspace path, and
                // the operand is then typed into it.
                if (sel[0] != -1 && sel[1] != -1)
                    InsertManager("\b");
                if (image[watch[0]].Type == EquType.Operand)
                {
                    if (image[watch[0]].Text == "#")
                    {
                        image[watch[0]] = imageTemp;
                        watch[1] = imageTemp.Text.Length - 1;
                    }
                    else
                    {
                        // Typing a non-digit, or "i", into a number inserts an implicit product,
                        // but only when the caret is at the number's end: "2" then "x" gives 2, x,
                        // * with the caret on x. Anywhere else in the number the key does nothing.
                        // The decimal separator is excluded from this rule.
                        if (watch[1] != -1 && char.IsDigit(image[watch[0]].Text[0]))
                        {
                            if (!MathMethods.IsNumber(imageTemp.Text[0].ToString()) || imageTemp.Text[0] == 'i')
                            {
                                if (imageTemp.Text[0] != LangSelection.sep)
                                {
                                    EquImage[] tmp = new EquImage[image.Length + 2];
                                    int i = 0, k = 0;
                                    if (watch[1] == image[watch[0]].Text.Length - 1)
                                    {
                                        k = 0;
                                        while (i <= watch[0])
                                        {
                                            tmp[i] = image[k];
                                            i++;
                                            k++;
                                        }
                                        tmp[i++] = imageTemp;
                                        tmp[i++] = new EquImage("*", EquType.Relationship, 2);
                                        for (; i < tmp.Length; i++)
                                            tmp[i] = image[i - 2];
                                        image = tmp;
                                        watch[0] += 1;
                                        watch[1] = imageTemp.Text.Length - 1;
                                    }
                                    goto end;
                                }
                            }
                        }
                        // Otherwise the text goes in at the caret. The separator and fun
                        // characters go only into operands that start with a digit, and a second
                        // separator is refused.
                        if ((imageTemp.Text != LangSelection.sep.ToString()
                            && imageTemp.Text != LangSelection.fun.ToString())
                            || char.IsDigit(image[watch[0]].Text[0]))
                            if (imageTemp.Text != LangSelection.sep.ToString()
                            || image[watch[0]].Text.IndexOf(LangSelection.sep.ToString()) == -1)
                            {
                                image[watch[0]].Text = image[watch[0]].Text.Insert(watch[1] + 1, imageTemp.Text);
                                watch[1] += 1;
                            }
                    }
                end: ;
                }
                else if (image[watch[0]].Type == EquType.Relationship)
                {
                    // After a "/" or "^", the new operand is multiplied with it: "*" goes after
                    // the operand to multiply the whole fraction or power. Before it, the operand
                    // is put at the subtree start and "*" becomes the array's last token.
                    if ((image[watch[0]].Text == "/" || image[watch[0]].Text == "^"))
                    {
                        EquImage[] tmp = new EquImage[image.Length + 2];
                        int i = 0, j = 0;
                        if (watch[1] == 0)
                        {
                            j = 0;
                            while (i <= watch[0])
                            {
                                tmp[i] = image[j];
                                i++;
                                j++;
                            }
                            tmp[i++] = imageTemp;
                            tmp[i++] = new EquImage("*", EquType.Relationship, 2);
                            for (; i < tmp.Length; i++)
                                tmp[i] = image[i - 2];
                            image = tmp;
                            watch[0] += 1;
                            watch[1] = imageTemp.Text.Length - 1;
                        }
                        else if (watch[1] == -1)
                        {
                            int end = FirstElement(watch[0]);
                            watch[0] = end;
                            j = 0;
                            for (; j < end; j++)
                                tmp[i++] = image[j];
                            tmp[i++] = imageTemp;
                            while (i < tmp.Length - 1)
                                tmp[i++] = image[end++];
                            tmp[i++] = new EquImage("*", EquType.Relationship, 2);
                            image = tmp;
                            watch[1] = imageTemp.Text.Length - 1;
                        }
                    }
                    else if (image[watch[0]].ChildCount == 1 && watch[1] == -1)
                    {
                        int align = 0;
                        if (watch[0] + 1 < image.Length && image[watch[0]].Type ==
                            EquType.Relationship && Conversion.Priority(image[watch[0] + 1].Text) < 9
                            && image[watch[0] + 1].Type != EquType.Parenthesis)
                            align = 1;
                        EquImage[] tmp = new EquImage[image.Length + 1 + align];
                        int i = 0, j = 0, size = FirstElement(mem[watch[0]].pm[0]), last = size;
                        for (j = 0; j < size; j++)
                            tmp[i++] = image[j];
                        tmp[i++] = imageTemp;
                        while (i < watch[0] + 2)
                            tmp[i++] = image[size++];
                        tmp[watch[0] + 1] = new EquImage(image[watch[0]].Text,
                            EquType.Relationship, 2);
                        if (align != 0)
                            tmp[i++] = new EquImage("(", EquType.Parenthesis, 1);
                        for (; i < tmp.Length; i++)
                            tmp[i] = image[size++];
                        image = tmp;
                        watch[0] = last;
                        watch[1] = imageTemp.Text.Length - 1;
                    }
                }
            }
            else if (imageTemp.Type == EquType.Parenthesis)
            {
                // The local sel shadows the field, which is reached through this.sel.
                bool sel = false;
                if (this.sel[0] != -1 && this.sel[1] != -1)
                    sel = true;
                IMEndPoint();
                // "(" typed directly after a word turns the word into a function call in place of
                // its token. Mat gets a 3x3 default with 9 empty cells and sizes "3","3" (11 extra
                // tokens), Line and Sys get 2 cells with "2","1", and any other word gets one
                // empty argument. The caret stays on the first cell.
                if (!sel && image[watch[0]].Type == EquType.Operand
                    && image[watch[0]].Text != "#"
                    && watch[1] == image[watch[0]].Text.Length - 1)
                {
                    string text = image[watch[0]].Text;
                    if (text == Function.Mat)
                    {
                        EquImage[] tmp = new EquImage[image.Length + 11];
                        int i = 0;
                        for (; i < watch[0]; i++)
                            tmp[i] = image[i];
                        for (int j = 0; j < 9; j++)
                            tmp[i++] = empty;
                        tmp[i++] = new EquImage("3", EquType.Operand, 0);
                        tmp[i++] = new EquImage("3", EquType.Operand, 0);
                        tmp[i++] = new EquImage(text, EquType.Function, 11);
                        for (; i < tmp.Length; i++)
                            tmp[i] = image[i - 11];
                        image = tmp;
                        watch[1] = 0;
                    }
                    else if (text == Function.Line || text == Function.Sys)
                    {
                        EquImage[] tmp = new EquImage[image.Length + 4];
                        int i = 0;
                        for (; i < watch[0]; i++)
                            tmp[i] = image[i];
                        for (int j = 0; j < 2; j++)
                            tmp[i++] = empty;
                        tmp[i++] = new EquImage("2", EquType.Operand, 0);
                        tmp[i++] = new EquImage("1", EquType.Operand, 0);
                        tmp[i++] = new EquImage(text, EquType.Function, 4);
                        for (; i < tmp.Length; i++)
                            tmp[i] = image[i - 4];
                        image = tmp;
                        watch[1] = 0;
                    }
                    else
                    {
                        EquImage[] tmp = new EquImage[image.Length + 1];
                        int i = 0;
                        for (; i < watch[0]; i++)
                            tmp[i] = image[i];
                        tmp[i++] = empty;
                        tmp[i++] = new EquImage(text, EquType.Function, 1);
                        for (; i < tmp.Length; i++)
                            tmp[i] = image[i - 1];
                        image = tmp;
                        watch[1] = 0;
                    }
                }
                else
                {
                    // Otherwise a one-child "(" goes right after the caret token, which in postfix
                    // order parenthesises the subtree that ends there.
                    EquImage[] tmp = new EquImage[image.Length + 1];
                    int i = 0;
                    for (; i <= watch[0]; i++)
                        tmp[i] = image[i];
                    tmp[i++] = imageTemp;
                    for (; i < tmp.Length; i++)
                        tmp[i] = image[i - 1];
                    image = tmp;
                }
            }
            else if (imageTemp.Type == EquType.Function)
            {
                IMEndPoint();
                // Before a unary operator, the function becomes its left operand, as with matrices
                // above, with ChildCount empty arguments.
                if (watch[1] == -1 && image[watch[0]].Type == EquType.Relationship
                     && image[watch[0]].ChildCount == 1)
                {
                    int align = 0;
                    if (watch[0] + 1 < image.Length && image[watch[0]].Type ==
                            EquType.Relationship && Conversion.Priority(image[watch[0] + 1].Text) < 9
                            && image[watch[0] + 1].Type != EquType.Parenthesis)
                        align = 1;
                    EquImage[] tmp = new EquImage[image.Length + imageTemp.ChildCount + 1 + align];
                    int i = 0, j = 0, size = FirstElement(mem[watch[0]].pm[0]), last = size;
                    for (j = 0; j < size; j++)
                        tmp[i++] = image[j];
                    for (j = 0; j < imageTemp.ChildCount; j++)
                        tmp[i++] = new EquImage(empty);
                    if (imageTemp.Text == Function.Mat)
                    {
                        tmp[i - 2].Text = "2";
                        tmp[i - 1].Text = "2";
                    }
                    else if (imageTemp.Text == Function.Sys)
                    {
                        tmp[i - 2].Text = "2";
                        tmp[i - 1].Text = "1";
                    }
                    else if (imageTemp.Text == Function.Line)
                    {
                        tmp[i - 2].Text = "2";
                        tmp[i - 1].Text = "1";
                    }
                    tmp[i++] = imageTemp;
                    while (i <= watch[0] + 1 + imageTemp.ChildCount)
                        tmp[i++] = image[size++];
                    tmp[watch[0] + 1 + imageTemp.ChildCount] = new EquImage(image[watch[0]].Text,
                        EquType.Relationship, 2);
                    if (align != 0)
                        tmp[i++] = new EquImage("(", EquType.Parenthesis, 1);
                    for (; i < tmp.Length; i++)
                        tmp[i] = image[size++];
                    image = tmp;
                    watch[0] = last;
                    watch[1] = 0;
                }
                else
                {
                    // Otherwise the caret token becomes the first argument, followed by ChildCount
                    // - 1 placeholders and the function. For a non-empty first argument with more
                    // than one argument, the caret moves to the second: x then Log( gives x, #,
                    // Log with the caret on #.
                    EquImage[] tmp = new EquImage[image.Length + imageTemp.ChildCount];
                    int i = 0;
                    for (; i <= watch[0]; i++)
                        tmp[i] = image[i];
                    if (image[watch[0]].Text != "#" && imageTemp.ChildCount > 1)
                    {
                        watch[0] += 1;
                        watch[1] = 0;
                    }
                    for (int j = 0; j < imageTemp.ChildCount - 1; j++)
                        tmp[i++] = new EquImage(empty);
                    // The last two placeholders are the size operands, given default sizes of 2x2
                    // for Mat and 2x1 for Sys and Line.
                    if (imageTemp.Text == Function.Mat)
                    {
                        tmp[i - 2].Text = "2";
                        tmp[i - 1].Text = "2";
                    }
                    else if (imageTemp.Text == Function.Sys)
                    {
                        tmp[i - 2].Text = "2";
                        tmp[i - 1].Text = "1";
                    }
                    else if (imageTemp.Text == Function.Line)
                    {
                        tmp[i - 2].Text = "2";
                        tmp[i - 1].Text = "1";
                    }
                    tmp[i++] = imageTemp;
                    for (; i < tmp.Length; i++)
                        tmp[i] = image[i - imageTemp.ChildCount];
                    image = tmp;
                }
            }
            else if (imageTemp.Type == EquType.Relationship)
            {
                IMEndPoint();
                // Where the operator attaches: FindParent2 climbs by precedence when the caret is
                // on or after a token and the operator is binary; otherwise the direct parent is
                // used.
                int _watch = watch[0];
                if (watch[1] != -1 && (imageTemp.Type != EquType.Relationship
                    || imageTemp.ChildCount != 1))
                    _watch = FindParent2(watch[0], imageTemp);
                else
                    _watch = FindParent(watch[0]);
                // A "$" left by backspace is replaced in place by the new operator. A "(" goes
                // after the left operand when that operand binds looser than the new operator
                // (priority at most 8), or after the "$" node itself when it is the last child of
                // a relationship other than "/" or "^".
                if (image[_watch].Text == "$")
                {
                    int seed = mem[_watch].pm[0];
                    int pl = 0;
                    if (Conversion.Priority(image[seed].Text) < Conversion.Priority(imageTemp.Text)
                        && Conversion.Priority(imageTemp.Text) <= 8)
                    {
                        pl = 1;
                        watch[0] += 1;
                    }
                    else if (Conversion.Priority(image[_watch].Text) < 8)
                    {
                        int parent = FindParent(_watch);
                        if (image[parent].Type == EquType.Relationship
                            && image[parent].Text != "/" && image[parent].Text != "^"
                            && parent != _watch && _watch == mem[parent].pm[mem[parent].pm.Length - 1])
                        {
                            pl = 1;
                            seed = _watch;
                            _watch--;
                        }
                    }
                    EquImage[] tmp = new EquImage[image.Length + pl];
                    int i = 0;
                    for (; i <= seed; i++)
                        tmp[i] = image[i];
                    if (pl == 1)
                        tmp[i++] = new EquImage("(", EquType.Parenthesis, 1);
                    for (; i < tmp.Length; i++)
                        tmp[i] = image[i - pl];
                    tmp[_watch + pl].Text = imageTemp.Text;
                    image = tmp;
                }
                else if (imageTemp.ChildCount == 1)
                {
                    // pl = 1 adds a "(" after the new operator. That happens in the argument
                    // positions listed here (Diff's first, Sum's and Product's first of four,
                    // Int's second, and the base of "^"), or when the enclosing relationship has a
                    // higher priority at most 8 and the caret is at or after its first child.
                    int parent = FindParent(watch[0]), pl = 0;
                    if ((image[parent].Text == Function.Diff && ((
                        image[parent].ChildCount == 1 || image[parent].ChildCount == 2
                        || image[parent].ChildCount == 3) && watch[0] == mem[parent].pm[0]))
                        || image[parent].Text == Function.Sum && image[parent].ChildCount == 4 && watch[0] == mem[parent].pm[0]
                        || image[parent].Text == Function.Product && image[parent].ChildCount == 4 && watch[0] == mem[parent].pm[0]
                        || image[parent].Text == Function.Int && ((
                        image[parent].ChildCount == 4 || image[parent].ChildCount == 2) && watch[0] == mem[parent].pm[1])
                        || image[parent].Text == "^" && watch[0] == mem[parent].pm[0])
                        pl = 1;
                    else if (image[parent].Type == EquType.Relationship
                        && Conversion.Priority(imageTemp.Text)
                        < Conversion.Priority(image[parent].Text)
                        && Conversion.Priority(image[parent].Text) <= 8
                        && watch[0] >= mem[parent].pm[0])
                        pl = 1;
                    if (image[watch[0]].Type == EquType.Operand)
                    {
                        EquImage[] tmp = new EquImage[image.Length + 1 + pl];
                        int i = 0;
                        for (; i <= watch[0]; i++)
                            tmp[i] = image[i];
                        tmp[i++] = imageTemp;
                        if (pl == 1)
                            tmp[i++] = new EquImage("(", EquType.Parenthesis, 1);
                        for (; i < tmp.Length; i++)
                            tmp[i] = image[i - 1 - pl];
                        image = tmp;
                        // The caret moves onto the new operator for "!", or when it was before a
                        // non-empty operand.
                        if (image[watch[0]].Text != "#" && imageTemp.Text == "!")
                        {
                            watch[0] += 1;
                            watch[1] = 0;
                        }
                        else if (image[watch[0]].Text != "#" && watch[1] == -1)
                            watch[0] += 1;
                    }
                    else if (image[watch[0]].Type != EquType.Operand)
                    {
                        if (watch[1] == 0)
                        {
                            EquImage[] tmp = new EquImage[image.Length + 1];
                            int i = 0;
                            for (; i <= watch[0]; i++)
                                tmp[i] = image[i];
                            tmp[i++] = imageTemp;
                            for (; i < tmp.Length; i++)
                                tmp[i] = image[i - 1];
                            image = tmp;
                        }
                        else if (watch[1] == -1)
                        {
                            // Before a binary relationship other than "/", any unary operator but
                            // "+" is applied to the parenthesised subtree: the "(" goes right
                            // after the subtree and the operator after it. The caret sits before
                            // the operator.
                            if (imageTemp.Text != "+" && image[watch[0]].Type == EquType.Relationship
                                && image[watch[0]].Text != "/" && image[watch[0]].ChildCount == 2)
                            {
                                EquImage[] tmp = new EquImage[image.Length + 2];
                                int i = 0, start = FirstElement(watch[0]);
                                for (; i < start; i++)
                                    tmp[i] = image[i];
                                int j = start;
                                while (j <= watch[0])
                                    tmp[i++] = image[j++];
                                tmp[i++] = new EquImage("(", EquType.Parenthesis, 1);
                                int pkg = i;
                                tmp[i++] = imageTemp;
                                int end = watch[0] + 1;
                                while (end < image.Length)
                                    tmp[i++] = image[end++];
                                watch[0] = pkg;
                                watch[1] = -1;
                                image = tmp;
                            }
                            else
                            {
                                EquImage[] tmp = new EquImage[image.Length + 1];
                                int i = 0, start = FirstElement(watch[0]);
                                for (; i < start; i++)
                                    tmp[i] = image[i];
                                int j = start;
                                while (j <= watch[0])
                                    tmp[i++] = image[j++];
                                int pkg = i;
                                tmp[i++] = imageTemp;
                                int end = watch[0] + 1;
                                while (end < image.Length)
                                    tmp[i++] = image[end++];
                                watch[0] = pkg;
                                watch[1] = -1;
                                image = tmp;
                            }
                        }
                    }
                }
                else if (imageTemp.ChildCount == 2)
                {
                    // Same parenthesis rule as the unary case, except the caret must be exactly on
                    // the parent's first child.
                    int parent = FindParent(watch[0]), pl = 0;
                    if ((image[parent].Text == Function.Diff && ((
                        image[parent].ChildCount == 1 || image[parent].ChildCount == 2
                        || image[parent].ChildCount == 3) && watch[0] == mem[parent].pm[0]))
                        || image[parent].Text == Function.Sum && image[parent].ChildCount == 4 && watch[0] == mem[parent].pm[0]
                        || image[parent].Text == Function.Product && image[parent].ChildCount == 4 && watch[0] == mem[parent].pm[0]
                        || image[parent].Text == Function.Int && ((
                        image[parent].ChildCount == 4 || image[parent].ChildCount == 2) && watch[0] == mem[parent].pm[1])
                        || image[parent].Text == "^" && watch[0] == mem[parent].pm[0])
                        pl = 1;
                    else if (image[parent].Type == EquType.Relationship
                        && Conversion.Priority(imageTemp.Text)
                        < Conversion.Priority(image[parent].Text)
                        && Conversion.Priority(image[parent].Text) <= 8
                        && watch[0] == mem[parent].pm[0])
                        pl = 1;
                    if (image[watch[0]].Type == EquType.Operand)
                    {
                        // With the caret inside an operand, the operand is split at the caret and
                        // the operator joins the halves: "ab" with the caret after a and "+" typed
                        // gives a, b, +.
                        if (watch[1] != -1 && watch[1] < image[watch[0]].Text.Length - 1)
                        {
                            EquImage[] tmp = new EquImage[image.Length + 2];
                            int i = 0;
                            for (; i < watch[0]; i++)
                                tmp[i] = image[i];
                            tmp[i++] = new EquImage(image[watch[0]].Text.Substring(0, watch[1] + 1),
                                EquType.Operand, 0);
                            tmp[i++] = new EquImage(image[watch[0]].Text.Substring(
                                watch[1] + 1, image[watch[0]].Text.Length - (watch[1] + 1)),
                                EquType.Operand, 0);
                            tmp[i++] = imageTemp;
                            for (; i < tmp.Length; i++)
                                tmp[i] = image[i - 2];
                            watch[0]++;
                            watch[1] = -1;
                            image = tmp;
                        }
                        else if (watch[1] == image[watch[0]].Text.Length - 1)
                        {
                            EquImage[] tmp = new EquImage[image.Length + 2 + pl];
                            int i = 0;
                            for (; i < watch[0]; i++)
                                tmp[i] = image[i];
                            tmp[i++] = image[watch[0]];
                            tmp[i++] = empty;
                            tmp[i++] = imageTemp;
                            if (pl == 1)
                                tmp[i++] = new EquImage("(", EquType.Parenthesis, 1);
                            for (; i < tmp.Length; i++)
                                tmp[i] = image[i - 2 - pl];
                            if (image[watch[0]].Text != "#")
                            {
                                watch[0] += 1;
                                watch[1] = 0;
                            }
                            image = tmp;
                        }
                        else if (watch[1] == -1)
                        {
                            EquImage[] tmp = new EquImage[image.Length + 2];
                            int i = 0;
                            for (; i < watch[0]; i++)
                                tmp[i] = image[i];
                            tmp[i++] = empty;
                            tmp[i++] = image[watch[0]];
                            tmp[i++] = imageTemp;
                            for (; i < tmp.Length; i++)
                                tmp[i] = image[i - 2];
                            image = tmp;
                        }
                    }
                    else if (image[watch[0]].Type != EquType.Operand)
                    {
                        if (watch[1] == 0)
                        {
                            // After a relationship, "^", or "*" or "†" following anything other
                            // than "/", "*", "†", "^" or unary "-", first wraps the subtree in "("
                            // so the new operator applies to all of it. The result is (subtree) op
                            // # with the caret on #.
                            if (image[watch[0]].Type == EquType.Relationship)
                                if (imageTemp.Text == "^" || ((imageTemp.Text == "*" || imageTemp.Text == "†")
                                    && (image[watch[0]].Text != "/" && image[watch[0]].Text != "*"
                                    && image[watch[0]].Text != "†" && image[watch[0]].Text != "^"
                                    && (image[watch[0]].ChildCount != 1 || image[watch[0]].Text != "-"))))
                                {
                                    EquImage[] tmp = new EquImage[image.Length + 3];
                                    int i = 0;
                                    for (; i <= watch[0]; i++)
                                        tmp[i] = image[i];
                                    tmp[i++] = new EquImage("(", EquType.Parenthesis, 1);
                                    watch[0] = i;
                                    tmp[i++] = empty;
                                    tmp[i++] = imageTemp;
                                    for (; i < tmp.Length; i++)
                                        tmp[i] = image[i - 3];
                                    watch[1] = 0;
                                    image = tmp;
                                    goto end;
                                }
                            EquImage[] tmp2 = new EquImage[image.Length + 2 + pl];
                            int i2 = 0;
                            for (; i2 <= watch[0]; i2++)
                                tmp2[i2] = image[i2];
                            watch[0] = i2;
                            tmp2[i2++] = empty;
                            tmp2[i2++] = imageTemp;
                            if (pl == 1)
                                tmp2[i2++] = new EquImage("(", EquType.Parenthesis, 1);
                            for (; i2 < tmp2.Length; i2++)
                                tmp2[i2] = image[i2 - 2 - pl];
                            watch[1] = 0;
                            image = tmp2;
                        end: ;
                        }
                        else if (watch[1] == -1)
                        {
                            // Before a binary relationship other than "/", operators other than
                            // "+", "/" and "^" produce # op (subtree); the others produce #
                            // subtree op. In both cases the caret goes to the new placeholder.
                            if (imageTemp.Text != "+" && imageTemp.Text != "/" && imageTemp.Text != "^"
                                && image[watch[0]].Type == EquType.Relationship
                                && image[watch[0]].Text != "/" && image[watch[0]].ChildCount == 2)
                            {
                                EquImage[] tmp = new EquImage[image.Length + 3];
                                int i = 0, start = FirstElement(watch[0]);
                                for (; i < start; i++)
                                    tmp[i] = image[i];
                                tmp[i++] = empty;
                                int j = start;
                                while (j <= watch[0])
                                    tmp[i++] = image[j++];
                                tmp[i++] = new EquImage("(", EquType.Parenthesis, 1);
                                tmp[i++] = imageTemp;
                                int end = watch[0] + 1;
                                while (end < image.Length)
                                    tmp[i++] = image[end++];
                                watch[0] = start;
                                watch[1] = 0;
                                image = tmp;
                            }
                            else
                            {
                                EquImage[] tmp = new EquImage[image.Length + 2];
                                int i = 0, start = FirstElement(watch[0]);
                                for (; i < start; i++)
                                    tmp[i] = image[i];
                                tmp[i++] = empty;
                                int j = start;
                                while (j <= watch[0])
                                    tmp[i++] = image[j++];
                                tmp[i++] = imageTemp;
                                int end = watch[0] + 1;
                                while (end < image.Length)
                                    tmp[i++] = image[end++];
                                watch[0] = start;
                                watch[1] = 0;
                                image = tmp;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the expression as value, then the result tokens (a "#" when insert is null or
        /// empty), then "=" for numeric or "—" for symbolic. The caret is clamped into the new
        /// array and its position reset to 0 when it no longer fits, and the layout is redrawn.
        /// Example: a, b, + with result 5 becomes a, b, +, 5, =.
        /// </summary>
        public void Action(EquImage[] value, EquImage[] insert, CalculateType type)
        {
            string operation = "=";
            if (insert == null || insert.Length == 0)
                insert = new EquImage[] { new EquImage("#", EquType.Operand, 0) };
            if (type == CalculateType.Symbolic)
                operation = "—";
            image = new EquImage[value.Length + insert.Length + 1];
            int i = 0, j = 0;
            for (; i < value.Length; i++)
                image[i] = value[i];
            for (; i < image.Length - 1; i++)
                image[i] = insert[j++];
            image[i++] = new EquImage(operation, EquType.Relationship, 2);
            if (watch[0] != -1)
            {
                if (watch[0] >= image.Length)
                    watch[0] = 0;
                if (image[watch[0]].Type == EquType.Operand
                    && watch[1] >= image[watch[0]].Text.Length)
                    watch[1] = 0;
                else if (image[watch[0]].Type != EquType.Operand
                    && watch[1] > 0)
                    watch[1] = 0;
            }
            PrePainter();
            RePainter();
        }

        /// <summary>
        /// Pastes a postfix token array in place of the selection, or of the caret token when it is
        /// a placeholder; otherwise nothing happens. The last pasted token is the pasted root, so
        /// its priority decides whether a "(" follows it, by the same rule used when typing
        /// operators. The length becomes value.Length + image.Length - (end - start + 1) + pl, and
        /// the caret lands on the pasted root.
        /// </summary>
        public void Action(EquImage[] value)
        {
            int start, end;
            if (sel[0] != -1 && sel[1] != -1)
            {
                start = sel[0];
                end = sel[1];
            }
            else if (image[watch[0]].Text != "#")
                return;
            else
                start = end = watch[0];
            EquImage head = value[value.Length - 1];
            int parent = FindParent(start), pl = 0;
            if ((image[parent].Text == Function.Diff && ((
                        image[parent].ChildCount == 1 || image[parent].ChildCount == 2
                        || image[parent].ChildCount == 3) && watch[0] == mem[parent].pm[0]))
                || image[parent].Text == Function.Sum && image[parent].ChildCount == 4 && watch[0] == mem[parent].pm[0]
                || image[parent].Text == Function.Product && image[parent].ChildCount == 4 && watch[0] == mem[parent].pm[0]
                || image[parent].Text == Function.Int && ((
                image[parent].ChildCount == 4 || image[parent].ChildCount == 2) && watch[0] == mem[parent].pm[1])
                || image[parent].Text == "^" && watch[0] == mem[parent].pm[0])
                pl = 1;
            else if (image[parent].Type == EquType.Relationship
                && Conversion.Priority(head.Text)
                < Conversion.Priority(image[parent].Text)
                && Conversion.Priority(image[parent].Text) <= 8
                && watch[0] >= mem[parent].pm[0])
                pl = 1;
            EquImage[] tmp = new EquImage[value.Length
                + image.Length - (end - start + 1) + pl];
            int i = 0;
            for (; i < start; i++)
                tmp[i] = image[i];
            int j = 0;
            for (; j < value.Length; j++)
            {
                tmp[i] = value[j];
                i++;
            }
            if (pl == 1)
                tmp[i++] = new EquImage("(", EquType.Parenthesis, 1);
            j = end + 1;
            while (i < tmp.Length)
            {
                tmp[i] = image[j];
                i++;
                j++;
            }
            IMG = tmp;
            sel[0] = sel[1] = -1;
            watch[0] = start + value.Length - 1;
            watch[1] = tmp[watch[0]].Type != EquType.Operand ? 0 : tmp[watch[0]].Text.Length - 1;
            error = -1;
            ActiveStateChanger(false);
            UndoRedoManager();
            PrePainter();
            RePainter();
        }
        /// <summary>
        /// Applies one key through InsertManager, records undo unless InDate is set, and rebuilds
        /// layout and paint even for an empty key.
        /// </summary>
        public override void Action(string value)
        {
            if (value != "")
            {
                InsertManager(value);
                if (!InDate)
                    UndoRedoManager();
            }
            PrePainter();
            RePainter();
        }
        /// <summary>
        /// Moves every descendant of inc by pnt. A duplicated child has its AlterLoc moved too
        /// unless inc is itself duplicated. A duplicated child with children passes Duplicate on to
        /// them, placing each at the child's AlterLoc plus its own Location minus the child's
        /// offset from inc.
        /// </summary>
        void Recurse2(Point pnt, int inc)
        {
            for (int i = 0, j = mem[inc].pm.Length; i < j; i++)
            {
                mem[mem[inc].pm[i]].Location.X += pnt.X;
                mem[mem[inc].pm[i]].Location.Y += pnt.Y;
                if (!mem[inc].Duplicate && mem[mem[inc].pm[i]].Duplicate)
                {
                    mem[mem[inc].pm[i]].AlterLoc.X += pnt.X;
                    mem[mem[inc].pm[i]].AlterLoc.Y += pnt.Y;
                }
                if (mem[mem[inc].pm[i]].pm != null && mem[mem[inc].pm[i]].pm.Length > 0)
                {
                    if (mem[mem[inc].pm[i]].Duplicate)
                    {
                        for (int k = 0; k < mem[mem[inc].pm[i]].pm.Length; k++)
                        {
                            mem[mem[mem[inc].pm[i]].pm[k]].Duplicate = true;
                            mem[mem[mem[inc].pm[i]].pm[k]].AlterLoc.X = mem[mem[inc].pm[i]].AlterLoc.X + mem[mem[mem[inc].pm[i]].pm[k]].Location.X - (mem[mem[inc].pm[i]].Location.X - mem[inc].Location.X);
                            mem[mem[mem[inc].pm[i]].pm[k]].AlterLoc.Y = mem[mem[inc].pm[i]].AlterLoc.Y + mem[mem[mem[inc].pm[i]].pm[k]].Location.Y - (mem[mem[inc].pm[i]].Location.Y - mem[inc].Location.Y);
                        }
                    }
                    Recurse2(pnt, mem[inc].pm[i]);
                }
            }
        }
        /// <summary>
        /// Moves the layout record named by each finish entry from inc onward by its point, then
        /// moves its subtree through Recurse2. Duplicated records first mark their children
        /// Duplicate and add to their AlterLoc. Returns the mem indices that were moved, in order.
        /// </summary>
        int[] Recurse(Point[] pnts, int inc)
        {
            int[] priority = new int[pnts.Length];
            for (int i = 0; i < pnts.Length; i++)
            {
                priority[i] = finish[inc + i].Priority;
                mem[priority[i]].Location.X += pnts[i].X;
                mem[priority[i]].Location.Y += pnts[i].Y;
                if (mem[priority[i]].pm != null && mem[priority[i]].pm.Length > 0)
                {
                    if (mem[priority[i]].Duplicate)
                    {
                        for (int j = 0; j < mem[priority[i]].pm.Length; j++)
                        {
                            mem[mem[priority[i]].pm[j]].Duplicate = true;
                            mem[mem[priority[i]].pm[j]].AlterLoc.X += mem[mem[priority[i]].pm[j]].Location.X + mem[priority[i]].AlterLoc.X;
                            mem[mem[priority[i]].pm[j]].AlterLoc.Y += mem[mem[priority[i]].pm[j]].Location.Y + mem[priority[i]].AlterLoc.Y;
                        }
                    }
                    Recurse2(pnts[i], priority[i]);
                }
            }
            return priority;
        }
        /// <summary>
        /// Null with no selection; otherwise the selected tokens as shared references, not copies.
        /// </summary>
        public EquImage[] GetSelectedItems()
        {
            if (sel[0] == -1 && sel[1] == -1)
                return null;
            return GetItemsRange(sel[0], sel[1]);
        }
        /// <summary>
        /// Inclusive range: start 2 and end 4 give three tokens. Only start and end both -1 yield
        /// null.
        /// </summary>
        public EquImage[] GetItemsRange(int start, int end)
        {
            if (start == -1 && end == -1)
                return null;
            EquImage[] value = new EquImage[end - start + 1];
            int i = start, j = 0;
            while (i <= end)
            {
                value[j] = image[i];
                i++;
                j++;
            }
            return value;
        }
        /// <summary>
        /// True when any token's text equals any of the given strings, so an empty list gives
        /// false. The end index restarts at the last token for each string.
        /// </summary>
        public bool CalculationNeeder(string[] value)
        {
            int end = 0;
            for (int k = 0; k < value.Length; k++)
            {
                end = image.Length - 1;
                for (; end >= 0; end--)
                    if (image[end].Text == value[k])
                        return true;
            }
            return false;
        }
        /// <summary>
        /// Pushes an undo entry only for a real change. If location, colors or font height differ
        /// from the current entry, a common entry is pushed instead and the method returns. If the
        /// current entry is a math snapshot matching evaluate and every token's text, type and
        /// child count, nothing is pushed. A lone empty placeholder is never recorded.
        /// </summary>
        protected override void UndoRedoManager()
        {
            if (UnReDoPoint >= 0)
            {
                if (UnReDO[UnReDoPoint].Location != Location
                    || UnReDO[UnReDoPoint].TextColor != TextColor
                    || UnReDO[UnReDoPoint].BackColor != BackColor
                    || UnReDO[UnReDoPoint].FontHeight != FontHeight)
                {
                    UnReDoPush(new UnReDO_Common());
                    return;
                }
                else if (UnReDO[UnReDoPoint] is UnReDO_MathMemory)
                {
                    UnReDO_MathMemory unReDoMathMemory = (UnReDO_MathMemory)UnReDO[UnReDoPoint];
                    bool controler = false;
                    if (evaluate != unReDoMathMemory.evaluate)
                        controler = true;
                    else if (image.Length != unReDoMathMemory.value.Length)
                        controler = true;
                    else
                    {
                        for (int i = image.Length - 1; i >= 0; i--)
                            if (image[i].Text != unReDoMathMemory.value[i].Text ||
                                image[i].Type != unReDoMathMemory.value[i].Type || image[i].ChildCount != unReDoMathMemory.value[i].ChildCount)
                            {
                                controler = true;
                                break;
                            }
                    }
                    if (!controler)
                        return;
                }
            }
            if (image.Length == 1 && image[0].Text == "#")
                return;
            UnReDoPush(new UnReDO_MathMemory(image, sel, watch, evaluate));
        }
        /// <summary>
        /// Restores a math snapshot with fresh token copies, so later edits never change the stored
        /// entry. Caret and selection are copied element by element into the existing arrays.
        /// ActiveStateChanger then relayouts and, for equations, recomputes the result side.
        /// </summary>
        protected override void UnReDoAccept(UnReDO_Common unReDo_Common)
        {
            if (unReDo_Common is UnReDO_MathMemory)
            {
                UnReDO_MathMemory value = (UnReDO_MathMemory)unReDo_Common;
                image = new EquImage[value.value.Length];
                for (int i = image.Length - 1; i >= 0; i--)
                    image[i] = new EquImage(value.value[i]);
                for (int i = 1; i >= 0; i--)
                    sel[i] = value.sel[i];
                for (int i = 1; i >= 0; i--)
                    watch[i] = value.watch[i];
                evaluate = value.evaluate;
                ActiveStateChanger(false);
            }
            base.UnReDoAccept(unReDo_Common);
        }
        /// <summary>
        /// Resets to a single placeholder with the caret at 0,0 and no selection. New watch and sel
        /// arrays are created, so references held to the old public arrays stop tracking the
        /// control.
        /// </summary>
        public override void UnReInit()
        {
            image = new EquImage[] { new EquImage("#", EquType.Operand, 0) };
            watch = new int[] { 0, 0 };
            sel = new int[] { -1, -1 };
            base.UnReInit();
        }
        /// <summary>
        /// Runs only when the edit state changes. On leaving it, layout is rebuilt and an equation
        /// is recomputed from its left side with a blank result, then caret and selection are
        /// clamped into the new array. Either way, error and cached values are cleared.
        /// </summary>
        void ActiveStateChanger(bool value)
        {
            if (InDate != value)
            {
                if (!value)
                {
                    PrePainter();
                    if (image[image.Length - 1].Text == "=")
                        Action(CalculationSpliter(), null, CalculateType.Numeric);
                    else if (image[image.Length - 1].Text == "—")
                        Action(CalculationSpliter(), null, CalculateType.Symbolic);
                    // When the caret index is past the array length, it moves to the
                    // second-to-last token, or to the only token.
                    if (image.Length < watch[0])
                        if (image.Length >= 2)
                            watch[0] = image.Length - 2;
                        else
                            watch[0] = image.Length - 1;
                    // A character position beyond the caret token's text falls back to before its
                    // first character.
                    if (image[watch[0]].Text.Length - 1 < watch[1])
                        watch[1] = -1;
                    if (sel[0] >= image.Length || sel[1] >= image.Length)
                    {
                        sel[0] = -1;
                        sel[1] = -1;
                    }
                }
                error = -1;
                values = null;
                InDate = value;
            }
        }
        /// <summary>
        /// Returns copies of the tokens from 0 up to the root of the first "=" or "—" left operand,
        /// or the whole expression when there is none. Example: a, b, +, c, = gives a, b, +. The
        /// copies are read from mem and take their child counts from pm.
        /// </summary>
        public EquImage[] CalculationSpliter()
        {
            if (mem == null)
                PrePainter();
            int end = 0;
            for (; end < mem.Length; end++)
                if (mem[end].Text == "=" || mem[end].Text == "—")
                    break;
            return EquImageIndexOf(0,
                end >= mem.Length ? mem.Length - 1 : mem[end].pm[0]);
        }
        /// <summary>
        /// Makes new EquImage copies from mem for the inclusive range, so the result shares no
        /// objects with the layout.
        /// </summary>
        protected EquImage[] EquImageIndexOf(int start, int end)
        {
            EquImage[] value = new EquImage[end - start + 1];
            int i = start, j = 0;
            while (i <= end)
            {
                value[j] = new EquImage(mem[i].Text, mem[i].Type, mem[i].pm != null ? mem[i].pm.Length : 0);
                i++;
                j++;
            }
            return value;
        }
        /// <summary>
        /// Returns the first token index that equals any token of value in text, type and child
        /// count; it does not match value as a sequence. It returns -1 when nothing matches or
        /// value is empty.
        /// </summary>
        public int IndexOf(EquImage[] value)
        {
            int i = 0, j = 0;
            for (; i < image.Length; i++)
            {
                j = 0;
                for (; j < value.Length; j++)
                    if (image[i].Text == value[j].Text
                        && image[i].Type == value[j].Type
                        && image[i].ChildCount == value[j].ChildCount)
                        return i;
            }
            return -1;
        }
    }
}
