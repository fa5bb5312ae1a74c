/*
 * Simplifies and factors symbolic MItem expression trees. It factors a sum of two equal powers,
 * folds the numeric factors of a product into one reduced fraction, pulls factors shared by every
 * term out of a sum, and merges powers of equal bases in a product. NumberSimplifier and
 * FactorEqual both reduce number pairs through FractionReduction. Factorization uses FactorEqual
 * to match factors term by term, divides the matches out and passes the product to
 * Expression.Simplify. Sign and reciprocal are carried by each item's Negative and Inverse flags
 * rather than by separate nodes, so several methods toggle those flags on the child items they put
 * into a result.
 */
using System;
using System.Collections.Generic;
using TalviMex.Manager;
using TalviMex.Math.Symbolic;

namespace TalviMex.Math.Symbolic
{
	internal class MMath
	{
		/// <summary>
		/// Factors c1 + c2 only when both are powers with the same numeric exponent of at least 2;
		/// in every other case it returns their plain sum.
		/// </summary>
		public static MItem Factor(MItem c1, MItem c2)
		{
			MItem m;

			if ((c1.Text == "^") && (c2.Text == "^") && (c1[1] == c2[1]) && (c1[1].IsDouble()) && (c1[1].GetItemWithOptions(true, false).ToDouble() >= 2))
			{
				MItem left;
				MItem right;
				Boolean d;
				// A Negative flag on exactly one term makes the pair a difference (d is true),
				// with the positive term kept as left. If neither or both are negative, the pair
				// is treated as a sum.
				if ((!c1.Negative) && (c2.Negative))
				{
					left = c1[0];
					right = c2[0];
					d = true;
				}
				else if ((c1.Negative) && (!c2.Negative))
				{
					right = (c1[0]);
					left = (c2[0]);
					d = true;
				}
				else
				{
					left = c1[0];
					right = c2[0];
					d = false;
				}
				// The exponent is truncated to an integer, so the cases below test only its
				// integer part.
				Int32 max = (Int32)c1[1].ToDouble();
				// A difference with an even exponent uses the difference of squares: x^4 - y^4
				// gives di = 2 and (x^2 - y^2)(x^2 + y^2).
				if ((max % 2 == 0) && (d != false))
				{
					Int32 di = max / 2;

					left ^= di;
					right ^= di;

					m = (left - right) * (left + right);
				}
				else if (max % 3 == 0)
				{
					// For exponents divisible by 3, the sum or difference of cubes applies. For
					// example, x^6 + y^6 gives di = 2 and (x^2 + y^2)(x^4 - x^2y^2 + y^4).
					Int32 di = max / 3;

					left ^= di;
					right ^= di;

					if (d)
					{
						m = (left - right) * ((left ^ Constants.Two) + (left * right) + (right ^ Constants.Two));
					}
					else
					{
						m = (left + right) * ((left ^ Constants.Two) - (left * right) + (right ^ Constants.Two));
						// When both inputs were negative, the factored sum is negated to restore
						// the overall sign.
						if (c1.Negative) m = -m;
					}
				}
				else if (max % 2 != 0)
				{
					// For odd exponents, mi collects the second factor. For x^5 - y^5 its terms
					// are x^4, x^3y, x^2y^2, xy^3 and y^4.
					MItem mi = MItem.Create(new MItem[0],
					                        "+", TermType.FunctionOrOperator,
					                        TermOrigin.Automatic, false, false);
					Boolean num = d;
					for (Int32 num2 = 1; num2 < max + 1; num2++)
					{
						mi.Items = MItem.ItemsAddRange(mi.Items, new[] { (left ^ (max - num2)) * (right ^ ((Double)num2 - Constants.One)) });

						// For a sum the term signs alternate starting from positive, giving x^4 -
						// x^3y + ... for x^5 + y^5.
						if (!d)
						{
							mi[num2 - 1].Negative = num;
							num = !num;
						}

					}

					m = (((!d) ? (left + right) : (left - right)) * mi);
					if (!d && c1.Negative) m = -m;
				}
				else
				{
					// This branch is reached for a sum with an even exponent that is not a
					// multiple of 3, such as x^4 + y^4, which is left unfactored.
					m = MItem.Create(new[] {c1, c2}, "+",
					                 TermType.FunctionOrOperator,
					                 TermOrigin.Automatic, false, false);
				}
			}
			else
			{
				m = MItem.Create(new [] {c1, c2}, "+", TermType.FunctionOrOperator,  TermOrigin.Automatic, false, false);
			}
			return m;
		}


