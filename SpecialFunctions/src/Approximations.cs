using System;
using System.Collections.Generic;
using TalviMex.Math.Symbolic;
using TalviMex.Math.Numeric;
using TalviMex.Manager;
using TalviMex.Math;
using Converter = TalviMex.Math.Symbolic.Converter;

namespace SpecialFunctions
{
	/// <summary>
	/// The most commonly used algorithms to approximate various special functions.
	/// </summary>
	public class Approximations
	{
		/// <summary>
		/// Convert symbolic form into floating calculation.
		/// </summary> 
		private static TNumber P2F(Term[] value, Term equ, double par, Store store)
		{
			// Builds a new program in which every term whose text and type match equ becomes a
			// numeric literal for par, then evaluates it with store. The caller's array itself is
			// not rewritten.
			Term[] prog = new Term[value.Length];

			for(int i = 0; i < value.Length; i++)
			{
				if (value[i].Text == equ.Text && value[i].Type == equ.Type)
				{
					prog[i] = new Term(MathMethods.LongNumber(par),
						TermType.Operand, 0);

				}
				else
				{
					prog[i] = new Term(value[i]);
				}
			}
			return TalviMex.Math.Numeric.Expression.Calculate(prog, store);
		}

		/// <summary>
		/// Evaluates a column vector and returns its first n elements as doubles.
		/// </summary>
		internal static double[] ToDoubleArray(MItem item, int n, Store store)
		{
			// The result is cast to TMatrix and read from column 0, so item must evaluate to a
			// column with at least n rows.
			TNumber tn = TalviMex.Math.Numeric.Expression.Calculate(item.ToTerms(), store);
			double[] Result = new double[n];

			for(int i = 0; i < n; i++)
			{
				Result[i] = ((TMatrix)tn.obj).unit[i,0].obj.ToDouble();
				// A NaN or infinite entry stops evaluation, so the Newton solver never continues
				// from a non-finite value.
				if(double.IsNaN(Result[i]) || double.IsInfinity(Result[i]))
				{
					throw new EvaluationException(Errors.InvalidCalculation);
				}
			}
			return Result;
		}

		/// <summary>
		/// Subtracts one array from another element by element.
		/// </summary>
		internal static double[] SubstructDoubleArray(double[] from, double[] to)
		{
			// The length comes from 'from', so 'to' must have at least as many elements.
			double[] Result = new double[from.Length];
			for(int i = 0; i < from.Length; i++)
			{
				Result[i] = from[i] - to[i];
			}
			return Result;
		}

		/// <summary>
		/// Substitutes all expressions in item from array from
		/// for corresponding numbers from to array.
		/// </summary>
		/// <param name="item"></param>
		/// <param name="from"></param>
		/// <param name="to"></param>
		/// <returns></returns>
		internal static MItem Subs(MItem item, MItem[] from, double[] to)
		{
			// First checks whether item as a whole, with its negation and inversion flags, equals
			// one of the from entries, scanning from the last entry. On a match the number is
			// returned with the sign and inversion applied again, so -x with x→3 gives -3.
			for(int i = from.Length - 1; i >= 0; i--)
			{
				bool neg = item.Negative;
				bool inv = item.Inverse;
				MItem tmp = item;
				// Clone item to deal with its options
				if(neg || inv)
				{
					tmp = item.GetItemWithOptions(neg, inv);
				}
				if(tmp.MathEqual(from[i]))
				{
					tmp = new MItem(MathMethods.LongNumberSystem(to[i]));
					if(neg)
					{
						tmp = -tmp;
					}
					if(inv)
					{
						tmp = 1.0 / tmp;
					}
					return tmp;
				}
			}

			// With no match, the children are replaced in place, recursively. Callers therefore
			// pass a new MItem wrapper rather than the stored expression.
			for(int i = item.Items.Length - 1; i >= 0; i--)
			{
				item.Items[i] = Subs(item.Items[i], from, to);
			}

			return item;
		}

