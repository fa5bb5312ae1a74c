/*
 * Wraps one numeric value of six possible kinds and routes each operation to the concrete type by
 * testing the runtime kind of obj, first casting the narrower operand up to the wider kind. Typed
 * results come back through the implicit conversions, which call the narrowing constructors. So a
 * complex number with a zero imaginary part, or a one-element matrix, is stored as a scalar again.
 * Kinds or kind pairs an operation does not accept raise EvaluationException with an Errors code.
 * Polyroots2 solves polynomials of degree one to four from a coefficient column, calling itself to
 * drop leading zeros, to solve the quartic's cubic resolvent and to solve the two quadratics the
 * quartic splits into.
 */
namespace TalviMex.Math.Numeric
{
    using Math = System.Math;
    using TalviMex.Manager;
    using NuLib;

    /// <summary>
    /// General number that holds exactly one kind of value in obj: TDouble, TFraction, TInfinity,
    /// TComplex, TMatrix or TSystem. The constructors collapse a value to the narrowest kind that
    /// represents it exactly. Every operation dispatches on the runtime kind of obj.
    /// </summary>
    public partial class TNumber
    {
        /// <summary>
        /// The wrapped value. Each dispatching method tests it with is checks in a fixed order. A
        /// value of none of the six kinds matches no branch, so methods that end in a throw reach
        /// it. That includes the null that the object and pair constructors can leave.
        /// </summary>
        public BaseEntry obj;

        /// <summary>
        /// Stores the caller's TDouble reference directly, so both share one object. No narrowing
        /// is needed because TDouble is already the narrowest kind.
        /// </summary>
        public TNumber(TDouble D)
        {
            obj = D;
        }

        /// <summary>
        /// A plain double is wrapped in a new TDouble before being stored.
        /// </summary>
        public TNumber(double D)
            : this(new TDouble(D))
        { }

        /// <summary>
        /// An int is first widened to double, so each integer is held as a TDouble.
        /// </summary>
        public TNumber(int D)
            : this((double)D)
        { }

        public TNumber(TFraction D)
        {
            // The test is an exact double comparison on the denominator. A fraction 6/1 is
            // replaced by its numerator object itself, not by a copy. Fractions such as 6/2, 6/-1
            // or 6/0 stay stored as the TFraction reference passed in.
            if (D.den.D == 1)
            {
                obj = D.num;
                return;
            }

            obj = D;
        }

        /// <summary>
        /// Same collapse as the TFraction constructor: (6, 1) is stored as the real 6, and any other
        /// denominator builds a TFraction.
        /// </summary>
        public TNumber(TDouble num, TDouble den)
        {
            if (den.D == 1)
            {
                // Builds a new TDouble object from num instead of storing the argument, so the
                // stored instance is not the caller's num.
                obj = new TDouble(num);
                return;
            }

            obj = new TFraction(num, den);
        }

        /// <summary>
        /// Both parts are wrapped in TDouble and pass through the denominator-1 test above. For
        /// example, (3, 1) yields the real 3 and (3, 4) yields a TFraction.
        /// </summary>
        public TNumber(double num, double den)
            : this(new TDouble(num), new TDouble(den))
        { }

        /// <summary>
        /// Creates a TInfinity from the kind alone. Unlike the TInfinity constructor below, this
        /// path does not test for InfType.val, so nothing is narrowed here.
        /// </summary>
        public TNumber(InfType D)
        {
            obj = new TInfinity(D);
        }

        public TNumber(TInfinity value)
        {

            // An infinity whose kind marks a finite value carries num and den. It is rebuilt
            // through the (num, den) constructor, so it ends up as a TDouble or a TFraction.
            if (value.inf == InfType.val)
            {
                TNumber val = new TNumber(value.num, value.den);
                obj = val.obj;
                return;
            }
            // Any infinity kind other than val is stored as the given reference.
            obj = value;
        }

        public TNumber(TComplex value)
        {

            // Only the imaginary numerator is tested, so any finite imaginary part with numerator
            // exactly 0, such as 0/5, counts as zero. For example, 3 + 0i is rebuilt from its real
            // part 3 alone, and the constructor for Re's type may narrow it further.
            if ((value.Im.inf == InfType.val)&&(value.Im.num.D==0))
            {
                TNumber val = new TNumber(value.Re);
                obj = val.obj;
                return;
            }
            // A non-zero or infinite imaginary part keeps the TComplex reference as given.
            obj = value;
        }

        /// <summary>
        /// Pairs two fractions as real and imaginary parts, then applies the zero-imaginary
        /// collapse of the TComplex constructor, so (2, 0) ends up without a complex wrapper.
        /// </summary>
        public TNumber(TFraction Re, TFraction Im)
            : this(new TComplex(Re, Im))
        { }

        public TNumber(TMatrix value)
        {

            // Length counts every element of the two-dimensional unit array, so 1 means a 1x1
            // matrix. Its single element, a TComplex, goes through the TComplex constructor, so
            // [[5]] is stored as a scalar. As a result, a TNumber built through the typed
            // constructors does not hold a 1x1 TMatrix; Polyroots2, Rows and Determinant depend on
            // this.
            if (value.unit.Length == 1)
            {
                TNumber val = new TNumber(value.unit[0, 0]);
                obj = val.obj;
                return;
            }
            // Larger matrices, and an empty one whose Length is 0, are stored as given.
            obj = value;
        }

        public TNumber(TSystem value)
        {

            // A system with exactly one entry is replaced by that entry, wrapped by the
            // constructor chosen for the static type of matrix[0], which may narrow it further.
            // Any other count keeps the TSystem.
            if (value.matrix.Length == 1)
            {
                TNumber val = new TNumber(value.matrix[0]);
                obj = val.obj;
                return;
            }
            obj = value;
        }

        public TNumber(object D)
        {

            // Dispatches on the simple runtime type name, so only these six exact types match. A
            // subclass or any other object matches no case and leaves obj null without an
            // exception, and a null argument throws at GetType. The casts store the same reference
            // and skip every narrowing step, so a 1x1 TMatrix or a fraction with denominator 1
            // stays as it is here.
            switch (D.GetType().Name)
            {
                case "TDouble":
                    obj = (TDouble)D;
                    return;
                case "TFraction":
                    obj = (TFraction)D;
                    return;
                case "TComplex":
                    obj = (TComplex)D;
                    return;
                case "TMatrix":
                    obj = (TMatrix)D;
                    return;
                case "TSystem":
                    obj = (TSystem)D;
                    return;
                case "TInfinity":
                    obj = (TInfinity)D;
                    return;

            }

        }

        public TNumber(TNumber D)
        {
            // Shares the other TNumber's obj reference; no copy of the value is made, so both
            // wrappers see the same object.
            obj = D.obj;
        }

