using System;
using System.Drawing;
using System.Windows.Forms;
using TalviMex.Manager;

namespace TalviMex.Control
{
    /// <summary>
    /// Drawing of a math region: each term is painted in the box that PrePainter laid out for it
    /// (mem[i].Location, Size and Center, relative to the region's content origin, which is
    /// e.ClipRectangle.Location). Signs, bars, brackets and radicals are drawn in the gaps that
    /// PrePainter left for them.
    /// </summary>
    public partial class MathControl : CommonControl
    {
        public override void OnPaint(PaintEventArgs e)
        {
            if (terms == null || terms.Length == 0) return;
            if (mem == null || mem.Length != terms.Length) PrePainter();

            if (BackColor.ToArgb() != Color.White.ToArgb())
                e.Graphics.FillRectangle(brush[1], e.ClipRectangle.X - 1, e.ClipRectangle.Y - 1, Size.Width - 6, Size.Height - 6);

            // Parents are painted before their children (postfix order, from the end), so a
            // selection fill of a parent does not cover its children's glyphs.
            for (Inc = mem.Length - 1; Inc >= 0; Inc--)
            {
                if (mem[Inc] == null) continue;

                if (Focused && sel[0] > -1 && sel[1] > -1 && Inc >= sel[0] && Inc <= sel[1])
                {
                    curLineClr = 1;
                    curFontClr = 3;
                    CustomFillRectangle(e, 2, 0, 0, mem[Inc].Size.Width, mem[Inc].Size.Height, Inc);
                }
                else
                {
                    curLineClr = 0;
                    curFontClr = 0;
                }
                // The term the evaluation reported the error on is drawn in the error colour.
                if (Inc == error) curFontClr = 4;

                // A drawing plugin that accepts the term draws it instead.
                bool proceededByPlugin = false;
                foreach (PluginInfo plugin in GlobalParams.Plugins)
                {
                    if (plugin.Enabled && plugin.Plugin is IPluginControlDrawing && ((IPluginControlDrawing)plugin.Plugin).ProceedDrawing(this, e))
                    {
                        proceededByPlugin = true;
                        break;
                    }
                }
                if (proceededByPlugin) continue;

                switch (terms[Inc].Type)
                {
                    case TermType.Operand: PaintOperand(e); break;
                    case TermType.Operator: PaintOperator(e); break;
                    case TermType.Function: PaintFunction(e); break;
                    case TermType.Bracket:
                        if (mem[Inc].Text == "(") PaintBrackets(e, 0, mem[Inc].Size.Width - 4, 0, mem[Inc].Size.Height, Inc);
                        break;
                }
            }
            curLineClr = 0;
            curFontClr = 0;

            // While the region is being evaluated its content is framed in green.
            if (InEvaluation)
                e.Graphics.DrawRectangle(greenPen, e.ClipRectangle.X - 2, e.ClipRectangle.Y - 2, Size.Width - 5, Size.Height - 5);

            if (Focused && (sel[0] < 0 || sel[1] < 0)) PaintCaret(e);
        }

        /// <summary>
        /// A number, name, unit or text. An empty term ("#" or no text) is a placeholder box; a
        /// number is split at the decimal symbol and its fraction digits are drawn lowered by 8 px,
        /// as PrePainter measured them.
        /// </summary>
        private void PaintOperand(PaintEventArgs e)
        {
            string text = terms[Inc].Text;
            bool isUnitName = IsUnitName(text);
            if (isUnitName) text = text.Substring(1);

            if (text.Length == 0 || text == "#")
            {
                // The empty units place of a result (the right operand of "@", just before it in
                // postfix order) shows only while the region has focus.
                if (!Focused && Inc + 1 < terms.Length && terms[Inc + 1].Text == "@") return;
                CustomFillRectangle(e, curFontClr, 1 + mem[Inc].Size.Width / 3, mem[Inc].Size.Height * 2 / 9 + 2,
                    mem[Inc].Size.Width / 3, mem[Inc].Size.Height / 2 - 1, Inc);
                return;
            }

            Font regular = Font;
            if (isUnitName) Font = new Font(Font.Name, Font.Size, FontStyle.Italic);

            int decimalPos = IsIndexCanNotBeShown(terms[Inc].Text) ? -1 : text.IndexOf(GlobalParams.DecimalSymbol);
            if (decimalPos == -1)
                CustomStringDrawing(e, text, curFontClr, 0, 0, Inc);
            else
            {
                string whole = text.Substring(0, decimalPos);
                CustomStringDrawing(e, whole, curFontClr, 0, 0, Inc);
                CustomStringDrawing(e, text.Substring(decimalPos + 1), curFontClr, (int)e.Graphics.MeasureString(whole, Font).Width - 3, 8, Inc);
            }
            Font = regular;
        }

