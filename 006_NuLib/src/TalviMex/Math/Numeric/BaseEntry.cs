using System;
namespace TalviMex.Math.Numeric
{
	public abstract partial class BaseEntry
	{
		/// <summary>
		/// Each operation returns a new entry rather than altering this one.
		/// </summary>
		public abstract BaseEntry Com(BaseEntry value);
		public abstract BaseEntry Sub(BaseEntry value);
		public abstract BaseEntry Mul(BaseEntry value);
		public abstract BaseEntry Div(BaseEntry value);
		public abstract BaseEntry Pow(BaseEntry value);
		public abstract BaseEntry Clone();
		public abstract double ToDouble();
		/// <summary>
		/// Subclasses decide how each formatting argument is applied; the parameterless ToString
		/// passes 15, 15, TypeFraction, false.
		/// </summary>
		public abstract string ToString(int decimalPlaces, int exponentialThreshold, TalviMex.Manager.FractionsType fractionType, bool trailingZeros);

		protected BaseEntry()
		{
		}
	}
}
