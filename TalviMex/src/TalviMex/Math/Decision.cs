/*
 * Evaluates expressions held as postfix arrays of Term, in which each function or operator follows
 * its operands. Preprocessing walks an array from right to left. It replaces references to stored
 * definitions with their bodies, registers assignments through the RegisterDefinition overloads,
 * lets low-level evaluation plugins rewrite terms, and expands unit names. The numeric and
 * symbolic entry points then pass the result to their back ends. All of these share one Store by
 * ref; the terminators and local parameter definitions they push onto it are removed in finally
 * blocks, so an exception does not leave them on the stack. Errors are raised as RegionException,
 * which carries the offending position and term.
 */
using System;
using System.Collections.Generic;
using TalviMex.Manager;
using TalviMex.Math.Numeric;
using TalviMex.Math.Symbolic;
using Expression = TalviMex.Manager.Expression;
using Converter = TalviMex.Math.Symbolic.Converter;
using TalviMex.Control;

namespace TalviMex.Math
{
    public static class Decision
    {
        /// <summary>
        /// Substitutes definitions and registers assignments first, so the numeric calculator
        /// receives an array with no bindings left in it.
        /// </summary>
        public static Numeric.TNumber NumericCalculation(Term[] value, ref Store store)
        {
            value = Preprocessing(value, ref store);
            return Numeric.Expression.Calculate(value, store);
        }

        /// <summary>
        /// Returns an empty array for null or empty input. Otherwise the last term is the root of
        /// the expression, which selects the branch.
        /// </summary>
        public static Term[] SymbolicCalculation(Term[] value, ref Store store)
        {
            if (value == null || value.Length == 0)
                return new Term[0];

            var tmp = value[value.Length - 1];
            if (tmp.Type == TermType.Function && tmp.ChildCount == 1)
            {
                if (tmp.Text == Functions.Expand)
                {
                    // Split yields the children of the root; r1[0] is the single argument of the
                    // Expand call. That argument is expanded without Preprocessing, so stored
                    // definitions inside it are not substituted.
                    var r1 = Expression.Split(value, value.Length - 1);
                    var r2 = Converter.ToMItem(r1[0]);
                    r2 = Expansion.Prepare(ref r2);
                    r2 = Expansion.Expand(ref r2);
                    return r2.ToTerms();
                }
                if (tmp.Text == Functions.Simplify)
                {
                    var r1 = Expression.Split(value, value.Length - 1);
                    // For Simplify, the only step applied to the argument is definition
                    // substitution. SimplifyEx is not run on this path.
                    return Preprocessing(r1[0], ref store);
                }
            }

            // The general case covers an Expand or Simplify root with a child count other than
            // one: substitute definitions, convert to MItem, simplify against the store, and
            // convert back to terms.
            value = Preprocessing(value, ref store);
            MItem mVal = Converter.ToMItem(value);
            mVal = Symbolic.Expression.SimplifyEx(mVal, store);

            return mVal.ToTerms();
        }