		/// <summary>
		/// Evaluates the Jacobian matrix.
		/// </summary>
		internal static MMatrix GetJacobMatrix(Term[][] args, out MMatrix equations, 
			out MItem[] variables, out bool singleEqu, ref Store store)
		{
			Term[][] equ, var;
			int len = 0;
			// args[1] holds the unknowns. If it is not already a matrix term list, it is
			// preprocessed first, so a name that evaluates to a vector can be used.
			if(args[1][args[1].Length - 1].Text != Functions.Mat)
			{
				args[1] = Decision.Preprocessing(args[1], ref store);
			}
			if(args[1][args[1].Length - 1].Text == Functions.Mat)
			{
				// The unknowns must form one column. Split returns the element pieces followed by
				// two pieces for the sizes, and the row count becomes len.
				if(Convert.ToInt32(args[1][args[1].Length - 2].Text) != 1)
				{
					throw new EvaluationException(Errors.NotMatrix);
				}
				var = TalviMex.Manager.Expression.Split(args[1], args[1].Length - 1);
				len = Convert.ToInt32(args[1][args[1].Length - 3].Text);
				singleEqu = false;
			}
			else
			{
				// A lone unknown gives a one-element list. The name-collection loop below then
				// runs no iterations, so no terminator is added for it.
				var = new Term[][] {args[1]};
				len = 1;
				singleEqu = true;
			}

			// Extract variables list.
			List<string> varText = new List<string>();
			int varCount = 0;
			// varCount is cumulative, so the check after element i passes only if every element so
			// far held exactly one name operand. A name operand is one that starts with neither a
			// digit nor the decimal symbol. For [x; y] the counts are 1 and then 2; an element
			// such as x+y makes the count skip ahead and throws.
			for(int i = 0; i < var.Length - 2; i++)
			{
				for(int j = 0; j < var[i].Length; j++)
				{
					if(var[i][j].Type == TermType.Operand && var[i][j].Text.Length > 0 &&
						!(char.IsDigit(var[i][j].Text[0])) && 
						var[i][j].Text[0] != GlobalParams.DecimalSymbol)
					{
						if(!varText.Contains(var[i][j].Text))
						{
							varText.Add(var[i][j].Text);
						}
						varCount++;
					}
				}
				if(i != varCount - 1)
				{
					throw new EvaluationException(Errors.NotMatrix);
				}
			}

			// The Store size is recorded so that the terminators added for the unknowns can be
			// removed at the end, after symbolic evaluation and differentiation have used them.
			int count = store.Count;
			for(int i = 0; i < varText.Count; i++)
			{
				store.AddTerminator(new Term(varText[i], TermType.Operand, 0));
			}
			

			// The equations must be a column with the same row count as the unknowns.
			args[0] = Decision.SymbolicCalculation(args[0], ref store);
			if(args[0][args[0].Length - 1].Text == Functions.Mat)
			{
				if(Convert.ToInt32(args[0][args[0].Length - 2].Text) != 1)
				{
					throw new EvaluationException(Errors.NotMatrix);
				}
				if(Convert.ToInt32(args[0][args[0].Length - 3].Text) != len)
				{
					throw new EvaluationException(Errors.NotMatrix);
				}
				equ = TalviMex.Manager.Expression.Split(args[0], args[0].Length - 1);
			}
			else
			{
				equ = new Term[][] {args[0]};
			}

			// Each equation is scanned from its end. The last ≡ becomes a binary minus, so a ≡ b
			// turns into a − b with root a = b. An inequality operator met before that point is
			// rejected.
			for(int i = equ.Length - 1; i >= 0; i--)
			{
				int j = equ[i].Length - 1;
				for(; j >= 0; j--)
				{
					if(equ[i][j].Type == TermType.Operator)
					{
						string s = equ[i][j].Text;
						if(s == "≡")
						{
							// It's a trick for a case, if "a ≡ b" was introduced.
							// It replaced with "a - b".
							equ[i][j] = new Term("-", TermType.Operator, 2);
							break;
						}
						else if(s == "<" || s == ">" || s == "≤" || s == "≥" || s == "≠")
						{
							throw new EvaluationException(Errors.EqualityExpected);
						}
					}
				}
			}

			// Build vector of variables and vector of equations.
			variables = new MItem[len];
			// equations is a len×1 column and variables a parallel array. Row i of equations pairs
			// with column i of the Jacobian.
			equations = new MMatrix(false, false, len, 1);
			for(int i = len - 1; i >= 0; i--)
			{
				equations[i, 0] = Converter.ToMItem(equ[i]);
				variables[i] = Converter.ToMItem(var[i]);
			}

			// Calculate partial derivatives of equations by variables.
			MMatrix Result = new MMatrix(false, false, len, len);
			for(int i = 0; i < len; i++)
			{
				for(int j = 0; j < len; j++)
				{
					// Entry (i, j) is the derivative of equation i with respect to unknown j,
					// taken on a fresh wrapper of the equation.
					Result[i, j] = TalviMex.Math.Symbolic.Expression.DifferentiateEx(
						new MItem(equations[i]), variables[j], store);
				}
			}

			store.RemoveRange(count, store.Count - count);
			return Result;
		}

