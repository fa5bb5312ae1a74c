using System;
using System.Collections;
using torronex;

namespace BelreRex
{
	/// <summary>
	/// Class TComplex - Class that defines the object - complex number
	/// </summary>
	public class TComplex
	{
		/// <summary>
		/// Re
		/// </summary>
		public TInfinity Re;
		/// <summary>
		/// Im
		/// </summary>
		public TInfinity Im;
		/// <summary>
		/// Constructor by default
		/// </summary>                
		public TComplex(double Re, double Im)
		{
			// Both parts are stored as TInfinity, so every component carries a numerator, a
			// denominator and an infinity kind.
			this.Re = (TInfinity)Re;
			this.Im = (TInfinity)Im;
		}
		/// <summary>
		/// Constructor by default
		/// </summary>                
		public TComplex(TDouble Re, TDouble Im)
		{
			this.Re = (TInfinity)Re;
			this.Im = (TInfinity)Im;
		}

		/// <summary>
		/// Constructor by default
		/// </summary>
		public TComplex(TDrob Re, TDrob Im)
		{
			this.Re = (TInfinity)Re;
			this.Im = (TInfinity)Im;
		}

		/// <summary>
		/// Constructor by default
		/// </summary>
		public TComplex(TInfinity Re, TInfinity Im)
		{
			this.Re = Re;
			this.Im = Im;
		}

		/// <summary>
		/// Constructor by default
		/// </summary>
		public TComplex(TComplex value)
		{
			this.Re = value.Re;
			this.Im = value.Im;
		}

		#region implicit operator
		/// <summary>
		/// Operator to change the type double to TComplex
		/// </summary>
		/// <param name="value">The value of type double</param>
		/// <returns>The value of type TComplex</returns>
		public static implicit operator TComplex(double value)
		{
			return new TComplex(value, 0);
		}
		/// <summary>
		/// Operator to change the TDouble to TComplex
		/// </summary>
		/// <param name="value">The value of type TDouble</param>
		/// <returns>The value of type TComplex</returns>
		public static implicit operator TComplex(TDouble value)
		{
			return new TComplex(value,(TDouble)0);
		}
		/// <summary>
		/// Operator to change the TDrob to TComplex
		/// </summary>
		/// <param name="value">The value of TDrob</param>
		/// <returns>The value of TComplex</returns>
		public static implicit operator TComplex(TDrob value)
		{
			return new TComplex(value,(TDrob)0);
		}

		/// <summary>
		/// Operator to change the TInfinity to TComplex
		/// </summary>
		/// <param name="value">The value of TInfinity</param>
		/// <returns>The value of TComplex</returns>
		public static implicit operator TComplex(TInfinity value)
		{
			return new TComplex(value, (TInfinity)0);
		}
		/// <summary>
		/// Оператор приведения типа TNumber к типу TComplex
		/// </summary>
		/// <param name="value">The value of TNumber</param>
		/// <returns>The value of TComplex</returns>
		public static implicit operator TComplex(TNumber value)
		{
			// Every real number type widens to a complex value with a zero imaginary part; any
			// other tag throws.
			switch(value.type)
			{
				case EquVar.TDouble:
					return (TDouble)value.obj;
				case EquVar.TDrob:
					return (TDrob)value.obj;
				case EquVar.TInfinity:
					return (TInfinity)value.obj;
				case EquVar.TComplex:
					return (TComplex)value.obj;
				default:
					throw new Exception(LangSelection.LanguageCanvas[6]);
			}
		}
		#endregion
		#region operator
		/// <summary>
		/// Operator "+"
		/// </summary>
		public static TNumber operator +(TComplex c1, TComplex c2)
		{
			return new TNumber(c1.Re + c2.Re, c1.Im + c2.Im);		
		}

		/// <summary>
		/// Operator "-"
		/// </summary>
		public static TNumber operator -(TComplex c1, TComplex c2)
		{
			return new TNumber(c1.Re - c2.Re, c1.Im - c2.Im);		
		}

