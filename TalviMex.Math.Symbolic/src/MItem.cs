/*
 * Builds and manipulates symbolic expression trees. Each node holds a text, a kind, an origin,
 * sign and inversion flags, and an array of child nodes. Parsed strings and doubles become nodes
 * through the constructors. The overloaded +, -, *, / and ^ operators combine nodes, folding
 * numbers and simplifying common shapes before handing off to ItemHelper's shortening routines.
 * Matrices are dispatched to MMatrix. Equality compares structure, and MathEqual also treats the
 * children of Operations[12] and Operations[6] nodes as unordered. SubToString walks the tree back
 * into text, choosing visible or invisible brackets from operator priorities, and ToTerms reparses
 * that text.
 */
using System;
using System.Collections.Generic;
using TalviMex.Manager;

namespace TalviMex.Math.Symbolic
{
	/// <summary>
	/// MItem class
	/// </summary>
	public class MItem
	{
		/// <summary>
		/// Deep copy: delegates to the field-wise constructor, which clones every child instead of
		/// sharing the source's array.
		/// </summary>
		public MItem(MItem value):this(value.Items, value.Text, value.Type, value.Origin, value.Negative, value.Inverse) { }

		/// <summary>
		/// Copies the children one by one, so later edits to this node's Items do not reach the
		/// source tree; the scalar fields are taken as given.
		/// </summary>
		public MItem(MItem[] items, string text, TermType type, TermOrigin origin, bool negative, bool inverse)
		{
			Items = new MItem[items.Length];
			for (int i = 0; i < items.Length; i++)
			{
				// A null child slot is left null in the copy rather than failing.
				if (items[i] != null)
				{
					// Children that are MMatrix are cloned through MMatrix's own copy constructor,
					// so the copy keeps the derived type.
					if (items[i] is MMatrix)
                    {
						Items[i] = new MMatrix(items[i]);
					}
					else
					{

						Items[i] = new MItem(items[i]);
					}
				}
			}
			
			Type = type;
			Negative = negative;
			Inverse = inverse;
			Origin = origin;
			Text = text;

		}

		/// <summary>
		/// Parses a single token into a leaf, with no children. An empty string, or one holding
		/// only the sign character, fails at text[0] with an index exception.
		/// </summary>
		public MItem(string text)
		{
			Items = new MItem[0];
			Type = TermType.Variable;
			// A leading first character of Operations[37] is taken as the sign. It is stripped and
			// recorded in Negative, so Text holds the unsigned token.
			if (text[0] == GlobalParams.Operations[37][0])
			{
				Negative = true;
				text = text.Remove(0, 1);
			}
			else
			{
				Negative = false;
			}
			Inverse = false;
			// Tokens starting with a digit or the system decimal symbol are numbers (System
			// origin); anything else is a named variable.
			if (Char.IsDigit(text[0]) || text[0] == GlobalParams.DecimalSymbolSystem)
				Origin = TermOrigin.System;
			else
				Origin = TermOrigin.Variable;
			if (Origin == TermOrigin.System)
			{
				// A number containing the decimal symbol is turned into an Operations[31] node
				// holding numerator and denominator leaves. For "0.25" the split gives "0" and
				// "25": Number1 is 25 (the digits with the separator removed) and Number2 is 10^2
				// = 100. Both pass through ReduceFraction by reference before becoming child
				// leaves. Negative set above is kept on the resulting node.
				if (text.IndexOf(GlobalParams.DecimalSymbolSystem) > -1)
				{
					string TempStr = MathMethods.SetSystemSeparator(MathMethods.LongNumber(Convert.ToDouble(text)));
					string[] TempValues = TempStr.Split(GlobalParams.DecimalSymbolSystem);
					// If the reformatted text does not split into exactly two parts, the
					// normalised string is kept as a plain numeric leaf.
					if (TempValues.Length == 2)
					{
						Type = TermType.Operation;
						Origin = TermOrigin.System;
						Text = GlobalParams.Operations[31];
						Double Number1 = Convert.ToDouble(TempStr.Replace(GlobalParams.DecimalSymbolSystem.ToString(), String.Empty));
						Double Number2 = System.Math.Pow(10, TempValues[1].Length);
						ItemHelper.ReduceFraction(ref Number1, ref Number2);
						MItem[] Temp = new MItem[2];
						Temp[0] = new MItem(MathMethods.LongNumberSystem(Number1));
						Temp[1] = new MItem(MathMethods.LongNumberSystem(Number2));
						Items = Temp;
					}
					else
					{
						Text = TempStr;
					}
					// Returning here skips the final Text assignment, which would overwrite the
					// fraction's operation text.
					return;
				}
			}
			Text = text;
		}

		private MItem[] mI;
		public MItem[] Items
		{
			get { return mI; }
			set { mI = value; }
		}

		/// <summary>
		/// Shortcut to Items; indexes are not checked beyond the array's own bounds check.
		/// </summary>
		public MItem this[int Index]
		{
			get { return Items[Index]; }
			set { Items[Index] = value; }
		}

		private bool mN;
		public bool Negative
		{
			get { return mN; }
			set { mN = value; }
		}

		private bool mB;
		public bool Inverse
		{
			get { return mB; }
			set { mB = value; }
		}

		private TermType mT;
		public TermType Type
		{
			get { return mT; }
			set { mT = value; }
		}

		private TermOrigin mO;
		public TermOrigin Origin
		{
			get { return mO; }
			set { mO = value; }
		}

		private string mS;
		public string Text
		{
			get { return mS; }
			set { mS = value; }
		}

		/// <summary>
		/// Goes through the string constructor, so a double with a fractional part comes out as a
		/// reduced Operations[31] fraction node, not a decimal leaf.
		/// </summary>
		public static implicit operator MItem(double value)
		{
			return new MItem(MathMethods.LongNumberSystem(value));
		}

		/// <summary>
		/// Negation flips only the Negative flag on a new node; Create is used so a matrix-shaped
		/// node comes back as MMatrix.
		/// </summary>
		public static MItem operator -(MItem c1)
		{
			return Create(c1.Items, c1.Text, c1.Type, c1.Origin, !c1.Negative, c1.Inverse);
		}

		/// <summary>
		/// Subtraction is addition of the negated right operand, so every simplification in
		/// operator + also applies to differences.
		/// </summary>
		public static MItem operator -(MItem c1, MItem c2)
		{
			return c1 + -c2;
		}