		/// <summary>
		/// Solves a system of equations by Newton's method: a vector of equations
		/// for a vector of unknowns.
		/// </summary>
		internal static TNumber NumericSolve(Term[][] args, ref Store store)
		{
			MMatrix equations;
			MItem[] variables;
			bool singleEqu;
			MMatrix jacob = GetJacobMatrix(args, out equations, out variables, out singleEqu, ref store);
			int len = variables.Length;

			// Every unknown starts from 1: at 0 the derivatives of squares and cosines of the
			// unknowns vanish, which leaves the Jacobian singular.
			double[] x = new double[len];
			for(int i = 0; i < len; i++)
			{
				x[i] = 1.0;
			}
			// Convergence threshold: with 4 decimal places, a step is small enough below 1e-4.
			double PrecisionFix = System.Math.Pow(10, -GlobalParams.DecimalPlaces);

			// At most 100 Newton steps are taken; if none converges, CanNotSolve is thrown after
			// the loop.
			for(int k = 0; k < 100; k++)
			{
				// Columns 0..len-1 hold the Jacobian and column len the equations, all at x.
				double[,] a = new double[len, len + 1];
				for(int j = 0; j <= len; j++)
				{
					MMatrix column = new MMatrix(false, false, len, 1);
					for(int i = 0; i < len; i++)
					{
						// Column j of the augmented matrix is Jacobian column j with the current x
						// substituted, or the equations themselves when j equals len.
						column[i, 0] = Subs(new MItem(j < len ? jacob[i, j] : equations[i, 0]),
							variables, x);
					}
					double[] values = ToDoubleArray(column, len, store);
					for(int i = 0; i < len; i++)
					{
						a[i, j] = values[i];
					}
				}

				// Gaussian elimination with partial pivoting gives the step d of J·d = F.
				for(int p = 0; p < len; p++)
				{
					// Partial pivoting: the row with the largest absolute value in column p
					// becomes the pivot row.
					int max = p;
					for(int i = p + 1; i < len; i++)
					{
						if(System.Math.Abs(a[i, p]) > System.Math.Abs(a[max, p]))
						{
							max = i;
						}
					}
					// A zero pivot means the Jacobian at x is singular, so no step can be found.
					if(a[max, p] == 0.0)
					{
						throw new EvaluationException(Errors.CanNotSolve);
					}
					// The swap starts at column p because the entries to the left are already zero
					// in both rows.
					for(int j = p; j <= len; j++)
					{
						double t = a[p, j];
						a[p, j] = a[max, j];
						a[max, j] = t;
					}
					for(int i = p + 1; i < len; i++)
					{
						double m = a[i, p] / a[p, p];
						for(int j = p; j <= len; j++)
						{
							a[i, j] -= m * a[p, j];
						}
					}
				}
				double[] d = new double[len];
				bool done = true;
				// Back substitution. The loop is done only if every |d[i]| is below the threshold;
				// a NaN component fails the comparison and keeps iterating.
				for(int i = len - 1; i >= 0; i--)
				{
					double sum = a[i, len];
					for(int j = i + 1; j < len; j++)
					{
						sum -= a[i, j] * d[j];
					}
					d[i] = sum / a[i, i];
					if(!(System.Math.Abs(d[i]) < PrecisionFix))
					{
						done = false;
					}
				}

				// Newton step: x - J^-1·F.
				x = SubstructDoubleArray(x, d);

				// The roots come back as a column vector in the order of the unknowns.
				if(done)
				{
					// The result is always a column matrix, even when only one equation was given.
					TNumber[,] ret = new TNumber[len, 1];
					for(int i = 0; i < len; i++)
					{
						ret[i, 0] = (TNumber)x[i];
					}
					return (TNumber)(BaseEntry)new TMatrix(ret);
				}
			}
			throw new EvaluationException(Errors.CanNotSolve);
		}
		
