/*
 * Represents a rational number as a TDouble numerator and denominator, and supplies exact
 * arithmetic, comparison and display text for it. The value constructors reduce by the greatest
 * common divisor and move any minus sign onto the numerator. A double becomes a fraction through
 * its decimal digits. The operators cross-multiply and hand the raw numerator and denominator to
 * TNumber, with multiplication and division reducing cross pairs first to keep the products small.
 * The static ToString prints any TDouble plainly or with a power of ten, and the instance ToString
 * picks a stacked fraction, a rounded fraction or a decimal by FractionsType and decimalPlaces.
 */
using System;
using System.Text;
using torronex;

namespace TalviMex.Math.Numeric
{
    using Math = System.Math;
    using TalviMex.Manager;
    using NuLib;

    public class TFraction : BaseEntry
    {
        /// <summary>
        /// The reducing constructors leave the denominator positive and the pair reduced, and give
        /// a zero numerator the denominator 1.
        /// </summary>
        public TDouble num;
        public TDouble den;

        /// <summary>A fraction whose parts the caller sets, e.g. through SimplifyDecimal.</summary>
        public TFraction()
        {
        }

        /// <summary>
        /// Splits value into the reduced numerator and denominator the double constructor gives:
        /// 0.25 gives 1 and 4, and 3 gives 3 and 1.
        /// </summary>
        public static void SimplifyDecimal(double value, out TDouble num, out TDouble den)
        {
            TFraction f = new TFraction(value);
            num = f.num;
            den = f.den;
        }

        public TFraction(TDouble num, TDouble den)
        {
            // A zero denominator fails here, which is where TDouble division by zero is reported.
            if (den.D == 0)
            {
                throw new EvaluationException(Errors.DivisionByZero);
            }
            else
            {
                // A zero numerator skips reduction and forces the denominator to 1, so 0/5 and
                // 0/-3 both become 0/1.
                if (num.D == 0)
                {
                    den = (TDouble)1.0;
                }
                else
                {
                    // MakeSimple may divide the D fields of num and den in place, so the TDouble
                    // objects the caller passed change along with the fraction.
                    MakeSimple(ref num, ref den);
                }
                this.num = num;
                this.den = den;
            }
        }
        public TFraction(double D)
        {
            // f99 writes the value in fixed notation, then trailing zeros and a trailing separator
            // are trimmed, so 3 becomes "3" and 0.25 becomes "0.25" with the culture's separator.
            string R = D.ToString("f99").TrimEnd('0').TrimEnd(',', '.');
            // Dropping the separator reads all the digits as one whole number: 0.25 gives 25 and
            // -0.5 gives -5.
            num = (TDouble)Convert.ToDouble(R.Replace(",", "").Replace(".", ""));
            if (R.Split(',', '.').Length == 2) //десятичная часть присутствует
                den = (TDouble)Math.Pow(10, R.Split(',', '.')[1].Length);
            else
                den = (TDouble)1;
            // The denominator is 10 to the count of fraction digits, so 0.25 starts as 25/100 and
            // reduces to 1/4.
            MakeSimple(ref num, ref den);
        }
        private void MakeSimple(ref TDouble num, ref TDouble den)
        {
            // A negative denominator is moved to the numerator by negating both into new objects,
            // so 3/-6 becomes -3/6 before reduction.
            if (den.D < 0)
            {
                num = new TDouble(-num.D);
                den = new TDouble(-den.D);
            }
            // When either part is 1 the pair is already reduced, so the divisor search is skipped.
            if ((den.D != 1) && (num.D != 1))
            {
                double a = Math.Abs(num.D), b = Math.Abs(den.D);
                // Euclid's algorithm by remainders on absolute values: for 6 and 4, a becomes 2
                // and then b becomes 0, so a + b is the divisor 2.
                while ((a != 0) && (b != 0))
                    if (a > b)
                        a %= b;
                    else
                        b %= a;
                // Dividing in place changes the objects passed in; 6/4 ends as 3/2 and the signs
                // are kept.
                num.D /= a + b;
                den.D /= a + b;
            }
        }
        public TFraction(double num, double den)
            : this(new TDouble(num), new TDouble(den))
        {
        }
        public TFraction(TFraction value)
            : this(value.num, value.den)
        {
        }

        public static implicit operator TFraction(double value)
        {
            return new TFraction((TDouble)value, (TDouble)1);
        }
        public static implicit operator TFraction(TDouble value)
        {
            return new TFraction((TDouble)value, (TDouble)1);
        }
        public static implicit operator TFraction(TNumber value)
        {
            if (value.obj is TDouble)
            {
                return (TFraction)(TDouble)value.obj;
            }
            if (value.obj is TFraction)
            {
                return (TFraction)value.obj;
            }
            throw new EvaluationException(Errors.TypeConversionError);
        }

