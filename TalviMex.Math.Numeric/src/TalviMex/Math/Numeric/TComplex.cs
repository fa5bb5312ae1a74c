/*
 * Implements a complex number whose real and imaginary parts are TInfinity values, for use by the
 * expression evaluator. Arithmetic converts each part to TNumber and builds a new TNumber from the
 * two results. Power works in polar form and can return several roots. The trigonometric and
 * hyperbolic functions are built on Power, and the inverse functions are built on Ln, so both
 * depend on Power and Arg. Results depend on the shared torronex.LangSelection settings:
 * ansType_ISO selects which roots Power returns, and corner_ISO sets the angle unit.
 * Multiplication and division also set the static flag TInfinity.multiZero while they run.
 */
using System;

namespace TalviMex.Math.Numeric
{
    using Math = System.Math;
    using TalviMex.Manager;
    using NuLib;


    public class TComplex : BaseEntry {
        public TInfinity Re;
        public TInfinity Im;

        /// <summary>
        /// Each double is cast to TInfinity; the other constructors pass their parts straight to
        /// the TInfinity fields.
        /// </summary>
        public TComplex(double Re, double Im) {
            this.Re = (TInfinity)Re;
            this.Im = (TInfinity)Im;
        }

        public TComplex(TDouble Re, TDouble Im) {
            this.Re = Re;
            this.Im = Im;
        }

        public TComplex(TFraction Re, TFraction Im) {
            this.Re = Re;
            this.Im = Im;
        }
        
        public TComplex(TInfinity Re, TInfinity Im) {
            this.Re = Re;
            this.Im = Im;
        }

        public TComplex(TComplex value) {
            this.Re = value.Re;
            this.Im = value.Im;
        }

        public static implicit operator TComplex(double value) {
            return new TComplex(value, (double)0);
        }

        public static implicit operator TComplex(TDouble value) {
            return new TComplex(value, (TDouble)0d);
        }

        public static implicit operator TComplex(TFraction value) {
            return new TComplex(value, (TFraction)0d);
        }

        public static implicit operator TComplex(TInfinity value) {
            return new TComplex(value, (TInfinity)0d);
        }

        /// <summary>
        /// Unwraps the value held in a TNumber by its runtime type. Any other type raises
        /// TypeConversionError.
        /// </summary>
        public static implicit operator TComplex(TNumber value) {
            if (value.obj is TDouble)
                return (TDouble)value.obj;
            if (value.obj is TFraction)
                return (TFraction)value.obj;
            if (value.obj is TInfinity)
                return (TInfinity)value.obj;
            if (value.obj is TComplex)
                return (TComplex)value.obj;
            throw new EvaluationException(Errors.TypeConversionError);
        }

        public static TNumber operator +(TComplex c1, TComplex c2) {
            return new TNumber((TNumber)c1.Re + (TNumber)c2.Re, (TNumber)c1.Im + (TNumber)c2.Im);
        }

        public static TNumber operator -(TComplex c1, TComplex c2) {
            return new TNumber((TNumber)c1.Re - (TNumber)c2.Re, (TNumber)c1.Im - (TNumber)c2.Im);
        }

        /// <summary>
        /// (a+bi)(c+di) = (ac−bd) + (ad+bc)i. TInfinity.multiZero is set to true only while the
        /// products are formed and is cleared before the result is returned.
        /// </summary>
        public static TNumber operator *(TComplex c1, TComplex c2) {
            TInfinity.multiZero = true;
            var bufer = new TNumber((TNumber)c1.Re * (TNumber)c2.Re - (TNumber)c1.Im * (TNumber)c2.Im,
                              (TNumber)c1.Re * (TNumber)c2.Im + (TNumber)c2.Re * (TNumber)c1.Im);
            TInfinity.multiZero = false;
            return bufer;
        }

        /// <summary>
        /// Divides using the conjugate: the real part is (ac+bd)/(c²+d²) and the imaginary part is
        /// (cb−ad)/(c²+d²), with the same multiZero bracketing as multiplication.
        /// </summary>
        public static TNumber operator /(TComplex c1, TComplex c2) {
            TInfinity.multiZero = true;
            var bufer = new TNumber(((TNumber)c1.Re * (TNumber)c2.Re + (TNumber)c1.Im * (TNumber)c2.Im) / ((TNumber)c2.Re * (TNumber)c2.Re + (TNumber)c2.Im * (TNumber)c2.Im),
                              ((TNumber)c2.Re * (TNumber)c1.Im - (TNumber)c1.Re * (TNumber)c2.Im) / ((TNumber)c2.Re * (TNumber)c2.Re + (TNumber)c2.Im * (TNumber)c2.Im));
            TInfinity.multiZero = false;
            return bufer;
        }

