/*
 * Supplies shared numeric helpers, a random generator and a lazily created e^i value, and extends
 * BaseEntry with a units expression, term conversion built on the subclass's formatted string, and
 * a guard that rejects operands carrying units.
 */
using System;

namespace TalviMex.Math.Numeric
{
	public class Constants
	{
		/// <summary>Random number generator.</summary>
		public static Random random = new Random();

		/// <summary>Cached value of e^i.</summary>
		private static TComplex ei = null;

		/// <summary>Convenience property. Value returned corresponds to e^i.</summary>
		public static TComplex EulerI
		{
			get
			{
				// The first read creates the value; later reads return that same instance.
				if (ei == null)
				{
					ei = new TComplex(0.540302305868139, 0.841470984807896);
				}
				return ei;
			}
		}
	}

	public abstract partial class BaseEntry
	{
		#region Unit conversion

		/// <summary>
		/// Starting at One marks an entry as unitless until Units is set.
		/// </summary>
		private TalviMex.Math.Symbolic.MItem units = TalviMex.Math.Symbolic.Constants.One;

		/// <summary>Expression for units (canonicalized).</summary>
		public TalviMex.Math.Symbolic.MItem Units
		{
			get { return units; }
			set { units = value; }
		}

		public virtual TalviMex.Manager.Term[] ToTerms()
		{
			// Uses 15 decimal places and an exponential threshold of 15, matching ToString().
			return ToTerms(15, 15, TalviMex.Manager.FractionsType.TypeFraction, false);
		}

		public virtual TalviMex.Manager.Term[] ToTerms(int decimalPlaces, int exponentialThreshold, TalviMex.Manager.FractionsType fractionType, bool trailingZeros)
		{
			// Terms come from the subclass's formatted string, so they follow its rounding and
			// fraction settings.
			return TalviMex.Manager.Converter.ToTerms( ToString(decimalPlaces, exponentialThreshold, fractionType, trailingZeros));
		}
		#endregion
		#region ToString

		public override string ToString()
		{
			return ToString(15, 15, TalviMex.Manager.FractionsType.TypeFraction, false);
		}
		#endregion

		#region Check for units
		/// <summary>Check args for units.</summary>
		/// <param name="args">Operands</param>
		public static void FireExceptionIfUnits(params BaseEntry[] args)
		{
			// Throws at the first operand whose units are not One; an empty argument list passes.
			for (int i = args.Length - 1; i >= 0; i--)
			{
				if (!args[i].Units.MathEqual(TalviMex.Math.Symbolic.Constants.One))
				{
					throw new TalviMex.Manager.EvaluationException(TalviMex.Manager.Errors.Undefined);
				}
			}
		}
		#endregion
	}
}
