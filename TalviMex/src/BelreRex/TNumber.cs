/*
 * Wraps one value of six kinds (TDouble, TDrob, TInfinity, TComplex, TMatrix, TSystem) with an
 * EquVar tag, so callers can compute without knowing which kind they hold. Most constructors
 * normalize on the way in: fractional doubles become fractions, and a denominator of 1, a
 * TInfinity tagged InfType.val, a zero imaginary part or a one-element matrix or system falls back
 * to a simpler kind. Operators and functions switch on the tags, convert the narrower operand up
 * to the wider kind, and let that concrete class compute. Results come back through the implicit
 * conversions, so normalization runs again on every result. Combinations with no branch throw an
 * exception whose text comes from LangSelection.LanguageCanvas.
 */
using System;
using torronex;

namespace BelreRex
{
    /// <summary>
    /// Every member reads obj by casting it to the class named by type. Both fields are public and
    /// nothing re-checks that they agree, so code that sets one must set the other to match, or the
    /// next cast throws InvalidCastException.
    /// </summary>
    public class TNumber
    {
        /// <summary>
        /// The wrapped value, stored as Object. Its runtime class must be the one that type names,
        /// because each branch below casts it directly, for example (TDrob)obj when type is
        /// EquVar.TDrob.
        /// </summary>
        public Object obj;
        /// <summary>
        /// The tag every dispatch switches on. It is compared instead of testing obj's runtime
        /// class, so it is the single source of truth for which branch runs.
        /// </summary>
        public EquVar type;
        //
        public TNumber(TDouble D)
        {
            // A whole value such as 3.0 equals its own rounding and skips to the else branch. Any
            // fractional part sends the value through the text-based conversion to a fraction.
            if (D.D!=Math.Round(D.D,0)) // если не целочисленное
            {
                // Fixed-point text with 99 decimals is trimmed of trailing zeros and then of a
                // trailing separator. For example 0.25 leaves "0.25", and the fractional digits
                // that survive the trim decide the denominator below.
                string S = D.D.ToString("f99").TrimEnd('0').TrimEnd(',', '.'); // для устранения ошибки преобразования типов
                // The split accepts both comma and period because the decimal separator follows
                // the current culture. Two pieces means fractional digits remain after trimming.
                if (S.Split(',', '.').Length == 2)
                {
                    // The separator is removed to form the numerator, and the denominator is 10
                    // raised to the count of fractional digits. Trace: "0.25" gives "025", which
                    // parses to 25, over 10^2 = 100, so the value becomes TDrob(25, 100). Likewise
                    // "-1.5" gives -15 over 10.
                    TNumber Num = new TNumber(Convert.ToDouble(S.Replace(",", "").Replace(".", "")), Math.Pow(10, S.Split(',', '.')[1].Length)); // запись числа как дроби
                    // A constructor cannot replace this, so the normalized fields of the temporary
                    // TNumber are copied across. The same pattern appears in every constructor
                    // that delegates to a simpler form.
                    obj = Num.obj;
                    type = Num.type;
                }
                else
                {
                    // No fractional digits remain in the text, so the whole string is parsed and
                    // paired with denominator 1. The pair constructor then stores it as a TDouble
                    // rather than a fraction.
                    TNumber Num = new TNumber(Convert.ToDouble(S), 1); // запись числа как дроби
                    obj = Num.obj;
                    type = Num.type;
                }
            }
            else
            {
                // Whole values are kept as the given TDouble with no conversion.
                obj = D;
                type = EquVar.TDouble;
            }
        }
        /// <summary>
        /// Every plain double goes through the TDouble overload, so literals are normalized too: 2
        /// stays TDouble, while 0.5 becomes the fraction 5/10.
        /// </summary>
        public TNumber(double D) : this(new TDouble(D)) { }
        /// <summary>
        /// Only a denominator of exactly 1 collapses to the numerator, so 4/1 becomes TDouble 4.
        /// The check reads den alone, so 4/2 stays a TDrob unless TDrob itself stores it reduced.
        /// </summary>
        public TNumber(TDrob D) 
        { 
            if (D.den.D==1) { obj = D.num; type = EquVar.TDouble; } 
            else { obj = D; type = EquVar.TDrob; } 
        }
        /// <summary>
        /// This follows the same rule for a bare numerator and denominator: a denominator of 1
        /// yields a TDouble built from num, and anything else yields a new TDrob(num, den).
        /// </summary>
        public TNumber(TDouble num, TDouble den) 
        { 
            if (den.D==1) { obj = new TDouble(num); type = EquVar.TDouble; } 
            else { obj = new TDrob(num, den); type = EquVar.TDrob; } 
        }
        /// <summary>
        /// This is the double pair form of the overload above, and it is what the fractional-double
        /// path calls with the digits and power of ten.
        /// </summary>
        public TNumber(double num, double den) : this(new TDouble(num), new TDouble(den)) { }
        /// <summary>
        /// Builds a TInfinity from a bare InfType tag and always tags it TInfinity, with no
        /// collapse.
        /// </summary>
        public TNumber(InfType D) { obj = new TInfinity(D); type = EquVar.TInfinity; }
        /// <summary>
        /// A TInfinity tagged InfType.val carries an ordinary value num/den, so it is rebuilt
        /// through the pair constructor and ends up TDouble or TDrob. Other tags stay TInfinity.
        /// </summary>
        public TNumber(TInfinity value) { if (value.inf == InfType.val) { TNumber Num = new TNumber(value.num, value.den); obj = Num.obj; type = Num.type; } else { obj = value; type = EquVar.TInfinity; } }
        /// <summary>
        /// A complex number whose imaginary part is tagged InfType.val with a zero numerator
        /// collapses to its real part through that part's own constructor. For example, 3 + 0i
        /// becomes a real 3, while a nonzero or non-finite imaginary part keeps TComplex.
        /// </summary>
        public TNumber(TComplex value) { if (value.Im.inf == InfType.val && value.Im.num.D == 0) { TNumber Num = new TNumber(value.Re); obj = Num.obj; type = Num.type; } else { obj = value; type = EquVar.TComplex; } }
        /// <summary>
        /// Assembles a complex from two fractions, and the collapse in the TComplex overload still
        /// applies when the imaginary fraction is zero.
        /// </summary>
        public TNumber(TDrob Re, TDrob Im) : this(new TComplex(Re, Im)) { }
        /// <summary>
        /// unit.Length counts every element of the 2-D array, so only a 1×1 matrix collapses, to
        /// its single TComplex, which may in turn collapse to a real. For example, [[5]] ends up
        /// TDouble 5, which is why matrix-only methods later see a scalar tag.
        /// </summary>
        public TNumber(TMatrix value) { if (value.unit.Length == 1) { TNumber Num = new TNumber(value.unit[0, 0]); obj = Num.obj; type = Num.type; } else { obj = value; type = EquVar.TMatrix; } }
        /// <summary>
        /// A system with one entry is replaced by that entry, wrapped through its own constructor
        /// and normalized the same way.
        /// </summary>
        public TNumber(TSystem value) { if (value.matrix.Length == 1) { TNumber Num = new TNumber(value.matrix[0]); obj = Num.obj; type = Num.type; } else { obj = value; type = EquVar.TSystem; } }
        /// <summary>
        /// Tags a value by its runtime class name alone, with no normalization or collapse, so a
        /// 1×1 TMatrix passed here stays TMatrix. A class not listed matches no case and leaves obj
        /// null and type at its default value.
        /// </summary>
        public TNumber(Object D)
        {
            // The "BelreRex." prefix is stripped so the cases can use bare class names. A class
            // from another namespace keeps its full name and matches nothing.
            switch (D.GetType().FullName.Replace("BelreRex.",""))
            {
                case ("TDouble"):
                    obj = (TDouble)D;
                    type = EquVar.TDouble;
                    break;
                case ("TDrob"):
                    obj = (TDrob)D;
                    type = EquVar.TDrob;
                    break;
                case ("TComplex"):
                    obj = (TComplex)D;
                    type = EquVar.TComplex;
                    break;
                case ("TMatrix"):
                    obj = (TMatrix)D;
                    type = EquVar.TMatrix;
                    break;
                case ("TSystem"):
                    obj = (TSystem)D;
                    type = EquVar.TSystem;
                    break;
                case ("TInfinity"):
                    obj = (TInfinity)D;
                    type = EquVar.TInfinity;
                    break;
            }
        }
        /// <summary>
        /// Takes over both fields as they are and does not normalize again.
        /// </summary>
        public TNumber(TNumber D)
        {
            obj = D.obj;
            type = D.type;
        }
        /// <summary>
        /// Builds a complex number from two TNumbers used as the real and imaginary parts. Both
        /// parts are lifted to the wider of TDouble, TDrob and TInfinity, in that order, and only
        /// those three tags have branches here.
        /// </summary>
        public TNumber(TNumber c1, TNumber c2)
        {
            if (c1.type == EquVar.TDouble)
            {
                // Example: (2, 0.5) holds TDouble 2 and TDrob 5/10, so 2 is cast to TDrob and the
                // result is TComplex(2, 5/10).
                if (c2.type == EquVar.TDouble) obj = new TComplex((TDouble)c1.obj, (TDouble)c2.obj);
                else if (c2.type == EquVar.TDrob) obj = new TComplex((TDrob)(TDouble)c1.obj, (TDrob)c2.obj);
                else if (c2.type == EquVar.TInfinity) obj = new TComplex((TInfinity)(TDouble)c1.obj, (TInfinity)c2.obj);
            }
            else if (c1.type == EquVar.TDrob)
            {
                if (c2.type == EquVar.TDouble) obj = new TComplex((TDrob)c1.obj, (TDrob)(TDouble)c2.obj);
                else if (c2.type == EquVar.TDrob) obj = new TComplex((TDrob)c1.obj, (TDrob)c2.obj);
                else if (c2.type == EquVar.TInfinity) obj = new TComplex((TInfinity)(TDrob)c1.obj, (TInfinity)c2.obj);
            }
            else if (c1.type == EquVar.TInfinity)
            {
                if (c2.type == EquVar.TDouble) obj = new TComplex((TInfinity)c1.obj, (TInfinity)(TDouble)c2.obj);
                else if (c2.type == EquVar.TDrob) obj = new TComplex((TInfinity)c1.obj, (TInfinity)(TDrob)c2.obj);
                else if (c2.type == EquVar.TInfinity) obj = new TComplex((TInfinity)c1.obj, (TInfinity)c2.obj);
            }
            // The tag is set directly instead of going through the TComplex constructor, so a zero
            // imaginary part is not collapsed to a real here.
            type = EquVar.TComplex;
        }
        //
        public static implicit operator TNumber(Double value) { return new TNumber(value); }
        /// <summary>
        /// Each implicit conversion calls the matching constructor. Any typed result returned where
        /// a TNumber is expected is therefore normalized, for example a TComplex with zero
        /// imaginary part or a 1×1 TMatrix.
        /// </summary>
        public static implicit operator TNumber(TDouble value) { return new TNumber(value); }
        public static implicit operator TNumber(TDrob value) { return new TNumber(value); }
        public static implicit operator TNumber(TInfinity value) { return new TNumber(value); }
        public static implicit operator TNumber(InfType value) { return new TNumber(value); }
        public static implicit operator TNumber(TComplex value) { return new TNumber(value); }
        public static implicit operator TNumber(TMatrix value) { return new TNumber(value); }
        public static implicit operator TNumber(TSystem value) { return new TNumber(value); }
        //
        public static TNumber operator +(TNumber c1, TNumber c2)
        {
            // Addition dispatches on both tags. The narrower operand is cast up along the order
            // TDouble < TDrob < TInfinity < TComplex < TMatrix < TSystem, the concrete operator
            // adds, and the result converts back implicitly. Operand order is kept, which matters
            // for the non-commutative operators below.
            if (c1.type == EquVar.TDouble)
            {
                // Trace for 1 + 0.5: TDouble 1 is cast to TDrob and added to TDrob 5/10. The sum
                // returns through TNumber(TDrob), which turns it into a TDouble only if its
                // denominator is 1.
                if (c2.type == EquVar.TDouble) return (TDouble)c1.obj + (TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TDrob)(TDouble)c1.obj + (TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)(TDouble)c1.obj + (TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)(TDouble)c1.obj + (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TDouble)c1.obj + (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TDouble)c1.obj + (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TDrob)
            {
                if (c2.type == EquVar.TDouble) return (TDrob)c1.obj + (TDrob)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TDrob)c1.obj + (TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)(TDrob)c1.obj + (TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)(TDrob)c1.obj + (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TDrob)c1.obj + (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TDrob)c1.obj + (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TInfinity)
            {
                if (c2.type == EquVar.TDouble) return (TInfinity)c1.obj + (TInfinity)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TInfinity)c1.obj + (TInfinity)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)c1.obj + (TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)(TInfinity)c1.obj + (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TInfinity)c1.obj + (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TInfinity)c1.obj + (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TComplex)
            {
                if (c2.type == EquVar.TDouble) return (TComplex)c1.obj + (TComplex)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TComplex)c1.obj + (TComplex)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TComplex)c1.obj + (TComplex)(TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)c1.obj + (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TComplex)c1.obj + (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TComplex)c1.obj + (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TMatrix)
            {
                if (c2.type == EquVar.TDouble) return (TMatrix)c1.obj + (TMatrix)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TMatrix)c1.obj + (TMatrix)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TMatrix)c1.obj + (TMatrix)(TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TMatrix)c1.obj + (TMatrix)(TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)c1.obj + (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TMatrix)c1.obj + (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TSystem)
            {
                if (c2.type == EquVar.TDouble) return (TSystem)c1.obj + (TSystem)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TSystem)c1.obj + (TSystem)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TSystem)c1.obj + (TSystem)(TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TSystem)c1.obj + (TSystem)(TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TSystem)c1.obj + (TSystem)(TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)c1.obj + (TSystem)c2.obj;
            }
            // Reached when either tag is not one of the six handled, for example an instance built
            // by the Object constructor from an unlisted class. The message comes from index 6 of
            // LangSelection.LanguageCanvas.
            throw new Exception(LangSelection.LanguageCanvas[6]);
        }
        public static TNumber operator -(TNumber c1, TNumber c2)
        {
            // Subtraction uses the same promotion as addition, and c1 stays on the left after
            // casting. For example, TDrob minus TMatrix casts the fraction to TMatrix and
            // subtracts the matrix from it.
            if (c1.type == EquVar.TDouble)
            {
                if (c2.type == EquVar.TDouble) return (TDouble)c1.obj - (TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TDrob)(TDouble)c1.obj - (TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)(TDouble)c1.obj - (TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)(TDouble)c1.obj - (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TDouble)c1.obj - (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TDouble)c1.obj - (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TDrob)
            {
                if (c2.type == EquVar.TDouble) return (TDrob)c1.obj - (TDrob)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TDrob)c1.obj - (TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)(TDrob)c1.obj - (TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)(TDrob)c1.obj - (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TDrob)c1.obj - (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TDrob)c1.obj - (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TInfinity)
            {
                if (c2.type == EquVar.TDouble) return (TInfinity)c1.obj - (TInfinity)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TInfinity)c1.obj - (TInfinity)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)c1.obj - (TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)(TInfinity)c1.obj - (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TInfinity)c1.obj - (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TInfinity)c1.obj - (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TComplex)
            {
                if (c2.type == EquVar.TDouble) return (TComplex)c1.obj - (TComplex)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TComplex)c1.obj - (TComplex)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TComplex)c1.obj - (TComplex)(TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)c1.obj - (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TComplex)c1.obj - (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TComplex)c1.obj - (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TMatrix)
            {
                if (c2.type == EquVar.TDouble) return (TMatrix)c1.obj - (TMatrix)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TMatrix)c1.obj - (TMatrix)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TMatrix)c1.obj - (TMatrix)(TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TMatrix)c1.obj - (TMatrix)(TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)c1.obj - (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TMatrix)c1.obj - (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TSystem)
            {
                if (c2.type == EquVar.TDouble) return (TSystem)c1.obj - (TSystem)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TSystem)c1.obj - (TSystem)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TSystem)c1.obj - (TSystem)(TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TSystem)c1.obj - (TSystem)(TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TSystem)c1.obj - (TSystem)(TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)c1.obj - (TSystem)c2.obj;
            }
            // Same fallback as in addition, with the same message index.
            throw new Exception(LangSelection.LanguageCanvas[6]);
        }
        public static TNumber operator *(TNumber c1, TNumber c2)
        {
            // Multiplication uses the same promotion. A scalar times a matrix casts the scalar to
            // TMatrix before calling TMatrix's operator, so the meaning of that product is
            // whatever TMatrix defines.
            if (c1.type == EquVar.TDouble)
            {
                if (c2.type == EquVar.TDouble) return (TDouble)c1.obj * (TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TDrob)(TDouble)c1.obj * (TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)(TDouble)c1.obj * (TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)(TDouble)c1.obj * (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TDouble)c1.obj * (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TDouble)c1.obj * (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TDrob)
            {
                if (c2.type == EquVar.TDouble) return (TDrob)c1.obj * (TDrob)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TDrob)c1.obj * (TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)(TDrob)c1.obj * (TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)(TDrob)c1.obj * (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TDrob)c1.obj * (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TDrob)c1.obj * (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TInfinity)
            {
                if (c2.type == EquVar.TDouble) return (TInfinity)c1.obj * (TInfinity)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TInfinity)c1.obj * (TInfinity)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)c1.obj * (TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)(TInfinity)c1.obj * (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TInfinity)c1.obj * (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TInfinity)c1.obj * (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TComplex)
            {
                if (c2.type == EquVar.TDouble) return (TComplex)c1.obj * (TComplex)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TComplex)c1.obj * (TComplex)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TComplex)c1.obj * (TComplex)(TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)c1.obj * (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TComplex)c1.obj * (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TComplex)c1.obj * (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TMatrix)
            {
                if (c2.type == EquVar.TDouble) return (TMatrix)c1.obj * (TMatrix)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TMatrix)c1.obj * (TMatrix)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TMatrix)c1.obj * (TMatrix)(TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TMatrix)c1.obj * (TMatrix)(TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)c1.obj * (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TMatrix)c1.obj * (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TSystem)
            {
                if (c2.type == EquVar.TDouble) return (TSystem)c1.obj * (TSystem)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TSystem)c1.obj * (TSystem)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TSystem)c1.obj * (TSystem)(TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TSystem)c1.obj * (TSystem)(TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TSystem)c1.obj * (TSystem)(TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)c1.obj * (TSystem)c2.obj;
            }
            throw new Exception(LangSelection.LanguageCanvas[6]);
        }
        public static TNumber operator /(TNumber c1, TNumber c2)
        {
            // Division uses the same promotion. What happens on a zero divisor is left to the
            // concrete class that ends up doing the division.
            if (c1.type == EquVar.TDouble)
            {
                // Two TDouble values divide as TDouble, and the quotient goes back through
                // TNumber(TDouble), so a fractional quotient becomes a fraction.
                if (c2.type == EquVar.TDouble) return (TDouble)c1.obj / (TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TDrob)(TDouble)c1.obj / (TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)(TDouble)c1.obj / (TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)(TDouble)c1.obj / (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TDouble)c1.obj / (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TDouble)c1.obj / (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TDrob)
            {
                if (c2.type == EquVar.TDouble) return (TDrob)c1.obj / (TDrob)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TDrob)c1.obj / (TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)(TDrob)c1.obj / (TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)(TDrob)c1.obj / (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TDrob)c1.obj / (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TDrob)c1.obj / (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TInfinity)
            {
                if (c2.type == EquVar.TDouble) return (TInfinity)c1.obj / (TInfinity)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TInfinity)c1.obj / (TInfinity)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)c1.obj / (TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)(TInfinity)c1.obj / (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TInfinity)c1.obj / (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TInfinity)c1.obj / (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TComplex)
            {
                if (c2.type == EquVar.TDouble) return (TComplex)c1.obj / (TComplex)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TComplex)c1.obj / (TComplex)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TComplex)c1.obj / (TComplex)(TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)c1.obj / (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TComplex)c1.obj / (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TComplex)c1.obj / (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TMatrix)
            {
                if (c2.type == EquVar.TDouble) return (TMatrix)c1.obj / (TMatrix)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TMatrix)c1.obj / (TMatrix)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TMatrix)c1.obj / (TMatrix)(TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TMatrix)c1.obj / (TMatrix)(TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)c1.obj / (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TMatrix)c1.obj / (TSystem)c2.obj;
            }
            else if (c1.type == EquVar.TSystem)
            {
                if (c2.type == EquVar.TDouble) return (TSystem)c1.obj / (TSystem)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TSystem)c1.obj / (TSystem)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TSystem)c1.obj / (TSystem)(TInfinity)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TSystem)c1.obj / (TSystem)(TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TSystem)c1.obj / (TSystem)(TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)c1.obj / (TSystem)c2.obj;
            }
            throw new Exception(LangSelection.LanguageCanvas[6]);
        }
        /// <summary>
        /// Only the pairs listed in these branches are compared. In each mixed pair the narrower
        /// value is first converted to TDrob or TInfinity. Complex, matrix and system operands
        /// reach the exception.
        /// </summary>
        public static bool operator >(TNumber c1, TNumber c2)
        {
            if (c1.type == EquVar.TDouble)
            {
                if (c2.type == EquVar.TDouble) return (TDouble)c1.obj > (TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TDrob)(TDouble)c1.obj > (TDrob)c2.obj;
            }
            else if (c1.type == EquVar.TDrob)
            {
                if (c2.type == EquVar.TDouble) return (TDrob)c1.obj > (TDrob)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TDrob)c1.obj > (TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)(TDrob)c1.obj > (TInfinity)c2.obj;
            }
            else if (c1.type == EquVar.TInfinity)
            {
                if (c2.type == EquVar.TDouble) return (TInfinity)c1.obj > (TInfinity)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TInfinity)c1.obj > (TInfinity)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)c1.obj > (TInfinity)c2.obj;
            }
            // Any unlisted pair throws instead of returning false.
            throw new Exception(LangSelection.LanguageCanvas[6]);
        }
        /// <summary>
        /// Same scheme as the greater-than operator, applied to the pairs listed below.
        /// </summary>
        public static bool operator <(TNumber c1, TNumber c2)
        {
            if (c1.type == EquVar.TDouble)
            {
                if (c2.type == EquVar.TDouble) return (TDouble)c1.obj < (TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TDrob)(TDouble)c1.obj < (TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)(TDouble)c1.obj < (TInfinity)c2.obj;
            }
            else if (c1.type == EquVar.TDrob)
            {
                if (c2.type == EquVar.TDouble) return (TDrob)c1.obj < (TDrob)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TDrob)c1.obj < (TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)(TDrob)c1.obj < (TInfinity)c2.obj;
            }
            else if (c1.type == EquVar.TInfinity)
            {
                if (c2.type == EquVar.TDouble) return (TInfinity)c1.obj < (TInfinity)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TInfinity)c1.obj < (TInfinity)(TDrob)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)c1.obj < (TInfinity)c2.obj;
            }
            throw new Exception(LangSelection.LanguageCanvas[6]);
        }
        /// <summary>
        /// Equality dispatches like the arithmetic operators but accepts all six tags. Across kinds
        /// the narrower value is cast up first, so TDouble 2 against a TMatrix compares (TMatrix)2
        /// with that matrix using TMatrix equality.
        /// </summary>
        public static bool operator ==(TNumber c1, TNumber c2)
        {
            // The casts to object make these null tests use reference comparison instead of
            // calling this operator again. Two nulls are equal, and one null against a non-null is
            // not.
            if ((object)c1==null || (object)c2==null) return ((object)c1==null && (object)c2==null);
            // A TComplex against a TInfinity is compared as TComplex on either side, and a matrix
            // or system against a TInfinity is compared in the matrix or system type. This matches
            // the promotion order used everywhere else.
            if (c1.type == EquVar.TDouble)
            {
                if (c2.type == EquVar.TDouble) return (TDouble)c1.obj == (TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TDrob)(TDouble)c1.obj == (TDrob)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)(TDouble)c1.obj == (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TDouble)c1.obj == (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TDouble)c1.obj == (TSystem)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)(TDouble)c1.obj == (TInfinity)c2.obj;
            }
            else if (c1.type == EquVar.TDrob)
            {
                if (c2.type == EquVar.TDouble) return (TDrob)c1.obj == (TDrob)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TDrob)c1.obj == (TDrob)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)(TDrob)c1.obj == (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TDrob)c1.obj == (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TDrob)c1.obj == (TSystem)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)(TDrob)c1.obj == (TInfinity)c2.obj;
            }
            else if (c1.type == EquVar.TComplex)
            {
                if (c2.type == EquVar.TDouble) return (TComplex)c1.obj == (TComplex)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TComplex)c1.obj == (TComplex)(TDrob)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)c1.obj == (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TComplex)c1.obj == (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TComplex)c1.obj == (TSystem)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TComplex)c1.obj == (TComplex)(TInfinity)c2.obj;
            }
            else if (c1.type == EquVar.TMatrix)
            {
                if (c2.type == EquVar.TDouble) return (TMatrix)c1.obj == (TMatrix)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TMatrix)c1.obj == (TMatrix)(TDrob)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TMatrix)c1.obj == (TMatrix)(TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)c1.obj == (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TMatrix)c1.obj == (TSystem)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TMatrix)c1.obj == (TMatrix)(TInfinity)c2.obj;
            }
            else if (c1.type == EquVar.TSystem)
            {
                if (c2.type == EquVar.TDouble) return (TSystem)c1.obj == (TSystem)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TSystem)c1.obj == (TSystem)(TDrob)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TSystem)c1.obj == (TSystem)(TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TSystem)c1.obj == (TSystem)(TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)c1.obj == (TSystem)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TSystem)c1.obj == (TSystem)(TInfinity)c2.obj;
            }
            else if (c1.type == EquVar.TInfinity)
            {
                if (c2.type == EquVar.TDouble) return (TInfinity)c1.obj == (TInfinity)(TDouble)c2.obj;
                else if (c2.type == EquVar.TDrob) return (TInfinity)c1.obj == (TInfinity)(TDrob)c2.obj;
                else if (c2.type == EquVar.TComplex) return (TComplex)(TInfinity)c1.obj == (TComplex)c2.obj;
                else if (c2.type == EquVar.TMatrix) return (TMatrix)(TInfinity)c1.obj == (TMatrix)c2.obj;
                else if (c2.type == EquVar.TSystem) return (TSystem)(TInfinity)c1.obj == (TSystem)c2.obj;
                else if (c2.type == EquVar.TInfinity) return (TInfinity)c1.obj == (TInfinity)c2.obj;
            }
            // Tags outside the six make equality throw rather than report false, and the same
            // holds for the != operator built on it.
            throw new Exception(LangSelection.LanguageCanvas[6]);
        }
        public static bool operator !=(TNumber c1, TNumber c2)
        {
            // Defined as the negation of ==, so it inherits both the null handling and the
            // exception.
            return !(c1 == c2);
        }
        /// <summary>
        /// Keeps object's reference equality, so two TNumber instances with equal values are == but
        /// not Equals. Dictionary and HashSet use Equals and GetHashCode, so as keys they match by
        /// reference only.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        /// <summary>
        /// Stays consistent with the reference-based Equals above, not with the value-based ==.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        //
        public TNumber Power(TNumber value)
        {
            // Raises this value to the given exponent. The base is lifted to the wider of the two
            // kinds and that kind's Power does the work. Most branches pass the exponent as a
            // TNumber, while TDrob.Power and TSystem.Power receive it cast to their own type.
            if (type == EquVar.TDouble)
            {
                // Example: 2 raised to 0.5 has a TDouble base and a TDrob exponent, so the base
                // becomes TDrob 2 and TDrob.Power receives the exponent cast to TDrob.
                if (value.type == EquVar.TDouble) return new TDouble((TDouble)obj).Power(value);
                else if (value.type == EquVar.TDrob) return new TDrob((TDrob)(TDouble)obj).Power((TDrob)value);
                else if (value.type == EquVar.TInfinity) return new TInfinity((TDouble)obj).Power(value);
                else if (value.type == EquVar.TComplex) return new TComplex((TComplex)(TDouble)obj).Power(value);
                else if (value.type == EquVar.TMatrix) return new TMatrix((TDouble)obj).Power(value);
                else if (value.type == EquVar.TSystem) return new TSystem((TDouble)obj).Power((TSystem)value);
            }
            else if (type == EquVar.TDrob)
            {
                // A fractional base with a whole-number exponent also uses TDrob.Power, with the
                // exponent cast to TDrob.
                if (value.type == EquVar.TDouble) return new TDrob((TDrob)obj).Power((TDrob)value);
                else if (value.type == EquVar.TDrob) return new TDrob((TDrob)obj).Power((TDrob)value);
                else if (value.type == EquVar.TInfinity) return new TInfinity((TDrob)obj).Power(value);
                else if (value.type == EquVar.TComplex) return new TComplex((TComplex)(TDrob)obj).Power(value);
                else if (value.type == EquVar.TMatrix) return new TMatrix((TDrob)obj).Power(value);
                else if (value.type == EquVar.TSystem) return new TSystem((TDrob)obj).Power((TSystem)value);
            }
            else if (type == EquVar.TInfinity)
            {
                // An infinite base with any real-valued exponent stays in TInfinity.Power.
                // Complex, matrix and system exponents lift the base to that kind.
                if (value.type == EquVar.TDouble) return new TInfinity((TInfinity)obj).Power(value);
                else if (value.type == EquVar.TDrob) return new TInfinity((TInfinity)obj).Power(value);
                else if (value.type == EquVar.TInfinity) return new TInfinity((TInfinity)obj).Power(value);
                else if (value.type == EquVar.TComplex) return new TComplex((TComplex)(TInfinity)obj).Power(value);
                else if (value.type == EquVar.TMatrix) return new TMatrix((TInfinity)obj).Power(value);
                else if (value.type == EquVar.TSystem) return new TSystem((TInfinity)obj).Power((TSystem)value);
            }
            else if (type == EquVar.TComplex)
            {
                // A complex base keeps TComplex.Power for every scalar exponent, and the
                // quadratic, cubic and quartic solvers below use exactly this for roots, with
                // exponents 1/2 and 1/3.
                if (value.type == EquVar.TDouble) return new TComplex((TComplex)obj).Power(value);
                else if (value.type == EquVar.TDrob) return new TComplex((TComplex)obj).Power(value);
                else if (value.type == EquVar.TInfinity) return new TComplex((TComplex)obj).Power(value);
                else if (value.type == EquVar.TComplex) return new TComplex((TComplex)obj).Power(value);
                else if (value.type == EquVar.TMatrix) return new TMatrix((TComplex)obj).Power(value);
                else if (value.type == EquVar.TSystem) return new TSystem((TComplex)obj).Power((TSystem)value);
            }
            else if (type == EquVar.TMatrix)
            {
                // A matrix base uses TMatrix.Power for every exponent kind except TSystem.
                if (value.type == EquVar.TDouble) return new TMatrix((TMatrix)obj).Power(value);
                else if (value.type == EquVar.TDrob) return new TMatrix((TMatrix)obj).Power(value);
                else if (value.type == EquVar.TInfinity) return new TMatrix((TMatrix)obj).Power(value);
                else if (value.type == EquVar.TComplex) return new TMatrix((TMatrix)obj).Power(value);
                else if (value.type == EquVar.TMatrix) return new TMatrix((TMatrix)obj).Power(value);
                else if (value.type == EquVar.TSystem) return new TSystem((TMatrix)obj).Power((TSystem)value);
            }
            else if (type == EquVar.TSystem)
            {
                // A system base casts every exponent, whatever its kind, to TSystem.
                if (value.type == EquVar.TDouble) return new TSystem((TSystem)obj).Power((TSystem)value);
                else if (value.type == EquVar.TDrob) return new TSystem((TSystem)obj).Power((TSystem)value);
                else if (value.type == EquVar.TInfinity) return new TSystem((TSystem)obj).Power((TSystem)value);
                else if (value.type == EquVar.TComplex) return new TSystem((TSystem)obj).Power((TSystem)value);
                else if (value.type == EquVar.TMatrix) return new TSystem((TSystem)obj).Power((TSystem)value);
                else if (value.type == EquVar.TSystem) return new TSystem((TSystem)obj).Power((TSystem)value);
            }
            // Reached only for a tag outside the six, with the message at index 6.
            throw new Exception(LangSelection.LanguageCanvas[6]);
        }
        /// <summary>
        /// Accepts only two TMatrix operands and delegates to TMatrix.VMultiplication. A 1×1 matrix
        /// has already collapsed to a scalar, so it is rejected here with the message at index 63.
        /// </summary>
        public TNumber VMultiplication(TNumber value) { if (type==EquVar.TMatrix && value.type==EquVar.TMatrix) return (TNumber)((TMatrix)obj).VMultiplication((TMatrix)value.obj); throw new Exception(LangSelection.LanguageCanvas[63]); }
        /// <summary>
        /// Solves a polynomial whose coefficients sit in a single-column matrix, leading
        /// coefficient first: row 0 holds the highest power and the last row holds the constant
        /// term. Two to five rows give degrees 1 to 4. Higher degrees reuse the lower solvers
        /// through recursive calls and the TNumber operators.
        /// </summary>
        public TNumber Polyroots()
        {
            if (type == EquVar.TMatrix)
            {
                TMatrix IMatrix = (TMatrix)obj;
                // The shape must be exactly one column with 2 to 5 rows. Anything else falls
                // through to the exception at the end.
                if (IMatrix.unit.GetLength(1) == 1 && IMatrix.unit.GetLength(0) > 1 && IMatrix.unit.GetLength(0) < 6)
                {
                    // A leading coefficient whose real and imaginary numerators are both zero is
                    // dropped, and the shorter column is solved instead: [0, 2, 4] becomes [2, 4]
                    // and gives -2. Stripping down to one coefficient makes a 1×1 matrix, which
                    // the constructor collapses to a scalar, so the recursive call ends in the
                    // exception.
                    if (IMatrix.unit[0, 0].Re.num.D == 0 && IMatrix.unit[0, 0].Im.num.D == 0)
                    {
                        TMatrix NewIMatrix = new TMatrix(new TComplex[IMatrix.unit.GetLength(0) - 1, 1]);
                        // Rows 1 to n-1 shift up into rows 0 to n-2.
                        for (int i = 0; i < NewIMatrix.unit.GetLength(0); i++) NewIMatrix.unit[i, 0] = IMatrix.unit[i + 1, 0];
                        return new TNumber(NewIMatrix).Polyroots();
                    }
                    else if (IMatrix.unit.GetLength(0) == 2)
                    {
                        TMatrix OMatrix = new TMatrix(new TComplex[1, 1]);
                        // The linear case ax + b = 0 gives the root 0 − b/a. For coefficients [2,
                        // 4] that is −4/2 = −2.
                        OMatrix.unit[0, 0] = (TComplex)(new TNumber(0) - IMatrix.unit[1, 0] / IMatrix.unit[0, 0]);
                        // The 1×1 result passes through the TNumber return type and collapses to a
                        // scalar, so a degree-1 solve returns a plain number rather than a matrix.
                        return OMatrix;
                    }
                    else if (IMatrix.unit.GetLength(0) == 3)
                    {
                        // The quadratic case uses a = row 0, b = row 1 and c = row 2, and the
                        // discriminant's square root is taken as the power 1/2 on the line below.
                        // Trace for [1, −3, 2]: D = 9 − 8 = 1, so the roots are (3 + 1)/2 = 2 and
                        // (3 − 1)/2 = 1.
                        TMatrix OMatrix = new TMatrix(new TComplex[2, 1]);
                        // Q = ( -b ± sqrt(b^2 - 4ac) ) / 2a
                        TComplex EqualD = (TComplex)new TComplex((TComplex)((TNumber)IMatrix.unit[1, 0] * (TNumber)IMatrix.unit[1, 0] - (TNumber)4 * (TNumber)IMatrix.unit[0, 0] * (TNumber)IMatrix.unit[2, 0])).Power(new TDrob(1, 2));
                        // Row 0 receives the root with +√D.
                        OMatrix.unit[0, 0] = (TComplex)((new TNumber(0) - (TNumber)IMatrix.unit[1, 0] + (TNumber)EqualD) / ((TNumber)2 * (TNumber)IMatrix.unit[0, 0]));
                        // Row 1 receives the root with −√D. The 2×1 result keeps its matrix form
                        // when returned.
                        OMatrix.unit[1, 0] = (TComplex)((new TNumber(0) - (TNumber)IMatrix.unit[1, 0] - (TNumber)EqualD) / ((TNumber)2 * (TNumber)IMatrix.unit[0, 0]));
                        return OMatrix;
                    }
                    else if (IMatrix.unit.GetLength(0) == 4)
                    {
                        // The cubic case uses a, b, c and d for rows 0 to 3. One root comes from a
                        // Cardano-type formula, and the other two come from dividing the cubic by
                        // that root.
                        TMatrix OMatrix = new TMatrix(new TComplex[3, 1]);
                        // Expanded, S8 = 3(4ac³ − b²c² + 27a²d² − 18abcd + 4b³d). That is −3 times
                        // the cubic discriminant 18abcd − 4b³d + b²c² − 4ac³ − 27a²d².
                        TComplex S8 = (TComplex)new TNumber(3 * ((TNumber)4 * (TNumber)IMatrix.unit[0, 0] * (TNumber)IMatrix.unit[2, 0] * (TNumber)IMatrix.unit[2, 0] * (TNumber)IMatrix.unit[2, 0] - (TNumber)IMatrix.unit[1, 0] * (TNumber)IMatrix.unit[1, 0] * (TNumber)IMatrix.unit[2, 0] * (TNumber)IMatrix.unit[2, 0] + (TNumber)IMatrix.unit[0, 0] * (TNumber)IMatrix.unit[3, 0] * (27 * (TNumber)IMatrix.unit[0, 0] * (TNumber)IMatrix.unit[3, 0] - 18 * (TNumber)IMatrix.unit[1, 0] * (TNumber)IMatrix.unit[2, 0]) + 4 * (TNumber)IMatrix.unit[3, 0] * (TNumber)IMatrix.unit[1, 0] * (TNumber)IMatrix.unit[1, 0] * (TNumber)IMatrix.unit[1, 0]));
                        // The cube root of 12a(3bc − 9ad + √S8) − 8b³. With Δ0 = b² − 3ac and Δ1 =
                        // 2b³ − 9abc + 27a²d, this equals −2C, where C³ = (Δ1 − √(Δ1² − 4Δ0³))/2,
                        // up to the branch Power picks for each root.
                        TComplex S = (TComplex)new TComplex((TComplex)((TNumber)12 * (TNumber)IMatrix.unit[0, 0] * (3 * (TNumber)IMatrix.unit[1, 0] * (TNumber)IMatrix.unit[2, 0] - 9 * (TNumber)IMatrix.unit[0, 0] * (TNumber)IMatrix.unit[3, 0] + S8.Power(new TDrob(1, 2))) - (TNumber)8 * (TNumber)IMatrix.unit[1, 0] * (TNumber)IMatrix.unit[1, 0] * (TNumber)IMatrix.unit[1, 0])).Power(new TDrob(1, 3));
                        // Substituting S = −2C gives x = −(b + C + Δ0/C)/(3a), the first root. The
                        // step divides by S, so it needs S to be nonzero.
                        TComplex x = (TComplex)((((S / 2 - 2 * (3 * (TNumber)IMatrix.unit[2, 0] * (TNumber)IMatrix.unit[0, 0] - (TNumber)IMatrix.unit[1, 0] * (TNumber)IMatrix.unit[1, 0]) / S) - IMatrix.unit[1, 0]) / ((TNumber)3 * (TNumber)IMatrix.unit[0, 0])));
                        // Dividing the cubic by (t − x) leaves a t² + (b + a x) t + (c + b x + a
                        // x²), and Q is that middle coefficient.
                        TComplex Q = (TComplex)((TNumber)IMatrix.unit[1, 0] + (TNumber)IMatrix.unit[0, 0] * x);
                        // For a root x the constant c + bx + ax² equals −d/x, so the remaining
                        // quadratic's discriminant is Q² − 4a(−d/x) = Q² + 4ad/x. This form
                        // divides by x and relies on x being nonzero.
                        TComplex EqualD = (TComplex)new TComplex((TComplex)(Q*Q + (TNumber)4 * (TNumber)IMatrix.unit[0, 0] * (TNumber)IMatrix.unit[3, 0] / x)).Power(new TDrob(1, 2));
                        OMatrix.unit[0, 0] = x;
                        // The remaining two roots of a t² + Q t − d/x = 0 go into rows 1 and 2,
                        // with row 0 already holding x.
                        OMatrix.unit[1, 0] = (TComplex)((new TNumber(0) - Q + EqualD) / ((TNumber)2 * (TNumber)IMatrix.unit[0, 0]));
                        OMatrix.unit[2, 0] = (TComplex)((new TNumber(0) - Q - EqualD) / ((TNumber)2 * (TNumber)IMatrix.unit[0, 0]));
                        return OMatrix;
                    }
                    else if (IMatrix.unit.GetLength(0) == 5)
                    {
                        // https://ru.wikipedia.org/wiki/Метод_Феррари
                        // https://ru.wikibooks.org/wiki/%D0%9A%D0%BE%D0%BC%D0%BF%D1%8C%D1%8E%D1%82%D0%B5%D1%80_%D0%B8_%D0%B8%D0%BD%D1%82%D0%B5%D1%80%D0%BD%D0%B5%D1%82_%D0%B2_%D0%BE%D0%B1%D1%83%D1%87%D0%B5%D0%BD%D0%B8%D0%B8/%D0%9C%D0%B5%D1%82%D0%BE%D0%B4_%D0%A4%D0%B5%D1%80%D1%80%D0%B0%D1%80%D0%B8
                        // https://www.planetcalc.ru/2083/
                        TComplex A = (TComplex)(IMatrix.unit[1, 0] / IMatrix.unit[0, 0]);
                        // Together with A on the line above, these divide every coefficient by the
                        // leading one, giving the monic quartic x⁴ + A x³ + B x² + C x + D.
                        TComplex B = (TComplex)(IMatrix.unit[2, 0] / IMatrix.unit[0, 0]);
                        TComplex C = (TComplex)(IMatrix.unit[3, 0] / IMatrix.unit[0, 0]);
                        TComplex D = (TComplex)(IMatrix.unit[4, 0] / IMatrix.unit[0, 0]);
                        // With the substitution x = −y − A/4, the quartic becomes y⁴ = p y² − q y
                        // + r. Here p, q and r are the negatives of the usual depressed-quartic
                        // coefficients B − 3A²/8, C − AB/2 + A³/8 and D − AC/4 + A²B/16 − 3A⁴/256.
                        TComplex p = (TComplex)((TNumber)3 * (TNumber)A * (TNumber)A / 8 - (TNumber)B);
                        TComplex q = (TComplex)((TNumber)B * (TNumber)A / 2 - (TNumber)C - (TNumber)A * (TNumber)A * (TNumber)A / 8);
                        TComplex r = (TComplex)((TNumber)3 * (TNumber)A * (TNumber)A * (TNumber)A * (TNumber)A / 256 - (TNumber)D + (TNumber)C * (TNumber)A / 4 - (TNumber)B * (TNumber)A * (TNumber)A / 16);
                        // решение вспомогательного кубического уравнения
                        TComplex[,] CubeD = new TComplex[4, 1];
                        // Adding 2sy² + s² to both sides gives (y² + s)² = (p + 2s)y² − q y + (r +
                        // s²). The right side is a perfect square exactly when q² = 4(p + 2s)(r +
                        // s²), which expands to 8s³ + 4ps² + 8rs + 4pr − q² = 0. These rows hold
                        // those coefficients.
                        CubeD[0, 0] = (TComplex)8;
                        CubeD[1, 0] = (TComplex)((TComplex)4 * p);
                        CubeD[2, 0] = (TComplex)((TComplex)8 * r);
                        CubeD[3, 0] = (TComplex)((TNumber)4 * (TNumber)p * (TNumber)r - (TNumber)q * (TNumber)q);
                        // The resolvent's leading coefficient is 8, so the recursive call goes
                        // straight to the cubic branch and returns three roots, read below as rows
                        // 0 to 2.
                        TMatrix Cube = (TMatrix)new TNumber(new TMatrix(CubeD)).Polyroots();
                        // поиск нужного корня
                        TComplex SCube = null;
                        // s = −p/2 is the one value that makes p + 2s zero. The square root MD of
                        // p + 2s later divides q, so that root must not be chosen.
                        TComplex SCubeF = (TComplex)(new TNumber(0) - p / (TComplex)2);
                        // Takes the first resolvent root that differs from −p/2 in at least one of
                        // its real and imaginary numerators and denominators. Only a root that
                        // matches −p/2 in all four parts is skipped.
                        for (int i = 0; i < 3; i++) if (Cube.unit[i, 0].Re.num.D != SCubeF.Re.num.D || Cube.unit[i, 0].Re.den.D != SCubeF.Re.den.D || Cube.unit[i, 0].Im.num.D != SCubeF.Im.num.D || Cube.unit[i, 0].Im.den.D != SCubeF.Im.den.D) { SCube = Cube.unit[i, 0]; break; }
                        // When every resolvent root matches −p/2, no usable s exists and the
                        // solver throws with the message at index 57.
                        if ((object)SCube==null) throw new Exception(LangSelection.LanguageCanvas[57]);
                        // решение двух квадратных уравнений
                        TComplex MD = (TComplex)new TNumber((TNumber)p + (TNumber)2 * (TNumber)SCube).Power(new TDrob(1, 2));
                        //
                        TNumber P1 = new TNumber(0);
                        // With MD = √(p + 2s), the right side equals (MD·y − q/(2MD))², so y² + s
                        // = ±(MD·y − q/(2MD)). The plus sign gives y² − MD·y + (s + q/(2MD)) = 0,
                        // built here as a monic quadratic.
                        TComplex[,] CubeD1 = new TComplex[3, 1];
                        CubeD1[0, 0] = (TComplex)1;
                        CubeD1[1, 0] = (TComplex)((TComplex)0 - MD);
                        CubeD1[2, 0] = (TComplex)((TNumber)q / ((TComplex)2 * MD) + (TNumber)SCube);
                        // Each root y maps back to x = −y − A/4, computed as 0 − (roots + A/4)
                        // with the TNumber operators. The result is read as a matrix whose rows 0
                        // and 1 are used below.
                        TMatrix R1 = (TMatrix)(P1 - (new TNumber(new TMatrix(CubeD1)).Polyroots() + A / (TComplex)4));
                        //
                        TNumber P2 = new TNumber(0);
                        // The minus sign gives y² + MD·y + (s − q/(2MD)) = 0.
                        TComplex[,] CubeD2 = new TComplex[3, 1];
                        CubeD2[0, 0] = (TComplex)1;
                        CubeD2[1, 0] = MD;
                        CubeD2[2, 0] = (TComplex)((TNumber)SCube - (TNumber)q / ((TComplex)2 * MD));
                        // The second pair goes back to x through the same −y − A/4 mapping as the
                        // first.
                        TMatrix R2 = (TMatrix)(P2 - (new TNumber(new TMatrix(CubeD2)).Polyroots() + A / (TComplex)4));
                        //
                        TComplex[,] FOMatrix = new TComplex[4, 1];
                        // Rows 0 and 1 hold the first quadratic's roots, and rows 2 and 3 hold the
                        // second's.
                        FOMatrix[0, 0] = R1.unit[0, 0];
                        FOMatrix[1, 0] = R1.unit[1, 0];
                        FOMatrix[2, 0] = R2.unit[0, 0];
                        FOMatrix[3, 0] = R2.unit[1, 0];
                        return new TMatrix(FOMatrix);
                    }
                }
            }
            // Reached for a non-matrix value, more than one column, or a row count outside 2 to 5.
            // The message joins indexes 64 and 68.
            throw new Exception(LangSelection.LanguageCanvas[64] + " " + LangSelection.LanguageCanvas[68]);
        }
        public TNumber xy2pol()
        {
            // Real values become a complex number with a zero imaginary part of the same kind
            // before TComplex.xy2pol runs. Infinite, matrix and system values throw with the
            // message at index 4.
            if (type == EquVar.TDouble) return new TComplex(new TDouble((TDouble)obj), (TDouble)0).xy2pol();
            else if (type == EquVar.TDrob) return new TComplex(new TDrob((TDrob)obj), (TDrob)0).xy2pol();
            else if (type == EquVar.TComplex) return new TComplex((TComplex)obj).xy2pol();
            throw new Exception(LangSelection.LanguageCanvas[4]);
        }
        public TNumber xy2pol(TNumber value)
        {
            // The two-argument form converts both sides to TComplex and delegates. Only real and
            // complex tags are accepted, and anything else gets the message at index 6.
            if (type == EquVar.TDouble)
            {
                if (value.type == EquVar.TDouble) return new TComplex((TComplex)(TDouble)obj).xy2pol((TComplex)value);
                else if (value.type == EquVar.TDrob) return new TComplex((TComplex)(TDouble)obj).xy2pol((TComplex)value);
                else if (value.type == EquVar.TComplex) return new TComplex((TComplex)(TDouble)obj).xy2pol((TComplex)value);
            }
            else if (type == EquVar.TDrob)
            {
                if (value.type == EquVar.TDouble) return new TComplex((TComplex)(TDrob)obj).xy2pol((TComplex)value);
                else if (value.type == EquVar.TDrob) return new TComplex((TComplex)(TDrob)obj).xy2pol((TComplex)value);
                else if (value.type == EquVar.TComplex) return new TComplex((TComplex)(TDrob)obj).xy2pol((TComplex)value);
            }
            else if (type == EquVar.TComplex)
            {
                if (value.type == EquVar.TDouble) return new TComplex((TComplex)obj).xy2pol((TComplex)value);
                else if (value.type == EquVar.TDrob) return new TComplex((TComplex)obj).xy2pol((TComplex)value);
                else if (value.type == EquVar.TComplex) return new TComplex((TComplex)obj).xy2pol((TComplex)value);
            }
            throw new Exception(LangSelection.LanguageCanvas[6]);
        }
        public TNumber pol2xy(TNumber value)
        {
            // Same conversions as the two-argument xy2pol, delegating to TComplex.pol2xy.
            if (type == EquVar.TDouble)
            {
                if (value.type == EquVar.TDouble) return new TComplex((TComplex)(TDouble)obj).pol2xy((TComplex)value);
                else if (value.type == EquVar.TDrob) return new TComplex((TComplex)(TDouble)obj).pol2xy((TComplex)value);
                else if (value.type == EquVar.TComplex) return new TComplex((TComplex)(TDouble)obj).pol2xy((TComplex)value);
            }
            else if (type == EquVar.TDrob)
            {
                if (value.type == EquVar.TDouble) return new TComplex((TComplex)(TDrob)obj).pol2xy((TComplex)value);
                else if (value.type == EquVar.TDrob) return new TComplex((TComplex)(TDrob)obj).pol2xy((TComplex)value);
                else if (value.type == EquVar.TComplex) return new TComplex((TComplex)(TDrob)obj).pol2xy((TComplex)value);
            }
            else if (type == EquVar.TComplex)
            {
                if (value.type == EquVar.TDouble) return new TComplex((TComplex)obj).pol2xy((TComplex)value);
                else if (value.type == EquVar.TDrob) return new TComplex((TComplex)obj).pol2xy((TComplex)value);
                else if (value.type == EquVar.TComplex) return new TComplex((TComplex)obj).pol2xy((TComplex)value);
            }
            throw new Exception(LangSelection.LanguageCanvas[6]);
        }
        public TNumber Sin()
        {
            // A fraction is evaluated through a double, so 1/2 becomes TDouble 0.5 before
            // TDouble.Sin. Matrix values have no branch and throw with the message at index 4.
            if (type == EquVar.TDouble)
            {
                TDouble Num = (TDouble)obj;
                return Num.Sin();
            }
            else if (type == EquVar.TDrob)
            {
                TDrob Num = (TDrob)obj;
                // This fraction-to-double path is shared by Cos, Tan, Cot, Sign and Trunc, so
                // those results lose the exact fractional form.
                return new TDouble(Num.ToDouble(false)).Sin();
            }
            else if (type == EquVar.TInfinity)
            {
                TInfinity Num = (TInfinity)obj;
                return Num.Sin();
            }
            else if (type == EquVar.TComplex)
            {
                TComplex Num = (TComplex)obj;
                return Num.Sin();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem Num = (TSystem)obj;
                return Num.Sin();
            }
            throw new Exception(LangSelection.LanguageCanvas[4]);
        }
        public TNumber Cos()
        {
            // Same dispatch as Sin.
            if (type == EquVar.TDouble)
            {
                TDouble Num = (TDouble)obj;
                return Num.Cos();
            }
            else if (type == EquVar.TDrob)
            {
                TDrob Num = (TDrob)obj;
                return new TDouble(Num.ToDouble(false)).Cos();
            }
            else if (type == EquVar.TInfinity)
            {
                TInfinity Num = (TInfinity)obj;
                return Num.Cos();
            }
            else if (type == EquVar.TComplex)
            {
                TComplex Num = (TComplex)obj;
                return Num.Cos();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem Num = (TSystem)obj;
                return Num.Cos();
            }
            throw new Exception(LangSelection.LanguageCanvas[4]);
        }
        public TNumber Tan()
        {
            // Same dispatch as Sin. What happens where the tangent is undefined is decided inside
            // the concrete Tan.
            if (type == EquVar.TDouble)
            {
                TDouble Num = (TDouble)obj;
                return Num.Tan();
            }
            else if (type == EquVar.TDrob)
            {
                TDrob Num = (TDrob)obj;
                return new TDouble(Num.ToDouble(false)).Tan();
            }
            else if (type == EquVar.TInfinity)
            {
                TInfinity Num = (TInfinity)obj;
                return Num.Tan();
            }
            else if (type == EquVar.TComplex)
            {
                TComplex Num = (TComplex)obj;
                return Num.Tan();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem Num = (TSystem)obj;
                return Num.Tan();
            }
            throw new Exception(LangSelection.LanguageCanvas[4]);
        }
        public TNumber Cot()
        {
            // Same dispatch as Sin, delegating to each kind's Cot.
            if (type == EquVar.TDouble)
            {
                TDouble Num = (TDouble)obj;
                return Num.Cot();
            }
            else if (type == EquVar.TDrob)
            {
                TDrob Num = (TDrob)obj;
                return new TDouble(Num.ToDouble(false)).Cot();
            }
            else if (type == EquVar.TInfinity)
            {
                TInfinity Num = (TInfinity)obj;
                return Num.Cot();
            }
            else if (type == EquVar.TComplex)
            {
                TComplex Num = (TComplex)obj;
                return Num.Cot();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem Num = (TSystem)obj;
                return Num.Cot();
            }
            throw new Exception(LangSelection.LanguageCanvas[4]);
        }
        public TNumber ASin()
        {
            // Real inputs are cast to TComplex first, so the inverse functions always run on the
            // complex implementation. Whatever it returns passes through the implicit conversion
            // and collapses to a real when it is a TComplex with a zero imaginary part. TInfinity
            // has no branch here.
            if (type == EquVar.TDouble)
            {
                TComplex Num = (TComplex)(TDouble)obj;
                return Num.ASin();
            }
            else if (type == EquVar.TDrob)
            {
                TComplex Num = (TComplex)(TDrob)obj;
                return Num.ASin();
            }
            else if (type == EquVar.TComplex)
            {
                TComplex Num = (TComplex)obj;
                return Num.ASin();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem Num = (TSystem)obj;
                return Num.ASin();
            }
            throw new Exception(LangSelection.LanguageCanvas[4]);
        }
        public TNumber ACos()
        {
            if (type == EquVar.TDouble)
            {
                TComplex Num = (TComplex)(TDouble)obj;
                return Num.ACos();
            }
            else if (type == EquVar.TDrob)
            {
                TComplex Num = (TComplex)(TDrob)obj;
                return Num.ACos();
            }
            else if (type == EquVar.TComplex)
            {
                TComplex Num = (TComplex)obj;
                return Num.ACos();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem Num = (TSystem)obj;
                return Num.ACos();
            }
            throw new Exception(LangSelection.LanguageCanvas[4]);
        }
        public TNumber ATan()
        {
            if (type == EquVar.TDouble)
            {
                TComplex Num = (TComplex)(TDouble)obj;
                return Num.ATan();
            }
            else if (type == EquVar.TDrob)
            {
                TComplex Num = (TComplex)(TDrob)obj;
                return Num.ATan();
            }
            else if (type == EquVar.TComplex)
            {
                TComplex Num = (TComplex)obj;
                return Num.ATan();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem Num = (TSystem)obj;
                return Num.ATan();
            }
            throw new Exception(LangSelection.LanguageCanvas[4]);
        }
        public TNumber ACot()
        {
            if (type == EquVar.TDouble)
            {
                TComplex Num = (TComplex)(TDouble)obj;
                return Num.ACot();
            }
            else if (type == EquVar.TDrob)
            {
                TComplex Num = (TComplex)(TDrob)obj;
                return Num.ACot();
            }
            else if (type == EquVar.TComplex)
            {
                TComplex Num = (TComplex)obj;
                return Num.ACot();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem Num = (TSystem)obj;
                return Num.ACot();
            }
            throw new Exception(LangSelection.LanguageCanvas[4]);
        }
        public TNumber ASinH()
        {
            // The inverse hyperbolic functions build the complex explicitly from the real value
            // and a zero imaginary part of the same kind, then delegate. TInfinity is not
            // accepted.
            if (type == EquVar.TDouble)
            {
                TDouble Num = (TDouble)obj;
                return new TComplex(Num, (TDouble)0).ASinH();
            }
            else if (type == EquVar.TDrob)
            {
                TDrob Num = (TDrob)obj;
                return new TComplex(Num, (TDrob)0).ASinH();
            }
            else if (type == EquVar.TComplex)
            {
                TComplex Num = (TComplex)obj;
                return Num.ASinH();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem Num = (TSystem)obj;
                return Num.ASinH();
            }
            throw new Exception(LangSelection.LanguageCanvas[4]);
        }
        public TNumber ACosH()
        {
            if (type == EquVar.TDouble)
            {
                TDouble Num = (TDouble)obj;
                return new TComplex(Num, (TDouble)0).ACosH();
            }
            else if (type == EquVar.TDrob)
            {
                TDrob Num = (TDrob)obj;
                return new TComplex(Num, (TDrob)0).ACosH();
            }
            else if (type == EquVar.TComplex)
            {
                TComplex Num = (TComplex)obj;
                return Num.ACosH();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem Num = (TSystem)obj;
                return Num.ACosH();
            }
            throw new Exception(LangSelection.LanguageCanvas[4]);
        }
        public TNumber ATanH()
        {
            if (type == EquVar.TDouble)
            {
                TDouble Num = (TDouble)obj;
                return new TComplex(Num, (TDouble)0).ATanH();
            }
            else if (type == EquVar.TDrob)
            {
                TDrob Num = (TDrob)obj;
                return new TComplex(Num, (TDrob)0).ATanH();
            }
            else if (type == EquVar.TComplex)
            {
                TComplex Num = (TComplex)obj;
                return Num.ATanH();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem Num = (TSystem)obj;
                return Num.ATanH();
            }
            throw new Exception(LangSelection.LanguageCanvas[4]);
        }
        public TNumber ACotH()
        {
            if (type == EquVar.TDouble)
            {
                TDouble Num = (TDouble)obj;
                return new TComplex(Num, (TDouble)0).ACotH();
            }
            else if (type == EquVar.TDrob)
            {
                TDrob Num = (TDrob)obj;
                return new TComplex(Num, (TDrob)0).ACotH();
            }
            else if (type == EquVar.TComplex)
            {
                TComplex Num = (TComplex)obj;
                return Num.ACotH();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem Num = (TSystem)obj;
                return Num.ACotH();
            }
            throw new Exception(LangSelection.LanguageCanvas[4]);
        }
        public TNumber SinH()
        {
            // The hyperbolic functions cast real values to TComplex and wrap them in a new
            // TComplex before calling its method.
            if (type == EquVar.TDouble)
            {
                TDouble Num = (TDouble)obj;
                return new TComplex((TComplex)Num).SinH();
            }
            else if (type == EquVar.TDrob)
            {
                TDrob Num = (TDrob)obj;
                return new TComplex((TComplex)Num).SinH();
            }
            else if (type == EquVar.TComplex)
            {
                TComplex Num = (TComplex)obj;
                return Num.SinH();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem Num = (TSystem)obj;
                return Num.SinH();
            }
            throw new Exception(LangSelection.LanguageCanvas[4]);
        }
        public TNumber CosH()
        {
            if (type == EquVar.TDouble)
            {
                TDouble Num = (TDouble)obj;
                return new TComplex((TComplex)Num).CosH();
            }
            else if (type == EquVar.TDrob)
            {
                TDrob Num = (TDrob)obj;
                return new TComplex((TComplex)Num).CosH();
            }
            else if (type == EquVar.TComplex)
            {
                TComplex Num = (TComplex)obj;
                return Num.CosH();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem Num = (TSystem)obj;
                return Num.CosH();
            }
            throw new Exception(LangSelection.LanguageCanvas[4]);
        }
        public TNumber TanH()
        {
            if (type == EquVar.TDouble)
            {
                TDouble Num = (TDouble)obj;
                return new TComplex((TComplex)Num).TanH();
            }
            else if (type == EquVar.TDrob)
            {
                TDrob Num = (TDrob)obj;
                return new TComplex((TComplex)Num).TanH();
            }
            else if (type == EquVar.TComplex)
            {
                TComplex Num = (TComplex)obj;
                return Num.TanH();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem Num = (TSystem)obj;
                return Num.TanH();
            }
            throw new Exception(LangSelection.LanguageCanvas[4]);
        }
        public TNumber CotH()
        {
            if (type == EquVar.TDouble)
            {
                TDouble Num = (TDouble)obj;
                return new TComplex((TComplex)Num).CotH();
            }
            else if (type == EquVar.TDrob)
            {
                TDrob Num = (TDrob)obj;
                return new TComplex((TComplex)Num).CotH();
            }
            else if (type == EquVar.TComplex)
            {
                TComplex Num = (TComplex)obj;
                return Num.CotH();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem Num = (TSystem)obj;
                return Num.CotH();
            }
            throw new Exception(LangSelection.LanguageCanvas[4]);
        }
        public TNumber Abs()
        {
            // Real values also go through the complex modulus, with a zero imaginary part.
            if (type == EquVar.TDouble)
            {
                TDouble Num = (TDouble)obj;
                return new TComplex(Num, (TDouble)0).Abs();
            }
            else if (type == EquVar.TDrob)
            {
                TDrob Num = (TDrob)obj;
                return new TComplex(Num, (TDrob)0).Abs();
            }
            else if (type == EquVar.TComplex)
            {
                TComplex Num = (TComplex)obj;
                return Num.Abs();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem Num = (TSystem)obj;
                return Num.Abs();
            }
            throw new Exception(LangSelection.LanguageCanvas[4]);
        }
        public TNumber Arg()
        {
            // A real value's argument comes from TComplex.Arg on the value with a zero imaginary
            // part.
            if (type == EquVar.TDouble)
            {
                TDouble Num = (TDouble)obj;
                return new TComplex(Num, (TDouble)0).Arg();
            }
            else if (type == EquVar.TDrob)
            {
                TDrob Num = (TDrob)obj;
                return new TComplex(Num, (TDrob)0).Arg();
            }
            else if (type == EquVar.TComplex)
            {
                TComplex Num = (TComplex)obj;
                return Num.Arg();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem Num = (TSystem)obj;
                return Num.Arg();
            }
            throw new Exception(LangSelection.LanguageCanvas[4]);
        }
        public TNumber Ln()
        {
            // Reals go through the complex logarithm, while TInfinity keeps its own Ln.
            if (type == EquVar.TDouble)
            {
                TDouble Num = (TDouble)obj;
                return new TComplex(Num, (TDouble)0).Ln();
            }
            else if (type == EquVar.TDrob)
            {
                TDrob Num = (TDrob)obj;
                return new TComplex(Num, (TDrob)0).Ln();
            }
            else if (type == EquVar.TInfinity)
            {
                TInfinity Num = (TInfinity)obj;
                return Num.Ln();
            }
            else if (type == EquVar.TComplex)
            {
                TComplex Num = (TComplex)obj;
                return Num.Ln();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem Num = (TSystem)obj;
                return Num.Ln();
            }
            throw new Exception(LangSelection.LanguageCanvas[4]);
        }
        public TNumber Log(TNumber Base)
        {
            // Both guards use the == operator above against TDouble 0 and TDouble 1. Every one of
            // the six tags has a branch against TDouble, so these checks do not throw on their
            // own. A base of 0 or 1 gets the message at index 71 or 72.
            if (Base == new TNumber(0)) throw new Exception(LangSelection.LanguageCanvas[71]);
            if (Base == new TNumber(1)) throw new Exception(LangSelection.LanguageCanvas[72]);
            // As in Power, the value is lifted to the wider of its own kind and the base's kind
            // before Log runs. A matrix on either side has no branch.
            if (type == EquVar.TDouble)
            {
                if (Base.type == EquVar.TDouble) return new TComplex((TDouble)obj, (TDouble)0).Log((TComplex)(TDouble)Base.obj);
                else if (Base.type == EquVar.TDrob) return new TComplex((TDouble)obj, (TDouble)0).Log((TComplex)(TDrob)Base.obj);
                else if (Base.type == EquVar.TInfinity) return new TInfinity((TDouble)obj).Log((TInfinity)Base.obj);
                else if (Base.type == EquVar.TComplex) return new TComplex((TDouble)obj, (TDouble)0).Log((TComplex)Base.obj);
                else if (Base.type == EquVar.TSystem) return new TSystem((TDouble)obj).Log((TSystem)Base.obj);
            }
            else if (type == EquVar.TDrob)
            {
                if (Base.type == EquVar.TDouble) return new TComplex((TDrob)obj, (TDrob)0).Log((TComplex)(TDouble)Base.obj);
                else if (Base.type == EquVar.TDrob) return new TComplex((TDrob)obj, (TDrob)0).Log((TComplex)(TDrob)Base.obj);
                else if (Base.type == EquVar.TInfinity) return new TInfinity((TDrob)obj).Log((TInfinity)Base.obj);
                else if (Base.type == EquVar.TComplex) return new TComplex((TDrob)obj, (TDrob)0).Log((TComplex)Base.obj);
                else if (Base.type == EquVar.TSystem) return new TSystem((TDrob)obj).Log((TSystem)Base.obj);
            }
            else if (type == EquVar.TInfinity)
            {
                // An infinite value keeps TInfinity.Log for real or infinite bases, and switches
                // to TComplex or TSystem when the base has that kind.
                if (Base.type == EquVar.TDouble) return new TInfinity((TInfinity)obj).Log((TInfinity)(TDouble)Base.obj);
                else if (Base.type == EquVar.TDrob) return new TInfinity((TInfinity)obj).Log((TInfinity)(TDrob)Base.obj);
                else if (Base.type == EquVar.TInfinity) return new TInfinity((TInfinity)obj).Log((TInfinity)Base.obj);
                else if (Base.type == EquVar.TComplex) return new TComplex((TInfinity)obj).Log((TComplex)Base.obj);
                else if (Base.type == EquVar.TSystem) return new TSystem((TInfinity)obj).Log((TSystem)Base.obj);
            }
            else if (type == EquVar.TComplex)
            {
                if (Base.type == EquVar.TDouble) return new TComplex((TComplex)obj).Log((TComplex)(TDouble)Base.obj);
                else if (Base.type == EquVar.TDrob) return new TComplex((TComplex)obj).Log((TComplex)(TDrob)Base.obj);
                else if (Base.type == EquVar.TInfinity) return new TComplex((TComplex)obj).Log((TComplex)(TInfinity)Base.obj);
                else if (Base.type == EquVar.TComplex) return new TComplex((TComplex)obj).Log((TComplex)Base.obj);
                else if (Base.type == EquVar.TSystem) return new TSystem((TComplex)obj).Log((TSystem)Base.obj);
            }
            else if (type == EquVar.TSystem)
            {
                // A system value passes the base still in its own concrete type, so TSystem.Log
                // must offer an overload for each of these kinds.
                if (Base.type == EquVar.TDouble) return new TSystem((TSystem)obj).Log((TDouble)Base.obj);
                else if (Base.type == EquVar.TDrob) return new TSystem((TSystem)obj).Log((TDrob)Base.obj);
                else if (Base.type == EquVar.TInfinity) return new TSystem((TSystem)obj).Log((TInfinity)Base.obj);
                else if (Base.type == EquVar.TComplex) return new TSystem((TSystem)obj).Log((TComplex)Base.obj);
                else if (Base.type == EquVar.TSystem) return new TSystem((TSystem)obj).Log((TSystem)Base.obj);
            }
            // Matrix values, or matrix bases, end here with the message at index 4.
            throw new Exception(LangSelection.LanguageCanvas[4]);
        }
        public TNumber Max()
        {
            // For scalar kinds the result is this same instance, not a new one. Because obj and
            // type are public, changing the returned object changes the original.
            if (type == EquVar.TDouble)
            {
                return this;
            }
            else if (type == EquVar.TDrob)
            {
                return this;
            }
            else if (type == EquVar.TComplex)
            {
                return this;
            }
            else if (type == EquVar.TMatrix)
            {
                TMatrix Num = (TMatrix)obj;
                return Num.Max();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem Num = (TSystem)obj;
                return Num.Max();
            }
            throw new Exception(LangSelection.LanguageCanvas[6]);
        }
        public TNumber Min()
        {
            // Mirrors Max: scalars return themselves, and matrices and systems delegate.
            if (type == EquVar.TDouble)
            {
                return this;
            }
            else if (type == EquVar.TDrob)
            {
                return this;
            }
            else if (type == EquVar.TComplex)
            {
                return this;
            }
            else if (type == EquVar.TMatrix)
            {
                TMatrix Num = (TMatrix)obj;
                return Num.Min();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem Num = (TSystem)obj;
                return Num.Min();
            }
            throw new Exception(LangSelection.LanguageCanvas[6]);
        }
        public TNumber Re()
        {
            // A real value is wrapped as a complex number with a zero imaginary part, and its Re
            // field is returned through the implicit conversion.
            if (type == EquVar.TDouble)
            {
                TDouble Num = (TDouble)obj;
                return new TComplex(Num, (TDouble)0).Re;
            }
            else if (type == EquVar.TDrob)
            {
                TDrob Num = (TDrob)obj;
                return new TComplex(Num, (TDrob)0).Re;
            }
            else if (type == EquVar.TComplex)
            {
                TComplex Num = (TComplex)obj;
                return Num.Re;
            }
            else if (type == EquVar.TMatrix)
            {
                TMatrix Num = (TMatrix)obj;
                return Num.Re();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem Num = (TSystem)obj;
                return Num.Re();
            }
            throw new Exception(LangSelection.LanguageCanvas[6]);
        }
        public TNumber Im()
        {
            // For real kinds this returns the zero imaginary part created by the wrapping.
            if (type == EquVar.TDouble)
            {
                TDouble Num = (TDouble)obj;
                return new TComplex(Num, (TDouble)0).Im;
            }
            else if (type == EquVar.TDrob)
            {
                TDrob Num = (TDrob)obj;
                return new TComplex(Num, (TDrob)0).Im;
            }
            else if (type == EquVar.TComplex)
            {
                TComplex Num = (TComplex)obj;
                return Num.Im;
            }
            else if (type == EquVar.TMatrix)
            {
                TMatrix Num = (TMatrix)obj;
                return Num.Im();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem Num = (TSystem)obj;
                return Num.Im();
            }
            throw new Exception(LangSelection.LanguageCanvas[6]);
        }
        public TNumber Sign()
        {
            // A fraction's sign is taken through its double value. Complex and matrix values throw
            // with the message at indexes 4 and 59.
            if (type == EquVar.TDouble)
            {
                TDouble Num = (TDouble)obj;
                return Num.Sign();
            }
            else if (type == EquVar.TDrob)
            {
                TDrob Num = (TDrob)obj;
                return new TDouble(Num.ToDouble(false)).Sign();
            }
            else if (type == EquVar.TInfinity)
            {
                TInfinity Num = (TInfinity)obj;
                return Num.Sign();
            }
            else if (type == EquVar.TSystem)
            {
                TSystem Num = (TSystem)obj;
                return Num.Sign();
            }
            throw new Exception(LangSelection.LanguageCanvas[4] + " " + LangSelection.LanguageCanvas[59]);
        }
        public TNumber Identity()
        {
            // Only a TDouble has an Identity here, and every other tag throws.
            if (type == EquVar.TDouble)
            {
                TDouble Num = (TDouble)obj;
                return Num.Identity();
            }
            throw new Exception(LangSelection.LanguageCanvas[4] + " " + LangSelection.LanguageCanvas[59]);
        }
        public TNumber Matrix(TNumber value)
        {
            // Both the receiver and the argument must be TDouble. A fractional argument such as
            // 2.5 is stored as TDrob and is rejected.
            if (type == EquVar.TDouble && value.type == EquVar.TDouble)
            {
                TDouble Num = (TDouble)obj;
                return Num.Matrix((TDouble)value.obj);
            }
            throw new Exception(LangSelection.LanguageCanvas[4] + " " + LangSelection.LanguageCanvas[59]);
        }
        public TNumber Factorial()
        {
            // A non-integer double built through the constructors is stored as TDrob, and TDrob
            // has no branch. So 5 reaches TDouble.Factorial, while 2.5 (25/10) throws with the
            // message at index 66.
            if (type == EquVar.TDouble)
            {
                TDouble Num = (TDouble)obj;
                return Num.Factorial();
            }
            if (type == EquVar.TInfinity)
            {
                TInfinity Num = (TInfinity)obj;
                return Num.Factorial();
            }
            if (type == EquVar.TSystem)
            {
                TSystem Num = (TSystem)obj;
                return Num.Factorial();
            }
            throw new Exception(LangSelection.LanguageCanvas[66]);
        }
        /// <summary>
        /// A 1×1 matrix was collapsed to a scalar when it was wrapped, so this and the following
        /// matrix methods throw with the message at index 69 for it.
        /// </summary>
        public TNumber Transpose() { if (type == EquVar.TMatrix) { TMatrix obje = (TMatrix)obj; return obje.Transpose(); } else if (type == EquVar.TSystem) { TSystem obje = (TSystem)obj; return obje.Transpose(); } throw new Exception(LangSelection.LanguageCanvas[69]); }
        public TNumber Trace() { if (type == EquVar.TMatrix) { TMatrix obje = (TMatrix)obj; return obje.Trace(); } else if (type == EquVar.TSystem) { TSystem obje = (TSystem)obj; return obje.Trace(); } throw new Exception(LangSelection.LanguageCanvas[69]); }
        public TNumber Rank() { if (type == EquVar.TMatrix) { TMatrix obje = (TMatrix)obj; return obje.Rank(); } else if (type == EquVar.TSystem) { TSystem obje = (TSystem)obj; return obje.Rank(); } throw new Exception(LangSelection.LanguageCanvas[69]); }
        public TNumber Determinant() { if (type == EquVar.TMatrix) { TMatrix obje = (TMatrix)obj; return obje.Determinant(); } else if (type == EquVar.TSystem) { TSystem obje = (TSystem)obj; return obje.Determinant(); }  throw new Exception(LangSelection.LanguageCanvas[69]); }
        /// <summary>
        /// Row and Col accept only TMatrix and pass the index through unchanged.
        /// </summary>
        public TNumber Row(int value) { if (type == EquVar.TMatrix) { TMatrix obje = (TMatrix)obj; return obje.Row(value); } throw new Exception(LangSelection.LanguageCanvas[69]); }
        public TNumber Col(int value) { if (type == EquVar.TMatrix) { TMatrix obje = (TMatrix)obj; return obje.Col(value); } throw new Exception(LangSelection.LanguageCanvas[69]); }
        /// <summary>
        /// The int row count becomes a TNumber through the implicit int-to-double conversion, so a
        /// 3×2 matrix gives TDouble 3.
        /// </summary>
        public TNumber Rows() { if (type == EquVar.TMatrix) { TMatrix obje = (TMatrix)obj; return obje.unit.GetLength(0); } throw new Exception(LangSelection.LanguageCanvas[69]); }
        /// <summary>
        /// Uses the second dimension, so the same 3×2 matrix gives 2.
        /// </summary>
        public TNumber Cols() { if (type == EquVar.TMatrix) { TMatrix obje = (TMatrix)obj; return obje.unit.GetLength(1); } throw new Exception(LangSelection.LanguageCanvas[69]); }
        public TNumber Length() { if (type == EquVar.TMatrix) { TMatrix obje = (TMatrix)obj; return obje.Length(); } throw new Exception(LangSelection.LanguageCanvas[69]); }
        /// <summary>
        /// El is the only element accessor that also accepts TSystem.
        /// </summary>
        public TNumber El(int row, int col) { if (type == EquVar.TMatrix) { TMatrix obje = (TMatrix)obj; return obje.El(row, col); } if (type == EquVar.TSystem) { TSystem obje = (TSystem)obj; return obje.El(row, col); } throw new Exception(LangSelection.LanguageCanvas[69]); }
        /// <summary>
        /// VMinor, Minor and Alg are defined only for TMatrix and delegate with the same row and
        /// column.
        /// </summary>
        public TNumber VMinor(int row, int col) { if (type == EquVar.TMatrix) { TMatrix obje = (TMatrix)obj; return obje.VMinor(row, col); } throw new Exception(LangSelection.LanguageCanvas[69]); }
        public TNumber Minor(int row, int col) { if (type == EquVar.TMatrix) { TMatrix obje = (TMatrix)obj; return obje.Minor(row, col); } throw new Exception(LangSelection.LanguageCanvas[69]); }
        public TNumber Alg(int row, int col) { if (type == EquVar.TMatrix) { TMatrix obje = (TMatrix)obj; return obje.Alg(row, col); } throw new Exception(LangSelection.LanguageCanvas[69]); }
        /// <summary>
        /// Fractions on either side are converted to doubles and the work is done by TDouble.Mod.
        /// Trace for 7 mod 2.5: 2.5 is stored as TDrob 25/10, becomes TDouble 2.5, and then
        /// TDouble.Mod(7, 2.5) runs.
        /// </summary>
        public TNumber Mod(TNumber value)
        {
            if (type == EquVar.TDouble)
            {
                TDouble Num = (TDouble)obj;
                if (value.type == EquVar.TDouble) { return Num.Mod((TDouble)value.obj); }
                if (value.type == EquVar.TDrob) { return Num.Mod(new TDouble(new TDrob((TDrob)value.obj).ToDouble(false))); }
            }
            else if (type == EquVar.TDrob)
            {
                TDrob Num = (TDrob)obj;
                if (value.type == EquVar.TDouble) { return new TDouble(Num.ToDouble(false)).Mod((TDouble)value.obj); }
                if (value.type == EquVar.TDrob) { return new TDouble(Num.ToDouble(false)).Mod(new TDouble(new TDrob((TDrob)value.obj).ToDouble(false))); }
            }
            throw new Exception(LangSelection.LanguageCanvas[59] + " " + LangSelection.LanguageCanvas[4]);
        }
        public TNumber Random()
        {
            if (type == EquVar.TDouble)
            {
                TDouble Num = (TDouble)obj;
                // Only TDouble supports Random, and all other tags throw with the message at
                // indexes 59 and 4.
                return Num.Random();
            }
            throw new Exception(LangSelection.LanguageCanvas[59] + " " + LangSelection.LanguageCanvas[4]);
        }
        public TNumber Trunc()
        {
            // A fraction is truncated through its double value.
            if (type == EquVar.TDouble)
            {
                TDouble Num = (TDouble)obj;
                return Num.Trunc();
            }
            else if (type == EquVar.TDrob)
            {
                TDrob Num = (TDrob)obj;
                return new TDouble(Num.ToDouble(false)).Trunc();
            }
            throw new Exception(LangSelection.LanguageCanvas[59] + " " + LangSelection.LanguageCanvas[4]);
        }
        /// <summary>
        /// Uses the same conversions as Mod: fractions on either side become doubles, and
        /// TDouble.Round does the work with value as its second input.
        /// </summary>
        public TNumber Round(TNumber value)
        {
            if (type == EquVar.TDouble)
            {
                TDouble Num = (TDouble)obj;
                if (value.type == EquVar.TDouble) return Num.Round((TDouble)value.obj);
                if (value.type == EquVar.TDrob) return Num.Round(new TDouble(new TDrob((TDrob)value.obj).ToDouble(false)));
            }
            else if (type == EquVar.TDrob)
            {
                TDrob Num = (TDrob)obj;
                if (value.type == EquVar.TDouble) return new TDouble(Num.ToDouble(false)).Round((TDouble)value.obj);
                if (value.type == EquVar.TDrob) return new TDouble(Num.ToDouble(false)).Round(new TDouble(new TDrob((TDrob)value.obj).ToDouble(false)));
            }
            throw new Exception(LangSelection.LanguageCanvas[59] + " " + LangSelection.LanguageCanvas[4]);
        }
        public double ToDouble()
        {
            // TInfinity has no case here and falls to the default throw, even though ToEI and
            // ToString handle it.
            switch (type)
            {
                case (EquVar.TDouble):
                    TDouble Num= (TDouble)obj;
                    return Num.ToDouble();
                case (EquVar.TDrob):
                    TDrob Num1= (TDrob)obj;
                    return Num1.ToDouble();
                case (EquVar.TComplex):
                    TComplex Num2= (TComplex)obj;
                    return Num2.ToDouble();
                case (EquVar.TMatrix):
                    TMatrix Num3= (TMatrix)obj;
                    return Num3.ToDouble();
                case (EquVar.TSystem):
                    TSystem Num4= (TSystem)obj;
                    return Num4.ToDouble();
                default:
                    throw new Exception(LangSelection.LanguageCanvas[6]);
            }
        }
        public EquImage[] ToEI()
        {
            // Handles all six tags and returns whatever EquImage array the concrete class
            // produces.
            switch (type)
            {
                case (EquVar.TDouble):
                    TDouble Num = (TDouble)obj;
                    return Num.ToEI();
                case (EquVar.TDrob):
                    TDrob Num1 = (TDrob)obj;
                    return Num1.ToEI();
                case (EquVar.TComplex):
                    TComplex Num2 = (TComplex)obj;
                    return Num2.ToEI();
                case (EquVar.TMatrix):
                    TMatrix Num3 = (TMatrix)obj;
                    return Num3.ToEI();
                case (EquVar.TSystem):
                    TSystem Num4 = (TSystem)obj;
                    return Num4.ToEI();
                case (EquVar.TInfinity):
                    TInfinity Num5 = (TInfinity)obj;
                    return Num5.ToEI();
                default:
                    throw new Exception(LangSelection.LanguageCanvas[6]);
            }
        }
        public override string ToString()
        {
            // Delegates to the concrete class's ToString for each of the six tags. An unlisted tag
            // throws instead of returning text.
            switch (type)
            {
                case (EquVar.TDouble):
                    TDouble Num = (TDouble)obj;
                    return Num.ToString();
                case (EquVar.TDrob):
                    TDrob Num1 = (TDrob)obj;
                    return Num1.ToString();
                case (EquVar.TComplex):
                    TComplex Num2 = (TComplex)obj;
                    return Num2.ToString();
                case (EquVar.TMatrix):
                    TMatrix Num3 = (TMatrix)obj;
                    return Num3.ToString();
                case (EquVar.TSystem):
                    TSystem Num4 = (TSystem)obj;
                    return Num4.ToString();
                case (EquVar.TInfinity):
                    TInfinity Num5 = (TInfinity)obj;
                    return Num5.ToString();
                default:
                    throw new Exception(LangSelection.LanguageCanvas[6]);
            }
        }
    }
}
