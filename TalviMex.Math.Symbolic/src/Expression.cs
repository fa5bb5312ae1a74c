using TalviMex.Manager;

namespace TalviMex.Math.Symbolic
{
	/// <summary>
	/// Simplifies and differentiates symbolic terms with the operators of MItem, Expansion and
	/// BasicRules.
	/// </summary>
	public static class Expression
	{
		static MItem Call(string text, params MItem[] items)
		{
			return MItem.Create(items, text, TermType.Function, TermOrigin.UserDefined, false, false);
		}

		static bool IsNumber(MItem value, double number)
		{
			return value.IsDouble() && value.ToDouble() == number;
		}

		/// <summary>
		/// Rebuilds a term from its items through the operators of MItem, so that it takes the
		/// shape they give: sums and products flattened, numbers computed, like terms gathered.
		/// The sign and inversion of each item are kept.
		/// </summary>
		public static MItem cp(MItem value, ActionContext context)
		{
			if (value is MMatrix)
			{
				MMatrix matrix = new MMatrix(value);
				for (int i = matrix.Items.Length - 3; i >= 0; i--)
					matrix.Items[i] = cp(matrix.Items[i], context);
				return matrix;
			}
			if (value.Items.Length == 0)
				return new MItem(value);

			MItem[] items = new MItem[value.Items.Length];
			for (int i = 0; i < items.Length; i++)
				items[i] = cp(value.Items[i], context);

			MItem result;
			string text = value.Text;
			if (value.Type == TermType.Bracket)
				result = items[0];
			else if (value.Type != TermType.Operation)
				result = MItem.Create(items, text, value.Type, value.Origin, false, false);
			else if (text == GlobalParams.Operations[12] || text == GlobalParams.Operations[6])
			{
				result = items[0];
				for (int i = 1; i < items.Length; i++)
					result = text == GlobalParams.Operations[12] ? result + items[i] : result * items[i];
			}
			else if (text == GlobalParams.Operations[37] && items.Length == 1)
				result = -items[0];
			else if (text == GlobalParams.Operations[37] && items.Length == 2)
				result = items[0] - items[1];
			else if (text == GlobalParams.Operations[31] && items.Length == 2)
				result = items[0] / items[1];
			else if (text == GlobalParams.Operations[2] && items.Length == 2)
				result = items[0] ^ items[1];
			else
				result = MItem.Create(items, text, value.Type, value.Origin, false, false);

			if (value.Negative) result = -result;
			if (value.Inverse) result = (MItem)1 / result;
			return result;
		}

		/// <summary>
		/// Rebuilds the term (cp) until it no longer changes.
		/// </summary>
		public static MItem Simplify(MItem value, ActionContext context)
		{
			MItem result = value;
			// A rebuild seldom changes a term more than twice; the bound keeps a term that
			// alternates between two shapes from looping.
			for (int pass = 0; pass < 8; pass++)
			{
				MItem next = cp(result, context);
				if (next == result) return next;
				result = next;
			}
			return result;
		}

		/// <summary>
		/// Symbolic evaluation of a term: subtractions and divisions become signed and inverted
		/// items (Expansion.Prepare), the basic rules break it up, it is simplified and the basic
		/// rules put together again what they can.
		/// </summary>
		public static MItem SimplifyEx(MItem value, ActionContext context)
		{
			value = Expansion.Prepare(ref value);
			value = cp(value, context);
			value = BasicRules.Decompose(value);
			value = Simplify(value, context);
			return BasicRules.Compose(value);
		}

		/// <summary>
		/// The simplified derivative of value by variable (a name or an element of a matrix).
		/// </summary>
		public static MItem DifferentiateEx(MItem value, MItem variable, ActionContext context)
		{
			value = Expansion.Prepare(ref value);
			value = cp(value, context);
			return Simplify(Derivative(value, variable), context);
		}

		static bool Same(MItem value, MItem variable)
		{
			return value.GetItemWithOptions(true, true) == variable.GetItemWithOptions(true, true);
		}

		static bool Contains(MItem value, MItem variable)
		{
			if (Same(value, variable)) return true;
			foreach (MItem item in value.Items)
				if (item != null && Contains(item, variable)) return true;
			return false;
		}

		static MItem Times(MItem c1, MItem c2)
		{
			if (IsNumber(c2, 1)) return c1;
			if (IsNumber(c1, 1)) return c2;
			return c1 * c2;
		}

		static MItem Power(MItem c1, MItem c2)
		{
			if (IsNumber(c2, 1)) return c1;
			if (IsNumber(c2, 0)) return 1;
			return c1 ^ c2;
		}