        public static TNumber operator +(TFraction c1, TFraction c2)
        {
            // Cross multiplication with no reduction here: 1/2 + 1/3 passes 5 and 6 to TNumber's
            // two-value constructor.
            return new TNumber((c1.num.D * c2.den.D + c2.num.D * c1.den.D), (c1.den.D * c2.den.D));
        }
        public static TNumber operator -(TFraction c1, TFraction c2)
        {
            return new TNumber(c1.num.D * c2.den.D - c2.num.D * c1.den.D, c1.den.D * c2.den.D);
        }
        public static TNumber operator *(TFraction c1, TFraction c2)
        {
            // Reducing the cross pairs first keeps the products small: 4/3 times 9/8 reduces 4/8
            // to 1/2 and 9/3 to 3/1, giving 3 and 2.
            TFraction Q1 = new TFraction(c1.num.D, c2.den.D),
                  Q2 = new TFraction(c2.num.D, c1.den.D);
            return new TNumber(Q1.num.D * Q2.num.D, Q1.den.D * Q2.den.D);
        }
        public static TNumber operator /(TFraction c1, TFraction c2)
        {
            // Dividing flips c2, pairing c1.num with c2.num and c2.den with c1.den, and a zero c2
            // numerator makes the first pair throw DivisionByZero. For 3/4 divided by 9/8 the
            // pairs reduce to 1/3 and 2/1, giving 2 and 3.
            TFraction Q1 = new TFraction(c1.num.D, c2.num.D),
                  Q2 = new TFraction(c2.den.D, c1.den.D);
            return new TNumber(Q1.num.D * Q2.num.D, Q2.den.D * Q1.den.D);
        }

        public static bool operator >(TFraction c1, TFraction c2)
        {
            // Ordering uses the unchecked quotient. Equality below compares the parts, which
            // matches value equality for fractions the reducing constructors built.
            return (c1.ToDouble(false) > c2.ToDouble(false));
        }
        public static bool operator <(TFraction c1, TFraction c2)
        {
            return (c1.ToDouble(false) < c2.ToDouble(false));
        }
        public static bool operator ==(TFraction c1, TFraction c2)
        {
            return (c1.num.D == c2.num.D && c1.den.D == c2.den.D);
        }
        public static bool operator !=(TFraction c1, TFraction c2)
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

        public TNumber Power(TFraction value)
        {
            // Both fractions are converted to TComplex, and TComplex.Power does the work.
            return new TComplex((TComplex)this).Power((TNumber)new TComplex((TComplex)value));
        }

        public double ToDouble(bool control)
        {
            if (control == false)
            {
                // The plain quotient is returned unchecked; the other path wraps it in TDouble,
                // which throws on NaN or infinity.
                return (num.D / den.D);
            }
            else
            {
                return ToDouble();
            }
        }
        public override double ToDouble()
        {
            return new TDouble((num.D / den.D)).ToDouble();
        }

        public override BaseEntry Add(BaseEntry value)
        {
            return (new TNumber(this) + (TNumber)value).obj;
        }

