using System.Collections.Generic;
using TalviMex.Manager;

namespace TalviMex.Math.Symbolic
{
	/// <summary>
	/// Shortenings the operators of MItem finish with.
	/// </summary>
	internal static class ItemHelper
	{
		public static void ReduceFraction(ref double num, ref double den)
		{
			MMath.FractionReduction(ref num, ref den);
		}

		/// <summary>
		/// The plain sum of two terms, each keeping its own sign.
		/// </summary>
		public static MItem Add(MItem c1, MItem c2)
		{
			return MItem.Create(new MItem[] { c1, c2 }, GlobalParams.Operations[12], TermType.Operation, TermOrigin.System, false, false);
		}

		// Splits a term of a sum into its numeric coefficient and the rest (null for a number):
		// 3*x gives 3 and x, -x gives -1 and x, 2*x*y gives 2 and x*y.
		static double Coefficient(MItem item, out MItem rest)
		{
			if (item.IsDouble())
			{
				rest = null;
				return item.ToDouble();
			}
			double coefficient = item.Negative ? -1 : 1;
			if (item.Text == GlobalParams.Operations[6] && item.Type == TermType.Operation && !item.Inverse)
			{
				List<MItem> others = new List<MItem>();
				foreach (MItem factor in item.Items)
				{
					if (factor.IsDouble())
						coefficient *= factor.ToDouble();
					else
						others.Add(factor);
				}
				if (others.Count == 0)
					rest = null;
				else if (others.Count == 1)
					rest = new MItem(others[0]);
				else
					rest = MItem.Create(others.ToArray(), item.Text, item.Type, item.Origin, false, false);
				return coefficient;
			}
			rest = item.GetItemWithOptions(true, false);
			return coefficient;
		}

		/// <summary>
		/// Gathers like terms of a sum, which differ only in their numeric coefficients, and the
		/// numbers: x+2*x+1+3 gives 3*x+4. Terms that cancel are dropped; a sum left with one term
		/// is that term, with no terms is 0.
		/// </summary>
		public static MItem SumShortening(MItem value)
		{
			if (value.Text != GlobalParams.Operations[12] || value.Type != TermType.Operation)
				return value;

			List<MItem> rests = new List<MItem>();
			List<double> coefficients = new List<double>();
			double number = 0;
			bool changed = false;
			foreach (MItem item in value.Items)
			{
				double coefficient = Coefficient(item, out MItem rest);
				if (rest == null)
				{
					if (number != 0 || coefficient == 0) changed = true;
					number += coefficient;
					continue;
				}
				if (coefficient == 0) changed = true;
				int i = rests.FindIndex(r => r.MathEqual(rest));
				if (i < 0)
				{
					rests.Add(rest);
					coefficients.Add(coefficient);
				}
				else
				{
					coefficients[i] += coefficient;
					changed = true;
				}
			}
			if (!changed)
				return value;

			List<MItem> items = new List<MItem>();
			for (int i = 0; i < rests.Count; i++)
			{
				if (coefficients[i] == 0) continue;
				if (coefficients[i] == 1) items.Add(rests[i]);
				else if (coefficients[i] == -1) items.Add(-rests[i]);
				else items.Add((MItem)coefficients[i] * rests[i]);
			}
			if (number != 0)
				items.Add(number);

			MItem result;
			if (items.Count == 0)
				result = 0;
			else if (items.Count == 1)
				result = items[0];
			else
				return MItem.Create(items.ToArray(), value.Text, value.Type, value.Origin, value.Negative, value.Inverse);
			if (value.Negative) result = -result;
			if (value.Inverse) result = MItem.Create(result.Items, result.Text, result.Type, result.Origin, result.Negative, !result.Inverse);
			return result;
		}

		/// <summary>
		/// Shortens a product at its root: its numbers are multiplied into one coefficient
		/// (MMath.NumberSimplifier), a zero coefficient makes it 0 and a product left with one
		/// factor is that factor.
		/// </summary>
		public static MItem RootShortening(MItem value)
		{
			if (value.Text != GlobalParams.Operations[6] || value.Type != TermType.Operation || value.Inverse)
				return value;
			MItem result = MMath.NumberSimplifier(value);
			if (result.IsDouble() && result.ToDouble() == 0)
				return 0;
			if (result.Text == GlobalParams.Operations[6] && result.Items.Length > 0 && result[0].IsDouble() && result[0].ToDouble() == 0)
				return 0;
			return result;
		}

		/// <summary>
		/// A product made by expanding brackets, shortened as the products of MItem are.
		/// </summary>
		public static MItem ShortenProduct(MItem value)
		{
			return RootShortening(value);
		}
	}
}