		/// <summary>
		/// Addition tries its rules in a fixed order and returns at the first match. The order is
		/// matrix dispatch, the Constants.One cases, cancellation, zero identity, numeric folding,
		/// common denominators, sum merging and the logarithm rule. Anything left goes to
		/// ItemHelper.Add followed by SumShortening.
		/// </summary>
		public static MItem operator +(MItem c1, MItem c2)
		{
			if (c1 is MMatrix && c2 is MMatrix)
			{
				return (MMatrix)c1 + (MMatrix)c2;

			}
			if (c1 is MMatrix)
			{
				return (MMatrix)c1 + c2;

			}
			if (c2 is MMatrix)
			{
				return c1 + (MMatrix)c2;

			}

			// Two non-inverted Constants.One leaves of opposite sign raise DivideByZero, while
			// equal signs return a copy of the first. When only one operand is Constants.One, it
			// absorbs the other and keeps its own sign, and its inverted form gives Zero.
			if (c1.Text == Constants.One.Text && c2.Text == Constants.One.Text && c1.Type == c2.Type && c1.Type == TermType.Variable)
			{
				if (!c1.Inverse && !c2.Inverse)
				{
					return c1.Negative != c2.Negative ? throw new EvaluationException(Errors.DivideByZero) : new MItem(c1);
				}
			}
			else
			{
				if (c1.Text == Constants.One.Text && c1.Type == TermType.Variable)
					if (!c1.Inverse)
						return new MItem(new MItem[0], Constants.One.Text, TermType.Variable, TermOrigin.Variable, c1.Negative, false);
					else
						return Constants.Zero;
				if (c2.Text == Constants.One.Text && c2.Type == TermType.Variable)
					if (!c2.Inverse)
						return new MItem(new MItem[0], Constants.One.Text, TermType.Variable, TermOrigin.Variable, c2.Negative, false);
					else
						return Constants.Zero;
			}


			// x + (-x) is detected with MathEqual, so reordered sums or products still cancel to
			// Zero.
			if (c1.MathEqual(-c2)) return Constants.Zero;
			if (c1 == Constants.Zero) return new MItem(c2);
			if (c2 == Constants.Zero) return new MItem(c1);
			// Two plain numbers are added as doubles and rewritten as a numeric leaf, for example
			// 2 + 3 becomes the leaf for 5.
			if (c1.IsDouble() && c2.IsDouble())
				return new MItem(MathMethods.LongNumberSystem((double)c1.ToDouble() + c2.ToDouble()));

			// If either side is a product or inverted and has any denominator, both are brought
			// over a common denominator: a/b + c/d becomes (a·d + c·b)/(b·d). Each numerator
			// collects its own numerators times the other side's denominators.
			if (c1.Text == GlobalParams.Operations[6] || c2.Text == GlobalParams.Operations[6] || c1.Inverse || c2.Inverse)
			{
				List<MItem> c1d = c1.GetDenumeratorList();
				List<MItem> c2d = c2.GetDenumeratorList();
				if (c1d.Count != 0 || c2d.Count != 0)
				{
					List<MItem> c1n = c1.GetNumeratorList();
					List<MItem> c2n = c2.GetNumeratorList();
					MItem N1 = 1;
					MItem N2 = 1;
					MItem DenominatorItem = 1;
					for (int i = 0; i < c1n.Count; i++)

						N1 *= c1n[i];
					for (int i = 0; i < c2d.Count; i++)
					{
						N1 *= c2d[i];
						DenominatorItem *= c2d[i];
					}

					for (int i = 0; i < c2n.Count; i++)

						N2 *= c2n[i];
					for (int i = 0; i < c1d.Count; i++)
					{
						N2 *= c1d[i];
						DenominatorItem *= c1d[i];
					}

					// The numerator lists are built without the operands' signs, so each operand's
					// sign is reapplied here by toggling its partial numerator.
					N1.Negative = c1.Negative ? !N1.Negative : N1.Negative;
					N2.Negative = c2.Negative ? !N2.Negative : N2.Negative;
					return (N1 + N2) / DenominatorItem;
				}
			}

			// Two Operations[12] nodes of the same sign merge their child lists under the first
			// node's sign. With different signs, each child gets its parent's sign pushed into it
			// and the result is an unsigned node.
			if (c1.Text == GlobalParams.Operations[12] && c2.Text == GlobalParams.Operations[12])
			{
				MItem ResultItem;
				if (c1.Negative == c2.Negative)
				{
					ResultItem = new MItem(ItemsAddRange(c1.Items, c2.Items), c1.Text, c1.Type, c1.Origin, c1.Negative, c1.Inverse);

				}
				else
				{
					// For example, -(a + b) + (c) yields children -a, -b, c with no outer sign.
					int k = 0;
					MItem[] a = new MItem[c1.Items.Length + c2.Items.Length];
					for (int i = 0; i < c1.Items.Length; i++)
					{
						a[k] = new MItem(c1[i]);
						if (c1.Negative) a[k].Negative = !a[k].Negative;
						k++;
					}
					for (int i = 0; i < c2.Items.Length; i++)
					{
						a[k] = new MItem(c2[i]);
						if (c2.Negative) a[k].Negative = !a[k].Negative;
						k++;
					}
					ResultItem = Create(a, GlobalParams.Operations[12], TermType.Operation, TermOrigin.System, false, false);
				}

				return ItemHelper.SumShortening(ResultItem);
			}

			// A non-sum is appended to the sum's children as an unsigned copy. It is marked
			// negative when the two operands' signs differ, so the outer sign of the sum still
			// applies to it.
			if (c1.Text == GlobalParams.Operations[12])
			{
				MItem t = c2.GetItemWithOptions(true, false);
				MItem ResultItem = new MItem(c1);
				if (c1.Negative == c2.Negative)
				{
					ResultItem.Items = ItemsAddRange(ResultItem.Items, new MItem[] { t });

				}
				else
				{
					t.Negative = true;
					ResultItem.Items = ItemsAddRange(ResultItem.Items, new MItem[] { t });
				}
				return ItemHelper.SumShortening(ResultItem);
			}

			// Mirror of the previous case with the sum on the right; the appended term goes after
			// the sum's existing children.
			if (c2.Text == GlobalParams.Operations[12])
			{
				MItem t = c1.GetItemWithOptions(true, false);
				MItem ResultItem = new MItem(c2);
				if (c1.Negative == c2.Negative)
				{
					ResultItem.Items = ItemsAddRange(ResultItem.Items, new MItem[] { t });

				}
				else
				{
					t.Negative = true;
					ResultItem.Items = ItemsAddRange(ResultItem.Items, new MItem[] { t });
				}
				return ItemHelper.SumShortening(ResultItem);
			}


			// Two single-argument Lg or Ln calls of the same function are combined: ln a + ln b =
			// ln(ab), ln a - ln b = ln(a/b), -ln a + ln b = ln(b/a), and -ln a - ln b =
			// ln(1/(ab)).
			if (!c1.Inverse && !c2.Inverse)
				if (c1.Text == c2.Text && c1.Items.Length == 1 && c2.Items.Length == 1)
					if (c1.Type == TermType.Function && c2.Type == TermType.Function)
						if (c1.Text == Functions.Lg || c1.Text == Functions.Ln)
						{
							MItem p;
							if (!c1.Negative && !c2.Negative) p = c1.Items[0] * c2.Items[0];
							else if (!c1.Negative && c2.Negative) p = c1.Items[0] / c2.Items[0];
							else if (c1.Negative && !c2.Negative) p = c2.Items[0] / c1.Items[0];
							else p = 1 / (c2.Items[0] * c1.Items[0]);
							return Create(new MItem[1] { p }, c1.Text, c1.Type, c1.Origin, false, false);
						}

			return ItemHelper.SumShortening(ItemHelper.Add(c1, c2));

		}