        private void PaintOperator(PaintEventArgs e)
        {
            string op = terms[Inc].Text;
            int c = mem[Inc].Center;
            int[] pm = mem[Inc].pm;
            if (pm == null || pm.Length == 0) return;

            if (pm.Length == 2)
            {
                // The sign sits in the gap right of the left operand: x0 + 1 .. x0 + 7 (9 px gap),
                // or x0 + 1 .. x0 + 9 for the 11 px gap of ":", "—" and "←".
                int x0 = mem[pm[0]].Location.X - mem[Inc].Location.X + mem[pm[0]].Size.Width;
                switch (op)
                {
                    case "+":
                        CustomLineDrawing(e, curLineClr, x0 + 1, c, x0 + 7, c, Inc);
                        CustomLineDrawing(e, curLineClr, x0 + 4, c - 3, x0 + 4, c + 3, Inc);
                        break;
                    case "-":
                        CustomLineDrawing(e, curLineClr, x0 + 1, c, x0 + 7, c, Inc);
                        break;
                    case "±":
                        CustomLineDrawing(e, curLineClr, x0 + 1, c - 1, x0 + 7, c - 1, Inc);
                        CustomLineDrawing(e, curLineClr, x0 + 4, c - 4, x0 + 4, c + 2, Inc);
                        CustomLineDrawing(e, curLineClr, x0 + 1, c + 4, x0 + 7, c + 4, Inc);
                        break;
                    case "=":
                        CustomLineDrawing(e, curLineClr, x0 + 1, c - 2, x0 + 7, c - 2, Inc);
                        CustomLineDrawing(e, curLineClr, x0 + 1, c + 1, x0 + 7, c + 1, Inc);
                        break;
                    case "≡":
                        CustomLineDrawing(e, curLineClr, x0 + 1, c - 3, x0 + 7, c - 3, Inc);
                        CustomLineDrawing(e, curLineClr, x0 + 1, c, x0 + 7, c, Inc);
                        CustomLineDrawing(e, curLineClr, x0 + 1, c + 3, x0 + 7, c + 3, Inc);
                        break;
                    case "≠":
                        CustomLineDrawing(e, curLineClr, x0 + 1, c - 2, x0 + 7, c - 2, Inc);
                        CustomLineDrawing(e, curLineClr, x0 + 1, c + 1, x0 + 7, c + 1, Inc);
                        CustomLineDrawing(e, curLineClr, x0 + 2, c + 4, x0 + 6, c - 5, Inc);
                        break;
                    case "<":
                        CustomLineDrawing(e, curLineClr, x0 + 7, c - 3, x0 + 1, c, Inc);
                        CustomLineDrawing(e, curLineClr, x0 + 1, c, x0 + 7, c + 3, Inc);
                        break;
                    case ">":
                        CustomLineDrawing(e, curLineClr, x0 + 1, c - 3, x0 + 7, c, Inc);
                        CustomLineDrawing(e, curLineClr, x0 + 7, c, x0 + 1, c + 3, Inc);
                        break;
                    case "≤":
                        CustomLineDrawing(e, curLineClr, x0 + 7, c - 4, x0 + 1, c - 1, Inc);
                        CustomLineDrawing(e, curLineClr, x0 + 1, c - 1, x0 + 7, c + 2, Inc);
                        CustomLineDrawing(e, curLineClr, x0 + 1, c + 4, x0 + 7, c + 4, Inc);
                        break;
                    case "≥":
                        CustomLineDrawing(e, curLineClr, x0 + 1, c - 4, x0 + 7, c - 1, Inc);
                        CustomLineDrawing(e, curLineClr, x0 + 7, c - 1, x0 + 1, c + 2, Inc);
                        CustomLineDrawing(e, curLineClr, x0 + 1, c + 4, x0 + 7, c + 4, Inc);
                        break;
                    case "*":
                        // A product with a unit on the right, or "@", has no gap and no dot.
                        if (mem[pm[1]].Location.X - mem[pm[0]].Location.X - mem[pm[0]].Size.Width >= 3)
                            CustomFillRectangle(e, curFontClr, x0 + 1, c - 1, 2, 2, Inc);
                        break;
                    case "@":
                        break;
                    case "/":
                        // The fraction bar: the denominator sits 1 px below the numerator.
                        int bar = mem[pm[0]].Location.Y - mem[Inc].Location.Y + mem[pm[0]].Size.Height;
                        CustomLineDrawing(e, curLineClr, 1, bar, mem[Inc].Size.Width - 2, bar, Inc);
                        break;
                    case "^":
                        break;
                    case "←":
                        // Definition, shown as ":=".
                        CustomFillRectangle(e, curFontClr, x0 + 1, c - 3, 2, 2, Inc);
                        CustomFillRectangle(e, curFontClr, x0 + 1, c + 1, 2, 2, Inc);
                        CustomLineDrawing(e, curLineClr, x0 + 4, c - 2, x0 + 9, c - 2, Inc);
                        CustomLineDrawing(e, curLineClr, x0 + 4, c + 1, x0 + 9, c + 1, Inc);
                        break;
                    case ":":
                        CustomFillRectangle(e, curFontClr, x0 + 4, c - 3, 2, 2, Inc);
                        CustomFillRectangle(e, curFontClr, x0 + 4, c + 1, 2, 2, Inc);
                        break;
                    case "—":
                        // Symbolic evaluation, shown as an arrow.
                        CustomLineDrawing(e, curLineClr, x0 + 1, c, x0 + 9, c, Inc);
                        CustomLineDrawing(e, curLineClr, x0 + 6, c - 3, x0 + 9, c, Inc);
                        CustomLineDrawing(e, curLineClr, x0 + 6, c + 3, x0 + 9, c, Inc);
                        break;
                    default:
                        // Other signs ("%", "$", "¤", "&", "|", "†") are drawn as their character.
                        PaintSmallText(e, op, x0, c);
                        break;
                }
            }
            else if (pm.Length == 1)
            {
                if (op == "!")
                {
                    int x1 = mem[pm[0]].Location.X - mem[Inc].Location.X + mem[pm[0]].Size.Width;
                    PaintSmallText(e, op, x1, c);
                }
                else if (op == "-")
                    CustomLineDrawing(e, curLineClr, 1, c, 7, c, Inc);
                else if (op == "+")
                {
                    CustomLineDrawing(e, curLineClr, 1, c, 7, c, Inc);
                    CustomLineDrawing(e, curLineClr, 4, c - 3, 4, c + 3, Inc);
                }
                else if (op == "±")
                {
                    CustomLineDrawing(e, curLineClr, 1, c - 1, 7, c - 1, Inc);
                    CustomLineDrawing(e, curLineClr, 4, c - 4, 4, c + 2, Inc);
                    CustomLineDrawing(e, curLineClr, 1, c + 4, 7, c + 4, Inc);
                }
                else
                    PaintSmallText(e, op, 0, c);
            }
        }

