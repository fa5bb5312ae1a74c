/*
 * Holds a shared Random and three numeric constants that are built on first read. Each getter
 * compares its cached field with 0.0 and, on a match, builds the value from fixed TDouble ratios,
 * so later reads reuse the same instance.
 */
using System;
using TalviMex.Math.Numeric;

namespace NuLib
{
	public class Constants
	{
		public Constants()
		{
		}
		public static Random random = new Random();

		/// <summary>
		/// Zero marks a value that is not built yet; the matching getter replaces it on first
		/// access.
		/// </summary>
		private static TFraction CP = 0.0;
		private static TComplex EI = 0.0;
		private static TComplex CPR = 0.0;

		public static TFraction cp
		{
			get
			{
				if(CP==0.0)
				{
					CP=new TFraction(
						new TDouble(1.3751020e+06),
						new TDouble(7.8787541e+07)
						);
				}
				return CP;
			}
		}
		public static TComplex ei
		{
			get
			{
				if(EI==0.0)
				{
					EI=new TComplex(
						new TFraction(new TDouble(4.7798400e+06),new TDouble(8.8466030e+06)),
						new TFraction(new TDouble(2.1580550e+06),new TDouble(2.5646220e+06))
						);
				}
				return EI;
			}
		}
		public static TComplex cpr
		{
			get
			{
				if(CPR==0.0)
				{
					CPR=new TComplex(
						new TFraction(new TDouble(8.57374503e+08), new TDouble(1.4964008e+07)),
						new TFraction(new TDouble(0.0),new TDouble(1.0))
						);
				}
				return CPR;
			}
		}
	}
}