		/// <summary>
		/// Multiplication computes the sign once as the XOR of both signs and works on unsigned
		/// copies. It builds or extends an Operations[6] node whose inverted children act as
		/// denominators, then sets the sign and passes the result to RootShortening.
		/// </summary>
		public static MItem operator *(MItem c1, MItem c2)
		{
			// An inverted Infinites[0] on either side raises Indeterminatenness before any other
			// rule, including matrix dispatch.
			if (c1.Inverse && c1.Text == Constants.Infinites[0].Text || c2.Inverse && c2.Text == Constants.Infinites[0].Text)
				throw new EvaluationException(Errors.Indeterminatenness);

			if (c1 is MMatrix && c2 is MMatrix)
			{
				return (MMatrix)c1 * (MMatrix)c2;

			}
			if (c1 is MMatrix)
			{
				return (MMatrix)c1 * c2;

			}
			if (c2 is MMatrix)
			{
				return c1 * (MMatrix)c2;

			}

			// Constants.One absorbs the product: two non-inverted ones give One with the combined
			// sign, two inverted ones give Zero, and one of each raises DivideByZero.
			if (c1.Text == Constants.One.Text && c2.Text == Constants.One.Text && c1.Type == c2.Type && c1.Type == TermType.Variable)
				if (c1.Inverse == false && c2.Inverse == false)
					return new MItem(c1.Items, c1.Text, c1.Type, c1.Origin, c1.Negative == c2.Negative ? false : true, false);
				else
					if (c1.Inverse == true && c2.Inverse == true)
						return Constants.Zero;
					else
						if (c1.Inverse != c2.Inverse)
							throw new EvaluationException(Errors.DivideByZero);
			if (c1.Text == Constants.One.Text && c1.Type == TermType.Variable)
				if (!c1.Inverse)
					return new MItem(new MItem[0], Constants.One.Text, TermType.Variable, TermOrigin.Variable, c1.Negative == c2.Negative ? false : true, false);
				else
					return Constants.Zero;
			if (c2.Text == Constants.One.Text && c2.Type == TermType.Variable)
				if (!c2.Inverse)
					return new MItem(new MItem[0], Constants.One.Text, TermType.Variable, TermOrigin.Variable, c1.Negative == c2.Negative ? false : true, false);
				else
					return Constants.Zero;

			// Example: (-a) * (-b) gives Negative false, (-a) * b gives true; k1 and k2 carry no
			// sign from here on.
			bool Negative = c1.Negative == c2.Negative ? false : true;
			MItem k1 = c1.GetItemWithOptions(true, false);
			MItem k2 = c2.GetItemWithOptions(true, false);

			if (k1 == Constants.Zero || k2 == Constants.Zero)
				return Constants.Zero;

			if (k1 == Constants.One)
			{
				k2.Negative = Negative;
				return k2;
			}

			if (k2 == Constants.One)
			{
				k1.Negative = Negative;
				return k1;
			}

			// After the swap, a single inverted factor is always k2, so the branches below only
			// need to handle the non-inverted/inverted order.
			if (k1.Inverse && !k2.Inverse)
			{
				MItem h = k2;
				k2 = k1;
				k1 = h;
			}

			MItem ResultItem;

			// One factor is a denominator. Products are flattened into a single child list, and
			// the children taken from the inverted k2 have their Inverse flag flipped because they
			// move from its denominator into the outer product.
			if (!k1.Inverse && k2.Inverse)
			{
				List<MItem> SubItems;
				if (k1.Text == GlobalParams.Operations[6] && k2.Text == GlobalParams.Operations[6])
				{
					SubItems = new List<MItem>(new MItem[k1.Items.Length + k2.Items.Length]);
					int k = 0;
					for (int i = 0; i < k1.Items.Length; i++)
					{
						SubItems[k] = k1[k]; k++;
					}
					for (int i = 0; i < k2.Items.Length; i++)
					{
						SubItems[k] = k2[i];
						// The flag is flipped on k2's own child objects, because SubItems holds
						// references to them and not copies.
						SubItems[k].Inverse = k2.Inverse ? !SubItems[k].Inverse : SubItems[k].Inverse;
						k++;
					}
				}
				else
					if (k1.Text == GlobalParams.Operations[6])
					{
						SubItems = new List<MItem>(new MItem[k1.Items.Length + 1]);
						for (int i = 0; i < k1.Items.Length; i++)
							SubItems[i] = k1[i];
						SubItems[SubItems.Count - 1] = k2;
					}
					else
						if (k2.Text == GlobalParams.Operations[6])
						{
							SubItems = new List<MItem>(new MItem[k2.Items.Length + 1]);
							SubItems[0] = k1;
							for (int i = 1; i < SubItems.Count; i++)
							{
								SubItems[i] = k2[i - 1];
								SubItems[i].Inverse = k2.Inverse ? !SubItems[i].Inverse : SubItems[i].Inverse;
							}
						}
						else
						{
							// A plain number over a plain numeric denominator is reduced through
							// ReduceFraction. If the denominator comes back as 1 the signed
							// numerator is returned alone; otherwise both reduced values replace
							// the leaves' texts.
							if (k1.IsDouble() && k2.GetItemWithOptions(false, true).IsDouble())
							{
								double num1 = k1.ToDouble();
								double num2 = k2.GetItemWithOptions(false, true).ToDouble();
								ItemHelper.ReduceFraction(ref num1, ref num2);
								k1.Text = MathMethods.LongNumberSystem(num1);
								if (num2 == 1)
								{
									k1.Negative = Negative;
									return k1;
								}
								else k2.Text = MathMethods.LongNumberSystem(num2);
							}
							SubItems = new List<MItem>(new MItem[2]);
							SubItems[0] = k1;
							SubItems[1] = k2;
						}

				ResultItem = Create(SubItems.ToArray(), GlobalParams.Operations[6], TermType.Operation, TermOrigin.System, false, false);

			}
			else
				if (!k1.Inverse && !k2.Inverse)
				{
					// Both numbers are multiplied directly, and the signed values are used so the
					// product's sign is correct. A product that overflows to infinity falls
					// through and is kept as a symbolic Operations[6] node.
					if (k1.IsDouble() && k2.IsDouble())
					{
						double num1 = c1.ToDouble();
						double num2 = c2.ToDouble();
						if (!Double.IsInfinity(num1 * num2))
							return new MItem(MathMethods.LongNumberSystem(num1 * num2));
					}

					// Existing products are extended rather than nested: a product times a product
					// concatenates the child lists, and a product times a factor appends that
					// factor.
					if (k1.Text == GlobalParams.Operations[6] && k2.Text == GlobalParams.Operations[6])
					{
						ResultItem = new MItem(k1);
						ResultItem.Items = ItemsAddRange(ResultItem.Items, k2.Items);
					}
					else
						if (k1.Text == GlobalParams.Operations[6])
						{
							ResultItem = new MItem(k1);
							ResultItem.Items = ItemsAddRange(ResultItem.Items, new MItem[1] { k2 });
						}
						else
							if (k2.Text == GlobalParams.Operations[6])
							{
								ResultItem = new MItem(k2);
								ResultItem.Items = ItemsAddRange(ResultItem.Items, new MItem[1] { k1 });
							}
							else
								ResultItem = Create(new MItem[2] { k1, k2 }, GlobalParams.Operations[6], TermType.Operation, TermOrigin.System, false, false);
				}
				else
					if (k1.Inverse && k2.Inverse)
					{
						// 1/a * 1/b is computed as a*b and the result is inverted, so the two
						// denominators multiply together.
						ResultItem = k1.GetItemWithOptions(false, true) * k2.GetItemWithOptions(false, true);
						ResultItem.Inverse = !ResultItem.Inverse;
					}
					else
						ResultItem = Create(new MItem[2] { k1, k2 }, GlobalParams.Operations[6], TermType.Operation, TermOrigin.System, false, false);
			// The sign is applied once to the finished node, so none of the branches above needs
			// to carry it.
			ResultItem.Negative = Negative;
			return ItemHelper.RootShortening(ResultItem);

		}