		/// <summary>
		/// Calculates a definite integral numerically by Simpson's rule.
		/// </summary>
		internal static TNumber NumericIntegration(Term[] expression, Term[] variable,
			Term[] bottomLimit, Term[] topLimit, Store store)
		{
			// The integration variable must be a single term that is not a number.
			if(variable.Length > 1 ||
				MathMethods.IsNumber(variable[0].Text))
			{
				throw new EvaluationException(Errors.IncompleteExpression); 
			}

			double start = 0.0, end = 0.0;
			try
			{
				bool inf = false;
				// Check extended limits
				try
				{
					// The cast succeeds only if the upper limit evaluates to an infinity. For an
					// ordinary number it throws, and the empty catch falls through to normal limit
					// evaluation.
					int infValue = (int)(((TInfinity)TalviMex.Math.Numeric.Expression.Calculate(
						topLimit, store)).inf);
					if(infValue == (int)InfType.Positive)
					{
						start = TalviMex.Math.Numeric.Expression.Calculate(bottomLimit, 
							store).obj.ToDouble();
						//	If the first parameter is non-null, skip transformations
						if(start == 0.0)
						{
							// Integrate f(x) + f(1/x)/x^2 over [0; 1] instead of f(x) over [0; ∞).
							int len = 0;
							// Occurrences are counted so the new length can be computed. The
							// original n terms are kept as they are. A second copy replaces each
							// occurrence with the three terms "1 x /", adding 2·count terms. Five
							// tail terms follow, so the length is 2(n + count) + 5.
							for(int i = 0; i < expression.Length; i++)
							{
								if(expression[i].Text == variable[0].Text)
								{
									len++;
								}
							}
							len = 2*(expression.Length + len) + 5;

							Term[] newExpr = new Term[len]; 

							for(int i = 0; i < expression.Length; i++)  // Copy common part
							{
								newExpr[i] = new Term(expression[i]);
							}

							int j = expression.Length;
							// The second copy is f(1/x) in postfix. The tail "x 2 ^ / +" divides
							// it by x² and adds it to f(x). Substituting x = 1/t maps [1, ∞) onto
							// (0, 1].
							for(int i = 0; j < newExpr.Length - 5; i++)
							{
								if(expression[i].Text == variable[0].Text &&
									expression[i].Type == variable[0].Type &&
									expression[i].ChildCount == variable[0].ChildCount)
								{
									newExpr[j++] = new Term("1", TermType.Operand, 0);
									newExpr[j++] = new Term(expression[i]);
									newExpr[j++] = new Term("/", TermType.Operator, 2);
								}
								else
								{
									newExpr[j++] = new Term(expression[i]);
								}
							}
							
							newExpr[newExpr.Length - 5] = new Term(variable[0]);
							newExpr[newExpr.Length - 4] = new Term("2", TermType.Operand, 0);
							newExpr[newExpr.Length - 3] = new Term("^", TermType.Operator, 2);
							newExpr[newExpr.Length - 2] = new Term("/", TermType.Operator, 2);
							newExpr[newExpr.Length - 1] = new Term("+", TermType.Operator, 2);
							expression = newExpr;

							// The lower limit is moved just off zero so that 1/x is never
							// evaluated at 0.
							start = 1E-14;
							end = 1.0;
							inf = true;
						}
					}
				}
				catch
				{
				}
				if(!inf)
				{
					start = TalviMex.Math.Numeric.Expression.Calculate(bottomLimit, store).obj.ToDouble();
					end = TalviMex.Math.Numeric.Expression.Calculate(topLimit, store).obj.ToDouble();
				}
				// NaN limits raise a plain exception. This becomes NumberExpected in the generic
				// catch, while EvaluationExceptions pass through unchanged.
				if(double.IsNaN(start) || double.IsNaN(end))
				{
					throw new Exception();
				}
			}
			catch(EvaluationException)
			{
				throw;
			}
			catch
			{
				throw new EvaluationException(Errors.NumberExpected);
			}

			bool invert = false;
			// Reversed limits are integrated in ascending order, and the sign of the result is
			// flipped at the end.
			if(end < start)
			{
				double x = end;
				end = start;
				start = x;
				invert = true; 	// Invert sign afterwords.
			}

			double dn = GlobalParams.IntegralAccuracy;//	Use accuracy

			// Composite Simpson with dn panels of width h. s1 sums the interior nodes start + i·h,
			// and s2 sums the panel midpoints start + (i − ½)h. For dn = 2 on [0, 1], h = 0.5, s1
			// uses 0.5 and s2 uses 0.25 and 0.75.
			double h = (end - start) / dn;
			double xm = start - h/2.0;
			TNumber s1 = (TNumber)0.0, s2 = (TNumber)0.0;

			for(int i=1; i<dn; i++)
			{
				s1 += P2F(expression, variable[0], start + i * h, store);
			}
			for(int i=1; i<=dn; i++)
			{
				s2 += P2F(expression, variable[0], xm + i * h, store);
			}

			// h/3·((f(a) + f(b))/2 + s1 + 2·s2) equals h/6·(f(a) + f(b) + 2·s1 + 4·s2), the
			// Simpson weights summed over all panels.
			return (TNumber)((invert)?-1.0:1.0)*
				((TNumber)(h/3.0)*((P2F(expression, variable[0], start, store) +
				P2F(expression, variable[0], end, store)) / (TNumber)2.0
				+ s1 + (TNumber)2.0 * s2));
		}

