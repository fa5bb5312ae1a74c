/*
 * Represents a real value that may be ∞ or −∞ (printed as "∞" and "-∞"), stored as a num/den pair
 * plus an inf tag, and defines arithmetic, comparison and function evaluation over it. Finite
 * values (inf == val) are handed on to TFraction or TNumber, while the infinite tags are settled
 * by explicit case tables in each operator. Any pair missing from a table ends in an
 * EvaluationException with Errors.Uncertainty. Results come back wrapped in TNumber, built either
 * from an InfType tag or from a finite value. The static multiZero flag is shared by every
 * instance and decides whether infinity times zero gives 0 or throws.
 */
using System;
using torronex;

namespace TalviMex.Math.Numeric
{
    using Math = System.Math;
    using TalviMex.Manager;
    using NuLib;

/// <summary>
/// Бесконечное и порою неопределённое число.
/// </summary>
public class TInfinity : BaseEntry{
    /// <summary>
    /// Null after the InfType constructor; the operators read num and den only on branches where
    /// inf is val.
    /// </summary>
    public TDouble num;               // Разделимое
    /// <summary>
    /// Power reads num.D / den.D as the value, so a finite entry means num over den, e.g. num 1 and
    /// den 2 stand for 0.5.
    /// </summary>
    public TDouble den;               // Делитель
    /// <summary>
    /// Every operator branches on this tag: inf and mInf for the two infinities, val for a finite
    /// num/den.
    /// </summary>
    public InfType inf;               // Относится к операциям между бесконечностями
    /// <summary>
    /// Static, so one setting applies to every multiplication in the process, on all threads at
    /// once.
    /// </summary>
    public static bool multiZero = false;        //Если флаг опущен, при умножении на ноль выбрасывается исключение иначе возвращается ноль.
    /// <summary>
    /// Builds a bare tag with no numerator or denominator; used for the infinities.
    /// </summary>
    public TInfinity(InfType inf){
        this.num = null;
        this.den = null;
        this.inf = inf;
    }
    /// <summary>
    /// A double d becomes d/1, e.g. 2.5 is stored as num 2.5 and den 1.
    /// </summary>
    public TInfinity(double D){
        this.num = new TDouble(D);
        this.den = new TDouble(1);
        this.inf = InfType.val;
    }
    /// <summary>
    /// Goes through the double constructor via value.D, so the result holds a new TDouble pair, not
    /// value itself.
    /// </summary>
    public TInfinity(TDouble value) : this(value.D){}
    /// <summary>
    /// Takes the fraction's num and den fields as they are, with no reduction, and tags the result
    /// finite.
    /// </summary>
    public TInfinity(TFraction D){
        this.num = D.num;
        this.den = D.den;
        this.inf = InfType.val;
    }
    /// <summary>
    /// Assigns all three fields from D; Clone relies on this.
    /// </summary>
    public TInfinity(TInfinity D){
        this.num = D.num;
        this.den = D.den;
        this.inf = D.inf;
    }
    public static implicit operator TInfinity(double value){ return new TInfinity(value); }
    public static implicit operator TInfinity(TDouble value){ return new TInfinity(value); }
    public static implicit operator TInfinity(TFraction value){ return new TInfinity(value); }
    /// <summary>
    /// Unwraps a TNumber by the runtime type of obj. TDouble and TFraction go through their own
    /// conversions, and a TInfinity is returned as the same instance. Any other type throws
    /// TypeConversionError.
    /// </summary>
    public static implicit operator TInfinity(TNumber value){
        if(value.obj is TDouble){
            return (TInfinity)(TDouble)value.obj;
        }else if(value.obj is TFraction){
            return (TInfinity)(TFraction)value.obj;
        }else if(value.obj is TInfinity){
            return (TInfinity)value.obj;
        }else{
            throw new EvaluationException(Errors.TypeConversionError);
        }
    }

