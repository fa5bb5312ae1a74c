/*
 * Holds one real value, or a text token, for expression evaluation, and supplies its arithmetic,
 * comparisons, rounding, trigonometry and matrix builders. Sums, differences and products are
 * computed on the double field and converted to TNumber. Division builds an exact TFraction from
 * copies of both operands. The numeric constructors reject NaN and infinity with an
 * EvaluationException, and several operations wrap their double results in a new TDouble so that
 * overflow surfaces as that same error. Display text comes from TFraction's static formatter
 * unless the value is text.
 */
using System;
using torronex;

namespace TalviMex.Math.Numeric
{
    using Math = System.Math;
    using TalviMex.Manager;

    public class TDouble : BaseEntry
    {
        /// <summary>
        /// The numeric value, left at 0 for a text value; TFraction's reduction divides this field
        /// in place on the objects it receives.
        /// </summary>
        public double D;

        /// <summary>Set for a text value (a string in the expression); its text is in Text and D is 0.</summary>
        public bool isText;
        public string Text;

        /// <summary>A text value, as a token of the expression gives it.</summary>
        public TDouble(string text)
        {
            this.isText = true;
            this.Text = text;
        }

        public TDouble(double D)
        {
            // NaN and both infinities are rejected, all reported as exceeding the maximum positive
            // number, so a value built here is finite.
            if (double.IsNaN(D) || double.IsInfinity(D) == true)
            {
                throw new EvaluationException(Errors.ResultIsAboveMaxAllowedPositiveNumber);
            }
            this.D = D;
        }
        public TDouble(TDouble D)
        {
            // Only the numeric part is checked; a text source passes because its D is 0.
            if (double.IsNaN(D.D) || double.IsInfinity(D.D) == true)
            {
                throw new EvaluationException(Errors.ResultIsAboveMaxAllowedPositiveNumber);
            }
            this.D = D.D;
            this.isText = D.isText;
            this.Text = D.Text;
        }

        public static implicit operator TDouble(double value)
        {
            return new TDouble(value);
        }
        public static implicit operator TDouble(TNumber value)
        {
            if (value.obj is TDouble)
            {
                // Returns the very object held by value, not a copy, so later changes to its
                // fields show through value as well.
                return (TDouble)value.obj;
            }
            else
            {
                throw new EvaluationException(Errors.TypeConversionError);
            }
        }
        
        public static TNumber operator +(TDouble c1, TDouble c2)
        {
            return (TNumber)(c1.D + c2.D); 
        }
        public static TNumber operator -(TDouble c1, TDouble c2)
        {
            return (TNumber)(c1.D - c2.D); 
        }
        public static TNumber operator *(TDouble c1, TDouble c2)
        {
            return (TNumber)(c1.D * c2.D); 
        }
        /// <summary>
        /// Division keeps the result exact by building a reduced fraction; a zero divisor fails
        /// inside TFraction with DivisionByZero. For example, 6 / 4 gives 3/2.
        /// </summary>
        public static TNumber operator /(TDouble c1, TDouble c2)
        {
            // Copies are passed because TFraction reduces by dividing the D fields of the objects
            // it receives; without them c1 and c2 would be altered.
            return new TNumber(new TFraction(new TDouble(c1), new TDouble(c2)));
        }

        public static bool operator >(TDouble c1, TDouble c2)
        {
            return (c1.D > c2.D);
        }
        public static bool operator <(TDouble c1, TDouble c2)
        {
            return (c1.D < c2.D);
        }
        /// <summary>
        /// Compares only D, so two text values are equal whatever their text; Equals and
        /// GetHashCode below defer to BaseEntry instead.
        /// </summary>
        public static bool operator ==(TDouble c1, TDouble c2)
        {
            return (c1.D == c2.D);
        }
        public static bool operator !=(TDouble c1, TDouble c2)
        {
            return (!(c1 == c2));
        }
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public TNumber Power(TNumber value)
        {
            TDouble V;
            // Only a TDouble exponent is handled; any other kind of number ends in
            // CanNotCalculate.
            if (value.obj is TDouble)
            {
                V = (TDouble)value;
                // Zero to a negative power would divide by zero and zero to the zero is
                // indeterminate, so both are refused before Math.Pow is called.
                if (this.D == 0)
                {
                    if (V.D < 0)
                    {
                        throw new EvaluationException(Errors.DivisionByZero);
                    }
                    else if (V.D == 0)
                        throw new EvaluationException(Errors.Uncertainty);
                }
                // Wrapping the result in TDouble turns a NaN or infinite power into an
                // EvaluationException: 2 to the 10 gives 1024, while -4 to the 0.5 gives NaN and
                // throws.
                return (TNumber)new TDouble(Math.Pow(this.D, V.D)).ToDouble();
            }
            throw new EvaluationException(Errors.CanNotCalculate);
        }
        public TNumber Sin()
        {
            // In Grad angle mode the argument is first multiplied by NuLib.Constants.cp, otherwise
            // it goes to Math.Sin unchanged; Cos, Tan and Cot convert the angle the same way.
            return (TNumber)Math.Sin((LangSelection.corner_ISO == CornerType.Grad ? new TDouble(this.D * NuLib.Constants.cp.ToDouble(false)).D : this.D));
        }
        public TNumber Cos()
        {
            return (TNumber)Math.Cos((LangSelection.corner_ISO == CornerType.Grad ? new TDouble(this.D * NuLib.Constants.cp.ToDouble(false)).D : this.D));
        }
        public TNumber Tan()
        {
            return (TNumber)Math.Tan((LangSelection.corner_ISO == CornerType.Grad ? new TDouble(this.D * NuLib.Constants.cp.ToDouble(false)).D : this.D));
        }
        public TNumber Cot()
        {
            // The cotangent is taken as the reciprocal of Math.Tan after the same angle
            // conversion.
            return (TNumber)(1 / Math.Tan((LangSelection.corner_ISO == CornerType.Grad ? new TDouble(this.D * NuLib.Constants.cp.ToDouble(false)).D : this.D)));
        }
        