        public TNumber(TNumber c1, TNumber c2)
        {
            // Builds a value from a real part c1 and an imaginary part c2. The zero test calls the
            // == operator below with 0, which the int conversion turns into a TDouble, so a c2
            // whose obj is of no known kind throws inside that comparison.
            if (c2 == 0)
            {
                // With a zero imaginary part, the result is a fresh copy of c1 in its own kind. A
                // c1 that is complex, a matrix or a system matches none of these three tests, and
                // obj is left null.
                if (c1.obj is TDouble)
                {
                    obj = new TDouble((TDouble)c1.obj);
                    return;
                }
                if (c1.obj is TFraction)
                {
                    obj = new TFraction((TFraction)c1.obj);
                    return;
                }
                if (c1.obj is TInfinity)
                {
                    obj = new TInfinity((TInfinity)c1.obj);
                    return;
                }
            }
            else
            {
                // Otherwise both parts are widened to the wider of their two kinds, in the order
                // TDouble, TFraction, TInfinity, so the TComplex constructor receives a matching
                // pair; a TDouble real part with a TFraction imaginary part becomes two
                // TFractions. A part that is complex, a matrix or a system matches no branch and
                // leaves obj null. The TComplex is stored directly, without the zero-imaginary
                // collapse, because c2 has already tested non-zero.
                if (c1.obj is TDouble)
                {
                    if (c2.obj is TDouble)
                    {
                        obj = new TComplex((TDouble)c1.obj, (TDouble)c2.obj);
                        return;
                    }
                    if (c2.obj is TFraction)
                    {
                        obj = new TComplex((TFraction)(TDouble)c1.obj, (TFraction)c2.obj);
                        return;
                    }
                    if (c2.obj is TInfinity)
                    {
                        obj = new TComplex((TInfinity)(TDouble)c1.obj, (TInfinity)c2.obj);
                        return;
                    }
                }
                if (c1.obj is TFraction)
                {
                    if (c2.obj is TDouble)
                    {
                        obj = new TComplex((TFraction)c1.obj, (TFraction)(TDouble)c2.obj);
                        return;
                    }
                    if (c2.obj is TFraction)
                    {
                        obj = new TComplex((TFraction)c1.obj, (TFraction)c2.obj);
                        return;
                    }
                    if (c2.obj is TInfinity)
                    {
                        obj = new TComplex((TInfinity)(TFraction)c1.obj, (TInfinity)c2.obj);
                        return;
                    }
                }
                if (c1.obj is TInfinity)
                {
                    if (c2.obj is TDouble)
                    {
                        obj = new TComplex((TInfinity)c1.obj, (TInfinity)(TDouble)c2.obj);
                        return;
                    }
                    if (c2.obj is TFraction)
                    {
                        obj = new TComplex((TInfinity)c1.obj, (TInfinity)(TFraction)c2.obj);
                        return;
                    }
                    if (c2.obj is TInfinity)
                    {
                        obj = new TComplex((TInfinity)c1.obj, (TInfinity)c2.obj);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Each of these conversions calls the matching constructor above, so any typed result or
        /// literal that becomes a TNumber is narrowed on the way in. For example, a TFraction 4/1
        /// converts to the real 4, and an int 7 to the TDouble 7.
        /// </summary>
        public static implicit operator TNumber(int value)
        {
            return new TNumber((double)value);
        }

        public static implicit operator TNumber(double value)
        {
            return new TNumber(value);
        }

        public static implicit operator TNumber(TDouble value)
        {
            return new TNumber(value);
        }

        public static implicit operator TNumber(TFraction value)
        {
            return new TNumber(value);
        }

        public static implicit operator TNumber(TInfinity value)
        {
            return new TNumber(value);
        }

        /// <summary>
        /// An InfType converts through the InfType constructor, which wraps it in TInfinity without
        /// the val test the TInfinity constructor applies.
        /// </summary>
        public static implicit operator TNumber(InfType value)
        {
            return new TNumber(value);
        }

        public static implicit operator TNumber(TComplex value)
        {
            return new TNumber(value);
        }

        public static implicit operator TNumber(TMatrix value)
        {
            return new TNumber(value);
        }

        public static implicit operator TNumber(TSystem value)
        {
            return new TNumber(value);
        }

        /// <summary>
        /// Wraps any entry by its runtime type, as the object constructor does.
        /// </summary>
        public static implicit operator TNumber(BaseEntry value)
        {
            // The cast to object selects the object constructor, so the value is stored as its
            // runtime type without any narrowing, unlike the typed conversions above.
            return new TNumber((object)value);
        }

        /// <summary>
        /// Mixed-kind addition widens the narrower operand to the wider kind, in the order TDouble,
        /// TFraction, TInfinity, TComplex, TMatrix, TSystem, and then adds within that kind; a scalar
        /// next to a matrix is made a TComplex, which the matrix's own + applies to every element.
        /// Each typed result goes back through an implicit conversion, so it is narrowed again: 1/2
        /// + 1/2 returns a TDouble 1.
        /// </summary>
        public static TNumber operator +(TNumber c1, TNumber c2)
        {
            if (c1.obj is TDouble)
            {
                if (c2.obj is TDouble)
                {
                    // Same-kind pairs call that kind's own operator directly; only mixed pairs
                    // need the widening casts below.
                    return (TDouble)c1.obj + (TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TFraction)(TDouble)c1.obj + (TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TInfinity)(TDouble)c1.obj + (TInfinity)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TComplex)(TDouble)c1.obj + (TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    // The scalar stays on the left, so here TComplex + TMatrix is called, while
                    // the TMatrix branch below calls TMatrix + TComplex; both operand orders are
                    // used on those types.
                    return (TComplex)(TDouble)c1.obj + (TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    // Any operand next to a TSystem is cast to TSystem, matrices included, so
                    // system arithmetic takes over whenever either side is a system.
                    return (TSystem)(TDouble)c1.obj + (TSystem)c2.obj;
                }
            }
            if (c1.obj is TFraction)
            {
                if (c2.obj is TDouble)
                {
                    return (TFraction)c1.obj + (TFraction)(TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TFraction)c1.obj + (TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TInfinity)(TFraction)c1.obj + (TInfinity)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TComplex)(TFraction)c1.obj + (TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    return (TComplex)(TFraction)c1.obj + (TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)(TFraction)c1.obj + (TSystem)c2.obj;
                }
            }
            // Infinities rank above fractions: a real or fractional partner is cast to TInfinity,
            // so TInfinity arithmetic decides results such as 5 plus an infinity.
            if (c1.obj is TInfinity)
            {
                if (c2.obj is TDouble)
                {
                    return (TInfinity)c1.obj + (TInfinity)(TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TInfinity)c1.obj + (TInfinity)(TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TInfinity)c1.obj + (TInfinity)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TComplex)(TInfinity)c1.obj + (TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    return (TComplex)(TInfinity)c1.obj + (TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)(TInfinity)c1.obj + (TSystem)c2.obj;
                }
            }
            if (c1.obj is TComplex)
            {
                if (c2.obj is TDouble)
                {
                    return (TComplex)c1.obj + (TComplex)(TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TComplex)c1.obj + (TComplex)(TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TComplex)c1.obj + (TComplex)(TInfinity)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TComplex)c1.obj + (TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    return (TComplex)(TComplex)c1.obj + (TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)(TComplex)c1.obj + (TSystem)c2.obj;
                }
            }
            if (c1.obj is TMatrix)
            {
                if (c2.obj is TDouble)
                {
                    return (TMatrix)c1.obj + (TComplex)(TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TMatrix)c1.obj + (TComplex)(TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TMatrix)c1.obj + (TComplex)(TInfinity)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TMatrix)c1.obj + (TComplex)(TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    // Matrix with matrix goes to TMatrix +, so any check on the two shapes happens
                    // in that operator, not here.
                    return (TMatrix)c1.obj + (TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)(TMatrix)c1.obj + (TSystem)c2.obj;
                }
            }
            if (c1.obj is TSystem)
            {
                if (c2.obj is TDouble)
                {
                    return (TSystem)c1.obj + (TSystem)(TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TSystem)c1.obj + (TSystem)(TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TSystem)c1.obj + (TSystem)(TInfinity)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TSystem)c1.obj + (TSystem)(TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    return (TSystem)c1.obj + (TSystem)(TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)c1.obj + (TSystem)c2.obj;
                }
            }
            // Reached only when an operand's obj is none of the six kinds, because every one of
            // the 36 kind pairs has a branch above. An example is a null obj left by the object or
            // pair constructor.
            throw new EvaluationException(Errors.TypeConversionError);
        }

        /// <summary>
        /// Follows the + table case for case, with c1 kept on the left so the sign is right. A real
        /// minus a matrix calls TComplex - TMatrix rather than reversing the operands.
        /// </summary>
        public static TNumber operator -(TNumber c1, TNumber c2)
        {
            if (c1.obj is TDouble)
            {
                if (c2.obj is TDouble)
                {
                    return (TDouble)c1.obj - (TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TFraction)(TDouble)c1.obj - (TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TInfinity)(TDouble)c1.obj - (TInfinity)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TComplex)(TDouble)c1.obj - (TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    // The scalar is made a TComplex, not a TMatrix, so the matrix operator
                    // receives a scalar and a matrix in the caller's order.
                    return (TComplex)(TDouble)c1.obj - (TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)(TDouble)c1.obj - (TSystem)c2.obj;
                }
            }
            if (c1.obj is TFraction)
            {
                if (c2.obj is TDouble)
                {
                    return (TFraction)c1.obj - (TFraction)(TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TFraction)c1.obj - (TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TInfinity)(TFraction)c1.obj - (TInfinity)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TComplex)(TFraction)c1.obj - (TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    return (TComplex)(TFraction)c1.obj - (TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)(TFraction)c1.obj - (TSystem)c2.obj;
                }
            }
            if (c1.obj is TInfinity)
            {
                if (c2.obj is TDouble)
                {
                    return (TInfinity)c1.obj - (TInfinity)(TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TInfinity)c1.obj - (TInfinity)(TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TInfinity)c1.obj - (TInfinity)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TComplex)(TInfinity)c1.obj - (TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    return (TComplex)(TInfinity)c1.obj - (TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)(TInfinity)c1.obj - (TSystem)c2.obj;
                }
            }
            if (c1.obj is TComplex)
            {
                if (c2.obj is TDouble)
                {
                    return (TComplex)c1.obj - (TComplex)(TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TComplex)c1.obj - (TComplex)(TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TComplex)c1.obj - (TComplex)(TInfinity)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TComplex)c1.obj - (TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    return (TComplex)(TComplex)c1.obj - (TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)(TComplex)c1.obj - (TSystem)c2.obj;
                }
            }
            if (c1.obj is TMatrix)
            {
                if (c2.obj is TDouble)
                {
                    return (TMatrix)c1.obj - (TComplex)(TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TMatrix)c1.obj - (TComplex)(TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TMatrix)c1.obj - (TComplex)(TInfinity)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TMatrix)c1.obj - (TComplex)(TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    return (TMatrix)c1.obj - (TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)(TMatrix)c1.obj - (TSystem)c2.obj;
                }
            }
            if (c1.obj is TSystem)
            {
                if (c2.obj is TDouble)
                {
                    return (TSystem)c1.obj - (TSystem)(TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TSystem)c1.obj - (TSystem)(TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TSystem)c1.obj - (TSystem)(TInfinity)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TSystem)c1.obj - (TSystem)(TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    return (TSystem)c1.obj - (TSystem)(TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)c1.obj - (TSystem)c2.obj;
                }
            }
            // As in +, all 36 kind pairs are handled, so only an operand of no known kind gets
            // here.
            throw new EvaluationException(Errors.TypeConversionError);
        }

        /// <summary>
        /// Uses the same widening as +. A scalar times a matrix goes through the
        /// TComplex-with-TMatrix operator, and matrix times matrix goes to TMatrix *, which alone
        /// decides how two matrices multiply.
        /// </summary>
        public static TNumber operator *(TNumber c1, TNumber c2)
        {
            if (c1.obj is TDouble)
            {
                if (c2.obj is TDouble)
                {
                    return (TDouble)c1.obj * (TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TFraction)(TDouble)c1.obj * (TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TInfinity)(TDouble)c1.obj * (TInfinity)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TComplex)(TDouble)c1.obj * (TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    return (TComplex)(TDouble)c1.obj * (TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)(TDouble)c1.obj * (TSystem)c2.obj;
                }
            }
            if (c1.obj is TFraction)
            {
                if (c2.obj is TDouble)
                {
                    return (TFraction)c1.obj * (TFraction)(TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TFraction)c1.obj * (TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TInfinity)(TFraction)c1.obj * (TInfinity)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TComplex)(TFraction)c1.obj * (TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    return (TComplex)(TFraction)c1.obj * (TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)(TFraction)c1.obj * (TSystem)c2.obj;
                }
            }
            if (c1.obj is TInfinity)
            {
                if (c2.obj is TDouble)
                {
                    return (TInfinity)c1.obj * (TInfinity)(TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TInfinity)c1.obj * (TInfinity)(TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TInfinity)c1.obj * (TInfinity)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TComplex)(TInfinity)c1.obj * (TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    return (TComplex)(TInfinity)c1.obj * (TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)(TInfinity)c1.obj * (TSystem)c2.obj;
                }
            }
            if (c1.obj is TComplex)
            {
                if (c2.obj is TDouble)
                {
                    return (TComplex)c1.obj * (TComplex)(TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TComplex)c1.obj * (TComplex)(TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TComplex)c1.obj * (TComplex)(TInfinity)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TComplex)c1.obj * (TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    return (TComplex)(TComplex)c1.obj * (TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)(TComplex)c1.obj * (TSystem)c2.obj;
                }
            }
            if (c1.obj is TMatrix)
            {
                if (c2.obj is TDouble)
                {
                    return (TMatrix)c1.obj * (TComplex)(TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TMatrix)c1.obj * (TComplex)(TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TMatrix)c1.obj * (TComplex)(TInfinity)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TMatrix)c1.obj * (TComplex)(TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    return (TMatrix)c1.obj * (TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)(TMatrix)c1.obj * (TSystem)c2.obj;
                }
            }
            if (c1.obj is TSystem)
            {
                if (c2.obj is TDouble)
                {
                    return (TSystem)c1.obj * (TSystem)(TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TSystem)c1.obj * (TSystem)(TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TSystem)c1.obj * (TSystem)(TInfinity)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TSystem)c1.obj * (TSystem)(TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    return (TSystem)c1.obj * (TSystem)(TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)c1.obj * (TSystem)c2.obj;
                }
            }

            // Every pair of the six kinds has a branch above, so this throw is reached only for an
            // unknown or null obj.
            throw new EvaluationException(Errors.TypeConversionError);
        }

        /// <summary>
        /// Same widening table as +. No zero test is made here: the divisor is passed unchanged to
        /// the typed / operator. Dividing a scalar by a matrix, or a matrix by a matrix, is
        /// likewise left to TComplex and TMatrix.
        /// </summary>
        public static TNumber operator /(TNumber c1, TNumber c2)
        {
            if (c1.obj is TDouble)
            {
                if (c2.obj is TDouble)
                {
                    return (TDouble)c1.obj / (TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TFraction)(TDouble)c1.obj / (TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TInfinity)(TDouble)c1.obj / (TInfinity)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TComplex)(TDouble)c1.obj / (TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    return (TComplex)(TDouble)c1.obj / (TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)(TDouble)c1.obj / (TSystem)c2.obj;
                }
            }
            if (c1.obj is TFraction)
            {
                if (c2.obj is TDouble)
                {
                    return (TFraction)c1.obj / (TFraction)(TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TFraction)c1.obj / (TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TInfinity)(TFraction)c1.obj / (TInfinity)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TComplex)(TFraction)c1.obj / (TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    return (TComplex)(TFraction)c1.obj / (TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)(TFraction)c1.obj / (TSystem)c2.obj;
                }
            }
            if (c1.obj is TInfinity)
            {
                if (c2.obj is TDouble)
                {
                    return (TInfinity)c1.obj / (TInfinity)(TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TInfinity)c1.obj / (TInfinity)(TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TInfinity)c1.obj / (TInfinity)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TComplex)(TInfinity)c1.obj / (TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    return (TComplex)(TInfinity)c1.obj / (TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)(TInfinity)c1.obj / (TSystem)c2.obj;
                }
            }
            if (c1.obj is TComplex)
            {
                if (c2.obj is TDouble)
                {
                    return (TComplex)c1.obj / (TComplex)(TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TComplex)c1.obj / (TComplex)(TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TComplex)c1.obj / (TComplex)(TInfinity)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TComplex)c1.obj / (TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    return (TComplex)(TComplex)c1.obj / (TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)(TComplex)c1.obj / (TSystem)c2.obj;
                }
            }
            if (c1.obj is TMatrix)
            {
                if (c2.obj is TDouble)
                {
                    return (TMatrix)c1.obj / (TComplex)(TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TMatrix)c1.obj / (TComplex)(TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TMatrix)c1.obj / (TComplex)(TInfinity)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TMatrix)c1.obj / (TComplex)(TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    return (TMatrix)c1.obj / (TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)(TMatrix)c1.obj / (TSystem)c2.obj;
                }
            }
            if (c1.obj is TSystem)
            {
                if (c2.obj is TDouble)
                {
                    return (TSystem)c1.obj / (TSystem)(TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TSystem)c1.obj / (TSystem)(TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TSystem)c1.obj / (TSystem)(TInfinity)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TSystem)c1.obj / (TSystem)(TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    return (TSystem)c1.obj / (TSystem)(TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)c1.obj / (TSystem)c2.obj;
                }
            }
            // All 36 kind pairs are handled above, so only an obj of no known kind ends here.
            throw new EvaluationException(Errors.TypeConversionError);
        }

        /// <summary>
        /// Ordering is available only among TDouble, TFraction and TInfinity, with the narrower
        /// side widened as in +. Complex, matrix and system operands, and any real pair with no
        /// branch here, end in TypeConversionError.
        /// </summary>
        public static bool operator >(TNumber c1, TNumber c2)
        {
            if (c1.obj is TDouble)
            {
                if (c2.obj is TDouble)
                {
                    return (TDouble)c1.obj > (TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TFraction)(TDouble)c1.obj > (TFraction)c2.obj;
                }
            }
            if (c1.obj is TFraction)
            {
                if (c2.obj is TDouble)
                {
                    return (TFraction)c1.obj > (TFraction)(TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TFraction)c1.obj > (TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TInfinity)(TFraction)c1.obj > (TInfinity)c2.obj;
                }
            }
            if (c1.obj is TInfinity)
            {
                if (c2.obj is TDouble)
                {
                    return (TInfinity)c1.obj > (TInfinity)(TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TInfinity)c1.obj > (TInfinity)(TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TInfinity)c1.obj > (TInfinity)c2.obj;
                }
            }
            throw new EvaluationException(Errors.TypeConversionError);
        }

        /// <summary>
        /// Covers all nine pairs of the three real kinds, widening the narrower side. For example,
        /// 1 &lt; 3/2 compares the TFraction form of 1 with 3/2. Complex, matrix and system
        /// operands throw.
        /// </summary>
        public static bool operator <(TNumber c1, TNumber c2)
        {
            if (c1.obj is TDouble)
            {
                if (c2.obj is TDouble)
                {
                    return (TDouble)c1.obj < (TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TFraction)(TDouble)c1.obj < (TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TInfinity)(TDouble)c1.obj < (TInfinity)c2.obj;
                }
            }
            if (c1.obj is TFraction)
            {
                if (c2.obj is TDouble)
                {
                    return (TFraction)c1.obj < (TFraction)(TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TFraction)c1.obj < (TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TInfinity)(TFraction)c1.obj < (TInfinity)c2.obj;
                }
            }
            if (c1.obj is TInfinity)
            {
                if (c2.obj is TDouble)
                {
                    return (TInfinity)c1.obj < (TInfinity)(TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TInfinity)c1.obj < (TInfinity)(TFraction)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TInfinity)c1.obj < (TInfinity)c2.obj;
                }
            }
            throw new EvaluationException(Errors.TypeConversionError);
        }

        public static bool operator ==(TNumber c1, TNumber c2)
        {
            // Null references are checked before obj is read, and the casts to object keep these
            // tests from calling this operator again. Two nulls are equal; a single null is
            // unequal.
            if ((object)c1 == null || (object)c2 == null)
                return ((object)c1 == null && (object)c2 == null);
            if (c1.obj is TDouble)
            {
                if (c2.obj is TDouble)
                {
                    return (TDouble)c1.obj == (TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TFraction)(TDouble)c1.obj == (TFraction)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TComplex)(TDouble)c1.obj == (TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    // A scalar compared with a matrix or a system is converted to that kind, and
                    // that kind's == decides the result.
                    return (TMatrix)(TDouble)c1.obj == (TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)(TDouble)c1.obj == (TSystem)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TInfinity)(TDouble)c1.obj == (TInfinity)c2.obj;
                }
            }
            if (c1.obj is TFraction)
            {
                if (c2.obj is TDouble)
                {
                    return (TFraction)c1.obj == (TFraction)(TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TFraction)c1.obj == (TFraction)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TComplex)(TFraction)c1.obj == (TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    return (TMatrix)(TFraction)c1.obj == (TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)(TFraction)c1.obj == (TSystem)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TInfinity)(TFraction)c1.obj == (TInfinity)c2.obj;
                }
            }
            if (c1.obj is TComplex)
            {
                if (c2.obj is TDouble)
                {
                    return (TComplex)c1.obj == (TComplex)(TDouble)c2.obj;

                }
                if (c2.obj is TFraction)
                {
                    return (TComplex)c1.obj == (TComplex)(TFraction)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TComplex)c1.obj == (TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    return (TMatrix)(TComplex)c1.obj == (TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)(TComplex)c1.obj == (TSystem)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    // A TComplex against a TInfinity widens the infinity to TComplex, as the
                    // TInfinity-against-TComplex branch below does. So this pair is compared the
                    // same way in either operand order.
                    return (TComplex)c1.obj == (TComplex)(TInfinity)c2.obj;
                }
            }
            if (c1.obj is TMatrix)
            {
                if (c2.obj is TDouble)
                {
                    return (TMatrix)c1.obj == (TMatrix)(TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TMatrix)c1.obj == (TMatrix)(TFraction)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TMatrix)c1.obj == (TMatrix)(TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    return (TMatrix)c1.obj == (TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)(TMatrix)c1.obj == (TSystem)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TMatrix)c1.obj == (TMatrix)(TInfinity)c2.obj;
                }
            }
            if (c1.obj is TSystem)
            {
                if (c2.obj is TDouble)
                {
                    return (TSystem)c1.obj == (TSystem)(TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TSystem)c1.obj == (TSystem)(TFraction)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TSystem)c1.obj == (TSystem)(TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    return (TSystem)c1.obj == (TSystem)(TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)c1.obj == (TSystem)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TSystem)c1.obj == (TSystem)(TInfinity)c2.obj;
                }
            }
            if (c1.obj is TInfinity)
            {
                if (c2.obj is TDouble)
                {
                    return (TInfinity)c1.obj == (TInfinity)(TDouble)c2.obj;
                }
                if (c2.obj is TFraction)
                {
                    return (TInfinity)c1.obj == (TInfinity)(TFraction)c2.obj;
                }
                if (c2.obj is TComplex)
                {
                    return (TComplex)(TInfinity)c1.obj == (TComplex)c2.obj;
                }
                if (c2.obj is TMatrix)
                {
                    return (TMatrix)(TInfinity)c1.obj == (TMatrix)c2.obj;
                }
                if (c2.obj is TSystem)
                {
                    return (TSystem)(TInfinity)c1.obj == (TSystem)c2.obj;
                }
                if (c2.obj is TInfinity)
                {
                    return (TInfinity)c1.obj == (TInfinity)c2.obj;
                }
            }
            // Unknown kinds throw instead of returning false. Comparing a TNumber whose obj is
            // null, even with 0, therefore raises TypeConversionError; the pair constructor's zero
            // test relies on this path.
            throw new EvaluationException(Errors.TypeConversionError);
        }