        public override BaseEntry Clone()
        {
            return new TFraction(this);
        }
        public EquImage[] ToEI()
        {
            return new String2ArrayOfEquImage().Convert(this.ToString());
        }
        internal static string ToString(TDouble D, int decimalPlaces, int exponentialThreshold, bool trailingZeros)
        {
            // E notation splits the value into mantissa and exponent: 12345.678 with 2 places
            // gives the parts 1.23 and +004, and the exponent text becomes 4.
            string[] Elems = D.D.ToString("E" + decimalPlaces).Split('E');
            string Mantissa = MathMethods.LongNumber(Elems[0]);
            string Exponenta = Convert.ToInt32(Elems[1]).ToString();
            // Negative exponents stay plain while their size is below exponentialThreshold, and
            // non-negative ones up to the threshold itself. With threshold 5, 123456 (exponent 5)
            // and 0.0001 (exponent -4) print plainly, while 1234567 and 0.00001 use the power
            // form.
            if (Mantissa == "0")
            {
                return "0";
            }
            else if (
                    ((Math.Abs(Convert.ToInt32(Exponenta)) < exponentialThreshold) && Convert.ToInt32(Exponenta) < 0) ||
                    ((Math.Abs(Convert.ToInt32(Exponenta)) < exponentialThreshold + 1) && (Convert.ToInt32(Exponenta) >= 0))
                   )
            {
                // With trailingZeros every one of the decimalPlaces places is shown.
                if (trailingZeros)
                    return MathMethods.SetUserSeparator(Math.Round(D.D, decimalPlaces).ToString("F" + decimalPlaces, System.Globalization.CultureInfo.InvariantCulture));
                return MathMethods.LongNumber(Math.Round(D.D, decimalPlaces));
            }
            else
            {
                // The power form is markup text with braces around the base and the exponent, such
                // as 1.23*{10}^{6}.
                return Mantissa + "*{10}^{" + Exponenta + "}";
            }
        }
        public override string ToString(int decimalPlaces, int exponentialThreshold, FractionsType fractionType, bool trailingZeros)
        {
            // A zero, or a whole numerator over 1, prints as a plain number through the static
            // formatter.
            if (this.num.D == 0 || (Math.Round(this.num.D) == this.num.D && this.den.D == 1))
            {
                return ToString(this.num, decimalPlaces, exponentialThreshold, trailingZeros);
            }
            else
            {
                bool SameFractionToDecimal = false;
                bool FractionInTwoString = false;
                if (fractionType == FractionsType.Auto)
                {
                    // In Auto mode a fraction whose numerator and denominator both have fewer
                    // characters than decimalPlaces is shown stacked, as 1/3 is with 4 places.
                    if (this.num.D.ToString().Length < decimalPlaces && this.den.D.ToString().Length < decimalPlaces)
                        FractionInTwoString = true;
                    else
                    {
                        // Otherwise the quotient is rounded and turned back into a fraction, and
                        // the rounded fraction form is chosen if either of its parts is shorter
                        // than decimalPlaces.
                        TFraction Temp = (TFraction)new TNumber(Math.Round(this.num.D / this.den.D, decimalPlaces + 2)); //+ 2 для того, чтобы учесть запятую и скобочку в строке
                        if (Temp.num.D.ToString().Length < decimalPlaces || Temp.den.D.ToString().Length < decimalPlaces)
                            SameFractionToDecimal = true;
                    }
                }
                if (FractionInTwoString)
                {
                    // The sign goes in front of the braces, and the numerator's own minus is
                    // trimmed so it is not written twice.
                    return (this.num.D < 0 ? "-" : "") + "{" + ToString(this.num, decimalPlaces, exponentialThreshold, trailingZeros).TrimStart('-') + "}/{" + ToString(this.den, decimalPlaces, exponentialThreshold, trailingZeros) + "}";
                }
                else if (fractionType == FractionsType.Fraction || SameFractionToDecimal)
                {
                    // The quotient rounded to decimalPlaces is rebuilt as a reduced fraction from
                    // its decimal digits.
                    TNumber Temp2 = (TNumber)new TFraction(Math.Round(this.num.D / this.den.D, decimalPlaces));
                    if (Temp2.obj is TFraction)
                    {
                        TFraction ResTemp = (TFraction)Temp2.obj;
                        if (den.D != 1)
                        {
                            // If rounding made the numerator or denominator longer than the stored
                            // one, the exact stored fraction is shown instead; for 1/3, a rounded
                            // fraction with a denominator over one digit long loses to {1}/{3}.
                            if (ResTemp.num.D.ToString().Length > num.D.ToString().Length
                                || ResTemp.den.D.ToString().Length > den.D.ToString().Length)
                                return (this.num.D < 0 ? "-" : "") + "{" + ToString(this.num, decimalPlaces, exponentialThreshold, trailingZeros).TrimStart('-') + "}/{" + ToString(this.den, decimalPlaces, exponentialThreshold, trailingZeros) + "}";
                        }
                        return (ResTemp.num.D < 0 ? "-" : "") + "{" + ToString(ResTemp.num, decimalPlaces, exponentialThreshold, trailingZeros).TrimStart('-') + "}/{" + ToString(ResTemp.den, decimalPlaces, exponentialThreshold, trailingZeros) + "}";
                    }
                    else if (Temp2.obj is TDouble)
                    {
                        // A rounded quotient that TNumber holds as a plain TDouble prints as a
                        // number.
                        TDouble ResTemp = (TDouble)Temp2.obj;
                        return ToString(ResTemp, decimalPlaces, exponentialThreshold, trailingZeros);
                    }
                    else
                    {
                        throw new EvaluationException(Errors.TypeConversionError);
                    }
                }
                else
                {
                    // Other fraction types, and Auto when neither fraction form was chosen, print
                    // the quotient as a number; the TDouble conversion throws if the quotient
                    // overflows.
                    return ToString((TDouble)(this.num.D / this.den.D), decimalPlaces, exponentialThreshold, trailingZeros);
                }
            }
        }
    }
}