		/// <summary>
		/// Operator "*"
		/// </summary>
		public static TNumber operator *(TComplex c1, TComplex c2)
		{
			// The static multiZero flag makes 0*inf give 0 while these products are computed and
			// is reset afterwards; it is shared process-wide state.
			TInfinity.multiZero = true; // 0*inf=0
			// Product: (a+bi)(c+di) = (ac-bd) + (ad+bc)i, so (1+2i)(3+4i) = -5+10i.
			TNumber number = new TNumber((c1.Re * c2.Re) - (c1.Im * c2.Im), (c1.Re * c2.Im) + (c2.Re * c1.Im)); // 0*inf=0
			TInfinity.multiZero = false;
			return number;
		}
		
		/// <summary>
		/// Operator "/"
		/// </summary>
		public static TNumber operator /(TComplex c1, TComplex c2)
		{
			TInfinity.multiZero = true; // 0*inf=0
			// Quotient: multiply by the conjugate and divide by |c2|²; (1+i)/(1-i) gives 0/2 +
			// 2/2·i = i.
			TNumber number = new TNumber( ((c1.Re * c2.Re) + (c1.Im * c2.Im)) / ((c2.Re * c2.Re) + (c2.Im * c2.Im)), ((c2.Re * c1.Im) - (c1.Re * c2.Im))/ ((c2.Re * c2.Re) + (c2.Im * c2.Im)) ); // 0*inf=0
			TInfinity.multiZero = false;
			return number;
		}
		
		/// <summary>
		/// Operator "=="
		/// </summary>
		public static bool operator ==(TComplex c1, TComplex c2)
		{
			return ((c1.Re == c2.Re) && (c1.Im == c2.Im));
		}
		
		/// <summary>
		/// Оператор "!="
		/// </summary>
		public static bool operator !=(TComplex c1, TComplex c2)
		{
			return !(c1 == c2);
		}

		/// <summary>
		/// Метод, возвращающий сравнение объектов
		/// </summary>
		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