        public static Boolean operator ==(TComplex c1, TComplex c2) {
            return c1.Re == c2.Re && c1.Im == c2.Im;
        }

        public static Boolean operator !=(TComplex c1, TComplex c2) {
            return !(c1 == c2);
        }

        /// <summary>
        /// Equals and GetHashCode keep the base class behaviour; only == and != compare the two
        /// parts.
        /// </summary>
        public override Boolean Equals(Object obj) {
            return base.Equals(obj);
        }

        public override Int32 GetHashCode() {
            return base.GetHashCode();
        }

        /// <summary>
        /// Only TComplex, TDouble and TFraction exponents are accepted. For a zero base, a negative
        /// real exponent is an error, any other nonzero exponent gives 0, and 0^0 reaches the next
        /// check and gives 1. Otherwise the result is z^(a+bi) = exp(a·ln|z| − b·θ)·(cos(b·ln|z| +
        /// a·θ) + i·sin(b·ln|z| + a·θ)).
        /// </summary>
        public TNumber Power(TNumber value) {
            if (!((value.obj is TComplex) || (value.obj is TDouble) || (value.obj is TFraction)))
                throw new EvaluationException(Errors.CanNotCalculate);
            TComplex power = (TComplex)value;
            if (this.Re.num.D == 0 && this.Im.num.D == 0 && power.Re.num.D < 0)
                throw new EvaluationException(Errors.DivisionByZero);
            if (this.Re.num.D == 0 && this.Im.num.D == 0 && (power.Re.num.D != 0 || power.Im.num.D != 0))
                return (TNumber)0;
            if ((power.Re.num.D == 0) && (power.Im.num.D == 0))
                return (TNumber)1;
            Double p_a = power.Re.ToDouble(false);
            Double p_b = power.Im.ToDouble(false);
            Double modArg = Math.Log(this.Abs().ToDouble(false));
            Double arg = this.Arg().ToDouble(false);
            // The angle is shifted by +2π when both numerators are negative. It is shifted by −2π
            // when both part ratios are negative, with the imaginary ratio rounded to 10 places.
            if (this.Re.num.D < 0 && this.Im.num.D < 0) {
                arg += 2 * Math.PI;
            }
            // For a real exponent whose denominator is below 100, one root is produced per unit of
            // the denominator. With an exponent of 1/3, for example, three roots are produced at
            // θ, θ+2π and θ+4π. Any other exponent produces a single value.
            Int32 answersCount = 1;
            if (p_b == 0 && power.Re.den.D < 100)
                answersCount = Convert.ToInt32(power.Re.den.D);
            if ((this.Re.num.D / this.Re.den.D < 0) && (Math.Round(this.Im.num.D / this.Im.den.D, 10) < 0)) {
                arg -= 2 * Math.PI;
            }
            var data = new TSystem(new TNumber[answersCount]);
            for (int i = 0; i < answersCount; i++) {
                Double argI = arg + 2 * Math.PI * i;
                Double buferA = Math.Exp(p_a * modArg - p_b * (argI));
                Double buferB = p_b * modArg + p_a * (argI);
                // Cos and Sin are rounded to 15 places so that residues such as sin(π) ≈ 1e−16
                // become an exact zero imaginary part.
                data.matrix[i] = new TComplex((TFraction)new TNumber(buferA * Math.Round(Math.Cos(buferB), 15)), (TFraction)new TNumber(buferA * Math.Round(Math.Sin(buferB), 15)));
                // In arg mode only the first root is computed and returned. In auto mode the real
                // part of the first root with a zero imaginary part is returned; if there is none,
                // the first root is returned after the last one is computed. For 8^(1/3), auto
                // mode returns 2 from the first root.
                if (torronex.LangSelection.ansType_ISO == torronex.AnswerType.arg)
                    return data.matrix[0];
                if (torronex.LangSelection.ansType_ISO == torronex.AnswerType.auto) {
                    if (((TComplex)data.matrix[i]).Im.ToDouble() == 0)
                        return ((TComplex)data.matrix[i]).Re;
                    else if (i == answersCount - 1)
                        return data.matrix[0];
                }
            }
            var str = new System.Collections.Stack();
            // re mode keeps the real parts of the real roots, and im mode keeps the nonzero
            // imaginary parts. Popping the stack from the last slot down restores the original
            // root order. Any other mode returns all roots as a TSystem.
            if (torronex.LangSelection.ansType_ISO == torronex.AnswerType.re) {
                for (int i = 0; i < data.matrix.Length; i++) {
                    if (((TComplex)data.matrix[i]).Im.ToDouble() == 0)
                        str.Push(((TComplex)data.matrix[i]).Re);
                }
                data = new TSystem(new TNumber[str.Count]);
                for (int i = data.matrix.Length - 1; i >= 0; i--)
                    data.matrix[i] = (TInfinity)str.Pop();
            } else if (torronex.LangSelection.ansType_ISO == torronex.AnswerType.im) {
                for (int i = 0; i < data.matrix.Length; i++) {
                    if (((TComplex)data.matrix[i]).Im.ToDouble() != 0)
                        str.Push(((TComplex)data.matrix[i]).Im);
                }
                data = new TSystem(new TNumber[str.Count]);
                for (int i = data.matrix.Length - 1; i >= 0; i--)
                    data.matrix[i] = (TInfinity)str.Pop();
            }
            // Occurs when re or im mode filters out every root.
            if (data.matrix.Length == 0)
                throw new EvaluationException(Errors.CanNotSolve);
            return data;
        }

