/*
 * Evaluates an expression given as a sequence of terms in postfix order, using an array of TNumber
 * as a value stack. Calculate walks the terms once. It first offers each term to the enabled
 * numeric-evaluation plugins. Otherwise it turns number terms into values and passes operator and
 * function terms to CalculateFuncOperand or CalculateFuncFunction. Those methods read their
 * operands from the top of the stack and write any result into the first operand's slot, after
 * which Calculate changes the stack height by one minus ChildCount. The operator code tables in
 * OperatorCodes and the plugin list are built on first use and shared by all later calls.
 */
namespace TalviMex.Math.Numeric
{
    using TalviMex.Manager;
    using System;
    using System.Collections.Generic;

    public class Expression
    {
        /// <summary>
        /// Cache of the entries of GlobalParams.Plugins whose Plugin implements
        /// IPluginMathNumericEvaluation. CalculateFuncPlugins fills it on its first call and never
        /// rebuilds it, so plugins added to GlobalParams.Plugins later are not seen. Each cached
        /// plugin's Enabled flag is still checked for every term.
        /// </summary>
        private static List<PluginInfo> _plugins;

        /// <summary>
        /// All members are static, so an instance holds no state.
        /// </summary>
        public Expression()
        {
        }

        /// <summary>
        /// Always throws VariableNotDefinedException naming the term's text, with the position
        /// carried as the message of the inner exception. It is reached when an operator's text or
        /// child count has no match.
        /// </summary>
        private static void CalculateFuncEvaluationError(Term value, int posError)
        {
            throw new VariableNotDefinedException(value.Text, new Exception(posError.ToString()));
        }

        /// <summary>
        /// Throws exactly as CalculateFuncEvaluationError does, but is declared to return TNumber
        /// so that it can stand on the right of an assignment. That assignment never completes.
        /// </summary>
        private static TNumber CalculateFuncEvaluationError2(Term value, int posError)
        {
            throw new VariableNotDefinedException(value.Text, new Exception(posError.ToString()));
        }

        /// <summary>
        /// Always throws, and the TNumber return type only lets callers write it as an assignment.
        /// A term whose text equals table entry -2055780063 is reported as
        /// Errors.UnresolvedVariable. Any other text is reported as Errors.UnresolvedFunction, with
        /// a built message.
        /// </summary>
        private static TNumber CalculateFuncEvaluationError3(Term value, int posError)
        {
            if (value.Text == TextTable.ResolveText(-2055780063))
            {
                throw new EvaluationException(Errors.UnresolvedVariable, new Exception(posError.ToString()));
            }
            // Builds the argument list for the message from ChildCount copies of entry -2055780063
            // joined by GlobalParams.ArgumentsSeparator. ChildCount 3 gives three copies with two
            // separators, and ChildCount 0 or 1 gives one copy with no separator.
            string text = TextTable.ResolveText(-2055780063);
            for (int i = 1; i < value.ChildCount; i++)
                text = text + GlobalParams.ArgumentsSeparator.ToString() + TextTable.ResolveText(-2055780063);
            // The message is, in order, the function name, entry -2055780055, the argument list,
            // entry -2055780047 and the standard text for Errors.UnresolvedFunction.
            throw new EvaluationException(Errors.UnresolvedFunction, new Exception(posError.ToString()), value.Text + TextTable.ResolveText(-2055780055) + text + TextTable.ResolveText(-2055780047) + EvaluationException.GetErrorText(Errors.UnresolvedFunction));
        }