		/// <summary>
		/// Метод, возвращающий хэш КОДА объекта
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Operator "^"
		/// </summary>
		public TNumber Power(TNumber value)
		{
			if(value.type == EquVar.TComplex || value.type == EquVar.TDouble || value.type == EquVar.TDrob)
			{
				TComplex obj = (TComplex)value;
				// A zero base with a negative real exponent would divide by zero and throws.
				if(this.Re.num.D == 0 && this.Im.num.D == 0 && obj.Re.num.D < 0)
					throw new Exception(LangSelection.LanguageCanvas[57]);
				// A zero base with any non-zero exponent gives 0; a zero exponent gives 1,
				// including for 0^0.
				if(this.Re.num.D == 0 && this.Im.num.D == 0)
					if(obj.Re.num.D != 0 || obj.Im.num.D != 0)
						return (double)0;
				
				if(obj.Re.num.D == 0 && obj.Im.num.D == 0)
					return (double)1;
				
				double obj_re = obj.Re.ToDouble(false);
				double obj_im = obj.Im.ToDouble(false);
				double lnz= Math.Log(this.Abs().ToDouble(false));
				double arg_cycle = 0;
				// Uses the polar form z^w = exp(w·ln|z| + w·i·arg). For a base in the third
				// quadrant, arg gets 2π added.
				double arg = this.Arg().ToDouble(false) 
					+ ((this.Re.num.D < 0 && this.Im.num.D < 0)?2*Math.PI:0);
				
				int p = 1; // number of roots
				int k = 1; // number of steps
				// For a real exponent with a small denominator, p and k equal that denominator, so
				// x^(1/3) produces three roots spaced 2π/3 apart.
				if(obj_im == 0 && obj.Re.den.D < 100)
				{
					k = p = Convert.ToInt32(obj.Re.den.D); // On what part obj.Re in integer
					// 3/9, if Im = 0 then denominator in 3 step equal denominator in 9
				}
				// For a third-quadrant base, arg_cycle takes back the 2π added above.
				if(this.Re.num.D / this.Re.den.D < 0 && Math.Round(this.Im.num.D / this.Im.den.D, 10) < 0)
					arg_cycle = -2*Math.PI;
				
				TSystem answers = new TSystem(new TMatrix[p]);

				// Each step i turns the angle by a further 2π·i·Re(w), giving the i-th branch of
				// the power.
				for(int i = 0; i < k; i++)
				{
					double r = Math.Exp( obj_re*lnz - obj_im*(arg+arg_cycle + (2*Math.PI)*i)   ); // we get |z| нельзя k раньше означить тк  в последнем шаге нам надо постоянно получать даже дробнный квадратный корни => k =p
					double fi = obj_im*lnz+ obj_re*(arg + arg_cycle)+ obj_re*2*Math.PI*i; // следующий угол, сколько еще надо повернуть, сам поворот (корни)

					answers.matrix[i] = new TComplex((TDrob)new TNumber(r*Math.Cos(fi)), (TDrob)new TNumber(r*Math.Sin(fi)));

					// RealForcibly returns only the first branch, without looking at whether it is
					// real.
					if(LangSelection.ansType_ISO == AnswerType.RealForcibly)
						return (TNumber)answers.matrix[0];

					// RealFinish returns the first branch with a zero imaginary part; if none
					// exists, it returns the first branch.
					if(LangSelection.ansType_ISO ==  AnswerType.RealFinish)
					{
						// print root if not complex
						if(answers.matrix[i].unit[0,0].Im.ToDouble() == 0)
							return (TNumber)answers.matrix[i].unit[0,0].Re;
						// print first if don have real root
						if(i == k - 1)
							return (TNumber)answers.matrix[0];
					}
				}

				// карманы для изменений системы
				Stack real_sistem = new Stack();
				Stack complex_sistem = new Stack();

				// оставляем только реальные корни
				if(LangSelection.ansType_ISO == AnswerType.Real)
				{
					// Real mode keeps the real roots; the stack is drained from the end so they
					// keep their branch order.
					for(int i = 0; i < answers.matrix.Length; i++)
						if(answers.matrix[i].unit[0,0].Im.ToDouble() == 0)
							real_sistem.Push(answers.matrix[i].unit[0,0].Re);
					answers = new TSystem(new TMatrix[real_sistem.Count]);
					for(int i = answers.matrix.Length-1; i >= 0; i--)
						answers.matrix[i] = (TDrob)real_sistem.Pop();
				}
				// записываем только мнимую часть
				else if(LangSelection.ansType_ISO == AnswerType.Complex)
				{
					// Complex mode keeps only the imaginary parts of the non-real roots, in branch
					// order.
					for(int i = 0; i < answers.matrix.Length; i++)
						if(answers.matrix[i].unit[0,0].Im.ToDouble() != 0)
							complex_sistem.Push(answers.matrix[i].unit[0,0].Im);
					answers = new TSystem(new TMatrix[complex_sistem.Count]);
					for(int i = answers.matrix.Length-1; i >= 0; i--)
						answers.matrix[i] = (TDrob)complex_sistem.Pop();
				}

				// проверка не равна ли она нулю (тогда ошибка что нету корня)
				if(answers.matrix.Length ==0)
					throw new Exception(LangSelection.LanguageCanvas[70]);
				// Root sets, even with a single root, are returned as a TSystem.
				return (TNumber)answers;
			}
			else
				throw new Exception(LangSelection.LanguageCanvas[64]);
		}

		/// <summary>
		/// Operator "Cartesian to Polar coordinates"
		/// </summary>
		/// <returns>TNumber</returns>
		public TNumber xy2pol()
		{
			// Only the real and imaginary parts are used as the x and y coordinates.
			TComplex x = (TComplex)this.Re;
			TComplex y = (TComplex)this.Im;
			return x.xy2pol(y);
		}