        public static bool operator !=(TNumber c1, TNumber c2)
        {
            // Plain negation of ==, so it throws in the same cases and treats two null references
            // as equal.
            return !(c1 == c2);
        }

        /// <summary>
        /// Both overrides keep Object's reference behaviour, so Equals works differently from ==.
        /// Two separate TNumbers both holding 2 are == but not Equals, and hash-based collections
        /// key on the instance rather than the value.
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
        /// Raises this value to value. Each branch builds a new object of the wider kind from obj
        /// and calls that type's Power. When both kinds rank the same or the base ranks higher, the
        /// base kind picks the implementation: a TFraction base with a TDouble exponent still uses
        /// TFraction.Power, with the exponent converted to TFraction.
        /// </summary>
        public TNumber Power(TNumber value)
        {
            if (obj is TDouble)
            {
                if (value.obj is TDouble)
                {
                    return new TDouble((TDouble)obj).Power(value);
                }
                if (value.obj is TFraction)
                {
                    return new TFraction((TFraction)(TDouble)obj).Power((TFraction)value);
                }
                if (value.obj is TInfinity)
                {
                    // A real base with an infinite exponent is turned into a TInfinity, so
                    // TInfinity.Power handles cases such as 2 raised to an infinity.
                    return new TInfinity((TDouble)obj).Power(value);
                }
                if (value.obj is TComplex)
                {
                    return new TComplex((TComplex)(TDouble)obj).Power(value);
                }
                if (value.obj is TMatrix)
                {
                    // A real base with a matrix exponent becomes a TMatrix, so TMatrix.Power
                    // decides what a matrix exponent means.
                    return new TMatrix((TDouble)obj).Power(value);
                }
                if (value.obj is TSystem)
                {
                    return new TSystem((TDouble)obj).Power((TSystem)value);
                }
            }
            if (obj is TFraction)
            {
                if (value.obj is TDouble)
                {
                    // A TDouble exponent is converted to TFraction here, so both fraction branches
                    // call the same TFraction.Power.
                    return new TFraction((TFraction)obj).Power((TFraction)value);
                }
                if (value.obj is TFraction)
                {
                    return new TFraction((TFraction)obj).Power((TFraction)value);
                }
                if (value.obj is TInfinity)
                {
                    return new TInfinity((TFraction)obj).Power(value);
                }
                if (value.obj is TComplex)
                {
                    return new TComplex((TComplex)(TFraction)obj).Power(value);
                }
                if (value.obj is TMatrix)
                {
                    return new TMatrix((TFraction)obj).Power(value);
                }
                if (value.obj is TSystem)
                {
                    return new TSystem((TFraction)obj).Power((TSystem)value);
                }
            }
            if (obj is TInfinity)
            {
                if (value.obj is TDouble)
                {
                    return new TInfinity((TInfinity)obj).Power(value);
                }
                if (value.obj is TFraction)
                {
                    return new TInfinity((TInfinity)obj).Power(value);
                }
                if (value.obj is TInfinity)
                {
                    return new TInfinity((TInfinity)obj).Power(value);
                }
                if (value.obj is TComplex)
                {
                    return new TComplex((TComplex)(TInfinity)obj).Power(value);
                }
                if (value.obj is TMatrix)
                {
                    return new TMatrix((TInfinity)obj).Power(value);
                }
                if (value.obj is TSystem)
                {
                    return new TSystem((TInfinity)obj).Power((TSystem)value);
                }
            }
            if (obj is TComplex)
            {
                if (value.obj is TDouble)
                {
                    return new TComplex((TComplex)obj).Power(value);
                }
                if (value.obj is TFraction)
                {
                    return new TComplex((TComplex)obj).Power(value);
                }
                if (value.obj is TInfinity)
                {
                    return new TComplex((TComplex)obj).Power(value);
                }
                if (value.obj is TComplex)
                {
                    return new TComplex((TComplex)obj).Power(value);
                }
                if (value.obj is TMatrix)
                {
                    return new TMatrix((TComplex)obj).Power(value);
                }
                if (value.obj is TSystem)
                {
                    return new TSystem((TComplex)obj).Power((TSystem)value);
                }
            }
            if (obj is TMatrix)
            {
                if (value.obj is TDouble)
                {
                    return new TMatrix((TMatrix)obj).Power(value);
                }
                if (value.obj is TFraction)
                {
                    return new TMatrix((TMatrix)obj).Power(value);
                }
                if (value.obj is TInfinity)
                {
                    return new TMatrix((TMatrix)obj).Power(value);
                }
                if (value.obj is TComplex)
                {
                    return new TMatrix((TMatrix)obj).Power(value);
                }
                if (value.obj is TMatrix)
                {
                    return new TMatrix((TMatrix)obj).Power(value);
                }
                if (value.obj is TSystem)
                {
                    return new TSystem((TMatrix)obj).Power((TSystem)value);
                }
            }
            // Once the base is a system, every exponent is converted to TSystem with the explicit
            // conversion from TNumber before TSystem.Power runs.
            if (obj is TSystem)
            {
                if (value.obj is TDouble)
                {
                    return new TSystem((TSystem)obj).Power((TSystem)value);
                }
                if (value.obj is TFraction)
                {
                    return new TSystem((TSystem)obj).Power((TSystem)value);
                }
                if (value.obj is TInfinity)
                {
                    return new TSystem((TSystem)obj).Power((TSystem)value);
                }
                if (value.obj is TComplex)
                {
                    return new TSystem((TSystem)obj).Power((TSystem)value);
                }
                if (value.obj is TMatrix)
                {
                    return new TSystem((TSystem)obj).Power((TSystem)value);
                }
                if (value.obj is TSystem)
                {
                    return new TSystem((TSystem)obj).Power((TSystem)value);
                }
            }

            // Each of the 36 kind pairs has a branch above, so only an obj or exponent of no known
            // kind reaches this throw.
            throw new EvaluationException(Errors.TypeConversionError);
        }