    /// <summary>
    /// Addition table: ∞ plus ∞ or a finite value gives ∞, −∞ plus −∞ or a finite value gives _inf,
    /// and two finite values are added as TFractions. Opposite infinities, ∞ + (−∞) in either
    /// order, match no branch and throw Uncertainty.
    /// </summary>
    public static TNumber operator +(TInfinity c1, TInfinity c2){
        if(c1.inf == InfType.inf){  // ∞
            if(c2.inf == InfType.inf){  // ∞
                return new TNumber(InfType.inf);
            }else if(c2.inf == InfType.val){    // 0, спец. 0.0 и все др.вещ.
                return new TNumber(InfType.inf);
            }
        }else if(c1.inf == InfType.mInf){   // -∞
            if(c2.inf == InfType.mInf){   // -∞
                return new TNumber(InfType._inf);
            }else if(c2.inf == InfType.val){    // 0, спец. 0.0 и все др.вещ.
                return new TNumber(InfType._inf);
            }
        }else if(c1.inf == InfType.val){    // // 0, спец. 0.0 и все др.вещ.
            if(c2.inf == InfType.inf){  // ∞
                return new TNumber(InfType.inf);
            }else if(c2.inf == InfType.mInf){   // -∞
                return new TNumber(InfType._inf);
            }else if(c2.inf == InfType.val){    // 0, спец. 0.0 и все др.вещ.
                return new TFraction(c1.num, c1.den) + new TFraction(c2.num, c2.den);
            }
        }
        throw new EvaluationException(Errors.Uncertainty);
    }

    /// <summary>
    /// Subtraction mirrors addition with c2's sign flipped: ∞ − (−∞) is ∞, finite − ∞ is _inf, and
    /// finite − (−∞) is ∞. Same-sign pairs such as ∞ − ∞ fall through to the Uncertainty throw.
    /// </summary>
    public static TNumber operator -(TInfinity c1, TInfinity c2){
        if(c1.inf == InfType.inf){  // ∞
            if(c2.inf == InfType.mInf){   // -∞
                return new TNumber(InfType.inf);
            }else if(c2.inf == InfType.val){    // 0, спец. 0.0 и все др.вещ.
                return new TNumber(InfType.inf);
            }
        }else if(c1.inf == InfType.mInf){   // -∞
            if(c2.inf == InfType.inf){  // ∞
                return new TNumber(InfType._inf);
            }else if(c2.inf == InfType.val){    // 0, спец. 0.0 и все др.вещ.
                return new TNumber(InfType._inf);
            }
        }else if(c1.inf == InfType.val){    // 0, спец. 0.0 и все др.вещ.
            if(c2.inf == InfType.inf){  // ∞
                return new TNumber(InfType._inf);
            }else if(c2.inf == InfType.mInf){   // -∞
                return new TNumber(InfType.inf);
            }else if(c2.inf == InfType.val){    // 0, спец. 0.0 и все др.вещ.
                return new TFraction(c1.num, c1.den) - new TFraction(c2.num, c2.den);
            }
        }
        throw new EvaluationException(Errors.Uncertainty);
    }

    /// <summary>
    /// Like-signed infinities give ∞ and unlike ones give _inf. With a finite factor, the sign of
    /// its num picks the result: ∞ * -3 gives _inf and −∞ * -3 gives ∞. Only num.D is tested, so
    /// the sign of den is not consulted.
    /// </summary>
    public static TNumber operator *(TInfinity c1, TInfinity c2){
        if(c1.inf == InfType.inf){  // ∞
            if(c2.inf == InfType.inf){  // ∞
                return new TNumber(InfType.inf);
            }else if(c2.inf == InfType.mInf){   // -∞
                return new TNumber(InfType._inf);
            }else if(c2.inf == InfType.val){    // 0, спец. 0.0 и все др.вещ.
                // A zero factor has no defined product here; unless multiZero is set, control
                // drops past every branch to the Uncertainty throw.
                if(c2.num.D == 0){
                    if(multiZero){
                        return (TNumber)0;
                    }
                }else{
                    return new TNumber(c2.num.D > 0 ? InfType.inf : InfType._inf);
                }
            }
        }else if(c1.inf == InfType.mInf){   // -∞
            if(c2.inf == InfType.inf){  // ∞
                return new TNumber(InfType._inf);
            }else if(c2.inf == InfType.mInf){   // -∞
                return new TNumber(InfType.inf);
            }else if(c2.inf == InfType.val){    // 0, спец. 0.0 и все др.вещ.
                if(c2.num.D == 0){
                    if(multiZero){
                        return (TNumber)0;
                    }
                }else{
                    return new TNumber(c2.num.D > 0 ? InfType._inf : InfType.inf);
                }
            }
        }else if(c1.inf == InfType.val){    // 0, спец. 0.0 и все др.вещ.
            if(c2.inf == InfType.inf){  // ∞
                if(c1.num.D == 0){
                    if(multiZero){
                        return (TNumber)0;
                    }
                }else{
                    return new TNumber(c1.num.D > 0 ? InfType.inf : InfType._inf);
                }
            }else if(c2.inf == InfType.mInf){   // -∞
                if(c1.num.D == 0){
                    if(multiZero){
                        return (TNumber)0;
                    }
                }else{
                    return new TNumber(c1.num.D > 0 ? InfType._inf : InfType.inf);
                }
            }else if(c2.inf == InfType.val){    // 0, спец. 0.0 и все др.вещ.
                // Both factors finite: TFraction multiplication is used, so zero times a finite
                // value never consults multiZero.
                return new TFraction(c1.num, c1.den) * new TFraction(c2.num, c2.den);
            }
        }
        throw new EvaluationException(Errors.Uncertainty);
    }