        /// <summary>
        /// Uses the real part as x and the imaginary part as y.
        /// </summary>
        public TNumber xy2pol() {
            TComplex re = (TComplex)this.Re;
            TComplex im = (TComplex)this.Im;
            return re.xy2pol(im);
        }

        /// <summary>
        /// Both inputs must be real. The result is the pair [modulus, angle], and in grad mode the
        /// angle is multiplied by 1 / NuLib.Constants.cp.
        /// </summary>
        public TNumber xy2pol(TComplex value) {
            if (Im.num.D != 0 || value.Im.num.D != 0)
                throw new EvaluationException(Errors.ArgumentMustBeRealNumber);
            var c = new TComplex(Re, value.Re);
            return new TSystem(new TNumber[] { c.Abs(), (TNumber)c.Arg() * ((torronex.LangSelection.corner_ISO == torronex.CornerType.grad) ? (TFraction)1d / NuLib.Constants.cp : (TNumber)1) });
        }

        /// <summary>
        /// Treats this as the radius and value as the angle, and returns [r·cos, r·sin]; Cos and
        /// Sin apply the angle-unit scaling.
        /// </summary>
        public TNumber pol2xy(TComplex value) {
            if (Im.num.D != 0 || value.Im.num.D != 0)
                throw new EvaluationException(Errors.ArgumentMustBeRealNumber);
            return new TSystem(new TNumber[] { (TNumber)this * value.Cos(), (TNumber)this * value.Sin() });
        }

        /// <summary>
        /// A non-finite imaginary part raises Uncertainty. In grad mode the angle is first
        /// multiplied by NuLib.Constants.cp. With st = NuLib.Constants.ei raised to the angle, the
        /// result is (st − 1/st)/(2i); Cos, Tan and Cot follow the same steps.
        /// </summary>
        public TNumber Sin() {
            if (Im.inf != InfType.val)
                throw new EvaluationException(Errors.Uncertainty);
            TComplex angle = this;
            if (torronex.LangSelection.corner_ISO == torronex.CornerType.grad)
                angle = angle * (TComplex)NuLib.Constants.cp;
            TComplex st = (TComplex)NuLib.Constants.ei.Power(angle);
            return (st - (TComplex)((TComplex)1d / st)) / ((TComplex)2d * new TComplex(0d, 1d));
        }

        public TNumber Cos() {
            if (Im.inf != InfType.val)
                throw new EvaluationException(Errors.Uncertainty);
            TComplex angle = this;
            if (torronex.LangSelection.corner_ISO == torronex.CornerType.grad)
                angle = angle * (TComplex)NuLib.Constants.cp;
            TComplex st = (TComplex)NuLib.Constants.ei.Power(angle);
            // (st + 1/st)/2.
            return (st + (TComplex)((TComplex)1d / st)) / (TNumber)2;
        }

