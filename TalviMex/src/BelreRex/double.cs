using System;
using torronex;

namespace BelreRex
{
	/// <summary>
	/// Class TDouble - Class that defines the object - floatingpoint number with double precision (15-16 significant figures)
	/// </summary>
	public class TDouble
	{ 
		public double D;
		/// <summary>
		/// Constructor by default
		/// </summary>
		public TDouble(double D)
		{
			// NaN and infinity are rejected here, so every TDouble holds a finite value; overflow
			// from any arithmetic surfaces as this exception.
			if(double.IsNaN(D) || double.IsInfinity(D))
				throw new Exception(LangSelection.LanguageCanvas[43]);
			
			this.D = D;
		}

		/// <summary>
		/// Constructor - copy
		/// </summary>
		/// <param name="D">Class TDouble</param>
		public TDouble(TDouble D)
		{
			// The copy re-checks the source value because the field D is public and may have been
			// set to NaN or infinity after construction.
			if(double.IsNaN(D.D) || double.IsInfinity(D.D))
				throw new Exception(LangSelection.LanguageCanvas[43]);
			
			this.D = D.D;
		}

		#region implicit operator
		/// <summary>
		/// Operator to change the type double to TDouble
		/// </summary>
		/// <param name="value">The value of type double</param>
		/// <returns>The value of type TDouble</returns>
		public static implicit operator TDouble(double value)
		{
			return new TDouble(value);
		}
		/// <summary>
		/// Operator to change the TNumber to TDouble
		/// </summary>
		/// <param name="value">The value TNumber</param>
		/// <returns>The value TDouble</returns>
		public static implicit operator TDouble(TNumber value)
		{
			// Only a TNumber tagged as TDouble converts; a fraction or complex value throws
			// instead of being narrowed.
			EquVar eq_var =value.type;
			if(eq_var == EquVar.TDouble)
				return (TDouble)value.obj;
						
			throw new Exception(LangSelection.LanguageCanvas[6]);
		}
		#endregion

		#region operator
		/// <summary>
		/// Operator "+"
		/// </summary>
		public static TNumber operator +(TDouble c1, TDouble c2)
		{
			return c1.D + c2.D;
		}
		/// <summary>
		/// Operator "-"
		/// </summary>
		public static TNumber operator -(TDouble c1, TDouble c2)
		{
			return c1.D - c2.D;
		}
		/// <summary>
		/// Operator "*"
		/// </summary>
		public static TNumber operator *(TDouble c1, TDouble c2)
		{
			return c1.D * c2.D;
		}
		/// <summary>
		/// Operator "/"
		/// </summary>
		public static TNumber operator /(TDouble c1, TDouble c2)
		{
			// Division builds a reduced fraction, so 6/4 becomes 3/2, and a zero divisor throws
			// from the TDrob constructor.
			return new TNumber(new TDrob(new TDouble(c1), new TDouble(c2)));
		}
		/// <summary>
		/// Operator ">"
		/// </summary>
		public static bool operator >(TDouble c1, TDouble c2)
		{
			return (c1.D > c2.D);
		}
		/// <summary>
		/// Operator "<"
		/// </summary>
		public static bool operator <(TDouble c1, TDouble c2)
		{
			return (c1.D < c2.D);
		}
		/// <summary>
		/// Operator "=="
		/// </summary>
		public static bool operator ==(TDouble c1, TDouble c2)
		{
			return (c1.D == c2.D);
		}
		/// <summary>
		/// Operator "!="
		/// </summary>
		public static bool operator !=(TDouble c1, TDouble c2)
		{
			return !(c1 == c2);
		}
		
		/// <summary>
		/// Equals and GetHashCode keep reference semantics, so two TDouble values that are equal
		/// under == are still distinct keys in a hash table.
		/// </summary>
		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}
				
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		/// <summary>
		/// Operator "^"
		/// </summary>
		public TNumber Power(TNumber value)
		{
			if(value.type == EquVar.TDouble)
			{
				TDouble obj = (TDouble)value;
				// A zero base with a negative exponent would divide by zero, and 0^0 is treated as
				// undefined; both throw before Math.Pow is called.
				if(this.D == 0 && obj.D < 0)
					throw new Exception(LangSelection.LanguageCanvas[57]);
				if(this.D == 0 && obj.D == 0)
					throw new Exception(LangSelection.LanguageCanvas[11]);
				
				// The result passes through the constructor first, so an overflow to infinity
				// throws, and it is then rounded to 12 decimals.
				return new TDouble(Math.Pow(D,obj.D)).ToDouble(); 
			}
			else
				throw new Exception(LangSelection.LanguageCanvas[64]);

		}