        private void PaintFunction(PaintEventArgs e)
        {
            string name = terms[Inc].Text;
            int[] pm = mem[Inc].pm;
            int w = mem[Inc].Size.Width, h = mem[Inc].Size.Height, c = mem[Inc].Center;
            int n = pm == null ? 0 : pm.Length;

            if (name == Function.Sqrt && n == 1)
            {
                // The radicand sits at (width - its width - 3, 2); the overbar runs above it.
                int x = mem[pm[0]].Location.X - mem[Inc].Location.X - 3;
                CustomLineDrawing(e, curLineClr, 1, h - h / 3, 3, h - h / 3 - 1, Inc);
                CustomLineDrawing(e, curLineClr, 3, h - h / 3 - 1, 5, h - 1, Inc);
                CustomLineDrawing(e, curLineClr, 5, h - 1, x, 0, Inc);
                CustomLineDrawing(e, curLineClr, x, 0, w - 1, 0, Inc);
            }
            else if (name == Function.Nthroot && n == 2)
            {
                // pm[0] is the radicand, pm[1] the degree drawn small at the radical's left.
                int rx = mem[pm[0]].Location.X - mem[Inc].Location.X - 3;
                int ry = mem[pm[0]].Location.Y - mem[Inc].Location.Y - 1;
                int hr = mem[pm[0]].Size.Height;
                CustomLineDrawing(e, curLineClr, rx - 4, ry + hr / 2 + 2, rx - 2, ry + hr + 1, Inc);
                CustomLineDrawing(e, curLineClr, rx - 2, ry + hr + 1, rx, ry, Inc);
                CustomLineDrawing(e, curLineClr, rx, ry, w - 1, ry, Inc);
            }
            else if (name == Function.Log && n == 2)
            {
                // "log", the base lowered after it, then the argument in brackets.
                int textHeight = (int)e.Graphics.MeasureString(name, Font).Height;
                CustomStringDrawing(e, name, curFontClr, 0, c - textHeight / 2, Inc);
                int ax = mem[pm[0]].Location.X - mem[Inc].Location.X;
                int ay = mem[pm[0]].Location.Y - mem[Inc].Location.Y;
                PaintBrackets(e, ax - 4, ax + mem[pm[0]].Size.Width, ay - 1, mem[pm[0]].Size.Height + 2, Inc);
            }
            else if (name == Function.Lim && n == 3)
            {
                // "lim" above the variable and the value it approaches, an arrow between them.
                int textHeight = (int)e.Graphics.MeasureString(name, Font).Height;
                CustomStringDrawing(e, name, curFontClr, 0, c - textHeight / 2 - textHeight / 2, Inc);
                int vx = mem[pm[1]].Location.X - mem[Inc].Location.X + mem[pm[1]].Size.Width;
                int vy = mem[pm[1]].Location.Y - mem[Inc].Location.Y + mem[pm[1]].Center;
                CustomLineDrawing(e, curLineClr, vx + 2, vy, vx + 10, vy, Inc);
                CustomLineDrawing(e, curLineClr, vx + 7, vy - 3, vx + 10, vy, Inc);
                CustomLineDrawing(e, curLineClr, vx + 7, vy + 3, vx + 10, vy, Inc);
            }
            else if (name == Function.Transpose && n == 1)
            {
                int x = mem[pm[0]].Location.X - mem[Inc].Location.X + mem[pm[0]].Size.Width;
                CustomStringDrawing(e, "T", curFontClr, x, 0, Inc);
            }
            else if ((name == Function.Abs || name == Function.Det) && n == 1)
            {
                CustomLineDrawing(e, curLineClr, 1, 0, 1, h - 1, Inc);
                CustomLineDrawing(e, curLineClr, w - 2, 0, w - 2, h - 1, Inc);
            }
            else if (name == Function.El && (n == 2 || n == 3))
            {
                // Element access: the indexes are drawn as subscripts, nothing else to draw.
            }
            else if ((name == Function.Alg || name == Function.Minor) && n == 3)
            {
                int textHeight = (int)e.Graphics.MeasureString("M", Font).Height;
                CustomStringDrawing(e, name.Substring(0, 1).ToUpper(), curFontClr, 0, c - 1 - textHeight / 2, Inc);
                int ax = mem[pm[0]].Location.X - mem[Inc].Location.X;
                int ay = mem[pm[0]].Location.Y - mem[Inc].Location.Y;
                PaintBrackets(e, ax - 4, ax + mem[pm[0]].Size.Width, ay - 1, mem[pm[0]].Size.Height + 2, Inc);
            }
            else if (!mem[Inc].IsCommonFunction && (name == Function.Mat || name == Function.Sys || name == Function.Line))
            {
                // A matrix is bracketed, a system gets a brace on its left, a line nothing.
                if (name == Function.Mat)
                    PaintBrackets(e, 0, w - 4, 0, h, Inc);
                else if (name == Function.Sys)
                {
                    CustomLineDrawing(e, curLineClr, 5, 0, 3, 2, Inc);
                    CustomLineDrawing(e, curLineClr, 3, 2, 3, h / 2 - 2, Inc);
                    CustomLineDrawing(e, curLineClr, 3, h / 2 - 2, 1, h / 2, Inc);
                    CustomLineDrawing(e, curLineClr, 1, h / 2, 3, h / 2 + 2, Inc);
                    CustomLineDrawing(e, curLineClr, 3, h / 2 + 2, 3, h - 3, Inc);
                    CustomLineDrawing(e, curLineClr, 3, h - 3, 5, h - 1, Inc);
                }
            }
            else if (mem[Inc].IsCommonFunction)
            {
                // The name, then the arguments in brackets, separated by the arguments separator.
                string text = IsUnitName(name) ? name.Substring(1) : name;
                if (text.Length == 0) text = "#";
                Rectangle bounds = mem[Inc].FunctionTextBounds;
                CustomStringDrawing(e, text, curFontClr, bounds.X, bounds.Y, Inc);
                if (n > 0)
                {
                    string separator = GlobalParams.ArgumentsSeparator.ToString();
                    int separatorWidth = (int)e.Graphics.MeasureString(separator, Font).Width;
                    int textHeight = (int)e.Graphics.MeasureString(text, Font).Height;
                    for (int i = 1; i < n; i++)
                    {
                        int sx = mem[pm[i]].Location.X - mem[Inc].Location.X - separatorWidth;
                        CustomStringDrawing(e, separator, curFontClr, sx, c - 1 - textHeight / 2, Inc);
                    }
                    PaintBrackets(e, bounds.Width, w - 4, 0, h, Inc);
                }
            }
        }