        /// <summary>
        /// Applies an operator term to the value stack, where output[0] to output[oc-1] hold the
        /// values computed so far. A unary operator reads and replaces output[oc-1], and a binary
        /// one reads output[oc-2] and output[oc-1] and writes output[oc-2]. Neither oc nor pos is
        /// changed here: Calculate moves oc afterwards, and pos is only read to report error
        /// positions.
        /// </summary>
        private static void CalculateFuncOperand(Term value, ref int pos, ref TNumber[] output, ref int oc)
        {
            int childCount = value.ChildCount;
            switch (childCount)
            {
                case 1:
                    string text;
                    // A null text skips the table lookup and falls to the error at the end of this
                    // case, as does a text missing from the table.
                    if ((text = value.Text) != null)
                    {
                        // The table is built on first use and kept in OperatorCodes.UnaryOperators for later
                        // calls.
                        if (OperatorCodes.UnaryOperators == null)
                        {
                            Dictionary<string, int> dictionary = new Dictionary<string, int>(6);
                            // Each resolved text is mapped to its code with the indexer. If the
                            // same text came up twice, only the later code would survive.
                            string str = TextTable.ResolveText(-2055780039);
                            dictionary[str] = 0;
                            str = TextTable.ResolveText(-2055780095);
                            dictionary[str] = 1;
                            str = TextTable.ResolveText(-2055780087);
                            dictionary[str] = 2;
                            str = TextTable.ResolveText(-2055780079);
                            dictionary[str] = 3;
                            str = TextTable.ResolveText(-2055780071);
                            dictionary[str] = 4;
                            str = TextTable.ResolveText(-2055779999);
                            dictionary[str] = 5;
                            OperatorCodes.UnaryOperators = dictionary;
                        }
                        int num2;
                        if (OperatorCodes.UnaryOperators.TryGetValue(text, out num2))
                        {
                            switch (num2)
                            {
                                // Code 0 leaves the operand as it is, and code 1 negates it by
                                // subtracting it from zero.
                                case 0:
                                    output[oc - 1] = output[oc - 1];
                                    return;
                                case 1:
                                    output[oc - 1] = 0.0 - output[oc - 1];
                                    return;
                                // Code 2 builds a system with twice as many entries: the operand's
                                // entries followed by their negations, so [a, b] becomes [a, b,
                                // -a, -b]. A value that is not a TSystem is wrapped through the
                                // TInfinity conversion and counted as one entry, giving [x, -x].
                                case 2:
                                    int num3 = 1;
                                    TSystem system;
                                    if (output[oc - 1].obj is TSystem)
                                    {
                                        system = (TSystem)output[oc - 1].obj;
                                        num3 = system.matrix.Length;
                                    }
                                    else
                                        system = new TSystem((TInfinity)output[oc - 1]);
                                    TNumber[] array = new TNumber[num3 * 2];
                                    for (int i = 0; i < num3; ++i)
                                        array[i] = system.matrix[i];
                                    int num4 = num3;
                                    int index = 0;
                                    while (num4 < num3 * 2)
                                    {
                                        array[num4] = 0.0 - system.matrix[index];
                                        ++num4;
                                        ++index;
                                    }
                                    output[oc - 1] = (TNumber)new TSystem(array);
                                    return;
                                // Code 3 mirrors code 2, with the negations first and then the
                                // original entries, so [a, b] becomes [-a, -b, a, b].
                                case 3:
                                    int num5 = 1;
                                    TSystem system2;
                                    if (output[oc - 1].obj is TSystem)
                                    {
                                        system2 = (TSystem)output[oc - 1].obj;
                                        num5 = system2.matrix.Length;
                                    }
                                    else
                                        system2 = new TSystem((TInfinity)output[oc - 1]);
                                    TNumber[] numArray2 = new TNumber[num5 * 2];
                                    for (int i = 0; i < num5; ++i)
                                        numArray2[i] = 0.0 - system2.matrix[i];
                                    int num6 = num5;
                                    int num7 = 0;
                                    while (num6 < num5 * 2)
                                    {
                                        numArray2[num6] = system2.matrix[num7];
                                        ++num6;
                                        ++num7;
                                    }
                                    output[oc - 1] = (TNumber)new TSystem(numArray2);
                                    return;
                                // Code 4 stores 1.0 when the operand equals zero and 0.0
                                // otherwise. Code 5 replaces the operand with its Factorial.
                                case 4:
                                    output[oc - 1] = (double)(output[oc - 1] == 0.0 ? 1 : 0);
                                    return;
                                case 5:
                                    output[oc - 1] = output[oc - 1].Factorial();
                                    return;
                            }
                        }
                    }
                    // Reached for a null text, an unknown text or a code the switch does not list,
                    // and always throws.
                    Expression.CalculateFuncEvaluationError(value, pos);
                    return;
                // Binary case: the left operand is output[oc-2], the right operand is
                // output[oc-1], and the result replaces the left one.
                case 2:
                    string text2;
                    if ((text2 = value.Text) != null)
                    {
                        // Built once and kept in OperatorCodes.BinaryOperators. Codes 0, 1, 4 and 5 use the
                        // same texts as unary codes 0 to 3, so one token acts as unary or binary
                        // depending on ChildCount.
                        if (OperatorCodes.BinaryOperators == null)
                        {
                            Dictionary<string, int> dictionary = new Dictionary<string, int>(18);
                            string str = TextTable.ResolveText(-2055780039);
                            dictionary[str] = 0;
                            str = TextTable.ResolveText(-2055780095);
                            dictionary[str] = 1;
                            str = TextTable.ResolveText(-2055779991);
                            dictionary[str] = 2;
                            str = TextTable.ResolveText(-2055779983);
                            dictionary[str] = 3;
                            str = TextTable.ResolveText(-2055780087);
                            dictionary[str] = 4;
                            str = TextTable.ResolveText(-2055780079);
                            dictionary[str] = 5;
                            str = TextTable.ResolveText(-2055779975);
                            dictionary[str] = 6;
                            str = TextTable.ResolveText(-2055780032);
                            dictionary[str] = 7;
                            str = TextTable.ResolveText(-2055780021);
                            dictionary[str] = 8;
                            str = TextTable.ResolveText(-2055780013);
                            dictionary[str] = 9;
                            str = TextTable.ResolveText(-2055780005);
                            dictionary[str] = 10;
                            str = TextTable.ResolveText(-2055779934);
                            dictionary[str] = 11;
                            str = TextTable.ResolveText(-2055779915);
                            dictionary[str] = 12;
                            str = TextTable.ResolveText(-2055779907);
                            dictionary[str] = 13;
                            str = TextTable.ResolveText(-2055779963);
                            dictionary[str] = 14;
                            str = TextTable.ResolveText(-2055779955);
                            dictionary[str] = 15;
                            str = TextTable.ResolveText(-2055779948);
                            dictionary[str] = 16;
                            str = TextTable.ResolveText(-2055779940);
                            dictionary[str] = 17;
                            OperatorCodes.BinaryOperators = dictionary;
                        }
                        int num2;
                        if (OperatorCodes.BinaryOperators.TryGetValue(text2, out num2))
                        {
                            switch (num2)
                            {
                                // Codes 0 to 3 use the TNumber arithmetic operators directly.
                                case 0:
                                    output[oc - 2] = output[oc - 2] + output[oc - 1];
                                    return;
                                case 1:
                                    output[oc - 2] = output[oc - 2] - output[oc - 1];
                                    return;
                                case 2:
                                    output[oc - 2] = output[oc - 2] * output[oc - 1];
                                    return;
                                case 3:
                                    output[oc - 2] = output[oc - 2] / output[oc - 1];
                                    return;
                                // Code 4 adds to the left operand a system built from the right
                                // one in the same way as unary code 2, with the right's entries
                                // followed by their negations. A left value x and right [a, b]
                                // give x + [a, b, -a, -b], and a plain right value y gives x + [y,
                                // -y].
                                case 4:
                                    int num4 = 1;
                                    TSystem system;
                                    if (output[oc - 1].obj is TSystem)
                                    {
                                        system = (TSystem)output[oc - 1].obj;
                                        num4 = system.matrix.Length;
                                    }
                                    else
                                        system = new TSystem((TInfinity)output[oc - 1]);
                                    TNumber[] array1 = new TNumber[num4 * 2];
                                    for (int i = 0; i < num4; ++i)
                                        array1[i] = system.matrix[i];
                                    int num5 = num4;
                                    int index1 = 0;
                                    while (num5 < num4 * 2)
                                    {
                                        array1[num5] = 0.0 - system.matrix[index1];
                                        ++num5;
                                        ++index1;
                                    }
                                    output[oc - 2] = output[oc - 2] + (TNumber)new TSystem(array1);
                                    return;
                                // Code 5 adds the mirrored system with the negations first, so x
                                // and [a, b] give x + [-a, -b, a, b].
                                case 5:
                                    int num6 = 1;
                                    TSystem system1;
                                    if (output[oc - 1].obj is TSystem)
                                    {
                                        system1 = (TSystem)output[oc - 1].obj;
                                        num6 = system1.matrix.Length;
                                    }
                                    else
                                        system1 = new TSystem((TInfinity)output[oc - 1]);
                                    TNumber[] numArray1 = new TNumber[num6 * 2];
                                    for (int i = 0; i < num6; ++i)
                                        numArray1[i] = 0.0 - system1.matrix[i];
                                    int num8 = num6;
                                    int num9 = 0;
                                    while (num8 < num6 * 2)
                                    {
                                        numArray1[num8] = system1.matrix[num9];
                                        ++num8;
                                        ++num9;
                                    }
                                    output[oc - 2] = output[oc - 2] + (TNumber)new TSystem(numArray1);
                                    return;
                                // Codes 6 to 9 compare the operands and store 1.0 when the
                                // relation holds and 0.0 when it does not. Those results can feed
                                // the logical codes below.
                                case 6:
                                    output[oc - 2] = (double)(output[oc - 2] == output[oc - 1] ? 1 : 0);
                                    return;
                                case 7:
                                    output[oc - 2] = (double)(output[oc - 2] != output[oc - 1] ? 1 : 0);
                                    return;
                                case 8:
                                    output[oc - 2] = (double)(output[oc - 2] > output[oc - 1] ? 1 : 0);
                                    return;
                                case 9:
                                    output[oc - 2] = (double)(output[oc - 2] < output[oc - 1] ? 1 : 0);
                                    return;
                                // Code 10 stores 0 when left < right and 1 otherwise, so 3 and 3
                                // give 1, and 2 and 3 give 0.
                                case 10:
                                    TNumber[] numArray2 = output;
                                    int index2 = oc - 2;
                                    int num10;
                                    if (output[oc - 2] < output[oc - 1])
                                        num10 = 0;
                                    else
                                        num10 = 1;
                                    numArray2[index2] = (TNumber)(double)num10;
                                    return;
                                // Code 11 stores 0 when left > right and 1 otherwise, so 3 and 3
                                // give 1, and 4 and 3 give 0.
                                case 11:
                                    TNumber[] numArray3 = output;
                                    int index3 = oc - 2;
                                    int num11;
                                    if (output[oc - 2] > output[oc - 1])
                                        num11 = 0;
                                    else
                                        num11 = 1;
                                    numArray3[index3] = (TNumber)(double)num11;
                                    return;
                                // Code 12 treats any nonzero value as true and stores 1 only when
                                // both operands are nonzero, so 2 and 0 give 0, and 2 and 5 give
                                // 1.
                                case 12:
                                    TNumber[] numArray4 = output;
                                    int index4 = oc - 2;
                                    int num12;
                                    if (!(output[oc - 2] != 0.0) || !(output[oc - 1] != 0.0))
                                        num12 = 0;
                                    else
                                        num12 = 1;
                                    numArray4[index4] = (TNumber)(double)num12;
                                    return;
                                // Code 13 stores 0 only when both operands are zero, so 0 and 5
                                // give 1, and 0 and 0 give 0.
                                case 13:
                                    TNumber[] numArray5 = output;
                                    int index5 = oc - 2;
                                    int num13;
                                    if (!(output[oc - 2] != 0.0) && !(output[oc - 1] != 0.0))
                                        num13 = 0;
                                    else
                                        num13 = 1;
                                    numArray5[index5] = (TNumber)(double)num13;
                                    return;
                                // Code 14 stores 1 when exactly one operand is nonzero, so 0 and 4
                                // give 1, 4 and 4 give 0, and 0 and 0 give 0.
                                case 14:
                                    TNumber[] numArray6 = output;
                                    int index6 = oc - 2;
                                    // The outer test is false only when left is zero and right is
                                    // nonzero, which gives 1. Otherwise the inner test gives 1
                                    // only when left is nonzero and right is zero.
                                    int num14 = output[oc - 2] != 0.0 || output[oc - 1] == 0.0 ? (output[oc - 2] == 0.0 || output[oc - 1] != 0.0 ? 0 : 1) : 1;
                                    numArray6[index6] = (TNumber)(double)num14;
                                    return;
                                // Codes 15 and 16 call VMultiplication and Power on the left
                                // operand, with the right operand as the argument.
                                case 15:
                                    output[oc - 2] = output[oc - 2].VMultiplication(output[oc - 1]);
                                    return;
                                case 16:
                                    output[oc - 2] = output[oc - 2].Power(output[oc - 1]);
                                    return;
                                // Code 17 is listed in the table, but reaching it throws
                                // Errors.ErrorFile with the current position.
                                case 17:
                                    throw new EvaluationException(Errors.ErrorFile, new Exception(pos.ToString()));
                            }
                        }
                    }
                    // Null text or a binary operator text missing from the table.
                    Expression.CalculateFuncEvaluationError(value, pos);
                    return;
                // Operators with zero or more than two children are not handled and throw.
                default:
                    Expression.CalculateFuncEvaluationError(value, pos);
                    return;
            }
        }