		/// <summary>
		/// Operator "Cartesian to Polar coordinates"
		/// </summary>
		/// <param name="value">The value of type TComplex</param>
		/// <returns>TNumber</returns>
		public TNumber xy2pol(TComplex value)
		{
			// Both coordinates must be real; they are combined into x+iy to get the radius and
			// angle.
			if(this.Im.num.D != 0 || value.Im.num.D != 0)
				throw new Exception(LangSelection.LanguageCanvas[59]);

			TComplex comp = new TComplex(this.Re, value.Re);
			TMatrix[] mat = new TMatrix[2];
			mat[0] = (TDrob)comp.Abs();
			// In degree mode the angle is divided by Decision.cp to convert from radians.
			mat[1] = (TDrob)((TNumber)comp.Arg()*(LangSelection.corner_ISO == CornerType.Gradus? (TDrob)1 / Decision.cp:(TNumber)1));
			return new TSystem(mat);
		}

		/// <summary>
		/// Operator "Polar to Cartesian coordinates"
		/// </summary>
		/// <param name="value">The value of type TComplex</param>
		/// <returns>TNumber</returns>
		public TNumber pol2xy(TComplex value)
		{
			if(this.Im.num.D != 0 || value.Im.num.D != 0)
				throw new Exception(LangSelection.LanguageCanvas[59]);

			TMatrix[] mat = new TMatrix[2];
			// Uses x = r·cos θ and y = r·sin θ; the trig functions apply the degree setting
			// themselves.
			mat[0] = (TDrob)((TNumber)this*value.Cos());
			mat[1] = (TDrob)((TNumber)this*value.Sin());
			return new TSystem(mat);
		}

		/// <summary>
		/// Operator "Sin"
		/// </summary>
		/// <returns>TNumber</returns>
		public TNumber Sin()
		{
			// An infinite imaginary part cannot go into the exponential form and throws.
			if(this.Im.inf != InfType.val)
				throw new Exception(LangSelection.LanguageCanvas[11]);

			TComplex comp = this;
			if(LangSelection.corner_ISO == CornerType.Gradus)
				comp *= Decision.cp;
			// Decision.ei raised to the argument gives ei; then sin z = (ei - 1/ei)/(2i).
			TComplex ei = (TComplex)Decision.ei.Power(comp);
			return ( ei - (TComplex)(1/ei) ) / ((TComplex)2*new TComplex(0,1));
		}

		/// <summary>
		/// Operator "Cos"
		/// </summary>
		/// <returns>TNumber</returns>
		public TNumber Cos()
		{
			if(this.Im.inf != InfType.val)
				throw new Exception(LangSelection.LanguageCanvas[11]);
			
			TComplex comp = this;
			if(LangSelection.corner_ISO == CornerType.Gradus)
				comp *= Decision.cp;
			TComplex ei = (TComplex)Decision.ei.Power(comp);
			// cos z = (ei + 1/ei)/2.
			return ( ei + (TComplex)(1/ei) ) / (TNumber)2 ;
		}

		/// <summary>
		/// Operator "Tan"
		/// </summary>
		/// <returns>TNumber</returns>
		public TNumber Tan()
		{
			if(this.Im.inf != InfType.val)
				throw new Exception(LangSelection.LanguageCanvas[11]);

			TComplex comp = this;
			if(LangSelection.corner_ISO == CornerType.Gradus)
				comp *= Decision.cp;
			TComplex ei = (TComplex)Decision.ei.Power(comp);
			// tan z = (ei²-1)/(i(ei²+1)), which avoids a separate call for 1/ei.
			return (ei*ei - 1) / ( new TComplex(0,1)*(ei*ei + 1) );
		}
		