        /// <summary>
        /// Заносит выражение или определение в список глобальных определений.
        /// </summary>
        /// <returns>Если был занесен в список определение (через '←'), то будет возвращено значение.
        /// Иначе будет возвращена часть выражения, стоящая сразу после '←'.</returns>
        private static Term[] RegisterDefinition(Term[] value, int pos, out int count, ref Store store)
        {
            // Splits the assignment at pos into its two operands; count receives the span of the
            // assignment so that Preprocessing can merge the returned terms over it.
            var splitted = Expression.Split(value, pos, out count);
            var left = splitted[0];
            var right = splitted[1];

            // Слева должна быть переменная
            if (!(left[left.Length - 1].Type == TermType.Function || left[left.Length - 1].Type == TermType.Variable))
            {
                throw new RegionException(Errors.UnknownError, left.Length - 1, left[left.Length - 1]);
            }

            // A target whose name starts with a digit is rejected, unless its first character is
            // the decimal symbol.
            if (left[left.Length - 1].Text[0] != GlobalParams.DecimalSymbol)
            {
                if (MathMethods.IsNumber(left[left.Length - 1].Text[0].ToString()))
                {
                    throw new RegionException(Errors.VariableExpected, left.Length - 1, left[left.Length - 1]);
                }
            }
            // Assigning to El is rejected unless it is an element with one or two indices, which
            // the matrix branch below takes.
            if (left[left.Length - 1].Text == Functions.El &&
                !(left[left.Length - 1].Type == TermType.Function && (left[left.Length - 1].ChildCount == 2 || left[left.Length - 1].ChildCount == 3)))
            {
                throw new RegionException(Errors.CommandExpected, left.Length - 1, left[left.Length - 1]);
            }

            Term[][] argsDef;
            Term[] argsTerm;

            // Проверяем, меняется ли переменная помимо переменных слева привязкой
            int fr = Expression.CheckDefinition(left, out argsDef, out argsTerm);
            // Only an index inside the target's own child range is rejected; -1 passes.
            if (fr > -1 && fr < left[left.Length - 1].ChildCount)
            {
                throw new RegionException(Errors.UnknownError, fr, argsDef[fr][argsDef[fr].Length - 1]);
            }

            // Сокращаем выражение
            if (right[right.Length - 1].Type == TermType.Function &&
                right[right.Length - 1].Text == Functions.Line)
            {
                // A Line body is stored unevaluated together with its parameter terms. The
                // assignment is replaced in the enclosing expression by its left side.
                store.AddDefinition(left[left.Length - 1].Text, right, argsTerm);
                return left;
            }
            else
            {
                bool simplify = true; // Выражение можно рационализировать
                bool allowNumeric = true; // Выражение можно посчитать

                // Approx or Evaluate among the parameters turns off rationalising or numeric
                // evaluation of the body. Each parameter also gets a terminator, so that an outer
                // definition of the same name is not substituted into the body.
                for (int i = 0; i < argsTerm.Length; i++)
                {
                    if (argsTerm[i].Type == TermType.Variable)
                    {
                        if (argsTerm[i].Text == Functions.Approx) simplify = false;
                        else if (argsTerm[i].Text == Functions.Evaluate) allowNumeric = false;
                    }
                    store.AddTerminator(argsTerm[i]);
                }

                Term[] ret = null;
                bool failed = false; // Вычисление завершилось ошибкой
                try
                {
                    // Предварительно обрабатываем
                    ret = Preprocessing(right, ref store);

                    // An empty result after preprocessing counts as a failure and goes to the
                    // catch block below.
                    if (ret.Length == 0) throw new RegionException(Errors.UnknownError, -1, Term.Empty);

                    #region Выведение окончательного выражения
                    // The store's optimization mode decides how far the body is reduced before it
                    // is stored: symbolic simplification, full numeric calculation, or
                    // substitution only.
                    switch (store.Optimization)
                    {
                        case OptimizationType.Symbolic: // Попытаться его рационализировать.
                            MItem mVal = Converter.ToMItem(ret);
                            mVal = Symbolic.Expression.SimplifyEx(mVal, store);

                            right = mVal.ToTerms();
                            break;
                        case OptimizationType.Numeric: // Посчитать все выражение
                            // The flags collected from the parameters are passed here, so a
                            // definition with an Approx parameter is not rationalised.
                            right = Numeric.Expression.Calculate(ret, store, simplify, allowNumeric).obj.ToTerms();
                            break;
                        default:
                            right = ret;
                            break;
                    }
                    #endregion
                }
                catch (Exception e)
                {
                    // On failure the definition is still stored; the flag only adds a terminator
                    // after it further down.
                    failed = true;
                    // A VariableNotDefinedException is swallowed. right then still holds whatever
                    // it held before the failing step, which is the unprocessed body if
                    // Preprocessing threw.
                    if (!(e is VariableNotDefinedException))
                    {
                        if (ret != null && e.InnerException != null)
                        {
                            // The inner exception's message is read as an index into ret;
                            // Convert.ToInt32 throws if it is not a number. If the term at that
                            // index also occurs in left, no position is mapped and nothing is
                            // thrown.
                            int p = Convert.ToInt32(e.InnerException.Message); // Сначала выражения из аргументов
                            bool shiftNeeded = true; // Также они двигаются вперёд, если не существует в данном выражении.
                            for (int i = 0; i < left.Length; i++)
                            {
                                if (left[i].Text == ret[p].Text && left[i].Type == ret[p].Type && left[i].ChildCount == ret[p].ChildCount)
                                {
                                    shiftNeeded = false;
                                    break;
                                }
                            }
                            if (shiftNeeded)
                            {
                                // Walks right while offset tracks the matching position in ret.
                                // Offset grows by Answer.Length - 1 for each term that names a
                                // stored definition, because that term became Answer.Length terms
                                // in ret. When offset meets p, p becomes the index j in right.
                                int offset = 0;
                                int j = 0, l = right.Length;
                                for (; j < l; j++, offset++)
                                {
                                    for (int i = 0; i < store.Count; i++)
                                    {
                                        if (store[i] != null && right[j].Text == store[i].Name)
                                            if (right[j].Type == (store[i].IsFunction ? TermType.Function : TermType.Variable) && right[j].ChildCount == store[i].Variables.Length)
                                            {
                                                offset += store[i].Answer.Length - 1;
                                                if (p != offset) break;
                                                p = j;
                                                break;
                                            }
                                        if (p == offset)
                                        {
                                            p = j;
                                            break;
                                        }
                                    }
                                    if (p == j) break;
                                }
                                if (offset < ret.Length)
                                    throw new RegionException(EvaluationException.GetErrorId(e), p + left.Length, ret[offset]);
                                throw new RegionException(EvaluationException.GetErrorId(e), -1, Term.Empty);
                            }
                        }
                        else
                        { // out of context etc.
                            // Failures that carry no inner position are rethrown wrapped, with
                            // their message preserved.
                            throw new Exception(e.Message, e);
                        }
                    }
                }
                finally
                {
                    // The parameter terminators pushed above sit at the top of the store and are
                    // popped here. This happens on failure as well, but not when the target is El.
                    if (argsTerm.Length > 0 && left[left.Length - 1].Text != Functions.El)
                        store.RemoveRange(store.Count - argsTerm.Length, argsTerm.Length);
                }

                Definition def = null;


                #region Pg
                #region Mat
                // matrix, matrix(n, m)
                if (left[left.Length - 1].ChildCount == 2 || left[left.Length - 1].ChildCount == 3)
                {
                    // Element assignment: left[0] names the matrix, argsDef[1] is the row index
                    // and argsDef[2] is the optional column index, all one-based in the source.
                    if (left[left.Length - 1].Type == TermType.Function && left[left.Length - 1].Text == Functions.El)
                    {
                        // Searches the store from the top for the matrix being changed. A
                        // terminator with that name ends the search, so the name counts as
                        // unbound.
                        for (int p = store.Count - 1; p >= 0; p--)
                        {
                            if (store[p].Name != left[0].Text) continue;
                            if (store[p].IsTerminator)
                                break;
                            if ((store[p].IsFunction ? TermType.Function : TermType.Variable) != left[0].Type) continue;

                            try
                            {
                                Term[] s = store[p].Answer;
                                // Only a Mat, Sys or Line value with more than two children is
                                // treated as a matrix. Its last three terms are rows, columns and
                                // the function, and the cells come before them in row-major order.
                                if (s[s.Length - 1].Type == TermType.Function && s[s.Length - 1].ChildCount > 2 &&
                                    (s[s.Length - 1].Text == Functions.Mat || s[s.Length - 1].Text == Functions.Sys || s[s.Length - 1].Text == Functions.Line))
                                {
                                    // Indices are made zero-based; with one index the column is 0.
                                    var num1 = NumericCalculation(argsDef[1], ref store).obj.ToDouble() - 1.0d;
                                    var num2 = argsDef.Length == 2 ? 0 : NumericCalculation(argsDef[2], ref store).obj.ToDouble() - 1.0d;
                                    int x = -1, y = -1;

                                    try
                                    {
                                        // x and y stay -1 if the stored size terms are not
                                        // integers, which the range check below then rejects.
                                        x = Convert.ToInt32(s[s.Length - 3].Text);
                                        y = Convert.ToInt32(s[s.Length - 2].Text);
                                    }
                                    catch { }

                                    // A single index is allowed only on a matrix with exactly one
                                    // column.
                                    if (argsDef.Length == 2 && y != 1)
                                    {
                                        throw new RegionException(Errors.UnknownError, 0, left[0]);
                                    }

                                    if (x < 0 || y < 0 || num1 < 0 || num2 < 0 || num1 != (int)num1 || num2 != (int)num2)
                                    {
                                        int errPos = -1;
                                        if (x <= num1) errPos = left.Length - 3;
                                        else if (y <= num2) errPos = left.Length - 2;
                                        throw new RegionException(Errors.InvalidMatrixSize, errPos, errPos != -1 ? left[errPos] : Term.Empty);
                                    }

                                    // The matrix grows to cover the target cell. Example: a 2×2
                                    // matrix with El(a,3,1) gives num1 = 2 and num2 = 0, so xn = 3
                                    // and yn = 2.
                                    int xn = (int)System.Math.Max(x, num1 + 1.0d);
                                    int yn = (int)System.Math.Max(y, num2 + 1.0d);

                                    int ptr = 0;
                                    var splitM = Expression.Split(s, s.Length - 1);
                                    int len;

                                    // When the matrix grows, the target cell lies outside it. The
                                    // new zero cells number xn*yn - x*y - 1, and the right side
                                    // fills the remaining one (2 in the 3×2 example). Otherwise
                                    // the old cell's terms are dropped in favour of right.
                                    if (x <= num1 || y <= num2)
                                        len = xn * yn - x * y - 1; // Plus "val"
                                    else
                                        len = -splitM[(int)num1 * y + (int)num2].Length;

                                    Term[] terms = new Term[s.Length + right.Length + len];

                                    // Rebuilds the cells row by row: the target cell gets copies
                                    // of right, old cells inside x×y keep their terms (found at
                                    // i*y+j), and every other cell gets 0.
                                    for (int i = 0; i < xn; i++)
                                    {
                                        for (int j = 0; j < yn; j++)
                                        {
                                            if (num1 == i && num2 == j)
                                            {
                                                for (int h = 0, l = right.Length; h < l; h++)
                                                    terms[ptr++] = new Term(right[h]);
                                            }
                                            else if (x > i && y > j)
                                            {
                                                for (int h = 0, l = splitM[i * y + j].Length; h < l; h++)
                                                    terms[ptr++] = new Term(splitM[i * y + j][h]);
                                            }
                                            else
                                            {
                                                terms[ptr++] = new Term("0", TermType.Variable, 0);
                                            }
                                        }
                                    }

                                    // #expression,n,m.mat(n,m)
                                    terms[ptr++] = new Term(xn.ToString(), TermType.Variable, 0);
                                    terms[ptr++] = new Term(yn.ToString(), TermType.Variable, 0);
                                    // The original function name is kept, and its child count
                                    // covers every cell plus the two size terms.
                                    terms[ptr++] = new Term(s[s.Length - 1].Text, TermType.Function, xn * yn + 2);
                                    // The result redefines the matrix itself with no parameters,
                                    // not El.
                                    def = new Definition(left[0].Text, terms, new Term[0]);
                                }
                            }
                            catch
                            {
                                // Any exception from the matrix rebuild, including the
                                // RegionExceptions thrown inside it, leaves as a location-less
                                // UnknownError.
                                throw new RegionException(Errors.UnknownError, -1, Term.Empty);
                            }
                            // Only the first non-terminator match of the right type is examined.
                            // If it is not a matrix, def stays null and a new matrix is built
                            // below.
                            break;
                        }

                        // No existing matrix: a new x×y matrix is created, filled with zeros
                        // except for its last cell in row-major order, which gets the right side.
                        // Example: El(a,3,2) gives 5 zeros, then right, then 3, 2 and Mat with 8
                        // children.
                        if (def == null)
                        {
                            // a(:v)
                            try
                            {
                                var x = NumericCalculation(argsDef[1], ref store).obj.ToDouble();
                                // With one index the new matrix is a single column.
                                var y = argsDef.Length == 2 ? 1.0d : NumericCalculation(argsDef[2], ref store).obj.ToDouble();

                                if (x > 0 && y > 0)
                                {
                                    if (x != (int)x || y != (int)y)
                                        throw new RegionException(Errors.UnknownError, -1, Term.Empty);

                                    int n = (int)x * (int)y - 1;
                                    Term[] terms = new Term[n + right.Length + 3];

                                    // #expression,n,m.mat(n,m)
                                    for (int t = 0; t < n; t++)
                                        terms[t] = new Term("0", TermType.Variable, 0);

                                    int u = 0;
                                    // Places the right side's terms directly after the n zero
                                    // cells, so it becomes the last cell.
                                    while (u < right.Length)
                                    {
                                        terms[n] = right[u];
                                        u++;
                                        n++;
                                    }

                                    terms[n++] = new Term(((int)x).ToString(), TermType.Variable, 0);
                                    terms[n++] = new Term(((int)y).ToString(), TermType.Variable, 0);
                                    terms[n++] = new Term(Functions.Mat, TermType.Function, (int)x * (int)y + 2);

                                    def = new Definition(left[0].Text, terms, new Term[0]);
                                }
                                else
                                {
                                    throw new RegionException(Errors.InvalidMatrixSize, -1, Term.Empty);
                                }
                            }
                            catch (Exception e)
                            {
                                // Errors thrown in this block, including its own size checks, are
                                // reported without a position under the id taken from the
                                // exception.
                                throw new RegionException(EvaluationException.GetErrorId(e), -1, Term.Empty);
                            }
                        }
                    }
                }
                #endregion
                #endregion

                // A target of more than one term is a function definition and keeps its parameter
                // terms; a single term defines a plain variable.
                if (def == null)
                {
                    if (left.Length > 1)
                        def = new Definition(left[left.Length - 1].Text, right, argsTerm);
                    else
                        def = new Definition(left[left.Length - 1].Text, right, new Term[0]);
                }

                store.AddDefinition(def);

                if (failed)
                {
                    // After a failed evaluation, a terminator is stacked on top of the new
                    // definition.
                    store.AddTerminator(new Term(def.Name, def.IsFunction ? TermType.Function : TermType.Variable, def.Variables.Length));
                }
                // For a stored assignment the caller merges def.Answer in place of the whole
                // assignment.
                return def.Answer;
            }
        }