		/// <summary>
		/// Division is multiplication by the divisor with its Inverse flag flipped. It first
		/// short-circuits division by Constants.One, an Infinites[0] numerator (giving Zero), and
		/// equal operands (giving One).
		/// </summary>
		public static MItem operator /(MItem c1, MItem c2)
		{
			if (c2.GetItemWithOptions(false, true) == Constants.One)
				return Create(c1);

			if (c1.Text == Constants.Infinites[0].Text)
				return Constants.Zero;

			if (c1.MathEqual(c2))
				return Constants.One;

			// The fresh node is built from an empty child array and then given c2's own Items
			// array, so its children are c2's objects and not copies.
			MItem k2 = new MItem(new MItem[0], c2.Text, c2.Type, c2.Origin, c2.Negative, !c2.Inverse);
			k2.Items = c2.Items;
			return (c1 * k2);


		}

		/// <summary>
		/// Powers are checked in a fixed order: matrix dispatch, special constants, zero and one
		/// exponents, negative exponents, numeric folding, and the cyclic powers of Numbers[10].
		/// Then come the power-of-power and product-base rules, and finally a symbolic
		/// Operations[2] node that is rewritten when base and exponent cancel through Ln or Lg.
		/// </summary>
		public static MItem operator ^(MItem c1, MItem c2)
		{
			if (c1 is MMatrix && !(c2 is MMatrix))
				return (MMatrix)c1 ^ c2;

			if (c1.Text == Constants.Exps[0].Text && !c1.Negative)
				return Constants.One;
			// A Constants.One exponent: 0 gives Zero, or a One leaf when the exponent is inverted.
			// Any other base gives a One leaf for a positive non-inverted exponent and Zero
			// otherwise.
			if (c2.Text == Constants.One.Text && c2.Type == TermType.Variable)
			{
				if (c1 == Constants.Zero)
					if (!c2.Inverse)
						return Constants.Zero;
					else
						return new MItem(Constants.One.Text);
				else
					if (!c2.Inverse)
					if (!c2.Negative)
						return new MItem(Constants.One.Text);
					else
						return Constants.Zero;
				else
					return Constants.Zero;
			}
			// A Constants.One base raised to Zero throws, to a negative exponent gives Zero, and
			// otherwise stays as a copy of itself.
			if (c1.Text == Constants.One.Text && c1.Type == TermType.Variable)
			{
				if (c2 == Constants.Zero)
					throw new EvaluationException(Errors.DivideByZero);
				if (c2.Negative)
					return Constants.Zero;
				return new MItem(c1);
			}

			// 0^0 raises DivideByZero; any other base to the power Zero gives 1.
			if (c2 == Constants.Zero)
				if (c1 == Constants.Zero) throw new EvaluationException(Errors.DivideByZero); else return (MItem)1;
			if (c1 == Constants.Zero)
				return Constants.Zero;
			if (c2 == Constants.One)
				return c1;
			// A negative exponent is handled as one over the base raised to the positive exponent,
			// so the numeric rules below see only non-negative exponents.
			if (c2.Negative)
				return Constants.One / (c1 ^ c2.GetItemWithOptions(true, false));
			// Numeric powers are folded with Math.Pow unless the result overflows to infinity, in
			// which case a symbolic node is built instead.
			if (c1.IsDouble() && c2.IsDouble())
			{
				double x = System.Math.Pow(c1.ToDouble(), c2.ToDouble());
				if (!Double.IsInfinity(x))
					return new MItem(MathMethods.LongNumberSystem(x));
			}
			else if (c1.GetItemWithOptions(false, true).IsDouble() && c2.IsDouble())
			{
				// An inverted numeric base is raised while uninverted and the result inverted:
				// (1/4)^2 becomes 1/16.
				MItem h = new MItem(MathMethods.LongNumberSystem(System.Math.Pow(c1.GetItemWithOptions(false, true).ToDouble(), c2.ToDouble())));
				h.Inverse = !h.Inverse;
				return h;
			}
			// Integer powers of Numbers[10] repeat every 4. For n = 1 the result is Numbers[10], n
			// = 2 gives -1, n = 3 gives Numbers[8] since (3+1)/2 = 2 is even, and n = 4 gives 1.
			if (c1.Type == TermType.Variable && c1.Text == Constants.Numbers[10].Text && c2.IsDouble())
			{
				double n = c2.ToDouble();
				if (n == (int)n)
				{
					if (n % 2 == 0)
					{
						if ((n / 2) % 2 == 0)
							return (MItem)1;
						else
							return (MItem)(-1);
					}
					else
					{
						if (((n + 1) / 2) % 2 == 0)
							return new MItem(Constants.Numbers[8].Text);
						else
							return new MItem(Constants.Numbers[10].Text);
					}
				}
			}
			// (a^b)^c becomes a^(b·c) when the inner base is Consts[13] or Consts[17], starts with
			// Numbers[14]'s first character, or is a non-negative number. It also applies when b
			// and c have matching inversion and are both numeric. The t flags short-circuit: once
			// one holds, the later ones are not evaluated.
			if (c1.Text == GlobalParams.Operations[2] && !c1.Negative)
			{
				bool t0 = (c1[0].Text == Constants.Consts[13].Text || c1[0].Text == Constants.Consts[17].Text) && !c1[0].Negative;
				bool t1 = t0 ? t0 : (c1[0].Text[0] == Constants.Numbers[14].Text[0] && !c1[0].Negative);
				bool t2 = t1 ? t1 : (c1[0].IsDouble() && !c1[0].Negative);
				bool t3 = t2 ? t2 : (c1[1].Inverse == c2.Inverse && c1[1].GetItemWithOptions(false, true).IsDouble() && c2.GetItemWithOptions(false, true).IsDouble());

				if (t3)
				{
					MItem ResItem = Create(c1[0] ^ (c1[1] * c2));
					if (c1.Inverse)
						ResItem.Inverse = !ResItem.Inverse;
					return ResItem;
				}
			}
			else if (c1.Text == GlobalParams.Operations[6])
			{
				// A product raised to a power distributes the exponent over every factor. A
				// negative sign is moved onto the first factor first, so it is raised along with
				// it.
				MItem ResultItem = new MItem(c1);
				if (c1.Negative)
				{
					ResultItem.Negative = false;
					ResultItem[0].Negative = !ResultItem[0].Negative;
				}
				for (int i = 0; i < c1.Items.Length; i++)
				{
					ResultItem[i] = ResultItem[i] ^ c2;
				}
				return ResultItem;
			}
			// General case: a symbolic base^exponent node. If the base was inverted, the inversion
			// is moved from the base to the whole power, so (1/a)^n is stored as 1/(a^n).
			MItem Result = Create(new MItem[2] { c1, c2 }, GlobalParams.Operations[2], TermType.Operation, TermOrigin.System, false, false);
			if (c1.Inverse)
			{
				Result.Items[0].Inverse = !Result.Items[0].Inverse;
				Result.Inverse = !Result.Inverse;

			}

			// With a negative base and numeric exponent the sign is dropped from the base, and the
			// result is negative only when the exponent modulo 2 is nonzero. For example (-a)^2
			// gives a^2 and (-a)^3 gives -(a^3).
			if (c1.Negative && c2.IsDouble())
			{
				Result[0].Negative = false;
				if (c2.ToDouble() % 2 != 0)
				{
					Result.Negative = true;
				}
			}

			else
			{
				// If the exponent is a product containing an inverted Ln of the base itself, that
				// factor is removed. The power is rebuilt as Consts[13] raised to the remaining
				// product, or to the single remaining factor, and that factor's sign is folded
				// into the product's sign.
				if (Result.Text == GlobalParams.Operations[2] && Result[1].Type == TermType.Operation && Result[1].Text == GlobalParams.Operations[6])
				{
					for (int i = 0; i < Result[1].Items.Length; i++)
						if (Result[1][i].Inverse && Result[1][i].Type == TermType.Function && Result[1][i].Text == Functions.Ln && Result[1][i][0].MathEqual(Result[0]))
						{
							Result[1].Negative = Result[1][i].Negative ? !Result[1].Negative : Result[1].Negative;
							Result[1].Items = ItemsRemoveAt(Result[1].Items, i);
							if (Result[1].Items.Length >= 2)
							{
								Result = new MItem(Constants.Consts[13].Text) ^ Result[1];
								break;
							}
							else
							{
								Result = new MItem(Constants.Consts[13].Text) ^ Result[1][0];
								break;
							}
						}
				}
				// Two passes pair Consts[13] with Ln and Consts[14] with Lg. The base raised to a
				// one-argument log becomes that argument, inverted when the log was negative. The
				// base raised to a product containing such a log becomes the log's argument raised
				// to the rest of the product. The loop stops as soon as Result is no longer an
				// Operations[2] node.
				for (int k = 0; Result.Text == GlobalParams.Operations[2] && k < 2; k++)
				{
					string s;
					string l;
					if (k == 0) { s = Constants.Consts[13].Text; l = Functions.Ln; }
					else { s = Constants.Consts[14].Text; l = Functions.Lg; }
					if (!Result[0].Negative && !Result[0].Inverse && Result[0].Type == TermType.Variable && Result[0].Text == s && !Result[1].Inverse)
					{
						if (Result[1].Items.Length == 1 && Result[1].Type == TermType.Function && Result[1].Text == l)
						{
							bool isInversed = Result[1].Negative;
							Result = Result[1][0];

							if (isInversed) Result.Inverse = !Result.Inverse;
						}
						else
						{
							if (Result[1].Type == TermType.Operation && Result[1].Text == GlobalParams.Operations[6])
								for (int j = 0; j < Result[1].Items.Length; j++)
									if (!Result[1][j].Inverse && Result[1][j].Type == TermType.Function && Result[1][j].Text == l && Result[1][j].Items.Length == 1)
									{
										MItem m = Result[1][j][0];
										Result[1].Negative = Result[1][j].Negative ? !Result[1].Negative : Result[1].Negative;
										Result[1].Items = ItemsRemoveAt(Result[1].Items, j);
										if (Result[1].Items.Length >= 2)
										{
											Result = m ^ Result[1];
											break;
										}
										else
										{
											Result = m ^ Result[1][0];
											break;
										}
									}
						}
					}
				}
			}
			return Result;
		}