        public TNumber Tan() {
            if (Im.inf != InfType.val)
                throw new EvaluationException(Errors.Uncertainty);
            TComplex angle = this;
            if (torronex.LangSelection.corner_ISO == torronex.CornerType.grad)
                angle = angle * (TComplex)NuLib.Constants.cp;
            TComplex st = (TComplex)NuLib.Constants.ei.Power(angle);
            // (st² − 1) / (i·(st² + 1)).
            return (st * st - (TNumber)1) / (new TComplex(0d, 1d) * (TComplex)((TComplex)(st * st) + (TComplex)1d));
        }

        public TNumber Cot() {
            if (Im.inf != InfType.val)
                throw new EvaluationException(Errors.Uncertainty);
            TComplex angle = this;
            if (torronex.LangSelection.corner_ISO == torronex.CornerType.grad)
                angle = angle * (TComplex)NuLib.Constants.cp;
            TComplex st = (TComplex)NuLib.Constants.ei.Power(angle);
            // i·(1 + 2/(st² − 1)).
            return new TComplex(0d, 1d) * (TComplex)((TNumber)1 + (TNumber)2 / (st * st - (TNumber)1));
        }

        /// <summary>
        /// asin z = −i·ln(iz + √(1 − z²)), where the square root is Power with exponent 1/2. In
        /// grad mode the result is multiplied by NuLib.Constants.cpr.
        /// </summary>
        public TNumber ASin() {
            TComplex value = (TComplex)(new TComplex(0d, 1d) * this + new TComplex((TComplex)((TNumber)1 - this * this)).Power((TNumber)new TFraction(1d, 2d)));
            TComplex res = torronex.LangSelection.corner_ISO == torronex.CornerType.grad ? NuLib.Constants.cpr : new TComplex(1d, 0d);
            return (TNumber)new TComplex(0d, -1d) * (TNumber)value.Ln() * (TNumber)res;
        }

        public TNumber ACos() {
            TComplex value = (TComplex)((TNumber)this + (TNumber)new TComplex(0d, 1d) * new TComplex((TComplex)((TNumber)1 - this * this)).Power((TNumber)new TFraction(1d, 2d)));
            // In grad mode the radian result is multiplied by NuLib.Constants.cpr.
            TComplex res = torronex.LangSelection.corner_ISO == torronex.CornerType.grad ? NuLib.Constants.cpr : new TComplex(1d, 0d);
            return (TNumber)new TComplex(0d, -1d) * (TNumber)value.Ln() * (TNumber)res;
        }

        public TNumber ATan() {
            // atan z = −(i/2)·ln((1 + iz)/(1 − iz)), with the same grad scaling as ASin.
            TComplex value = (TComplex)(((TNumber)1 + new TComplex(0d, 1d) * this) / ((TNumber)1 - new TComplex(0d, 1d) * this));
            TComplex res = torronex.LangSelection.corner_ISO == torronex.CornerType.grad ? NuLib.Constants.cpr : (TComplex)1d;
            return (TNumber)new TComplex((TFraction)0d, new TFraction(-1d, 2d)) * (TNumber)value.Ln() * (TNumber)res;
        }

        public TNumber ACot() {
            // acot z = π/2 − atan z. In grad mode π/2 is scaled by NuLib.Constants.cpr, as ATan's
            // result is.
            TComplex res = torronex.LangSelection.corner_ISO == torronex.CornerType.grad ? NuLib.Constants.cpr : (TComplex)1d;
            return (TNumber)(Math.PI / 2) * (TNumber)res - this.ATan();
        }

        /// <summary>
        /// Raises Math.E to the angle, giving st, and returns (st − 1/st)/2. As in the circular
        /// functions, grad mode first scales the argument by NuLib.Constants.cp; CosH, TanH and
        /// CotH share these steps.
        /// </summary>
        public TNumber SinH() {
            TComplex angle = this;
            if (torronex.LangSelection.corner_ISO == torronex.CornerType.grad)
                angle = angle * (TComplex)NuLib.Constants.cp;
            TComplex st = (TComplex)new TNumber(Math.E).Power(angle);
            return (st - (TComplex)((TComplex)1d / st)) / (TNumber)2;
        }