		/// <summary>
		/// Solves equations.
		/// </summary>
		internal static TNumber NumericSolve(Term[] expression, 
			Term[] variable, Store store)
		{
			// With no interval given, the scan uses the global bounds.
			int startBound = GlobalParams.SolveFromPoint;
			int endBound = GlobalParams.SolveToPoint;
			return NumericSolve(expression, variable, startBound, endBound, store);
		}

		/// <summary>
		/// Solves equations.
		/// </summary>
		internal static TNumber NumericSolve(Term[] expression, Term[] variable,
			Term[] leftLimit, Term[] rightLimit, Store store)
		{
			double start = TalviMex.Math.Numeric.Expression.Calculate(leftLimit, store).obj.ToDouble();
			double end = TalviMex.Math.Numeric.Expression.Calculate(rightLimit, store).obj.ToDouble();
			return NumericSolve(expression, variable, start, end, store);
		}

		private static TNumber NumericSolve(Term[] expression, Term[] variable,
			double start, double end, Store store)
		{
			if(variable.Length > 1 || MathMethods.IsNumber(variable[0].Text))
			{
				throw new EvaluationException(Errors.SimpleVarExpected);
			}

			// The product makes dn 200 for any interval, so 201 evenly spaced samples are taken.
			// For [−10, 10] the spacing is 0.1.
			double precision = 200.0 / (end - start);
			double dn = (end - start) * precision;

			int i, j, k;
			bool cur = false, prev = false;
			Term v = variable[0];
			List<double> ret = new List<double>();
			double val;
			bool minus = false;
			// The last postfix term is the top-level operator. Only ≡ or a plain expression is
			// accepted, and ≡ is turned into minus in a copy so expression stays intact.
			string s = expression[expression.Length - 1].Text;
			if(s == "<" || s == ">" || s == "≤" || s == "≥" || s == "≠")
			{
				throw new EvaluationException(Errors.EqualityExpected);
			}
			Term[] exp = expression;
			if(s == "≡")
			{
				// It's a trick for a case, if "a ≡ b" was introduced.
				// It replaced with "a - b".
				exp = new Term[expression.Length];
				for(i = 0; i < exp.Length; i++)
				{
					exp[i] = new Term(expression[i]);
				}
				exp[exp.Length - 1].Text = "-";
			}
			double PrecisionFix = System.Math.Pow(10, -GlobalParams.DecimalPlaces);

			for(i = 0; i <= System.Math.Round(dn); i++)
			{
				try
				{
					// Rounding to 14 places removes tiny binary residues, so a grid point meant to
					// be 0 can hit the exact-zero branch.
					double x = System.Math.Round(start + i / precision, 14);
					val = P2F(exp, v, x, store).obj.ToDouble();
					cur = val >= 0;
					// After an exact zero has been recorded, the next sample skips the sign-change
					// test. A zero counts as non-negative, so a following negative value would
					// otherwise be reported as a second crossing.
					if(!minus)
					{
						if(val == 0.0)
						{
							ret.Add(x);
							minus = true;	// Skip the next check
							continue;
						}
						if(i > 0)
						{
							// A sign change lies between the previous sample and this one.
							if((cur && !prev) || (!cur && prev != false))
							{
								// Secant iterations keep the current sample fixed and move d. For
								// x² − 2 with samples 1.4 and 1.5, the first step gives d ≈
								// 1.4138. The loop stops after 100 steps, on NaN, or when d
								// changes by less than the threshold.
								double value = x;
								double d = value - 1.0/precision;
								double dprev = 0;

								for(j = 0; j < 100; j++)
								{
									dprev = d;
									double vx = P2F(exp, v, d, store).obj.ToDouble();
									d -= (value-d)*vx/(P2F(exp, v, value, store).obj.ToDouble()-vx);
									if(double.IsNaN(d) || System.Math.Abs(d - dprev) < PrecisionFix)
									{
										break;
									}
								}
								// NaN, or a d that never moved, means the secant found nothing;
								// the sample is skipped, and prev still takes its sign.
								if(double.IsNaN(d) || d == value - 1.0/precision)
								{
									prev = cur;
									continue;
								}
								// A root already in the list (exact equality) or outside [start,
								// end] is not added.
								bool add = true;
								for(j = 0, k = ret.Count; j < k; j++)
								{
									if(ret[j] == d)
									{
										add = false;
										break;
									}
								}
								if(add)
								{
									if(d >= start && d <= end)
									{
										ret.Add(d);
									}
								}
							}
						}
					}
					minus = false;
					prev = cur;
				}
				catch(Exception e)
				{
					// Exceptions that carry an inner exception are rethrown. Any other failure at
					// a sample skips it; cur then still holds the last sign that was computed.
					if(e.InnerException != null)
					{
				 		throw e;
					}
					prev = cur;
				}
			}

			// No root is an error, one root is returned as a scalar, and several come back as a
			// column in the order they were found.
			if(ret.Count == 0)
			{
				throw new EvaluationException(Errors.InvalidCalculation);
			}
			if(ret.Count == 1)
			{
				return (TNumber)ret[0];
			}

			TNumber[,] ret1 = new TNumber[ret.Count, 1];
			for(i = 0, k = ret.Count; i < k; i++)
			{
				ret1[i, 0] = (TNumber)ret[i];
			}
			return (TNumber)(BaseEntry)new TMatrix(ret1);
		}