		/// <summary>
		/// Operator "Cot"
		/// </summary>
		/// <returns>TNumber</returns>
		public TNumber Cot()
		{
			if(this.Im.inf != InfType.val)
				throw new Exception(LangSelection.LanguageCanvas[11]);

			TComplex comp = this;
			if(LangSelection.corner_ISO == CornerType.Gradus)
				comp *= Decision.cp;
			TComplex ei = (TComplex)Decision.ei.Power(comp);
			// cot z = i(1 + 2/(ei²-1)), which is the same as i(ei²+1)/(ei²-1).
			return (new TComplex(0,1)*(1 + (TNumber)2/(ei*ei-(TNumber)1) ));
		}

		/// <summary>
		/// Operator "SinA"
		/// </summary>
		/// <returns>TNumber</returns>
		public TNumber ASin()
		{
			// asin z = -i·ln(iz + √(1-z²)); the square root is the 1/2 power, whose form depends
			// on the answer-type setting.
			TComplex a = (TComplex)(new TComplex(0, 1)*this + (new TComplex( (TComplex)((TNumber)1 - this*this)).Power((TNumber)new TDrob(1,2))));
			// In degree mode the radian result is multiplied by Decision.cpr.
			TComplex cp = (LangSelection.corner_ISO == CornerType.Gradus)?Decision.cpr : new TComplex(1,0);
			return  ((TNumber)new TComplex(0, -1)*(TNumber)a.Ln()*(TNumber)cp);
		}

		/// <summary>
		/// Operator "CosA"
		/// </summary>
		/// <returns>TNumber</returns>
		public TNumber ACos()
		{
			// acos z = -i·ln(z + i√(1-z²)).
			TComplex a = (TComplex)(this + (TNumber)new TComplex(0, 1)*(new TComplex( (TComplex)((TNumber)1 - this*this)).Power((TNumber)new TDrob(1,2))));
			TComplex cp = (LangSelection.corner_ISO == CornerType.Gradus)?Decision.cpr : new TComplex(1,0);
			return  ((TNumber)new TComplex(0, -1)*(TNumber)a.Ln()*(TNumber)cp);
		}

		/// <summary>
		/// Operator "TanA"
		/// </summary>
		/// <returns>TNumber</returns>
		public TNumber ATan()
		{
			// atan z = (-i/2)·ln((1+iz)/(1-iz)); z = ±i makes a denominator zero.
			TComplex a = (TComplex)((1+new TComplex(0, 1)*this)/(1-new TComplex(0, 1)*this) );
			TComplex cp = (LangSelection.corner_ISO == CornerType.Gradus)?Decision.cpr : 1;
			return ((TNumber)new TComplex((TDrob)0,new TDrob(-1,2))*
				(TNumber)a.Ln()*(TNumber)cp);
		}

		/// <summary>
		/// Operator "CotA"
		/// </summary>
		/// <returns>TNumber</returns>
		public TNumber ACot()
		{
			// In degree mode the constant π/2 is scaled by Decision.cpr to match the ATan result.
			TComplex cp = (LangSelection.corner_ISO == CornerType.Gradus)?Decision.cpr : 1;
			return (TNumber)(Math.PI/2)*(TNumber)cp - ATan();
		}

		/// <summary>
		/// Operator "SinH"
		/// </summary>
		/// <returns>TNumber</returns>
		public TNumber SinH()
		{
			TComplex comp = this;
			if(LangSelection.corner_ISO == CornerType.Gradus)
				comp *= Decision.cp;
			// The hyperbolic functions use e^z in place of Decision.ei, with the same degree
			// scaling applied to the argument.
			TComplex ei = (TComplex)(new TNumber(Math.E)).Power(comp);
			return ( ei - (TComplex)(1/ei) ) / (TNumber)2;
		}

		/// <summary>
		/// Operator "CosH"
		/// </summary>
		/// <returns>TNumber</returns>
		public TNumber CosH()
		{
			TComplex comp = this;
			if(LangSelection.corner_ISO == CornerType.Gradus)
				comp *= Decision.cp;
			TComplex ei = (TComplex)(new TNumber(Math.E)).Power(comp);
			return ( ei + (TComplex)(1/ei) ) / (TNumber)2 ;
		}