        /// <summary>
        /// A pair of round brackets: the left one in the 4 px at x = left, the right one in the
        /// 4 px at x = right, both from y = top over height.
        /// </summary>
        private void PaintBrackets(PaintEventArgs e, int left, int right, int top, int height, int memNo)
        {
            if (height < 4) return;
            Pen p = pen[curLineClr];
            int x = e.ClipRectangle.X + mem[memNo].Location.X;
            int y = e.ClipRectangle.Y + mem[memNo].Location.Y + top;
            // Each arc ends at the ellipse's points of parametric angle 100° and 260°. GDI+ takes
            // the angles from the centre, which on this narrow ellipse would leave a tall bracket
            // (a matrix) shorter than its content, so they are converted.
            float start = (float)(System.Math.Atan2((height - 1) * System.Math.Sin(System.Math.PI * 100 / 180), 6 * System.Math.Cos(System.Math.PI * 100 / 180)) * 180 / System.Math.PI);
            e.Graphics.DrawArc(p, x + left + 1, y, 6, height - 1, start, 2 * (180 - start));
            e.Graphics.DrawArc(p, x + right - 4, y, 6, height - 1, start - 180, 2 * (180 - start));
        }

        /// <summary>
        /// A sign drawn as text, centred on the line c, starting at x.
        /// </summary>
        private void PaintSmallText(PaintEventArgs e, string text, int x, int c)
        {
            int textHeight = (int)e.Graphics.MeasureString(text, Font).Height;
            CustomStringDrawing(e, text, curFontClr, x - 2, c - textHeight / 2, Inc);
        }

