/*
 * Evaluates and stores user expressions held as postfix arrays of EquImage, where each element's
 * ChildCount says how many preceding subexpressions it takes. SimpleDecisionBack is the central
 * pass. It walks an array from its end, runs the control and special functions and the assignment
 * arrows, and splices each result back in. Assignments go through ParamAdd, which checks the left
 * side, substitutes and simplifies the right side, and records the definition in values and, when
 * asked, in param. Common sets the shared param field, runs that pass, substitutes known
 * definitions through param.Alternative and runs the pass again; the public calculation methods
 * build on it. Because ParamAdd replaces param in place and every later step reads it, loop
 * conditions and bodies see values assigned in earlier iterations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using torronex;
using NuLib;
using NEquation = NuLib.Equation;
using SyLib;
namespace BelreRex
{
    /// <summary>
    /// Holds the evaluation state shared by all methods: the definitions in param, the assigned
    /// results in values, and the control used to report errors.
    /// </summary>
    public class Decision
    {
        /// <summary>
        /// Definitions that Common substitutes into expressions. Common overwrites this with its
        /// argument. ParamAdd may set slots to null, or replace it with a longer copy when both is
        /// set.
        /// </summary>
        public ParamWizard param;
        /// <summary>
        /// Assigned results, kept apart from param. This is null until the first ParamAdd, which
        /// replaces it with a wizard holding the new or updated entry. Its entries are read without
        /// null checks.
        /// </summary>
        public ParamWizard values;
        public EquImage[] img;
        /// <summary>
        /// Passed to every ControlException raised here, so errors point into the current input.
        /// ParamAdd also clears its ErrorText and sets InDate when the thread is aborted.
        /// </summary>
        CommonControl currentControl;
        /// <summary>
        /// values starts as null and param as a wizard built from null. Common later replaces param
        /// with the wizard it is given.
        /// </summary>
        public Decision(CommonControl currentControl)
        {
            this.currentControl = currentControl;
            img = null;
            values = null;
            param = new ParamWizard(null);
        }
        /// <summary>
        /// Builds an MItem tree from a postfix array using a stack. Each element first pops as many
        /// trees as its ChildCount, filling items from the back so they keep their left-to-right
        /// order, then pushes its own node. For [a, b, +] with + taking 2, a and b are pushed, then
        /// + pops b into items[1] and a into items[0]. An empty array, or a child count larger than
        /// the stack, makes a Pop throw InvalidOperationException.
        /// </summary>
        MItem EI2MI(EquImage[] value)
        {
            Stack stack = new Stack();
            for (int i = 0; i < value.Length; i++)
            {
                MItem[] items = new MItem[value[i].ChildCount];
                for (int j = items.Length - 1; j >= 0; j--)
                {
                    items[j] = (MItem)stack.Pop();
                }
                // Variables become leaf nodes, operators and functions wrap the popped children,
                // and a SubArrow passes its first child through unchanged. Elements of any other
                // type push nothing, so their popped children are dropped.
                switch (value[i].Type)
                {
                    case EquType.Variable:
                        stack.Push(new MItem(value[i].Text));
                        break;
                    case EquType.Operator:
                        stack.Push(MItem.Create(items, value[i].Text, MItemType.Operator,
                             MItemOrigin.ManualInput));
                        break;
                    case EquType.Function:
                        stack.Push(MItem.Create(items, value[i].Text, MItemType.Function,
                            MItemOrigin.Internal));
                        break;
                    case EquType.SubArrow:
                        stack.Push(items[0]);
                        break;
                }
            }
            // The top of the stack is the root, which in postfix is built by the last element.
            return (MItem)stack.Pop();
        }
        /// <summary>
        /// The last element is the root of the postfix expression, so its text decides how the
        /// whole expression is treated. Null or empty input gives an empty array rather than an
        /// error.
        /// </summary>
        public EquImage[] SimplifyToEI(EquImage[] value)
        {
            if (value == null || value.Length == 0)
            {
                return new EquImage[]{};
            }
            if (value[value.Length - 1].Text == "Expand")
            {
                // Localizer splits the root's arguments, and only the first one is expanded. The
                // tree is prepared, expanded, printed and parsed back into EquImage form.
                OPZAlg[] opz = OPZAlg.Localizer(value, value.Length - 1);
                MItem mi = EI2MI(opz[0].arr);
                mi = Expansion.Prepare(ref mi);
                mi = Expansion.Expand(ref mi);
                return new String2ArrayOfEquImage().Convert(mi.ToString());
            }
            else if (value[value.Length - 1].Text == "Explicit")
            {
                // Explicit returns its first argument exactly as written, with no simplification.
                OPZAlg[] opz = OPZAlg.Localizer(value, value.Length - 1);
                return opz[0].arr;
            }
            else
            {
                // For any other root, the whole tree is simplified and round-tripped through its
                // string form to get a new postfix array.
                MItem mi = EI2MI(value);
                mi = Expression.SimplifyEx(mi);
                return new String2ArrayOfEquImage().Convert(mi.ToString());
            }
        }
        /// <summary>
        /// opz[0] is the expression, opz[1] the variable, and an optional opz[2] the order. The
        /// result is the n-th derivative converted back to EquImage.
        /// </summary>
        private EquImage[] DifDec(OPZAlg[] opz)
        {
            MItem mi = EI2MI(opz[1].arr);
            // The variable must be a non-numeric name, or an El with two children whose first is a
            // non-numeric name. Anything else raises DecisionDiffMustBeVariable; the empty branch
            // is the accepting case.
            if (mi.Type == MItemType.Variable && !MathMethods.IsNumber(mi.Text) ||
                mi.Type == MItemType.Function && mi.Text == Function.El &&
                mi.Items.Length == 2 && mi[0].Type == MItemType.Variable &&
                !MathMethods.IsNumber(mi[0].Text))
            {
            }
            else
            {
                throw new SSException(Error.DecisionDiffMustBeVariable);
            }
            int n = 1;
            if (opz.Length == 3)
            {
                // The order is evaluated numerically and must be a non-negative whole number. An
                // order of 2 gives two differentiations, 2.5 or -1 raise CCInvalidArgument, and 0
                // returns the expression only re-printed.
                double dn = new NEquation().Calculate(opz[2].arr).ToDouble();
                if (dn < 0 || dn != (int)dn)
                {
                    throw new SSException(Error.CCInvalidArgument);
                }
                n = (int)dn;
            }
            MItem mvalue = EI2MI(opz[0].arr);
            // Each pass differentiates the previous result with respect to the same variable tree.
            while (n-- > 0)
            {
                mvalue = Expression.DifferentiateEx(mvalue, mi);
            }
            return new String2ArrayOfEquImage().Convert(mvalue.ToString());
        }
        /// <summary>
        /// Records the assignment opz[0] := opz[1]. The left side is a name, a function head such
        /// as f(x, y), or an El element of an array; the result always goes into values, and also
        /// into param when both is set. The right side is substituted and simplified first, and
        /// errors are mapped back to positions in the user's input. The language setting is forced
        /// to 15 for the whole call and restored in finally.
        /// </summary>
        public void ParamAdd(OPZAlg[] opz, bool both)
        {
            int lgISO = LangSelection.num_ISO;
            try
            {
                LangSelection.num_ISO = 15;
                // The left side's root, its last element, must be a function or a variable. Unless
                // its name starts with 'i', the first character must not count as a number.
                if (opz[0].arr[opz[0].arr.Length - 1].Type != EquType.Function &&
                        opz[0].arr[opz[0].arr.Length - 1].Type != EquType.Variable)
                {
                    throw new ControlException(Error.WUndefinedValue,
                                        opz[0].arr.Length - 1, opz[0].arr[opz[0].arr.Length - 1], currentControl);
                }
                if (opz[0].arr[opz[0].arr.Length - 1].Text[0] != 'i')
                {
                    if (MathMethods.IsNumber(opz[0].arr[opz[0].arr.Length - 1].Text[0].ToString()))
                    {
                        throw new ControlException(Error.WNameNotAValidVariableOrFunction,
                                             opz[0].arr.Length - 1, opz[0].arr[opz[0].arr.Length - 1], currentControl);
                    }
                }
                // For a function definition (several left elements, root not El), any param entry
                // named like a left element is set to null. This keeps argument names symbolic in
                // the body instead of replacing them with earlier values. These slots stay null in
                // param afterwards.
                if (opz[0].arr.Length > 1)
                {
                    for (int j = 0; j < param.pars.Length; j++)
                    {
                        for (int i = 0; i < opz[0].arr.Length - 1; i++)
                        {
                            if (param.pars[j] != null && param.pars[j].equ == opz[0].arr[i].Text &&
                                opz[0].arr[opz[0].arr.Length - 1].Text != Function.El)
                            {
                                param.pars[j] = null;
                            }
                        }
                    }
                }
                EquImage[] arr2 = null;
                bool fail = false;
                // fail becomes true only after Common has returned, so it shows that arr2 holds
                // the substituted right side. The catch uses it with arr2 to tell a failure in
                // Common from a failure in SimplifyToEI.
                try//Simplification
                {
                    currentControl.ErrorText = "";
                    arr2 = Common(opz[1].arr, param);
                    fail = true;
                    opz[1].arr = SimplifyToEI(arr2);
                }
                catch (Exception e)
                {
                    bool decide = false;
                    // An undefined variable is accepted when the left side is a function and the
                    // variable is one of its arguments.
                    if (e is VariableNotDefinedException && opz[0].arr[opz[0].arr.Length - 1].Type == EquType.Function)
                    {
                        VariableNotDefinedException ve = (VariableNotDefinedException)e;
                        for (int i = opz[0].arr.Length - 2; i >= 0; i--)
                        {
                            if (opz[0].arr[i].Type == EquType.Variable && ve.Variable == opz[0].arr[i].Text)
                            {
                                decide = true;
                                break;
                            }
                        }
                    }

                    if (!decide)
                    {
                        // After a failed simplification, the inner exception's message is read as
                        // the index in arr2 of the offending element. If that element also occurs
                        // on the left side, no error is raised and the right side keeps its
                        // original elements. Without an inner exception, the substituted arr2 is
                        // kept unsimplified.
                        if (arr2 != null && e.InnerException != null)
                        {
                            int idError = System.Convert.ToInt32(e.InnerException.Message);
                            bool inEq = true;
                            for (int i = 0; i < opz[0].arr.Length; i++)
                            {
                                if (opz[0].arr[i].Text == arr2[idError].Text &&
                                    opz[0].arr[i].Type == arr2[idError].Type &&
                                    opz[0].arr[i].ChildCount == arr2[idError].ChildCount)
                                {
                                    inEq = false;
                                    break;
                                }
                            }
                            if (inEq)
                            {
                                // Maps the index in arr2 back to the user's right side. Walking
                                // opz[1].arr, each element that matches a param entry adds that
                                // entry's extra length (ans.Length - 1) to indexEqu, until
                                // indexEqu meets the error index. Example: right side [a, 2, +]
                                // with a defined as [x, 1, +] gives arr2 [x, 1, +, 2, +]. An error
                                // at 3 passes a (indexEqu 2, then 3), so idError becomes 1, the 2
                                // in the user's text.
                                int indexEqu = 0;
                                int indexArr = 0;
                                int indexArrLen = opz[1].arr.Length;
                                while (indexArr < indexArrLen)
                                {
                                    for (int i = 0; i < param.pars.Length; i++)
                                    {
                                        if (param.pars[i] != null && opz[1].arr[indexArr].Text == param.pars[i].equ &&
                                            opz[1].arr[indexArr].Type == param.pars[i].type)
                                        {
                                            if (param.pars[i].var == null ||
                                                opz[1].arr[indexArr].ChildCount == param.pars[i].var.Length)
                                            {
                                                indexEqu += param.pars[i].ans.Length - 1;
                                                if (idError == indexEqu)
                                                {
                                                    idError = indexArr;
                                                }
                                                break;
                                            }
                                        }
                                        if (idError == indexEqu)
                                        {
                                            idError = indexArr;
                                            break;
                                        }
                                    }
                                    if (idError == indexArr) break;
                                    indexArr++;
                                    indexEqu++;
                                }
                                if (indexEqu < arr2.Length)
                                {
                                    // The position adds the left side's length, because in the
                                    // assignment the left side's elements come before the right
                                    // side's. If the walk ran past arr2, the error is reported
                                    // with position -1.
                                    throw new ControlException(SSException.GetErrorId(e), idError + opz[0].arr.Length, arr2[indexEqu], currentControl);
                                }
                                else
                                {
                                    throw new ControlException(SSException.GetErrorId(e), -1, null, currentControl);
                                }
                            }
                        }
                        else if (arr2 != null) opz[1].arr = arr2;
                    }
                    // Reached when Common itself threw, including the accepted-argument case. It
                    // simplifies the substituted or original right side and otherwise falls back
                    // to a lone "#". SimpleDecisionBack rejects that marker with Error.Unexpected
                    // when it meets it past the first position.
                    if (!fail)
                    {
                        try
                        {
                            opz[1].arr = SimplifyToEI(arr2 == null ? opz[1].arr : arr2);
                        }
                        catch
                        {
                            opz[1].arr = new EquImage[] { new EquImage("#", EquType.Variable, 0) };
                        }
                    }

                }
                int number = 0;
                int i2 = 0;
                bool remove = false;
                if (values != null)
                {
                    // For an El assignment, the entry to look up is the array name at the left
                    // side's first element; otherwise it is the root. The newest matching entry in
                    // values (same type, same arity for functions, same name) gets the new right
                    // side directly, and remove records that it already existed.
                    EquImage target = opz[0].arr[opz[0].arr.Length - 1].Type == EquType.Function &&
                        opz[0].arr[opz[0].arr.Length - 1].Text == Function.El ?
                        opz[0].arr[0] : opz[0].arr[opz[0].arr.Length - 1];
                    for (i2 = values.pars.Length - 1; i2 >= 0; i2--)
                    {
                        if (target.Type == values.pars[i2].type)
                        {
                            if (values.pars[i2].type != EquType.Function ||
                                target.ChildCount == values.pars[i2].var.Length)
                            {
                                if (target.Text == values.pars[i2].equ)
                                {
                                    values.pars[i2].ans = opz[1].arr;
                                    remove = true;
                                    number = i2;
                                    break;
                                }
                            }
                        }
                    }
                }
                // pw is a copy of values with one extra slot when the name is new. number is the
                // slot that will hold the definition: the existing index, or the new last slot.
                ParamWizard pw = new ParamWizard(new Parametr[
                    (values == null ? 0 : values.pars.Length) + (remove ? 0 : 1)]);
                number = (!remove) ? (pw.pars.Length - 1) : number;
                {
                    int ind = 0;
                    while (ind < pw.pars.Length - (remove ? 0 : 1))
                    {
                        pw.pars[ind] = values.pars[ind];
                        ind++;
                    }
                }

                // An El with two or three children is an element assignment such as A[i] or A[i,
                // j] := value. param is searched from the end for the array's current definition.
                if ((opz[0].arr[opz[0].arr.Length - 1].ChildCount == 2 ||
                    opz[0].arr[opz[0].arr.Length - 1].ChildCount == 3) &&
                    opz[0].arr[opz[0].arr.Length - 1].Type == EquType.Function &&
                    opz[0].arr[opz[0].arr.Length - 1].Text == Function.El)
                {
                    for (int i = param.pars.Length - 1; i >= 0; i--)
                    {
                        if (param.pars[i] != null && param.pars[i].equ == opz[0].arr[0].Text &&
                            param.pars[i].type == opz[0].arr[0].Type)
                        {
                            try
                            {
                                EquImage[] ei = param.pars[i].ans;
                                // Only definitions ending in a Mat, Sys or Line function with more
                                // than two children are updated; anything else reaches the throw
                                // below. The catch turns every failure in this block, including
                                // the subscript errors raised inside it, into WUndefinedValue with
                                // position -1.
                                if (ei[ei.Length - 1].Type == EquType.Function &&
                                    ei[ei.Length - 1].ChildCount > 2)
                                {
                                    if (ei[ei.Length - 1].Text == Function.Mat ||
                                       ei[ei.Length - 1].Text == Function.Sys ||
                                       ei[ei.Length - 1].Text == Function.Line)
                                    {
                                        OPZAlg[] opz2 = OPZAlg.Localizer(opz[0].arr, opz[0].arr.Length - 1);
                                        // Subscripts are 1-based in the input and become 0-based
                                        // here. With a single subscript the second is 0, and the
                                        // array must have exactly one row.
                                        double ij = Number(opz2[1].arr, param).ToDouble() - 1;
                                        double ji = opz2.Length != 2 ? Number(opz2[2].arr, param).ToDouble() - 1 : 0;
                                        int col = -1, row = -1;
                                        try
                                        {
                                            // The definition ends with its column count, row count
                                            // and the function, so the sizes sit third and second
                                            // from the end. A parse failure leaves them at -1,
                                            // which leads to the subscript error below.
                                            col = System.Convert.ToInt32(ei[ei.Length - 3].Text);
                                            row = System.Convert.ToInt32(ei[ei.Length - 2].Text);
                                        }
                                        catch { }
                                        if (opz2.Length == 2 && row != 1)
                                        {
                                            throw new ControlException(Error.WUndefinedValue, 0,
                                                                opz[0].arr[0], currentControl);
                                        }
                                        else if (col < 0 || row < 0 || ij < 0 || ji < 0 || ij != (int)ij || ji != (int)ji)
                                        {
                                            int kl = -1;
                                            // This only picks which subscript to blame: the first
                                            // when it is negative or at least the column count,
                                            // otherwise the second. kl stays -1 if neither
                                            // applies.
                                            if (col <= ij || ij < 0)
                                            {
                                                kl = opz[0].arr.Length - 3;
                                            }
                                            else if (row <= ji || ji < 0)
                                            {
                                                kl = opz[0].arr.Length - 2;
                                            }
                                            throw new ControlException(Error.CInvalidSubscript, kl,
                                                                kl == -1 ? null : opz[0].arr[kl], currentControl);
                                        }
                                        // The array grows to cover the target, so each new size is
                                        // the larger of the old size and the subscript plus one.
                                        int cols = (int)Math.Max(col, ij + 1);
                                        int rows = (int)Math.Max(row, ji + 1);
                                        int number_of_all = 0;

                                        OPZAlg[] opz2_2 = OPZAlg.Localizer(ei, ei.Length - 1);

                                        int cycles;
                                        // cycles is the change in total length. Inside the old
                                        // bounds, the target cell's old elements are removed,
                                        // since the new value's length is already counted.
                                        // Outside, every new cell except the target adds one "0".
                                        // Example: a 2 by 2 array with target (3, 1) gives cols 3,
                                        // rows 2 and cycles 6 - 4 - 1 = 1, the zero in cell (3,
                                        // 2).
                                        if (col > ij && row > ji)
                                        {
                                            cycles = -opz2_2[(int)ij * row + (int)ji].arr.Length;
                                        }
                                        else
                                        {
                                            cycles = cols * rows - col * row - 1;
                                        }

                                        EquImage[] tmp = new EquImage[ei.Length + opz[1].arr.Length + cycles];
                                        // Cells are written with the first subscript outermost,
                                        // cell (j, k) being at j * row + k in the old layout. The
                                        // target cell gets copies of the right side, old cells are
                                        // copied, and cells that did not exist become "0".
                                        for (int j = 0; j < cols; j++)
                                        {
                                            for (int k = 0; k < rows; k++)
                                            {
                                                if (ij == j && ji == k)
                                                {
                                                    for (int ii = 0, b = opz[1].arr.Length; ii < b; ii++)
                                                    {
                                                        tmp[number_of_all++] = new EquImage(opz[1].arr[ii]);
                                                    }
                                                }
                                                else if (col > j && row > k)
                                                {
                                                    for (int ii = 0, b = opz2_2[j * row + k].arr.Length; ii < b; ii++)
                                                    {
                                                        tmp[number_of_all++] = new EquImage(
                                                            opz2_2[j * row + k].arr[ii]);
                                                    }
                                                }
                                                else
                                                {
                                                    tmp[number_of_all++] = new EquImage("0", EquType.Variable, 0);
                                                }
                                            }
                                        }
                                        // The new sizes and the function rebuild the trailer.
                                        // ChildCount cols * rows + 2 covers the cells plus the two
                                        // sizes.
                                        tmp[number_of_all++] = new EquImage(cols.ToString(), EquType.Variable, 0);
                                        tmp[number_of_all++] = new EquImage(rows.ToString(), EquType.Variable, 0);
                                        tmp[number_of_all++] = new EquImage(ei[ei.Length - 1].Text, EquType.Function, cols * rows + 2);
                                        pw.pars[number] = new Parametr(opz[0].arr[0].Text, tmp);
                                        break;
                                    }
                                }
                                // Reached only when the definition is not a matrix-like function,
                                // since a successful update leaves the loop with break.
                                throw new Exception();
                            }
                            catch
                            {
                                throw new ControlException(Error.WUndefinedValue, -1, null, currentControl);
                            }
                        }
                    }
                    // If neither the copy from values nor the loop above filled the slot, a new
                    // Mat is made just big enough for the target, with zeros everywhere except its
                    // last cell. Example: A[2, 3] := 5 gives five "0", then 5, "2", "3" and Mat
                    // with 8 children. By the j * rows + k layout, the last cell is (2, 3).
                    if (pw.pars[number] == null)
                    {
                        OPZAlg[] opz2 = OPZAlg.Localizer(opz[0].arr, opz[0].arr.Length - 1);
                        try
                        {
                            double wx1 = Number(opz2[1].arr, param).ToDouble();
                            double wx2 = opz2.Length != 2 ? Number(opz2[2].arr, param).ToDouble() : 1;
                            // Both subscripts must be positive whole numbers. Zero or negative
                            // ones raise CInvalidSubscript and fractional ones WUndefinedValue,
                            // and the catch rethrows any failure with position -1.
                            if (wx1 > 0 && wx2 > 0)
                            {
                                if (wx1 != (int)wx1 || wx2 != (int)wx2)
                                {
                                    throw new ControlException(Error.WUndefinedValue, -1, null, currentControl);
                                }
                                int cycles = (int)wx1 * (int)wx2 - 1;
                                EquImage[] tmp = new EquImage[cycles + opz[1].arr.Length + 3];
                                int ii = 0;
                                for (; ii < cycles; ii++)
                                {
                                    tmp[ii] = new EquImage("0", EquType.Variable, 0);
                                }
                                int jj = 0;
                                while (jj < opz[1].arr.Length)
                                {
                                    tmp[ii] = opz[1].arr[jj];
                                    jj++;
                                    ii++;
                                }
                                tmp[ii++] = new EquImage(((int)wx1).ToString(), EquType.Variable, 0);
                                tmp[ii++] = new EquImage(((int)wx2).ToString(), EquType.Variable, 0);
                                tmp[ii++] = new EquImage(Function.Mat, EquType.Function, (int)wx1 * (int)wx2 + 2);
                                pw.pars[number] = new Parametr(opz[0].arr[0].Text, tmp);
                            }
                            else
                            {
                                throw new ControlException(Error.CInvalidSubscript, -1, null, currentControl);
                            }
                        }
                        catch (Exception e)
                        {
                            throw new ControlException(SSException.GetErrorId(e), -1, null,
                                                                currentControl);
                        }
                    }
                }
                else if (opz[0].arr.Length > 1)
                {
                    // For a function definition, each argument must be a variable whose name does
                    // not start with a digit, '.' or LangSelection.sep. The names become the
                    // parameter list of a Function entry.
                    string[] s = new string[opz[0].arr.Length - 1];
                    for (int i = 0; i < opz[0].arr.Length - 1; i++)
                    {
                        if (opz[0].arr[i].Type != EquType.Variable ||
                            char.IsDigit(opz[0].arr[i].Text[0]) || opz[0].arr[i].Text[0] == '.' ||
                            opz[0].arr[i].Text[0] == LangSelection.sep)
                        {
                            throw new ControlException(Error.WUndefinedValue, i, opz[0].arr[i],
                                                                currentControl);
                        }
                        s[i] = opz[0].arr[i].Text;
                    }
                    pw.pars[number] = new Parametr(
                        opz[0].arr[opz[0].arr.Length - 1].Text, opz[1].arr,
                        s,
                        EquType.Function);
                }
                else
                {
                    // For a plain variable, the root's name is bound to the simplified right side.
                    pw.pars[number] = new Parametr(
                        opz[0].arr[opz[0].arr.Length - 1].Text,
                        opz[1].arr);
                }
                values = pw;
                // With both set, the definition is also written to param. Matching entries are
                // given the same ans array object. If none matches, param is replaced by a copy
                // with the new entry appended. Matching here uses the left side's first element.
                if (both)
                {
                    remove = false;
                    if (param != null)
                    {
                        for (int i = 0, b = param.pars.Length; i < b; i++)
                        {
                            if (param.pars[i] != null && opz[0].arr[0].Type == param.pars[i].type)
                            {
                                if (param.pars[i].type != EquType.Function ||
                                    opz[0].arr[0].ChildCount == param.pars[i].var.Length)
                                {
                                    if (opz[0].arr[0].Text == param.pars[i].equ)
                                    {
                                        param.pars[i].ans = pw.pars[number].ans;
                                        remove = true;
                                    }
                                }
                            }
                        }
                    }
                    if (!remove)
                    {
                        ParamWizard pw2 = new ParamWizard(
                            new Parametr[(param == null ? 0 : param.pars.Length) + 1]);
                        pw2.pars[pw2.pars.Length - 1] = new Parametr(pw.pars[number].equ, pw.pars[number].ans,
                                                                     pw.pars[number].var, pw.pars[number].type);
                        number = 0;
                        for (; number < pw2.pars.Length - 1; number++)
                        {
                            pw2.pars[number] = param.pars[number];
                        }
                        param = pw2;
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // A thread abort marks the control with InDate and surfaces as an Aborted
                // ControlException. Other exceptions pass through unchanged.
                if (currentControl != null) currentControl.InDate = true;
                throw new ControlException(Error.Aborted, -1, null, currentControl);
            }
            catch
            {
                throw;
            }
            finally
            {
                // Restores the language setting on every exit, including errors.
                LangSelection.num_ISO = lgISO;
            }
        }
        public EquImage[] Common(EquImage[] value, ParamWizard param)
        {
            // Common without the extra element list.
            return Common(value, param, null);
        }
        public EquImage[] Common(EquImage[] value, ParamWizard param, EquImage[] ei)
        {
            // Sets the shared param first, because the one-argument SimpleDecisionBack reads that
            // field. It then evaluates the special functions, substitutes definitions through
            // param.Alternative with ei as its second argument, and runs the pass again, so
            // functions revealed by the substitution are evaluated too.
            this.param = param;
            return SimpleDecisionBack(param.Alternative(SimpleDecisionBack(value), ei));
        }
        public EquImage[] NumericCalculation(EquImage[] value, ParamWizard param)
        {
            // Numeric result as EquImage; any failure in Common or Calculate propagates.
            value = Common(value, param);
            return new NEquation().Calculate(value).ToEI();
        }
        public TNumber Number(EquImage[] value, ParamWizard param)
        {
            // Same as NumericCalculation but returns the TNumber itself; ParamAdd uses it to
            // evaluate subscripts.
            value = Common(value, param);
            return new NEquation().Calculate(value);
        }
        public EquImage[] SymbolicCalculation(EquImage[] value, ParamWizard param)
        {
            // Tries a numeric result and otherwise returns the expression unevaluated. That is the
            // substituted form if only Calculate failed, and the original input if Common threw,
            // because value is reassigned only after Common returns.
            EquImage[] tmp;
            try
            {
                value = Common(value, param);
                tmp = new NEquation().Calculate(value).ToEI();
            }
            catch
            {
                tmp = value;
            }
            return tmp;
        }
        public EquImage[] SymbolicEI(EquImage[] value, ParamWizard param)
        {
            // Substitutes and simplifies without attempting a numeric value.
            value = Common(value, param);
            return SimplifyToEI(value);
        }
        public EquImage[] AutoCalculation(EquImage[] value, ParamWizard param)
        {
            // Like SymbolicCalculation, but the fallback is simplified. If Common threw, the
            // original input is simplified, and any error from that propagates.
            EquImage[] tmp;
            try
            {
                value = Common(value, param);
                tmp = new NEquation().Calculate(value).ToEI();
            }
            catch
            {
                tmp = SimplifyToEI(value);
            }
            return tmp;
        }
        public EquImage[] SimpleDecisionBack(EquImage[] value)
        {
            // Passes the field by reference, so when ParamAdd replaces this.param during the pass,
            // the loop reads the new wizard as well.
            return SimpleDecisionBack(value, ref param);
        }
        public EquImage[] SimpleDecisionBack(EquImage[] value, ref ParamWizard param)
        {
            // Scans the postfix array from its end towards index 1, so an outer function is met
            // before its arguments. This lets it decide whether and how often they are evaluated:
            // If picks one branch, and For and While receive their bodies unevaluated. Each
            // handled function is replaced in value by its result, and the rewritten array is
            // returned.
            Approximations approx = new Approximations();
            for (int i = value.Length - 1; i > 0; i--)
            {
                if (value[i].Type == EquType.Function)
                {
                    // Only these function and arity pairs are evaluated here; any other function
                    // is left in place for later simplification or calculation.
                    if ((value[i].Text == Function.Line && value[i].ChildCount >= 3) ||
                        (value[i].Text == Function.While && value[i].ChildCount == 2) ||
                        (value[i].Text == Function.For && value[i].ChildCount == 3) ||
                        (value[i].Text == Function.For && value[i].ChildCount == 4) ||
                        (value[i].Text == Function.Diff && value[i].ChildCount == 2) ||
                        (value[i].Text == Function.Diff && value[i].ChildCount == 3) ||
                        (value[i].Text == Function.If && value[i].ChildCount == 3) ||
                        (value[i].Text == Function.Expand && value[i].ChildCount == 1) ||
                        (value[i].Text == Function.Sum && value[i].ChildCount == 4) ||
                        (value[i].Text == Function.Product && value[i].ChildCount == 4) ||
                        (value[i].Text == Function.Int && value[i].ChildCount == 4) ||
                        (value[i].Text == Function.Solve && value[i].ChildCount == 2) ||
                        (value[i].Text == Function.Solve && value[i].ChildCount == 4) ||
                        (value[i].Text == Function.WFile && value[i].ChildCount == 2) ||
                        (value[i].Text == Function.RFile && value[i].ChildCount == 1) ||
                        (value[i].Text == Function.DFile && value[i].ChildCount == 1) ||
                        (value[i].Text == Function.Gamma && value[i].ChildCount == 1) ||
                        (value[i].Text == Function.Eval && value[i].ChildCount == 1) ||
                        (value[i].Text == Function.Range && value[i].ChildCount == 2) ||
                        (value[i].Text == Function.Range && value[i].ChildCount == 3))
                    {
                        int len;
                        // Localizer gives the argument sub-arrays and len, the number of elements
                        // the arguments occupy before position i. The splice below removes those
                        // elements and the function itself.
                        OPZAlg[] opz = OPZAlg.Localizer(value, i, out len);
                        EquImage[] tmp = null;

                        // WFile writes its first argument, printed as text, to a file in the user
                        // directory. The file is named by the element just before the function.
                        // The directory is created if needed, old content is overwritten, and the
                        // result is 1.
                        if (value[i].Text == Function.WFile && value[i].ChildCount == 2)
                        {
                            if (!System.IO.Directory.Exists(LangSelection.ApplicationPath + "user" +
                                              System.IO.Path.DirectorySeparatorChar))
                            {
                                System.IO.Directory.CreateDirectory(LangSelection.ApplicationPath + "user" +
                                              System.IO.Path.DirectorySeparatorChar);
                            }
                            System.IO.StreamWriter sr = new System.IO.StreamWriter(
                                UserFilePath(value[i - 1].Text), false, System.Text.Encoding.UTF8);
                            try
                            {
                                sr.Write(new ArrayOfEquImage2String().Convert(opz[0].arr));
                                tmp = new EquImage[] { new EquImage("1", EquType.Variable, 0) };
                            }
                            catch (Exception e)
                            {
                                tmp = new EquImage[] { new EquImage("0", EquType.Variable, 0) };
                                throw e;
                            }
                            finally
                            {
                                sr.Close();
                            }
                        }
                        else if (value[i].Text == Function.RFile && value[i].ChildCount == 1)
                        {
                            // RFile parses the whole file back into an expression.
                            System.IO.StreamReader sr = new System.IO.StreamReader(
                                UserFilePath(value[i - 1].Text),
                                System.Text.Encoding.UTF8);
                            try
                            {
                                tmp = new String2ArrayOfEquImage().Convert(sr.ReadToEnd());
                            }
                            catch (Exception e)
                            {
                                throw e;
                            }
                            finally
                            {
                                sr.Close();
                            }
                        }
                        else if (value[i].Text == Function.DFile && value[i].ChildCount == 1)
                        {
                            // DFile returns 1 after deleting an existing file, and 0 when there is
                            // none.
                            string file = UserFilePath(value[i - 1].Text);
                            if (System.IO.File.Exists(file))
                            {
                                System.IO.File.Delete(file);
                                tmp = new EquImage[] { new EquImage("1", EquType.Variable, 0) };
                            }
                            else tmp = new EquImage[] { new EquImage("0", EquType.Variable, 0) };
                        }
                        else if (value[i].Text == Function.Expand)
                        {
                            tmp = SimplifyToEI(SimpleDecisionBack(opz[0].arr));
                        }
                        else if (value[i].Text == Function.If)
                        {
                            // If substitutes only into the condition, then evaluates the result
                            // IfFunction chooses. On failure, i jumps past the arguments, so the
                            // If and its branches stay unevaluated in the output.
                            opz[0].arr = param.Alternative(opz[0].arr);
                            try
                            {
                                tmp = SimpleDecisionBack(approx.IfFunction(opz[0].arr,
                                        opz[1].arr, opz[2].arr));
                            }
                            catch
                            {
                                i -= len;
                                continue;
                            }
                        }
                        else if (value[i].Text == Function.Solve)
                        {
                            // Solve with 2 arguments takes an equation and a variable; with 4, the
                            // last two are substituted and passed on as well. The variable's first
                            // element is given to Alternative as its second argument.
                            opz[0].arr = param.Alternative(opz[0].arr, new EquImage[] { opz[1].arr[0] });
                            if (value[i].ChildCount == 2)
                            {
                                tmp = approx.NumericSolve(opz[0].arr, opz[1].arr).ToEI();
                            }
                            else if (value[i].ChildCount == 4)
                            {
                                opz[2].arr = param.Alternative(opz[2].arr);
                                opz[3].arr = param.Alternative(opz[3].arr);
                                tmp = approx.NumericSolve(opz[0].arr, opz[1].arr,
                                                opz[2].arr, opz[3].arr).ToEI();
                            }
                        }
                        else if (value[i].Text == Function.Diff)
                        {
                            // Diff evaluates special functions in the substituted expression
                            // before DifDec. A third argument, the order, is substituted too.
                            opz[0].arr = SimpleDecisionBack(param.Alternative(opz[0].arr,
                                new EquImage[] { opz[1].arr[0] }));
                            if (value[i].ChildCount == 3)
                            {
                                opz[2].arr = param.Alternative(opz[2].arr);
                            }
                            tmp = DifDec(opz);
                        }
                        else if (value[i].Text == Function.Int)
                        {
                            // Int simplifies the integrand before numeric integration over the
                            // substituted bounds.
                            opz[0].arr = SimplifyToEI(SimpleDecisionBack(param.Alternative(opz[0].arr,
                                   new EquImage[] { opz[1].arr[0] })));
                            opz[2].arr = param.Alternative(opz[2].arr);
                            opz[3].arr = param.Alternative(opz[3].arr);
                            tmp = approx.NumericIntegration(opz[0].arr, opz[1].arr,
                                            opz[2].arr, opz[3].arr).ToEI();
                        }
                        else if (value[i].Text == Function.Sum)
                        {
                            // Sum and Product substitute and simplify the bounds, but pass the
                            // body with only its special functions evaluated. The last argument to
                            // SymbolIteration selects sum (true) or product (false).
                            opz[0].arr = SimpleDecisionBack(opz[0].arr);
                            opz[2].arr = SimplifyToEI(param.Alternative(opz[2].arr));
                            opz[3].arr = SimplifyToEI(param.Alternative(opz[3].arr));
                            tmp = SimplifyToEI(approx.SymbolIteration(opz[0].arr, opz[1].arr, opz[2].arr,
                                                                opz[3].arr, true));
                        }
                        else if (value[i].Text == Function.Product)
                        {
                            opz[0].arr = SimpleDecisionBack(opz[0].arr);
                            opz[2].arr = SimplifyToEI(param.Alternative(opz[2].arr));
                            opz[3].arr = SimplifyToEI(param.Alternative(opz[3].arr));
                            tmp = SimplifyToEI(approx.SymbolIteration(opz[0].arr, opz[1].arr, opz[2].arr,
                                                               opz[3].arr, false));
                        }
                        else if (value[i].Text == Function.For && value[i].ChildCount == 3)
                        {
                            // For with three arguments takes a variable, its values (substituted
                            // and simplified) and a body. For and While yield an empty array, so
                            // they disappear from the expression.
                            ForIteration(opz[0].arr, SimplifyToEI(SimpleDecisionBack(param.Alternative(opz[1].arr)))
                                         , opz[2].arr);
                            tmp = new EquImage[] { };
                        }
                        else if (value[i].Text == Function.For && value[i].ChildCount == 4)
                        {
                            ForIteration(opz[0].arr, opz[1].arr, opz[2].arr, opz[3].arr);
                            tmp = new EquImage[] { };
                        }
                        else if (value[i].Text == Function.While && value[i].ChildCount == 2)
                        {
                            WhileIteration(opz[0].arr, opz[1].arr);
                            tmp = new EquImage[] { };
                        }
                        else if (value[i].Text == Function.Line)
                        {
                            for (int j = opz.Length - 2, b = 0; b < j; b++)
                            {
                                // Line evaluates its arguments in order through Common, all except
                                // the last two.
                                Common(opz[b].arr, param);
                            }
                            tmp = new EquImage[] { };
                        }
                        else if (value[i].Text == Function.Gamma)
                        {
                            opz[0].arr = param.Alternative(opz[0].arr);
                            tmp = approx.GammaFunction(opz[0].arr).ToEI();
                        }
                        else if (value[i].Text == Function.Eval)
                        {
                            // Eval forces language setting 15 while computing a number and
                            // restores it afterwards. If the calculation fails, the Eval is left
                            // in place, as with If.
                            opz[0].arr = SimpleDecisionBack(param.Alternative(opz[0].arr));
                            int lgISO = LangSelection.num_ISO;
                            try
                            {
                                LangSelection.num_ISO = 15;
                                NEquation eq = new NEquation();
                                TNumber dvalue = eq.Calculate(opz[0].arr);
                                tmp = dvalue.ToEI();
                            }
                            catch
                            {
                                i -= len;
                                continue;
                            }
                            finally
                            {
                                LangSelection.num_ISO = lgISO;
                            }
                        }
                        else if (value[i].Text == Function.Range && value[i].ChildCount == 2)
                        {
                            opz[0].arr = param.Alternative(opz[0].arr);
                            opz[1].arr = param.Alternative(opz[1].arr);
                            tmp = approx.Range((opz[0].arr), (opz[1].arr), null);
                        }
                        else if (value[i].Text == Function.Range && value[i].ChildCount == 3)
                        {
                            opz[0].arr = param.Alternative(opz[0].arr);
                            opz[1].arr = param.Alternative(opz[1].arr);
                            opz[2].arr = param.Alternative(opz[2].arr);
                            tmp = approx.Range(opz[0].arr, opz[1].arr, opz[2].arr);
                        }

                        // The splice keeps the prefix up to i - len, then tmp, then everything
                        // after i. Example: value [p, q, r, F, +] with F at 3 taking q and r (len
                        // 2) and a one-element result t gives [p, t, +]. i becomes 1, the position
                        // of t, so the scan continues below it.
                        EquImage[] tmp2 = new EquImage[value.Length + tmp.Length - 1 - len];

                        int j1 = 0;
                        j1 = 0;
                        for (; j1 < i - len; j1++)
                        {
                            tmp2[j1] = value[j1];
                        }
                        int jj = 0;
                        while (jj < tmp.Length)
                        {
                            tmp2[j1] = tmp[jj];
                            jj++;
                            j1++;
                        }
                        int j3 = i + 1;
                        while (j3 < value.Length)
                        {
                            tmp2[j1] = value[j3];
                            j3++;
                            j1++;
                        }
                        i += tmp.Length - 1 - len;
                        value = tmp2;
                    }
                }
                else if (value[i].Type == EquType.Variable)
                {
                    // A "#" marker, left in ParamAdd by a failed right-side simplification, cannot
                    // be evaluated.
                    if (value[i].Text == "#")
                    {
                        throw new ControlException(Error.Unexpected, i, value[i], currentControl);
                    }
                }
                else
                    if (value[i].Type == EquType.SubArrow)
                    {
                        // Assignment arrows are executed here with both set, so the value reaches
                        // param and later elements see it. The assignment itself is replaced by
                        // "0" using the same splice as above.
                        if (value[i].Text == "←" || value[i].Text == ":")
                        {
                            int len;
                            OPZAlg[] opz = OPZAlg.Localizer(value, i, out len);
                            ParamAdd(opz, true);
                            EquImage[] tmp = new EquImage[] { new EquImage("0", EquType.Variable, 0) };
                            EquImage[] tmp2 = new EquImage[value.Length + tmp.Length - 1 - len];

                            int j1 = 0;
                            j1 = 0;
                            for (; j1 < i - len; j1++)
                            {
                                tmp2[j1] = value[j1];
                            }
                            int jj = 0;
                            while (jj < tmp.Length)
                            {
                                tmp2[j1] = tmp[jj];
                                jj++;
                                j1++;
                            }
                            int j3 = i + 1;
                            while (j3 < value.Length)
                            {
                                tmp2[j1] = value[j3];
                                j3++;
                                j1++;
                            }
                            i += tmp.Length - 1 - len;
                            value = tmp2;

                        }
                        else if (value[i].Text == "$")
                        {
                            // A "$" element raises GWhileParsing at its position.
                            throw new ControlException(Error.GWhileParsing, i, value[i],
                                                                currentControl);
                        }
                    }
            }
            return value;
        }
        /// <summary>
        /// Resolves name inside the user directory under ApplicationPath. The full path must be
        /// longer than the directory and start with it, ignoring case. Names that resolve to the
        /// directory itself or outside it, such as through "..", raise CCInvalidArgument.
        /// </summary>
        private static string UserFilePath(string name)
        {
            string dir = System.IO.Path.GetFullPath(LangSelection.ApplicationPath + "user" +
                                                    System.IO.Path.DirectorySeparatorChar);
            string file = System.IO.Path.GetFullPath(dir + name);
            if (file.Length <= dir.Length || !file.StartsWith(dir, StringComparison.OrdinalIgnoreCase))
            {
                throw new SSException(Error.CCInvalidArgument);
            }
            return file;
        }
        /// <summary>
        /// Assigns c0 each value in turn and runs the body c2 after each assignment. A Mat value is
        /// split into its cells without the two trailing size elements; any other value is used as
        /// a single item. Returns the simplified result of the last iteration whose body produced
        /// something, or null.
        /// </summary>
        public EquImage[] ForIteration(EquImage[] c0, EquImage[] c1, EquImage[] c2)
        {
            OPZAlg[] p1;
            int len;
            if (c1[c1.Length - 1].Type != EquType.Function ||
                c1[c1.Length - 1].Text != Function.Mat)
            {
                p1 = new OPZAlg[] { new OPZAlg(c1) };
                len = p1.Length;
            }
            else
            {
                p1 = OPZAlg.Localizer(c1, c1.Length - 1);
                len = p1.Length - 2;
            }
            EquImage[] result = null;
            // постоянное присваивание переменной массиваб значений из (1)
            for (int i = 0; i < len; i++)
            {
                // ParamAdd with both set puts the value into param, which the body's evaluation
                // reads.
                ParamAdd(new OPZAlg[] { new OPZAlg(c0), p1[i] },
                    true);
                EquImage[] tmp = SimpleDecisionBack(c2);
                if(tmp != null && tmp.Length > 0)
                    result = SymbolicEI(tmp, param);
            }
            return result;
        }
        /// <summary>
        /// c0 is the start assignment, c1 the condition, c2 the step and c3 the body. Each pass
        /// tests the condition, runs the body, then runs the step. The loop ends only when the
        /// condition stops giving 1 or something throws.
        /// </summary>
        public EquImage[] ForIteration(EquImage[] c0, EquImage[] c1, EquImage[] c2, EquImage[] c3)
        {
            // заменяем переменную на 0
            EquImage ei = new EquImage(c0[0]);
            NEquation eq = new NEquation();
            TNumber dValue;
            try
            {
                // The start assignment, whose first element is the loop variable and last the
                // arrow, is turned into 0 + value and calculated. For example, [i, 1, ←] becomes
                // [0, 1, +], giving 1, and i := 1 is recorded. This writes into the caller's c0
                // array, and any failure becomes NoStartUpValue.
                c0[0] = new EquImage("0", EquType.Variable, 0);
                c0[c0.Length - 1] = new EquImage("+", EquType.Operator, 2);
                dValue = eq.Calculate(param.Alternative(c0));
                ParamAdd(new OPZAlg[]{new OPZAlg(new EquImage[]{ei}), 
                    new OPZAlg(dValue.ToEI())}
                    , true);
            }
            catch
            {
                throw new SSException(Error.NoStartUpValue);
            }
            // The condition is simplified once. Each pass substitutes the current param, so
            // updated variables are seen.
            c1 = SimplifyToEI(c1);
            EquImage[] result = null;
            while (true)
            {
                bool b = false;
                try
                {
                    // The numeric check against 1 comes first. If it throws, the symbolically
                    // simplified condition must be exactly the single variable "1".
                    b = eq.Calculate(param.Alternative(c1)) == 1;
                }
                catch
                {
                    EquImage[] AR2;
                    AR2 = SymbolicEI(c1, param);
                    b = AR2.Length == 1 && AR2[0].Type == EquType.Variable && AR2[0].Text == "1";
                }
                if (!b)
                {
                    break;
                }
                // The body runs before the step, and only a non-empty body result replaces the
                // value returned.
                EquImage[] AR = SimpleDecisionBack(c3);
                if (AR != null && AR.Length > 0)
                    result = SymbolicEI(AR, param);
                //зацикливаем третье выражение
                SymbolicEI(c2, param);
            }
            return result;
        }
        /// <summary>
        /// Uses the same condition test as the four-argument For, repeated until the condition is
        /// no longer 1. The body's assignments change param, and so the next test. Returns the last
        /// non-empty body result, simplified, or null if the body never ran or never produced one.
        /// </summary>
        public EquImage[] WhileIteration(EquImage[] c0, EquImage[] c1)
        {
            NEquation eq = new NEquation();
            c0 = SimplifyToEI(c0);
            EquImage[] result = null;
            while (true)
            {
                bool b = false;
                try
                {
                    b = eq.Calculate(param.Alternative(c0)) == 1;
                }
                catch
                {
                    EquImage[] AR2;
                    AR2 = SymbolicEI(c0, param);
                    b = AR2.Length == 1 && AR2[0].Type == EquType.Variable && AR2[0].Text == "1";
                }
                if (!b)
                {
                    break;
                }
                EquImage[] AR = SimpleDecisionBack(c1);
                if (AR != null && AR.Length > 0)
                    result = SymbolicEI(AR, param);
            }
            return result;
        }

    }
}