        /// <summary>
        /// Applies a function term to the value stack. Its ChildCount arguments lie in
        /// output[oc-ChildCount] to output[oc-1], with the first argument lowest, and a result is
        /// written over the first argument's slot. The function is chosen by comparing value.Text
        /// with the names in Functions, grouped by argument count. A name that fits no group ends
        /// in CalculateFuncEvaluationError3. Like CalculateFuncOperand, it leaves oc and pos
        /// unchanged.
        /// </summary>
        private static void CalculateFuncFunction(Term value, ref int pos, ref TNumber[] output, ref int oc)
        {
            // Stack and Augment are checked before any count test, so they accept any number of
            // arguments. The first argument receives the call and the others are passed to it in
            // order.
            if (value.Text == Functions.Stack)
            {
                // num counts down the distance from the top while num2 counts up through array.
                // With ChildCount 3, output[oc-2] goes to array[0] and output[oc-1] to array[1],
                // and the result lands in output[oc-3]. With ChildCount 1 the array is empty.
                var array = new TNumber[value.ChildCount - 1];
                var num = value.ChildCount - 1;
                var num2 = 0;
                while (num > 0)
                {
                    array[num2] = output[oc - num];
                    num--;
                    num2++;
                }
                output[oc - value.ChildCount] = (TNumber)output[oc - value.ChildCount].Stack(array);
            }
            else if (value.Text == Functions.Augment)
            {
                // Gathers the arguments in the same way as the Stack branch, feeding Augment.
                var array2 = new TNumber[value.ChildCount - 1];
                var num3 = value.ChildCount - 1;
                var num4 = 0;
                while (num3 > 0)
                {
                    array2[num4] = output[oc - num3];
                    num3--;
                    num4++;
                }
                output[oc - value.ChildCount] = (TNumber)output[oc - value.ChildCount].Augment(array2);
            }
            else if (value.ChildCount == 1)
            {
                if (value.Text == Functions.Ln)
                {
                    output[oc - 1] = output[oc - 1].Ln();
                    return;
                }
                if (value.Text == Functions.Sh)
                {
                    output[oc - 1] = output[oc - 1].SinH();
                    return;
                }
                if (value.Text == Functions.Ch)
                {
                    output[oc - 1] = output[oc - 1].CosH();
                    return;
                }
                if (value.Text == Functions.Th)
                {
                    output[oc - 1] = output[oc - 1].TanH();
                    return;
                }
                if (value.Text == Functions.Cth)
                {
                    output[oc - 1] = output[oc - 1].CotH();
                    return;
                }
                // Sech and CosecH are formed as reciprocals of CosH and SinH, just as Sec and
                // Cosec below are reciprocals of Cos and Sin.
                if (value.Text == Functions.Sech)
                {
                    output[oc - 1] = 1.0 / output[oc - 1].CosH();
                    return;
                }
                if (value.Text == Functions.CosecH)
                {
                    output[oc - 1] = 1.0 / output[oc - 1].SinH();
                    return;
                }
                if (value.Text == Functions.Arsh)
                {
                    output[oc - 1] = output[oc - 1].ASinH();
                    return;
                }
                if (value.Text == Functions.Arch)
                {
                    output[oc - 1] = output[oc - 1].ACosH();
                    return;
                }
                if (value.Text == Functions.Arth)
                {
                    output[oc - 1] = output[oc - 1].ATanH();
                    return;
                }
                if (value.Text == Functions.Arcth)
                {
                    output[oc - 1] = output[oc - 1].ACotH();
                    return;
                }
                if (value.Text == Functions.Arcsin)
                {
                    output[oc - 1] = output[oc - 1].ASin();
                    return;
                }
                if (value.Text == Functions.Arccos)
                {
                    output[oc - 1] = output[oc - 1].ACos();
                    return;
                }
                if (value.Text == Functions.Arctg)
                {
                    output[oc - 1] = output[oc - 1].ATan();
                    return;
                }
                if (value.Text == Functions.Arcctg)
                {
                    output[oc - 1] = output[oc - 1].ACot();
                    return;
                }
                if (value.Text == Functions.Arcsec)
                {
                    output[oc - 1] = output[oc - 1].ASec();
                    return;
                }
                if (value.Text == Functions.Arccosec)
                {
                    output[oc - 1] = output[oc - 1].ACosec();
                    return;
                }
                if (value.Text == Functions.Sin)
                {
                    output[oc - 1] = output[oc - 1].Sin();
                    return;
                }
                if (value.Text == Functions.Cos)
                {
                    output[oc - 1] = output[oc - 1].Cos();
                    return;
                }
                if (value.Text == Functions.Tg)
                {
                    output[oc - 1] = output[oc - 1].Tan();
                    return;
                }
                if (value.Text == Functions.Ctg)
                {
                    output[oc - 1] = output[oc - 1].Cot();
                    return;
                }
                if (value.Text == Functions.Sec)
                {
                    output[oc - 1] = 1.0 / output[oc - 1].Cos();
                    return;
                }
                if (value.Text == Functions.Cosec)
                {
                    output[oc - 1] = 1.0 / output[oc - 1].Sin();
                    return;
                }
                // Lg is Log with base 10, passed as a TDouble.
                if (value.Text == Functions.Lg)
                {
                    output[oc - 1] = output[oc - 1].Log(new TDouble(10.0));
                    return;
                }
                // The square root raises the value to TFraction(1, 2) rather than the double 0.5,
                // so Power receives an exact one-half.
                if (value.Text == Functions.Sqrt)
                {
                    output[oc - 1] = output[oc - 1].Power((TNumber)new TFraction((TDouble)1.0, (TDouble)2.0));
                    return;
                }
                if (value.Text == Functions.Tr)
                {
                    output[oc - 1] = output[oc - 1].Trace();
                    return;
                }
                if (value.Text == Functions.Abs)
                {
                    output[oc - 1] = output[oc - 1].Abs();
                    return;
                }
                if (value.Text == Functions.Sign)
                {
                    output[oc - 1] = output[oc - 1].Sign();
                    return;
                }
                if (value.Text == Functions.Det)
                {
                    output[oc - 1] = output[oc - 1].Determinant();
                    return;
                }
                if (value.Text == Functions.Rank)
                {
                    output[oc - 1] = output[oc - 1].Rank();
                    return;
                }
                // Invert is computed as 1.0 divided by the value, through the TNumber division
                // operator.
                if (value.Text == Functions.Invert)
                {
                    output[oc - 1] = 1.0 / output[oc - 1];
                    return;
                }
                if (value.Text == Functions.Transpose)
                {
                    output[oc - 1] = output[oc - 1].Transpose();
                    return;
                }
                if (value.Text == Functions.Arg)
                {
                    output[oc - 1] = output[oc - 1].Arg();
                    return;
                }
                if (value.Text == Functions.Rows)
                {
                    output[oc - 1] = output[oc - 1].Rows();
                    return;
                }
                if (value.Text == Functions.Cols)
                {
                    output[oc - 1] = output[oc - 1].Cols();
                    return;
                }
                if (value.Text == Functions.Re)
                {
                    output[oc - 1] = output[oc - 1].Re();
                    return;
                }
                if (value.Text == Functions.Im)
                {
                    output[oc - 1] = output[oc - 1].Im();
                    return;
                }
                if (value.Text == Functions.Identity)
                {
                    output[oc - 1] = output[oc - 1].Identity();
                    return;
                }
                if (value.Text == Functions.Length)
                {
                    output[oc - 1] = output[oc - 1].Length();
                    return;
                }
                if (value.Text == Functions.Trunc)
                {
                    output[oc - 1] = output[oc - 1].Trunc();
                    return;
                }
                if (value.Text == Functions.Random)
                {
                    output[oc - 1] = output[oc - 1].Random();
                    return;
                }
                // With one argument, xy2pol is called without a second value. The two-argument
                // form is handled further down.
                if (value.Text == Functions.Xy2pol)
                {
                    output[oc - 1] = output[oc - 1].xy2pol();
                    return;
                }
                if (value.Text == Functions.Polyroots)
                {
                    output[oc - 1] = output[oc - 1].PolyRoots();
                    return;
                }
                // The name built from Functions.Polyroots plus table entry -2055779868 selects
                // Polyroots2 instead of PolyRoots.
                if (value.Text == Functions.Polyroots + TextTable.ResolveText(-2055779868))
                {
                    output[oc - 1] = output[oc - 1].Polyroots2();
                    return;
                }
                // Exp raises the double 2.718281828459045, the constant e, to the argument's
                // underlying obj. The base is therefore always a TDouble, whatever the argument's
                // type.
                if (value.Text == Functions.Exp)
                {
                    output[oc - 1] = (TNumber)new TDouble(2.718281828459045).Pow(output[oc - 1].obj);
                    return;
                }
                if (value.Text == Functions.Max)
                {
                    output[oc - 1] = output[oc - 1].Max();
                    return;
                }
                if (value.Text == Functions.Min)
                {
                    output[oc - 1] = output[oc - 1].Min();
                    return;
                }
                if (value.Text == Functions.Numden)
                {
                    output[oc - 1] = output[oc - 1].Numden();
                    return;
                }
                if (value.Text == Functions.Diag)
                {
                    output[oc - 1] = output[oc - 1].Diag();
                    return;
                }
                if (value.Text == Functions.NormI)
                {
                    output[oc - 1] = output[oc - 1].NormI();
                    return;
                }
                if (value.Text == Functions.Norm1)
                {
                    output[oc - 1] = output[oc - 1].Norm1();
                    return;
                }
                if (value.Text == Functions.NormE)
                {
                    output[oc - 1] = output[oc - 1].NormE();
                    return;
                }
                if (value.Text == Functions.Sort)
                {
                    output[oc - 1] = output[oc - 1].Sort();
                    return;
                }
                if (value.Text == Functions.Reverse)
                {
                    output[oc - 1] = output[oc - 1].Reverse();
                    return;
                }
                // No single-argument name matched, so this always throws.
                output[oc - 1] = Expression.CalculateFuncEvaluationError3(value, pos);
                return;
            }
            else
            {
                // Two-argument functions read output[oc-2] as the first argument and output[oc-1]
                // as the second, and write into output[oc-2].
                if (value.ChildCount == 2)
                {
                    if (value.Text == Functions.Log)
                    {
                        output[oc - 2] = output[oc - 2].Log(output[oc - 1].obj);
                        return;
                    }
                    if (value.Text == Functions.Perc)
                    {
                        // Perc computes first * second / 100, so 200 and 15 give 30.
                        output[oc - 2] = output[oc - 2] * output[oc - 1] / 100.0;
                        return;
                    }
                    if (value.Text == Functions.Nthroot)
                    {
                        // The n-th root is the first argument raised to 1 / n, so 8 and 3 give 8
                        // to the power one third.
                        output[oc - 2] = output[oc - 2].Power(1.0 / output[oc - 1]);
                        return;
                    }
                    if (value.Text == Functions.El)
                    {
                        // The index is the second argument converted with Convert.ToInt32. That
                        // rounds to the nearest integer, taking halves to even, and throws
                        // OverflowException outside the Int32 range. The catch turns that error,
                        // and any exception thrown by El itself, into Errors.NumberTooBig.
                        try
                        {
                            output[oc - 2] = output[oc - 2].El(Convert.ToInt32(output[oc - 1].obj.ToDouble()));
                            return;
                        }
                        catch
                        {
                            throw new EvaluationException(Errors.NumberTooBig);
                        }
                    }
                    else if (value.Text == Functions.Row)
                    {
                        // Row and Col use the same conversion and catch as El. They have no
                        // return, so after the assignment control runs to the end of the method.
                        try
                        {
                            output[oc - 2] = output[oc - 2].Row(Convert.ToInt32(output[oc - 1].obj.ToDouble()));
                        }
                        catch
                        {
                            throw new EvaluationException(Errors.NumberTooBig);
                        }
                    }
                    else if (value.Text == Functions.Col)
                    {
                        try
                        {
                            output[oc - 2] = output[oc - 2].Col(Convert.ToInt32(output[oc - 1].obj.ToDouble()));
                        }
                        catch
                        {
                            throw new EvaluationException(Errors.NumberTooBig);
                        }
                    }
                    else
                    {
                        if (value.Text == Functions.Matrix)
                        {
                            output[oc - 2] = output[oc - 2].Matrix(output[oc - 1]);
                            return;
                        }
                        if (value.Text == Functions.Xy2pol)
                        {
                            output[oc - 2] = output[oc - 2].xy2pol(output[oc - 1]);
                            return;
                        }
                        if (value.Text == Functions.Pol2xy)
                        {
                            output[oc - 2] = output[oc - 2].pol2xy(output[oc - 1]);
                            return;
                        }
                        if (value.Text == Functions.Mod)
                        {
                            output[oc - 2] = output[oc - 2].Mod(output[oc - 1]);
                            return;
                        }
                        if (value.Text == Functions.Round)
                        {
                            output[oc - 2] = output[oc - 2].Round(output[oc - 1]);
                            return;
                        }
                        if (value.Text == Functions.RSort)
                        {
                            output[oc - 2] = output[oc - 2].RSort(output[oc - 1]);
                            return;
                        }
                        if (value.Text == Functions.CSort)
                        {
                            output[oc - 2] = output[oc - 2].CSort(output[oc - 1]);
                            return;
                        }
                        // Table entry -2055779860 selects FFT, with the second argument passed to
                        // it.
                        if (value.Text == TextTable.ResolveText(-2055779860))
                        {
                            output[oc - 2] = output[oc - 2].FFT(output[oc - 1]);
                            return;
                        }
                        // Unknown two-argument name, so this always throws.
                        output[oc - 2] = Expression.CalculateFuncEvaluationError3(value, pos);
                        return;
                    }
                }
                else
                {
                    // Every other count, including zero, lands here. Vminor, Minor, Alg and the
                    // three-argument El use the top three slots: the receiver at output[oc-3] and
                    // two indexes converted by Convert.ToInt32. Unlike the two-argument El there
                    // is no catch here, so an index outside the Int32 range escapes as
                    // OverflowException.
                    if (value.Text == Functions.Vminor)
                    {
                        output[oc - 3] = output[oc - 3].VMinor(Convert.ToInt32(output[oc - 2].obj.ToDouble()), Convert.ToInt32(output[oc - 1].obj.ToDouble()));
                        return;
                    }
                    if (value.Text == Functions.Minor)
                    {
                        output[oc - 3] = output[oc - 3].Minor(Convert.ToInt32(output[oc - 2].obj.ToDouble()), Convert.ToInt32(output[oc - 1].obj.ToDouble()));
                        return;
                    }
                    if (value.Text == Functions.Alg)
                    {
                        output[oc - 3] = output[oc - 3].Alg(Convert.ToInt32(output[oc - 2].obj.ToDouble()), Convert.ToInt32(output[oc - 1].obj.ToDouble()));
                        return;
                    }
                    if (value.Text == Functions.El)
                    {
                        output[oc - 3] = output[oc - 3].El(Convert.ToInt32(output[oc - 2].obj.ToDouble()), Convert.ToInt32(output[oc - 1].obj.ToDouble()));
                        return;
                    }
                    // Submatrix requires exactly five arguments: the receiver and four integer
                    // values, passed to Submatrix in stack order.
                    if (value.Text == Functions.Submatrix && value.ChildCount == 5)
                    {
                        output[oc - 5] = output[oc - 5].Submatrix(Convert.ToInt32(output[oc - 4].obj.ToDouble()), Convert.ToInt32(output[oc - 3].obj.ToDouble()), Convert.ToInt32(output[oc - 2].obj.ToDouble()), Convert.ToInt32(output[oc - 1].obj.ToDouble()));
                        return;
                    }
                    // Mat takes the elements followed by a row count and a column count, and it
                    // matches only when ChildCount equals rows * cols + 2. For 2 rows and 3
                    // columns ChildCount must be 8: six elements, then 2, then 3. On a mismatch
                    // the chain falls through to the last branch and throws through
                    // CalculateFuncEvaluationError3.
                    if (value.Text == Functions.Mat && value.ChildCount >= 3 && value.ChildCount == Convert.ToInt32(output[oc - 2].obj.ToDouble() * output[oc - 1].obj.ToDouble()) + 2)
                    {
                        int num = Convert.ToInt32(output[oc - 2].obj.ToDouble());
                        int num2 = Convert.ToInt32(output[oc - 1].obj.ToDouble());
                        var tMatrix = new TMatrix(new TNumber[num, num2]);
                        for (int i = 0; i < num2; i++)
                        {
                            for (int j = 0; j < num; j++)
                            {
                                // Elements are read in row-major order from the base oc - (rows *
                                // cols + 2). For a 2 by 3 matrix, element [1, 2] comes from base +
                                // 1*3 + 2 = base + 5, which is the last element before the two
                                // counts. The outer loop running over columns does not change that
                                // mapping.
                                int num3 = j * num2 + i + oc - (num * num2 + 2);
                                tMatrix.unit[j, i] = output[num3];
                            }
                        }
                        // The matrix is placed in output[oc], the free slot just above the top,
                        // and then copied to the base slot that receives the result. That slot
                        // lies inside the array because oc never exceeds the number of terms
                        // already read.
                        output[oc] = (TNumber)tMatrix;
                        output[oc - (num * num2 + 2)] = output[oc];
                    }
                    else if (value.Text == Functions.Sys && value.ChildCount >= 3 && value.ChildCount == Convert.ToInt32(output[oc - 2].obj.ToDouble()) + 2)
                    {
                        // Sys takes n values followed by n and one more value, and it matches only
                        // when ChildCount is n + 2. When the product of the last two values is
                        // exactly 1.0, nothing is written and the result slot keeps the first
                        // value. So with n = 1 and a last value of 1, the single value passes
                        // through unchanged.
                        if (output[oc - 1].obj.ToDouble() * output[oc - 2].obj.ToDouble() != 1.0)
                        {
                            int num4 = Convert.ToInt32(output[oc - 2].obj.ToDouble());
                            int num5 = 0;
                            int num6 = 0;
                            // The first pass counts the flattened size: a TSystem argument adds
                            // its number of entries and any other value adds one. Arguments [a, b]
                            // and c give a size of 3.
                            for (int k = 0; k < num4; k++)
                            {
                                if (output[k + oc - (num4 + 2)].obj is TSystem)
                                {
                                    var tSystem = (TSystem)output[k + oc - (num4 + 2)].obj;
                                    for (int l = 0; l < tSystem.matrix.Length; l++)
                                    {
                                        num5++;
                                    }
                                }
                                else
                                {
                                    num5++;
                                }
                            }
                            var tSystem2 = new TSystem(new TNumber[num5]);
                            // The second pass copies in the same order, using num6 as the write
                            // position, so the example yields the system [a, b, c].
                            for (int m = 0; m < num4; m++)
                            {
                                if (output[m + oc - (num4 + 2)].obj is TSystem)
                                {
                                    var tSystem3 = (TSystem)output[m + oc - (num4 + 2)].obj;
                                    for (int n = 0; n < tSystem3.matrix.Length; n++)
                                    {
                                        tSystem2.matrix[num6++] = tSystem3.matrix[n];
                                    }
                                }
                                else
                                {
                                    tSystem2.matrix[num6++] = output[m + oc - (num4 + 2)];
                                }
                            }
                            // As with Mat, the result is placed in output[oc] and then copied into
                            // the base slot oc - (n + 2).
                            output[oc] = (TNumber)tSystem2;
                            output[oc - (num4 + 2)] = output[oc];
                            return;
                        }
                    }
                    else
                    {
                        // Linterp, Cinterp and Ainterp read three slots and pass the underlying
                        // obj of the last two.
                        if (value.Text == Functions.Linterp)
                        {
                            output[oc - 3] = output[oc - 3].Linterp(output[oc - 2].obj, output[oc - 1].obj);
                            return;
                        }
                        if (value.Text == Functions.Cinterp)
                        {
                            output[oc - 3] = output[oc - 3].Cinterp(output[oc - 2].obj, output[oc - 1].obj);
                            return;
                        }
                        if (value.Text == Functions.Ainterp)
                        {
                            output[oc - 3] = output[oc - 3].Ainterp(output[oc - 2].obj, output[oc - 1].obj);
                            return;
                        }
                        // No name matched for this argument count. The target is the first
                        // argument's slot, but the call always throws before any write.
                        output[oc - value.ChildCount] = Expression.CalculateFuncEvaluationError3(value, pos);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the cached numeric-evaluation plugins, filtering GlobalParams.Plugins only on
        /// the first call. The order of GlobalParams.Plugins is kept, and Calculate offers each
        /// term to the plugins in that order.
        /// </summary>
        private static IEnumerable<PluginInfo> CalculateFuncPlugins()
        {
            if (_plugins == null)
            {
                _plugins = new List<PluginInfo>(GlobalParams.Plugins.Count);
                foreach (PluginInfo current in GlobalParams.Plugins)
                {
                    if (current.Plugin is IPluginMathNumericEvaluation)
                    {
                        _plugins.Add(current);
                    }
                }
            }
            return _plugins;
        }

        /// <summary>
        /// Evaluates with both substitutions enabled.
        /// </summary>
        public static TNumber Calculate(Term[] value, ActionContext store)
        {
            return Expression.Calculate(value, store, true, true);
        }

        /// <summary>
        /// Evaluates the postfix term sequence value and returns the value left in array[0]. store
        /// supplies FractionsTypeNumeric and records a dependence on each plugin that evaluates a
        /// term. substitutePi and substituteE control whether number terms matching two table
        /// entries are replaced by other table texts before parsing.
        /// </summary>
        public static TNumber Calculate(Term[] value, ActionContext store, bool substitutePi, bool substituteE)
        {
            if (GlobalParams.Debug)
            {
                GlobalParams.AppendToLog(TextTable.ResolveText(-2055779850) + Converter.ToStringStandard(value), TextTable.ResolveText(-2055779890));
            }
            // array is the value stack. It never needs more slots than there are terms, since each
            // term adds at most one value.
            TNumber[] array = new TNumber[value.Length];
            string text;
            int oc = 0;
            // oc is the stack height, and after each term it changes by 1 - ChildCount: a
            // childless number term adds one and a binary operator removes one. For the terms 2 3
            // + the heights go 1, 2, 1, and the sum ends in array[0]. The update sits in the loop
            // header, so it also runs after continue.
            for (int num = 0; num < value.Length; oc -= value[num].ChildCount - 1, num++)
            {
                // Set when a plugin has produced this term's value, which skips the built-in
                // evaluation and its debug log.
                bool flag = false;
                foreach (PluginInfo current in Expression.CalculateFuncPlugins())
                {
                    if (current.Enabled)
                    {
                        TNumber tNumber = null;
                        // The top ChildCount slots are copied, in stack order, so the plugin
                        // receives the term's operands without access to array itself.
                        var var = new TNumber[value[num].ChildCount];
                        int j = 0;
                        int num3 = var.Length;
                        while (j < num3)
                        {
                            var[j] = array[oc - num3 + j];
                            j++;
                        }
                        // The first enabled plugin that returns true wins. Its tNumber is written
                        // over the first operand's slot, the same place the built-in methods use,
                        // and its Info is recorded in store.
                        if (((IPluginMathNumericEvaluation)current.Plugin).NumericEvaluation(value[num], var, ref tNumber))
                        {
                            array[oc - value[num].ChildCount] = tNumber;
                            store.AddDependence(current.Info);
                            flag = true;
                            break;
                        }
                    }
                }
                if (!flag)
                {
                    switch (value[num].Type)
                    {
                        // A number term writes to array[oc], the slot just above the top. The oc
                        // update then grows the stack by one only when the term's ChildCount is
                        // zero.
                        case TermType.Number:
                            {
                                // flag2 records whether the text starts with the first character
                                // of entry -2055780095, the entry that the operator tables map to
                                // code 1. Leading '-' characters are then trimmed, and flag2 alone
                                // decides the sign applied below.
                                bool flag2 = value[num].Text[0] == (TextTable.ResolveText(-2055780095))[0];
                                text = value[num].Text.TrimStart(new char[]
								{
									'-'
								});
                                // A text equal to entry -2055780291 becomes positive infinity, and
                                // flag2 is not applied to it.
                                if (!(text == TextTable.ResolveText(-2055780291)))
                                {
                                    // A substituted text skips the IsNumber test and goes straight
                                    // to the checks below. The replacement must therefore match
                                    // entry -2055780271 or parse with MathMethods.ParseString.
                                    if (substituteE && text == TextTable.ResolveText(-2055780348))
                                    {
                                        text = TextTable.ResolveText(-2055780340);
                                    }
                                    else if (substitutePi && text == TextTable.ResolveText(-2055780249))
                                    {
                                        text = TextTable.ResolveText(-2055780242);
                                    }
                                    else if (!MathMethods.IsNumber(text))
                                    {
                                        // Text that is not a number is sorted three ways. Entry
                                        // -2055780063 is reported as an unresolved variable. A
                                        // text of at least two characters that starts and ends
                                        // with entry -2055780287, or starts with entry
                                        // -2055780279, goes to the TDouble string constructor.
                                        // Anything else throws VariableNotDefinedException.
                                        if (text == TextTable.ResolveText(-2055780063))
                                        {
                                            throw new EvaluationException(Errors.UnresolvedVariable, new Exception(num.ToString()));
                                        }
                                        if (text.Length >= 2 && ((text.StartsWith(TextTable.ResolveText(-2055780287)) && text.EndsWith(TextTable.ResolveText(-2055780287))) || text.StartsWith(TextTable.ResolveText(-2055780279))))
                                        {
                                            array[oc] = (TNumber)new TDouble(text);
                                        }
                                        else
                                        {
                                            array[oc] = Expression.CalculateFuncEvaluationError2(value[num], num);
                                        }
                                        // continue skips the debug log but still runs the oc
                                        // update.
                                        continue;
                                    }
                                    // Entry -2055780271 yields the complex value with real part 0
                                    // and imaginary part -1 or +1, chosen by flag2.
                                    if (text == TextTable.ResolveText(-2055780271))
                                    {
                                        array[oc] = (TNumber)new TComplex(0.0, (double)(flag2 ? -1 : 1));
                                        break;
                                    }
                                    // A value parsed from a number text is negated when flag2 is
                                    // set, whether it is then stored as a double or as a fraction.
                                    double number = MathMethods.ParseString(text);
                                    // The sign is applied either way. With fractions disabled the
                                    // value stays a double. Otherwise TFraction.SimplifyDecimal
                                    // splits it into a numerator and a denominator.
                                    if (store.FractionsTypeNumeric == FractionsType.Disable)
                                    {
                                        array[oc] = (TNumber)new TDouble(flag2 ? (-number) : number);
                                        break;
                                    }
                                    TFraction tFraction = new TFraction();
                                    TFraction.SimplifyDecimal(flag2 ? (-number) : number, out tFraction.num, out tFraction.den);
                                    array[oc] = (TNumber)tFraction;
                                    break;
                                }
                                else
                                {
                                    // continue here also skips the debug log, whereas the break
                                    // statements above leave only the switch and so reach it.
                                    array[oc] = (TNumber)new TInfinity(InfType.infPos);
                                    continue;
                                }
                            }
                        // Operators and functions read and write array in place, and the loop
                        // index is passed as the error position. The switch has no default, so a
                        // term of any other type writes nothing but still moves oc.
                        case TermType.Operator:
                            Expression.CalculateFuncOperand(value[num], ref num, ref array, ref oc);
                            break;
                        case TermType.Function:
                            Expression.CalculateFuncFunction(value[num], ref num, ref array, ref oc);
                            break;
                    }
                    // The logged result is read from array[oc - ChildCount], the slot where the
                    // operator and function paths put their results.
                    if (GlobalParams.Debug)
                    {
                        GlobalParams.AppendToLog(TextTable.ResolveText(-2055780263) + value[num] + TextTable.ResolveText(-2055780172) + array[oc - value[num].ChildCount].obj, TextTable.ResolveText(-2055780162));
                    }
                }
            }
            // array[0] holds the final value when the sequence is well formed and leaves exactly
            // one value. An empty sequence makes the read of array[0] throw
            // IndexOutOfRangeException.
            if (GlobalParams.Debug)
            {
                GlobalParams.AppendToLog(TextTable.ResolveText(-2055780115) + array[0].obj, TextTable.ResolveText(-2055780102));
            }
            return array[0];
        }
    }
}