		/// <summary>
		/// Operator "TanH"
		/// </summary>
		/// <returns>TNumber</returns>
		public TNumber TanH()
		{
			TComplex comp = this;
			if(LangSelection.corner_ISO == CornerType.Gradus)
				comp *= Decision.cp;
			TComplex ei = (TComplex)(new TNumber(Math.E)).Power(comp);
			// tanh z = (e^z - e^-z)/(e^z + e^-z).
			return (ei - (TComplex)(1/ei))/
				(ei + (TComplex)(1/ei));
		}
		
		/// <summary>
		/// Operator "CotH"
		/// </summary>
		/// <returns>TNumber</returns>
		public TNumber CotH()
		{
			TComplex comp = this;
			if(LangSelection.corner_ISO == CornerType.Gradus)
				comp *= Decision.cp;
			TComplex ei = (TComplex)(new TNumber(Math.E)).Power(comp);
			return ( ei + (TComplex)(1/ei) ) / (ei - (TComplex)(1/ei));
		}

		/// <summary>
		/// Operator "SinHA"
		/// </summary>
		/// <returns>TNumber</returns>
		public TNumber ASinH()
		{
			// asinh z = ln(z + √(z²+1)).
			TComplex a = (TComplex)(this + new TComplex((TComplex)(this*this+(TNumber)1)).Power((TNumber)new TDrob(1,2)));
			TComplex cp = (LangSelection.corner_ISO == CornerType.Gradus)?Decision.cpr : 1;
			return  ((TNumber)a.Ln()*(TNumber)cp);
		}

		/// <summary>
		/// Operator "CosHA"
		/// </summary>
		/// <returns>TNumber</returns>
		public TNumber ACosH()
		{
			// acosh z = ln(z + √(z+1)·√(z-1)), the principal value on both sides of zero.
			TComplex a = (TComplex)(this + new TComplex((TComplex)(this+1)).Power((TNumber)new TDrob(1,2))*new TComplex((TComplex)(this-1)).Power((TNumber)new TDrob(1,2)));
			TComplex cp = (LangSelection.corner_ISO == CornerType.Gradus)?Decision.cpr : 1;
			return  ((TNumber)a.Ln()*(TNumber)cp);
		}

		/// <summary>
		/// Operator "TanHA"
		/// </summary>
		/// <returns>TNumber</returns>
		public TNumber ATanH()
		{
			// atanh z = ½·ln((1+z)/(1-z)); z = 1 gives a zero divisor.
			TComplex a = (TComplex)((1+this)/(1-this) );
			TComplex cp = (LangSelection.corner_ISO == CornerType.Gradus)?Decision.cpr : 1;
			return ((TNumber)new TDrob(1, 2)*
				(TNumber)a.Ln()*(TNumber)cp);
		}

		/// <summary>
		/// Operator "CotAH"
		/// </summary>
		/// <returns>TNumber</returns>
		public TNumber ACotH()
		{
			// acoth z = ½·ln((z+1)/(z-1)); z = 1 gives a zero divisor.
			TComplex a = (TComplex)((this+1)/(this-1) );
			TComplex cp = (LangSelection.corner_ISO == CornerType.Gradus)?Decision.cpr : 1;
			return ((TNumber)new TDrob(1, 2)*
				(TNumber)a.Ln()*(TNumber)cp);
		}
		#endregion

		/// <summary>
		/// Returns the modulus of a complex value
		/// </summary>
		/// <returns>Type TDrob</returns>
		public TDrob Abs()
		{
			// |a/b + (c/d)i| = √(a²d² + c²b²)/(bd), so the radicand stays in whole-number
			// products; 3/1+4/1·i gives 5/1.
			return new TDrob
				(
				Math.Sqrt(this.Re.num.D*this.Re.num.D*this.Im.den.D*this.Im.den.D + this.Im.num.D*this.Im.num.D*this.Re.den.D*this.Re.den.D),
				Math.Sqrt(this.Re.den.D*this.Re.den.D*this.Im.den.D*this.Im.den.D));
		}