    /// <summary>
    /// An infinite dividend accepts only a finite divisor; ∞/∞ and ∞/(−∞) throw Uncertainty.
    /// </summary>
    public static TNumber operator /(TInfinity c1, TInfinity c2){
        if(c1.inf == InfType.inf){  // ∞
            if(c2.inf == InfType.val){    // 0, спец. 0.0 и все др.вещ.
                // The test is >= 0, so a zero divisor keeps the dividend's sign: ∞ / 0 gives ∞, −∞
                // / 0 gives _inf, and −∞ / -2 gives ∞.
                return new TNumber(c2.num.D >= 0 ? InfType.inf : InfType._inf);
            }
        }else if(c1.inf == InfType.mInf){   // -∞
            if(c2.inf == InfType.val){    // 0, спец. 0.0 и все др.вещ.
                return new TNumber(c2.num.D >= 0 ? InfType._inf : InfType.inf);
            }
        }else if(c1.inf == InfType.val){    // 0, спец. 0.0 и все др.вещ.
            if(c2.inf == InfType.inf){  // ∞
                return new TNumber((TDouble)0); // 0 лучше, чем ∞, т.к. в виде бесконечности это определение неверно и вызывает ошибки при использовании в других функциях.
            }else if(c2.inf == InfType.mInf){   // -∞
                // Same as the ∞ case above: any finite value over −∞ gives 0.
                return new TNumber((TDouble)0);
            }else if(c2.inf == InfType.val){    // 0, спец. 0.0 и все др.вещ.
                // Finite over finite, including a zero divisor, goes to TFraction division.
                return new TFraction(c1.num, c1.den) / new TFraction(c2.num, c2.den);
            }
        }
        throw new EvaluationException(Errors.Uncertainty);
    }

    /// <summary>
    /// ∞ is greater than everything except ∞. −∞ &gt; x is false for every x, infinite or not. A
    /// finite c1 is greater than −∞ and never greater than ∞.
    /// </summary>
    public static bool operator >(TInfinity c1, TInfinity c2){
        if(c1.inf == InfType.inf){  // ∞
            if(c2.inf == InfType.inf){  // ∞
                return false;
            }else if(c2.inf == InfType.mInf){   // -∞
                return true;
            }else if(c2.inf == InfType.val){    // 0, спец. 0.0 и все др.вещ.
                return true;
            }
        }else if(c1.inf == InfType.mInf){   // -∞
            return false;
        }else if(c1.inf == InfType.val){    // 0, спец. 0.0 и все др.вещ.
            if(c2.inf == InfType.inf){  // ∞
                return false;
            }else if(c2.inf == InfType.mInf){   // -∞
                return true;
            }else if(c2.inf == InfType.val){    // 0, спец. 0.0 и все др.вещ.
                return new TFraction(c1.num, c1.den) > new TFraction(c2.num, c2.den);
            }
        }
        throw new EvaluationException(Errors.Uncertainty);
    }