        /// <summary>
        /// Defined only for two matrices, with TMatrix.VMultiplication doing the work; any other
        /// pair raises CrossProductCanNotBeCalculated.
        /// </summary>
        public TNumber VMultiplication(TNumber value)
        {
            if ((obj is TMatrix)&&(value.obj is TMatrix))
            {
                return (TNumber)((TMatrix)obj).VMultiplication((TMatrix)value.obj);
            }
            throw new EvaluationException(Errors.CrossProductCanNotBeCalculated);
        }

        /// <summary>
        /// Finds the roots of a polynomial whose coefficients form one column, highest power first:
        /// n rows mean degree n - 1, and only 2 to 5 rows are handled. Roots come back as a column
        /// of TComplex values. The degree-1 result is a 1x1 matrix, which the TMatrix conversion
        /// narrows to a scalar. Any other input, including a row vector or six or more
        /// coefficients, raises CanNotCalculate.
        /// </summary>
        public TNumber Polyroots2()
        {
            if (obj is TMatrix)
            {
                TMatrix val=(TMatrix)obj;
                if ((val.unit.GetLength(1)==1)&&(val.unit.GetLength(0)>1)&&(val.unit.GetLength(0)<6))
                {
                    // A leading coefficient whose real and imaginary numerators are both exactly 0
                    // is dropped, and the shorter column is solved again, so [0, 2, 4] becomes [2,
                    // 4]. When only one coefficient is left, the TNumber constructor narrows the
                    // 1x1 matrix to a scalar, so the recursive call raises CanNotCalculate. An
                    // all-zero column ends the same way.
                    if ((((TComplex)val.unit[0, 0]).Re.num.D == 0) && (((TComplex)val.unit[0, 0]).Im.num.D == 0))
                    {
                        TMatrix val1 = new TMatrix(new TComplex[val.unit.GetLength(0) - 1, 1]);
                        for (int i = 0; i < val1.unit.GetLength(0); i++)
                        {
                            val1.unit[i, 0] = val.unit[i + 1, 0];
                        }
                        return (new TNumber(val1)).Polyroots2();
                    }

                    if (val.unit.GetLength(0) == 2)
                    {
                        TMatrix val1 = new TMatrix(new TComplex[1, 1]);
                        // Degree 1: the root of ax + b is -b/a, computed in TNumber arithmetic and
                        // cast back to TComplex for storage in unit. For example, [2, 4] gives -2.
                        val1.unit[0, 0] = (TComplex)((TNumber)0 - val.unit[1, 0] / val.unit[0, 0]);
                        return (TNumber)val1;
                    }
                    if (val.unit.GetLength(0) == 3)
                    {
                        TMatrix val1 = new TMatrix(new TComplex[2, 1]);
                        // Degree 2: D is a square root of b² - 4ac, taken with Power(1/2) on a
                        // TComplex. A negative discriminant therefore yields a pair of complex
                        // roots instead of an error.
                        TComplex D=(TComplex)new TComplex((TComplex)(((TNumber)val.unit[1, 0] * (TNumber)val.unit[1, 0])-4*(TNumber)val.unit[0,0]*(TNumber)val.unit[2,0])).Power(new TFraction(1,2));
                        // The roots are (-b + D)/(2a) and then (-b - D)/(2a). For [1, -3, 2], the
                        // discriminant is 9 - 8 = 1, so the roots are (3 + 1)/2 = 2 and (3 - 1)/2
                        // = 1, in that order.
                        val1.unit[0, 0] = (TComplex)((0 - (TNumber)val.unit[1, 0] + (TNumber)D) / ((TNumber)2 * (TNumber)val.unit[0, 0]));
                        val1.unit[1, 0] = (TComplex)((0 - (TNumber)val.unit[1, 0] - (TNumber)D) / ((TNumber)2 * (TNumber)val.unit[0, 0]));
                        return (TNumber)val1;
                    }
                    if (val.unit.GetLength(0) == 4)
                    {
                        TMatrix val1 = new TMatrix(new TComplex[3, 1]);

                        // Degree 3, with a, b, c, d taken from rows 0 to 3. R is -3 times the
                        // cubic's discriminant 18abcd - 4b³d + b²c² - 4ac³ - 27a²d², expanded term
                        // by term.
                        TComplex R = new TComplex((TComplex)(3 * (4 * (TNumber)val.unit[0, 0] * (TNumber)val.unit[2, 0] * (TNumber)val.unit[2, 0] * (TNumber)val.unit[2, 0] - (TNumber)val.unit[1, 0] * (TNumber)val.unit[1, 0] * (TNumber)val.unit[2, 0] * (TNumber)val.unit[2, 0] + (TNumber)val.unit[0, 0] * (TNumber)val.unit[3, 0] * (27 * (TNumber)val.unit[0, 0] * (TNumber)val.unit[3, 0] - 18 * (TNumber)val.unit[1, 0] * (TNumber)val.unit[2, 0]) + 4 * (TNumber)val.unit[3, 0] * (TNumber)val.unit[1, 0] * (TNumber)val.unit[1, 0] * (TNumber)val.unit[1, 0])));
                        // G is a cube root, taken with Power(1/3), of 12a(3bc - 9ad + √R) - 8b³.
                        // That quantity equals -4(2b³ - 9abc + 27a²d) + 12a√R, so G is -2 times a
                        // Cardano cube root C.
                        TComplex G = (TComplex)new TComplex((TComplex)(12 * (TNumber)val.unit[0, 0] * (3 * (TNumber)val.unit[1, 0] * (TNumber)val.unit[2, 0] -9*(TNumber)val.unit[0, 0] * (TNumber)val.unit[3, 0]+R.Power(new TFraction(1, 2)))-8*(TNumber)val.unit[1,0]*(TNumber)val.unit[1,0]*(TNumber)val.unit[1,0])).Power(new TFraction(1,3));
                        // Y2 = (G/2 + 2(b² - 3ac)/G - b)/(3a) is one root of the cubic.
                        // Substituting G = -2C gives -(b + C + (b² - 3ac)/C)/(3a), which is
                        // Cardano's formula. The division needs G to be non-zero.
                        TComplex Y2 = (TComplex)((G/(TComplex)2-2*(3*(TNumber)val.unit[2,0]*(TNumber)val.unit[0,0]-(TNumber)val.unit[1,0]*(TNumber)val.unit[1,0])/(TNumber)G-(TNumber)val.unit[1,0])/(3*(TNumber)val.unit[0,0]));
                        // The other two roots come from dividing the cubic by (x - Y2). That
                        // leaves ax² + RR·x + (c + bY2 + aY2²), with RR = b + aY2.
                        TComplex RR = (TComplex)((TNumber)val.unit[1, 0] + (TNumber)val.unit[0, 0] * (TNumber)Y2);
                        // Because Y2 is a root, c + bY2 + aY2² equals -d/Y2. So the quadratic's
                        // discriminant RR² - 4a(c + bY2 + aY2²) becomes RR² + 4ad/Y2. This form
                        // relies on Y2 being non-zero.
                        TComplex D=(TComplex)new TComplex((TComplex)(RR*RR+4*(TNumber)val.unit[0,0]*(TNumber)val.unit[3,0]/(TNumber)Y2)).Power(new TFraction(1,2));

                        // Rows hold Y2 first, then the two roots (-RR ± D)/(2a) of the reduced
                        // quadratic.
                        val1.unit[0, 0] = Y2;
                        val1.unit[1, 0] = (TComplex)((0 - (TNumber)RR + (TNumber)D) / ((TNumber)2 * (TNumber)val.unit[0, 0]));
                        val1.unit[2, 0] = (TComplex)((0 - (TNumber)RR - (TNumber)D) / ((TNumber)2 * (TNumber)val.unit[0, 0]));

                        return (TNumber)val1;
                    }

                    if (val.unit.GetLength(0) == 5)
                    {
                        //самый сложный случай - метод Феррари

                        TComplex A = (TComplex)((TNumber)val.unit[1, 0] / (TNumber)val.unit[0, 0]);
                        // A to D are the coefficients divided by the leading one, so the equation
                        // becomes x⁴ + Ax³ + Bx² + Cx + D = 0.
                        TComplex B = (TComplex)((TNumber)val.unit[2, 0] / (TNumber)val.unit[0, 0]);
                        TComplex C = (TComplex)((TNumber)val.unit[3, 0] / (TNumber)val.unit[0, 0]);
                        TComplex D = (TComplex)((TNumber)val.unit[4, 0] / (TNumber)val.unit[0, 0]);

                        // Substituting x = y - A/4 removes the cubic term. P, Q and R are the
                        // negated coefficients of the resulting y⁴ + py² + qy + r, so that y⁴ =
                        // Py² + Qy + R.
                        TComplex P = (TComplex)((TNumber)3 * (TNumber)A*(TNumber)A/(TNumber)8-(TNumber)B);
                        TComplex Q = (TComplex)((TNumber)B * (TNumber)A / (TNumber)2 - (TNumber)C - (TNumber)A*(TNumber)A*(TNumber)A / (TNumber)8);
                        TComplex R = (TComplex)((TNumber)3 * (TNumber)A * (TNumber)A * (TNumber)A*(TNumber)A / (TNumber)256 - (TNumber)D + (TNumber)C * (TNumber)A / (TNumber)4 - (TNumber)B*(TNumber)A*(TNumber)A/(TNumber)16);


                        // Adding 2Yy² + Y² to both sides gives (y² + Y)² = (P + 2Y)y² + Qy + (R +
                        // Y²). The right side is a perfect square when Q² = 4(P + 2Y)(R + Y²),
                        // that is, 8Y³ + 4PY² + 8RY + (4PR - Q²) = 0. T holds these four
                        // coefficients.
                        TComplex[,] T=new TComplex[4,1];

                        T[0, 0] = 8;
                        T[1, 0] = (TComplex)(4 * P);
                        T[2, 0] = (TComplex)(8 * R);
                        T[3, 0] = (TComplex)((TNumber)4 * (TNumber)P * (TNumber)R - (TNumber)Q * (TNumber)Q);


                        // The resolvent cubic is solved by the degree-3 branch through a recursive
                        // call, and the result is cast back to a 3x1 TMatrix.
                        TMatrix Y = (TMatrix)new TNumber(new TMatrix(T)).Polyroots2();


                        TComplex Y2 = null;
                        // A root equal to -P/2 makes P + 2Y zero, so R2 below would be 0 and
                        // Q/(2·R2) would divide by it. The loop takes the first root whose real
                        // and imaginary num and den fields do not all equal those of -P/2 exactly.
                        TComplex MinReal = (TComplex)(0 - P / 2);
                        for (int i = 0; i < 3; i++)
                        {
                            if ((((TComplex)Y.unit[i, 0]).Re.num.D != MinReal.Re.num.D)||(((TComplex)Y.unit[i, 0]).Re.den.D != MinReal.Re.den.D)||(((TComplex)Y.unit[i, 0]).Im.num.D != MinReal.Im.num.D)||(((TComplex)Y.unit[i, 0]).Im.den.D != MinReal.Im.den.D))
                            {
                                Y2 = Y.unit[i, 0];
                                break;
                            }
                        }
                        if ((object)Y2 == null)
                        {
                            // All three resolvent roots matched -P/2, so no usable Y exists and
                            // DivisionByZero is reported.
                            throw new EvaluationException(Errors.DivisionByZero);
                        }
                        // With R2 = √(P + 2Y2), the square becomes (y² + Y2)² = (R2·y +
                        // Q/(2·R2))². So y² + Y2 = ±(R2·y + Q/(2·R2)) splits into two quadratics.
                        TComplex R2 = (TComplex)new TNumber((TNumber)P + (TNumber)2 * (TNumber)Y2).Power(new TFraction(1,2));
                        TMatrix S1;
                        {
                            TComplex[,] Val=new TComplex[3,1];
                            // S1 solves t² - R2·t + (Y2 + Q/(2·R2)) = 0, the minus case y² + R2·y
                            // + Y2 + Q/(2·R2) = 0 rewritten for t = -y.
                            Val[0,0]=1;
                            Val[1,0]=(TComplex)(0-R2);
                            Val[2,0]=(TComplex)((TNumber)Q/((TNumber)2*(TNumber)R2)+(TNumber)Y2);

                            // Polyroots2 returns the two t-roots. Adding A/4 applies to each
                            // element, and 0 minus the sum negates it, giving x = -t - A/4 = y -
                            // A/4 for each root.
                            S1 = (TMatrix)((TNumber)0-((TNumber)new TNumber(new TMatrix(Val)).Polyroots2() + (TNumber)A / (TNumber)4));
                        }

                        TMatrix S2;
                        {
                            TComplex[,] Val=new TComplex[3,1];
                            // S2 is the plus case y² - R2·y + Y2 - Q/(2·R2) = 0, likewise written
                            // for t = -y and mapped back to x the same way.
                            Val[0,0]=1;
                            Val[1,0]=R2;
                            Val[2,0]=(TComplex)((TNumber)Y2 - (TNumber)Q / ((TNumber)2 * (TNumber)R2));

                            S2 = (TMatrix)((TNumber)0-((TNumber)new TNumber(new TMatrix(Val)).Polyroots2() + (TNumber)A / (TNumber)4));
                        }

                        TComplex[,] T3=new TComplex[4,1];
                        // The result lists S1's two roots first, then S2's two, as a 4x1 column.
                        T3[0,0]=(TComplex)S1.unit[0,0];
                        T3[1,0]=(TComplex)S1.unit[1,0];
                        T3[2,0]=(TComplex)S2.unit[0,0];
                        T3[3,0]=(TComplex)S2.unit[1,0];
                        return (TNumber)new TMatrix(T3);
                    }

                }
            }
            // Reached for a non-matrix, a matrix that is not a column of 2 to 5 rows, or a
            // recursion that has shrunk to a single coefficient.
            throw new EvaluationException(Errors.CanNotCalculate);
        }