		/// <summary>
		/// Method to calculate the angle of a complex number [-PI:PI]
		/// </summary>
		/// <returns>Type TDrob</returns>
		public TDrob Arg()
		{
			if(this.Re.num.D == 0 && this.Im.num.D == 0)
				throw new Exception(LangSelection.LanguageCanvas[7]);
			
			double arg = 0;
			// Pure imaginary values give ±π/2. A negative real part adds or subtracts π according
			// to the sign of Im, so arg stays in [-π, π].
			if(this.Re.num.D == 0)
				arg = Math.Sign( this.Im.num.D) * Math.PI / 2;
			else if(this.Re.num.D > 0)
				arg = Math.Atan2(this.Im.num.D * this.Re.den.D,this.Im.den.D * this.Re.num.D);
			else if(this.Re.num.D < 0)
				if(this.Im.num.D >= 0)
					arg = Math.PI+Math.Atan(this.Im.num.D*this.Re.den.D/(this.Im.den.D*this.Re.num.D));
				else
					arg = Math.Atan(this.Im.num.D*this.Re.den.D/(this.Im.den.D*this.Re.num.D))-Math.PI;
			return new TDrob(arg,1);
		}
		
		/// <summary>
		/// Natural logarithm complex 
		/// </summary>
		/// <returns>Type TComplex</returns>
		public TComplex Ln()
		{
			if(this.Im.inf != InfType.val)
				throw new Exception(LangSelection.LanguageCanvas[11]);
			// An infinite real part uses the TInfinity logarithm of that part alone.
			if(this.Re.inf != InfType.val)
				return (TComplex)this.Re.Ln();
			// ln 0 is represented by the TInfinity value built from InfType._inf.
			if(this.Re.num.D == 0 && this.Im.num.D == 0)
				return new TComplex(new TInfinity(InfType._inf),(TInfinity)0);
			
			TDrob re = this.Abs();
			TDrob im = this.Arg();
			// ln z = ln|z| + i·arg z, the principal branch.
			return new TComplex(Math.Log(re.num.D/re.den.D), im.num.D/im.den.D);
		}

		/// <summary>
		/// Algorithm to find the logarithm of the complex number
		/// </summary>
		/// <param name="Base">Base of the logarithm</param>
		/// <returns>Type TComplex</returns>				  
		public TComplex Log(TComplex Base)
		{
			return (TComplex)(this.Ln()/Base.Ln());
		}

		/// <summary>
		/// The translation of the complex number in a double
		/// </summary>
		/// <returns>Type double</returns>
		public double ToDouble()
		{			
			// A value with a non-zero imaginary part has no real equivalent and returns NaN.
			if(Im.ToDouble() != 0)
				return Double.NaN;
			return Re.ToDouble();
		}

		/// <summary>
		/// The translation of the complex number in an image line
		/// </summary>
		/// <returns>Type EquImage</returns>
		public EquImage[] ToEI()
		{
			String2ArrayOfEquImage sai = new String2ArrayOfEquImage();
			return sai.Convert(this.ToString());
		}

		/// <summary>
		/// The translation of the complex number in an line
		/// </summary>
		/// <returns>Line complex number'</returns>
		public override string ToString()
		{
			string x = this.Re.ToString();
			string y = this.Im.ToString();
			// Unit imaginary parts are printed as i or -i with no coefficient, and a negative part
			// uses its own minus sign instead of an added "+".
			if(x !="0" && y !="0")
			{
				if(y=="-1")
					return x + "-i";
				else if(y=="1")
					return x + "+i";
				else if(y.StartsWith("-"))
					return x + y + "*i";
				else
					return x + "+" + y + "*i";
			}
			else if(x=="0" && y !="0")
			{
				if(y=="-1")
					return "-i";
				else if(y=="1")
					return "i";
				else
					return  y   + "*i";
			}
			else if(y=="0" && x !="0")
				return x;
			else
				return "0";
		}
	}
}