        public TNumber CosH() {
            TComplex angle = this;
            if (torronex.LangSelection.corner_ISO == torronex.CornerType.grad)
                angle = angle * (TComplex)NuLib.Constants.cp;
            TComplex st = (TComplex)new TNumber(Math.E).Power(angle);
            return (st + (TComplex)((TComplex)1d / st)) / (TNumber)2;
        }

        public TNumber TanH() {
            TComplex angle = this;
            if (torronex.LangSelection.corner_ISO == torronex.CornerType.grad)
                angle = angle * (TComplex)NuLib.Constants.cp;
            TComplex st = (TComplex)new TNumber(Math.E).Power(angle);
            // (st − 1/st)/(st + 1/st); CotH uses the reciprocal of this.
            return (st - (TComplex)((TComplex)1d / st)) / (st + (TComplex)((TComplex)1d / st));
        }

        public TNumber CotH() {
            TComplex angle = this;
            if (torronex.LangSelection.corner_ISO == torronex.CornerType.grad)
                angle = angle * (TComplex)NuLib.Constants.cp;
            TComplex st = (TComplex)new TNumber(Math.E).Power(angle);
            return (st + (TComplex)((TComplex)1d / st)) / (st - (TComplex)((TComplex)1d / st));
        }

        /// <summary>
        /// asinh z = ln(z + √(z² + 1)), multiplied by NuLib.Constants.cpr in grad mode, as in the
        /// other inverse functions.
        /// </summary>
        public TNumber ASinH() {
            TComplex value = (TComplex)((TNumber)this + new TComplex((TComplex)(this * this + (TNumber)1)).Power((TNumber)new TFraction(1d, 2d)));
            TComplex res = torronex.LangSelection.corner_ISO == torronex.CornerType.grad ? NuLib.Constants.cpr : (TComplex)1d;
            return (TNumber)value.Ln() * (TNumber)res;
        }

        public TNumber ACosH() {
            // acosh z = ln(z + √(z + 1)·√(z − 1)), the principal value on both sides of zero.
            TComplex value = (TComplex)((TNumber)this + new TComplex(this + (TComplex)1d).Power((TNumber)new TFraction(1d, 2d)) * new TComplex(this - (TComplex)1d).Power((TNumber)new TFraction(1d, 2d)));
            TComplex res = torronex.LangSelection.corner_ISO == torronex.CornerType.grad ? NuLib.Constants.cpr : (TComplex)1d;
            return (TNumber)value.Ln() * (TNumber)res;
        }

        /// <summary>
        /// atanh z = ½·ln((1 + z)/(1 − z)); ACotH uses ½·ln((z + 1)/(z − 1)).
        /// </summary>
        public TNumber ATanH() {
            TComplex value = (TComplex)(((TComplex)1d + this) / ((TComplex)1d - this));
            TComplex res = torronex.LangSelection.corner_ISO == torronex.CornerType.grad ? NuLib.Constants.cpr : (TComplex)1d;
            return (TNumber)new TFraction(1d, 2d) * (TNumber)value.Ln() * (TNumber)res;
        }

        public TNumber ACotH() {
            TComplex value = (TComplex)((this + (TComplex)1d) / (this - (TComplex)1d));
            TComplex res = torronex.LangSelection.corner_ISO == torronex.CornerType.grad ? NuLib.Constants.cpr : (TComplex)1d;
            return (TNumber)new TFraction(1d, 2d) * (TNumber)value.Ln() * (TNumber)res;
        }

        /// <summary>
        /// With Re = a/b and Im = c/d, |z| = √(a²d² + c²b²) / √(b²d²), which keeps the result as a
        /// fraction. For example, 3/1 and 4/1 give √25/√1 = 5/1.
        /// </summary>
        public TFraction Abs() {
            return new TFraction(Math.Sqrt(Re.num.D * Re.num.D * Im.den.D * Im.den.D + Im.num.D * Im.num.D * Re.den.D * Re.den.D),
                             Math.Sqrt(Re.den.D * Re.den.D * Im.den.D * Im.den.D));
        }