        public TNumber xy2pol()
        {
            // A real or fractional value is paired with a zero imaginary part of the same kind and
            // passed to TComplex.xy2pol. Infinities, matrices and systems raise
            // ArgumentMustBeScalar.
            if (obj is TDouble)
            {
                return (new TComplex((TDouble)obj, (TDouble)(0))).xy2pol();
            }
            if (obj is TFraction)
            {
                return (new TComplex((TFraction)obj, (TFraction)(0))).xy2pol();
            }
            if (obj is TComplex)
            {
                return ((TComplex)obj).xy2pol();
            }
            throw new EvaluationException(Errors.ArgumentMustBeScalar);
        }

        public TNumber xy2pol(TNumber value)
        {
            // Both operands, whether real, fractional or complex, are converted to TComplex, and a
            // copy built from obj calls xy2pol with value. Any other kind on either side raises
            // TypeConversionError.
            if (obj is TDouble)
            {
                if (value.obj is TDouble)
                {
                    return new TComplex((TComplex)(TDouble)obj).xy2pol((TComplex)value);
                }
                if (value.obj is TFraction)
                {
                    return new TComplex((TComplex)(TDouble)obj).xy2pol((TComplex)value);
                }
                if (value.obj is TComplex)
                {
                    return new TComplex((TComplex)(TDouble)obj).xy2pol((TComplex)value);
                }
            }
            if (obj is TFraction)
            {
                if (value.obj is TDouble)
                {
                    return new TComplex((TComplex)(TFraction)obj).xy2pol((TComplex)value);
                }
                if (value.obj is TFraction)
                {
                    return new TComplex((TComplex)(TFraction)obj).xy2pol((TComplex)value);
                }
                if (value.obj is TComplex)
                {
                    return new TComplex((TComplex)(TFraction)obj).xy2pol((TComplex)value);
                }
            }
            if (obj is TComplex)
            {
                if (value.obj is TDouble)
                {
                    return new TComplex((TComplex)obj).xy2pol((TComplex)value);
                }
                if (value.obj is TFraction)
                {
                    return new TComplex((TComplex)obj).xy2pol((TComplex)value);
                }
                if (value.obj is TComplex)
                {
                    return new TComplex((TComplex)obj).xy2pol((TComplex)value);
                }
            }
            throw new EvaluationException(Errors.TypeConversionError);
        }

        public TNumber pol2xy(TNumber value)
        {
            // Uses the same conversions as the two-argument xy2pol, calling TComplex.pol2xy
            // instead.
            if (obj is TDouble)
            {
                if (value.obj is TDouble)
                {
                    return new TComplex((TComplex)(TDouble)obj).pol2xy((TComplex)value);
                }
                if (value.obj is TFraction)
                {
                    return new TComplex((TComplex)(TDouble)obj).pol2xy((TComplex)value);
                }
                if (value.obj is TComplex)
                {
                    return new TComplex((TComplex)(TDouble)obj).pol2xy((TComplex)value);
                }
            }
            if (obj is TFraction)
            {
                if (value.obj is TDouble)
                {
                    return new TComplex((TComplex)(TFraction)obj).pol2xy((TComplex)value);
                }
                if (value.obj is TFraction)
                {
                    return new TComplex((TComplex)(TFraction)obj).pol2xy((TComplex)value);
                }
                if (value.obj is TComplex)
                {
                    return new TComplex((TComplex)(TFraction)obj).pol2xy((TComplex)value);
                }
            }
            if (obj is TComplex)
            {
                if (value.obj is TDouble)
                {
                    return new TComplex((TComplex)obj).pol2xy((TComplex)value);
                }
                if (value.obj is TFraction)
                {
                    return new TComplex((TComplex)obj).pol2xy((TComplex)value);
                }
                if (value.obj is TComplex)
                {
                    return new TComplex((TComplex)obj).pol2xy((TComplex)value);
                }
            }
            throw new EvaluationException(Errors.TypeConversionError);
        }

        // sin
        public TNumber Sin()
        {
            if (obj is TDouble)
            {
                TDouble val = (TDouble)obj;
                return val.Sin();
            }
            if (obj is TFraction)
            {
                TFraction val = (TFraction)obj;
                return ((TDouble)val.ToDouble(false)).Sin();
            }
            if (obj is TInfinity)
            {
                TInfinity val = (TInfinity)obj;
                return val.Sin();
            }
            if (obj is TComplex)
            {
                TComplex val = (TComplex)obj;
                return val.Sin();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.Sin();
            }
            throw new EvaluationException(Errors.ArgumentMustBeScalar);
        }

        public TNumber Cos()
        {
            // Same routing as Sin, calling Cos on each kind.
            if (obj is TDouble)
            {
                TDouble val = (TDouble)obj;
                return val.Cos();
            }
            if (obj is TFraction)
            {
                TFraction val = (TFraction)obj;
                return ((TDouble)val.ToDouble(false)).Cos();
            }
            if (obj is TInfinity)
            {
                TInfinity val = (TInfinity)obj;
                return val.Cos();
            }
            if (obj is TComplex)
            {
                TComplex val = (TComplex)obj;
                return val.Cos();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.Cos();
            }
            throw new EvaluationException(Errors.ArgumentMustBeScalar);
        }

        public TNumber Tan()
        {
            // Same routing as Sin, calling Tan on each kind.
            if (obj is TDouble)
            {
                TDouble val = (TDouble)obj;
                return val.Tan();
            }
            if (obj is TFraction)
            {
                TFraction val = (TFraction)obj;
                return ((TDouble)val.ToDouble(false)).Tan();
            }
            if (obj is TInfinity)
            {
                TInfinity val = (TInfinity)obj;
                return val.Tan();
            }
            if (obj is TComplex)
            {
                TComplex val = (TComplex)obj;
                return val.Tan();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.Tan();
            }
            throw new EvaluationException(Errors.ArgumentMustBeScalar);
        }

        public TNumber Cot()
        {
            // Same routing as Sin, calling Cot on each kind.
            if (obj is TDouble)
            {
                TDouble val = (TDouble)obj;
                return val.Cot();
            }
            if (obj is TFraction)
            {
                TFraction val = (TFraction)obj;
                return ((TDouble)val.ToDouble(false)).Cot();
            }
            if (obj is TInfinity)
            {
                TInfinity val = (TInfinity)obj;
                return val.Cot();
            }
            if (obj is TComplex)
            {
                TComplex val = (TComplex)obj;
                return val.Cot();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.Cot();
            }
            throw new EvaluationException(Errors.ArgumentMustBeScalar);
        }

        public TNumber ASin()
        {
            // Real and fractional input is converted implicitly to TComplex before ASin, so the
            // complex inverse handles each finite scalar. There is no TInfinity branch, so an
            // infinity, like a matrix, raises ArgumentMustBeScalar.
            if (obj is TDouble)
            {
                TComplex val = (TDouble)obj;
                return val.ASin();
            }
            if (obj is TFraction)
            {
                TComplex val = (TFraction)obj;
                return val.ASin();
            }
            if (obj is TComplex)
            {
                TComplex val = (TComplex)obj;
                return val.ASin();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.ASin();
            }
            throw new EvaluationException(Errors.ArgumentMustBeScalar);
        }