    /// <summary>
    /// Mirror of &gt;: ∞ &lt; x is false for every x, −∞ is less than everything but −∞, and equal
    /// infinities never compare less.
    /// </summary>
    public static bool operator <(TInfinity c1, TInfinity c2){
        if(c1.inf == InfType.inf){  // ∞
            return false;
        }else if(c1.inf == InfType.mInf){   // -∞
            if(c2.inf == InfType.inf){  // ∞
                return true;
            }else if(c2.inf == InfType.mInf){   // -∞
                return false;
            }else if(c2.inf == InfType.val){    // 0, спец. 0.0 и все др.вещ.
                return true;
            }
        }else if(c1.inf == InfType.val){    // 0, спец. 0.0 и все др.вещ.
            if(c2.inf == InfType.inf){  // ∞
                return true;
            }else if(c2.inf == InfType.mInf){   // -∞
                return false;
            }else if(c2.inf == InfType.val){    // 0, спец. 0.0 и все др.вещ.
                return new TFraction(c1.num, c1.den) < new TFraction(c2.num, c2.den);
            }
        }
        throw new EvaluationException(Errors.Uncertainty);
    }

    /// <summary>
    /// All three fields must match, with num and den compared through TDouble's ==. Equal values
    /// with different pairs, such as 1/2 and 2/4, compare unequal.
    /// </summary>
    public static bool operator ==(TInfinity c1, TInfinity c2){
        if(c1.num == c2.num && c1.den == c2.den && c1.inf == c2.inf){
            return true;
        }
        return false;
    }

    public static bool operator !=(TInfinity c1, TInfinity c2){
        return !(c1 == c2);
    }

    /// <summary>
    /// Equals and GetHashCode defer to BaseEntry and do not use the == operator above.
    /// </summary>
    public override bool Equals(object obj){ return base.Equals(obj); }
    public override int GetHashCode(){ return base.GetHashCode(); }

    /// <summary>
    /// Values that are not real are rejected up front. Only TInfinity, TDouble and TFraction exponents
    /// can be handled.
    /// </summary>
    public TNumber Power(TNumber value){
        // Each accepted exponent type is first converted to TInfinity through the implicit TNumber
        // operator, so one case table covers all of them. A TComplex or other exponent goes
        // straight to the throw.
        if(value.obj is TInfinity || value.obj is TDouble || value.obj is TFraction){
            TInfinity n = (TInfinity)value;
            // ∞ base: ∞^∞ and ∞ to a positive power give ∞, while ∞^(−∞) and ∞ to a negative power
            // give 0. ∞^0 matches no branch and throws Uncertainty.
            if(this.inf == InfType.inf){    // ∞
                if(n.inf == InfType.inf){    // ∞
                    return new TNumber(InfType.inf);
                }else if(n.inf == InfType.mInf){   // -∞
                    return new TNumber((TDouble)0);
                }else if(n.inf == InfType.val){    // 0, спец. 0.0 и все др.вещ.
                    if(n.num.D > 0){
                        return new TNumber(InfType.inf);
                    }else if(n.num.D < 0){
                        return new TNumber((TDouble)0);
                    }
                }
            }else if(inf == InfType.mInf){   // -∞
                // −∞ base with an infinite exponent: an ∞ exponent gives ∞ and a −∞ exponent gives
                // 0.
                if(n.inf == InfType.inf){    // ∞
                    return new TNumber(InfType.inf);
                }else if(n.inf == InfType.mInf){   // -∞
                    return new TNumber((TDouble)0);
                }else if(n.inf == InfType.val){    // 0, спец. 0.0 и все др.вещ.
                    // (−∞)^n with a positive n gives +∞ for an even whole n (or an even
                    // numerator over an odd denominator) and −∞ otherwise. For example, (−∞)^2 gives +∞.
                    if(n.num.D == 0){
                        // (−∞)^0 is returned as 1, unlike ∞^0, which throws.
                        return (TNumber)1;
                    }else if(n.num.D > 0){
                        // For example, an exponent of 1/2 has odd num 1, so the result is _inf.
                        return new TNumber(n.num.D % 2 == 0 && n.den.D % 2 == 1 ? InfType.inf : InfType._inf);
                    }else{
                        return new TNumber((TDouble)0);
                    }
                }
            }else if(inf == InfType.val){    // 0, спец. 0.0 и все др.вещ.
                if(n.inf == InfType.inf){    // ∞
                    // Finite base with exponent ∞: 0 and any |x| < 1 give 0, e.g. (1/2)^∞ is 0.
                    // Other bases give ∞, e.g. 2^∞, except num 1 over den 1 exactly, which matches
                    // nothing and throws Uncertainty.
                    if(num.D == 0){
                        return new TNumber((TDouble)0);   //    0^∞ = 0
                    }else if(Math.Abs(num.D / den.D) < 1){
                        return new TNumber((TDouble)0);
                    }else if(num.D != 1 || den.D != 1){
                        return new TNumber(InfType.inf);
                    }
                }else if(n.inf == InfType.mInf){   // -∞
                    if(num.D == 0){
                        return new TNumber(InfType.inf);  //    0^(-∞) = ∞
                    }else if(Math.Abs(num.D / den.D) < 1){
                        return new TNumber(InfType.inf);
                    }else{
                        return new TNumber((TDouble)0);
                    }
                }else if(n.inf == InfType.val){    // 0, спец. 0.0 и все др.вещ.
                    // Both finite: rewrapped as TFractions and handed to TNumber.Power.
                    return new TNumber(new TFraction(num, den)).Power(new TFraction(n.num, n.den));
                }
            }
        }
        throw new EvaluationException(Errors.Uncertainty);
    }