		/// <summary>
		/// Operator "Sin"
		/// </summary>
		public TNumber Sin()
		{
			// In degree mode the argument is scaled by Decision.cp before Math.Sin, which works in
			// radians.
			return Math.Sin(LangSelection.corner_ISO == CornerType.Gradus?(new TDouble(this.D*Decision.cp.ToDouble(false))).D:this.D);
		}
		/// <summary>
		/// Operator "Cos"
		/// </summary>
		public TNumber Cos()
		{
			return Math.Cos((LangSelection.corner_ISO == CornerType.Gradus)?(new TDouble(this.D*Decision.cp.ToDouble(false))).D:this.D);
		}
		/// <summary>
		/// Operator "Tan"
		/// </summary>
		public TNumber Tan()
		{
			return Math.Tan((LangSelection.corner_ISO == CornerType.Gradus)?(new TDouble(this.D*Decision.cp.ToDouble(false))).D:this.D);	
		}

		/// <summary>
		/// Operator "Cot"
		/// </summary>
		public TNumber Cot()
		{
			// When the tangent is exactly zero the quotient is infinity and the TDouble conversion
			// throws, so cot(0) fails rather than returning infinity.
			return 1/ Math.Tan((LangSelection.corner_ISO == CornerType.Gradus)?(new TDouble(this.D*Decision.cp.ToDouble(false))).D:this.D);
		}
		/// <summary>
		/// Operator "Sign"
		/// </summary>
		public TDouble Sign()
		{
			if(this.D == 0)
				return 0;
			else if(this.D < 0)
				return -1;
			else
				return 1;
		}
		/// <summary>
		/// Operator "Identity"
		/// </summary>
		public TMatrix Identity()
		{
			// The size must be a whole number; a negative size passes this check and fails when
			// the array is created.
			if(Math.Round(this.D, 0) != this.D )
				throw new Exception(LangSelection.LanguageCanvas[12]);
			
			TMatrix mat = new TMatrix(new TComplex[(int)this.D,(int)this.D]);
			// Only the diagonal gets 1; every other cell is set to 0 explicitly.
			for(int i = 0; i < this.D; i++)
				for(int j = 0; j < this.D; j++)
					if(j == i)
						mat.unit[j,i] = 1;
					else
						mat.unit[j,i] = 0;
			return mat;
		}

		/// <summary>
		/// Operator "Matrix"
		/// </summary>
		public TMatrix Matrix(TDouble value)
		{
			// Both dimensions must be whole numbers; this value gives the rows and value gives the
			// columns.
			if( (Math.Round(this.D, 0) != this.D) || (Math.Round(value.D, 0) != value.D) )
				throw new Exception(LangSelection.LanguageCanvas[12]);
	
			TMatrix mat = new TMatrix(new TComplex[(int)this.D,(int)value.D]);
			for(int i = 0; i < value.D; i++)
				for(int j = 0; j < this.D; j++)
					mat.unit[j,i] = 0;
			return mat;
		}

		/// <summary>
		/// Operator "!"
		/// </summary>
		public TDouble Factorial()
		{
			// The loop works in double, so from about 171! upward the product becomes infinity and
			// the TDouble constructor throws.
			if( (Math.Round(this.D) == this.D) && this.D >= 0)
			{
				double i_each = 1;
				for(double i = 1; i <= this.D && !double.IsInfinity(i_each); i++)
					i_each *= i;
				return new TDouble(i_each);
			}
			throw new Exception(LangSelection.LanguageCanvas[66]);
		}

		/// <summary>
		/// Operator "mod value"
		/// </summary>
		public TNumber Mod(TDouble value)
		{
			// The C# % operator keeps the sign of the dividend, so -7 mod 3 gives -1; a zero
			// divisor yields NaN, which throws on conversion.
			return (this.D % value.D);
		}