		/// <summary>
		/// Structural equality: same reference, then Inverse, then every field and child
		/// recursively. Two Infinites[0] nodes with equal Inverse count as equal whatever their
		/// sign or children, and null equals only null.
		/// </summary>
		public static bool operator ==(MItem c1, MItem c2)
		{
			if ((Object)c1 == (Object)c2) return true;
			if ((Object)c1 == null || (Object)c2 == null) return false;
			if (c1.Inverse != c2.Inverse)
				return false;
			if (c1.Text == Constants.Infinites[0].Text && c2.Text == Constants.Infinites[0].Text)
				return true;
			if (c1.Items.Length != c2.Items.Length || c1.Negative != c2.Negative || c1.Origin != c2.Origin || c1.Text != c2.Text || c1.Type != c2.Type)
				return false;
			// Children are compared in order with this same operator, so a + b and b + a are not
			// equal here; MathEqual handles reordering.
			for (int i = c1.Items.Length - 1; i >= 0; i--)
			{
				if (c1.Items[i] != c2.Items[i]) return false;
			}
			return true;
		}

		public static bool operator !=(MItem c1, MItem c2)
		{
			return !(c1 == c2);
		}

		/// <summary>
		/// Like == but ignores Inverse and Origin, so a and 1/a compare equal as factors.
		/// </summary>
		public bool FactorEqual(MItem value)
		{
			if (Text == Constants.Infinites[0].Text && value.Text == Constants.Infinites[0].Text)
				return true;
			if (Items.Length != value.Items.Length || Negative != value.Negative || Text != value.Text || Type != value.Type)
				return false;
			for (int i = Items.Length - 1; i >= 0; i--)
			{
				if (Items[i] != value.Items[i]) return false;
			}
			return true;
		}