    /// <summary>
    /// ±∞ give exact ∓1/±1 values directly; a finite value is wrapped in TNumber so that TNumber's
    /// Sign does the work.
    /// </summary>
    public TNumber Sign(){
        if(inf == InfType.mInf){
            return (TNumber)new TDouble(-1);
        }else if(inf == InfType.inf){
            return (TNumber)new TDouble(1);
        }else{
            return new TNumber(this).Sign();
        }
    }

    /// <summary>
    /// ∞! is ∞ and (−∞)! throws Uncertainty; finite values go to TNumber.Factorial.
    /// </summary>
    public TNumber Factorial(){
        if(inf != InfType.mInf){
            if(inf == InfType.inf){
                return (TNumber)InfType.inf;
            }else{
                return new TNumber(this).Factorial();
            }
        }else{
            throw new EvaluationException(Errors.Uncertainty);
        }
    }
    /// <summary>
    /// Sine and the other periodic functions below have no limit at ±∞, so both infinities throw
    /// Uncertainty; finite values are passed on to TNumber.
    /// </summary>
    public TNumber Sin(){
        if(inf != InfType.mInf && inf != InfType.inf){ // ∞
            return new TNumber(this).Sin();
        }else{
            throw new EvaluationException(Errors.Uncertainty);
        }
    }
    public TNumber Cos(){
        if(inf != InfType.mInf && inf != InfType.inf){ // ∞
            return new TNumber(this).Cos();
        }else{
            throw new EvaluationException(Errors.Uncertainty);
        }
    }
    public TNumber Tan(){
        if(inf != InfType.mInf && inf != InfType.inf){ // ∞
            return new TNumber(this).Tan();
        }else{
            throw new EvaluationException(Errors.Uncertainty);
        }
    }
    public TNumber Cot(){
        if(inf != InfType.mInf && inf != InfType.inf){ // ∞
            return new TNumber(this).Cot();
        }else{
            throw new EvaluationException(Errors.Uncertainty);
        }
    }

    /// <summary>
    /// sinh tends to −∞ and ∞ at the two ends, returned as the _inf and inf tags.
    /// </summary>
    public TNumber SinH(){
        if(inf == InfType.mInf){    // -∞
            return (TNumber)InfType._inf;
        }else if(inf == InfType.inf){  // ∞
            return (TNumber)InfType.inf;
        }else{
            return new TNumber(this).SinH();
        }
    }
    /// <summary>
    /// cosh tends to ∞ at both ends, so both infinities give the inf tag.
    /// </summary>
    public TNumber CosH(){
        if(inf == InfType.mInf){    // -∞
            return (TNumber)InfType.inf;
        }else if(inf == InfType.inf){  // ∞
            return (TNumber)InfType.inf;
        }else{
            return new TNumber(this).CosH();
        }
    }
    /// <summary>
    /// tanh approaches -1 and 1 at −∞ and ∞, and those limits are returned as exact TDouble values.
    /// </summary>
    public TNumber TanH(){
        if(inf == InfType.mInf){    // -∞
            return (TNumber)new TDouble(-1);
        }else if(inf == InfType.inf){  // ∞
            return (TNumber)new TDouble(1);
        }else{
            return new TNumber(this).TanH();
        }
    }
    /// <summary>
    /// coth has the same limits at the infinities as tanh, -1 and 1.
    /// </summary>
    public TNumber CotH(){
        if(inf == InfType.mInf){    // -∞
            return (TNumber)new TDouble(-1);
        }else if(inf == InfType.inf){  // ∞
            return (TNumber)new TDouble(1);
        }else{
            return new TNumber(this).CotH();
        }
    }

