/*
 * Numeric routines over expressions stored as EquImage arrays, with operands placed before their
 * operator. P2F is the shared step: it substitutes a number for the variable and evaluates with
 * Equation.Calculate, and both integration and root finding call it repeatedly. NumericIntegration
 * applies a Simpson rule with a step count from LangSelection. NumericSolve samples an interval
 * for sign changes and refines each with secant steps. SymbolIteration expands a sum or product
 * into one expression, and Range emits evenly spaced values as a column matrix. IfFunction chooses
 * between two unevaluated expressions, and GammaFunction uses a shifted Stirling series.
 */
using System;
using System.Windows.Forms;
using torronex;

namespace NuLib
{
    /// <summary>
    /// Numerische Verfahren
    /// </summary>
    public class Approximations
    {
        public Approximations()
        { ;}

        /// <summary>
        /// Evaluates the expression with the given variable replaced by par
        /// </summary>
        /// <param name="value"></param>
        /// <param name="equ"></param>
        /// <param name="par"></param> 
        /// <returns></returns>
        public TNumber P2F(EquImage[] value, EquImage equ, double par)
        {
            // Every token matching the variable's Text and Type, whatever its ChildCount, becomes
            // a constant built from par. Other tokens are copied into new objects, so the caller's
            // array is not modified.
            EquImage[] ei = new EquImage[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i].Text == equ.Text && value[i].Type == equ.Type)
                {
                    ei[i] = new EquImage(par.LongNumber(), EquType.CONSTANT, 0);
                }
                else
                {
                    ei[i] = new EquImage(value[i]);
                }
            }
            return new Equation().Calculate(ei);
        }

        /// <summary>
        /// Integrate (Simpson)
        /// Funktion für f(x), grenzen für x
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="variable"></param>
        /// <param name="bottomLimit"></param>
        /// <param name="topLimit"></param>
        /// <returns></returns>
        public TNumber NumericIntegration(EquImage[] expression, EquImage[] variable,
            EquImage[] bottomLimit, EquImage[] topLimit)
        {
            // Only a single, non-numeric variable token is accepted.
            if (variable.Length > 1 || variable[0].Text.IsNumber())
            {
                throw new SSException(Error.MISSING_VARIABLE);
            }

            Equation equ = new Equation();
            double bottom = 0, top = 0;
            try
            {
                bool modified = false;
                try
                {
                    // The cast throws when the top limit is finite, and the empty catch then sends
                    // control to the ordinary path. The rewrite turns f into f(x) + f(1/x)/x², so
                    // integrating from 0 to infinity becomes integrating from 0 to 1.
                    if (((TInfinity)equ.Calculate(topLimit)).inf == InfType.POSITIVE &&
                        (bottom = equ.Calculate(bottomLimit).ToDouble()) == 0)
                    {
                        int extra = 0;
                        for (int i = 0; i < expression.Length; i++)
                        {
                            if (expression[i].Text == variable[0].Text)
                            {
                                extra++;
                            }
                        }
                        // Size trace for expression "x": extra = 2*(1+1)+5 = 9, giving x 1 x / x 2
                        // ^ / +, which is x + (1/x)/x².
                        extra = 2 * (expression.Length + extra) + 5;
                        EquImage[] ei = new EquImage[extra];

                        for (int i = 0, to = expression.Length; i < to; i++)
                        {
                            ei[i] = new EquImage(expression[i]);
                        }
                        int count = expression.Length;
                        for (int i = 0, to = ei.Length - 5; count < to; i++)
                        {
                            if (expression[i].Text == variable[0].Text &&
                                expression[i].Type == variable[0].Type &&
                                expression[i].ChildCount == variable[0].ChildCount)
                            {
                                ei[count++] = new EquImage("1", EquType.CONSTANT, 0);
                                ei[count++] = new EquImage(expression[i]);
                                ei[count++] = new EquImage("/", EquType.OPERATOR, 2);
                            }
                            else
                            {
                                ei[count++] = new EquImage(expression[i]);
                            }
                        }

                        ei[ei.Length - 5] = new EquImage(variable[0]);
                        ei[ei.Length - 4] = new EquImage("2", EquType.CONSTANT, 0);
                        ei[ei.Length - 3] = new EquImage("^", EquType.OPERATOR, 2);
                        ei[ei.Length - 2] = new EquImage("/", EquType.OPERATOR, 2);
                        ei[ei.Length - 1] = new EquImage("+", EquType.OPERATOR, 2);

                        expression = ei;
                        // The lower limit starts just above 0 so that 1/x stays finite.
                        bottom = 1e-14;
                        top = 1;
                        modified = true;
                    }
                }
                catch
                { ;}
                if (!modified)
                {
                    bottom = equ.Calculate(bottomLimit).ToDouble();
                    top = equ.Calculate(topLimit).ToDouble();
                }
                // NaN limits are rejected. Any failure other than SSException is reported as
                // MISSING_LIMITS, while SSException passes through unchanged.
                if (double.IsNaN(bottom) || double.IsNaN(top))
                {
                    throw new Exception();
                }
            }
            catch (SSException)
            {
                throw;
            }
            catch
            {
                throw new SSException(Error.MISSING_LIMITS);
            }

            // Reversed limits are swapped so that h is positive, and the sign is restored in the
            // result.
            bool swaped = false;
            if (top < bottom)
            {
                double temp = top;
                top = bottom;
                bottom = temp;
                swaped = true;
            }

            double num = (double)LangSelection.integral_ISO;
            double h = (top - bottom) / num;
            // y starts half a step below bottom, so y+i*h for i = 1..num are the interval
            // midpoints.
            double y = bottom - h / (double)2;

            TNumber sum1 = 0;
            TNumber sum2 = 0;
            for (int i = 1; i < num; i++)
            {
                sum1 += P2F(expression, variable[0], bottom + i * h);
            }
            for (int i = 1; i <= num; i++)
            {
                sum2 += P2F(expression, variable[0], y + i * h);
            }

            // The result equals (h/6)(f(a)+f(b)+2·interior+4·midpoints). Example: f=1 on [0,1]
            // with num=2 gives h=0.5, sum1=1 and sum2=2, so 0.5/3·(1+1+4) = 1.
            return (swaped ? -1 : 1) * (h / 3) *
                ((P2F(expression, variable[0], bottom) + P2F(expression, variable[0], top)) / 2 +
                sum1 + 2 * sum2);
        }

        /// <summary>
        /// Solve for roots of arbitrary equation
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="variable"></param>
        /// <returns></returns>
        public TNumber NumericSolve(EquImage[] expression, EquImage[] variable)
        {
            int a = LangSelection.rootA_ISO;
            int b = LangSelection.rootB_ISO;
            return NumericSolve(expression, variable, a, b);
        }
        /// <summary>
        /// Solve for roots of arbitrary equation
        /// </summary>
        public TNumber NumericSolve(EquImage[] expression, EquImage[] variable, EquImage[] leftLimit, EquImage[] rightLimit)
        {
            int a, b;
            try
            {
                Equation equ = new Equation();
                // The evaluated limits are truncated to integers, and any evaluation failure
                // becomes INVALID_VALUES.
                a = (int)equ.Calculate(leftLimit).ToDouble();
                b = (int)equ.Calculate(rightLimit).ToDouble();
            }
            catch
            {
                throw new SSException(Error.INVALID_VALUES);
            }
            return NumericSolve(expression, variable, a, b);
        }

        /// <summary>
        /// Solve for roots of arbitrary equation
        /// </summary>
        public TNumber NumericSolve(EquImage[] expression, EquImage[] variable, int a, int b)
        {
            if (variable.Length > 1 || variable[0].Text.IsNumber())
            {
                throw new SSException(Error.INVALID_PARAMETERS);
            }

            // Anzahl der Schritte pro Testintervall
            int max = Math.Abs(b - a) > 200 ? Math.Sign(b - a) : 200 / (b - a);
            // Anzahl der gesamten Schritte
            int all = (b - a) * max;

            int i;
            bool predecessor = false;
            bool origin = false;
            EquImage eiVariable = variable[0];
            Collection<double> roots = new Collection<double>();
            double result;

            bool testRoot = false;

            string tempSw = expression[expression.Length - 1].Text ;
            // if last switch or "<" instead of x than error
            if (tempSw == "<" || tempSw ==">" || tempSw =="≤" || tempSw =="≥" || tempSw =="≠" )
            {
                throw new SSException(Error.INVALID_EXPRESSION);
            }

            // For inequality support
            EquImage[] tempE = expression;
            // "≡" at the end is turned into "-" on a new array, so roots of lhs ≡ rhs are the
            // zeros of lhs − rhs.
            if (expression[expression.Length - 1].Text == "≡")
            {
                tempE = new EquImage[expression.Length];
                for (i = 0; i < tempE.Length; i++)
                {
                    tempE[i] = new EquImage(expression[i]);
                }
                tempE[tempE.Length - 1].Text = "-";
            }

            // Secant steps stop once a step is smaller than 10^-num_ISO.
            double exactness = Math.Pow(10, -LangSelection.num_ISO);

            for (i = 0; i <= all; i++)
            {
                try
                {
                    // Rounding to 14 decimals removes the error that builds up in a + i/max.
                    double xi = (double)Math.Round(a + (double)(i) / max, 14);
                    result = P2F(tempE, eiVariable, xi).ToDouble();
                    predecessor = result >= 0;
                    if (!testRoot)
                    {
                        // An exact zero is recorded directly. testRoot then skips the sign test on
                        // the next sample, whose change in sign comes from this zero.
                        if (result == 0)
                        {
                            roots.Add(xi);
                            testRoot = true;
                            continue;
                        }
                        else if (i > 0)
                        {
                            // Search for origin elements
                            if ((predecessor && !origin) || (!predecessor && origin != false))
                            {
                                double result2 = xi;
                                double result3 = result2 - 1 / (double)max;

                                // Up to 100 secant steps move result3 from the previous sample
                                // while the other end stays fixed at xi. They stop on NaN or on
                                // convergence.
                                double t0 = 0;
                                for (int j = 0; j < 100; j++)
                                {
                                    t0 = result3;
                                    double r3 = P2F(tempE, eiVariable, result3).ToDouble();

                                    result3 -= (result2 - result3) * r3 /
                                        (P2F(tempE, eiVariable, result2).ToDouble() - r3);

                                    if (double.IsNaN(result3) || Math.Abs(result3 - t0) < exactness)
                                    {
                                        break;
                                    }
                                }

                                // A result that is NaN or never moved from its start point is
                                // dropped; origin still takes this sample's sign.
                                if (double.IsNaN(result3) || result3 == result2 - 1 / (double)max)
                                {
                                    origin = predecessor;
                                    continue;
                                }

                                // A root exactly equal to one already found is not added again.
                                bool add = true;
                                for (int k = 0, to = roots.Count; k < to; k++)
                                {
                                    if (roots[k] == result3)
                                    {
                                        add = false;
                                        break;
                                    }
                                }
                                if (add)
                                {
                                    roots.Add(result3);
                                }
                            }
                        }
                    }
                    testRoot = false;
                    origin = predecessor;
                }
                catch (Exception e)
                {
                    // Only exceptions with an inner exception are rethrown. Other evaluation
                    // failures are skipped, and origin takes the last sign that evaluated.
                    if (e.InnerException != null)
                    {
                        throw e;
                    }
                    origin = predecessor;
                }
            }

            // No roots raises NO_ROOT_FOUND, and one root is returned as a number. Several roots
            // form an n×1 matrix in the order they were found.
            if (roots.Count == 0)
            {
                throw new SSException(Error.NO_ROOT_FOUND);
            }
            if (roots.Count == 1)
            {
                return roots[0];
            }

            TNumber[,] mat = new TNumber[roots.Count, 1];
            for (i = 0; i < roots.Count; i++)
            {
                mat[i, 0] = roots[i];
            }
            return new TMatrix(mat);
        }

        /// <summary>
        /// Carries out sum of values or product of values ([parameter] auto evaluation)
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="variable"></param>
        /// <param name="bottomLimit"></param>
        /// <param name="topLimit"></param>
        /// <param name="sum"></param>
        /// <returns></returns>
        public EquImage[] SymbolIteration(EquImage[] expression, EquImage[] variable,
            EquImage[] bottomLimit, EquImage[] topLimit, bool sum)
        {
            // The variable must be one token that does not start with a digit or with
            // LangSelection.sep.
            if (variable.Length != 1 || char.IsNumber(variable[0].Text[0]) || variable[0].Text[0] == LangSelection.sep)
            {
                throw new SSException(Error.INVALID_PARAMETERS);
            }

            Equation equ = new Equation();
            double bottom = 0, top = 0;
            try
            {
                bottom = equ.Calculate(bottomLimit).ToDouble();
                top = equ.Calculate(topLimit).ToDouble();

                if ((top != (int)top) || (bottom != (int)bottom))
                {
                    throw new SSException(Error.NOT_INTEGER);
                }
            }
            catch
            {
                throw;
            }
            if (top < bottom)
            {
                throw new SSException(Error.INVALID_VALUES);
            }

            // Trailing OL_NUMBER tokens are counted and left out of each copied term.
            int tempExt = 0;
            int k = expression.Length - 1;
            while (expression[k].Type == EquType.OL_NUMBER)
            {
                k--;
                tempExt++;
            }

            // Example: [i, 2, *] from 1 to 3 gives 3·4−1 = 11 tokens: 1 2 * 2 2 * + 3 2 * +.
            // Non-variable tokens and the operator are shared references, not copies.
            EquImage[] result = new EquImage[((int)(top - bottom) + 1) * (expression.Length - tempExt + 1) - 1];
            EquImage plus = new EquImage(sum ? "+" : "*", EquType.OPERATOR, 2);
            int j = 0;
            int z = 0;
            int n = (int)bottom;
            while (j < Math.Abs(top - bottom) + 1)
            {
                for (k = 0; k < expression.Length - tempExt; k++)
                {
                    if (variable[0].Text == expression[k].Text &&
                        variable[0].Type == expression[k].Type &&
                        variable[0].ChildCount == expression[k].ChildCount)
                    {
                        result[z++] = new EquImage(n.ToString(), EquType.CONSTANT, 0);
                    }
                    else
                    {
                        result[z++] = expression[k];
                    }
                }
                if (j > 0)
                {
                    result[z++] = plus;
                }
                j++;
                n++;
            }
            return result;
        }

        /// <summary>
        /// hides true or false statement - could be used for evaluations
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="trueResult"></param>
        /// <param name="falseResult"></param>
        /// <returns></returns>
        public EquImage[] IfFunction(EquImage[] condition,
            EquImage[] trueResult, EquImage[] falseResult)
        {
            Equation eq = new Equation();
            // Only the condition is evaluated. A result equal to 0 picks falseResult and anything
            // else picks trueResult.
            if (eq.Calculate(condition) == 0)
            {
                return falseResult;
            }
            return trueResult;
        }

        /// <summary>
        /// Gamma function
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public TNumber GammaFunction(EquImage[] value)
        {
            TNumber x1 = new Equation().Calculate(value);
            // NaN also fails this test, because !(NaN > 0) is true.
            if (!(x1.Re() > 0))
            {
                throw new SSException(Error.NEGATIVE);
            }
            TNumber x = x1;
            if (x.Re() < 12)
            {
                // The argument is shifted up to real part 12 or more, where the series is
                // accurate. The loop below then subtracts ln(x1), ln(x1+1), and so on. Example:
                // x1=5 becomes 12, and Γ(5) = 11!/(5·6·…·11) = 24.
                x += 12 - x.Re().Trunc();
            }
            TNumber result = (TNumber)Math.Log(Math.Pow(2 * Math.PI, 0.5)) +
                (x - 0.5) * x.Ln() - x + 1 / (12 * x);

            while (x1.Re() < 12)
            {
                result -= x1.Ln();
                x1 += 1;
            }
            return new TNumber(Math.E).Power(result);
        }
        /// <summary>
        /// RANGE FUNCTION
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <param name="next"></param>
        /// <returns></returns>
        public EquImage[] Range(EquImage[] left, EquImage[] right, EquImage[] next)
        {
            TNumber l = new Equation().Calculate(left);
            TNumber r = new Equation().Calculate(right);
            if (double.IsNaN(l.ToDouble()) || double.IsNaN(r.ToDouble()))
            {
                throw new SSException(Error.INVALID_ARGUMENTS);
            }

            // Without next the step is ±1 toward right. With next it is the gap from left, and its
            // sign must point toward right unless left equals right.
            TNumber st = next != null ?
                new Equation().Calculate(next) - l :
                (l < r ? 1 : -1);

            if (!((0d < st && l < r) || (0d > st && l > r) || (l == r)))
            {
                throw new SSException(Error.INVALID_VALUES);
            }

            // Example: left 1, right 2, next 1.5 gives step 0.5 and n=3, so 1, 1.5, 2 is followed
            // by n, 1 and Mat with n+2 children, an n×1 matrix.
            int n = (int)Math.Abs(((r - l) / st).ToDouble()) + 1;
            Collection<EquImage> result = new Collection<EquImage>();
            for (int i = 0; i < n; i++)
            {
                result.AddRange(l.ToEI());
                l += st;
            }
            result.AddRange(new EquImage[] {
                new EquImage(n.ToString(), EquType.CONSTANT, 0),
                new EquImage("1", EquType.CONSTANT, 0),
                new EquImage(Function.Mat, EquType.OTHER, n + 2) });

            return result.ToArray();
        }
    }
}