        /// <summary>
        /// Chooses the quadrant from the signs of the numerators. A zero real part gives ±π/2. A
        /// positive real part uses Atan2. A negative real part adds π to, or subtracts π from, Atan
        /// of the ratio. For example, −1 + i gives atan(−1) + π = 3π/4. The angle is returned over
        /// a denominator of 1.
        /// </summary>
        public TFraction Arg() {
            if (Re.num.D == 0 && Im.num.D == 0)
                throw new EvaluationException(Errors.ArgumentCanNotBeZero);
            Double arg = 0;
            if (Re.num.D == 0)
                arg = Math.Sign(Im.num.D) * Math.PI / 2;
            else if (Re.num.D > 0)
                arg = Math.Atan2(Im.num.D * Re.den.D, Im.den.D * Re.num.D);
            else if (Re.num.D < 0) {
                if (Im.num.D >= 0) 
                    arg = Math.PI + Math.Atan(Im.num.D * Re.den.D / (Im.den.D * Re.num.D));
                else 
                    arg = Math.Atan(Im.num.D * Re.den.D / (Im.den.D * Re.num.D)) - Math.PI;
            }
            return new TFraction(arg, 1);
        }

        /// <summary>
        /// ln z = ln|z| + i·arg z, so Ln(−1) = (0, π). A non-finite imaginary part raises
        /// Uncertainty, and a non-finite real part is handed to TInfinity.Ln.
        /// </summary>
        public TComplex Ln() {
            if (this == (TComplex)0d)
                throw new EvaluationException(Errors.LogarithmOfZeroIsNotDefined);
            if (Im.inf != InfType.val)
                throw new EvaluationException(Errors.Uncertainty);
            if (Re.inf != InfType.val)
                return (TComplex)Re.Ln();
            TFraction Abs = this.Abs();
            var Arg = this.Arg();
            return new TComplex(Math.Log(Abs.num.D / Abs.den.D), Arg.num.D / Arg.den.D);
        }

        /// <summary>
        /// Change of base: ln(this)/ln(Base). A zero argument, a zero base and a base of one are
        /// each rejected before division.
        /// </summary>
        public TComplex Log(TComplex Base) {
            if (this == (TComplex)0d)
                throw new EvaluationException(Errors.LogarithmOfZeroIsNotDefined);
            if (Base == (TComplex)0d)
                throw new EvaluationException(Errors.LogarithmCanNotBeZeroBase);
            if (Base == (TComplex)1d)
                throw new EvaluationException(Errors.LogarithmCanNotBeOneBase);
            return this.Ln() / Base.Ln();
        }

        /// <summary>
        /// Returns NaN when the value has a nonzero imaginary part.
        /// </summary>
        public override double ToDouble() {
            if (Im.ToDouble() != 0)
                return Double.NaN;
            return Re.ToDouble();
        }

        /// <summary>
        /// Wraps both operands in TNumber so that the TNumber addition rules apply, then returns
        /// the underlying entry.
        /// </summary>
        public override BaseEntry Add(BaseEntry value) {
            return (new TNumber(this) + (TNumber)value).obj;
        }

        public override BaseEntry Clone() {
            return new TComplex(this);
        }

        /// <summary>
        /// Converts the default string form into an EquImage array using String2ArrayOfEquImage.
        /// </summary>
        public EquImage[] ToEI() {
            var generator = new String2ArrayOfEquImage();
            return generator.Convert(this.ToString());
        }

        /// <summary>
        /// The form is chosen from the formatted strings, so a part that formats as "0" at the
        /// requested precision is dropped. For example, Re "2" with Im "-3" gives "2-3*i", with Im
        /// "1" gives "2+i", and with Im "0" gives "2". Re "0" with Im "-1" gives "-i".
        /// </summary>
        public override string ToString(int decimalPlaces, int exponentialThreshold, FractionsType fractionType, bool trailingZeros) {
            var Re = this.Re.ToString(decimalPlaces, exponentialThreshold, fractionType, trailingZeros);
            var Im = this.Im.ToString(decimalPlaces, exponentialThreshold, fractionType, trailingZeros);
            if (Re != "0" && Im != "0") {
                if (Im == "-1")
                    return Re + "-i";
                else if (Im == "1")
                    return Re + "+i";
                else if (Im.StartsWith("-"))
                    return Re + Im + "*i";
                else
                    return Re + "+" + Im + "*i";
            }
            if (Re == "0" && Im != "0") {
                if (Im == "-1")
                    return "-i";
                else if (Im == "1")
                    return "i";
                else
                    return Im + "*i";
            }
            if (Im == "0" && Re != "0")
                return Re;
            return "0";
        }
    }
}