		/// <summary>
		/// Products only: the numeric factors of the numerator and denominator are multiplied into
		/// one reduced fraction that is placed ahead of the symbolic factors. Any other item is
		/// returned as is.
		/// </summary>
		public static MItem NumberSimplifier(MItem item)
		{
			if (item.Type == TermType.FunctionOrOperator && item.Text == "*")
			{
				List<MItem> numeratorList = item.GetNumeratorList();
				List<MItem> denumeratorList = item.GetDenumeratorList();
				double num = 1;

				double den = 1;
				double value;

				// The loop walks backwards so that RemoveAt does not shift entries not yet
				// visited. A factor whose product would overflow to infinity stays in the list
				// unmerged.
				for (var i = numeratorList.Count - 1; i >= 0; i--)
				{
					if (numeratorList[i].IsDouble() == true)
					{
						value = numeratorList[i].ToDouble();
						if (double.IsInfinity(num * value) == false)
						{
							num *= value;
							numeratorList.RemoveAt(i);
						}
					}
				}
				for (var i = denumeratorList.Count - 1; i >= 0; i--)
				{
					if (denumeratorList[i].IsDouble() == true)
					{
						value = denumeratorList[i].ToDouble();
						if (double.IsInfinity(den * value) == false)
						{
							den *= value;
							denumeratorList.RemoveAt(i);
						}
					}
				}

				FractionReduction(ref num, ref den);

				MItem result;
				if (numeratorList.Count > 0 || denumeratorList.Count > 0)
				{
					// A numeric slot is reserved only for a value that differs from 1. For
					// example, 6*x/4 reduces to 3/2 and builds [3, 2 (Inverse), x].
					var n = (num == 1) ? 0 : 1;
					var d = (den == 1) ? 0 : 1;
					var list = new List<MItem>(new MItem[n + d + numeratorList.Count + denumeratorList.Count]);
					var j = 0;

					// ReSharper disable CompareOfFloatsByEqualityOperator
					if (num != 1)
						list[j++] = new MItem(MathMethods.LongNumberSystem(num));
					// ReSharper restore CompareOfFloatsByEqualityOperator

					if (den != 1)
					{
						MItem mi = new MItem(MathMethods.LongNumberSystem(den));
						mi.Inverse = !mi.Inverse;
						list[j++] = mi;
					}

					for (var i = 0; i < numeratorList.Count; i++)
						list[j++] = numeratorList[i];

					for (var i = 0; i < denumeratorList.Count; i++)
					{
						// Denominator factors go back into a flat product, so each one is marked
						// by toggling its Inverse flag.
						denumeratorList[i].Inverse = !denumeratorList[i].Inverse;
						list[j++] = denumeratorList[i];
					}

					if (list.Count == 1)
					{
						result = list[0];
					}
					else
					{
						result = new MItem(new MItem[0], 
						                   "*", TermType.FunctionOrOperator, 
						                   TermOrigin.Automatic, false, false);
						result.Items = list.ToArray();
					}
				}
				else if (den == 1)
				{
					// Every factor was numeric, so the result is either a single number or num
					// times the inverted den.
					result = new MItem(MathMethods.LongNumberSystem(num));
				}
				else
				{
					MItem n = new MItem(MathMethods.LongNumberSystem(num));
					MItem d = new MItem(MathMethods.LongNumberSystem(den));
					d.Inverse = !d.Inverse;
					result = new MItem(new MItem[0], "*",
					                   TermType.FunctionOrOperator, 
					                   TermOrigin.Automatic, false, false);
					result.Items = new [] {n, d};
				}

				// The product's own sign is carried over to the result.
				if (item.Negative)
					result.Negative = !result.Negative;

				return result;
			}
			else
			{
				return item;
			}
		}

