/*
 * Builds arithmetic expressions in postfix (reverse Polish) order as arrays of EquImage tokens and
 * then simplifies them. Implicit conversions turn integers and strings into one-token operands.
 * The overloaded operators and Function/Function2 concatenate operand token runs and append an
 * operator or function token whose rev field holds its arity. ToSymEI drives simplification:
 * ToNumEI makes a fresh token array with numbers evaluated, OldSimplify applies local identities
 * and constant folding per operator, Simplify regroups products and quotients into factor lists,
 * and OldSimplify runs again before the result is round-tripped through a string. EquArr wraps a
 * token run so factors can be compared by content.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using torronex;

namespace BelreRex
{
    /// <summary>
    /// Holds one postfix expression. Each token's rev must be its arity (0 for operands, 1 or 2 for
    /// operators and functions), because OldSimplify finds subexpression boundaries from those
    /// counts alone.
    /// </summary>
    public class OPZAlg
    {
        /// <summary>
        /// Token sequence in postfix order: left operand tokens, then right operand tokens, then
        /// the operator. It is null until a constructor that takes an array runs.
        /// </summary>
        public EquImage[] arr;
        public OPZAlg(EquImage[] arr)
        {
            this.arr = arr;
        }
        /// <summary>
        /// Shares the other instance's array rather than copying it, so in-place changes made
        /// through either instance are seen by both.
        /// </summary>
        public OPZAlg(OPZAlg value)
        {
            this.arr = value.arr;
        }
        /// <summary>
        /// Leaves arr null. The operators, Function and ToNumEI read arr.Length, so an instance
        /// made here needs arr set before use.
        /// </summary>
        public OPZAlg()
        { }

        /// <summary>
        /// Wraps an integer as a single operand token with arity 0, which lets expressions be
        /// written like (OPZAlg)2 + "x".
        /// </summary>
        public static implicit operator OPZAlg(Int32 value)
        {
            return new OPZAlg(new EquImage[] { new EquImage(value, EquType.Operand, 0) });
        }
        /// <summary>
        /// Wraps a string, such as a variable name, as a single operand token with arity 0.
        /// </summary>
        public static implicit operator OPZAlg(String value)
        {
            return new OPZAlg(new EquImage[] { new EquImage(value, EquType.Operand, 0) });
        }
        /// <summary>
        /// Concatenates the left tokens, the right tokens and a binary "+" token. For c1 = [x] and
        /// c2 = [y, 2, *] the result is [x, y, 2, *, +], length 1 + 3 + 1 = 5. Neither input array
        /// is changed.
        /// </summary>
        public static OPZAlg operator +(OPZAlg c1, OPZAlg c2)
        {
            // One extra slot holds the operator token appended after both operands.
            EquImage[] str = new EquImage[c1.arr.Length + c2.arr.Length + 1];
            int stri = 0;
            for (int i = 0; i < c1.arr.Length; i++)
                str[stri++] = c1.arr[i];
            for (int i = 0; i < c2.arr.Length; i++)
                str[stri++] = c2.arr[i];
            // Arity 2 tells the simplifiers to look for two operand subexpressions before this
            // token.
            str[stri] = new EquImage("+", EquType.Operator, 2);
            return new OPZAlg(str);
        }
        /// <summary>
        /// Same layout as addition. Placing c1 before c2 makes c1 the minuend.
        /// </summary>
        public static OPZAlg operator -(OPZAlg c1, OPZAlg c2)
        {
            EquImage[] str = new EquImage[c1.arr.Length + c2.arr.Length + 1];
            int stri = 0;
            for (int i = 0; i < c1.arr.Length; i++)
                str[stri++] = c1.arr[i];
            for (int i = 0; i < c2.arr.Length; i++)
                str[stri++] = c2.arr[i];
            str[stri] = new EquImage("-", EquType.Operator, 2);
            return new OPZAlg(str);
        }
        /// <summary>
        /// Unary minus is encoded as 0 - c1, giving [0, c1 tokens..., -]. OldSimplify's "-" branch
        /// then sees the leading single 0 as the left operand.
        /// </summary>
        public static OPZAlg operator -(OPZAlg c1)
        {
            EquImage[] str = new EquImage[] { new EquImage(0, EquType.Operand, 0) };
            return new OPZAlg(str) - c1;
        }
        /// <summary>
        /// Same concatenation as addition, ending in a binary "*" token.
        /// </summary>
        public static OPZAlg operator *(OPZAlg c1, OPZAlg c2)
        {
            EquImage[] str = new EquImage[c1.arr.Length + c2.arr.Length + 1];
            int stri = 0;
            for (int i = 0; i < c1.arr.Length; i++)
                str[stri++] = c1.arr[i];
            for (int i = 0; i < c2.arr.Length; i++)
                str[stri++] = c2.arr[i];
            str[stri] = new EquImage("*", EquType.Operator, 2);
            return new OPZAlg(str);
        }
        /// <summary>
        /// Same concatenation, ending in a "/" token with c1 as dividend and c2 as divisor.
        /// </summary>
        public static OPZAlg operator /(OPZAlg c1, OPZAlg c2)
        {
            EquImage[] str = new EquImage[c1.arr.Length + c2.arr.Length + 1];
            int stri = 0;
            for (int i = 0; i < c1.arr.Length; i++)
                str[stri++] = c1.arr[i];
            for (int i = 0; i < c2.arr.Length; i++)
                str[stri++] = c2.arr[i];
            str[stri] = new EquImage("/", EquType.Operator, 2);
            return new OPZAlg(str);
        }
        /// <summary>
        /// Uses the C# ^ operator for power: c1 is the base and c2 the exponent in the emitted
        /// [c1..., c2..., ^]. C# keeps the built-in precedence of ^, which is lower than + and *,
        /// so expressions using it need explicit parentheses.
        /// </summary>
        public static OPZAlg operator ^(OPZAlg c1, OPZAlg c2)
        {
            EquImage[] str = new EquImage[c1.arr.Length + c2.arr.Length + 1];
            int stri = 0;
            for (int i = 0; i < c1.arr.Length; i++)
                str[stri++] = c1.arr[i];
            for (int i = 0; i < c2.arr.Length; i++)
                str[stri++] = c2.arr[i];
            str[stri] = new EquImage("^", EquType.Operator, 2);
            return new OPZAlg(str);
        }
        /// <summary>
        /// Appends a one-argument function token named by str, so [x] with "sin" gives [x, sin].
        /// Its arity of 1 adds 0 to the open-operand count in OldSimplify's sizing walk.
        /// </summary>
        public OPZAlg Function(String str)
        {
            EquImage[] str2 = new EquImage[this.arr.Length + 1];
            for (int i = 0; i < this.arr.Length; i++)
                str2[i] = this.arr[i];
            str2[str2.Length - 1] = new EquImage(str, EquType.Function, 1);
            return new OPZAlg(str2);
        }
        /// <summary>
        /// Builds a two-argument function call from this expression's tokens, then c1's tokens,
        /// then a token named str with arity 2. For example, [x], [y] and "f" give [x, y, f].
        /// </summary>
        public OPZAlg Function2(OPZAlg c1, String str)
        {
            EquImage[] str2 = new EquImage[this.arr.Length + c1.arr.Length + 1];
            for (int i = 0; i < this.arr.Length; i++)
                str2[i] = this.arr[i];
            for (int i = 0; i < c1.arr.Length; i++)
                str2[this.arr.Length + i] = c1.arr[i];
            str2[str2.Length - 1] = new EquImage(str, EquType.Function, 2);
            return new OPZAlg(str2);
        }
        /// <summary>
        /// Scans a postfix array left to right and, at each binary operator, applies identities
        /// with 0 and 1, cancels identical operands, and folds two numeric operands through Equ.
        /// Removals set slots to null and lower nLength, and the array is compacted at the start of
        /// the next pass. Constant-folding splices build a new array instead. The passed array is
        /// modified in place, and the returned array may be a different instance.
        /// </summary>
        public EquImage[] OldSimplify(EquImage[] value)
        {
            // Count of live (non-null) tokens. It differs from value.Length while nulled slots are
            // waiting to be compacted.
            int nLength = value.Length;
            // Set to false right after a splice, whose new array holds no nulls, so the next pass
            // skips compaction.
            bool flag = true;
            for (int j = 0; j < value.Length; j++)
            {
                // Compaction copies the first nLength non-null tokens, in order, into a new array.
                // Each removal also lowered j, so after this shift the token that followed the
                // removed operator sits at the next index to be examined.
                if ((flag) && (nLength != value.Length))
                {
                    EquImage[] temp = new EquImage[nLength];
                    int i1 = 0;
                    int i2 = 0;
                    while (i1 < nLength)
                    {
                        if (value[i2] != null)
                        {
                            temp[i1] = value[i2];
                            i1++;
                        }
                        i2++;
                    }
                    value = temp;
                }
                // Compaction can shrink the array below the loop index, so the scan stops here.
                if (j >= value.Length) break;
                flag = true;
                // i becomes the token length of the right operand and j2 the combined length of
                // both operands. Both start at 1 because the walk begins with one operand still
                // open.
                int i = 1, j2 = 1;
                // Only tokens at index 2 or later can have two operands before them.
                if (j-2 >= 0)
                {                    
                    if (value[j].Type != EquType.Operand)
                    {                        
                        bool f = false;
                        bool f2 = false;
                        // Walks backward from just before the operator, keeping a running count of
                        // open operands: each token adds rev - 1 (an operand subtracts 1, a binary
                        // operator adds 1, a unary function adds 0). When the count first reaches
                        // 0 the right operand is complete, and a second count closes the left one.
                        // For [a, b, c, *, +] at j = 4, the count gives i = 3 (b c *) and j2 = 4,
                        // so the left operand is a alone.
                        for (int j1 = j - 1; j1 >= 0; j1-- )
                        {
                            if (!f2)
                            { 
                                i += value[j1].rev - 1;
                                if (i == 0)
                                {
                                    f2 = true;
                                    // The right operand spans indices j - i through j - 1.
                                    i = j - j1;
                                }
                            }
                            else
                            { 
                                if (!f)
                                {
                                    j2 += value[j1].rev - 1;
                                    if (j2 == 0)
                                    {
                                        f = true;
                                        // Both operands together span j - j2 through j - 1, so the
                                        // left operand has j2 - i tokens and starts at j - j2.
                                        j2 = j - j1;
                                        break;
                                    }
                                }
                            }
                        }
                        #region dv0
                        // Only binary tokens are rewritten; arity-1 functions pass through
                        // unchanged.
                        if (value[j].rev == 2)
                        {
                            //(a+0)=a
                            if (value[j].Text == "+")
                            {
                                // Both operands are single tokens, at j - 2 and j - 1.
                                if (i == 1 && j2 - i == 1)
                                {
                                    // 0 + 0 collapses to one 0 token at j - 2. The two following
                                    // slots are nulled, and j drops by 2 so the token after the
                                    // old operator is examined next.
                                    if (value[j - 1].num == 0 && value[j - 2].num == 0)
                                    {
                                        value[j - 2] = new EquImage(0, EquType.Operand, 0);
                                        value[j - 1] = null;
                                        value[j] = null;
                                        nLength -= 2;
                                        j -= 2;
                                        continue;
                                    }
                                    if (value[j - 1].num != null || value[j - 1].num != null)
                                    {
                                        if (value[j - 2].num != null || value[j - 2].num != null)
                                        {
                                            Equ eq = new Equ();
                                            // Constant folding: Equ evaluates the three-token
                                            // subexpression, and ToEI turns its result back into
                                            // tokens.
                                            EquImage[] eim = eq.Equs(new EquImage[] { value[j - 2], value[j - 1], value[j] }).ToEI();
                                            // If Equ returned the same three tokens it could not
                                            // reduce them, and nothing is spliced. Otherwise its
                                            // result replaces indices j - 2 through j. For [2, 3,
                                            // +, x, *] at j = 2, if Equ returns [5], the array
                                            // becomes [5, x, *], nLength and j both drop by 2, and
                                            // j then increments from 0 to 1.
                                            if (!(eim.Length == 3 && value[j - 2].Text == eim[0].Text && value[j - 1].Text == eim[1].Text && value[j - 2].num == eim[0].num && value[j - 1].num == eim[1].num && value[j].Text == eim[2].Text))
                                            {
                                                EquImage[] value2 = new EquImage[value.Length + eim.Length - 3];
                                                int i1 = 0, i2;
                                                for (i2 = 0; i2 < j - 2; i2++)
                                                    value2[i1++] = value[i2];
                                                for (i2 = 0; i2 < eim.Length; i2++)
                                                    value2[i1++] = eim[i2];
                                                for (i2 = j + 1; i2 < value.Length; i2++)
                                                    value2[i1++] = value[i2];
                                                value = value2;
                                                nLength -= 3 - eim.Length;
                                                j -= 3 - eim.Length;
                                                flag = false;
                                            }
                                            // Reached whether or not the fold changed anything, so
                                            // the zero rules below are skipped whenever both
                                            // single-token operands carry a num.
                                            continue;
                                        }
                                    }
                                }
                                // a + 0: when the right operand is a single 0 token, that token
                                // and the operator are removed, leaving the left operand. For [x,
                                // 0, +], where x carries no num, the result after the next
                                // compaction is [x].
                                if (i == 1 && value[j - 1].num == 0)
                                {
                                    value[j - 1] = null;
                                    value[j] = null;
                                    nLength -= 2;
                                    j -= 2;
                                }
                                else if (j2 - i == 1 && value[j - j2].num == 0)
                                {
                                    // 0 + a: the single 0 token that forms the left operand is
                                    // removed along with the operator, leaving the right operand.
                                    value[j - j2] = null;
                                    value[j] = null;
                                    nLength -= 2;
                                    j -= 2;
                                }
                            }
                                //(a-0)=a
                            else if (value[j].Text == "-")
                            {
                                #region dv
                                // 0 - 0 collapses to a single 0, as in the addition branch.
                                if (i == 1 && j2 - i == 1 && value[j - 1].num == 0 && value[j - 2].num == 0)
                                {
                                    value[j - 2] = new EquImage(0, EquType.Operand, 0);
                                    value[j - 1] = null;
                                    value[j] = null;
                                    nLength -= 2;
                                    j -= 2;
                                }
                                //a-0=a
                                else if (i == 1 && value[j - 1].num == 0)
                                {
                                    // a - 0: the 0 token and the operator are removed.
                                    value[j - 1] = null;
                                    value[j] = null;
                                    nLength -= 2;
                                    j -= 2;
                                }
                                else if (j2 - i == 1 && value[j - j2].num == 0)
                                {
                                    // The left 0 of 0 - a, the shape unary minus produces, is not
                                    // removed; only its Text is set to "@". No token is removed,
                                    // so nLength and j stay as they are.
                                    value[j - j2].Text = "@";
                                }
                                else if (i == 1 && j2 - i == 1 && value[j - 1].num != null && value[j - 2].num != null)
                                {
                                    // Folds two single-token numeric operands, using the same
                                    // unchanged-result test and splice as the addition branch.
                                    Equ eq = new Equ();
                                    EquImage[] eim = eq.Equs(new EquImage[] { value[j - 2], value[j - 1], value[j] }).ToEI();
                                    if (!(eim.Length == 3 && value[j - 2].Text == eim[0].Text && value[j - 1].Text == eim[1].Text && value[j - 2].num == eim[0].num && value[j - 1].num == eim[1].num && value[j].Text == eim[2].Text))
                                    {
                                        EquImage[] value2 = new EquImage[value.Length + eim.Length - 3];
                                        int i1 = 0, i2;
                                        for (i2 = 0; i2 < j - 2; i2++)
                                            value2[i1++] = value[i2];
                                        for (i2 = 0; i2 < eim.Length; i2++)
                                            value2[i1++] = eim[i2];
                                        for (i2 = j + 1; i2 < value.Length; i2++)
                                            value2[i1++] = value[i2];
                                        value = value2;
                                        nLength -= 3 - eim.Length;
                                        j -= 3 - eim.Length;
                                        flag = false;
                                    }
                                }
                                else
                                {
                                    // a - a: only operands of equal token length can match. They
                                    // are then compared token by token on Text and num, the left
                                    // operand at j - j2 against the right operand at j - j2 + i.
                                    if (i == j2 - i)
                                    {
                                        bool differs = false;
                                        for (int j1 = j - j2; j1 < j - i; j1++)
                                        {
                                            if (value[j1].Text != value[j1 + i].Text || value[j1].num != value[j1 + i].num)
                                            {
                                                differs = true;
                                                break;
                                            }
                                        }
                                        if (!differs)
                                        {
                                            // Nulls all operand tokens from j - j2 through j - 1
                                            // and turns the operator slot at j into 0. For [x, y,
                                            // *, x, y, *, -] at j = 6, where i = 3 and j2 = 6, six
                                            // slots are nulled, nLength drops by 6 and j becomes
                                            // 0. After compaction, any token formerly at index 7
                                            // sits at index 1 for the next pass.
                                            int i1 = 0, i2 = 0;
                                            i1 = j - j2;
                                            for (; i1 < j; i1++)
                                            {
                                                value[i1] = null;
                                                i2++;
                                            }
                                            value[i1] = new EquImage(0, EquType.Operand, 0);
                                            nLength -= i2;
                                            j -= i2;
                                        }
                                    }
                                }

                                #endregion
                            }
                            else if (value[j].Text == "*")
                            {
                                #region dv
                                //a(*1)=a
                                if (i == 1)
                                {
                                    // a * 0: the whole subexpression, both operands and the
                                    // operator, collapses to a single 0 in the operator's slot,
                                    // whatever the left operand contains.
                                    if (value[j - i].num == 0)
                                    { 
                                        int i1 = 0, i2 = 0;
                                        i1 = j - j2;
                                        for (; i1 < j; i1++)
                                        {
                                            value[i1] = null;
                                            i2++;
                                        }
                                        value[i1] = new EquImage(0, EquType.Operand, 0);
                                        nLength -= i2;
                                        j -= i2;
                                        continue;
                                    }
                                    else if (value[j - i].num == 1)
                                    {
                                        // a * 1: the 1 and the operator are removed.
                                        value[j - 1] = null;
                                        value[j] = null;
                                        nLength -= 2;
                                        j -= 2;
                                        continue;
                                    }
                                }
                                // Applies the same two rules to a single-token left operand: 0 * a
                                // becomes 0, and 1 * a becomes a.
                                if (j2 - i == 1)
                                {
                                    if (value[j - j2].num == 0)
                                    { 
                                        int i1 = 0, i2 = 0;
                                        i1 = j - j2;
                                        for (; i1 < j; i1++)
                                        {
                                            value[i1] = null;
                                            i2++;
                                        }
                                        value[i1] = new EquImage(0, EquType.Operand, 0);
                                        nLength -= i2;
                                        j -= i2;
                                        continue;
                                    }
                                    else if (value[j - j2].num == 1)
                                    {
                                        value[j - j2] = null;
                                        value[j] = null;
                                        nLength -= 2;
                                        j -= 2;
                                        continue;
                                    }
                                }
                                // Folds two numeric single-token operands, as in the other
                                // branches.
                                if (i == 1 && j2 - i == 1 && value[j - 1].num != null && value[j - 2].num != null)
                                {
                                    Equ eq = new Equ();
                                    EquImage[] eim = eq.Equs(new EquImage[] { value[j - 2], value[j - 1], value[j] }).ToEI();
                                    if (!(eim.Length == 3 && value[j - 2].Text == eim[0].Text && value[j - 1].Text == eim[1].Text && value[j - 2].num == eim[0].num && value[j - 1].num == eim[1].num && value[j].Text == eim[2].Text))
                                    {
                                        EquImage[] value2 = new EquImage[value.Length + eim.Length - 3];
                                        int i1 = 0, i2;
                                        for (i2 = 0; i2 < j - 2; i2++)
                                            value2[i1++] = value[i2];
                                        for (i2 = 0; i2 < eim.Length; i2++)
                                            value2[i1++] = eim[i2];
                                        for (i2 = j + 1; i2 < value.Length; i2++)
                                            value2[i1++] = value[i2];
                                        value = value2;
                                        nLength -= 3 - eim.Length;
                                        j -= 3 - eim.Length;
                                        flag = false;
                                    }
                                }

                                #endregion
                            }
                            else if (value[j].Text == "/")
                            {
                                #region dv
                                // A single 0 as divisor raises an exception whose message comes
                                // from the localized string table. This check runs before every
                                // other "/" rule, so 0 / 0 also throws.
                                if (i == 1 && value[j - i].num == 0)
                                {
                                    throw new Exception(LangSelection.LanguageCanvas[57]);
                                }
                                //a/1=a
                                if (i == 1 && value[j - i].num == 1)
                                {
                                    // a / 1: the divisor and the operator are removed.
                                    value[j - 1] = null;
                                    value[j] = null;
                                    nLength -= 2;
                                    j -= 2;
                                }
                                else if (j2 - i == 1 && value[j - j2].num == 0)
                                {
                                    // 0 / a: a single-token 0 dividend collapses the whole
                                    // quotient to 0.
                                    int i1 = 0, i2 = 0;
                                    i1 = j - j2;
                                    for (; i1 < j; i1++)
                                    {
                                        value[i1] = null;
                                        i2++;
                                    }
                                    value[i1] = new EquImage(0, EquType.Operand, 0);
                                    nLength -= i2;
                                    j -= i2;
                                }
                                else if (i == 1 && j2 - i == 1 && value[j - 1].num != null && value[j - 2].num != null)
                                {
                                    // Folds two numeric single-token operands through Equ, with
                                    // the same splice as the other branches.
                                    Equ eq = new Equ();
                                    EquImage[] eim = eq.Equs(new EquImage[] { value[j - 2], value[j - 1], value[j] }).ToEI();
                                    if (!(eim.Length == 3 && value[j - 2].Text == eim[0].Text && value[j - 1].Text == eim[1].Text && value[j - 2].num == eim[0].num && value[j - 1].num == eim[1].num && value[j].Text == eim[2].Text))
                                    {
                                        EquImage[] value2 = new EquImage[value.Length + eim.Length - 3];
                                        int i1 = 0, i2;
                                        for (i2 = 0; i2 < j - 2; i2++)
                                            value2[i1++] = value[i2];
                                        for (i2 = 0; i2 < eim.Length; i2++)
                                            value2[i1++] = eim[i2];
                                        for (i2 = j + 1; i2 < value.Length; i2++)
                                            value2[i1++] = value[i2];
                                        value = value2;
                                        nLength -= 3 - eim.Length;
                                        j -= 3 - eim.Length;
                                        flag = false;
                                    }
                                }
                                else
                                {
                                    // a / a: equal-length operands with matching tokens collapse
                                    // to 1, using the same comparison and nulling as a - a.
                                    if (i == j2 - i)
                                    {
                                        bool differs = false;
                                        for (int j1 = j - j2; j1 < j - i; j1++)
                                        {
                                            if (value[j1].Text != value[j1 + i].Text || value[j1].num != value[j1 + i].num)
                                            {
                                                differs = true;
                                                break;
                                            }
                                        }
                                        if (!differs)
                                        {
                                            int i1 = 0, i2 = 0;
                                            i1 = j - j2;
                                            for (; i1 < j; i1++)
                                            {
                                                value[i1] = null;
                                                i2++;
                                            }
                                            value[i1] = new EquImage(1, EquType.Operand, 0);
                                            nLength -= i2;
                                            j -= i2;
                                        }
                                    }
                                }
                                #endregion
                            }
                            else if (value[j].Text == "^")
                            {
                                #region dv
                                // The exponent rules run first: a ^ 0 collapses to 1, and a ^ 1
                                // drops the exponent and the operator. Because they run before the
                                // base rules, 0 ^ 0 yields 1.
                                if (i == 1)
                                {
                                    if (value[j - i].num == 0)
                                    {
                                        int i1 = 0, i2 = 0;
                                        i1 = j - j2;
                                        for (; i1 < j; i1++)
                                        {
                                            value[i1] = null;
                                            i2++;
                                        }
                                        value[i1] = new EquImage(1, EquType.Operand, 0);
                                        nLength -= i2;
                                        j -= i2;
                                        continue;
                                    }
                                    else if (value[j - i].num == 1)
                                    {
                                        value[j - 1] = null;
                                        value[j] = null;
                                        nLength -= 2;
                                        j -= 2;
                                        continue;
                                    }
                                }
                                // The base rules: a single-token 0 base makes the whole power 0,
                                // and a single-token 1 base makes it 1.
                                if (j2 - i == 1)
                                {
                                    if (value[j - j2].num == 0)
                                    {
                                        int i1 = 0, i2 = 0;
                                        i1 = j - j2;
                                        for (; i1 < j; i1++)
                                        {
                                            value[i1] = null;
                                            i2++;
                                        }
                                        value[i1] = new EquImage(0, EquType.Operand, 0);
                                        nLength -= i2;
                                        j -= i2;
                                        continue;
                                    }
                                    else if (value[j - j2].num == 1)
                                    {
                                        int i1 = 0, i2 = 0;
                                        i1 = j - j2;
                                        for (; i1 < j; i1++)
                                        {
                                            value[i1] = null;
                                            i2++;
                                        }
                                        value[i1] = new EquImage(1, EquType.Operand, 0);
                                        nLength -= i2;
                                        j -= i2;
                                        continue;
                                    }
                                }
                                // Folding here tests only that the two tokens just before the
                                // operator carry a num. It then splices indices j - 2 through j
                                // when Equ's result differs from those three tokens.
                                if (value[j - 1].num != null && value[j - 2].num != null)
                                {
                                    Equ eq = new Equ();
                                    EquImage[] eim = eq.Equs(new EquImage[] { value[j - 2], value[j - 1], value[j] }).ToEI();
                                    if (!(eim.Length == 3 && value[j - 2].Text == eim[0].Text && value[j - 1].Text == eim[1].Text && value[j - 2].num == eim[0].num && value[j - 1].num == eim[1].num && value[j].Text == eim[2].Text))
                                    {
                                        EquImage[] value2 = new EquImage[value.Length + eim.Length - 3];
                                        int i1 = 0, i2;
                                        for (i2 = 0; i2 < j - 2; i2++)
                                            value2[i1++] = value[i2];
                                        for (i2 = 0; i2 < eim.Length; i2++)
                                            value2[i1++] = eim[i2];
                                        for (i2 = j + 1; i2 < value.Length; i2++)
                                            value2[i1++] = value[i2];
                                        value = value2;
                                        nLength -= 3 - eim.Length;
                                        j -= 3 - eim.Length;
                                        flag = false;
                                    }
                                }
                                #endregion
                            }
                        }
                        #endregion
                    }
                }
            }
            // The result may be a different array from the one passed in, because compaction and
            // splices allocate new arrays.
            return value;
        }
        /// <summary>
        /// Scans the postfix array from the end toward the start. At each "*" or "/" with at least
        /// two tokens before it, CanvasControl.Localize breaks the expression into numerator
        /// factors fin1 and denominator factors fin2 of an EquFinImage. Nested products and
        /// quotients are flattened into those lists, numeric factors are combined through Equ, and
        /// in a quotient matching factors cancel. When a change sets flag, the rebuilt
        /// subexpression replaces the original token span and the scan restarts from the new last
        /// index.
        /// </summary>
        public EquImage[] Simplify(EquImage[] value)
        {
            // The scan runs right to left. After a rewrite, j is set to value.Length, and the j--
            // here moves it to the new last index.
            for (int j = value.Length - 1; j >= 0; j--)
            {
                if (j - 2 >= 0)
                {
                    if (value[j].Type != EquType.Operand)
                    {
                        #region const
                        if (value[j].Text == "*") 
                        {
                            bool flag = false;
                            // Starts from empty factor lists and adds the parts
                            // CanvasControl.Localize finds for the product ending at j.
                            EquFinImage e = new EquFinImage(new EquArr[0], new EquArr[0]);
                            e.Add(CanvasControl.Localize(value, j), null);
                            // l is the token length of the whole subexpression ending at j. The
                            // splice below replaces indices j - l + 1 through j, so l is taken
                            // before the factor lists are rewritten.
                            int l = e.FullLength();
                            for (int g = 0; g < e.fin1.Length; g++)
                            { 
                                //a*(b*) = ab
                                if (e.fin1[g].ea[e.fin1[g].ea.Length - 1].Text == "*")
                                {
                                    // A factor that is itself a product is replaced in place by
                                    // its own factors, and g-- re-examines the same index because
                                    // the first replacement may be another product. This
                                    // flattening alone does not set flag, so on its own it leaves
                                    // value unchanged.
                                    e.Replace(g, CanvasControl.Localize(e.fin1[g].ea, e.fin1[g].ea.Length - 1), -1, null);
                                    g--;
                                }  
                            }
                            for (int g = 0; g < e.fin1.Length; g++)
                            {
                                //(a*b)/(c) = a*(b/c)
                                if (e.fin1[g].ea[e.fin1[g].ea.Length - 1].Text == "/")
                                {
                                    // Localize splits a factor that is a quotient. Its fin1 parts
                                    // take position g, and its fin2 parts are added to e's fin2.
                                    EquFinImage e2 = CanvasControl.Localize(e.fin1[g].ea, e.fin1[g].ea.Length - 1);
                                    e.Replace(g, e2.fin1, -1, null);
                                    e.Add(null, e2.fin2);
                                    g--;
                                    flag = true;
                                }
                            }                                          
                            // Multiplies pairs of distinct single-token factors through Equ when
                            // both have Text that passes Convert.IsNumber.WII.
                            for (int g = 0; g < e.fin1.Length; g++)
                            {
                                for (int g2 = 0; g2 < e.fin1.Length; g2++)
                                {
                                    if (g2 != g && e.fin1[g].ea.Length == 1 && e.fin1[g2].ea.Length == 1 && Convert.IsNumber.WII(e.fin1[g].ea[0].Text) && Convert.IsNumber.WII(e.fin1[g2].ea[0].Text))
                                    {
                                        Equ eq = new Equ();
                                        EquImage[] eim = eq.Equs(new EquImage[] { e.fin1[g].ea[0], e.fin1[g2].ea[0], new EquImage("*", EquType.Operator, 2) }).ToEI();
                                        // Skips the pair when Equ returned the two tokens and "*"
                                        // unchanged, meaning no product was formed.
                                        if (!(eim.Length == 3 && e.fin1[g].ea[0].Text == eim[0].Text && e.fin1[g2].ea[0].Text == eim[1].Text && e.fin1[g].ea[0].num == eim[0].num && e.fin1[g2].ea[0].num == eim[1].num && new EquImage("*", EquType.Operator, 2).Text == eim[2].Text))
                                        {
                                            // Also skips the pair when the result is the same two
                                            // tokens in swapped order, so a reordering alone does
                                            // not count as progress.
                                            if (!(eim.Length == 3 && e.fin1[g].ea[0].Text == eim[1].Text && e.fin1[g2].ea[0].Text == eim[0].Text && new EquImage("*", EquType.Operator, 2).Text == eim[2].Text))
                                            {
                                                // The product replaces factor g, and factor g2 is
                                                // removed. Setting g to -1 and breaking restarts the
                                                // outer loop at 0, because indices have shifted. For
                                                // example, factors [2], [x], [3] become [6], [x] if
                                                // Equ folds 2 * 3 to 6.
                                                e.Replace(g, new EquArr[] { new EquArr(eim) }, -1, null);
                                                e.Remove(g2, -1);
                                                g = -1;
                                                g2 = -1;
                                                flag = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            #region post-processing
                            // The rewrite happens only when flag was set by a quotient split or a
                            // numeric fold.
                            if (flag)
                            {
                                EquImage[] eqr;
                                // If no factors remain, the subexpression is replaced by the
                                // single token 1.
                                if (e.FullLength() <= 0)
                                {
                                    eqr = new EquImage[] { new EquImage(1, EquType.Operand, 0) };
                                }
                                else
                                {
                                    // Otherwise the factor lists are turned back into postfix
                                    // tokens joined with the given "*" and "/" tokens.
                                    eqr = e.TOEI(new EquImage("*", EquType.Operator, 2), new EquImage("/", EquType.Operator, 2));
                                }
                                EquImage[] eq2 = eqr;
                                // The new array holds the prefix before the old span, the rebuilt
                                // tokens, then everything after the operator. With value.Length 9,
                                // j = 6, l = 5 and 3 rebuilt tokens, indices 0 to 1 are kept, then
                                // the 3 new tokens, then indices 7 to 8, giving 7 tokens.
                                EquImage[] value2 = new EquImage[value.Length - l + eq2.Length];
                                int k1 = 0, k;
                                for (k = 0; k < j - l + 1; k++)
                                    value2[k1++] = value[k];
                                for (k = 0; k < eq2.Length; k++)
                                    value2[k1++] = eq2[k];
                                for (k = j + 1; k < value.Length; k++)
                                    value2[k1++] = value[k];
                                value = value2;
                                // Restarts from the end of the new array, since an operator to the
                                // right that was already passed may now have a simpler operand.
                                j = value.Length;

                            }
                            #endregion 
                        }
                        else if (value[j].Text == "/")
                        { 
                            // Localize splits the quotient at j directly into numerator factors
                            // fin1 and denominator factors fin2.
                            bool flag = false;
                            EquFinImage e = CanvasControl.Localize(value, j);
                            int l = e.FullLength();
                            // For a numerator factor that is itself a quotient, its fin1 parts
                            // take its place and its fin2 parts are added to the denominator list.
                            for (int g = 0; g < e.fin1.Length; g++)
                            {
                                if (e.fin1[g].ea[e.fin1[g].ea.Length - 1].Text == "/")
                                {

                                    EquFinImage e2 = CanvasControl.Localize(e.fin1[g].ea, e.fin1[g].ea.Length - 1);
                                    e.Replace(g, e2.fin1, -1, null);
                                    e.Add(null, e2.fin2);
                                    g--;
                                    flag = true;
                                }                                
                            }
                            // A denominator factor that is a quotient swaps roles: its fin1 parts
                            // replace it in fin2, and its fin2 parts are added to fin1.
                            for (int g = 0; g < e.fin2.Length; g++)
                            {
                                //a/(b/c) = a*(c/b)
                                if (e.fin2[g].ea[e.fin2[g].ea.Length - 1].Text == "/")
                                {
                                    EquFinImage e2 = CanvasControl.Localize(e.fin2[g].ea, e.fin2[g].ea.Length - 1);
                                    e.Replace(-1, null, g, e2.fin1);
                                    e.Add(e2.fin2, null);
                                    g--;
                                    flag = true;
                                }
                            }
                            // Products in both the numerator and the denominator are flattened
                            // into separate factors, as in the "*" branch, without setting flag.
                            for (int g = 0; g < e.fin1.Length; g++)
                            {
                                //a*(b*) = ab
                                if (e.fin1[g].ea[e.fin1[g].ea.Length - 1].Text == "*")
                                {
                                    e.Replace(g, CanvasControl.Localize(e.fin1[g].ea, e.fin1[g].ea.Length - 1), -1, null);
                                    g--;
                                }
                            }
                            for (int g = 0; g < e.fin2.Length; g++)
                            {
                                //a/(b*) = a/(b*)
                                if (e.fin2[g].ea[e.fin2[g].ea.Length - 1].Text == "*")
                                {
                                    e.Replace(-1, null, g, CanvasControl.Localize(e.fin2[g].ea, e.fin2[g].ea.Length - 1));
                                    g--;
                                }
                            }
                            // Cancels one factor from each side when EquArr's == finds them equal
                            // token by token on Text and num. Both loops then restart from the
                            // start, because Remove shifts indices. For example, (x * y) / x drops
                            // x from both lists.
                            for (int g = 0; g < e.fin1.Length; g++)
                            { 
                                for (int g2 = 0; g2 < e.fin2.Length; g2++)
                                {//a/a
                                    if (e.fin1[g] == e.fin2[g2])
                                    {
                                        e.Remove(g, g2);
                                        g = -1;
                                        g2 = -1;
                                        flag = true;
                                        break;
                                    }
                                }
                            }
                            // Divides a single-token numeric numerator factor by a single-token
                            // numeric denominator factor whose num is not 1, through Equ.
                            for (int g = 0; g < e.fin1.Length; g++)
                            {
                                for (int g2 = 0; g2 < e.fin2.Length; g2++)
                                {
                                    if (e.fin1[g].ea.Length == 1 && e.fin2[g2].ea.Length == 1 && e.fin1[g].ea[0].num != null && e.fin2[g2].ea[e.fin2[g2].ea.Length - 1].num != null && e.fin2[g2].ea[e.fin2[g2].ea.Length - 1].num != 1)
                                    {
                                        Equ eq = new Equ();
                                        EquImage[] eim = eq.Equs(new EquImage[] { e.fin1[g].ea[0], e.fin2[g2].ea[0], new EquImage("/", EquType.Operator, 2) }).ToEI();
                                        if (!(eim.Length == 3 && e.fin1[g].ea[0].Text == eim[0].Text && e.fin2[g2].ea[0].Text == eim[1].Text && e.fin1[g].ea[0].num == eim[0].num && e.fin2[g2].ea[0].num == eim[1].num && new EquImage("/", EquType.Operator, 2).Text == eim[2].Text))
                                        {
                                            // A result ending in "*" is left alone. Any other
                                            // changed result is split by Localize into parts that
                                            // replace numerator factor g and denominator factor
                                            // g2. Unlike the cancellation loop, iteration
                                            // continues without restarting.
                                            if (!(eim.Length > 0 && new EquImage("*", EquType.Operator, 2).Text == eim[eim.Length - 1].Text))
                                            { 
                                                EquFinImage ef = CanvasControl.Localize(eim, eim.Length - 1);
                                                e.Replace(g, ef.fin1, g2, ef.fin2);
                                                flag = true;     
                                            }
                                        }
                                    }
                                }
                            }
                            #region post-processing
                            // Uses the same rebuild and splice as the "*" branch. An empty result,
                            // for instance when every factor has cancelled, becomes 1.
                            if (flag)
                            {
                                EquImage[] eqr;
                                if (e.FullLength() <= 0)
                                {
                                    eqr = new EquImage[] { new EquImage(1, EquType.Operand, 0) };    
                                }
                                else
                                { 
                                    eqr = e.TOEI(new EquImage("*", EquType.Operator, 2), new EquImage("/", EquType.Operator, 2));                                
                                }
                                EquImage[] eq2 = eqr;                                
                                EquImage[] value2 = new EquImage[value.Length - l + eq2.Length];
                                int k1 = 0, k;
                                for (k = 0; k < j - l + 1; k++)
                                    value2[k1++] = value[k];
                                for (k = 0; k < eq2.Length; k++)
                                    value2[k1++] = eq2[k];
                                for (k = j + 1; k < value.Length; k++)
                                    value2[k1++] = value[k];
                                value = value2;
                                // Restarts from the end of the new array.
                                j = value.Length;

                            }
                            #endregion 
                        }
                        #endregion
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Builds a fresh token array from arr. Tokens whose Text passes Convert.IsNumber.WII are
        /// rebuilt from Equ's evaluation of that single token, keeping Type and rev; all others are
        /// copied field by field. Every slot gets a new EquImage, so later in-place edits by the
        /// simplifiers, such as setting Text to "@", do not reach the tokens held in arr.
        /// </summary>
        public EquImage[] ToNumEI()
        {
            EquImage[] value = new EquImage[this.arr.Length];
            Equ eq = new Equ();
            //compute num
            for (int i = 0; i < value.Length; i++)
            {
                // The null check comes first, so Convert.IsNumber.WII is only called with text.
                if (this.arr[i].Text != null && Convert.IsNumber.WII(this.arr[i].Text))
                    value[i] = new EquImage(eq.Equs(new EquImage[] { this.arr[i] }), this.arr[i].Type, this.arr[i].rev);
                else
                {
                    // A token with Text "#" is refused with an exception that carries localized
                    // message 0.
                    if (this.arr[i].Text == "#")
                    {
                        throw new Exception(LangSelection.LanguageCanvas[0]);
                    }
                    value[i] = new EquImage(this.arr[i].Text, this.arr[i].num, this.arr[i].Type, this.arr[i].rev);
                }
            }
            return value;
        }
        /// <summary>
        /// Runs the simplifiers in a fixed order on a fresh numeric copy: OldSimplify, Simplify,
        /// then OldSimplify again, so identities and folds exposed by regrouping are also applied.
        /// The result is written to a string and parsed back into tokens by the Convert helpers, so
        /// the returned array comes from the parser rather than directly from the simplifiers.
        /// </summary>
        public EquImage[] ToSymEI()
        {
            return new Convert.String2ArrayOfEquImage().Convert(new Convert.ArrayOfEquImage2String().Convert(OldSimplify(Simplify(OldSimplify(this.ToNumEI())))));
        }
    }
    /// <summary>
    /// Wraps one token run, used as a factor in EquFinImage's lists, so runs can be compared by
    /// content.
    /// </summary>
    public class EquArr
    {
        /// <summary>
        /// The wrapped tokens; the array is held by reference, not copied.
        /// </summary>
        public EquImage[] ea;
        public EquArr(EquImage[] ea)
        {
            this.ea = ea;
        }
        public EquArr(EquImage ea)
        {
            this.ea = new EquImage[] {ea};
        }
        /// <summary>
        /// Structural equality: same length and, position by position, equal Text and num. Both
        /// operands are dereferenced, so comparing an EquArr with null through == throws.
        /// </summary>
        public static bool operator ==(EquArr c1, EquArr c2)
        {
            if (c1.ea.Length != c2.ea.Length)
                return false;
            for (int i = 0; i < c1.ea.Length; i++)
                if (c1.ea[i].Text != c2.ea[i].Text || c1.ea[i].num != c2.ea[i].num)
                    return false;
            return true;
        }
        public static bool operator !=(EquArr c1, EquArr c2)
        {            
            return !(c1 == c2);
        }
        /// <summary>
        /// Equals and GetHashCode keep reference identity. Equals calls and hash-based collections
        /// therefore treat two runs with equal content as different, even though == reports them
        /// equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
