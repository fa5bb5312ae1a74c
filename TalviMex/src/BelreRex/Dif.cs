/*
 * Performs symbolic differentiation and numeric analysis on token arrays of expressions.
 * Dif.DifDec walks a postfix token array with a stack of Finish objects, each pairing a
 * subexpression with its derivative. Operators and functions combine the top entries by the usual
 * derivative rules, and the bottom entry left at the end is the result. The same class integrates
 * with composite Simpson's rule, scans an interval for roots and refines them by secant steps,
 * expands a sum or product into one postfix array, and picks a branch by a tested value;
 * integration and root finding substitute numbers for the variable through P2F and evaluate with
 * Equ. EquFinImage keeps two lists of token groups and flattens them into one array joined by
 * given operator tokens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using torronex;
namespace BelreRex
{
    /// <summary>
    /// Holds two lists of token groups, fin1 and fin2, where null marks an absent side; Remove,
    /// Replace and Add build new arrays of the new length and assign them rather than editing the
    /// old ones, and TOEI flattens the groups back into one token array.
    /// </summary>
    public class EquFinImage
    {
        public EquArr[] fin1;
        public EquArr[] fin2;
        public EquFinImage(EquArr[] fin1, EquArr[] fin2)
        {
            this.fin1 = fin1;
            this.fin2 = fin2;
        }
        /// <summary>
        /// Wraps each argument in a one-element array only when its ea holds tokens, so an empty
        /// group becomes a null side, which FullLength and TOEI then skip.
        /// </summary>
        public EquFinImage(EquArr fin1, EquArr fin2)
        {
            if (fin1.ea.Length > 0)
                this.fin1 = new EquArr[] { fin1 };
            else
                this.fin1 = null;

            if (fin2.ea.Length > 0)
                this.fin2 = new EquArr[] { fin2 };
            else
                this.fin2 = null;
        }
        /// <summary>
        /// Emits every token of every fin1 group, then fin1.Length − 1 copies of opin, then the
        /// same for fin2 (also joined with opin), and one opout only when both sides hold groups;
        /// the array is sized by FullLength, whose count must match these steps exactly. Example:
        /// fin1 groups of 2 and 3 tokens and one fin2 group of 1 token give 5 tokens, one opin, 1
        /// token and one opout, 8 entries.
        /// </summary>
        public EquImage[] TOEI(EquImage opin, EquImage opout)
        {
            if (this != null)
            {
                EquImage[] ei = new EquImage[this.FullLength()];

                int j = 0;
                if (this.fin1 != null)
                {
                    for (int i = 0; i < this.fin1.Length; i++)
                    {
                        for (int k = 0; k < this.fin1[i].ea.Length; k++)
                        {
                            ei[j++] = new EquImage(this.fin1[i].ea[k]);
                        }
                    }
                    // The joiners come after all groups of a side, so three groups A, B, C come
                    // out as A B C opin opin.
                    for (int i = 0; i < this.fin1.Length - 1; i++)
                    {
                        ei[j++] = new EquImage(opin);
                    }
                }


                if (this.fin2 != null)
                {
                    for (int i = 0; i < this.fin2.Length; i++)
                    {
                        for (int k = 0; k < this.fin2[i].ea.Length; k++)
                        {
                            ei[j++] = new EquImage(this.fin2[i].ea[k]);
                        }
                    }
                    for (int i = 0; i < this.fin2.Length - 1; i++)
                    {
                        ei[j++] = new EquImage(opin);
                    }
                }
                // opout joins the two side results; when either side is null or empty it is left
                // out and the array holds just the other side.
                if (this.fin1 != null && this.fin1.Length > 0 && this.fin2 != null && this.fin2.Length > 0)
                {
                    ei[j++] = new EquImage(opout);
                }

                return ei;
            }
            return null;
        }
        /// <summary>
        /// Counts the entries TOEI writes: the tokens of all groups, plus groups − 1 joiners for
        /// each non-empty side, plus one for opout when both sides are non-empty; a side that is
        /// null or has zero groups adds nothing.
        /// </summary>
        public int FullLength()
        {

            int length = 0;
            if (this.fin1 != null && this.fin1.Length > 0)
            {
                for (int i = 0; i < this.fin1.Length; i++)
                {
                    length += this.fin1[i].ea.Length;
                }
                length += this.fin1.Length - 1;
            }

            if (this.fin2 != null && this.fin2.Length > 0)
            {
                for (int i = 0; i < this.fin2.Length; i++)
                {
                    length += this.fin2[i].ea.Length;
                }
                length += this.fin2.Length - 1;
            }
            if (this.fin1 != null && this.fin1.Length > 0 && this.fin2 != null && this.fin2.Length > 0)
                length++;

            return length;

        }
        /// <summary>
        /// Sums the tokens of all groups on both sides and subtracts one, without the joiner counts
        /// FullLength adds; fin1 and fin2 are read directly, so both must be non-null. Example:
        /// groups of 2 and 3 tokens give 4.
        /// </summary>
        public int Length()
        {
            int length = 0;

            for (int i = 0; i < this.fin1.Length; i++)
            {
                length += this.fin1[i].ea.Length;
            }
            for (int i = 0; i < this.fin2.Length; i++)
            {
                length += this.fin2[i].ea.Length;
            }
            return length - 1;
        }
        /// <summary>
        /// Drops group i1 from fin1 and group i2 from fin2, with −1 skipping a side; each index
        /// must lie inside its array, otherwise no entry is left out and k runs past the end of the
        /// shorter new array. Example: fin1 = [A, B, C] with Remove(1, −1) becomes [A, C].
        /// </summary>
        public void Remove(int i1, int i2)
        {
            // These flags record that a side held exactly one group when it was removed; the final
            // step checks both.
            bool onepusto = false;
            bool twopusto = false;
            if (i1 != -1 && this.fin1 != null && this.fin1.Length > 0)
            {
                if (this.fin1.Length == 1)
                {
                    // Removing the only fin1 group leaves a single group whose one token is the
                    // number 1.0, not an empty side.
                    this.fin1 = new EquArr[] { new EquArr(new EquImage(new TNumber(1.0), EquType.Operand, 0)) };
                    onepusto = true;
                }
                else
                {
                    EquArr[] ea = new EquArr[this.fin1.Length - 1];
                    int k = 0;
                    for (int i = 0; i < this.fin1.Length; i++)
                    {
                        if (i != i1)
                        {
                            ea[k++] = this.fin1[i];
                        }
                    }
                    this.fin1 = ea;
                }
            }
            if (i2 != -1 && this.fin2 != null && this.fin2.Length > 0)
            {
                if (this.fin2.Length == 1)
                {
                    twopusto = true;
                }
                // For fin2 the removal runs even when it held one group, leaving a zero-length
                // array.
                EquArr[] ea = new EquArr[this.fin2.Length - 1];
                int k = 0;
                for (int i = 0; i < this.fin2.Length; i++)
                {
                    if (i != i2)
                    {
                        ea[k++] = this.fin2[i];
                    }
                }
                this.fin2 = ea;
            }
            // When both sides each had a single group, fin2 ends as an empty array while fin1
            // keeps the 1.0 group.
            if (onepusto)
                if (twopusto)
                    this.fin2 = new EquArr[] { };
        }
        /// <summary>
        /// Puts c1[0] in place of fin1[i1] and c2[0] in place of fin2[i2], keeping each side's
        /// length; only the first entry of a replacement array is used. A side whose replacement is
        /// null or empty has its group removed through Remove instead, and −1 leaves a side
        /// untouched.
        /// </summary>
        public void Replace(int i1, EquArr[] c1, int i2, EquArr[] c2)
        {
            if (i1 != -1 && c1 != null && c1.Length > 0)
            {
                EquArr[] ea = new EquArr[this.fin1.Length];
                int k = 0;
                for (int i = 0; i < i1; i++)
                {
                    ea[k++] = this.fin1[i];
                }
                ea[k++] = c1[0];
                for (int i = i1 + 1; i < this.fin1.Length; i++)
                {
                    ea[k++] = this.fin1[i];
                }
                this.fin1 = ea;
            }
            else if (i1 != -1)
            {
                Remove(i1, -1);
            }
            if (i2 != -1 && c2 != null && c2.Length > 0)
            {
                EquArr[] ea = new EquArr[this.fin2.Length];
                int k = 0;
                for (int i = 0; i < i2; i++)
                {
                    ea[k++] = this.fin2[i];
                }
                ea[k++] = c2[0];
                for (int i = i2 + 1; i < this.fin2.Length; i++)
                {
                    ea[k++] = this.fin2[i];
                }
                this.fin2 = ea;
            }
            else
                if (i2 != -1)
                {
                    Remove(-1, i2);
                }
        }
        /// <summary>
        /// Splices a whole image into one side: fin1[i1] is replaced by the two groups c1.fin1[0]
        /// and c1.fin2[0], growing fin1 by one, and fin2 likewise with c2. This happens only when
        /// the replacing image has a group on each side; otherwise that side is left as it is,
        /// unlike the array overload, which removes. Example: fin1 = [A, B, C] with i1 = 1 gives
        /// [A, c1.fin1[0], c1.fin2[0], C].
        /// </summary>
        public void Replace(int i1, EquFinImage c1, int i2, EquFinImage c2)
        {
            if (i1 != -1 && c1 != null && c1.fin1 != null && c1.fin2 != null && c1.fin1.Length > 0 && c1.fin2.Length > 0)
            {
                EquArr[] ea = new EquArr[this.fin1.Length + 1];
                int k = 0;
                for (int i = 0; i < i1; i++)
                {
                    ea[k++] = this.fin1[i];
                }

                ea[k++] = c1.fin1[0];
                ea[k++] = c1.fin2[0];

                for (int i = i1 + 1; i < this.fin1.Length; i++)
                {
                    ea[k++] = this.fin1[i];
                }
                this.fin1 = ea;
            }
            if (i2 != -1 && c2 != null && c2.fin1 != null && c2.fin2 != null && c2.fin1.Length > 0 && c2.fin2.Length > 0)
            {
                EquArr[] ea = new EquArr[this.fin2.Length + 1];
                int k = 0;
                for (int i = 0; i < i2; i++)
                {
                    ea[k++] = this.fin2[i];
                }
                ea[k++] = c2.fin1[0];
                ea[k++] = c2.fin2[0];
                for (int i = i2 + 1; i < this.fin2.Length; i++)
                {
                    ea[k++] = this.fin2[i];
                }
                this.fin2 = ea;
            }
        }

        /// <summary>
        /// Appends c1[0] to fin1 and c2[0] to fin2, skipping a side whose argument is null; the
        /// side being extended must already be a non-null array, since its Length sizes the copy.
        /// </summary>
        public void Add(EquArr[] c1, EquArr[] c2)
        {
            if (c1 != null)
            {
                EquArr[] ea = new EquArr[this.fin1.Length + 1];
                int k = 0;
                int i = 0;
                for (i = 0; i < this.fin1.Length; i++)
                {
                    ea[k] = this.fin1[i];
                    k++;
                }

                ea[k++] = c1[0];

                this.fin1 = ea;
            }
            if (c2 != null)
            {
                EquArr[] ea = new EquArr[this.fin2.Length + 1];
                int k = 0;
                int i = 0;
                for (i = 0; i < this.fin2.Length; i++)
                {
                    ea[k] = this.fin2[i];
                    k++;
                }
                ea[k++] = c2[0];
                this.fin2 = ea;
            }
        }
        /// <summary>
        /// Appends both first groups of an image, c1.fin1[0] then c1.fin2[0] onto fin1 and likewise
        /// c2 onto fin2, so each extended side grows by two; the argument needs a group on both of
        /// its sides.
        /// </summary>
        public void Add(EquFinImage c1, EquFinImage c2)
        {
            if (c1 != null)
            {
                EquArr[] ea = new EquArr[this.fin1.Length + 2];
                int k = 0;
                int i = 0;
                for (i = 0; i < this.fin1.Length; i++)
                {
                    ea[k] = this.fin1[i];
                    k++;
                }

                ea[k++] = c1.fin1[0];
                ea[k++] = c1.fin2[0];

                this.fin1 = ea;
            }

            if (c2 != null)
            {
                EquArr[] ea = new EquArr[this.fin2.Length + 2];
                int k = 0;
                int i = 0;
                for (i = 0; i < this.fin2.Length; i++)
                {
                    ea[k] = this.fin2[i];
                    k++;
                }
                ea[k++] = c2.fin1[0];
                ea[k++] = c2.fin2[0];
                this.fin2 = ea;
            }
        }
    }
    /// <summary>
    /// Pairs an expression (equ) with its derivative (dif) with respect to the variable named by
    /// param; each operator and function method builds both halves of its result together, so a
    /// chain of calls carries value and derivative side by side. Every result takes param from its
    /// left or only operand.
    /// </summary>
    public class Finish
    {
        protected OPZAlg Equ;
        protected OPZAlg Dif;
        protected string param;
        public OPZAlg equ { get { return this.Equ; } set { this.Equ = value; } }
        /// <summary>
        /// A derivative not given at construction is computed by Diff on first read and cached in
        /// Dif, so leaves built with a null derivative get 1 or 0 only when a rule asks for them.
        /// </summary>
        public OPZAlg dif
        {
            get
            {
                if (this.Dif == null)
                    return this.Dif = Diff();
                return this.Dif;
            }
            set
            {
                this.Dif = value;
            }
        }
        public Finish(OPZAlg equ, OPZAlg dif, string param)
        {
            this.Equ = equ;
            this.Dif = dif;
            this.param = param;
        }
        public static Finish operator +(Finish c1, Finish c2)
        {
            return new Finish(c1.equ + c2.equ, c1.dif + c2.dif, c1.param);
        }
        public static Finish operator -(Finish c1, Finish c2)
        {
            return new Finish(c1.equ - c2.equ, c1.dif - c2.dif, c1.param);
        }
        /// <summary>
        /// Product rule: (uv)' = u'v + uv'.
        /// </summary>
        public static Finish operator *(Finish c1, Finish c2)
        {
            return new Finish(c1.equ * c2.equ, c1.dif * c2.equ + c1.equ * c2.dif, c1.param);
        }
        /// <summary>
        /// Quotient rule: (u/v)' = (u'v − uv')/v².
        /// </summary>
        public static Finish operator /(Finish c1, Finish c2)
        {
            return new Finish(c1.equ / c2.equ, (c1.dif * c2.equ - c1.equ * c2.dif) / (c2.equ ^ new OPZAlg(2)), c1.param);
        }
        /// <summary>
        /// When the exponent is one token that IsNumber.WII accepts, the exponent's derivative is
        /// left out and c1.dif·c2.equ·c1.equ^(c2.equ − 1) is built; otherwise the general rule
        /// (u^v)' = u^v·(v'·L(u) + u'·v/u) is used, where L is the function entry Ln() applies.
        /// </summary>
        public static Finish operator ^(Finish c1, Finish c2)
        {
            if (c2.equ.arr.Length == 1 && IsNumber.WII(c2.equ.arr[0].Text))
            {
                // The overloaded ^ keeps C#'s lower precedence than −, so c1.equ ^ c2.equ − 1 is
                // built as c1.equ raised to (c2.equ − 1).
                return new Finish(c1.equ ^ c2.equ, c1.dif * c2.equ * ((c1.equ ^ c2.equ - new OPZAlg(1))), c1.param);
            }
            else
                return new Finish(c1.equ ^ c2.equ, (c1.equ ^ c2.equ) * ((c2.dif * c1.equ.Function(LangSelection.Functions[3])) + (c1.dif * c2.equ / c1.equ)), c1.param);
        }
        /// <summary>
        /// The derivative is dif times this method's own result divided by equ.
        /// </summary>
        public Finish Abs()
        {
            return new Finish(equ.Function(LangSelection.Functions[31]), dif * equ.Function(LangSelection.Functions[31]) / equ, param);
        }
        /// <summary>
        /// The derivative is dif/equ; Lg, Log and the general power rule reuse this method's
        /// function entry.
        /// </summary>
        public Finish Ln()
        {
            return new Finish(equ.Function(LangSelection.Functions[3]), dif / equ, param);
        }
        /// <summary>
        /// The derivative divides dif by equ times Ln()'s function entry applied to the constant
        /// 10.
        /// </summary>
        public Finish Lg()
        {
            return new Finish(equ.Function(LangSelection.Functions[25]), (dif / (equ * new OPZAlg(10).Function(LangSelection.Functions[3]))), param);
        }
        /// <summary>
        /// The result applies the two-argument entry to equ and c1.equ; the derivative is the
        /// quotient rule for L(equ)/L(c1.equ), L being Ln()'s entry, with numerator and denominator
        /// multiplied by equ·c1.equ, so both arguments may depend on param.
        /// </summary>
        public Finish Log(Finish c1)
        {
            return new Finish(equ.Function2(c1.equ, LangSelection.Functions[26]), (c1.equ * dif * c1.equ.Function(LangSelection.Functions[3]) - equ * c1.dif * equ.Function(LangSelection.Functions[3])) / (equ * c1.equ * (c1.equ.Function(LangSelection.Functions[3]) ^ new OPZAlg(2))), param);
        }
        /// <summary>
        /// The derivative is dif times the entry Cos() applies; Cos below multiplies the negated
        /// dif by the entry Sin() applies.
        /// </summary>
        public Finish Sin()
        {
            return new Finish(equ.Function(LangSelection.Functions[19]), dif * equ.Function(LangSelection.Functions[20]), param);
        }
        public Finish Cos()
        {
            return new Finish(equ.Function(LangSelection.Functions[20]), -dif * equ.Function(LangSelection.Functions[19]), param);
        }
        /// <summary>
        /// The derivative is dif divided by twice this method's own result.
        /// </summary>
        public Finish Sqr()
        {
            return new Finish(equ.Function(LangSelection.Functions[28]), dif / (new OPZAlg(2) * equ.Function(LangSelection.Functions[28])), param);
        }
        /// <summary>
        /// The result applies the two-argument entry to equ and c1.equ; the derivative is that
        /// result times (c1.equ·dif/equ − L(equ)·c1.dif)/c1.equ², with L being Ln()'s entry, so
        /// both arguments may depend on param.
        /// </summary>
        public Finish Sqrt(Finish c1)
        {
            return new Finish(equ.Function2(c1.equ, LangSelection.Functions[29]), equ.Function2(c1.equ, LangSelection.Functions[29]) * (c1.equ * dif / equ - equ.Function(LangSelection.Functions[3]) * c1.dif) / (c1.equ ^ new OPZAlg(2)), param);
        }
        /// <summary>
        /// Divides dif by the square of Cos()'s entry; Cot below divides the negated dif by the
        /// square of Sin()'s entry.
        /// </summary>
        public Finish Tan()
        {
            return new Finish(equ.Function(LangSelection.Functions[21]), dif / (equ.Function(LangSelection.Functions[20]) ^ new OPZAlg(2)), param);
        }
        public Finish Cot()
        {
            return new Finish(equ.Function(LangSelection.Functions[22]), -dif / (equ.Function(LangSelection.Functions[19]) ^ new OPZAlg(2)), param);
        }
        /// <summary>
        /// Multiplies dif by this method's own result and by Tan()'s entry; Cosec does the same
        /// with its own result and Cot()'s entry, negated.
        /// </summary>
        public Finish Sec()
        {
            return new Finish(equ.Function(LangSelection.Functions[23]), dif * equ.Function(LangSelection.Functions[23]) * equ.Function(LangSelection.Functions[21]), param);
        }
        public Finish Cosec()
        {
            return new Finish(equ.Function(LangSelection.Functions[24]), -dif * equ.Function(LangSelection.Functions[24]) * equ.Function(LangSelection.Functions[22]), param);
        }
        /// <summary>
        /// Sinh and Cosh each multiply dif by the other's entry with no sign change; Tanh and Coth
        /// divide by the square of Cosh()'s and Sinh()'s entries, Coth negated.
        /// </summary>
        public Finish Sinh()
        {
            return new Finish(equ.Function(LangSelection.Functions[4]), dif * equ.Function(LangSelection.Functions[5]), param);
        }
        public Finish Cosh()
        {
            return new Finish(equ.Function(LangSelection.Functions[5]), dif * equ.Function(LangSelection.Functions[4]), param);
        }
        public Finish Tanh()
        {
            return new Finish(equ.Function(LangSelection.Functions[6]), dif / (equ.Function(LangSelection.Functions[5]) ^ new OPZAlg(2)), param);
        }
        public Finish Coth()
        {
            return new Finish(equ.Function(LangSelection.Functions[7]), -dif / (equ.Function(LangSelection.Functions[4]) ^ new OPZAlg(2)), param);
        }
        /// <summary>
        /// The denominator wraps 1 − equ² in a new OPZAlg and applies Sqr()'s entry to it before
        /// dividing, since member access binds tighter than /; Acos is the same with dif negated.
        /// </summary>
        public Finish Asin()
        {
            return new Finish(equ.Function(LangSelection.Functions[15]), dif / new OPZAlg(new OPZAlg(1) - (equ ^ new OPZAlg(2))).Function(LangSelection.Functions[28]), param);
        }
        public Finish Acos()
        {
            return new Finish(equ.Function(LangSelection.Functions[16]), -dif / new OPZAlg(new OPZAlg(1) - (equ ^ new OPZAlg(2))).Function(LangSelection.Functions[28]), param);
        }
        /// <summary>
        /// Divides dif by 1 + equ²; Acot negates it.
        /// </summary>
        public Finish Atan()
        {
            return new Finish(equ.Function(LangSelection.Functions[17]), dif / (new OPZAlg(1) + (equ ^ new OPZAlg(2))), param);
        }
        public Finish Acot()
        {
            return new Finish(equ.Function(LangSelection.Functions[18]), -dif / (new OPZAlg(1) + (equ ^ new OPZAlg(2))), param);
        }
        /// <summary>
        /// Divides dif by equ times Sqr()'s entry applied to equ² − 1, wrapped as in Asin; Acsc
        /// negates it.
        /// </summary>
        public Finish Asec()
        {
            return new Finish(equ.Function(LangSelection.Functions[42]), dif / (equ * new OPZAlg((equ ^ new OPZAlg(2)) - new OPZAlg(1)).Function(LangSelection.Functions[28])), param);
        }
        public Finish Acsc()
        {
            return new Finish(equ.Function(LangSelection.Functions[43]), -dif / (equ * new OPZAlg((equ ^ new OPZAlg(2)) - new OPZAlg(1)).Function(LangSelection.Functions[28])), param);
        }
        /// <summary>
        /// Derivative of a leaf: 1 when equ is a single token whose Text equals param, otherwise 0,
        /// so numbers and other variables count as constants; a longer expression built without a
        /// derivative would also be treated as constant.
        /// </summary>
        protected OPZAlg Diff()
        {
            if (this.Equ != null && this.Equ.arr.Length == 1 && this.Equ.arr[0].Text == this.param)
            {
                return new OPZAlg(1);
            }
            return new OPZAlg(0);
        }
    }
    /// <summary>
    /// Entry points for calculus commands on parsed expressions, each taking an OPZAlg array whose
    /// slots (expression, variable, bounds) the method fixes; DifDec keeps its working stack in
    /// fields, so one instance cannot run two DifDec calls at the same time.
    /// </summary>
    public class Dif
    {
        private EquImage[] image;
        /// <summary>
        /// Operand stack for DifDec: finishNum counts occupied entries, so the top is
        /// finish[finishNum − 1]; sized to the token count, which bounds the number of pushes.
        /// </summary>
        private Finish[] finish;
        private int finishNum;
        private int i;
        private string prm = "";
        private Decision dec = new Decision();
        public Dif()
        {

        }
        /// <summary>
        /// Applies one operator or function token to the stack top: binary operators and the
        /// two-argument Log and Sqrt write finish[finishNum − 2], one-argument functions overwrite
        /// finish[finishNum − 1], and the caller then adjusts finishNum. A '$' operator or an
        /// unknown function name throws with a LangSelection.LanguageCanvas message.
        /// </summary>
        void DifPostfix(EquImage value)
        {
            if (value.Type == EquType.Operator)
            {
                if (value.Text == "+")
                {
                    finish[finishNum - 2] = finish[finishNum - 2] + finish[finishNum - 1];
                }
                else if (value.Text == "-")
                {
                    finish[finishNum - 2] = finish[finishNum - 2] - finish[finishNum - 1];
                }
                else if (value.Text == "*")
                {
                    finish[finishNum - 2] = finish[finishNum - 2] * finish[finishNum - 1];
                }
                else if (value.Text == "/")
                {
                    finish[finishNum - 2] = finish[finishNum - 2] / finish[finishNum - 1];
                }
                else if (value.Text == "^")
                {
                    finish[finishNum - 2] = finish[finishNum - 2] ^ finish[finishNum - 1];
                }
                else if (value.Text == "$")
                {
                    throw new Exception(LangSelection.LanguageCanvas[1]);
                }
            }
            else if (value.Type == EquType.Function)
            {
                // Names are compared with LangSelection.Functions entries, so the same index
                // selects the rule here and the function applied inside the matching Finish
                // method.
                if (value.Text == LangSelection.Functions[31])
                {
                    this.finish[finishNum - 1] = finish[finishNum - 1].Abs();
                }
                else if (value.Text == LangSelection.Functions[3])
                {
                    this.finish[finishNum - 1] = finish[finishNum - 1].Ln();
                }
                else if (value.Text == LangSelection.Functions[25])
                {
                    this.finish[finishNum - 1] = finish[finishNum - 1].Lg();
                }
                else if (value.Text == LangSelection.Functions[26])
                {
                    this.finish[finishNum - 2] = finish[finishNum - 2].Log(finish[finishNum - 1]);
                }
                else if (value.Text == LangSelection.Functions[19])
                {
                    this.finish[finishNum - 1] = finish[finishNum - 1].Sin();
                }
                else if (value.Text == LangSelection.Functions[20])
                {
                    this.finish[finishNum - 1] = finish[finishNum - 1].Cos();
                }
                else if (value.Text == LangSelection.Functions[28])
                {
                    this.finish[finishNum - 1] = finish[finishNum - 1].Sqr();
                }
                else if (value.Text == LangSelection.Functions[29])
                {
                    this.finish[finishNum - 2] = finish[finishNum - 2].Sqrt(finish[finishNum - 1]);
                }
                else if (value.Text == LangSelection.Functions[21])
                {
                    this.finish[finishNum - 1] = finish[finishNum - 1].Tan();
                }
                else if (value.Text == LangSelection.Functions[22])
                {
                    this.finish[finishNum - 1] = finish[finishNum - 1].Cot();
                }
                else if (value.Text == LangSelection.Functions[23])
                {
                    this.finish[finishNum - 1] = finish[finishNum - 1].Sec();
                }
                else if (value.Text == LangSelection.Functions[24])
                {
                    this.finish[finishNum - 1] = finish[finishNum - 1].Cosec();
                }
                else if (value.Text == LangSelection.Functions[4])
                {
                    this.finish[finishNum - 1] = finish[finishNum - 1].Sinh();
                }
                else if (value.Text == LangSelection.Functions[5])
                {
                    this.finish[finishNum - 1] = finish[finishNum - 1].Cosh();
                }
                else if (value.Text == LangSelection.Functions[6])
                {
                    this.finish[finishNum - 1] = finish[finishNum - 1].Tanh();
                }
                else if (value.Text == LangSelection.Functions[7])
                {
                    this.finish[finishNum - 1] = finish[finishNum - 1].Coth();
                }
                else if (value.Text == LangSelection.Functions[15])
                {
                    this.finish[finishNum - 1] = finish[finishNum - 1].Asin();
                }
                else if (value.Text == LangSelection.Functions[16])
                {
                    this.finish[finishNum - 1] = finish[finishNum - 1].Acos();
                }
                else if (value.Text == LangSelection.Functions[17])
                {
                    this.finish[finishNum - 1] = finish[finishNum - 1].Atan();
                }
                else if (value.Text == LangSelection.Functions[18])
                {
                    this.finish[finishNum - 1] = finish[finishNum - 1].Acot();
                }
                else if (value.Text == LangSelection.Functions[42])
                {
                    this.finish[finishNum - 1] = finish[finishNum - 1].Asec();
                }
                else if (value.Text == LangSelection.Functions[43])
                {
                    this.finish[finishNum - 1] = finish[finishNum - 1].Acsc();
                }
                else
                    throw new Exception(value.Text + LangSelection.LanguageCanvas[42]);
            }
        }
        /// <summary>
        /// value[0] is the expression and value[1] the variable; ToNumEI turns the expression into
        /// tokens that are evaluated as postfix on the Finish stack, and finish[0] holds the
        /// expression with its derivative at the end. Example: tokens x 2 ^ push two leaves
        /// (finishNum 2), then ^ with rev 2 writes finish[0] and finishNum becomes 2 − (2 − 1) = 1.
        /// </summary>
        public Finish DifDec(OPZAlg[] value)
        {
            this.image = value[0].ToNumEI();
            this.finish = new Finish[this.image.Length];
            finishNum = 0;
            i = 0;
            // Only the first token of value[1] is used; it must be an operand that IsNumber.WII
            // rejects and not '#', each failure throwing its own message.
            prm = value[1].arr[0].Text;
            if (prm == "#")
                throw new Exception(LangSelection.LanguageCanvas[0]);
            else if (IsNumber.WII(prm) || value[1].arr[0].Type != EquType.Operand)
                throw new Exception(LangSelection.LanguageCanvas[84]);
            for (i = 0; i < this.image.Length; i++)
            {
                if (this.image[i].Type == EquType.Operand)
                {
                    if (this.image[i].Text == "#")
                        throw new Exception(LangSelection.LanguageCanvas[0]);
                    else if (this.image[i].Text == "$")
                        throw new Exception(LangSelection.LanguageCanvas[1]);
                    // Each operand becomes a leaf holding a copy of its token and a null
                    // derivative, which the dif getter later fills with 1 or 0.
                    this.finish[this.finishNum++] = new Finish(new OPZAlg(new EquImage[] { new EquImage(this.image[i].Text, this.image[i].num, this.image[i].Type, this.image[i].rev) }), null, prm);
                }
                else
                {
                    this.DifPostfix(this.image[i]);
                    // finishNum drops by rev − 1: a rev 2 token turns two entries into one, a rev
                    // 1 token keeps the count.
                    this.finishNum = this.finishNum - (this.image[i].rev - 1);
                }
            }
            return this.finish[0];
        }
        /// <summary>
        /// Evaluates a token array at one point: each token matching equ in both Text and Type
        /// becomes a numeric operand holding par, the rest are copied, and the copy is evaluated by
        /// a new Equ; the input array is only read, so it can be reused for every sample.
        /// </summary>
        public TNumber P2F(EquImage[] value, EquImage equ, double par)
        {
            EquImage[] image = new EquImage[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i].Text == equ.Text && value[i].Type == equ.Type)
                {
                    image[i] = new EquImage(new TNumber(par), EquType.Operand, 0);
                }
                else
                {
                    image[i] = new EquImage(value[i].Text, value[i].num, value[i].Type, value[i].rev);
                }
            }
            return new Equ().Equs(image);
        }
        /// <summary>
        /// value[0] is the integrand as postfix tokens, value[1] the variable, value[2] and
        /// value[3] the bounds; the result uses composite Simpson's rule with
        /// LangSelection.integral_ISO subintervals, and reversed bounds are swapped with the
        /// result's sign flipped.
        /// </summary>
        public TNumber NumericIntegration(OPZAlg[] value)
        {
            // The variable must be one token that IsNumber.WII rejects.
            if (value[1].arr.Length > 1 || IsNumber.WII(value[1].arr[0].Text))
                throw new Exception(LangSelection.LanguageCanvas[14]);
            Equ eq = new Equ();
            double A = 0.0d, B = 0.0d;
            double HARDORNUMISO = LangSelection.integral_ISO;
            try
            {
                bool hardintegral = false;
                try
                {
                    // When the upper bound does not evaluate to a TInfinity matching InfType.inf,
                    // or evaluating it throws, the empty catch lets the ordinary bounds below be
                    // used.
                    if (((TInfinity)eq.Equs(value[3].arr)).inf == new TInfinity(InfType.inf).inf)
                    {
                        A = eq.Equs(value[2].arr).ToDouble();
                        // Only an integral from 0 to the infinite bound is rewritten; any other
                        // lower bound falls through to ordinary evaluation.
                        if (A == 0.0d)
                        {
                            // sk counts the variable's occurrences so the array can hold the
                            // integrand, a second copy in which each occurrence x becomes the
                            // three tokens 1 x /, and five closing tokens: 2·(n + sk) + 5 entries.
                            int sk = 0;
                            for (int i = 0; i < value[0].arr.Length; i++)
                            {
                                if (value[0].arr[i].Text == value[1].arr[0].Text)
                                    sk++;
                            }
                            sk = 2 * (value[0].arr.Length + sk) + 5;
                            EquImage[] hEI = new EquImage[sk];
                            for (int i = 0; i < value[0].arr.Length; i++)
                                hEI[i] = new EquImage(value[0].arr[i]);
                            int t = value[0].arr.Length;
                            // The second copy follows the first, so in postfix f(x) f(1/x) x 2 ^ /
                            // + computes f(x) + f(1/x)/x².
                            for (int i = 0; t < hEI.Length - 5; i++)
                            {
                                if (value[0].arr[i].Text == value[1].arr[0].Text && value[0].arr[i].Type == value[1].arr[0].Type && value[0].arr[i].rev == value[1].arr[0].rev)
                                {
                                    hEI[t++] = new EquImage(new TNumber(1.0), EquType.Operand, 0);
                                    hEI[t++] = new EquImage(value[0].arr[i]);
                                    hEI[t++] = new EquImage("/", EquType.Operator, 2);
                                }
                                else
                                    hEI[t++] = new EquImage(value[0].arr[i]);
                            }
                            hEI[hEI.Length - 5] = new EquImage(value[1].arr[0]);
                            hEI[hEI.Length - 4] = new EquImage(new TNumber(2.0), EquType.Operand, 0);
                            hEI[hEI.Length - 3] = new EquImage("^", EquType.Operator, 2);
                            hEI[hEI.Length - 2] = new EquImage("/", EquType.Operator, 2);
                            hEI[hEI.Length - 1] = new EquImage("+", EquType.Operator, 2);
                            value[0].arr = hEI;
                            // The substitution x → 1/x maps 1..∞ onto 0..1 with factor 1/x², so
                            // the whole integral becomes one over 0..1; starting at 1e-14 keeps
                            // 1/x finite, and the rewritten array replaces value[0].arr on the
                            // caller's object.
                            A = 1e-14;
                            B = 1;
                            hardintegral = true;
                        }
                    }
                }
                catch { }

                if (!hardintegral)
                {
                    A = eq.Equs(value[2].arr).ToDouble();
                    B = eq.Equs(value[3].arr).ToDouble();
                }
            }
            catch
            {
                // Any failure while evaluating the bounds is reported with this single message.
                throw new Exception(LangSelection.LanguageCanvas[15]);
            }
            bool from = false;
            if (B < A)
            {
                double tmp = B;
                B = A;
                A = tmp;
                from = true;
            }
            // h is the subinterval width; sk2 + i·h for i = 1..num are the midpoints A + (i − ½)h,
            // summed in sm2, while sm1 sums the interior nodes A + i·h.
            double num = HARDORNUMISO;
            double h = (B - A) / num;
            double sk2 = A - h / 2;
            TNumber sm1 = 0;
            TNumber sm2 = 0;
            for (int i = 1; i < num; i++)
            {
                sm1 += P2F(value[0].arr, value[1].arr[0], A + i * h);
            }
            for (int i = 1; i <= num; i++)
            {
                sm2 += P2F(value[0].arr, value[1].arr[0], sk2 + i * h);
            }
            // h/3·((f(A) + f(B))/2 + sm1 + 2·sm2) equals h/6·(f(A) + f(B) + 2·sm1 + 4·sm2).
            // Example: f = x² on 0..1 with num = 2 gives h = 0.5, sm1 = 0.25, sm2 = 0.0625 +
            // 0.5625 = 0.625, and (0.5 + 0.25 + 1.25)/6 = 1/3.
            return ((TNumber)(double)(from ? -1 : 1)) * ((TNumber)(h / 3) * ((P2F(value[0].arr, value[1].arr[0], A) + P2F(value[0].arr, value[1].arr[0], B)) / (TNumber)2 + sm1 + 2 * (TNumber)sm2));
        }
        /// <summary>
        /// Samples value[0] over the range rootA_ISO to rootB_ISO in value[1], treats each sign
        /// change between neighbouring samples as a bracketed root, refines it by secant steps, and
        /// returns the roots as a one-column TMatrix inside a TNumber; no roots throws.
        /// </summary>
        public TNumber NumericSolve(OPZAlg[] value)
        {
            if (value[1].arr.Length > 1 || IsNumber.WII(value[1].arr[0].Text))
                throw new Exception(LangSelection.LanguageCanvas[84]);
            int N = LangSelection.rootA_ISO;
            int N2 = LangSelection.rootB_ISO;
            // TIME_SPEED is samples per unit by integer division, making about 200 samples in all.
            // Example: N = −10, N2 = 10 gives 10 per unit and samples at −10, −9.9, …, 9.9. N2 − N
            // must not be zero, and above 200 TIME_SPEED is 0 so no sample is taken.
            int TIME_SPEED = 200 / (N2 - N);
            int TIME_WORK = (N2 - N) * TIME_SPEED;

            bool posit = false, nposit = false;
            EquImage par = value[1].arr[0];
            Stack stack = new Stack();
            double rt;
            bool rtEQzero = false;

            // The last token holds a relation's symbol; inequalities are refused, and '≡' becomes
            // '-' so the zeros of left side minus right side are sought, changing the token in the
            // caller's array.
            string sh = value[0].arr[value[0].arr.Length - 1].Text;
            if (sh == "<" || sh == ">" || sh == "≤" || sh == "≥" || sh == "≠")
                throw new Exception(LangSelection.LanguageCanvas[17]);
            if (sh == "≡")
                value[0].arr[value[0].arr.Length - 1].Text = "-";
            // Convergence threshold for the secant loop: 10 to the power −num_ISO.
            double MAX_ERROR = Math.Pow(10, -LangSelection.num_ISO);
            for (int i = 0; i < TIME_WORK; i++)
            {
                try
                {
                    // Rounding to 14 decimals trims floating-point residue from each grid point.
                    double X = Math.Round((N + ((double)i) / TIME_SPEED), 14);
                    rt = P2F(value[0].arr, par, X).ToDouble();
                    posit = rt >= 0;
                    if (!rtEQzero)
                    {
                        // An exact zero is recorded directly; continue skips the nposit update,
                        // and rtEQzero makes the next sample skip the sign test, so the same zero
                        // is not found again as a sign change.
                        if (rt == 0)
                        {
                            stack.Push(X);
                            rtEQzero = true;
                            continue;
                        }
                        else if (i > 0)
                        {
                            // The sign differs from the previous sample's, so the function changed
                            // sign between X − 1/TIME_SPEED and X.
                            if ((posit && !nposit) || ((!posit) && (nposit == true)))
                            {
                                double X2 = X;
                                double X1 = X2 - 1d / TIME_SPEED;
                                double XLast = 0;
                                // Secant iteration with X2 fixed and X1 moved toward the root, at
                                // most 100 steps, stopping on NaN or when a step moves X1 by less
                                // than MAX_ERROR.
                                for (int j = 0; j < 100; j++)
                                {
                                    XLast = X1;
                                    double Y1 = P2F(value[0].arr, par, X1).ToDouble();
                                    X1 -= (X2 - X1) * Y1 / (P2F(value[0].arr, par, X2).ToDouble() - Y1);
                                    if (double.IsNaN(X1) || Math.Abs(X1 - XLast) < MAX_ERROR)
                                        break;
                                }
                                // A NaN result, or X1 still on the left grid point, counts as no
                                // root and scanning goes on.
                                if (double.IsNaN(X1) || X1 == (X2 - 1d / TIME_SPEED))
                                {
                                    nposit = posit;
                                    continue;
                                }
                                // A value exactly equal to an earlier root is not pushed again.
                                bool tru = true;
                                for (int j = 0; j < stack.ToArray().Length; j++)
                                {
                                    if ((double)stack.ToArray()[j] == X1)
                                    {
                                        tru = false;
                                        break;
                                    }
                                }
                                if (tru)
                                    stack.Push((double)X1);
                            }
                        }
                    }
                    else
                        rtEQzero = false;
                    nposit = posit;
                }
                catch
                {
                    // A sample whose evaluation throws is skipped; posit then still holds the sign
                    // from an earlier sample.
                    nposit = posit;
                }
            }
            if (stack.ToArray().Length == 0)
                throw new Exception(LangSelection.LanguageCanvas[16]);
            // Popping reverses the order, so the last root found comes first: roots found at −2
            // then 3 give [3, −2].
            double[] r = new double[stack.Count];
            for (int i = 0; i < r.Length; i++)
                r[i] = (double)stack.Pop();
            TMatrix num = new TMatrix(new TComplex[r.Length, 1]);
            for (int i = 0; i < r.Length; i++)
                num.unit[i, 0] = (TComplex)r[i];
            return new TNumber(num);
        }
        /// <summary>
        /// Expands a sum (sum = true) or product of value[0] as the variable value[1] runs over the
        /// integers value[2]..value[3] into one postfix array: a copy of the body per value with
        /// the variable replaced by that number, and an operator after each copy from the second
        /// on.
        /// </summary>
        public EquImage[] SymbolIteration(OPZAlg[] value, bool sum)
        {
            Equ eq = new Equ();
            double A, B;
            try
            {
                A = eq.Equs(value[2].arr).ToDouble();
                B = eq.Equs(value[3].arr).ToDouble();
                // Both bounds must be integral; a non-integral bound or failed evaluation throws
                // one message, and B < A another.
                if (B != (int)B || A != (int)A)
                    throw new Exception();
            }
            catch
            { throw new Exception(LangSelection.LanguageCanvas[5]); }
            if (B < A)
                throw new Exception(LangSelection.LanguageCanvas[68]);
            int k = 0;
            int sik = value[0].arr.Length - 1;
            // Trailing Bracket tokens are counted in k and left out of every copy.
            while (value[0].arr[sik].Type == EquType.Bracket)
            {
                sik--;
                k++;
            }
            // Each copy takes n − k tokens plus one operator, less the operator the first copy
            // lacks. Example: body x (n = 1, k = 0) over 1..3 gives 3·2 − 1 = 5 tokens: 1 2 + 3 +.
            EquImage[] h = new EquImage[((int)(B - A) + 1) * (value[0].arr.Length - k + 1) - 1];
            string b = "+";
            if (!sum)
                b = "*";
            int kk = 0;
            int s = 0;
            for (int i = (int)A; kk < System.Math.Abs(B - A) + 1; i++)
            {
                for (int j = 0; j < value[0].arr.Length - k; j++)
                {
                    // A token is the variable only when Text, Type and rev all match.
                    if (value[1].arr[0].Text == value[0].arr[j].Text && value[1].arr[0].Type == value[0].arr[j].Type && value[1].arr[0].rev == value[0].arr[j].rev)
                    {
                        h[s++] = new EquImage(new TNumber(i), EquType.Operand, 0);
                    }
                    else
                    {
                        h[s++] = new EquImage(value[0].arr[j].Text, value[0].arr[j].num, value[0].arr[j].Type, value[0].arr[j].rev);
                    }
                }
                if (kk > 0)
                {
                    h[s++] = new EquImage(b, EquType.Operator, 2);
                }
                kk++;
            }
            return new OPZAlg(h).ToNumEI();
        }
        /// <summary>
        /// Evaluates value[0]; a result equal to 0 selects value[2]'s tokens and any other selects
        /// value[1]'s, returning those arrays themselves, not copies.
        /// </summary>
        public EquImage[] IfFunction(OPZAlg[] value)
        {
            try
            {
                Equ eq = new Equ();
                if (eq.Equs(value[0].arr) == 0)
                    return value[2].arr;
                return value[1].arr;
            }
            catch (Exception e)
            {
                // Any failure is rethrown as a plain Exception carrying only the message, so the
                // original exception type does not reach the caller.
                throw new Exception(e.Message);
            }
        }
    }
    /// <summary>
    /// NumericIntegration compares against the inf field of a TInfinity built with InfType.inf to
    /// detect an infinite upper bound.
    /// </summary>
    public enum InfType
    {
        _inf,
        val,
        inf
    };
    /// <summary>
    /// DifDec pushes Operand tokens and passes every other type to DifPostfix, which acts on
    /// Operator and Function; SymbolIteration strips trailing Bracket tokens.
    /// </summary>
    public enum EquType { Function, Operand, Operator, Bracket };
    public enum EquVar { TDouble, TDrob, TInfinity, TComplex, TMatrix, TSystem };
}