		/// <summary>
		/// Operator "round value"
		/// </summary>
		public TNumber Round(TDouble value)
		{
			// The digit count is limited to 0..15, the range Math.Round accepts for decimals.
			if((Math.Round(value.D) == value.D) && value.D >= 0 && value.D <= 15)
				return Math.Round(this.D, (int)value.D);
			throw new Exception(LangSelection.LanguageCanvas[68] + " "+LangSelection.LanguageCanvas[12]+ " "+ LangSelection.LanguageCanvas[13]);
		}
		/// <summary>
		/// Operator "random"
		/// </summary>
		public TDouble Random()
		{
			// Random.Next returns a value in [0, n), so 5 gives 0..4; a negative argument throws
			// and a fractional part is truncated first.
			return (double)Decision.random.Next((int)this.D);
		}

		/// <summary>
		/// Operator "trunc"
		/// </summary>
		public TDouble Trunc()
		{
			// Math.Truncate rounds toward zero, so -2.7 becomes -2; values outside the Int32 range
			// are truncated as well.
			return Math.Truncate(D);
		}
		#endregion

		/// <summary>
		/// Conversion to double type, to round to 12 digits (because in System.Double 15-16 significant digits, but when doing calculations starts the error)
		/// </summary>
		/// <returns>The value of type double</returns>
		public double ToDouble()
		{
			// Rounding to 12 decimals hides accumulated error, so 0.1+0.2 becomes 0.3 here.
			return Math.Round(this.D, 12);
		}

		/// <summary>
		/// Image variable TDouble
		/// </summary>
		/// <returns>Massive EquImage</returns>
		public EquImage[] ToEI()
		{
			String2ArrayOfEquImage sai = new String2ArrayOfEquImage();
			return sai.Convert(this.ToString());
		}