        /// <summary>
        /// Filled on first access with the plugins that implement IPluginLowLevelEvaluation. Later
        /// changes to GlobalParams.Plugins are not picked up.
        /// </summary>
        private static IEnumerable<PluginInfo> Plugins
        {
            get
            {
                if (lowPlugins == null)
                {
                    lowPlugins = new List<PluginInfo>(GlobalParams.Plugins.Count);

                    foreach (PluginInfo plugin in GlobalParams.Plugins)
                    {
                        if (plugin.Plugin is IPluginLowLevelEvaluation)
                        {
                            lowPlugins.Add(plugin);
                        }
                    }
                }

                return lowPlugins;
            }
        }

        private static List<PluginInfo> lowPlugins;

        /// <summary>
        /// Произовдит предварительную калькуляцию выражения, обрабатывая входящие в него привязки.
        /// </summary>
        /// <param name="value">Исходное неазложенное выражение.</param>
        /// <param name="store">Память вычислителя.</param>
        /// <returns>Возвращает упрощенное выражение.</returns>
        public static Term[] Preprocessing(Term[] value, ref Store store)
        {
            // Walks from the root toward the first operand. Replaced spans are merged in place and
            // i is moved past them, so each term is examined once unless a plugin asks otherwise.
            for (int i = value.Length - 1; i >= 0; i--)
            {
                int pCount = 0;
                Term[] preValue = null;

                TermType tt = value[i].Type;
                if (tt == TermType.Function)
                {
                    #region Functions
                    // El is accepted only as an assignment target, which RegisterDefinition splits
                    // off before this loop would reach it.
                    if (value[i].Text == Functions.El)
                    {
                        throw new RegionException(Errors.CommandExpected, i, value[i]);
                    }

                    // Наконец, если привязка имеется в данном месте
                    int pos;
                    if (store.Contains(value[i], out pos))
                    {
                        var exp = Expression.Split(value, i, out pCount);
                        // A call to a stored function: the argument arrays and the definition are
                        // bound, and preValue receives the expanded body. pCount is the span the
                        // call occupies.
                        RegisterDefinition(exp, store[pos], ref store, out preValue);

                        // An empty expansion means the definition has no usable value.
                        if (preValue.Length == 0) throw new RegionException(Errors.UndefinedException, i, value[i]);
                    }
                    #endregion
                }
                else if (tt == TermType.Variable)
                {
                    #region Variables
                    if (value[i].Text == Functions.El)
                    {
                        throw new RegionException(Errors.CommandExpected, i, value[i]);
                    }

                    // Approx and Evaluate are only meaningful as parameters of a definition;
                    // anywhere else they abort preprocessing with a RuleException.
                    if (value[i].Text == Functions.Approx || value[i].Text == Functions.Evaluate)
                    {
                        throw new RuleException(value[i].Text);
                    }

                    // Numbers need no substitution.
                    if (char.IsDigit(value[i].Text[0]))
                    {
                        continue;
                    }

                    // Наконец, если привязка имеется в данном месте
                    int pos;
                    if (store.Contains(value[i], out pos))
                    {
                        // A stored variable is replaced by its body, which is expanded first if it
                        // has unresolved names.
                        RegisterDefinition(store[pos], ref store, out preValue);

                        if (preValue.Length == 0) throw new RegionException(Errors.UndefinedException, i, value[i]);
                    }
                    #endregion
                }
                else if (tt == TermType.Symbol)
                {
                    #region Symbols
                    // The bare range symbol is not valid on its own.
                    if (value[i].Text == Symbols.RF) // :
                    {
                        throw new RegionException(Errors.UnknownSyntax, i, value[i]);
                    }
                    else if (value[i].Text == Symbols.Assign) // ← (a typed ':' or ':=')
                    {
                        // An assignment is registered on the spot, and its result replaces the
                        // whole assignment span.
                        preValue = RegisterDefinition(value, i, out pCount, ref store);
                    }
                    else
                    {
                        continue;
                    }
                    #endregion
                }

                TermInfo handled = null;

                // Plugins get a term only when no definition or assignment produced a replacement.
                // The first plugin that reports success is recorded as a dependency of the store,
                // and no other plugin is tried.
                if (preValue == null)
                {
                    foreach (PluginInfo p in Plugins)
                    {
                        // The plugin is cast to IPluginHandleEvaluation to read the terms it
                        // handles, matched under the current naming type.
                        if (p.Enabled && TermInfo.Exists(((IPluginHandleEvaluation)(p.Plugin as IPluginLowLevelEvaluation)).TermsHandled, value[i], GlobalParams.NamingType, out handled))
                        {
                            Term[][] splitted = Expression.Split(value, i, out pCount);
                            if ((p.Plugin as IPluginLowLevelEvaluation).ExpressionEvaluation(value[i], splitted, ref store, ref preValue))
                            {
                                store.AddDependence(p.Info);
                                break;
                            }
                        }
                    }
                }

                // Сохраняем на будущее
                {
                    if (preValue != null)
                    {
                        // A replacement identical to the span it would replace, term by term, is
                        // skipped rather than merged.
                        if (preValue.Length == pCount + 1)
                        {
                            // Проверка на одинаковость
                            int j = pCount;
                            for (; j >= 0; j--)
                            {
                                if (value[i - pCount + j] != preValue[j])
                                    break;
                            }
                            if (j == -1)
                                continue;
                        }
                        // After merging, i points at the start of the replaced span, so the loop
                        // continues before it. For plugin output, i is moved to the end of the
                        // inserted terms, so they are preprocessed as well.
                        value = Expression.Merge(value, preValue, i, pCount);
                        i -= pCount;
                        if (handled != null) i += preValue.Length;
                    }
                    else if (tt == TermType.Variable && value[i].Text.StartsWith(Symbols.UnitChar))
                    {
                        UnitDefinition unit;

                        // A unit followed by a two-operand division uses the non-linear conversion
                        // if one exists; otherwise the linear relation is merged in place of the
                        // unit name.
                        if (value.Length - 1 > i && value[i + 1] == new Term(Symbols.ADiv, TermType.Symbol, 2) && GlobalParams.BuiltInUnitsNonLinear.TryGetValue(value[i].Text, out unit) && unit.ConvertFrom != null)
                        {
                            value = Expression.Merge(value, unit.ConvertFrom, i);
                        }
                        else if (preValue == null && GlobalParams.BuiltInUnitsLinear.TryGetValue(value[i].Text, out unit) && unit.Relation != null)
                        {
                            value = Expression.Merge(value, unit.Relation, i);
                        }
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Производит привязку определения функции.
        /// </summary>
        /// <param name="def">Заносимое определение.</param>
        /// <param name="preValue">Неразложенное выражение - новая функция.</param>
        private static void RegisterDefinition(Term[][] args, Definition def, ref Store store, out Term[] preValue)
        {
            // The stack height at entry; every parameter definition pushed here is removed from
            // this index on in the finally block.
            int len = store.Count;
            // Maps a caller's plain variable name to the parameter term it was passed to. Add
            // throws ArgumentException if the same name is passed to two parameters.
            Dictionary<string, Term> TMPvars = new Dictionary<string, Term>(args.Length);

            // Register variables as local definitions
            for (int i = 0, l = def.Variables.Length; i < l; i++)
            {
                if (def.Variables[i] != null)
                {
                    Term[] argsAppend; // argument definition
                    
                    // A parameter that is itself a function expects an argument of the same arity.
                    // Its children become the parameter names of the bound function.
                    if (def.Variables[i].Type == TermType.Function)
                    {
                        argsAppend = new Term[def.Variables[i].ChildCount];
                        if (def.Variables[i].ChildCount == args[i][args[i].Length - 1].ChildCount) // If types does match
                        {
                            Term[][] splitted0 = Expression.Split(args[i], args[i].Length - 1);
                            for (int j = splitted0.Length - 1; j >= 0; j--)
                            {
                                splitted0[j] = Preprocessing(splitted0[j], ref store);
                                // Each child must preprocess to a single term that does not start
                                // with a digit, that is, a name.
                                if (char.IsDigit(splitted0[j][0].Text[0]))
                                {
                                    throw new RegionException(Errors.NotBuiltinExpression, -1, Term.Empty); // Do not allow '#expression,2'
                                }
                                if (splitted0[j].Length != 1)
                                {
                                    throw new RegionException(Errors.TooManyArguments, -1, Term.Empty);
                                }
                                argsAppend[j] = new Term(splitted0[j][splitted0[j].Length - 1]);
                            }
                        }
                        else
                        {
                            throw new RegionException(Errors.TooManyArguments, -1, Term.Empty);
                        }
                    }
                    else
                    {
                        argsAppend = new Term[0];
                    }
                    

                    // Проверка, является ли выражение в аргументе простой переменной.
                    if (args[i].Length == 1 && !char.IsNumber(args[i][0].Text[0]) && args[i][0].Text[0] != GlobalParams.DecimalSymbol)
                    {
                        TMPvars.Add(args[i][0].Text, def.Variables[i]);
                    }

                    // Добавляем определение
                    Definition d = new Definition(def.Variables[i].Text, Preprocessing(args[i], ref store), argsAppend);
                    // Each parameter definition stays marked in use while the later arguments are
                    // preprocessed; all of them are cleared together in the loop below.
                    d.IsInUse = true;
                    store.Last().Add(d);
                }
            }
            for (int i = len, l = store.Count; i < l; i++)
            {
                store[i].IsInUse = false;
            }

            // Вычислить
            def.IsInUse = true;

            // A Line body is evaluated against a shared clone of the store, so that definitions it
            // makes can be read back afterwards.
            bool isRec = def.Answer[def.Answer.Length - 1].Type == TermType.Function && def.Answer[def.Answer.Length - 1].Text == Functions.Line;

            Store newStore = isRec ? store.CloneShare() : store;

            try
            {
                // The body is preprocessed only if it is a Line or the store holds any of its
                // unresolved names; otherwise it is returned as stored.
                if (isRec || newStore.Contains(def.Undefined))
                {
                    preValue = Preprocessing(def.Answer, ref newStore);
                }
                else
                {
                    preValue = def.Answer;
                }
            }
            finally
            {
                // The parameters are popped from the caller's store, also when evaluation throws.
                store.RemoveRange(len, store.Count - len);
                def.IsInUse = false;
            }

            // Добавляем рекурсивно
            if (isRec)
            {
                // For a Line body, each parameter that received a plain caller variable has its
                // latest local value searched in the clone. That value is stored in the caller's
                // store under the caller's variable name.
                foreach (KeyValuePair<string, Term> t in TMPvars)
                {
                    for (int i = newStore.Count - 1; i >= 0; i--)
                    {
                        if (!newStore[i].IsInUse && newStore[i].IsLocal && newStore[i].Name == t.Value.Text)
                        {
                            // This reads as (Type == Function) == IsFunction: the stored entry
                            // must match the parameter's kind.
                            if (t.Value.Type == TermType.Function == newStore[i].IsFunction)
                            {
                                store.AddDefinition(t.Key, newStore[i].Answer, newStore[i].Variables);
                                break;
                            }
                        }
                    }
                }
            }
        }

        private static void RegisterDefinition(Definition def, ref Store store, out Term[] preValue)
        {
            int len = store.Count;

            // The terminator sits on top of the stack while the body is expanded, so a reference
            // to the same name inside the body reaches it before the definition.
            store.AddTerminator(new Term(def.Name, TermType.Variable, 0));

            bool isRec = def.Answer[def.Answer.Length - 1].Type == TermType.Function && def.Answer[def.Answer.Length - 1].Text == Functions.Line;

            Store newStore = isRec ? store.CloneShare() : store;

            try
            {
                if (isRec || newStore.Contains(def.Undefined))
                {
                    preValue = Preprocessing(def.Answer, ref newStore);
                }
                else
                {
                    preValue = def.Answer;
                }
            }
            finally
            {
                // The terminator was pushed when the store held len entries, so it is removed by
                // that index.
                store.RemoveAt(len);
            }
        }

        /// <summary>
        /// Thrown when Approx or Evaluate appears as an ordinary variable, carrying its text. The
        /// public Message field hides Exception.Message, so a handler holding it as Exception reads
        /// the base message instead.
        /// </summary>
        public class RuleException : Exception
        {
            public string Message;
            public RuleException(string message)
            {
                Message = message;
            }
        }
    }

    /// <summary>
    /// Класс вывода и содержания информации об ошибках в выражении.
    /// </summary>
    public class RegionException : EvaluationException
    {
        private int position;
        private Term element;
        private RegionBase region;

        /// <summary>
        /// position indexes the term array the error refers to, or is -1 with Term.Empty when no
        /// location is known. Region starts unset.
        /// </summary>
        public RegionException( Errors errorId, int position, Term element) : base(errorId)
        {
            this.Position = position;
            this.Element = element;
            this.Region = null;
        }

        public int Position
        {
            get { return position; }
            set { position = value; }
        }

        public Term Element
        {
            get { return element; }
            set { element = value; }
        }

        public RegionBase Region
        {
            get { return region; }
            set { region = value; }
        }
    }
}