		/// <summary>
		/// For nodes other than Operations[12] and Operations[6] this is plain ==. For those two it
		/// compares the children as an unordered collection, so [a, b] matches [b, a], but [a, a]
		/// does not match [a, b].
		/// </summary>
		public bool MathEqual(MItem value)
		{
			if (Text != value.Text)
				return false;
			if (Text != GlobalParams.Operations[12] && Text != GlobalParams.Operations[6])
				return this == value;
			if (Negative != value.Negative || Inverse != value.Inverse || Items.Length != value.Items.Length)
				return false;
			// k1 marks matched children of this node and k2 those of value with -1. Each child is
			// paired with the first unmatched equal child on the other side, and the pairing is
			// never revisited.
			int[] k1 = new int[Items.Length];
			int[] k2 = new int[Items.Length];
			int ItemsCount = Items.Length;
			for (int i = 0; i < ItemsCount; i++)
			{
				for (int j = 0; j < ItemsCount; j++)
				{
					if (k1[i] != -1)
						if (k2[j] != -1)
							if (this[i] == value[j])
							{
								k1[i] = -1;
								k2[j] = -1;
							}
				}
			}
			// Any slot left unmarked on either side means some child had no partner.
			for (int i = 0; i < ItemsCount; i++)
				if (k1[i] != -1 || k2[i] != -1)
					return false;
			return true;
		}