		/// <summary>
		/// Line conversion variable TDouble
		/// </summary>
		/// <returns>String + exponent form</returns>
		public override string ToString()
		{
			// Values whose magnitude rounds to zero at 14 decimals are shown as "0".
			int round_value = 14;
			// The "E" format splits into mantissa and exponent, so 12345 with num_ISO=3 gives
			// "1.235E+004", mantissa "1.235" and exponent 4.
			string[] a = (this.D.ToString("E" + LangSelection.num_ISO)).Split('E');
			string int_part = IsNumber.LongNumber(a[0]);
			string exp = Convert.ToInt32(a[1]).ToString();

			if(int_part == "0" || Math.Round(Math.Abs(this.D), round_value) == 0)
				return "0";
			// Negative exponents below num_ISO and non-negative ones up to num_ISO are printed in
			// plain form; anything else uses the mantissa*{10}^{exp} markup.
			if((Math.Abs(Convert.ToInt32(exp)) < LangSelection.num_ISO && Convert.ToInt32(exp) < 0 ) || 
				(Math.Abs(Convert.ToInt32(exp)) < LangSelection.num_ISO + 1 && Convert.ToInt32(exp) >= 0) )
				return IsNumber.LongNumber(Math.Round(this.D, LangSelection.num_ISO));
			return int_part + "*{10}^{" +exp+"}";
		}
	}

	/// <summary>
	/// Class TDrob - Class that defines the object - fractional number
	/// </summary>
	public class TDrob
	{
		/// <summary>
		/// Numerator
		/// </summary>
		public TDouble num; 
		/// <summary>
		/// Denominator
		/// </summary>
		public TDouble den;
		/// <summary>
		/// Constructor by default
		/// </summary>
		public TDrob(TDouble num, TDouble den)
		{
			// A zero denominator throws here, so every TDrob has a non-zero denominator.
			if(den.D == 0)
				throw new Exception(LangSelection.LanguageCanvas[57]);


			// Zero is normalized to 0/1, so all zero fractions compare equal under ==.
			if(num.D == 0)
			{
				den = (TDouble)1;
			}
			else
			{
				// The sign moves to the numerator, so the denominator of a non-zero fraction is
				// always positive.
				if(den.D < 0)
				{
					num = -num.D;
					den = -den.D;
				}
				// A Euclidean GCD on the absolute values reduces the fraction; 6/4 gives a+b=2 and
				// becomes 3/2.
				if(den.D != 1 && num.D != 1)
				{
					double a = Math.Abs(num.D);
					double b = Math.Abs(den.D);
					while(a != 0 && b != 0)
					{
						if(a>b) a %= b;
						else b %= a;
					}
					// Dividing through num.D and den.D changes the TDouble objects the caller
					// passed in.
					num.D /= (a+b);
					den.D /= (a+b);
				}
			}
			this.num = num;
			this.den = den;
		}

		/// <summary>
		/// Constructor - copy
		/// </summary>
		public TDrob(double num, double den) : 
			this( (TDouble)num, (TDouble)den)
		{
		}
		
		/// <summary>
		/// Constructor - copy
		/// </summary>
		/// <param name="value">Class TDrob</param>
		public TDrob(TDrob value) : 
			this( (TDouble)value.num, (TDouble)value.den)
		{
		}

		#region implicit operator
		/// <summary>
		/// Operator to change the type double to TDrob
		/// </summary>
		/// <param name="value">The value of type double</param>
		/// <returns>The value of type TDrob</returns>
		public static implicit operator TDrob(double value)
		{
			return new TDrob(value, 1);
		}
		/// <summary>
		/// Operator to change the TDouble to TDrob
		/// </summary>
		/// <param name="value">The value TDouble</param>
		/// <returns>The value TDrob</returns>
		public static implicit operator TDrob(TDouble value)
		{
			return new TDrob(value,(TDouble)1);
		}
		/// <summary>
		/// Operator to change the TNumber to TDrob
		/// </summary>
		/// <param name="value">The value TNumber</param>
		/// <returns>The value TDrob</returns>
		public static implicit operator TDrob(TNumber value)
		{
			switch(value.type) {
				case EquVar.TDouble:
					return (TDouble)value.obj;
				case EquVar.TDrob:
					return (TDrob)value.obj;
				default:
					throw new Exception(LangSelection.LanguageCanvas[6]);
			}
		}
		#endregion
		#region operator
		/// <summary>
		/// Operator "+"
		/// </summary>
		public static TNumber operator +(TDrob c1, TDrob c2)
		{
			// The results go through a TNumber constructor taking numerator and denominator, so
			// they are reduced again.
			return new TNumber(c1.num.D * c2.den.D + c2.num.D * c1.den.D, c1.den.D * c2.den.D);
		}
		/// <summary>
		/// Operator "-"
		/// </summary>
		public static TNumber operator -(TDrob c1, TDrob c2)
		{
			return new TNumber(c1.num.D * c2.den.D - c2.num.D * c1.den.D, c1.den.D * c2.den.D);
		}
		/// <summary>
		/// Operator "*"
		/// </summary>
		public static TNumber operator *(TDrob c1, TDrob c2)
		{
			return new TNumber(c1.num.D * c2.num.D, c1.den.D * c2.den.D);
		}
		/// <summary>
		/// Operator "/"
		/// </summary>
		public static TNumber operator /(TDrob c1, TDrob c2)
		{
			// Division by a zero fraction produces a zero denominator, which throws in the TDrob
			// constructor.
			return new TNumber(c1.num.D * c2.den.D, c2.num.D * c1.den.D);
		}
		/// <summary>
		/// Operator ">"
		/// </summary>
		public static bool operator >(TDrob c1, TDrob c2)
		{
			return (c1.ToDouble(false) > c2.ToDouble(false));
		}
		/// <summary>
		/// Operator "<"
		/// </summary>
		public static bool operator <(TDrob c1, TDrob c2)
		{
			return (c1.ToDouble(false) < c2.ToDouble(false));
		}
		/// <summary>
		/// Operator "=="
		/// </summary>
		public static bool operator ==(TDrob c1, TDrob c2)
		{
			// Equality compares the reduced parts directly, which relies on the constructor's
			// normalization.
			return ((c1.num.D == c2.num.D) && (c1.den.D == c2.den.D));
		}
		/// <summary>
		/// Operator "!="
		/// </summary>
		public static bool operator !=(TDrob c1, TDrob c2)
		{
			return !(c1 == c2);
		}		
		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}
				
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		/// <summary>
		/// Operator "^"
		/// </summary>
		public BelreRex.TNumber Power(BelreRex.TDrob value)
		{
			// Fraction powers are done in complex form so negative bases with fractional exponents
			// give complex roots.
			return new TComplex((TComplex)this ).Power((TNumber)new TComplex((TComplex)value ));
			
		}

		#endregion

		/// <summary>
		/// Conversion to double type
		/// </summary>
		/// <param name="control">Whether to round the result</param>
		/// <returns>The value of type double</returns>
		public double ToDouble(bool control)
		{
			// With control false the raw quotient is returned without the 12-decimal rounding.
			if(!control)
				return num.D/den.D;
			return this.ToDouble();
		}

		/// <summary>
		/// Conversion to double type, to round to 12 digits (because in System.Double 15-16 significant digits, but when doing calculations starts the error)
		/// </summary>
		/// <returns>The value of type double</returns>
		public double ToDouble()
		{
			return new TDouble(num.D/den.D).ToDouble();
		}

		/// <summary>
		/// Image variable TDrob
		/// </summary>
		/// <returns>Massive EquImage</returns>
		public EquImage[] ToEI()
		{
			String2ArrayOfEquImage sai = new String2ArrayOfEquImage();
			return sai.Convert(this.ToString());
		}

		/// <summary>
		/// Line conversion variable TDrob
		/// </summary>
		/// <returns>Seven forms of recording numbers</returns>
		public override string ToString()
		{
			if(num.D == 0 || den.D == 1)
				return num.ToString();
			bool needToShow = false; // показывать ли дробь в любом случае
			bool minNumOfSymbols = false;
			//если пользователь выбрал дробный тип и дробь правильная то показывает дробью
			
			if(LangSelection.fraction_ISO == FractionType.fractional)
			{
				// In fractional mode a fraction whose numerator and denominator are both shorter
				// than num_ISO is always shown as num/den.
				if(num.D.ToString().Length < LangSelection.num_ISO && den.D.ToString().Length < LangSelection.num_ISO)
					minNumOfSymbols = true; //переменная нужна чтобы показывать дробь даже если она больше 
				// LangSelection.num_ISO + 2 всегда показываем дробь если так короче
				else
				{
					// Otherwise the value rounded to num_ISO+2 digits is turned back into a
					// fraction; if that fraction is short, it is shown as one.
					TDrob b = (TDrob)new TNumber(Math.Round(num.D/den.D, LangSelection.num_ISO+2));
					if(b.num.D.ToString().Length < LangSelection.num_ISO || b.den.D.ToString().Length < LangSelection.num_ISO)
						needToShow = true;
				}
			}

			// The sign is taken out of the braces so it is printed once, in front of the fraction.
			if(minNumOfSymbols) // {2/3}
				return (num.D < 0?"-":"") + "{"+num.ToString().TrimStart('-') + "}/{"+den.ToString() +"}";

			if(LangSelection.fraction_ISO == FractionType.mixed || needToShow) //esli beskonechnaia drobb
			{
				// Mixed mode rounds the value to num_ISO digits and checks whether it is still a
				// fraction.
				TNumber b = (TNumber)new TNumber(Math.Round(num.D/den.D, LangSelection.num_ISO));
				
				if(b.type == EquVar.TDrob) // esli bilo Drob to vivodim v vide Drobi
				{
					TDrob drob = (TDrob)b.obj;

					// esli posilsia dlina drobi to pishem v vide {dr}/{dr2}
					if(drob.num.D.ToString().Length > num.D.ToString().Length || drob.den.D.ToString().Length > den.D.ToString().Length)
						return (num.D < 0?"-":"") + "{"+num.ToString().TrimStart('-') + "}/{"+den.ToString() +"}";
					// esli net to etot vid
					return (drob.num.D < 0?"-":"") + "{"+drob.num.ToString().TrimStart('-') + "}/{"+drob.den.ToString() +"}";
				}
				else if(b.type == EquVar.TDouble)
				{
					TDouble c = (TDouble)b.obj;
					return c.ToString();
				}
				else
					throw new Exception(LangSelection.LanguageCanvas[6]);
				
			}
			// When no fraction display applies, the decimal value is shown instead.
			return new TDouble(num.D/den.D).ToString();
		}
		
	}
}