		/// <summary>
		/// Returns the common part of two factors, or null if there is none. For the same base it
		/// returns the power with the smaller numeric exponent (x^2 and x^5 give x^2), and it
		/// returns c1 if an exponent is not numeric.
		/// </summary>
		private static MItem FactorEqual(MItem c1, MItem c2)
		{
			MItem left, left_exp;
			if (c1.Text == "^")
			{
				left = c1[0];
				left_exp = c1[1];
			}
			else
			{
				left = c1;
				left_exp = Constants.One;
			}

			MItem right, right_exp;
			if (c2.Text == "^")
			{
				right = c2[0];
				right_exp = c2[1];
			}
			else
			{
				right = c2;
				right_exp = Constants.One;
			}

			if (left == right)
			{
				if (left_exp.IsDouble() && right_exp.IsDouble())
				{
					if (left_exp.ToDouble() <= right_exp.ToDouble())
						return c1;
					else
						return c2;
				}
				else
				{
					return c1;
				}
			}
			else
			{
				// For two plain numbers it returns their greatest common divisor when that is not
				// 1. For 6 and 4, the ratio reduces to 3/2, so val = 6 / 3 = 2.
				if (left.IsDouble() && right.IsDouble() && left_exp == Constants.One && left_exp == right_exp && right != Constants.Zero)
				{
					double num = left.ToDouble();
					double den = right.ToDouble();
					double val = num;
					FractionReduction(ref num, ref den);
					val = val / num;
					if (val != 1)
					{
						return (MItem)val;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Works only on sums. It first cancels pairs of opposite terms, then looks for factors
		/// common to every remaining term and pulls them out.
		/// </summary>
		public static MItem Factorization(MItem value)
		{
			if (value.Text == "+")
			{
				var flags = new bool[value.Items.Length];
				var opposed = 0;

				//Determinate if there are related opposed items
				int i, j;
				for (i = 0; i < value.Items.Length; i++)
				{
					for (j = 0; j < value.Items.Length; j++)
					{
						// A term is paired with at most one opposite, so x + (-x) + x leaves one
						// x.
						if (i != j && !flags[i] && !flags[j] && value[i].MathEqual(-(value[j])))
						{
							flags[i] = flags[j] = true;
						}
					}

					// opposed counts positive terms minus negative ones. When the negatives are
					// the majority, the signs of the remaining terms and of the sum are flipped,
					// so -a - b becomes -(a + b).
					opposed += !value[i].Negative ? 1 : -1;
				}

				var list = new List<MItem>(value.Items.Length);

				for (i = 0, j = 0; i < value.Items.Length; i++)
				{
					if (flags[i] == false)
					{
						list.Add(value[i]);
						list[j].Negative = opposed < 0 ? !list[j].Negative : list[j].Negative;
						j++;
					}
				}

				MItem result;
				if (list.Count == 0)
				{
					// Every term cancelled against an opposite.
					result = Constants.Zero;
				}
				else if (list.Count == 1)
				{
					// A single survivor is rebuilt so that its sign combines the sum's sign with
					// its own.
					result = new MItem(new MItem[0], 
					                   list[0].Text, list[0].Type,
					                   list[0].Origin, ((opposed < 0) ? !value.Negative : value.Negative) ? !list[0].Negative : list[0].Negative, list[0].Inverse);

					result.Items = list[0].Items;
				}
				else
				{
					result = MItem.Create(new MItem[0], 
					                      "+", TermType.FunctionOrOperator, 
					                      TermOrigin.Automatic, (opposed < 0) ? !value.Negative : value.Negative, value.Inverse);

					result.Items = list.ToArray();

					var alist = new List<MItem>();
					//Alist: Almacena Items Relacionados
					var lalist1 = new List<List<int[]>>();
					var lalist2 = new List<List<int[]>>();

					// The candidates are the factors of the first term, or the whole term if it is
					// not a product.
					if (result[0].Text == "*")
					{
						for (i = 0; i < result[0].Items.Length; i++)
						{
							alist.Add(result[0][i].GetItemWithOptions(true, false));
							lalist2.Add(new List<int[]> {new[] {0, i}});
						}
					}
					else
					{
						alist.Add(result[0].GetItemWithOptions(true, false));
						lalist2.Add(new List<int[]> {new[] {0}});
					}

					// Each later term narrows the candidates. A candidate survives only by
					// matching, through FactorEqual, some factor of that term, and it is replaced
					// by the common part. For 6x + 4x^2, the candidates [6, x] become [2, x].
					for (i = 1; i < result.Items.Length; i++)
					{
						var temp = new List<MItem>();
						lalist1 = new List<List<int[]>>();

						if (result[i].Text == "*")
						{
							for (j = 0; j < alist.Count; j++)
							{
								for (var k = 0; k < result[i].Items.Length; k++)
								{
									var z = FactorEqual(result[i][k].GetItemWithOptions(true, false), alist[j]);

									if (z != null)
									{
										temp.Add(z);
										lalist1.Add(new List<int[]>(lalist2[j]) {new[] {i, k}});

										break;
									}
								}
							}
						}
						else
						{
							// A term that is not a product may match more than one candidate,
							// because this loop has no break.
							for (j = 0; j < alist.Count; j++)
							{
								var z = FactorEqual(result[i].GetItemWithOptions(true, false), alist[j]);

								if (z != null)
								{
									temp.Add(z);
									lalist1.Add(new List<int[]>(lalist2[j]) {new[] {i}});
								}
							}
						}

						alist = temp;
						lalist2 = lalist1;

						if (alist.Count == 0)
							break;
					}

					// Each recorded position is divided by its candidate before the product of the
					// factor and the reduced sum is simplified: 6x + 4x^2 becomes 2x(3 + 2x).
					if (alist.Count > 0)
					{
						// Factor
						var factor = alist[0];
						for (j = 1; j < alist.Count; j++)
							factor *= alist[j];

						// Aplicar factorizacion
						for (j = 0; j < alist.Count; j++)
						{
							// lalist2 records, for each common factor, every spot {term} or
							// {term, factor} where it was found, so that spot is divided by it
							// before the product is simplified.
							foreach (var p in lalist2[j])
							{
								if (p.Length == 1)
									result[p[0]] = result[p[0]] / alist[j];

								if (p.Length == 2)
									result[p[0]][p[1]] = result[p[0]][p[1]] / alist[j];
							}
						}
						result = Expression.Simplify(factor * result, new ActionContext());
					}
				}
				return result;
			}
			else
			{
				return value;
			}
		}

		/// <summary>
		/// Merges factors of a product that share a base by adding their exponents. For example,
		/// x^2 * (1/x) gives base x with exponent 2 + (-1).
		/// </summary>
		public static MItem PowerSimp(MItem item)
		{
			if (item.Text != "*")
				return item;

			Boolean hasChanges = false;
			MItem baseItem;
			MItem exp;
			var a = new List<MItem[]>(item.Items.Length);
			Boolean flag;
			Boolean negative = false;

			foreach (MItem mi in item.Items)
			{
				if (mi.Text == "^")
				{
					if (mi[0].Inverse)
					{
						baseItem = mi[0].GetItemWithOptions(false, true);
					}
					else
					{
						baseItem = mi[0];
					}

					exp = mi[1];

					if (mi.Negative)
					{
						negative = !negative;
					}

					// An inverted base or an inverted power each negate the exponent, so two
					// inversions cancel out.
					if (mi[0].Inverse ^ mi.Inverse)
					{
						exp = -exp;
					}
				}
				else
				{
					if (mi.Inverse)
					{
						baseItem = mi.GetItemWithOptions(false, true);
					}
					else
					{
						baseItem = mi;
					}

					exp = Constants.One;

					if (mi.Inverse)
					{
						exp = -exp;
					}
				}

				flag = false;
				foreach (MItem[] mi1 in a)
				{
					if (mi1[0].MathEqual(baseItem))
					{
						mi1[1] = mi1[1] + exp;
						flag = true;
						break;
					}
				}
				if (!flag)
				{
					a.Add((new[] {baseItem, exp}));
				}
				else
				{
					if (!hasChanges)
						hasChanges = true;
				}
			}

			// If no base repeated, the original item is returned unchanged.
			if (!hasChanges)
				return item;

			var list = new List<MItem>(a.Count);
			foreach (MItem[] mi in a)
			{
				// Bases whose exponents add up to zero drop out. If none remain, the result is 1,
				// carrying the product's sign and inversion.
				if (mi[1].MathEqual(Constants.Zero))
					continue;

				list.Add(mi[0] ^ mi[1]);
			}

			MItem result;
			if (list.Count == 0)
			{
				result = Constants.One;
				if (item.Negative)
					result = -result;

				if (item.Inverse)
					result = Constants.One / result;
			}
			else if (list.Count == 1)
			{
				result = list[0];
				if (item.Negative)
					result = -result;

				if (item.Inverse)
					result = Constants.One / result;
			}
			else
			{
				result = new MItem(new MItem[0], 
				                   item.Text, item.Type, item.Origin,
				                   item.Negative, item.Inverse);
				result.Items = list.ToArray();
			}

			// This applies the signs taken from power factors, which the step that rebuilds the
			// power does not keep.
			if (negative)
				result = -result;

			return result;
		}

		/// <summary>
		/// Reduces num/den in place. It throws on a zero denominator, and a zero numerator sets den
		/// to 1. Otherwise the sign is moved onto num.
		/// </summary>
		public static void FractionReduction(ref double num, ref double den)
		{
			if (den == 0)
			{
				throw new EvaluationException(Errors.DivisionBy0);
			}

			if (num == 0)
			{
				den = 1;
			}
			else
			{
				if (den < 0)
				{
					num = -num;
					den = -den;
				}

				// Euclid's algorithm runs on the absolute values. When it stops, one of them is
				// zero, so their sum is the gcd. For 6/4 the steps are 6 % 4 = 2, then 4 % 2 = 0,
				// giving gcd 2 and 3/2.
				if (den != 1 && num != 1)
				{
					var inum = System.Math.Abs(num);
					var iden = System.Math.Abs(den);

					while (inum != 0 && iden != 0)
					{
						if (inum > iden)
						{
							inum = inum % iden;
						}
						else
						{
							iden = iden % inum;
						}
					}

					num = num / (inum + iden);
					den = den / (inum + iden);
				}
			}
		}
	}
}