    /// <summary>
    /// atan at ±∞ is ±π/2, taken from Math.PI.
    /// </summary>
    public TNumber ATan(){
        if(inf == InfType.mInf){    // -∞
            return (TNumber)new TDouble(-Math.PI / 2);
        }else if(inf == InfType.inf){  // ∞
            return (TNumber)new TDouble(Math.PI / 2);
        }else{
            return new TNumber(this).ATan();
        }
    }
    /// <summary>
    /// Uses the branch of acot that runs from 0 to π: acot(−∞) is π and acot(∞) is 0, so unlike
    /// ATan the two ends are not negatives of each other.
    /// </summary>
    public TNumber ACot(){
        if(inf == InfType.mInf){    // -∞
            return (TNumber)new TDouble(Math.PI);
        }else if(inf == InfType.inf){  // ∞
            return (TNumber)new TDouble(0);
        }else{
            return new TNumber(this).ACot();
        }
    }

    /// <summary>
    /// ln(−∞) is built as a TComplex from a TInfinity ∞ and π, matching ln|x| + iπ for a negative
    /// x.
    /// </summary>
    public TNumber Ln(){
        if(inf == InfType.mInf){    // -∞
            return (TNumber)new TComplex(new TInfinity(InfType.inf), new TInfinity(Math.PI));
        }else if(inf == InfType.inf){  // ∞
            return (TNumber)InfType.inf;
        }else{
            return new TNumber(this).Ln();
        }
    }

    /// <summary>
    /// Change of base, ln(this) / ln(Base), with the division done by TNumber; an infinite Base
    /// gives an infinite denominator.
    /// </summary>
    public TNumber Log(TInfinity Base) {
        return Ln() / Base.Ln();
    }

    /// <summary>
    /// Unlike the overload below, this does not check inf. An infinite value passes null num and
    /// den to TFraction.
    /// </summary>
    public double ToDouble(bool control){
        return new TFraction(num, den).ToDouble(control);
    }

    /// <summary>
    /// Only finite values convert; ∞ and −∞ throw ArgumentMustBeRealNumber rather than returning a
    /// double infinity.
    /// </summary>
    public override double ToDouble(){
        if(inf == InfType.val){
            return new TFraction(num, den).ToDouble();
        }else{
            throw new EvaluationException(Errors.ArgumentMustBeRealNumber);
        }
    }

    /// <summary>
    /// Goes through the text form: ToString() is parsed back into EquImage tokens by
    /// String2ArrayOfEquImage.
    /// </summary>
    public EquImage[] ToEI() {
        String2ArrayOfEquImage a = new String2ArrayOfEquImage();
        return a.Convert(this.ToString());
    }

    /// <summary>
    /// Infinities print as fixed symbols and ignore every formatting argument; finite values are
    /// formatted by TFraction.
    /// </summary>
    public override string ToString(int decimalPlaces, int exponentialThreshold, FractionsType fractionType, bool trailingZeros){
        if(inf == InfType.mInf){    // -∞
            return "-∞";
        }else if(inf == InfType.inf){ // ∞
            return "∞";
        }else{
            return new TFraction(num, den).ToString(decimalPlaces, exponentialThreshold, fractionType, trailingZeros);
        }
    }

    /// <summary>
    /// Both sides are wrapped in TNumber so that mixed types meet in TNumber's +, then the
    /// resulting obj is unwrapped.
    /// </summary>
    public override BaseEntry Add(BaseEntry value){
        return (new TNumber(this) + (TNumber)value).obj;
    }

    /// <summary>
    /// Uses the copy constructor, which gives the clone the same num and den field values as this
    /// instance.
    /// </summary>
    public override BaseEntry Clone(){
        return new TInfinity(this);
    }
}
}