        public TDouble Sign()
        {
            if (this.D == 0)
                return (TDouble)0;
            if (this.D < 0)
                return (TDouble)(- 1);
            return (TDouble)1;
        }
        public TMatrix Identity()
        {
            // Only whole values are accepted, so 2.5 fails, while 3 gives a 3 by 3 array with 1 on
            // the diagonal and 0 elsewhere.
            if (Math.Round(this.D, 0) != this.D)
            {
                throw new EvaluationException(Errors.ArgumentMustBePositiveInteger);
            }
            TMatrix Res = new TMatrix(new TNumber[(int)this.D, (int)this.D]);
            for (int i = 0; i < this.D; i++)
                for (int j = 0; j < this.D; j++)
                    if (j == i)
                        Res.unit[j, i] = (TComplex)1.0;
                    else
                    {
                        Res.unit[j, i] = (TComplex)0.0;
                    }
                        
            return Res;
        }
        public TMatrix Matrix(TDouble value)
        {
            // Both sizes must be whole; the first array dimension comes from this value and the
            // second from value, and every cell is set to 0, so 2 and 3 give a 2 by 3 array of
            // zeros.
            if (Math.Round(this.D, 0) != this.D || Math.Round(value.D, 0) != value.D)
            {
                throw new EvaluationException(Errors.ArgumentMustBePositiveInteger);
            }
            TMatrix Res = new TMatrix(new TNumber[(int)this.D, (int)value.D]);
            for (int i = 0; i < value.D; i++)
                for (int j = 0; j < this.D; j++)
                    Res.unit[j, i] = (TComplex)0.0;
            return Res;
        }
        public TDouble Factorial()
        {
            if (Math.Round(this.D) == this.D && this.D >= 0)
            {
                double R = 1;
                // The loop stops once R overflows to infinity, and the TDouble constructor then
                // throws: 170! still fits in a double, 171! does not. For 0 the loop does not run
                // and the result is 1.
                for (double i = 1; i <= D && !double.IsInfinity(R); i++)
                    R *= i;
                return new TDouble(R);
            }
            else
            {
                throw new EvaluationException(Errors.FactorialNotDefined);
            }
        }
        public TNumber Mod(TDouble value)
        {
            // The C# remainder on doubles keeps the sign of the dividend, so -7 mod 3 gives -1 and
            // 7.5 mod 2 gives 1.5.
            return (TNumber)(D % value.D);
        }
        public TNumber Round(TDouble value)
        {
            // The digit count must be a whole number from 0 to 15, the range Math.Round accepts;
            // Math.Round rounds midpoints to even, so 2.5 to 0 places gives 2.
            if ((Math.Round(value.D)) == value.D && (value.D >= 0) && (value.D <= 15))
                return (TNumber)Math.Round(this.D, (int)value.D);
            else
            {
                throw new EvaluationException(Errors.ExampleIncorrect);
            }
        }
        public TDouble Random()
        {
            // D is cut to an int before it is passed as the bound to Next.
            return (TDouble)Constants.random.Next((int)this.D);
        }
        public TDouble Trunc()
        {
            // Math.Truncate drops the fraction toward zero, so -2.7 becomes -2.
            return (TDouble)Math.Truncate(this.D);
        }
        public override double ToDouble()
        {
            return this.D;
        }

        public override BaseEntry Add(BaseEntry value)
        {
            // Both operands are wrapped in TNumber so its addition picks the operation for the
            // pair, and the object inside the sum is returned.
            return (new TNumber(this) + (TNumber)value).obj;
        }

        public override BaseEntry Clone()
        {
            // Goes through the copy constructor, so a text value stays text.
            return new TDouble(this);
        }

        /// <summary>
        /// A text value gives its text; a number is shown as TFraction shows a whole number, with
        /// decimalPlaces places and powers of ten from exponentialThreshold digits on.
        /// </summary>
        public override string ToString(int decimalPlaces, int exponentialThreshold, FractionsType fractionType, bool trailingZeros)
        {
            if (isText)
                return Text;
            return TFraction.ToString(this, decimalPlaces, exponentialThreshold, trailingZeros);
        }
    }
}