        public TNumber ACos()
        {
            // Same as ASin: finite scalars go through TComplex, and infinities and matrices throw.
            if (obj is TDouble)
            {
                TComplex val = (TDouble)obj;
                return val.ACos();
            }
            if (obj is TFraction)
            {
                TComplex val = (TFraction)obj;
                return val.ACos();
            }
            if (obj is TComplex)
            {
                TComplex val = (TComplex)obj;
                return val.ACos();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.ACos();
            }
            throw new EvaluationException(Errors.ArgumentMustBeScalar);
        }

        public TNumber ATan()
        {
            // Unlike ASin and ACos, ATan has a TInfinity branch, so an infinite argument is
            // handled by TInfinity.ATan.
            if (obj is TDouble)
            {
                TComplex val = (TDouble)obj;
                return val.ATan();
            }
            if (obj is TFraction)
            {
                TComplex val = (TFraction)obj;
                return val.ATan();
            }
            if (obj is TInfinity)
            {
                TInfinity val = (TInfinity)obj;
                return val.ATan();
            }
            if (obj is TComplex)
            {
                TComplex val = (TComplex)obj;
                return val.ATan();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.ATan();
            }
            throw new EvaluationException(Errors.ArgumentMustBeScalar);
        }

        public TNumber ACot()
        {
            // Same routing as ATan, calling ACot.
            if (obj is TDouble)
            {
                TComplex val = (TDouble)obj;
                return val.ACot();
            }
            if (obj is TFraction)
            {
                TComplex val = (TFraction)obj;
                return val.ACot();
            }
            if (obj is TInfinity)
            {
                TInfinity val = (TInfinity)obj;
                return val.ACot();
            }
            if (obj is TComplex)
            {
                TComplex val = (TComplex)obj;
                return val.ACot();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.ACot();
            }
            throw new EvaluationException(Errors.ArgumentMustBeScalar);
        }

        public TNumber ASec()
        {
            // Computed as ACos of the reciprocal, so ASec(2) is ACos(1/2). The reciprocal is taken
            // within the operand's own kind, and a zero argument is left to that kind's division.
            if (obj is TDouble)
            {
                TComplex val = (TDouble)obj;
                return ((TComplex)1/val).ACos();
            }
            if (obj is TFraction)
            {
                TComplex val = (TFraction)obj;
                return ((TComplex)1 / val).ACos();
            }
            if (obj is TInfinity)
            {
                TInfinity val = (TInfinity)obj;
                return ((TInfinity)1 / val).ACos();
            }
            if (obj is TComplex)
            {
                TComplex val = (TComplex)obj;
                return ((TComplex)1 / val).ACos();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return ((TSystem)1 / val).ACos();
            }
            throw new EvaluationException(Errors.ArgumentMustBeScalar);
        }


        public TNumber ACosec()
        {
            // ASin of the reciprocal, built the same way as ASec.
            if (obj is TDouble)
            {
                TComplex val = (TDouble)obj;
                return ((TComplex)1 / val).ASin();
            }
            if (obj is TFraction)
            {
                TComplex val = (TFraction)obj;
                return ((TComplex)1 / val).ASin();
            }
            if (obj is TInfinity)
            {
                TInfinity val = (TInfinity)obj;
                return ((TInfinity)1 / val).ASin();
            }
            if (obj is TComplex)
            {
                TComplex val = (TComplex)obj;
                return ((TComplex)1 / val).ASin();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return ((TSystem)1 / val).ASin();
            }
            throw new EvaluationException(Errors.ArgumentMustBeScalar);
        }


        public TNumber ASinH()
        {
            // Reals and fractions become a TComplex whose zero imaginary part has the same kind,
            // and the complex inverse is applied. Infinities and matrices throw.
            if (obj is TDouble)
            {
                TDouble val = (TDouble)obj;
                return (new TComplex(val, (TDouble)0)).ASinH();
            }
            if (obj is TFraction)
            {
                TFraction val = (TFraction)obj;
                return (new TComplex(val, (TFraction)0)).ASinH();
            }
            if (obj is TComplex)
            {
                TComplex val = (TComplex)obj;
                return val.ASinH();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.ASinH();
            }
            throw new EvaluationException(Errors.ArgumentMustBeScalar);
        }

        public TNumber ACosH()
        {
            // Same conversion as ASinH, calling ACosH.
            if (obj is TDouble)
            {
                TDouble val = (TDouble)obj;
                return (new TComplex(val, (TDouble)0)).ACosH();
            }
            if (obj is TFraction)
            {
                TFraction val = (TFraction)obj;
                return (new TComplex(val, (TFraction)0)).ACosH();
            }
            if (obj is TComplex)
            {
                TComplex val = (TComplex)obj;
                return val.ACosH();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.ACosH();
            }
            throw new EvaluationException(Errors.ArgumentMustBeScalar);
        }

        public TNumber ATanH()
        {
            // Same conversion as ASinH, calling ATanH.
            if (obj is TDouble)
            {
                TDouble val = (TDouble)obj;
                return (new TComplex(val, (TDouble)0)).ATanH();
            }
            if (obj is TFraction)
            {
                TFraction val = (TFraction)obj;
                return (new TComplex(val, (TFraction)0)).ATanH();
            }
            if (obj is TComplex)
            {
                TComplex val = (TComplex)obj;
                return val.ATanH();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.ATanH();
            }
            throw new EvaluationException(Errors.ArgumentMustBeScalar);
        }

        public TNumber ACotH()
        {
            // Same conversion as ASinH, calling ACotH.
            if (obj is TDouble)
            {
                TDouble val = (TDouble)obj;
                return (new TComplex(val, (TDouble)0)).ACotH();
            }
            if (obj is TFraction)
            {
                TFraction val = (TFraction)obj;
                return (new TComplex(val, (TFraction)0)).ACotH();
            }
            if (obj is TComplex)
            {
                TComplex val = (TComplex)obj;
                return val.ACotH();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.ACotH();
            }
            throw new EvaluationException(Errors.ArgumentMustBeScalar);
        }

        public TNumber SinH()
        {
            // Reals and fractions reach TComplex.SinH through the implicit conversion. There is no
            // TInfinity branch, so infinities throw.
            if (obj is TDouble)
            {
                TDouble val = (TDouble)obj;
                return ((TComplex)val).SinH();
            }
            if (obj is TFraction)
            {
                TFraction val = (TFraction)obj;
                return ((TComplex)val).SinH();
            }
            if (obj is TComplex)
            {
                TComplex val = (TComplex)obj;
                return val.SinH();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.SinH();
            }
            throw new EvaluationException(Errors.ArgumentMustBeScalar);
        }

        public TNumber CosH()
        {
            // Same routing as SinH, calling CosH.
            if (obj is TDouble)
            {
                TDouble val = (TDouble)obj;
                return ((TComplex)val).CosH();
            }
            if (obj is TFraction)
            {
                TFraction val = (TFraction)obj;
                return ((TComplex)val).CosH();
            }
            if (obj is TComplex)
            {
                TComplex val = (TComplex)obj;
                return val.CosH();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.CosH();
            }
            throw new EvaluationException(Errors.ArgumentMustBeScalar);
        }

        public TNumber TanH()
        {
            // Same routing as SinH, calling TanH.
            if (obj is TDouble)
            {
                TDouble val = (TDouble)obj;
                return ((TComplex)val).TanH();
            }
            if (obj is TFraction)
            {
                TFraction val = (TFraction)obj;
                return ((TComplex)val).TanH();
            }
            if (obj is TComplex)
            {
                TComplex val = (TComplex)obj;
                return val.TanH();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.TanH();
            }
            throw new EvaluationException(Errors.ArgumentMustBeScalar);
        }

        public TNumber CotH()
        {
            // Same routing as SinH, calling CotH.
            if (obj is TDouble)
            {
                TDouble val = (TDouble)obj;
                return ((TComplex)val).CotH();
            }
            if (obj is TFraction)
            {
                TFraction val = (TFraction)obj;
                return ((TComplex)val).CotH();
            }
            if (obj is TComplex)
            {
                TComplex val = (TComplex)obj;
                return val.CotH();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.CotH();
            }
            throw new EvaluationException(Errors.ArgumentMustBeScalar);
        }

        public TNumber Abs()
        {
            // A real is also wrapped as a complex with a zero imaginary part, so TComplex.Abs
            // produces the result. That result re-enters TNumber through the conversion for its
            // own type and is narrowed there.
            if (obj is TDouble)
            {
                TDouble val = (TDouble)obj;
                return (TNumber)((new TComplex(val, (TDouble)0)).Abs());
            }
            if (obj is TFraction)
            {
                TFraction val = (TFraction)obj;
                return (TNumber)((new TComplex(val, (TFraction)0)).Abs());
            }
            if (obj is TComplex)
            {
                TComplex val = (TComplex)obj;
                return (TNumber)val.Abs();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.Abs();
            }
            throw new EvaluationException(Errors.ArgumentMustBeScalar);
        }

        public TNumber Arg()
        {
            // Same wrapping as Abs, with TComplex.Arg giving the result; infinities and matrices
            // throw.
            if (obj is TDouble)
            {
                TDouble val = (TDouble)obj;
                return (TNumber)(new TComplex(val, (TDouble)0)).Arg();
            }
            if (obj is TFraction)
            {
                TFraction val = (TFraction)obj;
                return (TNumber)((new TComplex(val, (TFraction)0)).Arg());
            }
            if (obj is TComplex)
            {
                TComplex val = (TComplex)obj;
                return (TNumber)val.Arg();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.Arg();
            }
            throw new EvaluationException(Errors.ArgumentMustBeScalar);
        }