        /// <summary>
        /// The caret: watch[0] is the term, watch[1] the position in it (-1 before the term; in a
        /// number or function name, after the character watch[1]; otherwise after the term).
        /// </summary>
        private void PaintCaret(PaintEventArgs e)
        {
            int t = watch[0];
            if (t < 0 || t >= mem.Length || mem[t] == null) return;

            int x;
            string text = terms[t].Text;
            if (watch[1] < 0)
                x = 0;
            else if ((terms[t].Type == TermType.Operand || mem[t].IsCommonFunction) && text.Length > 0 && text != "#" && watch[1] < text.Length)
            {
                string before = text.Substring(0, watch[1] + 1);
                if (IsUnitName(before)) before = before.Substring(1);
                x = (int)e.Graphics.MeasureString(before, Font).Width - 2;
                if (mem[t].IsCommonFunction) x += mem[t].FunctionTextBounds.X;
            }
            else if (mem[t].IsCommonFunction && watch[1] >= text.Length)
                x = mem[t].FunctionTextBounds.Right;
            else
                x = mem[t].Size.Width;

            int top = mem[t].IsCommonFunction ? mem[t].FunctionTextBounds.Y : 0;
            int bottom = mem[t].IsCommonFunction ? mem[t].FunctionTextBounds.Bottom : mem[t].Size.Height;
            CustomLineDrawing(e, 0, x, top, x, bottom - 1, t);
        }
    }
}
