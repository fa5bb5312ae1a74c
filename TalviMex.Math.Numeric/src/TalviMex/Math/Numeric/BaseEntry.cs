using System;
namespace TalviMex.Math.Numeric
{
	public abstract partial class BaseEntry
	{
		/// <summary>
		/// Each operation returns a new entry rather than altering this one.
		/// </summary>
		public abstract BaseEntry Add(BaseEntry value);
		/// <summary>
		/// The other operations go through TNumber's operators, which pick the operation by the
		/// kinds of both operands; a pair no operator takes throws TypeConversionError.
		/// </summary>
		public virtual BaseEntry Sub(BaseEntry value)
		{
			return (new TNumber((object)this) - new TNumber((object)value)).obj;
		}
		public virtual BaseEntry Mul(BaseEntry value)
		{
			return (new TNumber((object)this) * new TNumber((object)value)).obj;
		}
		public virtual BaseEntry Div(BaseEntry value)
		{
			return (new TNumber((object)this) / new TNumber((object)value)).obj;
		}
		public virtual BaseEntry Pow(BaseEntry value)
		{
			return new TNumber((object)this).Power(new TNumber((object)value)).obj;
		}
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
