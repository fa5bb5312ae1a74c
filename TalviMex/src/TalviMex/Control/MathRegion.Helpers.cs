/*
 * Provides the helper members of a math region control. Its drawing helpers place each shape or
 * string relative to a term's laid-out Location in mem and, for terms flagged Duplicate, draw it
 * again at AltLoc with pen or brush 0. ToXml and FromXml persist per-region number-format
 * settings, and Copy and Paste move selected terms through the clipboard as standard expression
 * strings. CreateControlContent, RegisterCommandsFrom and ReEvaluateCorrection build and refresh a
 * units dialog (jm) from the parts of the term list on each side of an "=" or "|" root. The index
 * helpers treat terms and mem as postfix lists, where a function follows its operands and pm holds
 * child indices; they move the jf pair when extending a selection and the je pair when placing the
 * cursor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using TalviMex.Manager;
using TalviMex.Math;
using TalviMex.Math.Numeric;
using TalviMex.Math.Symbolic;

namespace TalviMex.Control
{
    public partial class MathRegion : RegionEvaluable, IRegionWithEditableText, IRegionWithInputData, IRegionWithTooltip
    {
        /// <summary>
        /// x1 and y1 are offsets from the term's Location, shifted again by the clip rectangle
        /// origin; x2 and y2 are the width and height. For example, a term at (10,4) with x1=2
        /// fills from (clip.X+12, clip.Y+4+y1).
        /// </summary>
        public void CustomFillRectangle(PaintEventArgs e, int brushNo, int x1, int y1, int x2, int y2, int memNo)
        {
            e.Graphics.FillRectangle(brush[brushNo], e.ClipRectangle.X + mem[memNo].Location.X + x1, e.ClipRectangle.Y + mem[memNo].Location.Y + y1, x2, y2);
            if (mem[memNo].Duplicate)
                e.Graphics.FillRectangle(brush[0], e.ClipRectangle.X + mem[memNo].AltLoc.X + x1, e.ClipRectangle.Y + mem[memNo].AltLoc.Y + y1, x2, y2);
        }

        /// <summary>
        /// Uses the same placement rules as CustomFillRectangle. The Duplicate copy always uses
        /// brush 0, whatever brushNo was passed.
        /// </summary>
        public void CustomFillEllipse(PaintEventArgs e, int brushNo, int x1, int y1, int x2, int y2, int memNo)
        {
            e.Graphics.FillEllipse(brush[brushNo], e.ClipRectangle.X + mem[memNo].Location.X + x1, e.ClipRectangle.Y + mem[memNo].Location.Y + y1, x2, y2);
            if (mem[memNo].Duplicate)
                e.Graphics.FillEllipse(brush[0], e.ClipRectangle.X + mem[memNo].AltLoc.X + x1, e.ClipRectangle.Y + mem[memNo].AltLoc.Y + y1, x2, y2);
        }

        /// <summary>
        /// Outlines the rectangle with pen[penNo] using the same placement as the fill helpers, and
        /// draws the duplicate copy with pen 0.
        /// </summary>
        public void CustomDrawRectangle(PaintEventArgs e, int penNo, int x1, int y1, int x2, int y2, int memNo)
        {
            e.Graphics.DrawRectangle(pen[penNo], e.ClipRectangle.X + mem[memNo].Location.X + x1, e.ClipRectangle.Y + mem[memNo].Location.Y + y1, x2, y2);
            if (mem[memNo].Duplicate)
                e.Graphics.DrawRectangle(pen[0], e.ClipRectangle.X + mem[memNo].AltLoc.X + x1, e.ClipRectangle.Y + mem[memNo].AltLoc.Y + y1, x2, y2);
        }

        /// <summary>
        /// Outlines an ellipse with the same placement rules; the duplicate copy at AltLoc always
        /// uses pen 0.
        /// </summary>
        public void CustomDrawEllipse(PaintEventArgs e, int penNo, int x1, int y1, int x2, int y2, int memNo)
        {
            e.Graphics.DrawEllipse(pen[penNo], e.ClipRectangle.X + mem[memNo].Location.X + x1, e.ClipRectangle.Y + mem[memNo].Location.Y + y1, x2, y2);
            if (mem[memNo].Duplicate)
                e.Graphics.DrawEllipse(pen[0], e.ClipRectangle.X + mem[memNo].AltLoc.X + x1, e.ClipRectangle.Y + mem[memNo].AltLoc.Y + y1, x2, y2);
        }

        /// <summary>
        /// Defaults to brush[brushNo] and only overrides it when curFontClr is 0, the term is an
        /// Operand or Unit, and the region's TextColor matches the system WindowText colour. In
        /// that case quoted string literals get a fixed dark red brush and unit terms a pure blue
        /// brush.
        /// </summary>
        public void CustomStringDrawing(PaintEventArgs e, string text, int brushNo, int x1, int y1, int memNo)
        {
            Brush texture = brush[brushNo];
            Font obj;
            if (this.curFontClr == 0)
            {
                if (mem[memNo].Type == TermType.Operand || mem[memNo].Type == TermType.Unit)
                {
                    Color mode = this.TextColor;
                    if (mode.ToArgb() == SystemColors.WindowText.ToArgb())
                    {
                        // Passing position 0 means a one-character text never counts as a literal.
                        // Longer text must start and end with _stringLiteralQuote.
                        if (IsStringLiteral(mem[memNo].Text, 0))
                        {
                            texture = new SolidBrush(Color.FromArgb(163, 21, 21));
                        }
                        else if (mem[memNo].IsUnit)
                        {
                            texture = new SolidBrush(Color.FromArgb(0, 0, 255));
                        }
                    }
                }
            }

            // Absolute terms are drawn with a bold copy of the region font; all other terms use
            // the font unchanged.
            if (mem[memNo].IsAbsolute)
                obj = new Font(this.Font, FontStyle.Bold);
            else
                obj = (Font)this.Font;


            // The Duplicate copy at AltLoc uses brush[0], not the colour chosen above.
            e.Graphics.DrawString(text, obj, texture, e.ClipRectangle.X + mem[memNo].Location.X + x1, e.ClipRectangle.Y + mem[memNo].Location.Y + y1);
            if (mem[memNo].Duplicate)
                e.Graphics.DrawString(text, obj, brush[0], e.ClipRectangle.X + mem[memNo].AltLoc.X + x1, e.ClipRectangle.Y + mem[memNo].AltLoc.Y + y1);
        }

        /// <summary>
        /// Here x2 and y2 are an end point relative to the term's Location, not a size. The clip
        /// rectangle origin is not added in this method; the coordinates go to the Pen-based
        /// overload as they are.
        /// </summary>
        public void CustomLineDrawing(PaintEventArgs e, int penNo, int x1, int y1, int x2, int y2, int memNo)
        {
            CustomLineDrawing(e, pen[penNo], mem[memNo].Location.X + x1, mem[memNo].Location.Y + y1, mem[memNo].Location.X + x2, mem[memNo].Location.Y + y2);
            if (mem[memNo].Duplicate)
                CustomLineDrawing(e, pen[0], mem[memNo].AltLoc.X + x1, mem[memNo].AltLoc.Y + y1, mem[memNo].AltLoc.X + x2, mem[memNo].AltLoc.Y + y2);
        }

        /// <summary>
        /// Puts the editing fields back to their initial values. Setting jf to {-1,-1} is the value
        /// the selection helpers test for "nothing selected", and je becomes {0,0}. The fields are
        /// reset before MemoryUpdate and RefreshContent run, so both see the cleared state.
        /// </summary>
        private void MemoryReset()
        {
            this.jc = 0;
            this.jg = false;
            this.jd = -1;
            this.ix = null;
            this.bracket = false;
            this.je = new int[2];
            this.jf = new int[2]
      {
        -1,
        -1
      };
            this.ActiveTerm = Term.Empty;
            this.MemoryUpdate(Resources.Msg.mathregion_change);
            this.RefreshContent();
        }

        /// <summary>
        /// Writes each setting as an attribute only when it differs from the global default. When
        /// FromXml reads the file back, a missing attribute falls back to the parsing context's
        /// value.
        /// </summary>
        public override void ToXml(XmlTextWriter writer, FileParsingContext parsingContext)
        {
            // Nothing is written when the fraction type is NotDefined or equal to
            // GlobalParams.FractionsTypeNumeric.
            if (fraction_type != FractionsType.NotDefined && fraction_type != GlobalParams.FractionsTypeNumeric)
            {
                switch (fraction_type)
                {
                    case FractionsType.Improper:
                        writer.WriteAttributeString(Settings.FractionsTypeXmlNode, Settings.FractionsTypeValueImproper);
                        break;

                    case FractionsType.Mixed:
                        writer.WriteAttributeString(Settings.FractionsTypeXmlNode, Settings.FractionsTypeValueMixed);
                        break;

                    case FractionsType.Proper:
                        writer.WriteAttributeString(Settings.FractionsTypeXmlNode, Settings.FractionsTypeValueProper);
                        break;
                }
            }

            if (GetDecimalPlaces() != GlobalParams.DecimalPlaces)
                writer.WriteAttributeString(Settings.DecimalPlacesXmlNode, GetDecimalPlaces().ToString());

            if (GetExponentialThreshold() != GlobalParams.ExponentialThreshold)
                writer.WriteAttributeString(Settings.ExponentialThresholdXmlNode, GetExponentialThreshold().ToString());

            // This attribute appears only when the flag is true, and its value is then the
            // lowercase "true".
            if (HideUnitConversion())
                writer.WriteAttributeString(Settings.HideUnitConversionXmlNode, HideUnitConversion().ToString().ToLower());

            base.ToXml(writer, parsingContext);
        }

        /// <summary>
        /// Decimal places, exponential threshold and fraction type each fall back to parsingContext
        /// when their attribute is missing or empty. Convert.ToInt32 and Convert.ToBoolean throw on
        /// text they cannot parse.
        /// </summary>
        public override void FromXml(XmlTextReader reader, FileParsingContext parsingContext)
        {
            if (!String.IsNullOrEmpty(reader.GetAttribute(Settings.DecimalPlacesXmlNode)))
                SetDecimalPlaces(Convert.ToInt32(reader.GetAttribute(Settings.DecimalPlacesXmlNode)));
            else
                SetDecimalPlaces(parsingContext.DecimalPlaces);

            if (!String.IsNullOrEmpty(reader.GetAttribute(Settings.ExponentialThresholdXmlNode)))
                SetExponentialThreshold(Convert.ToInt32(reader.GetAttribute(Settings.ExponentialThresholdXmlNode)));
            else
                SetExponentialThreshold(parsingContext.ExponentialThreshold);

            // This setting has no fallback. When the attribute is absent the setter is not called
            // and the current value is kept.
            if (!String.IsNullOrEmpty(reader.GetAttribute(Settings.HideUnitConversionXmlNode)))
                SetHideUnitConversion(Convert.ToBoolean(reader.GetAttribute(Settings.HideUnitConversionXmlNode)));

            FractionsType fractionsType = FractionsType.NotDefined;
            string s = reader.GetAttribute(Settings.FractionsTypeXmlNode);
            // When the old attribute name is present and non-empty, its value replaces the new
            // attribute's value.
            if (!String.IsNullOrEmpty(reader.GetAttribute(Settings.FractionsTypeXmlNode_Old)))
                s = reader.GetAttribute(Settings.FractionsTypeXmlNode_Old);
            switch (s)
            {
                case Settings.FractionsTypeValueProper:
                    fractionsType = FractionsType.Proper;
                    break;

                case Settings.FractionsTypeValueMixed:
                    fractionsType = FractionsType.Mixed;
                    break;

                case Settings.FractionsTypeValueImproper:
                    fractionsType = FractionsType.Improper;
                    break;

                // Unknown or missing text, including null, takes the fraction type from the
                // parsing context.
                default:
                    fractionsType = parsingContext.FractionType;
                    break;
            }
            fraction_type = fractionsType;

            base.FromXml(reader, parsingContext);
        }

        /// <summary>
        /// When nothing is selected (index -1), or the selection converts to an empty string,
        /// base.Copy handles the request instead.
        /// </summary>
        public override bool Copy()
        {
            if (SelectedTermsIndexes[0] == -1)
                return base.Copy();

            string s = TalviMex.Manager.Converter.ToStringStandard(GetSelectedTerms());
            if (!String.IsNullOrEmpty(s))
            {
                Clipboard.SetDataObject((object)s);
                return true;
            }
            return base.Copy();
        }

        /// <summary>
        /// Accepts only single-line Unicode text. The text is converted from the standard decimal
        /// symbol and argument separator to the current ones, parsed into terms and sent as a
        /// command. A parse failure, or SimpleCorrectionBeforeEvaluation returning true (which
        /// throws on purpose), falls through to base.Paste.
        /// </summary>
        public override bool Paste()
        {
            // The upper bound uses > rather than >=, so a cursor index equal to terms.Length still
            // takes the term-paste path.
            if (CurrentTermIndexes[0] < 0 || CurrentTermIndexes[0] > terms.Length)
                return base.Paste();

            string s = string.Empty;
            IDataObject dataObject = Clipboard.GetDataObject();
            if (dataObject.GetDataPresent(DataFormats.UnicodeText))
            {
                s = (string)dataObject.GetData(DataFormats.UnicodeText);
                if (!String.IsNullOrEmpty(s) && s.IndexOfAny(new char[2] { '\r', '\n' }) == -1)
                {
                    try
                    {
                        Term[] t = TalviMex.Manager.Converter.ToTerms(TalviMex.Manager.Converter.CorrectExpressionString(s, GlobalParams.DecimalSymbolStandard, GlobalParams.DecimalSymbol, GlobalParams.ArgumentsSeparatorStandard, GlobalParams.ArgumentsSeparator));
                        if (SimpleCorrectionBeforeEvaluation(ref t))
                            throw new Exception();
                        OnCommandSend(t);
                        return true;
                    }
                    catch
                    { }
                }
            }
            return base.Paste();
        }

        /// <summary>
        /// A single selected term gives Constant when its text is a number and Variable otherwise.
        /// Several terms give MathExpression, and a null selection gives None.
        /// </summary>
        public override RegionSelectionStatus GetSelectionStatus()
        {
            Term[] terms = GetSelectedTerms();
            if (terms != null)
            {
                if (terms.Length == 1)
                {
                    if (MathMethods.IsNumber(terms[0].Text))
                        return RegionSelectionStatus.Constant;
                    return RegionSelectionStatus.Variable;
                }
                return RegionSelectionStatus.MathExpression;
            }
            return RegionSelectionStatus.None;
        }

        /// <summary>
        /// Three term shapes count as empty, all compared by text and type: a lone empty operand;
        /// two empty operands, "=", an empty operand and a close bracket; and two empty operands
        /// followed by a close bracket.
        /// </summary>
        public override bool IsEmpty()
        {
            if (Terms.Length == 1 && Terms[0].Text == _emptyString && Terms[0].Type == TermType.Operand)
                return true;
            if (Terms.Length == 5 && Terms[0].Text == _emptyString && Terms[0].Type == TermType.Operand && Terms[1].Text == _emptyString && Terms[1].Type == TermType.Operand && Terms[2].Text == "=" && Terms[2].Type == TermType.Function && Terms[3].Text == _emptyString && Terms[3].Type == TermType.Operand && Terms[4].Text == _closeBracket && Terms[4].Type == TermType.Function)
                return true;
            if (Terms.Length == 3 && Terms[0].Text == _emptyString && Terms[0].Type == TermType.Operand && Terms[1].Text == _emptyString && Terms[1].Type == TermType.Operand && Terms[2].Text == _closeBracket && Terms[2].Type == TermType.Function)
                return true;
            return false;
        }

        /// <summary>
        /// The unit starts as 1 when Units holds only the empty placeholder, otherwise as the
        /// converted Units; it is then simplified. The units of the evaluated right-hand side of
        /// "=" or "|" are multiplied in whenever they are not 1.
        /// </summary>
        public void CreateControlContent(System.Windows.Forms.Control control)
        {
            ApplyInitialCorrections();
            MItem unit;
            if (Units.Length == 1 && Units[0].Text == _emptyString)
                unit = 1;
            else
                unit = TalviMex.Math.Symbolic.Converter.ToMItem(Units);
            unit = TalviMex.Math.Symbolic.Expression.SimplifyEx(unit, new Store());
            string desc = DescriptionText;
            Term[][] tMain = null;
            Term[] t = Terms;
            // In the "=" case, an evaluation failure is swallowed, so num stays null and the unit
            // keeps only the region's own Units.
            int equalCorrIndex = TalviMex.Manager.Expression.IndexOf(t, new Term[] { new Term("=", TermType.Function, 2) });
            TNumber num = null;
            if (equalCorrIndex != -1)
            {
                tMain = TalviMex.Manager.Expression.Split(Terms, equalCorrIndex);
                try
                {
                    Store store = new Store();
                    num = Decision.NumericCalculation(tMain[1], ref store);
                    if (num.obj.Units != 1)
                        unit = unit * num.obj.Units;
                }
                catch
                { }
            }
            else
            {
                // In the "|" case a zero result is raised as DivideOnZero so that it goes through
                // the same retry path as a real division by zero. Other EvaluationExceptions are
                // caught and ignored; other exception types are not caught here.
                Term[] t1 = Terms;
                int vectorCorrIndex = TalviMex.Manager.Expression.IndexOf(t1, new Term[] { new Term("|", TermType.Function, 2) });
                if (vectorCorrIndex != -1)
                {
                    tMain = TalviMex.Manager.Expression.Split(Terms, vectorCorrIndex);
                    try
                    {
                        new Store();
                        num = TalviMex.Math.Numeric.Expression.Calculate(tMain[1], new Store());
                        if (num == 0)
                            throw new EvaluationException(Errors.DivideOnZero);
                        if (num.obj.Units != 1)
                            unit = unit * num.obj.Units;
                    }
                    catch (EvaluationException ex)
                    {
                        // The retry copies the right side with every empty or unknown-variable
                        // operand replaced by "0", so units can still be derived from the known
                        // terms. Only the unit is taken from this result; num keeps its first
                        // value, or stays null if Calculate threw.
                        if (ex.ErrorId == Errors.DivideOnZero)
                        {
                            try
                            {
                                Term[] terms = new Term[tMain[1].Length];
                                for (int k = 0; k < terms.Length; k++)
                                    if (tMain[1][k].Type == TermType.Operand && (tMain[1][k].Text == _emptyString || tMain[1][k].Text == _unknownVariable))
                                        terms[k] = new Term("0", TermType.Operand, 0);
                                    else
                                        terms[k] = new Term(tMain[1][k]);
                                new Store();
                                TNumber num2 = TalviMex.Math.Numeric.Expression.Calculate(terms, new Store());
                                if (num2.obj.Units != 1)
                                    unit = unit * num2.obj.Units;
                            }
                            catch { }
                        }
                    }
                }
            }

            // With no description set, the left side's text is used, with number signs removed,
            // "*" turned into spaces and braces turned into parentheses.
            if (String.IsNullOrEmpty(desc) && (tMain != null) && (tMain.Length > 0))
            {
                desc = TalviMex.Manager.Converter.ToString(tMain[0]).Replace(_numberSign, String.Empty).Replace('*', ' ').Replace('{', '(').Replace('}', ')');
            }
            // The boolean arguments are whether the terms contain "=" and whether jo or
            // ShowDescription is set. RegisterCommandsFrom is attached so that edits made in the
            // dialog are written back into the terms.
            jm = new UnitsForm(unit, control, desc, num, -1, equalCorrIndex != -1, jo || ShowDescription);
            jm.AddUnitsUpdateHandler(new UnitsUpdateHandler(RegisterCommandsFrom));
            int cWidth = 0;
            int cHeight = 0;
            // Sizes the container to the right-most and bottom-most edges of the child controls it
            // holds once the dialog has been created; with no children the size is 0×0.
            foreach (System.Windows.Forms.Control c in control.Controls)
            {
                if (cWidth < c.Right)
                    cWidth = c.Right;
                if (cHeight < c.Bottom)
                    cHeight = c.Bottom;
            }
            control.Size = new Size(cWidth, cHeight);
        }

        /// <summary>
        /// Does nothing when the terms contain no "|". Otherwise it rebuilds the list in this
        /// order: the left operand of "|", one operand holding the unit field text, the dialog's
        /// unit terms, then ")" and "|". Blank unit text becomes the empty placeholder, and checked
        /// description text is wrapped in _stringLiteralQuote. Example: a 3-term left side with two
        /// unit terms gives an array of 3+1+2+2=8 terms.
        /// </summary>
        private void RegisterCommandsFrom(UnitsForm ctrl)
        {
            Term[] terms = this.terms;
            int i = TalviMex.Manager.Expression.IndexOf(terms, new Term[] { new Term("|", TermType.Function, 2) });
            if (i == -1)
                return;

            // The length of the first part from SplitSingle is the number of terms copied over
            // unchanged.
            i = TalviMex.Manager.Expression.SplitSingle(this.terms, i, 0).Length;
            Term[] ut = new Term[] { new Term(String.IsNullOrEmpty(ctrl.UnitField.Text) ? _emptyString : ctrl.DescriptionChecked ? _stringLiteralQuote + ctrl.UnitField.Text + _stringLiteralQuote : ctrl.UnitField.Text, TermType.Operand, 0) };
            Term[] tmt = ctrl.UnitsTerms.ToTerms();
            Term[] tl = new Term[i + ut.Length + tmt.Length + 2];
            int j = 0;
            for (int k = 0; k < i; k++)
                tl[j++] = new Term(this.terms[k]);
            for (int k = 0; k < ut.Length; k++)
                tl[j++] = ut[k];
            for (int k = 0; k < tmt.Length; k++)
                tl[j++] = tmt[k];
            tl[j++] = new Term(")", TermType.Function, 2);
            tl[j++] = new Term("|", TermType.Function, 2);
            this.Terms = tl;
            // The new terms are laid out again and then re-evaluated.
            this.MemoryUpdate();
            this.RequestForEvaluation();
        }

        /// <summary>
        /// Repeats the "=" branch of CreateControlContent to refresh an already open dialog, and
        /// returns early until jm has been created. num starts at 0 instead of null, so the dialog
        /// always receives a number even when evaluation fails.
        /// </summary>
        private void ReEvaluateCorrection()
        {
            if (jm == null)
                return;
            this.ApplyInitialCorrections();
            MItem unit;
            if (Units.Length == 1 && Units[0].Text == _emptyString)
                unit = 1;
            else
                unit = TalviMex.Math.Symbolic.Converter.ToMItem(Units);
            unit = TalviMex.Math.Symbolic.Expression.SimplifyEx(unit, new Store());
            Term[][] tMain = null;
            Term[] t = Terms;
            int equalCorrIndex = TalviMex.Manager.Expression.IndexOf(t, new Term[] { new Term("=", TermType.Function, 2) });
            TNumber num = (TNumber)0d;
            if (equalCorrIndex != -1)
            {
                tMain = TalviMex.Manager.Expression.Split(Terms, equalCorrIndex);
                try
                {
                    Store store = new Store();
                    num = Decision.NumericCalculation(tMain[1], ref store);
                    if (num.obj.Units != 1)
                        unit = unit * num.obj.Units;
                }
                catch
                { }
            }

            jm.ReEvaluate(unit, num);
        }

        /// <summary>
        /// Finds the root the same way GetSelectedSide does. When the root is "=", index e is
        /// compared with the leftmost leaf of the right side. Example: postfix x,5,= has right-side
        /// leaf 1, so e=0 gives Preceding and e=1 gives Following; any other root gives Outside.
        /// </summary>
        private MathRegion.CorrectionPosition CheckCorrectionIndex(int e)
        {
            int c = mem.Length - 1;
            if (mem[c].Type == TermType.Function && mem[c].Text == _closeBracket)
            {
                // When the last term is a close bracket, the term just before its second child's
                // leftmost leaf is the root of its first child.
                c = LocateTermIndexes(mem[c].pm[1]) - 1;
            }
            if (mem != null && mem[c].Type == TermType.Function && mem[c].Text == "=")
                if (LocateTermIndexes(mem[c].pm[1]) > e)
                    return MathRegion.CorrectionPosition.Preceding;
                else
                    return MathRegion.CorrectionPosition.Following;

            return MathRegion.CorrectionPosition.Outside;
        }

        /// <summary>
        /// Selects one side of a two-child "|" or "=" root, but only when a single-point selection
        /// exists (jf[0]==jf[1] and not -1). It returns the left part when that index is below the
        /// left part's length, and the right part otherwise; in every other case it returns all
        /// terms.
        /// </summary>
        internal Term[] GetSelectedSide()
        {
            int d;
            int length = terms.Length;
            d = length - 1;
            if (terms[d].Type == TermType.Function && terms[d].Text == _closeBracket)
                d = LocateTermIndexes(mem[mem.Length - 1].pm[1]) - 1;
            if (terms != null)
                if (terms[d].Type == TermType.Function && jf[0] != -1 && jf[0] == jf[1])
                    if (terms[d].Text == "|" || terms[d].Text == "=")
                        if (terms[d].ChildCount == 2)
                        {
                            Term[][] t = TalviMex.Manager.Expression.Split(terms, d);
                            if (jf[0] < t[0].Length)
                                return t[0];
                            else
                                return t[1];
                        }
            return terms;
        }

        /// <summary>
        /// Works like GetSelectedSide but only for "=", and decides by the cursor index je[0]
        /// rather than the selection.
        /// </summary>
        private Term[] GetCurrentTerms()
        {
            int d;
            int length = terms.Length;
            d = length - 1;
            if (terms[d].Type == TermType.Function && terms[d].Text == _closeBracket)
                d = LocateTermIndexes(mem[mem.Length - 1].pm[1]) - 1;
            if (terms != null)
                if (terms[d].Type == TermType.Function && je[0] != -1 && terms[d].Text == "=" && terms[d].ChildCount == 2)
                {
                    Term[][] t = TalviMex.Manager.Expression.Split(terms, d);
                    if (je[0] < t[0].Length)
                        return t[0];
                    else
                        return t[1];
                }
            return terms;
        }

        /// <summary>
        /// Orders jf so that jf[0] &lt;= jf[1], then widens the range until it covers whole
        /// subtrees. First every non-operand in the range pulls in its leaves. Then, for ranges
        /// longer than one term, the end moves to any visible later term whose first child starts
        /// inside (jf[0], jf[1]], or that has at least two children inside the range. A final pass
        /// pulls in leaves again.
        /// </summary>
        private void ShiftMemorySelection()
        {
            if (jf[0] != -1 && jf[1] != -1)
            {
                if (jf[0] > jf[1])
                {
                    int l1 = jf[1];
                    jf[1] = jf[0];
                    jf[0] = l1;
                }
                for (int i = jf[0]; i <= jf[1]; i++)
                {
                    if (mem[i].Type != TermType.Operand)
                        ExtendSelection(i);
                }
                if (jf[0] != jf[1])
                {
                    for (int i = jf[0]; i < mem.Length; i++)
                    {
                        if (!mem[i].IsHidden)
                            if (mem[i].pm != null)
                                if (mem[i].pm.Length > 0)
                                {
                                    int start = LocateTermIndexes(mem[i].pm[0]);
                                    // jf[1] can grow while this loop runs, so later terms are
                                    // tested against the widened end.
                                    if (jf[1] < i)
                                        if (jf[1] >= start)
                                            if (jf[0] < start)
                                                jf[1] = i;
                                }
                    }
                    for (int i = jf[0]; i < mem.Length; i++)
                    {
                        if (!mem[i].IsHidden)
                            if (IsChildOf(i))
                                if (i > jf[1])
                                    jf[1] = i;
                    }
                }
                for (int i = jf[0]; i <= jf[1]; i++)
                {
                    if (!mem[i].IsHidden)
                        if (mem[i].Type != TermType.Operand)
                            ExtendSelection(i);
                }
            }
        }

        /// <summary>
        /// Recurses through the children of a function term down to its leaves, and widens jf to
        /// include each leaf index. A term with no children is treated as a leaf. It does nothing
        /// while either end of jf is -1.
        /// </summary>
        private void ExtendSelection(int n)
        {
            if (jf[0] < 0 || jf[1] < 0)
                return;
            if (mem[n].Type != TermType.Operand)
                if (mem[n].pm != null)
                    if (mem[n].pm.Length > 0)
                    {
                        for (int i = 0; i < mem[n].pm.Length; i++)
                            ExtendSelection(mem[n].pm[i]);
                        return;
                    }
            if (n < jf[0])
            {
                jf[0] = n;
                return;
            }
            if (n > jf[1])
                jf[1] = n;
        }

        /// <summary>
        /// A term with two or more children counts as inside the selection once two of its children
        /// do, tested recursively. Any other term counts when its own index lies within jf.
        /// </summary>
        private bool IsChildOf(int n)
        {
            if (jf[0] < 0 || jf[1] < 0)
                return false;
            int c = 0;
            if (mem[n].pm != null)
                if (mem[n].pm.Length > 1)
                {
                    for (int i = 0; i < mem[n].pm.Length; i++)
                    {
                        if (IsChildOf(mem[n].pm[i]))
                            c++;
                        if (c == 2)
                            return true;
                    }
                    return false;
                }
            if (n >= jf[0] && n <= jf[1])
                return true;
            return false;
        }

        /// <summary>
        /// Follows first children down to the leftmost leaf. Because the list is postfix, that leaf
        /// has the lowest index in the subtree; for x,5,= and e=2 the result is 0.
        /// </summary>
        private int LocateTermIndexes(int e)
        {
            if (mem[e].Type != TermType.Operand)
                if (mem[e].pm != null)
                    if (mem[e].pm.Length > 0)
                        return LocateTermIndexes(mem[e].pm[0]);
            return e;
        }

        /// <summary>
        /// Returns {term index, character position} for the first visible term whose bounds contain
        /// the mouse point, or {-1, 0} when there is none. A scratch 1×1 bitmap supplies the
        /// Graphics used for measuring text.
        /// </summary>
        private int[] SearchCurrentTerm(MouseEventArgs e)
        {
            if (mem == null)
                PrePainter();
            Bitmap canvas = new Bitmap(1, 1);
            jj = Graphics.FromImage(canvas);
            // char index could be -1 (incoming input focus)
            // 0 - first symbol of the term, < text.length - is not last symbol position. If char index value > = text.length, last symbol cursor is to be set.
            int[] m = new int[2] { -1, 0 };
            for (int i = 0; i < mem.Length; i++)
            {
                if (!mem[i].IsHidden && mem[i].Location.X < e.X && mem[i].Location.X + mem[i].Size.Width > e.X && mem[i].Location.Y < e.Y && mem[i].Location.Y + mem[i].Size.Height > e.Y && m[0] == -1)
                {
                    m[0] = i;
                    int re;
                    string str = String.Empty;
                    bool l = false;
                    // Characters are added one at a time and the text so far is measured. A hit is
                    // a click within half a character's width around the end of that prefix, with
                    // a 2-pixel shift. In non-numeric text the first decimal symbol is left out of
                    // the measured prefix.
                    if (mem[i].Type == TermType.Operand || mem[i].IsCommonFunction)
                    {
                        for (re = 0; re < mem[i].Text.Length; re++)
                        {
                            if (IsNumber(mem[i].Text) || mem[i].Text.IndexOf(GlobalParams.DecimalSymbol) != re)
                                str += mem[i].Text[re];
                            float mX = jj.MeasureString(str, Font).Width;
                            float mXO = jj.MeasureString(str[str.Length - 1].ToString(), Font).Width / 2;
                            if (e.X > mem[i].Location.X + mX - mXO - 2 && e.X < mem[i].Location.X + mX + mXO - 2)
                            {
                                m[1] = re;
                                l = true;
                                break;
                            }
                        }
                    }
                    if (l)
                        break;
                    // With no character hit, a click in the term's left half gives -1, a common
                    // function gives its text length, and anything else gives 0.
                    if (e.X < mem[i].Location.X + mem[i].Size.Width / 2 - 2)
                    {
                        m[1] = -1;
                        break;
                    }
                    if (mem[i].IsCommonFunction)
                    {
                        m[1] = mem[i].Text.Length;
                        break;
                    }
                    m[1] = 0;
                    break;
                }
            }
            return m;
        }

        /// <summary>
        /// Turns a selection into a cursor. The cursor goes to the selection end, or to 0 if that
        /// index is past the layout. The character position is the last character of an operand and
        /// 0 for other terms, and the selection is then cleared.
        /// </summary>
        private void if_has_current()
        {
            if (jf[0] != -1 && jf[1] != -1)
            {
                je[0] = jf[1];
                if (je[0] >= mem.Length)
                    je[0] = 0;
                je[1] = mem[je[0]].Type == TermType.Operand ? mem[je[0]].Text.Length - 1 : 0;
                jf[0] = jf[1] = -1;
            }
        }

        /// <summary>
        /// Walks forward in postfix order: each operand adds one to depth, and a function with n
        /// children removes n-1. The first index where depth drops to zero or below is the parent.
        /// Example: for a,b,+ both d=0 and d=1 return 2, while the root returns d itself.
        /// </summary>
        private int FindParentIndex(int d)
        {
            int nextIndex = d + 1;
            int depth = 0;
            for (; nextIndex < terms.Length; nextIndex++)
            {
                if (terms[nextIndex].Type != TermType.Operand)
                    depth = depth - (terms[nextIndex].ChildCount - 1);
                else
                    depth++;
                if (depth <= 0)
                    return nextIndex;
            }
            return d;
        }

        /// <summary>
        /// Climbs from d to its parent while the new term's priority is not above the parent's, the
        /// parent's priority is at most 8, and d is the parent's last child. Each climb moves je to
        /// the parent with character 0. The climb stops at the root or below an operand, operator
        /// or unit parent; there a unit or absolute unit-type term moves je[1] one position right.
        /// </summary>
        private int FindInsertionIndex(int d, Term term)
        {
            int j = FindParentIndex(d);
            if (j == d || mem[j].Type == TermType.Operand || mem[j].Type == TermType.Operator || mem[j].Type == TermType.Unit)
            {
                if (mem[d].Type == TermType.Unit)
                    if (mem[d].IsUnit || mem[d].IsAbsolute)
                        je[1]++;
                je[0] = d;
                return d;
            }

            if (MathMethods.Priority(term.Text) <= MathMethods.Priority(mem[j].Text) && MathMethods.Priority(mem[j].Text) <= 8 && mem[j].pm[mem[j].pm.Length - 1] == d)
            {
                je[0] = j;
                je[1] = 0;
                return FindInsertionIndex(j, term);
            }

            return d;
        }

        internal static bool IsColonQuoted(string text)
        {
            if (String.IsNullOrEmpty(text))
                return false;
            return text.StartsWith(_colonQuote);
        }

        internal static bool IsEvaluatableCommand(string text)
        {
            if (String.IsNullOrEmpty(text))
                return false;
            return text.StartsWith(_numberSign);
        }

        /// <summary>
        /// curPosn is only compared and never used to index the text. Position -1, or the last
        /// character's position, always returns false.
        /// </summary>
        internal static bool IsStringLiteral(string text, int curPosn)
        {
            if (String.IsNullOrEmpty(text) || curPosn == -1 || curPosn == text.Length - 1)
                return false;
            return text.StartsWith(_stringLiteralQuote) && text.EndsWith(_stringLiteralQuote);
        }

        /// <summary>
        /// Checks the bounds first, so any out-of-range index or a null mem returns false instead
        /// of throwing.
        /// </summary>
        internal bool IsCommonFunction(int index)
        {
            return mem != null && mem.Length > index && index >= 0 && mem[index].IsCommonFunction;
        }

        /// <summary>
        /// String literals and any text starting with the decimal symbol count as numbers straight
        /// away. Otherwise every character must be a digit or the decimal symbol, and Char.IsNumber
        /// also accepts other Unicode numeric characters.
        /// </summary>
        private static bool IsNumber(string text)
        {
            if (String.IsNullOrEmpty(text))
                return false;
            if (IsStringLiteral(text, 0) || text.StartsWith(GlobalParams.DecimalSymbol.ToString()))
                return true;
            for (int i = 0; i < text.Length; i++)
                if (!Char.IsNumber(text[i]) && text[i] != GlobalParams.DecimalSymbol)
                    return false;
            return true;
        }

        /// <summary>
        /// Runs only when dynamic assistance is on. PrePainter is called first, and the list is
        /// shown only when mem matches terms in length and the term is a non-empty operand or unit
        /// that neither starts with a digit nor is a string literal at cursor position je[1].
        /// </summary>
        private void MetaVisiblity(int d)
        {
            if (!GlobalParams.IsDynamicAssistance)
                return;
            PrePainter();
            if (mem != null && mem.Length == terms.Length)
                if (terms[d].Type == TermType.Operand || terms[d].Type == TermType.Unit)
                    if (terms[d].Text != _emptyString)
                        if (!Char.IsDigit(terms[d].Text[0]) && !IsStringLiteral(terms[d].Text, je[1]))
                            ShowAvailableTermsList();
        }

        internal void UpdateLiteral(int index, string text)
        {
            UpdateLiteral(index, text, terms[index].Type);
        }

        /// <summary>
        /// In rename mode every index in termsToRename gets the new text and type, and index itself
        /// is not updated unless it is in that list. Outside rename mode only index changes.
        /// </summary>
        internal void UpdateLiteral(int index, string text, TermType type)
        {
            if (rename)
            {
                Term selectedTerm = new Term(terms[index]);
                foreach (int i in termsToRename)
                {
                    terms[i].Text = text;
                    terms[i].Type = type;
                }
            }
            else
            {
                terms[index].Text = text;
                terms[index].Type = type;
            }
        }
    }
}
