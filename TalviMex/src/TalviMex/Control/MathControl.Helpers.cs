/*
 * Helper part of MathControl that works on the expression stored as postfix arrays (mem for
 * laid-out terms, terms for edited ones), where each operator or function comes after its operands
 * and pm holds their indices. The drawing wrappers place each shape or string relative to a term's
 * Location and paint it again at AltLoc for duplicated terms. The equation helpers find the root
 * (skipping an "@" wrapper) and split it into sides. The selection helpers widen sel to whole
 * subtrees. The caret helpers map mouse points and insertions onto watch, a term index plus a
 * character position.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using TalviMex.Manager;
using Drw = System.Drawing;

namespace TalviMex.Control
{
    /// <summary>
    /// WinControl for display and edit mathematical expressions
    /// </summary>
    public partial class MathControl : CommonControl
    {
        /// <summary>
        /// Resets editing state. sel of {-1,-1} means no selection, watch holds the caret as term
        /// index and character position, and error starts at -1. The evaluation timer is created
        /// disabled with a 200 ms interval, so it only fires after other code enables it.
        /// </summary>
        private void Init()
        {
			dependences = new List<TalviMex.Manager.AssemblyInfo>();
            LC = 0;
            error = -1;
            isClicked = false; changeDimention = -1; changeDimentionSource = null;
            bracket = false; watch = new int[2]; sel = new int[2] { -1, -1 };
            greenPen = new Drw.Pen(Drw.Color.LightGreen);
            inEvaluationTimer = new Timer();
            inEvaluationTimer.Enabled = false;
            inEvaluationTimer.Interval = 200;
            inEvaluationTimer.Tick += new System.EventHandler(inEvaluatioTimer_Tick);
            InEvaluation = false;
            ActiveTerm = Term.Empty;
            this.StopRename();
        }

        /// <summary>
        /// One-shot tick: the timer turns itself off first, so it fires once per enabling. It then
        /// sets the backing field rather than the InEvaluation property, and repaints only if
        /// evaluation was not already flagged.
        /// </summary>
        void inEvaluatioTimer_Tick(object sender, EventArgs e)
        {
            this.inEvaluationTimer.Enabled = false;
            if (!this.inEvaluation)
            {
                this.inEvaluation = true;
                this.RePainter();
            }
        }

        #region graphics func

        /// <summary>
        /// .NET 1.0/1.1 FillRectangle compilation fix
        /// </summary>
        public void CustomFillRectangle(PaintEventArgs e, int brushNo, int x1, int y1, int x2, int y2, int memNo)
        {
            // Coordinates are the clip origin plus mem[memNo].Location plus the x1/y1 offset; x2
            // and y2 are width and height, not a second corner.
            e.Graphics.FillRectangle(brush[brushNo], e.ClipRectangle.X + mem[memNo].Location.X + x1,
              e.ClipRectangle.Y + mem[memNo].Location.Y + y1, x2, y2);
            // A term marked Duplicate is filled a second time at AltLoc, always with brush 0
            // instead of the requested brush.
            if (mem[memNo].Duplicate)
            {
                e.Graphics.FillRectangle(brush[0], e.ClipRectangle.X + 
                    mem[memNo].AltLoc.X + x1, e.ClipRectangle.Y + mem[memNo].AltLoc.Y + y1, x2, y2);
            }
        }

        /// <summary>
        /// .NET 1.0/1.1 FillEllipse compilation fix
        /// </summary>
        public void CustomFillEllipse(PaintEventArgs e, int brushNo, int x1, int y1, int x2, int y2, int memNo)
        {
            // Same placement rules as CustomFillRectangle: x2/y2 are the ellipse's bounding width
            // and height, and the duplicate copy uses brush 0.
            e.Graphics.FillEllipse(brush[brushNo], e.ClipRectangle.X + mem[memNo].Location.X + x1,
              e.ClipRectangle.Y + mem[memNo].Location.Y + y1, x2, y2);
            if (mem[memNo].Duplicate)
            {
                e.Graphics.FillEllipse(brush[0], e.ClipRectangle.X + 
                    mem[memNo].AltLoc.X + x1, e.ClipRectangle.Y + mem[memNo].AltLoc.Y + y1, x2, y2);
            }
        }

        /// <summary>
        /// .NET 1.0/1.1 DrawRectangle compilation fix
        /// </summary>
        public void CustomDrawRectangle(PaintEventArgs e, int penNo, int x1, int y1, int x2, int y2, int memNo)
        {
            // x2/y2 are width and height; a Duplicate term gets a second outline at AltLoc drawn
            // with pen 0.
            e.Graphics.DrawRectangle(pen[penNo], e.ClipRectangle.X + mem[memNo].Location.X + x1,
              e.ClipRectangle.Y + mem[memNo].Location.Y + y1, x2, y2);
            if (mem[memNo].Duplicate)
            {
                e.Graphics.DrawRectangle(pen[0], e.ClipRectangle.X + 
                    mem[memNo].AltLoc.X + x1, e.ClipRectangle.Y + mem[memNo].AltLoc.Y + y1, x2, y2);
            }
        }

        /// <summary>
        /// .NET 1.0/1.1 DrawEllipse compilation fix
        /// </summary>
        public void CustomDrawEllipse(PaintEventArgs e, int penNo, int x1, int y1, int x2, int y2, int memNo)
        {
            // Same as CustomDrawRectangle but for an ellipse outline; the duplicate copy at AltLoc
            // uses pen 0.
            e.Graphics.DrawEllipse(pen[penNo], e.ClipRectangle.X + mem[memNo].Location.X + x1,
              e.ClipRectangle.Y + mem[memNo].Location.Y + y1, x2, y2);
            if (mem[memNo].Duplicate)
            {
                e.Graphics.DrawEllipse(pen[0], e.ClipRectangle.X + mem[memNo].AltLoc.X + x1, 
                    e.ClipRectangle.Y + mem[memNo].AltLoc.Y + y1, x2, y2);
            }
        }

        /// <summary>
        /// String drawing
        /// </summary>
        public void CustomStringDrawing(PaintEventArgs e, String text, int brushNo, int x1, int y1, int memNo)
        {
            Drw.Brush br = brush[brushNo];
            // Special colouring applies only with font colour index 0, only to Number or Function
            // terms, and only while the control uses the system default text and window colours;
            // any custom colour scheme keeps the requested brush.
            if (curFontClr == 0 && (mem[memNo].Type == TermType.Number || mem[memNo].Type == TermType.Function) &&
                    this.TextColor.ToArgb() == Drw.SystemColors.WindowText.ToArgb() &&
                    this.BackColor.ToArgb() == Drw.SystemColors.Window.ToArgb())
            {
                // Quoted text (at least two characters, starting and ending with a double quote)
                // is checked before the unit flag, so a quoted unit is painted in the text colour.
                if (IsTextName(mem[memNo].Text, 0))
                    br = new Drw.SolidBrush(Drw.Color.FromArgb(163, 21, 21));                // painting texts
                else if (mem[memNo].IsUnit)
                    br = new Drw.SolidBrush(Drw.Color.FromArgb(0, 0, 255));                  // painting units
            }

            e.Graphics.DrawString(text, Font, br, e.ClipRectangle.X + mem[memNo].Location.X + x1, 
                e.ClipRectangle.Y + mem[memNo].Location.Y + y1);
            if (mem[memNo].Duplicate)
            {
                // The duplicate copy at AltLoc always uses brush 0, without the text or unit
                // colouring.
                e.Graphics.DrawString(text, Font, brush[0], e.ClipRectangle.X + mem[memNo].AltLoc.X + x1, 
                    e.ClipRectangle.Y + mem[memNo].AltLoc.Y + y1);
            }
        }

        /// <summary>
        /// Lines drawing
        /// </summary>
        public void CustomLineDrawing(PaintEventArgs e, int penNo, int x1, int y1, int x2, int y2, int memNo)
        {
            // Unlike the fill and outline helpers, x2/y2 here are a second endpoint. Both points
            // are offset by the term location before the Pen-based overload is called; the clip
            // origin is not added at this level.
            CustomLineDrawing(e, pen[penNo], mem[memNo].Location.X + x1, mem[memNo].Location.Y + y1,
              mem[memNo].Location.X + x2, mem[memNo].Location.Y + y2);
            if (mem[memNo].Duplicate)
            {
                CustomLineDrawing(e, pen[0], mem[memNo].AltLoc.X + x1, 
                    mem[memNo].AltLoc.Y + y1, mem[memNo].AltLoc.X + x2, mem[memNo].AltLoc.Y + y2);
            }
        }
        #endregion

        #region Equation funcs

        /// <summary>
        /// Returns left or right side of equation or NoSide value
        /// </summary>
        private EquationSide GetEquationSide(int index)
        {
            // Sides are taken from the root, which is the last element of the postfix array. If
            // the root is "@", the element just before the first leaf of its second operand is the
            // root of its first operand, so that element is used instead.
            int len = mem.Length - 1;
            if (mem[len].Type == TermType.Operator && mem[len].Text == "@") len = FirstElement(mem[len].pm[1]) - 1;
            if (mem != null && mem[len].Type == TermType.Operator && (mem[len].Text == "=" || mem[len].Text == "—"))
            {
                // Example: for mem = a, b, "=" the right operand starts at 1, so index 0 is
                // LeftSide while 1 and 2 are RightSide; the operator itself counts as the right
                // side.
                if (FirstElement(mem[len].pm[1]) > index) return EquationSide.LeftSide;
                else return EquationSide.RightSide;
            }
            else return EquationSide.NoSide;
        }

        /// <summary>
        /// Return left/right side of equations if user select any element of equation part
        /// </summary>
        internal Term[] GetSideElements()
        {
            // Same root lookup as GetEquationSide but on terms; in the "@" case the operand
            // position is read from mem.
            int end = terms.Length - 1;
            if (terms[end].Type == TermType.Operator && terms[end].Text == "@") end = FirstElement(mem[mem.Length - 1].pm[1]) - 1;
            // Only a single-element selection (sel[0] == sel[1], not -1) on an assignment or
            // equation root (←, :, =, —) narrows the result. Otherwise, or if Localizer does not
            // return exactly two sides, the whole terms array is returned.
            if (terms != null && terms[end].Type == TermType.Operator && sel[0] != -1 && sel[0] == sel[1])
                if (terms[end].Text == "←" || terms[end].Text == ":" || terms[end].Text == "=" || terms[end].Text == "—")
                {
                    Term[][] sides = Expression.Localizer(terms, end);
                    // Indices below the left side's length belong to the left side; all others
                    // belong to the right.
                    if (sides != null && sides.Length == 2)
                        if (sel[0] < sides[0].Length) return sides[0];
                        else return sides[1];
                }
            return terms;
        }

        /// <summary>
        /// Return left side of equation if watch is in this range
        /// </summary>
        private Term[] GetSideElementsLight()
        {
            int end = terms.Length - 1;
            if (terms[end].Type == TermType.Operator && terms[end].Text == "@") end = FirstElement(mem[mem.Length - 1].pm[1]) - 1;
            // Keys on the caret term watch[0] instead of the selection, and only splits "=" and
            // "—" roots.
            if (terms != null && terms[end].Type == TermType.Operator && watch[0] != -1)
                if (terms[end].Text == "=" || terms[end].Text == "—")
                {
                    Term[][] sides = Expression.Localizer(terms, end);
                    if (sides != null && sides.Length == 2)
                        if (watch[0] < sides[0].Length) return sides[0];
                        else return sides[1];
                }
            return terms;
        }

        #endregion

        #region Select funcs

        /// <summary>
        /// Widens sel so it covers whole subtrees of the postfix array. Example: mem = a, b, "+"
        /// with sel = {2,2}: ChildSelecter walks into both operands and moves sel[0] to 0, giving
        /// {0,2}.
        /// </summary>
        private void Selecter()
        {
            if (sel[0] != -1 && sel[1] != -1)
            {
                // The ends are swapped so that sel[0] <= sel[1] for the later loops, which only
                // ever push the range outward.
                if (sel[0] > sel[1]) { int tmp = sel[1]; sel[1] = sel[0]; sel[0] = tmp; }
                for (int i = sel[0]; i <= sel[1]; i++)
                    if (mem[i].Type != TermType.Number) ChildSelecter(i);

                // A multi-element range also takes in parents. An operator is added when the range
                // starts before its first operand's first leaf and ends inside its subtree (sel[0]
                // < first <= sel[1] < i). An operator with at least two operands touching the
                // range is also added.
                if (sel[0] != sel[1])
                {
                    for (int i = sel[0]; i < mem.Length; i++)
                        if (mem[i].pm != null && mem[i].pm.Length > 0)
                        {
                            int first = FirstElement(mem[i].pm[0]);
                            if (sel[1] < i && sel[1] >= first && sel[0] < first) sel[1] = i;
                        }
                    for (int i = sel[0]; i < mem.Length; i++)
                        if (ParentSelecter(i) && i > sel[1]) sel[1] = i;
                }
                // A second child pass covers the descendants of operators that were just added.
                for (int i = sel[0]; i <= sel[1]; i++)
                    if (mem[i].Type != TermType.Number) ChildSelecter(i);
            }
        }

        /// <summary>
        /// Recursively visits every descendant of inc. Only leaves (Numbers or terms without
        /// operands) move the range ends, so sel grows to the outermost leaves of the subtree.
        /// </summary>
        private void ChildSelecter(int inc)
        {
            // -1 on either end means no selection, and nothing is changed.
            if (sel[0] < 0 || sel[1] < 0) return;
            if (mem[inc].Type != TermType.Number && mem[inc].pm.Length > 0)
                for (int i = 0; i < mem[inc].pm.Length; i++) ChildSelecter(mem[inc].pm[i]);
            else if (inc < sel[0]) sel[0] = inc;
            else if (inc > sel[1]) sel[1] = inc;
        }

        /// <summary>
        /// Returns true for a term with at most one operand that lies inside sel. For a term with
        /// several operands it returns true only when at least two operand subtrees return true;
        /// otherwise it returns false even if the term itself is inside the range.
        /// </summary>
        private bool ParentSelecter(int inc)
        {
            if (sel[0] < 0 || sel[1] < 0) return false;
            int i = 0;
            if (mem[inc].pm != null && mem[inc].pm.Length > 1)
            {
                for (int j = 0; j < mem[inc].pm.Length; j++)
                {
                    if (ParentSelecter(mem[inc].pm[j])) i++;
                    if (i == 2) return true;
                }
            }
            else if (inc >= sel[0] && inc <= sel[1]) return true;
            return false;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Follows the first operand down to a leaf. In postfix order that leaf has the lowest
        /// index of the subtree, so it marks where the subtree starts.
        /// </summary>
        private int FirstElement(int inc)
        {
            if (mem[inc].Type != TermType.Number && mem[inc].pm.Length > 0) return FirstElement(mem[inc].pm[0]);
            else return inc;
        }

        /// <summary>
        /// Maps a mouse point to {term index, caret position}, giving {-1,-1} when no term's box
        /// strictly contains the point. Layout is computed first if mem is missing, and a Graphics
        /// over a 1x1 bitmap is stored in g only for text measuring.
        /// </summary>
        private int[] MousePlace(MouseEventArgs e)
        {
            if (mem == null) PrePainter();
            g = Drw.Graphics.FromImage(new Drw.Bitmap(1, 1));
            int[] loc = new int[2] { -1, -1 };

            unchecked
            {
                // Only the first hit in array order is used; the loop breaks after it.
                for (int i = 0; i < mem.Length; i++)
                    // range in with mouse can be
                    if (mem[i].Location.X < e.X && mem[i].Location.X + mem[i].Size.Width > e.X &&
                      mem[i].Location.Y < e.Y && mem[i].Location.Y + mem[i].Size.Height > e.Y && loc[0] == -1)
                    {
                        loc[0] = i; int j = 0; string text = ""; bool picked = false;
                        if (mem[i].Type == TermType.Number || mem[i].IsCommonFunction)
                            for (j = 0; j < mem[i].Text.Length; j++)
                            {
                                // The prefix grows one character at a time. The first decimal
                                // symbol is left out of the measured text unless the string is a
                                // plain number, starts with the decimal symbol or is quoted text.
                                if (IsIndexCanNotBeShown(mem[i].Text) || mem[i].Text.IndexOf(GlobalParams.DecimalSymbol) != j)
                                    text += mem[i].Text[j];
                                Drw.SizeF size = g.MeasureString(text, Font);
                                float a = size.Width,
                                        b = g.MeasureString(text[text.Length - 1].ToString(), Font).Width / 2;
                                // The caret goes after character j when X is within half that
                                // character's width of the prefix's right edge, shifted 2 pixels
                                // left. Example: if "a" measures 10, then X strictly between
                                // Location.X+3 and Location.X+13 gives loc[1] = 0.
                                if (e.X > mem[i].Location.X + a - b - 2 && e.X < mem[i].Location.X + a + b - 2)
                                {
                                    loc[1] = j;
                                    picked = true;
                                    break;
                                }
                            }
                        // Without a character hit, the left half of the box means before the term
                        // (-1). The right half means after the whole text for common functions,
                        // and position 0 for anything else.
                        if (!picked)
                        {
                            if (e.X < mem[i].Location.X + mem[i].Size.Width / 2 - 2) loc[1] = -1;
                            else if (mem[i].IsCommonFunction) loc[1] = mem[i].Text.Length;
                            else loc[1] = 0;
                        }
                        break;
                    }
            }

            return loc;
        }

        /// <summary>
        /// Collapses a selection into a caret on its end term. Numbers get their last character
        /// index and other terms get position 0. An end index past mem falls back to term 0, and
        /// sel is cleared afterwards.
        /// </summary>
        private void IMEndPoint()
        {
            if (sel[0] != -1 && sel[1] != -1)
            {
                watch[0] = sel[1];
                if (watch[0] >= mem.Length) watch[0] = 0;
                watch[1] = mem[watch[0]].Type == TermType.Number ? mem[watch[0]].Text.Length - 1 : 0;
                sel[0] =  sel[1] = -1;
            }
        }

        #endregion

        /// <summary>
        /// Finds the term that consumes the subtree ending at value by scanning forward with a
        /// counter: each Number adds one and each other term subtracts ChildCount - 1. The first
        /// index where the counter reaches zero or below is the parent; if none is found, value is
        /// returned, meaning it is the root. Example: a, b, "+" from 0: b gives 1 and "+" gives 0,
        /// so the parent is 2.
        /// </summary>
        private int FindParent(int value)
        {
            for (int i = value + 1, pm = 0; i < this.terms.Length; i++)
            {
                if (terms[i].Type != TermType.Number) pm -= terms[i].ChildCount - 1;
                else pm++;
                if (pm <= 0) return i;
            }
            return value;
        }

        private int FindParent2(int value, Term insert)
        {
            int i = FindParent(value);
            // The climb stops at the root or below a Number, CommonFunction or Function parent,
            // and the caret is placed on value.
            if (i == value || mem[i].Type == TermType.Number || mem[i].Type == TermType.CommonFunction || mem[i].Type == TermType.Function)
            {
                // A function caret goes after its name. For a unit name it moves one
                // position further.
                if (mem[value].Type == TermType.Function) { watch[1] = mem[value].Text.Length; if (mem[value].IsUnit) watch[1]++; }
                watch[0] = value;
                return value;
            }
            // Climbs one level when the inserted operator's priority is not above the parent's,
            // the parent's priority is at most 8, and value is the parent's last operand. The
            // caret then moves to the parent at position 0 and the check repeats. Otherwise value
            // is returned and watch keeps what earlier levels set.
            if (MathMethods.Priority(insert.Text) <= MathMethods.Priority(mem[i].Text) &&
              MathMethods.Priority(mem[i].Text) <= 8 && mem[i].pm[mem[i].pm.Length - 1] == value)
            {
                watch[0] = i; watch[1] = 0;
                return FindParent2(i, insert);
            }
            return value;
        }

        internal static bool IsUnitName(string text)
        {
            // Unit names start with an apostrophe; null or empty text is never a unit.
            if (String.IsNullOrEmpty(text))
                return false;
            return text[0] == '\'';
        }

        internal static bool IsTextName(string text, int watch1)
        {
            // Quoted text needs a leading and a trailing double quote. It is rejected when watch1
            // is -1 or equals the last character index, so a one-character quote checked at 0 is
            // not text.
            if (String.IsNullOrEmpty(text) || watch1 == -1 || watch1 == text.Length - 1)
                return false;
            return text[0] == '"' && text[text.Length - 1] == '"';
        }

        internal bool IsCommonFunction(int watch0)
        {
            // Returns false for a missing mem or an out-of-range index instead of throwing.
            return mem != null && mem.Length > watch0 && watch0 >= 0 && mem[watch0].IsCommonFunction;
        }

        private static bool IsIndexCanNotBeShown(string value)
        {
            // True for quoted text, for values starting with the decimal symbol, and for values
            // made only of Char.IsNumber digits and decimal symbols; false for empty values or any
            // other character. Example with '.' as decimal symbol: "12.5" gives true, "x.1" gives
            // false.
            if (String.IsNullOrEmpty(value))
                return false;
            else if (IsTextName(value, 0) || value.StartsWith(GlobalParams.DecimalSymbol.ToString()))
                return true;

            for (int i = 0; i < value.Length; i++)
                if (!Char.IsNumber(value[i]) && value[i] != GlobalParams.DecimalSymbol)
                    return false;
            return true;
        }

        /// <summary>
        /// Request to show list of matching terms list
        /// </summary>
        private void RequestShowAvailableTermsList(int index)
        {
            // Does nothing unless dynamic assistance is on. Layout is refreshed first, and the
            // list is shown only when mem and terms have equal length and the term is a Number or
            // Function that is not "#", does not start with a digit, and is not quoted text at
            // caret position watch[1].
            if (!GlobalParams.IsDynamicAssistance)
                return;
            PrePainter();
            if (mem != null && mem.Length == terms.Length)
                if ((terms[index].Type == TermType.Number || terms[index].Type == TermType.Function) &&
                    terms[index].Text != "#" && !Char.IsDigit(terms[index].Text[0]) &&
                    !IsTextName(terms[index].Text, watch[1]))
                    ShowAvailableTermsList();
        }

        internal void SetTermText(int watch, string text)
        {
            // Keeps the term's current type.
            SetTermText(watch, text, terms[watch].Type);
        }

        internal void SetTermText(int watch, string text, TermType type)
        {
            // In rename mode the watch index is not written directly; the text and type go to
            // every index in termsToRename.
            if (rename)
            {
                new Term(this.terms[watch]);
                foreach (int item in this.termsToRename)
                {
                    this.terms[item].Text = text;
                    this.terms[item].Type = type;
                }
            }
            else
            {
                // Outside rename mode, only the term at watch changes.
                this.terms[watch].Text = text;
                this.terms[watch].Type = type;
            }
        }

    }
}