        public TNumber Ln()
        {
            // Reals and fractions are taken as complex numbers, so the complex logarithm receives
            // negative input as well. Infinities go to TInfinity.Ln.
            if (obj is TDouble)
            {
                TDouble val = (TDouble)obj;
                return (TNumber)(new TComplex(val, (TDouble)0)).Ln();
            }
            if (obj is TFraction)
            {
                TFraction val = (TFraction)obj;
                return (TNumber)((new TComplex(val, (TFraction)0)).Ln());
            }
            if (obj is TInfinity)
            {
                TInfinity val = (TInfinity)obj;
                return val.Ln();
            }
            if (obj is TComplex)
            {
                TComplex val = (TComplex)obj;
                return (TNumber)val.Ln();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.Ln();
            }
            throw new EvaluationException(Errors.ArgumentMustBeScalar);
        }
        public TNumber Log(TNumber Base)
        {
            // obj supplies the instance and Base the parameter of each typed Log call. Real,
            // fractional and complex pairs go to TComplex.Log. A TInfinity with a real or
            // fractional partner goes to TInfinity.Log, and a system on either side goes to
            // TSystem.Log. Matrices raise ArgumentMustBeScalar.
            if (obj is TDouble)
            {
                if (Base.obj is TDouble)
                {
                    return (TNumber)((TComplex)(TDouble)obj).Log((TComplex)(TDouble)Base.obj);
                }
                if (Base.obj is TFraction)
                {
                    return (TNumber)((TComplex)(TDouble)obj).Log((TComplex)(TFraction)Base.obj);
                }
                if (Base.obj is TInfinity)
                {
                    return (TNumber)((TInfinity)(TDouble)obj).Log((TInfinity)Base.obj);
                }
                if (Base.obj is TComplex)
                {
                    return (TNumber)((TComplex)(TDouble)obj).Log((TComplex)Base.obj);
                }
                if (Base.obj is TSystem)
                {
                    return ((TSystem)(TDouble)obj).Log((TNumber)(TSystem)Base.obj);
                }
            }
            if (obj is TFraction)
            {
                if (Base.obj is TDouble)
                {
                    return (TNumber)((new TComplex((TComplex)(TFraction)obj)).Log((TComplex)(TDouble)Base.obj));
                }
                if (Base.obj is TFraction)
                {
                    return (TNumber)((new TComplex((TComplex)(TFraction)obj)).Log((TComplex)(TFraction)Base.obj));
                }
                if (Base.obj is TInfinity)
                {
                    return (TNumber)((new TInfinity((TFraction)obj)).Log((TInfinity)Base.obj));
                }
                if (Base.obj is TComplex)
                {
                    return (TNumber)((new TComplex((TComplex)(TFraction)obj)).Log((TComplex)Base.obj));
                }
                if (Base.obj is TSystem)
                {
                    return (new TSystem((TFraction)obj)).Log((TNumber)(TSystem)Base.obj);
                }
            }
            if (obj is TInfinity)
            {
                if (Base.obj is TDouble)
                {
                    return (TNumber)((new TInfinity((TInfinity)obj)).Log((TInfinity)(TDouble)Base.obj));
                }
                if (Base.obj is TFraction)
                {
                    return (TNumber)((new TInfinity((TInfinity)obj)).Log((TInfinity)(TFraction)Base.obj));
                }
                if (Base.obj is TInfinity)
                {
                    return (TNumber)((new TInfinity((TInfinity)obj)).Log((TInfinity)Base.obj));
                }
                if (Base.obj is TComplex)
                {
                    return (TNumber)(new TComplex((TComplex)(TInfinity)obj)).Log((TComplex)Base.obj);
                }
                if (Base.obj is TSystem)
                {
                    return (new TSystem((TInfinity)obj)).Log((TNumber)(TSystem)Base.obj);
                }
            }
            if (obj is TComplex)
            {
                if (Base.obj is TDouble)
                {
                    return (TNumber)(new TComplex((TComplex)obj)).Log((TComplex)(TDouble)Base.obj);
                }
                if (Base.obj is TFraction)
                {
                    return (TNumber)(new TComplex((TComplex)obj)).Log((TComplex)(TFraction)Base.obj);
                }
                if (Base.obj is TInfinity)
                {
                    return (TNumber)(new TComplex((TComplex)obj)).Log((TComplex)(TInfinity)Base.obj);
                }
                if (Base.obj is TComplex)
                {
                    return (TNumber)(new TComplex((TComplex)obj)).Log((TComplex)Base.obj);
                }
                if (Base.obj is TSystem)
                {
                    return (new TSystem((TComplex)obj)).Log((TNumber)(TSystem)Base.obj);
                }
            }
            if (obj is TSystem)
            {
                if (Base.obj is TDouble)
                {
                    return (new TSystem((TSystem)obj)).Log((TNumber)(TDouble)Base.obj);
                }
                if (Base.obj is TFraction)
                {
                    return (new TSystem((TSystem)obj)).Log((TNumber)(TFraction)Base.obj);
                }
                if (Base.obj is TInfinity)
                {
                    return (new TSystem((TSystem)obj)).Log((TNumber)(TInfinity)Base.obj);
                }
                if (Base.obj is TComplex)
                {
                    return (new TSystem((TSystem)obj)).Log((TNumber)(TComplex)Base.obj);
                }
                if (Base.obj is TSystem)
                {
                    return (new TSystem((TSystem)obj)).Log((TNumber)(TSystem)Base.obj);
                }
            }

            throw new EvaluationException(Errors.ArgumentMustBeScalar);
        }

        public TNumber Max()
        {
            // A single scalar is returned as this same TNumber instance, not a copy. Matrices and
            // systems delegate, and an infinity raises TypeConversionError.
            if (obj is TDouble)
            {
                return (TNumber)this;
            }
            if (obj is TFraction)
            {
                return (TNumber)this;
            }
            if (obj is TComplex)
            {
                return (TNumber)this;
            }
            if (obj is TMatrix)
            {
                TMatrix val = (TMatrix)obj;
                return val.Max();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.Max();
            }
            throw new EvaluationException(Errors.TypeConversionError);
        }

        public TNumber Min()
        {
            // Mirrors Max, delegating to Min for matrices and systems.
            if (obj is TDouble)
            {
                return (TNumber)this;
            }
            if (obj is TFraction)
            {
                return (TNumber)this;
            }
            if (obj is TComplex)
            {
                return (TNumber)this;
            }
            if (obj is TMatrix)
            {
                TMatrix val = (TMatrix)obj;
                return val.Min();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.Min();
            }
            throw new EvaluationException(Errors.TypeConversionError);
        }

        public TNumber Re()
        {
            // Scalars are read through a complex built with a zero imaginary part, so Re of a real
            // is its own value. Matrices use RealPart and systems Re; infinities raise
            // TypeConversionError.
            if (obj is TDouble)
            {
                TDouble val = (TDouble)obj;
                return (TNumber)((new TComplex(val, (TDouble)0)).Re);
            }
            if (obj is TFraction)
            {
                TFraction val = (TFraction)obj;
                return (TNumber)((new TComplex(val, (TFraction)0)).Re);
            }
            if (obj is TComplex)
            {
                TComplex val = (TComplex)obj;
                return (TNumber)(val.Re);
            }
            if (obj is TMatrix)
            {
                TMatrix val = (TMatrix)obj;
                return (TNumber)val.RealPart();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return (TNumber)val.Re();
            }
            throw new EvaluationException(Errors.TypeConversionError);
        }

        public TNumber Im()
        {
            // Im of a real or fraction is the zero imaginary part of a freshly built complex.
            // Matrices use ImagPart.
            if (obj is TDouble)
            {
                TDouble val = (TDouble)obj;
                return (TNumber)(new TComplex(val, (TDouble)0)).Im;
            }
            if (obj is TFraction)
            {
                TFraction val = (TFraction)obj;
                return (TNumber)((new TComplex(val, (TFraction)0)).Im);
            }
            if (obj is TComplex)
            {
                TComplex val = (TComplex)obj;
                return (TNumber)(val.Im);
            }
            if (obj is TMatrix)
            {
                TMatrix val = (TMatrix)obj;
                return (TNumber)val.ImagPart();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return (TNumber)val.Im();
            }
            throw new EvaluationException(Errors.TypeConversionError);
        }


        public TNumber Sign()
        {
            // Fractions are converted to double first. Complex numbers and matrices raise
            // ArgumentMustBeScalar.
            if (obj is TDouble)
            {
                TDouble val = (TDouble)obj;
                return (TNumber)val.Sign();
            }
            if (obj is TFraction)
            {
                TFraction val = (TFraction)obj;
                return (TNumber)((TDouble)val.ToDouble(false)).Sign();
            }
            if (obj is TInfinity)
            {
                TInfinity val = (TInfinity)obj;
                return val.Sign();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.Sign();
            }
            throw new EvaluationException(Errors.ArgumentMustBeScalar);
        }

        public TNumber Identity()
        {
            // Only a real is accepted, and TDouble.Identity builds the result.
            if (obj is TDouble)
            {
                TDouble val = (TDouble)obj;
                return (TNumber)val.Identity();
            }
            
            throw new EvaluationException(Errors.ArgumentMustBeScalar);
        }


        public TNumber Matrix(TNumber value)
        {
            // Both arguments must be reals; anything else, including a fraction, raises
            // ArgumentMustBeScalar.
            if ((obj is TDouble)&&(value.obj is TDouble))
            {
                TDouble val = (TDouble)obj;
                return (TNumber)val.Matrix((TDouble)value.obj);
            }

            throw new EvaluationException(Errors.ArgumentMustBeScalar);
        }


        public TNumber Factorial()
        {
            // Only reals, infinities and systems are accepted. A fraction or complex number raises
            // FactorialNotDefined.
            if (obj is TDouble)
            {
                TDouble val = (TDouble)obj;
                return (TNumber)val.Factorial();
            }
            if (obj is TInfinity)
            {
                TInfinity val = (TInfinity)obj;
                return val.Factorial();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.Factorial();
            }
            throw new EvaluationException(Errors.FactorialNotDefined);
        }

        public TNumber Transpose()
        {
            // Transpose, Trace, Rank and Determinant share one pattern: matrices and systems
            // delegate, and scalars raise ArgumentMustBeMatrixOrVector.
            if (obj is TMatrix)
            {
                TMatrix val = (TMatrix)obj;
                return (TNumber)val.Transpose();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.Transpose();
            }
            throw new EvaluationException(Errors.ArgumentMustBeMatrixOrVector);
        }

        public TNumber Trace()
        {
            if (obj is TMatrix)
            {
                TMatrix val = (TMatrix)obj;
                return (TNumber)val.Trace();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.Trace();
            }
            throw new EvaluationException(Errors.ArgumentMustBeMatrixOrVector);
        }

        public TNumber Rank()
        {
            if (obj is TMatrix)
            {
                TMatrix val = (TMatrix)obj;
                return (TNumber)val.Rank();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.Rank();
            }
            throw new EvaluationException(Errors.ArgumentMustBeMatrixOrVector);
        }

        public TNumber Determinant()
        {
            // Because 1x1 matrices are narrowed to scalars, Determinant of [[5]] raises
            // ArgumentMustBeMatrixOrVector rather than returning 5.
            if (obj is TMatrix)
            {
                TMatrix val = (TMatrix)obj;
                return (TNumber)val.Determinant();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.Determinant();
            }
            throw new EvaluationException(Errors.ArgumentMustBeMatrixOrVector);
        }

        public TNumber Row(int value)
        {
            // The index is passed to TMatrix.Row unchanged, unlike Submatrix, which subtracts 1
            // from each bound.
            if (obj is TMatrix)
            {
                TMatrix val = (TMatrix)obj;
                return (TNumber)val.Row(value);
            }
            throw new EvaluationException(Errors.ArgumentMustBeMatrixOrVector);
        }

        public TNumber Col(int value)
        {
            // Like Row, the index reaches TMatrix.Col unchanged.
            if (obj is TMatrix)
            {
                TMatrix val = (TMatrix)obj;
                return (TNumber)val.Col(value);
            }
            throw new EvaluationException(Errors.ArgumentMustBeMatrixOrVector);
        }

        public TNumber Rows()
        {
            // GetLength(0) is wrapped as a real through the int conversion. A scalar raises an
            // error rather than returning 1.
            if (obj is TMatrix)
            {
                TMatrix val = (TMatrix)obj;
                return (TNumber)val.unit.GetLength(0);
            }
            throw new EvaluationException(Errors.ArgumentMustBeMatrixOrVector);
        }

        public TNumber Cols()
        {
            if (obj is TMatrix)
            {
                TMatrix val = (TMatrix)obj;
                return (TNumber)val.unit.GetLength(1);
            }
            throw new EvaluationException(Errors.ArgumentMustBeMatrixOrVector);
        }

        public TNumber Length()
        {
            // The result of TMatrix.Length is cast to double and wrapped as a real.
            if (obj is TMatrix)
            {
                TMatrix val = (TMatrix)obj;
                return (TNumber)(double)val.Length();
            }
            throw new EvaluationException(Errors.ArgumentMustBeMatrixOrVector);
        }

        public TNumber El(int row, int col)
        {
            // Indices pass unchanged to TMatrix.Element or TSystem.El.
            if (obj is TMatrix)
            {
                TMatrix val = (TMatrix)obj;
                return (TNumber)val.Element(row, col);
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return (TNumber)val.El(row, col);
            }
            throw new EvaluationException(Errors.ArgumentMustBeMatrixOrVector);
        }