		internal static Term[] IfFunction(Term[] condition, Term[] trueResult,
			Term[] falseResult, Store store)
		{
			// The condition must evaluate to exactly 0 or 1. The chosen branch is returned
			// unevaluated.
			TNumber result = TalviMex.Math.Numeric.Expression.Calculate(condition, store);
			if(result == (TNumber)0.0) 
			{
				return falseResult;
			}
			if(result == (TNumber)1.0) 
			{
				return trueResult;
			}
			throw new EvaluationException(Errors.NotMatrix);
		}

		/// <summary>
		/// Calculates the gamma function by Stirling's series.
		/// </summary>
		internal static TNumber GammaFunction(Term[] value, Store store)
		{
			TNumber z = TalviMex.Math.Numeric.Expression.Calculate(value, store);
			// Only a positive real part is accepted.
			if (!(z.Re() > 0.0))
			{
				throw new EvaluationException(Errors.GammaOutOfBounds);
			}
			TNumber z0 = z;
			// Extend calculation area, using the next functional equation
			// Γ(z) = Γ(z+n)/z(z+1)...(z+n-1)
			if (z0.Re() < 12.0)
			{
				// Shifts z so that its real part is at least 12, where the short Stirling series
				// is accurate. For z = 3.5 the shift is 9, giving 12.5.
				z0 += 12.0 - z0.Re().Trunc();
			}
			// ln Γ(z0) ≈ ln √(2π) + (z0 − ½) ln z0 − z0 + 1/(12·z0).
			TNumber Result = Math.Log(Math.Pow(2.0*Math.PI, 0.5)) +
				(z0 - 0.5)*z0.Ln() - z0 + 1.0/(12.0*z0);
			// Subtracts ln z, ln(z+1), … up to the shifted value, which is the log form of the
			// functional equation above. For 3.5 these are nine terms, 3.5 through 11.5, before e
			// is raised to the result.
			for (; z.Re() < 12.0; z += 1.0)
			{
				Result -= z.Ln();
			}
			return (TNumber)(BaseEntry)(new TDouble(Math.E)).Pow(Result.obj);
		}

		/// <summary>
		/// Creates set of all posible values from left to right (not includes next).
		/// </summary>
		internal static Term[] Range(Term[] left, Term[] right, Term[] next, Store store)
		{
			TNumber start = TalviMex.Math.Numeric.Expression.Calculate(left, store);
			TNumber end = TalviMex.Math.Numeric.Expression.Calculate(right, store);

			if(double.IsNaN(start.obj.ToDouble()) || double.IsNaN(end.obj.ToDouble()))
			{
				throw new EvaluationException(Errors.NumListExpected);
			}
			
			// Without next the step is ±1 toward end; otherwise it is next − start.
			TNumber step = (next == null) ? (TNumber)((start < end) ? 1 : -1) :
				TalviMex.Math.Numeric.Expression.Calculate(next, store) - start;
			// The step must point from start toward end, unless the two ends are equal.
			if(!((TNumber)0.0 < step && start < end) &&
				!((TNumber)0.0 > step && start > end) && 
				!(start == end))
			{
				throw new EvaluationException(Errors.NotMatrix);
			}

			// The size is the whole number of steps plus one. For start 1, next 1.5 and end 3, the
			// step is 0.5 and the values are 1, 1.5, 2, 2.5, 3.
			int rangeSize = (int)System.Math.Abs(((end - start)/step).obj.ToDouble()) + 1;
			List<Term> result = new List<Term>();

			for(int i = 0; i < rangeSize; i++)
			{
				result.AddRange(start.obj.ToTerms());
				start += step;
			}
			// Closes the list as a postfix column matrix: size, 1, then Mat with size + 2
			// children.
			result.AddRange(new Term[] {new Term(rangeSize.ToString(),
				TermType.Operand, 0), new Term("1", TermType.Operand, 0),
				new Term(Functions.Mat, TermType.Function, rangeSize+2)});
			return result.ToArray();
		}