		// The derivative by the rules of sum, product, quotient, power and chain, as BelreRex's
		// Finish builds them; a function it has no rule for stays as Diff(function, variable).
		static MItem Derivative(MItem value, MItem variable)
		{
			if (!Contains(value, variable))
				return 0;
			if (value.Inverse)
			{
				MItem w = value.GetItemWithOptions(false, true);
				return -(Derivative(w, variable) / Power(w, 2));
			}
			if (value.Negative)
				return -Derivative(value.GetItemWithOptions(true, false), variable);
			if (Same(value, variable))
				return 1;

			if (value is MMatrix)
			{
				MMatrix matrix = new MMatrix(value);
				for (int i = matrix.Items.Length - 3; i >= 0; i--)
					matrix.Items[i] = Derivative(matrix.Items[i], variable);
				return matrix;
			}

			string text = value.Text;
			if (value.Type == TermType.Bracket)
				return Derivative(value[0], variable);
			if (value.Type == TermType.Operation)
			{
				if (text == GlobalParams.Operations[12])
				{
					MItem sum = 0;
					foreach (MItem item in value.Items)
					{
						MItem d = Derivative(item, variable);
						if (!IsNumber(d, 0)) sum = IsNumber(sum, 0) ? d : sum + d;
					}
					return sum;
				}
				if (text == GlobalParams.Operations[37] && value.Items.Length == 1)
					return -Derivative(value[0], variable);
				if (text == GlobalParams.Operations[37] && value.Items.Length == 2)
					return Derivative(value[0], variable) - Derivative(value[1], variable);
				if (text == GlobalParams.Operations[6])
				{
					// (uvw)' = u'vw + uv'w + uvw'
					MItem sum = 0;
					for (int i = 0; i < value.Items.Length; i++)
					{
						MItem term = Derivative(value[i], variable);
						if (IsNumber(term, 0)) continue;
						for (int j = 0; j < value.Items.Length; j++)
							if (j != i) term = Times(term, value[j]);
						sum = IsNumber(sum, 0) ? term : sum + term;
					}
					return sum;
				}
				if (text == GlobalParams.Operations[31] && value.Items.Length == 2)
				{
					// (u/v)' = (u'v - uv')/v^2
					MItem u = value[0], v = value[1];
					return (Times(Derivative(u, variable), v) - Times(u, Derivative(v, variable))) / Power(v, 2);
				}
				if (text == GlobalParams.Operations[2] && value.Items.Length == 2)
				{
					MItem u = value[0], v = value[1];
					MItem du = Derivative(u, variable);
					// (u^n)' = n u^(n-1) u'
					if (!Contains(v, variable))
						return Times(Times(v, Power(u, v.IsDouble() ? (MItem)(v.ToDouble() - 1) : v - 1)), du);
					// (a^v)' = a^v ln(a) v'
					MItem dv = Derivative(v, variable);
					if (!Contains(u, variable))
						return Times(Times(value, Call(Functions.Ln, u)), dv);
					// (u^v)' = u^v (v' ln(u) + v u'/u)
					return value * (Times(dv, Call(Functions.Ln, u)) + Times(v, du) / u);
				}
			}
			if (value.Type == TermType.Function && value.Items.Length == 1)
			{
				MItem a = value[0];
				MItem da = Derivative(a, variable);
				MItem outer = null;
				if (text == Functions.Ln) outer = (MItem)1 / a;
				else if (text == Functions.Lg) outer = (MItem)1 / (a * Call(Functions.Ln, 10));
				else if (text == Functions.Exp) outer = Call(Functions.Exp, a);
				else if (text == Functions.Sqrt) outer = (MItem)1 / (2 * Call(Functions.Sqrt, a));
				else if (text == Functions.Abs) outer = Call(Functions.Abs, a) / a;
				else if (text == Functions.Sin) outer = Call(Functions.Cos, a);
				else if (text == Functions.Cos) outer = -Call(Functions.Sin, a);
				else if (text == Functions.Tg) outer = (MItem)1 / Power(Call(Functions.Cos, a), 2);
				else if (text == Functions.Ctg) outer = -((MItem)1 / Power(Call(Functions.Sin, a), 2));
				else if (text == Functions.Sh) outer = Call(Functions.Ch, a);
				else if (text == Functions.Ch) outer = Call(Functions.Sh, a);
				else if (text == Functions.Th) outer = (MItem)1 / Power(Call(Functions.Ch, a), 2);
				else if (text == Functions.Cth) outer = -((MItem)1 / Power(Call(Functions.Sh, a), 2));
				else if (text == Functions.Arcsin) outer = (MItem)1 / Call(Functions.Sqrt, 1 - Power(a, 2));
				else if (text == Functions.Arccos) outer = -((MItem)1 / Call(Functions.Sqrt, 1 - Power(a, 2)));
				else if (text == Functions.Arctg) outer = (MItem)1 / (1 + Power(a, 2));
				else if (text == Functions.Arcctg) outer = -((MItem)1 / (1 + Power(a, 2)));
				if (outer != null)
					return Times(outer, da);
			}
			return MItem.Create(new MItem[] { value, variable }, Functions.Diff, TermType.Function, TermOrigin.UserDefined, false, false);
		}
	}
}