        public TNumber VMinor(int row, int col)
        {
            if (obj is TMatrix)
            {
                TMatrix val = (TMatrix)obj;
                return (TNumber)val.VMinor(row, col);
            }
            throw new EvaluationException(Errors.ArgumentMustBeMatrixOrVector);
        }

        public TNumber Minor(int row, int col)
        {
            if (obj is TMatrix)
            {
                TMatrix val = (TMatrix)obj;
                return (TNumber)val.Minor(row, col);
            }
            throw new EvaluationException(Errors.ArgumentMustBeMatrixOrVector);
        }

        public TNumber Alg(int row, int col)
        {
            // Forwards to TMatrix.Cofactor with the indices unchanged.
            if (obj is TMatrix)
            {
                TMatrix val = (TMatrix)obj;
                return (TNumber)val.Cofactor(row, col);
            }
            throw new EvaluationException(Errors.ArgumentMustBeMatrixOrVector);
        }

        public TNumber Diag()
        {
            // Only matrices reach TMatrix.Diag; other kinds raise ArgumentMustBeVector.
            if (obj is TMatrix)
            {
                TMatrix val = (TMatrix)obj;
                return (TNumber)val.Diag();
            }
            throw new EvaluationException(Errors.ArgumentMustBeVector);
        }


        public TMatrix Stack(TNumber[] value)
        {
            // Stacks this value above the items, in order. For a matrix, each item must be a
            // matrix with the same column count, and length sums the row counts; a 2x3 stacked
            // with a 1x3 and a 4x3 passes 7 to VStack. A system raises DimensionsDifferent.
            if (obj is TMatrix)
            {
                TMatrix val = (TMatrix)obj;
                TMatrix[] val1 = new TMatrix[value.Length];
                int length = val.unit.GetLength(0);
                for (int i = 0; i < value.Length; i++)
                {
                    if (!(value[i].obj is TMatrix))
                    {
                        throw new EvaluationException(Errors.DimensionsDifferent);
                    }
                    val1[i] = (TMatrix)value[i].obj;
                    if (val.unit.GetLength(1) != val1[i].unit.GetLength(1))
                    {
                        throw new EvaluationException(Errors.DimensionsDifferent);
                    }
                    length += val1[i].unit.GetLength(0);
                }
                return (TMatrix)val.VStack(val1, length);
            }
            if (obj is TSystem)
            {
                throw new EvaluationException(Errors.DimensionsDifferent);
            }

            // For a scalar, the result is a column of this value followed by each item, converted
            // to TComplex, and any matrix or system item raises DimensionsDifferent. The TMatrix
            // is returned directly, so a lone scalar gives a 1x1 matrix that is not narrowed.
            TMatrix val2 = new TMatrix(new TComplex[value.Length + 1, 1]);
            val2.unit[0, 0] = (TComplex)this;
            for (int i = 0; i < value.Length; i++)
            {
                if ((value[i].obj is TSystem) || (value[i].obj is TMatrix))
                {
                    throw new EvaluationException(Errors.DimensionsDifferent);
                }
                val2.unit[i + 1, 0] = (TComplex)value[i];
            }

            return val2;
        }

        public TMatrix Augment(TNumber[] value)
        {
            // Horizontal form of Stack. Items must share this matrix's row count, and length sums
            // their column counts for HStack; a scalar start builds a single-row vector instead.
            if (obj is TMatrix)
            {
                TMatrix val = (TMatrix)obj;
                TMatrix[] val1 = new TMatrix[value.Length];
                int length = val.unit.GetLength(1);
                for (int i = 0; i < value.Length; i++)
                {
                    if (!(value[i].obj is TMatrix))
                    {
                        throw new EvaluationException(Errors.DimensionsDifferent);
                    }
                    val1[i] = (TMatrix)value[i].obj;
                    if (val.unit.GetLength(0) != val1[i].unit.GetLength(0))
                    {
                        throw new EvaluationException(Errors.DimensionsDifferent);
                    }
                    length += val1[i].unit.GetLength(1);
                }
                return (TMatrix)val.HStack(val1, length);
            }
            if (obj is TSystem)
            {
                throw new EvaluationException(Errors.DimensionsDifferent);
            }

            TMatrix val2 = new TMatrix(new TComplex[1, value.Length + 1]);
            val2.unit[0, 0] = (TComplex)this;
            for (int i = 0; i < value.Length; i++)
            {
                if ((value[i].obj is TSystem) || (value[i].obj is TMatrix))
                {
                    throw new EvaluationException(Errors.DimensionsDifferent);
                }
                val2.unit[0, i + 1] = (TComplex)value[i];
            }

            return val2;
        }

        public TNumber Submatrix(int startRow, int endRow, int startCol, int endCol)
        {
            if (obj is TMatrix)
            {
                TMatrix val = (TMatrix)obj;
                // Arguments are 1-based and are shifted to the 0-based bounds TMatrix.Submatrix
                // takes, so Submatrix(1, 2, 2, 3) passes 0, 1, 1, 2.
                return (TNumber)val.Submatrix(startRow - 1, endRow - 1, startCol - 1, endCol - 1);
            }
            throw new EvaluationException(Errors.ArgumentMustBeMatrixOrVector);
        }

        public TNumber Mod(TNumber value)
        {
            if (obj is TDouble)
            {
                TDouble val = (TDouble)obj;
                if (value.obj is TDouble)
                {
                    return val.Mod((TDouble)value.obj);
                }
                if (value.obj is TFraction)
                {
                    return val.Mod((TDouble)(new TFraction((TFraction)value.obj)).ToDouble(false));
                }
            }
            if (obj is TFraction)
            {
                TDouble val = (TDouble)((TFraction)obj).ToDouble(false);
                if (value.obj is TDouble)
                {
                    return val.Mod((TDouble)value.obj);
                }
                if (value.obj is TFraction)
                {
                    return val.Mod((TDouble)(new TFraction((TFraction)value.obj)).ToDouble(false));
                }
            }
            throw new EvaluationException(Errors.ArgumentMustBeRealNumber);
        }


        public TNumber Random()
        {
            // Accepts only a real, whose TDouble.Random produces the result.
            if (obj is TDouble)
            {
                TDouble val = (TDouble)obj;
                return (TNumber)val.Random();
            }
            throw new EvaluationException(Errors.ArgumentMustBeRealNumber);
        }

        public TNumber Trunc()
        {
            if (obj is TDouble)
            {
                TDouble val = (TDouble)obj;
                return (TNumber)val.Trunc();
            }
            if (obj is TFraction)
            {
                // A fraction is converted to double, wrapped in a new TNumber and truncated
                // through the TDouble branch above.
                return (TNumber)(new TNumber(((TFraction)obj).ToDouble(false))).Trunc();
            }
            throw new EvaluationException(Errors.ArgumentMustBeRealNumber);
        }

        public TNumber Round(TNumber value)
        {
            // value becomes the argument of TDouble.Round. Both sides go through the same
            // fraction-to-double conversion as Mod, and other kinds raise
            // ArgumentMustBeRealNumber.
            if (obj is TDouble)
            {
                TDouble val = (TDouble)obj;
                if (value.obj is TDouble)
                {
                    return val.Round((TDouble)value.obj);
                }
                if (value.obj is TFraction)
                {
                    return val.Round((TDouble)(new TFraction((TFraction)value.obj)).ToDouble(false));
                }
            }
            if (obj is TFraction)
            {
                TDouble val = (TDouble)((TFraction)obj).ToDouble(false);
                if (value.obj is TDouble)
                {
                    return val.Round((TDouble)value.obj);
                }
                if (value.obj is TFraction)
                {
                    return val.Round(new TDouble(new TFraction((TFraction)value.obj).ToDouble(false)));
                }
            }
            throw new EvaluationException(Errors.ArgumentMustBeRealNumber);
        }

        public TNumber Numden()
        {
            // Builds a 2x1 column, which the TMatrix conversion leaves as a matrix. A fraction
            // gives its numerator above its denominator, so 3/4 gives [3; 4], while a real or
            // complex number gives itself above 1. Matrices and systems raise
            // ArgumentMustBeScalar.
            TMatrix val = new TMatrix(new TComplex[2, 1]);
            if (obj is TFraction)
            {
                val.unit[0, 0] = (TComplex)(((TFraction)obj).num);
                val.unit[1, 0] = (TComplex)(((TFraction)obj).den);
            }
            else
                if (obj is TDouble)
                {
                    val.unit[0, 0] = (TComplex)(TDouble)obj;
                    val.unit[1, 0] = (TComplex)(TDouble)1;
                }
                else
                    if (obj is TComplex)
                    {
                        val.unit[0, 0] = (TComplex)obj;
                        val.unit[1, 0] = (TComplex)(TDouble)1;
                    }
                    else
                        if ((obj is TMatrix) || (obj is TSystem))
                        {
                            throw new EvaluationException(Errors.ArgumentMustBeScalar);
                        }

            return (TNumber)val;
        }


        public double ToDouble()
        {
            if (obj is TDouble)
            {
                TDouble val = (TDouble)obj;
                return val.ToDouble();
            }
            if (obj is TFraction)
            {
                TFraction val = (TFraction)obj;
                return val.ToDouble();
            }
            if (obj is TInfinity)
            {
                TInfinity val = (TInfinity)obj;
                return val.ToDouble();
            }
            if (obj is TComplex)
            {
                TComplex val = (TComplex)obj;
                return val.ToDouble();
            }
            if (obj is TMatrix)
            {
                TMatrix val = (TMatrix)obj;
                return val.ToDouble();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.ToDouble();
            }
            throw new EvaluationException(Errors.TypeConversionError);
        }

        public EquImage[] ToEI()
        {
            // Reals and matrices are formatted as text with ToString, then converted by
            // String2ArrayOfEquImage; the other kinds build their EquImage arrays themselves.
            if (obj is TDouble)
            {
                String2ArrayOfEquImage Sai = new String2ArrayOfEquImage();
                return Sai.Convert(ToString());
            }
            if (obj is TFraction)
            {
                TFraction val = (TFraction)obj;
                return val.ToEI();
            }
            if (obj is TInfinity)
            {
                TInfinity val = (TInfinity)obj;
                return val.ToEI();
            }
            if (obj is TComplex)
            {
                TComplex val = (TComplex)obj;
                return val.ToEI();
            }
            if (obj is TMatrix)
            {
                TMatrix val = (TMatrix)obj;
                return new String2ArrayOfEquImage().Convert(val.ToString());
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.ToEI();
            }
            throw new EvaluationException(Errors.TypeConversionError);
        }

        public override string ToString()
        {
            if (obj is TDouble)
            {
                TDouble val = (TDouble)obj;
                // A real is formatted through a TFraction made from its double, so its text comes
                // from the fraction formatter.
                TFraction val1 = new TFraction(val.D);
                return val1.ToString();
            }
            if (obj is TFraction)
            {
                TFraction val = (TFraction)obj;
                return val.ToString();
            }
            if (obj is TInfinity)
            {
                TInfinity val = (TInfinity)obj;
                return val.ToString();
            }
            if (obj is TComplex)
            {
                TComplex val = (TComplex)obj;
                return val.ToString();
            }
            if (obj is TMatrix)
            {
                TMatrix val = (TMatrix)obj;
                return val.ToString();
            }
            if (obj is TSystem)
            {
                TSystem val = (TSystem)obj;
                return val.ToString();
            }
            throw new EvaluationException(Errors.TypeConversionError);
        }
    }
} 