		/// <summary>
		/// Differentiates function with respect to the variable 
		/// with may be nested with power.
		/// </summary>
		internal static Term[] Differentiate(Term[][] args, Store store)
		{
			MItem variable = Converter.ToMItem(args[1]);
			// The variable must be a name, or an El term with two children whose first child is a
			// name.
			if(variable.Type != TermType.Operand || MathMethods.IsNumber(variable.Text))
			{
				if(!(variable.Type == TermType.Function && variable.Text == Functions.El
					&& variable.Items.Length == 2 && variable[0].Type == TermType.Operand &&
					!MathMethods.IsNumber(variable[0].Text)))
				{
					throw new EvaluationException(Errors.SimpleVarExpected);
				}
			}

			int power = 1;
			// An optional third argument gives the order, which must be a whole number ≥ 0. Order
			// 0 returns the expression converted but not differentiated.
			if(args.Length == 3)
			{
				double p = TalviMex.Math.Numeric.Expression.Calculate(args[2], store).obj.ToDouble();
				if(p < 0 || p != (int)p)
				{
					throw new EvaluationException(Errors.NaturalNumberExpected);
				}
				power = (int)p;
			}
			MItem toDiff = Converter.ToMItem(args[0]);

			while(power-- > 0)
			{
				toDiff = TalviMex.Math.Symbolic.Expression.DifferentiateEx(toDiff, variable, store);
			}

			return (toDiff.ToTerms());
		}

		/// <summary>
		/// Joins the elements of a matrix with the given operator.
		/// </summary>
		internal static Term[] ForIterationFunc(Term[] body, Term funcOperator,
			ref Store store)
		{
			// body must end in a Mat term that has at least one element, that is, a child count of
			// at least 3.
			if(body[body.Length - 1].Text != Functions.Mat ||
				body[body.Length - 1].Type != TermType.Function ||
				body[body.Length - 1].ChildCount < 3)
			{
				throw new EvaluationException(Errors.NotMatrix);
			}

			// Elements = ChildCount − 2 and operators = elements − 1. The size terms and the Mat
			// term are dropped.
			Term[] ret = new Term[body.Length -3 // cols rows mat
				+ body[body.Length - 1].ChildCount-4 + 1];

			for(int i = body.Length - 3 - 1; i >= 0; i--)
			{
				ret[i] = body[i];
			}

			// Appending n − 1 copies of the operator gives the postfix chain e1 … en op … op. For
			// [a; b; c] with +, this is a b c + +.
			for(int i = body.Length - 3; i < ret.Length; i++)
			{
				ret[i] = new Term(funcOperator);
			}

			return ret;
		}

		internal static Term[] ForIterationFunc(Term[] body, Term[] variable,
			Term[] bottomLimit, Term[] topLimit, Term funcOperator, ref Store store)
		{
			if(variable.Length > 1)
			{
				throw new EvaluationException(Errors.NotMatrix);
			}

			double lb = TalviMex.Math.Numeric.Expression.Calculate(bottomLimit, store).obj.ToDouble();
			double ub = TalviMex.Math.Numeric.Expression.Calculate(topLimit, store).obj.ToDouble();
			// Both limits must be whole numbers; reversed limits are swapped.
			if(ub != (int)ub || lb != (int)lb)
			{
				throw new EvaluationException(Errors.WholeNumberExpected);
			}
			if(ub < lb)
			{
				double tmp = lb;
				lb = ub;
				ub = tmp;
			}

			Term[][] lista = new Term[(int)ub-(int)lb+1][];
			for(int i = 0, j = (int)lb; i < lista.Length; i++, j++)
			{
				lista[i] = new Term[] {new Term(j.ToString(),
					TermType.Operand, 0)};
			}

			List<Term> res = new List<Term>();

			// The loop variable is defined with an empty body and updated in place for each
			// integer value.
			int pos = store.AppendDefinition(variable[0].Text, null, new Term[0]);
			for(int i = 0; i < lista.Length; i++)
			{
				store.UpdateAt(pos, lista[i]);
				res.AddRange(Decision.Preprocessing(body, ref store));
				// The operator follows every body after the first, folding left. For 1..3 with +,
				// this gives b(1) b(2) + b(3) +.
				if(i > 0)
				{
					res.Add(funcOperator);
				}
			}
			store.RemoveAt(pos);
			return res.ToArray();
		}