		/// <summary>
		/// Casts without a type check, so a non-null object that is not an MItem raises
		/// InvalidCastException.
		/// </summary>
		public override bool Equals(object obj)
		{
			return this == (MItem)obj;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Factory that picks the type: like the constructor, but a result shaped as a matrix comes
		/// back as MMatrix.
		/// </summary>
		public static MItem Create(MItem item)
		{
			return Create(item.Items, item.Text, item.Type, item.Origin, item.Negative, item.Inverse);
		}

		/// <summary>
		/// A Functions.Mat function with more than two children becomes an MMatrix; every other
		/// shape is a plain MItem. The children are deep-copied either way.
		/// </summary>
		public static MItem Create(MItem[] items, string text, TermType type, TermOrigin origin, bool negative, bool inverse)
		{
			if (type == TermType.Function && text == Functions.Mat && items.Length > 2)
			{
				return new MMatrix(items, negative, inverse);
			}
			return new MItem(items, text, type, origin, negative, inverse);
		}

		/// <summary>
		/// Returns a new array with c1's elements followed by c2's. The elements are not cloned, so
		/// both arrays share node objects.
		/// </summary>
		public static MItem[] ItemsAddRange(MItem[] c1, MItem[] c2)
		{
			MItem[] return_val = new MItem[c1.Length + c2.Length];
			int j;
			int n = 0;
			j = 0;
			for (; j < c1.Length; j++)
			{
				return_val[n++] = c1[j];

			}
			j = 0;
			for (; j < c2.Length; j++)
			{
				return_val[n++] = c2[j];

			}
			return return_val;
		}

		/// <summary>
		/// index may range from 0 to items.Length inclusive; the elements from index onward shift
		/// up by one.
		/// </summary>
		public static MItem[] ItemsInsertInto(MItem[] items, int index, MItem item)
		{
			MItem[] return_val = new MItem[items.Length + 1];
			for (int i = 0; i < index; i++)
			{
				return_val[i] = items[i];
			}
			return_val[index] = item;
			for (int i = index; i < items.Length; i++)
			{
				return_val[i + 1] = items[i];
			}
			return return_val;
		}

		public static MItem[] ItemsRemoveAt(MItem[] items, int index)
		{
			return ItemsRemoveRange(items, index, 1);
		}

		/// <summary>
		/// For 5 items with index 1 and countNo 2, the result has 3 slots filled from items[0],
		/// items[3] and items[4]. Once i reaches index, every later read is offset by countNo.
		/// </summary>
		public static MItem[] ItemsRemoveRange(MItem[] items, int index, int countNo)
		{
			MItem[] return_val = new MItem[items.Length - countNo];
			int shifter = 0;
			for (int i = 0; i < return_val.Length; i++)
			{
				if (i == index) shifter = countNo;
				return_val[i] = items[i + shifter];
			}
			return return_val;
		}

		/// <summary>
		/// For a product, the numerators are the children whose Inverse matches the product's own,
		/// copied without the inverse flag but with their sign. A non-product contributes itself,
		/// unsigned, only when it is not inverted.
		/// </summary>
		public List<MItem> GetNumeratorList()
		{
			List<MItem> return_val = new List<MItem>(Items.Length);
			bool csquad = Inverse;
			if (Text == GlobalParams.Operations[6])
			{
				for (int i = 0; i < Items.Length; i++)
				{
					if (Items[i].Inverse == csquad)
						return_val.Add(Items[i].GetItemWithOptions(false, true));
				}
			}
			else
				if (csquad == false)
				return_val.Add(GetItemWithOptions(true, false));

			return return_val;
		}

		/// <summary>
		/// Counterpart of GetNumeratorList: product children with the opposite Inverse, or an
		/// inverted non-product itself, unsigned and uninverted. Together the two lists split a
		/// product into a fraction for + and for SubToString.
		/// </summary>
		public List<MItem> GetDenumeratorList()
		{
			List<MItem> return_val = new List<MItem>(Items.Length);
			bool csquad = Inverse;
			if (Text == GlobalParams.Operations[6])
			{
				for (int i = 0; i < Items.Length; i++)
				{
					if (Items[i].Inverse == !csquad)
						return_val.Add(Items[i].GetItemWithOptions(false, true));
				}
			}
			else
				if (csquad)
				return_val.Add(GetItemWithOptions(true, true));
			return return_val;
		}

		/// <summary>
		/// Walks the tree depth-first, children last to first, and appends every non-numeric
		/// Variable leaf. A variable that occurs several times is added each time.
		/// </summary>
		public void GetVariablesList(ref List<MItem> variables)
		{
			if (Type == TermType.Variable && Origin != TermOrigin.System)
				variables.Add(this);
			for (int i = Items.Length - 1; i >= 0; i--)
				Items[i].GetVariablesList(ref variables);
		}

		/// <summary>
		/// Returns a new node, via Create, with the sign and/or inversion cleared. The children are
		/// deep-copied.
		/// </summary>
		public MItem GetItemWithOptions(bool unSigned, bool unInversed)
		{
			return Create(Items, Text, Type, Origin, unSigned ? false : Negative, unInversed ? false : Inverse);
		}

		public bool IsDouble()
		{
			return Type == TermType.Variable && !Inverse && Origin == TermOrigin.System;
		}

		public Double ToDouble()
		{
			return Convert.ToDouble((Negative ? GlobalParams.Operations[37] : String.Empty) + Text);
		}

		public bool ContainsVariable()
		{
			if (Type == TermType.Variable && Origin != TermOrigin.System)
				return true;
			for (int i = Items.Length - 1; i >= 0; i--)
				if (Items[i].ContainsVariable())
					return true;
			return false;
		}

		/// <summary>
		/// A variable matches an entry by Type, Origin and Text only, so its sign and inversion do
		/// not matter.
		/// </summary>
		public bool ContainsVariable(List<MItem> variables)
		{
			if (Type == TermType.Variable && Origin != TermOrigin.System)
				for (int j = variables.Count - 1; j >= 0; j--)
					if (Type == variables[j].Type && Origin == variables[j].Origin && Text == variables[j].Text)
						return true;

			for (int i = Items.Length - 1; i >= 0; i--)
				if (Items[i].ContainsVariable(variables))
					return true;
			return false;
		}

		/// <summary>
		/// Converts by rendering the tree with ToString and reparsing that text, so the result
		/// depends on SubToString's bracket choices.
		/// </summary>
		public Term[] ToTerms()
		{
			return Manager.Converter.ToTerms(ToString());
		}

		/// <summary>
		/// The root is rendered without surrounding brackets.
		/// </summary>
		public override string ToString()
		{
			return SubToString(MItemBrackets.None, Text, Inverse);
		}

		private static string AddInverse(string text, bool inverse, TermType type)
		{
			// An inverted item is written as 1 over it, the 1 that a product with no numerator
			// writes too.
			if (inverse)
				if (type == TermType.Operation)
					return Constants.Exps[0].Text + GlobalParams.Operations[31] + AddInverse(text, MItemBrackets.Invisible);
				else
					return Constants.Exps[0].Text + GlobalParams.Operations[31] + text;
			return text;
		}

		/// <summary>
		/// Wraps text in the Visible pair (Operations[29] ... Operations[5]) or the Invisible pair
		/// (Operations[30] ... Operations[4]); None returns it unchanged.
		/// </summary>
		private static string AddInverse(string text, MItemBrackets brackets)
		{
			if (brackets == MItemBrackets.Visible)
				return GlobalParams.Operations[29] + text + GlobalParams.Operations[5];
			else
				if (brackets == MItemBrackets.Invisible)
				return GlobalParams.Operations[30] + text + GlobalParams.Operations[4];
			return text;
		}

		/// <summary>
		/// Narrows a requested bracket kind for a child. Signed or inverted children keep it, while
		/// leaves and functions drop it. Operations of priority 8 to 10 drop it too, except that
		/// Invisible brackets are kept for them under an Operations[2] parent. Any other operation
		/// keeps the requested kind.
		/// </summary>
		private static MItemBrackets ItemBrackets(MItem item, MItemBrackets brackets, string parrentText)
		{
			if (brackets == MItemBrackets.None) return MItemBrackets.None;
			if (brackets == MItemBrackets.Invisible)
			{
				if (item.Negative || item.Inverse) return MItemBrackets.Invisible;
				if (item.Type == TermType.Variable || item.Type == TermType.Function) return MItemBrackets.None;
				if (MathMethods.Priority(item.Text) >= 8 && MathMethods.Priority(item.Text) <= 10 && parrentText != GlobalParams.Operations[2])
					return MItemBrackets.None;
				else
					return MItemBrackets.Invisible;
			}
			if (brackets == MItemBrackets.Visible)
			{
				if (item.Negative || item.Inverse) return MItemBrackets.Visible;
				if (item.Type == TermType.Variable || item.Type == TermType.Function) return MItemBrackets.None;
				if (MathMethods.Priority(item.Text) >= 8 && MathMethods.Priority(item.Text) <= 10)
					return MItemBrackets.None;
				else
					return MItemBrackets.Visible;
			}
			return MItemBrackets.Visible;
		}

		/// <summary>
		/// Renders this node as text. brackets is the kind the parent asks for, parrentText the
		/// parent's operation text, and inverse whether to write the node as one over itself.
		/// </summary>
		private string SubToString(MItemBrackets brackets, string parrentText, bool inverse)
		{
			string return_val = String.Empty;
			string negopr = Negative ? GlobalParams.Operations[37] : String.Empty;
			switch (Type)
			{
				case TermType.Operation:
					// A two-child power is written base, operator, exponent: the base may get
					// visible brackets and the exponent invisible ones.
					if (Text == GlobalParams.Operations[2] && Items.Length == 2)
					{
						return_val = Items[0].SubToString(MItemBrackets.Visible, Text, Items[0].Inverse) + Text + Items[1].SubToString(MItemBrackets.Invisible, Text, Items[1].Inverse);
					}
					else
					{
						// Sums write the first child bare. A later negative child is written as
						// Operations[37] followed by its unsigned copy, bracketed as needed, so a
						// + (-b) reads as a difference.
						if (Text == GlobalParams.Operations[12])
						{
							return_val = Items[0].SubToString(MItemBrackets.None, Text, Items[0].Inverse);
							for (int i = 1; i < Items.Length; i++)
							{
								if (Items[i].Negative)
								{
									MItem t = new MItem(Items[i]);
									t.Negative = false;
									return_val = return_val + GlobalParams.Operations[37] + t.SubToString(MItemBrackets.Visible, GlobalParams.Operations[37], t.Inverse);
								}
								else
									return_val = return_val + GlobalParams.Operations[12] + Items[i].SubToString(MItemBrackets.None, Text, Items[i].Inverse);
							}
							if (Negative) return_val = AddInverse(return_val, MItemBrackets.Visible);
						}
						else
							if (Text == GlobalParams.Operations[6])
						{
							string uppers = String.Empty;
							string downers = String.Empty;
							List<MItem> numers = GetNumeratorList();
							List<MItem> denoms = GetDenumeratorList();
							// Set once any factor is an operation of priority 1 to 8 and never
							// reset. A lone such numerator is then written bare, and the whole
							// numerator is bracketed below instead.
							bool needBrackerHelper = false;
							if (numers.Count > 0)
							{
								for (int i = 0; i < numers.Count; i++)
								{
									MItemBrackets mi;
									if (numers[i].Type == TermType.Operation)
									{
										if (!needBrackerHelper)
										{
											int priority = MathMethods.Priority(numers[i].Text);
											if (priority <= 8 && priority >= 1)
												needBrackerHelper = true;
										}
										if (numers.Count == 1 && needBrackerHelper != false)
											mi = MItemBrackets.None;
										else
											mi = numers.Count > 1 ? MItemBrackets.Invisible : (denoms.Count > 0 ? MItemBrackets.Visible : MItemBrackets.None);
									}
									else
										mi = MItemBrackets.None;
									uppers = uppers + numers[i].SubToString(mi, Text, false) + Text;
								}
								// Removes the trailing joiner left by the loop; TrimEnd strips
								// every trailing occurrence of that character.
								uppers = uppers.TrimEnd(Text[0]);
							}
							else
								uppers = Constants.Exps[0].Text;
							// With a denominator present, a numerator of several factors or with a
							// low-priority operation is wrapped in invisible brackets, so the
							// division applies to all of it.
							if (denoms.Count > 0)
							{
								if (numers.Count > 1 || needBrackerHelper)
									uppers = AddInverse(uppers, MItemBrackets.Invisible);
							}

							bool needBrackerHelper2 = false;
							if (denoms.Count > 0)
							{
								for (int i = 0; i < denoms.Count; i++)
								{
									MItemBrackets mi;
									if (denoms[i].Type == TermType.Operation)
									{
										if (!needBrackerHelper2)
										{
											int priority = MathMethods.Priority(denoms[i].Text);
											if (priority <= 8 && priority >= 1)
												needBrackerHelper2 = true;
										}
										if (denoms.Count == 1 && needBrackerHelper2 != false)
											mi = MItemBrackets.None;
										else
											mi = denoms.Count > 1 ? MItemBrackets.Invisible : MItemBrackets.Visible;
									}
									else
										mi = MItemBrackets.None;
									downers = downers + denoms[i].SubToString(mi, Text, false) + Text;
								}
								downers = downers.TrimEnd(Text[0]);
							}
							// The denominator gets the same treatment when it has several factors
							// or contains a low-priority operation.
							if (denoms.Count > 1 || needBrackerHelper2)
								downers = AddInverse(downers, MItemBrackets.Invisible);


							if (denoms.Count == 0)
								return_val += uppers;
							else
								return_val = return_val + uppers + GlobalParams.Operations[31] + downers;
							// Under an Operations[31] or Operations[2] parent the requested
							// brackets are used as given; elsewhere ItemBrackets may drop them.
							if (parrentText == GlobalParams.Operations[31] || parrentText == GlobalParams.Operations[2])
								return AddInverse(negopr + return_val, brackets);
							else
								return AddInverse(negopr + return_val, ItemBrackets(this, brackets, parrentText));
						}
						else
							if (Text == GlobalParams.Operations[35])
						{
							// Postfix form: the child is rendered in full via ToString, bracketed
							// if it is an operation, and followed by the operation text.
							return_val = Items[0].ToString();
							if (Items[0].Type == TermType.Operation)
								return_val = AddInverse(return_val, MItemBrackets.Visible);
							return_val = return_val + Text;
						}

						else
							if (Items.Length == 1)
						{
							// A one-child operation is written as prefix text followed by its
							// child, and is bracketed when negative.
							return_val = Text + Items[0].SubToString(MItemBrackets.Visible, Text, Items[0].Inverse);
							if (Negative)
								return_val = AddInverse(return_val, MItemBrackets.Visible);

						}
						else
							if (Items.Length == 2)
						{
							// Infix form. The result is bracketed when it is negative or when its
							// operator's priority is lower than the parent's, so a lower-priority
							// child keeps its grouping.
							return_val = Items[0].SubToString(MItemBrackets.Visible, Text, Items[0].Inverse) + Text + Items[1].SubToString(MItemBrackets.Visible, Text, Items[1].Inverse);
							if (Negative || MathMethods.Priority(Text) < MathMethods.Priority(parrentText))
								return_val = AddInverse(return_val, MItemBrackets.Visible);
						}

						else
							throw new EvaluationException(Errors.SyntaxError);
					}
					// Applies the node's inverse prefix first, then its sign, then whatever outer
					// brackets ItemBrackets allows.
					return AddInverse(negopr + AddInverse(return_val, inverse, TermType.Operation), ItemBrackets(this, brackets, parrentText));
				case TermType.Function:
					{
						// Writes the function name, the opening symbol, and the arguments joined
						// by ArgumentsSeparator. The inverse prefix goes in front of the name
						// before the closing symbol is appended.
						return_val = return_val + Text + GlobalParams.Operations[29] + Items[0].SubToString(MItemBrackets.None, Text, Items[0].Inverse);
						for (int i = 1, n = Items.Length; i < n; i++)
							return_val = return_val + GlobalParams.ArgumentsSeparator.ToString() + Items[i].SubToString(MItemBrackets.None, Text, Items[i].Inverse);
						return AddInverse(negopr + AddInverse(return_val, inverse, TermType.Function) + GlobalParams.Operations[5], ItemBrackets(this, brackets, parrentText));
					}
				case TermType.Brackets:
					// An explicit bracket node passes the inverse request down to its single child
					// and is always wrapped in visible brackets.
					return AddInverse(negopr + Items[0].SubToString(MItemBrackets.None, Text, inverse), MItemBrackets.Visible);
				case TermType.Variable:
					// Infinites[0] is written without its sign or inverse, and Exps[0] without its
					// inverse.
					if (Text == Constants.Infinites[0].Text)
						return AddInverse(Text, ItemBrackets(this, brackets, parrentText));
					if (Text == Constants.Exps[0].Text)
						return AddInverse(negopr + Text, ItemBrackets(this, brackets, parrentText));
					// Text enclosed at both ends by Operations[22] is written verbatim. Any other
					// leaf has its system decimal symbol replaced by the display DecimalSymbol
					// before the inverse prefix and sign are added.
					return AddInverse(negopr + AddInverse(Text.StartsWith(GlobalParams.Operations[22]) && Text.EndsWith(GlobalParams.Operations[22]) ? Text :
						Text.Replace(GlobalParams.DecimalSymbolSystem, GlobalParams.DecimalSymbol), inverse, TermType.Variable), ItemBrackets(this, brackets, parrentText));
				default:
					throw new EvaluationException(Errors.SyntaxError);
			}
		}
	}
}