		/// <summary>
		/// Runs the body once for each value of the range vector.
		/// </summary>
		internal static void ForIteration(Term[] c0, Term[] c1, Term[] c2, ref Store store)
		{
			if(c0.Length > 1)
			{
				throw new EvaluationException(Errors.NotMatrix);
			}
			Term[][] lista;
			int count;
			// c1 is one value or a matrix. For a matrix, the two size pieces returned by Split are
			// excluded from the count.
			if(c1[c1.Length - 1].Type != TermType.Function || 
				c1[c1.Length - 1].Text != Functions.Mat)
			{
				lista = new Term[][] {c1};
				count = lista.Length;
			}
			else
			{
				lista = TalviMex.Manager.Expression.Split(c1, c1.Length - 1);
				count =lista.Length - 2;
			}
			int pos = store.AddDefinition(c0[0].Text, null, new Term[0]);
			for(int i = 0;i < count; i++)
			{
				store.UpdateAt(pos, lista[i]);
				try
				{
					Decision.Preprocessing(c2, ref store);
				}
				catch(Decision.RuleException e)
				{
					if(e.Message == "break")
					{
						break;
					}
					else if(e.Message == "continue")
					{
						continue;
					}
				}
			}
		}

		internal static void ForIteration(Term[] c0, Term[] c1,
			Term[] c2, Term[] c3, ref Store store)
		{
			Term v = new Term(c0[0]);
			try
			{
				// The first term (the variable) becomes 0 and the last operator becomes +. c0,
				// which must end in an operator, then evaluates to 0 + the initial value; for
				// example "i 1 op" becomes "0 1 +". c0 is changed in place.
				c0[0] = new Term("0", TermType.Operand, 0);
				c0[c0.Length - 1] = new Term("+", TermType.Operator, 2);
				TNumber from = Decision.NumericCalculation(c0, ref store);
				store.AddDefinition(v.Text, from.obj.ToTerms(), new Term[0]);
			}
			catch
			{
				throw new EvaluationException(Errors.WholeNumberExpected);
			}

			while(true)
			{
				bool endIt = false; ;
				// The condition continues the loop only when it evaluates to 1. If numeric
				// evaluation throws, the symbolic result must be the single operand "1".
				try
				{
					endIt = Decision.NumericCalculation(c1, ref store) == 
						(TNumber)1.0;
				}
				catch
				{
					Term[] prog = Decision.SymbolicCalculation(c1, ref store);
					endIt = (prog.Length == 1 && prog[0].Type == TermType.Operand &&
						prog[0].Text == "1");
				}
				if(!endIt)
				{
					break;
				}
				try
				{
					// Body c3 runs before step c2. Only a "break" rule skips the step; other rule
					// exceptions fall through to it.
					Decision.Preprocessing(c3, ref store);
				}
				catch(Decision.RuleException e)
				{
					if(e.Message == "break")
					{
						break;
					}
				}
				Decision.Preprocessing(c2, ref store);
			}
		}

		/// <summary>
		/// Runs the body while the condition evaluates to 1.
		/// </summary>
		internal static void WhileIteration(Term[] c0, Term[] c1, ref Store store)
		{
			while(true)
			{
				bool endIt = false; ;
				// Same condition test as in the counted loop: numeric 1, or a symbolic result of
				// exactly "1".
				try
				{
					endIt = Decision.NumericCalculation(c0, ref store) == 
						(TNumber)1.0;
				}
				catch
				{
					Term[] prog = Decision.SymbolicCalculation(c0, ref store);
					endIt = (prog.Length == 1 && prog[0].Type == TermType.Operand &&
						prog[0].Text == "1");
				}
				if(!endIt)
				{
					break;
				}
				try
				{
					Decision.Preprocessing(c1, ref store);
				}
				catch(Decision.RuleException e)
				{
					if(e.Message == "break")
					{
						break;
					}
					else if(e.Message == "continue")
					{
						continue;
					}
				}
			}
		}

	}
}
