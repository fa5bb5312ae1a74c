/*
 * Holds a two-dimensional TNumber array and implements the matrix side of the calculator:
 * arithmetic with scalars, matrices and TSystem values, integer powers, norms, sorting, selection,
 * stacking, linear algebra, spline interpolation, a magnitude FFT and polynomial roots. Add, Sub,
 * Mul, Div and Pow dispatch on the operand's runtime type, promote scalars to TComplex and then
 * call the static operators. Determinant, Rank, VMinor, Minor and Cofactor all go through Reduce,
 * which resets and then writes the shared fields pivotProduct, detValue and rankValue, so callers
 * read those fields right after the call. Inversion runs rmatrixlu and then rmatrixluinverse on a
 * TComplex copy. Each interpolation method builds a packed coefficient array that
 * splineinterpolation then evaluates.
 */
using System;
using System.Collections;

using TalviMex.Manager;

namespace TalviMex.Math.Numeric {
    /// <summary>
    /// Represents scalars, vectors and matrices These commands permit different kind of operations between matrices and automatically check the type of operands.
    /// </summary>
    public partial class TMatrix : BaseEntry {
        public const int lunb = 8;
        /// <summary>
        /// Used only by eigenpolyroots, where an entry counts as negligible once it is no larger
        /// than 100 * MachineEpsilon times the size of its neighbouring entries; for neighbours
        /// summing to 1 that threshold is 5e-14.
        /// </summary>
        public const double MachineEpsilon = 5e-16;

        /// <summary>
        /// Running product of the factors Reduce's elimination applies to rows: EliminateRow
        /// multiplies in each pivot it scales a row by, and a row swap multiplies in -1. The final
        /// determinant is divided by this product to undo those factors.
        /// </summary>
        private TComplex pivotProduct = (TComplex)1d;
        /// <summary>
        /// Result slot of Reduce. Determinant, Minor and Cofactor call Reduce and then read this
        /// field, so its value only means something right after such a call on the same instance.
        /// </summary>
        private TComplex detValue = (TComplex)1d;
        /// <summary>
        /// Set by the branch of Reduce that Rank uses; every call to Reduce resets it to 1 at the
        /// start.
        /// </summary>
        private int rankValue = 1;

        /// <summary>
        /// Creates a new <see cref="TMatrix">TMatrix</see> object.
        /// </summary>
        /// <param name="unit">Bidimensional array of numerical elements.</param>
        public TMatrix(TNumber[,] unit) {
            // Stores the caller's array reference itself, so writes through the indexer or through
            // unit change that array, and two matrices built from one array share their cells.
            this.unit = unit;
        }

        /// <summary>
        /// Returns or sets a matrix element at a specified position.
        /// </summary>
        /// <param name="row">Row index.</param>
        /// <param name="col">Column index.</param>
        public TNumber this[int row, int col] {
            // Zero-based, unlike Row, Col and Element, which take 1-based positions; an index out
            // of range raises the array's own IndexOutOfRangeException.
            get { return this.unit[row, col]; }
            set { this.unit[row, col] = value; }
        }

        /// <summary>
        /// Bidimensional array of numerical elements.
        /// </summary>
        public TNumber[,] unit;

        /// <summary>
        /// Simple cast from double to TMatrix.
        /// </summary>
        public static implicit operator TMatrix(double value) {
            // Each scalar cast below hands its value to the TMatrix constructor overload for that
            // same type.
            return new TMatrix(value);
        }

        /// <summary>
        /// Simple cast from TDouble to TMatrix.
        /// </summary>
        public static implicit operator TMatrix(TDouble value) {
            return new TMatrix(value);
        }

        /// <summary>
        /// Simple cast from TFraction to TMatrix.
        /// </summary>
        public static implicit operator TMatrix(TFraction value) {
            return new TMatrix(value);
        }

        /// <summary>
        /// Simple cast from TInfinity to TMatrix.
        /// </summary>
        public static implicit operator TMatrix(TInfinity value) {
            return new TMatrix(value);
        }

        /// <summary>
        /// Simple cast from TComplex to TMatrix.
        /// </summary>
        public static implicit operator TMatrix(TComplex value) {
            return new TMatrix(value);
        }

        /// <summary>
        /// Simple cast from TNumber to TMatrix.
        /// </summary>
        public static implicit operator TMatrix(TNumber value) {
            // Unwraps the value held in obj by its runtime type and reuses the matching cast
            // above; a TMatrix inside is returned as that same instance, and any other type throws
            // UnsupportedType.
            if (value.obj is TDouble) {
                return (TDouble)value.obj;
            } else if (value.obj is TFraction) {
                return (TFraction)value.obj;
            } else if (value.obj is TInfinity) {
                return (TInfinity)value.obj;
            } else if (value.obj is TComplex) {
                return (TComplex)value.obj;
            } else if (value.obj is TMatrix) {
                return (TMatrix)value.obj;
            }
            throw new EvaluationException(Errors.UnsupportedType);
        }


        /// <summary>
        /// Returns the result of an operation passed as <see cref="BaseEntry"/> parameter.
        /// </summary>
        /// <param name="value">Object that implements interface <see cref="BaseEntry"/>.</param>
        /// <returns>The result of an operation passed as <see cref="BaseEntry"/> parameter.</returns>
        public override BaseEntry Add(BaseEntry value) {
            // Scalars are promoted to TComplex and added element-wise. Other types get
            // value.Add(this), with the operands swapped.
            if (value is TDouble) {
                // A TDouble is first cast to TComplex so that operator +(TMatrix, TComplex)
                // applies; that operator returns a TNumber, and its obj is what goes back as the
                // BaseEntry.
                return (this + (TComplex)(TDouble)value).obj;
            } else if (value is TFraction) {
                return (this + (TComplex)(TFraction)value).obj;
            } else if (value is TInfinity) {
                return (this + (TComplex)(TInfinity)value).obj;
            } else if (value is TComplex) {
                return (this + (TComplex)value).obj;
            } else if (value is TMatrix) {
                // Matrix plus matrix needs identical row and column counts; otherwise operator +
                // throws ComplexMatrixSum.
                return (this + (TMatrix)value).obj;
            } else {
                return value.Add(this);
            }
        }


        /// <summary>
        /// Returns the result of an operation passed as <see cref="BaseEntry"/> parameter.
        /// </summary>
        /// <param name="value">Object that implements interface <see cref="BaseEntry"/>.</param>
        /// <returns>The result of an operation passed as <see cref="BaseEntry"/> parameter.</returns>
        public override BaseEntry Sub(BaseEntry value) {
            // Same type dispatch as Add, but a scalar on the right is subtracted from every
            // element, a TSystem operand turns this matrix into a TSystem first, and unknown types
            // go to base.Sub instead of swapping the operands.
            if (value is TDouble) {
                return (this - (TComplex)(TDouble)value).obj;
            } else if (value is TFraction) {
                return (this - (TComplex)(TFraction)value).obj;
            } else if (value is TInfinity) {
                return (this - (TComplex)(TInfinity)value).obj;
            } else if (value is TComplex) {
                return (this - (TComplex)value).obj;
            } else if (value is TMatrix) {
                return (this - (TMatrix)value).obj;
            } else if (value is TSystem) {
                return (new TSystem(this) - (TSystem)value).obj;
            }
            return base.Sub(value);
        }


        /// <summary>
        /// Returns the result of an operation passed as <see cref="BaseEntry"/> parameter.
        /// </summary>
        /// <param name="value">Object that implements interface <see cref="BaseEntry"/>.</param>
        /// <returns>The result of an operation passed as <see cref="BaseEntry"/> parameter.</returns>
        public override BaseEntry Mul(BaseEntry value) {
            // A scalar scales every element. Matrix times matrix becomes either a dot product or a
            // full product, as decided in operator *(TMatrix, TMatrix). TSystem operands are
            // handled by wrapping this matrix in a TSystem.
            if (value is TDouble) {
                return (this * (TComplex)(TDouble)value).obj;
            } else if (value is TFraction) {
                return (this * (TComplex)(TFraction)value).obj;
            } else if (value is TInfinity) {
                return (this * (TComplex)(TInfinity)value).obj;
            } else if (value is TComplex) {
                return (this * (TComplex)value).obj;
            } else if (value is TMatrix) {
                return (this * (TMatrix)value).obj;
            } else if (value is TSystem) {
                return (new TSystem(this) * (TSystem)value).obj;
            }
            return base.Mul(value);
        }


        /// <summary>
        /// Returns the result of an operation passed as <see cref="BaseEntry"/> parameter.
        /// </summary>
        /// <param name="value">Object that implements interface <see cref="BaseEntry"/>.</param>
        /// <returns>The result of an operation passed as <see cref="BaseEntry"/> parameter.</returns>
        public override BaseEntry Div(BaseEntry value) {
            // Dividing by a scalar divides each element; dividing by a matrix multiplies by its
            // inverse, so that divisor must be square and invertible.
            if (value is TDouble) {
                return (this / (TComplex)(TDouble)value).obj;
            } else if (value is TFraction) {
                return (this / (TComplex)(TFraction)value).obj;
            } else if (value is TInfinity) {
                return (this / (TComplex)(TInfinity)value).obj;
            } else if (value is TComplex) {
                return (this / (TComplex)value).obj;
            } else if (value is TMatrix) {
                return (this / (TMatrix)value).obj;
            } else if (value is TSystem) {
                return (new TSystem(this) / (TSystem)value).obj;
            }
            return base.Div(value);
        }

        /// <summary>
        ///  Returns the result of an operation passed as BaseEntry parameter.
        /// </summary>
        /// <param name="value">Object that implements interface BaseEntry.</param>
        /// <returns>Returns the result of an operation passed as BaseEntry parameter.</returns>
        public override BaseEntry Pow(BaseEntry value) {
            // Every branch wraps the operand as a TNumber and calls Power. Power only proceeds
            // when the wrapped object is a TDouble with an integral value, and throws IntegerOnly
            // otherwise. A TSystem exponent instead raises a TSystem built from this matrix.
            if (value is TDouble) {
                return this.Power((TNumber)(TDouble)value).obj;
            } else if (value is TFraction) {
                return this.Power((TNumber)(TFraction)value).obj;
            } else if (value is TInfinity) {
                return this.Power((TNumber)(TInfinity)value).obj;
            } else if (value is TComplex) {
                return this.Power((TNumber)(TComplex)value).obj;
            } else if (value is TMatrix) {
                return this.Power((TNumber)(TMatrix)value).obj;
            } else if (value is TSystem) {
                return new TSystem(this).Power((TSystem)value).obj;
            }
            return base.Pow(value);
        }

        public static TNumber operator +(TMatrix c1, TMatrix c2) {
            // The result array is sized from the larger dimensions before the shape check, but it
            // is only filled when both shapes match, and then its size equals either operand's.
            // Example: 2x3 plus 2x3 gives 2x3, while 2x3 plus 3x2 throws ComplexMatrixSum.
            TMatrix a = new TMatrix(new TNumber[System.Math.Max(c1.unit.GetLength(0), c2.unit.GetLength(0)), System.Math.Max(c1.unit.GetLength(1), c2.unit.GetLength(1))]);
            if (c1.unit.GetLength(0) == c2.unit.GetLength(0) && c1.unit.GetLength(1) == c2.unit.GetLength(1)) {
                for (int col = 0; col < a.unit.GetLength(1); col++) {
                    for (int row = 0; row < a.unit.GetLength(0); row++) {
                        // Cells are independent, so the column-major traversal order does not
                        // affect the result.
                        a.unit[row, col] = c1.unit[row, col] + c2.unit[row, col];
                    }
                }
            } else {
                throw new TalviMex.Manager.EvaluationException(Errors.ComplexMatrixSum);
            }
            return (TNumber)a;
        }

        public static TNumber operator +(TMatrix c1, TComplex c2) {
            // The scalar is added to every element, and the result keeps this matrix's shape.
            TMatrix a = new TMatrix(new TNumber[c1.unit.GetLength(0), c1.unit.GetLength(1)]);
            for (int col = 0; col < a.unit.GetLength(1); col++) {
                for (int row = 0; row < a.unit.GetLength(0); row++) {
                    a.unit[row, col] = c1.unit[row, col] + (TNumber)c2;
                }
            }
            return (TNumber)a;
        }

        public static TNumber operator +(TComplex c1, TMatrix c2) {
            TMatrix a = new TMatrix(new TNumber[c2.unit.GetLength(0), c2.unit.GetLength(1)]);
            for (int col = 0; col < a.unit.GetLength(1); col++) {
                for (int row = 0; row < a.unit.GetLength(0); row++) {
                    // The scalar stays on the left of each element addition, keeping the operand
                    // order the caller wrote.
                    a.unit[row, col] = (TNumber)c1 + c2.unit[row, col];
                }
            }

            return (TNumber)a;
        }

        public static TNumber operator -(TMatrix c1, TMatrix c2) {
            TMatrix a = new TMatrix(new TNumber[System.Math.Max(c1.unit.GetLength(0), c2.unit.GetLength(0)), System.Math.Max(c1.unit.GetLength(1), c2.unit.GetLength(1))]);
            // Same shape rule as addition, and a mismatch reports the same ComplexMatrixSum code.
            if (c1.unit.GetLength(0) == c2.unit.GetLength(0) && c1.unit.GetLength(1) == c2.unit.GetLength(1)) {
                for (int col = 0; col < a.unit.GetLength(1); col++) {
                    for (int row = 0; row < a.unit.GetLength(0); row++) {
                        a.unit[row, col] = c1.unit[row, col] - c2.unit[row, col];
                    }
                }
            } else {
                throw new TalviMex.Manager.EvaluationException(Errors.ComplexMatrixSum);
            }
            return (TNumber)a;
        }

        /// <summary>
        /// Subtracts the scalar from every element: [5, 7] - 2 gives [3, 5].
        /// </summary>
        public static TNumber operator -(TMatrix c1, TComplex c2) {
            TMatrix a = new TMatrix(new TNumber[c1.unit.GetLength(0), c1.unit.GetLength(1)]);
            for (int col = 0; col < a.unit.GetLength(1); col++) {
                for (int row = 0; row < a.unit.GetLength(0); row++) {
                    a.unit[row, col] = c1.unit[row, col] - (TNumber)c2;
                }
            }
            return (TNumber)a;
        }

        public static TNumber operator -(TComplex c1, TMatrix c2) {
            TMatrix a = new TMatrix(new TNumber[c2.unit.GetLength(0), c2.unit.GetLength(1)]);
            for (int col = 0; col < a.unit.GetLength(1); col++) {
                for (int row = 0; row < a.unit.GetLength(0); row++) {
                    // Here each element is subtracted from the scalar: 5 - [1, 2] gives [4, 3].
                    a.unit[row, col] = (TNumber)c1 - c2.unit[row, col];
                }
            }
            return (TNumber)a;
        }

        public static TNumber operator *(TMatrix c1, TMatrix c2) {
            TMatrix a = new TMatrix(new TNumber[System.Math.Max(c1.unit.GetLength(0), c2.unit.GetLength(0)), System.Math.Max(c1.unit.GetLength(1), c2.unit.GetLength(1))]);
            // Two single-column operands with the same row count are treated as vectors and give a
            // scalar, the sum of element products, accumulated in a TComplex that starts at zero.
            // Example: [1,2,3] and [4,5,6] give 4 + 10 + 18 = 32. This test runs before the
            // general rule, so an n-by-1 times n-by-1 product succeeds even though the inner sizes
            // 1 and n differ.
            if (c2.unit.GetLength(1) == 1 && c1.unit.GetLength(1) == 1 && c2.unit.GetLength(0) == c1.unit.GetLength(0)) {
                TComplex c = new TComplex(0, 0);
                for (int row = 0; row < a.unit.GetLength(0); row++) {
                    c = (TComplex)((TNumber)c + c1.unit[row, 0] * c2.unit[row, 0]);
                }
                return new TNumber(c);
            } else if (c1.unit.GetLength(1) == c2.unit.GetLength(0)) {
                // General product: the result is c1's rows by c2's columns and replaces the
                // provisional array. Example: 2x3 times 3x4 gives 2x4, each cell a sum of three
                // products. Any other pair of shapes throws ComplexMatrixMultiplication.
                a = new TMatrix(new TNumber[c1.unit.GetLength(0), c2.unit.GetLength(1)]);
                for (int col = 0; col < a.unit.GetLength(1); col++) {
                    for (int row = 0; row < a.unit.GetLength(0); row++) {
                        // Each cell starts from a complex zero so that the sum below has a TNumber
                        // to accumulate into.
                        a.unit[row, col] = (TNumber)new TComplex(0, 0);
                        for (int i1 = 0; i1 < c1.unit.GetLength(1); i1++) {
                            a.unit[row, col] = a.unit[row, col] + (c1.unit[row, i1] * c2.unit[i1, col]);
                        }
                    }
                }
            } else {
                throw new TalviMex.Manager.EvaluationException(Errors.ComplexMatrixMultiplication);
            }
            return (TNumber)a;
        }

        public static TNumber operator *(TMatrix c1, TComplex c2) {
            // Every element is multiplied by the scalar, and the shape is kept.
            TMatrix a = new TMatrix(new TNumber[c1.unit.GetLength(0), c1.unit.GetLength(1)]);
            for (int col = 0; col < a.unit.GetLength(1); col++) {
                for (int row = 0; row < a.unit.GetLength(0); row++) {
                    a.unit[row, col] = c1.unit[row, col] * (TNumber)c2;
                }
            }
            return (TNumber)a;
        }

        public static TNumber operator *(TComplex c1, TMatrix c2) {
            TMatrix a = new TMatrix(new TNumber[c2.unit.GetLength(0), c2.unit.GetLength(1)]);
            for (int col = 0; col < a.unit.GetLength(1); col++) {
                for (int row = 0; row < a.unit.GetLength(0); row++) {
                    // The scalar stays on the left of each element product.
                    a.unit[row, col] = (TNumber)c1 * c2.unit[row, col];
                }
            }
            return (TNumber)a;
        }

        public static TNumber operator /(TMatrix c1, TMatrix c2) {
            // A / B is computed as A times the inverse of B. Only B's squareness is checked here;
            // the product itself goes through TNumber's multiplication with both operands wrapped.
            if (c2.unit.GetLength(0) != c2.unit.GetLength(1)) {
                throw new TalviMex.Manager.EvaluationException(Errors.SquaredMatrixRequired);
            }
            // GetInverse throws DeterminentOf0 when B is singular, so that error can surface from
            // this operator.
            return (TNumber)c1 * (TNumber)c2.GetInverse();
        }

        public static TNumber operator /(TMatrix c1, TComplex c2) {
            TMatrix a = new TMatrix(new TNumber[c1.unit.GetLength(0), c1.unit.GetLength(1)]);
            for (int col = 0; col < a.unit.GetLength(1); col++) {
                for (int row = 0; row < a.unit.GetLength(0); row++) {
                    // Element-wise division by the scalar; the shape is kept.
                    a.unit[row, col] = c1.unit[row, col] / (TNumber)c2;
                }
            }
            return (TNumber)a;
        }

        public static TNumber operator /(TComplex c1, TMatrix c2) {
            // A scalar divided by a matrix is the scalar times the matrix's inverse, so the matrix
            // must be square and invertible: 2 / [[2,0],[0,4]] gives [[1,0],[0,0.5]].
            if (c2.unit.GetLength(0) != c2.unit.GetLength(1)) {
                throw new TalviMex.Manager.EvaluationException(Errors.SquaredMatrixRequired);
            }
            return (TNumber)c1 * (TNumber)c2.GetInverse();
        }

        public static bool operator ==(TMatrix c1, TMatrix c2) {
            // The operands are cast to object so that the null tests compare references instead of
            // re-entering this operator: two nulls are equal, and exactly one null is unequal.
            if (((object)c1 == null) || (object)c2 == null) {
                return ((object)c1 == null) && ((object)c2 == null);
            }
            // Matrices of different shapes are unequal before any element is read.
            if (c1.unit.GetLength(0) != c2.unit.GetLength(0) || c1.unit.GetLength(1) != c2.unit.GetLength(1)) {
                return false;
            }
            for (int col = 0; col < c1.unit.GetLength(1); col++) {
                for (int row = 0; row < c1.unit.GetLength(0); row++) {
                    // Elements are compared with TNumber's != operator, and the first differing
                    // cell ends the scan.
                    if (c1.unit[row, col] != c2.unit[row, col]) {
                        return false;
                    }
                }
            }
            return true;
        }

        public static bool operator !=(TMatrix c1, TMatrix c2) {
            return !(c1 == c2);
        }

        /// <summary>
        /// Equals and GetHashCode defer to BaseEntry and do not use the element-wise comparison of
        /// ==.
        /// </summary>
        public override bool Equals(object obj) {
            return base.Equals(obj);
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        /// <summary>
        /// In a scalar power operation a square matrix is raised to an intenger value. The matrix columns and rows must be of same length. 
        /// </summary>
        /// <param name="value">Value passed as parameter.</param>
        /// <returns>Result of an operation passed as BaseEntry parameter.</returns>
        public TNumber Power(TNumber value) {
            // Only a TDouble exponent is accepted, and it must equal its own rounded value: 3
            // passes, while 2.5 throws IntegerOnly, as does any non-TDouble exponent at the end of
            // the method.
            if (value.obj is TDouble) {
                double intEsp = value.obj.ToDouble();
                if (intEsp != System.Math.Round(intEsp)) {
                    throw new TalviMex.Manager.EvaluationException(Errors.IntegerOnly);
                }
                // a starts out sharing this matrix's array. The negative and zero branches give a
                // a new array, and the positive case only reads it, because each product below
                // builds a new matrix, so this matrix is not modified.
                TMatrix a = new TMatrix(this.unit);
                if (intEsp < 0) {
                    // A negative exponent raises the inverse to the absolute value, so the matrix
                    // must be square and invertible.
                    a.unit = new TMatrix(this.unit).GetInverse().unit;
                } else if (intEsp == 0) {
                    // Exponent 0 yields ones on the main diagonal and zeros elsewhere, sized like
                    // this matrix; the loop below then runs no times because Abs(0) is 0.
                    a.unit = new TNumber[this.unit.GetLength(0), this.unit.GetLength(1)];
                    for (int col = 0; col < this.unit.GetLength(1); col++) {
                        for (int row = 0; row < this.unit.GetLength(0); row++) {
                            if (col == row) {
                                a.unit[row, col] = (TNumber)1d;
                            } else {
                                a.unit[row, col] = (TNumber)0d;
                            }
                        }
                    }
                }
                // num starts as the base and is multiplied by it |n| - 1 more times. Example: n =
                // 3 gives A, then A*A, then A*A*A; n = -2 gives inv(A) times inv(A); n = 1 returns
                // the base unchanged.
                TNumber num = (TNumber)new TMatrix(a.unit);
                for (int i = 1; i < System.Math.Abs(intEsp); i++) {
                    // Each step goes through TNumber's multiplication, with a as the right
                    // operand.
                    num = num * (TNumber)a;
                }
                return num;
            }
            throw new TalviMex.Manager.EvaluationException(Errors.IntegerOnly);
        }

        /// <summary>
        /// Magnitude spectrum without negative frequencies, dIn is a single array.
        /// </summary>
        public TMatrix FFT(double[] dIn, int nn, int beginData) {
            // Returns a column of nn/2 magnitudes and neither reads nor changes this matrix. nn
            // samples are taken from dIn starting at beginData. The bit-reversal and
            // stage-doubling below treat nn as a power of two.
            int i, j, n, m, mMax, istep;
            double tempr, tempi, wr, wpr, wpi, wi, theta;
            int isign = -1;
            // data is a 1-based interleaved complex array: data[1] and data[2] hold the real and
            // imaginary parts of point 0, data[3] and data[4] those of point 1, and so on. data[0]
            // is not used, which is why there is one slot more than 2 * nn.
            double[] data = new double[2 * nn + 1];
            //Befüllung mit Source-Daten und Nullen
            j = 0;
            // Each sample becomes a real part with a zero imaginary part. Positions past the end
            // of dIn are padded with zeros, so nn may exceed the number of samples available.
            for (i = beginData; i < beginData + nn; i++) {
                if (i < dIn.Length) {
                    data[j * 2] = 0;
                    data[j * 2 + 1] = dIn[i];
                } else {
                    data[j * 2] = 0;
                    data[j * 2 + 1] = 0;
                }
                j = j + 1;
            }

            // Bit-reversal reordering: i walks the points by their real-part index, and j is i's
            // bit-reversed counterpart. Each pair is swapped once, because the swap only happens
            // while j > i. Example with nn = 4 (n = 8): point 1 (index 3) and point 2 (index 5)
            // trade places, and points 0 and 3 stay.
            n = nn << 1;
            j = 1;
            for (i = 1; i < n; i += 2) {
                if (j > i) {
                    tempr = data[i];
                    data[i] = data[j];
                    data[j] = tempr;
                    tempr = data[i + 1];
                    data[i + 1] = data[j + 1];
                    data[j + 1] = tempr;
                }
                // Adds one to j in reversed bit order: set bits are cleared from the top down
                // until a clear bit is found, and then that bit is set.
                m = n >> 1;
                while (m >= 2 && j > m) {
                    j -= m;
                    m >>= 1;
                }
                j += m;
            }
            // Butterfly stages: mMax is the span, in array slots, of the sub-transforms already
            // combined, and it doubles from 2 until it reaches n.
            mMax = 2;
            while (n > mMax) {
                istep = 2 * mMax;
                // isign = -1 makes theta negative, which gives the forward transform's twiddle
                // factors e^(-2*pi*i*k/N).
                theta = 2.0 * System.Math.PI / (isign * mMax);
                // wpr is cos(theta) - 1 written as -2 sin^2(theta/2), and wpi is sin(theta). The
                // updates at the end of the m loop rotate (wr, wi) by theta using these
                // increments, which avoids subtracting 1 from a cosine near 1.
                wpr = -2.0 * System.Math.Pow(System.Math.Sin(0.5 * theta), 2.0);
                wpi = System.Math.Sin(theta);
                wr = 1.0;
                wi = 0.0;
                for (m = 1; m < mMax; m += 2) {
                    for (i = m; i < n; i += istep) {
                        j = i + mMax;
                        // Butterfly: the partner point at j is multiplied by the twiddle factor
                        // (wr, wi), and the pair becomes (i + w*j, i - w*j).
                        tempr = wr * data[j] - wi * data[j + 1];
                        tempi = wr * data[j + 1] + wi * data[j];
                        data[j] = data[i] - tempr;
                        data[j + 1] = data[i + 1] - tempi;
                        data[i] += tempr;
                        data[i + 1] += tempi;
                    }
                    theta = wr;
                    wr = wr * wpr - wi * wpi + wr;
                    wi = wi * wpr + theta * wpi + wi;
                }
                //mMax hat sich auf den aktuellen wert verdoppelt-> i.e. 2->4
                mMax = istep;
            }
            //Rueckgabe
            TNumber[,] erg = new TNumber[nn / 2, 1];
            // Only the first nn/2 bins are returned; bin k's magnitude is sqrt(re^2 + im^2), read
            // from data[2k+1] and data[2k+2]. Example: nn = 8 gives a 4-by-1 column for bins 0 to
            // 3.
            for (i = 0; i < nn / 2; i++) {
                erg[i, 0] = (TNumber)System.Math.Sqrt(data[i * 2 + 1] * data[i * 2 + 1] + data[i * 2 + 2] * data[i * 2 + 2]);
            }
            return new TMatrix(erg);
        }

        /// <summary>
        /// Rows Reversal.
        /// </summary>
        public TMatrix Reverse() {
            // Row i of the result is row rows-1-i of this matrix, with columns unchanged; for
            // three rows, 0, 1, 2 become 2, 1, 0. The result has its own array, and its cells are
            // assigned from this matrix.
            int rows = this.unit.GetLength(0);
            int cols = this.unit.GetLength(1);
            TNumber[,] res = new TNumber[rows, cols];
            int row = 0;
            int row2 = rows - 1;
            while (row < rows) {
                for (int col = 0; col < cols; col++) {
                    res[row2, col] = this.unit[row, col];
                }
                row++;
                row2--;
            }
            return new TMatrix(res);
        }

        public TMatrix Sort() {
            // Only a single-column matrix is accepted. A copy is sorted by
            // BufferCursor.SortElements in vector mode, so this matrix keeps its order.
            if (this.unit.GetLength(1) != 1) {
                throw new TalviMex.Manager.EvaluationException(Errors.WrongVector);
            }
            TNumber[,] arr = this.CopyUnit();
            BufferCursor.SortElements(ref arr, BufferCursor.Source.vector, 0);
            return new TMatrix(arr);
        }

        /// <summary>
        /// Row Sort.
        /// </summary>
        /// <param name="index">Selected index.</param> 
        public TMatrix RSort(int index) {
            // index is zero-based and must name an existing row, otherwise InvalidArgsNumber is
            // thrown. The sort itself runs on a copy, through SortElements in row mode with that
            // index.
            if (index < 0 || index >= this.unit.GetLength(0)) {
                throw new TalviMex.Manager.EvaluationException(Errors.InvalidArgsNumber);
            }
            TNumber[,] arr = this.CopyUnit();
            BufferCursor.SortElements(ref arr, BufferCursor.Source.row, index);
            return new TMatrix(arr);
        }

        /// <summary>
        /// Columns Sort.
        /// </summary>
        /// <param name="index">Selected index.</param>
        public TMatrix CSort(int index) {
            // Same as RSort, but the zero-based index is checked against the column count and
            // SortElements runs in column mode.
            if (index < 0 || index >= this.unit.GetLength(1)) {
                throw new TalviMex.Manager.EvaluationException(Errors.InvalidArgsNumber);
            }
            TNumber[,] arr = this.CopyUnit();
            BufferCursor.SortElements(ref arr, BufferCursor.Source.col, index);
            return new TMatrix(arr);
        }

        /// <summary>
        /// Largest row sum of absolute values. Example: [[1,-2],[3,4]] has row sums 3 and 7, giving
        /// 7. A matrix with no rows gives 0.
        /// </summary>
        public TNumber NormI() {
            TNumber res = (TNumber)0;
            for (int row = 0; row < this.unit.GetLength(0); row++) {
                TNumber a = (TNumber)0;
                for (int col = 0; col < this.unit.GetLength(1); col++) {
                    a = a + (TNumber)this.unit[row, col].Abs(); ;
                }
                if (a > res) {
                    res = a;
                }
            }
            return res;
        }

        /// <summary>
        /// Largest column sum of absolute values; for [[1,-2],[3,4]] the column sums are 4 and 6,
        /// giving 6.
        /// </summary>
        public TNumber Norm1() {
            TNumber res = (TNumber)0;
            for (int col = 0; col < this.unit.GetLength(1); col++) {
                TNumber a = (TNumber)0;
                for (int row = 0; row < this.unit.GetLength(0); row++) {
                    a = a + (TNumber)this.unit[row, col].Abs();
                }
                if (a > res) {
                    res = a;
                }
            }
            return res;
        }

        /// <summary>
        /// Square root of the sum of squared magnitudes; for [[1,-2],[3,4]] that is sqrt(1 + 4 + 9
        /// + 16) = sqrt(30), about 5.477.
        /// </summary>
        public TNumber NormE() {
            TNumber res = (TNumber)0;
            for (int row = 0; row < this.unit.GetLength(0); row++) {
                for (int col = 0; col < this.unit.GetLength(1); col++) {
                    res = res + (TNumber)this.unit[row, col].Abs().Power((TNumber)2.0);
                }
            }
            return res.Power((TNumber)0.5);
        }

        /// <summary>
        /// Piecewise-linear value at pnt through the points (x[i], y[i]). y must have at least
        /// x.Length entries, and fewer than two points throw with the IntegerOnly code. Neither
        /// input array is reordered, because the builder sorts copies.
        /// </summary>
        public double Linterp(double[] x, double[] y, double pnt) {
            if (x.Length < 2) {
                throw new TalviMex.Manager.EvaluationException(Errors.IntegerOnly);
            }
            double[] coef;
            // The packed coefficient array built here is the layout splineinterpolation reads.
            // Beyond the outer knots, the end segment's line is extended.
            this.buildlinearspline(x, y, x.Length, out coef);
            return this.splineinterpolation(ref coef, pnt);
        }

        /// <summary>
        /// Cubic spline through the points. With three or more points, each end's slope is taken
        /// from the quadratic through the first three or last three points in the order they appear
        /// in x, before the builder sorts them, and those slopes clamp the spline as boundary type
        /// 1.
        /// </summary>
        public double Cinterp(double[] x, double[] y, double pnt) {
            if (x.Length < 2) {
                throw new TalviMex.Manager.EvaluationException(Errors.IntegerOnly);
            }
            double[] coef;
            if (x.Length >= 3) {
                // Example of the end-slope estimate: for (0,0), (1,1), (2,4) the quadratic is x^2,
                // so startSlope is 0; if those same three points formed the far end, endSlope
                // would be 4.
                double startSlope = FirstOrderDiff(x[0], x[0], y[0], x[1], y[1], x[2], y[2]);
                double endSlope = FirstOrderDiff(x[x.Length - 1], x[x.Length - 3], y[y.Length - 3], x[x.Length - 2], y[y.Length - 2], x[x.Length - 1], y[y.Length - 1]);
                this.buildcubicspline(x, y, x.Length, 1, startSlope, 1, endSlope, out coef);
            } else {
                // With exactly two points both boundary types are 0, which buildcubicspline turns
                // into zero second derivatives; the result is the straight line through the two
                // points.
                this.buildcubicspline(x, y, x.Length, 0, 0, 0, 0, out coef);
            }
            return splineinterpolation(ref coef, pnt);
        }

        /// <summary>
        /// Akima spline through the points. It needs at least three points, because the end
        /// derivatives come from quadratics through three points.
        /// </summary>
        public double Ainterp(double[] x, double[] y, double pnt) {
            if (x.Length < 3) {
                throw new TalviMex.Manager.EvaluationException(Errors.IntegerOnly);
            }
            double[] coef;
            this.buildakimaspline(x, y, x.Length, out coef);
            return this.splineinterpolation(ref coef, pnt);
        }

        /// <summary>
        /// Reads the packed layout: c[2] holds n, c[3] to c[n+2] hold the sorted knots, and from
        /// index 3 + n there are four coefficients per interval, in powers of the distance from the
        /// interval's left knot.
        /// </summary>
        public double splineinterpolation(ref double[] c, double x) {
            double r = 0;
            int n = 0;
            int l = 0;
            int r0 = 0;
            int r1 = 0;
            int m = 0;
            n = (int)System.Math.Round(c[2]);
            l = 3;
            r0 = 3 + n - 2;
            r1 = r0 + 1;
            // Binary search for the interval: l starts at the first knot and r1 at the last, and
            // the loop narrows them until they are neighbours, moving r1 down when its knot is >=
            // x. Points left of the first knot fall in interval 0 and points right of the last
            // fall in interval n - 2, so they are extrapolated. Example: knots 0, 1, 2 with x =
            // 1.5 end with l on knot 1, which is interval 1.
            while (l != r1 - 1) {
                m = (l + r1) / 2;
                if (c[m] >= x) {
                    r1 = m;
                } else {
                    l = m;
                }
            }
            // x becomes the offset t from the interval's left knot, and m indexes that interval's
            // four coefficients: for n = 3 and interval 1, m = 3 + 3 + 4 = 10.
            x = x - c[l];
            m = 3 + n + 4 * (l - 3);
            // Horner evaluation of c0 + c1 t + c2 t^2 + c3 t^3.
            r = c[m] + x * (c[m + 1] + x * (c[m + 2] + x * c[m + 3]));
            return r;
        }

        public void buildlinearspline(double[] x, double[] y, int n, out double[] c) {
            int i = 0;
            int m = 0;

            // The arrays are cloned before sorting so that the caller's x and y keep their order.
            x = (double[])x.Clone();
            y = (double[])y.Clone();
            this.SortPoints(ref x, ref y, n);
            // Total length is a 3-slot header, n knots and four coefficients per interval; for n =
            // 3 that is 3 + 3 + 8 = 14. c[0] holds that length, c[1] the value 3 and c[2] the
            // point count n, and splineinterpolation reads only c[2] from the header.
            m = 3 + n + (n - 1) * 4;
            c = new double[m - 1 + 1];
            c[0] = m;
            c[1] = 3;
            c[2] = n;
            for (i = 0; i <= n - 1; i++) {
                c[3 + i] = x[i];
            }
            for (i = 0; i <= n - 2; i++) {
                // Each interval stores y[i] and the secant slope, with zero quadratic and cubic
                // terms. Equal neighbouring x values give a zero denominator, which in double
                // arithmetic yields infinity or NaN instead of an exception.
                c[3 + n + 4 * i] = y[i];
                c[3 + n + 4 * i + 1] = (y[i + 1] - y[i]) / (x[i + 1] - x[i]);
                c[3 + n + 4 * i + 2] = 0;
                c[3 + n + 4 * i + 3] = 0;
            }
        }

        /// <summary>
        /// Finds the first derivative at every knot by solving a tridiagonal system, then hands the
        /// derivatives to buildhermitespline. Row i reads a[i]*dt[i-1] + d[i]*dt[i] + dl[i]*dt[i+1]
        /// = dr[i], so a is the diagonal below, dl the one above and dr the right side. Boundary
        /// type 0 makes the two end derivatives average to the end secant slope, type 1 fixes the
        /// end derivative to the given value, and type 2 fixes the end second derivative.
        /// </summary>
        public void buildcubicspline(double[] x, double[] y, int n, int boundltype, double boundl, int boundrtype, double boundr, out double[] c) {
            double[] a = new double[0];
            double[] d = new double[0];
            double[] dl = new double[0];
            double[] dr = new double[0];
            double[] dt = new double[0];
            int i = 0;

            x = (double[])x.Clone();
            y = (double[])y.Clone();
            a = new double[n - 1 + 1];
            d = new double[n - 1 + 1];
            dl = new double[n - 1 + 1];
            dr = new double[n - 1 + 1];
            // Two points with both ends of type 0 are switched to zero second derivatives at both
            // ends; solving then gives both end derivatives equal to the secant slope, which is a
            // straight segment.
            if (n == 2 & boundltype == 0 & boundrtype == 0) {
                boundltype = 2;
                boundl = 0;
                boundrtype = 2;
                boundr = 0;
            }
            // Sorting happens before the boundary rows are built, so boundl applies at the
            // smallest x and boundr at the largest.
            this.SortPoints(ref x, ref y, n);
            if (boundltype == 0) {
                a[0] = 0;
                d[0] = 1;
                dl[0] = 1;
                dr[0] = 2 * (y[1] - y[0]) / (x[1] - x[0]);
            }
            if (boundltype == 1) {
                a[0] = 0;
                d[0] = 1;
                dl[0] = 0;
                dr[0] = boundl;
            }
            if (boundltype == 2) {
                a[0] = 0;
                d[0] = 2;
                dl[0] = 1;
                dr[0] = 3 * (y[1] - y[0]) / (x[1] - x[0]) - 0.5 * boundl * (x[1] - x[0]);
            }
            // Interior rows: with h0 = x[i]-x[i-1], h1 = x[i+1]-x[i] and secant slopes m0 and m1,
            // the row is h1*dt[i-1] + 2(h0+h1)*dt[i] + h0*dt[i+1] = 3(m0*h1 + m1*h0). This is the
            // condition that the second derivatives of the neighbouring pieces match at knot i.
            for (i = 1; i <= n - 2; i++) {
                a[i] = x[i + 1] - x[i];
                d[i] = 2 * (x[i + 1] - x[i - 1]);
                dl[i] = x[i] - x[i - 1];
                dr[i] = 3 * (y[i] - y[i - 1]) / (x[i] - x[i - 1]) * (x[i + 1] - x[i]) + 3 * (y[i + 1] - y[i]) / (x[i + 1] - x[i]) * (x[i] - x[i - 1]);
            }
            if (boundrtype == 0) {
                a[n - 1] = 1;
                d[n - 1] = 1;
                dl[n - 1] = 0;
                dr[n - 1] = 2 * (y[n - 1] - y[n - 2]) / (x[n - 1] - x[n - 2]);
            }
            if (boundrtype == 1) {
                a[n - 1] = 0;
                d[n - 1] = 1;
                dl[n - 1] = 0;
                dr[n - 1] = boundr;
            }
            if (boundrtype == 2) {
                a[n - 1] = 1;
                d[n - 1] = 2;
                dl[n - 1] = 0;
                dr[n - 1] = 3 * (y[n - 1] - y[n - 2]) / (x[n - 1] - x[n - 2]) + 0.5 * boundr * (x[n - 1] - x[n - 2]);
            }
            // dt is allocated by SolveTridiagonal and comes back holding n derivatives.
            this.SolveTridiagonal(a, d, dl, dr, n, ref dt);
            this.buildhermitespline(x, y, dt, n, out c);
        }

        /// <summary>
        /// Builds the packed layout that splineinterpolation reads, from the values y and first
        /// derivatives d at each knot. d is sorted together with x and y, so each derivative stays
        /// with its point.
        /// </summary>
        public void buildhermitespline(double[] x, double[] y, double[] d, int n, out double[] c) {
            int i = 0;
            int m = 0;
            double h = 0;
            double t = 0;
            double t2 = 0;

            x = (double[])x.Clone();
            y = (double[])y.Clone();
            d = (double[])d.Clone();
            this.SortPoints(ref x, ref y, ref d, n);
            m = 3 + n + (n - 1) * 4;
            c = new double[m - 1 + 1];
            c[0] = m;
            c[1] = 3;
            c[2] = n;
            for (i = 0; i <= n - 1; i++) {
                c[3 + i] = x[i];
            }
            for (i = 0; i <= n - 2; i++) {
                // For an interval of width h, the cubic matches y and d at both ends. Example: y =
                // x^2 on [0,1] has y0 = 0, y1 = 1, d0 = 0, d1 = 2, h = 1, giving coefficients 0,
                // 0, (3 - 0 - 2) = 1 and (-2 + 0 + 2) = 0, which is t^2.
                h = x[i + 1] - x[i];
                t = h * h;
                t2 = h * t;
                c[3 + n + 4 * i] = y[i];
                c[3 + n + 4 * i + 1] = d[i];
                c[3 + n + 4 * i + 2] = (3 * (y[i + 1] - y[i]) - 2 * d[i] * h - d[i + 1] * h) / t;
                c[3 + n + 4 * i + 3] = (2 * (y[i] - y[i + 1]) + d[i] * h + d[i + 1] * h) / t2;
            }
        }

        /// <summary>
        /// Derives each knot's first derivative from nearby secant slopes and then builds a Hermite
        /// spline from them; n must be at least 3.
        /// </summary>
        public void buildakimaspline(double[] x, double[] y, int n, out double[] c) {
            int i = 0;
            double[] d = new double[0];
            double[] wm = new double[0];
            double[] m = new double[0];

            x = (double[])x.Clone();
            y = (double[])y.Clone();
            this.SortPoints(ref x, ref y, n);
            wm = new double[n - 2 + 1];
            m = new double[n - 2 + 1];
            // m[i] is the secant slope of interval i, and wm[i] is the absolute change in slope at
            // knot i; wm[0] stays 0 and is not read.
            for (i = 0; i <= n - 2; i++) {
                m[i] = (y[i + 1] - y[i]) / (x[i + 1] - x[i]);
            }
            for (i = 1; i <= n - 2; i++) {
                wm[i] = System.Math.Abs(m[i] - m[i - 1]);
            }
            d = new double[n - 1 + 1];
            // Derivatives at knots 2 to n-3 weight the two neighbouring slopes by the slope change
            // on the opposite side, so the flatter side dominates. Example: m = 0, 1, 3, 3 gives
            // wm[1] = 1 and wm[3] = 0 at knot 2, so d[2] = (0*1 + 1*3)/(0 + 1) = 3. When both
            // weights are 0, the interval widths weight the slopes instead.
            for (i = 2; i <= n - 3; i++) {
                if (System.Math.Abs(wm[i - 1]) + System.Math.Abs(wm[i + 1]) != 0) {
                    d[i] = (wm[i + 1] * m[i - 1] + wm[i - 1] * m[i]) / (wm[i + 1] + wm[i - 1]);
                } else {
                    d[i] = ((x[i + 1] - x[i]) * m[i - 1] + (x[i] - x[i - 1]) * m[i]) / (x[i + 1] - x[i - 1]);
                }
            }
            // The two knots at each end lack a second neighbour, so their derivatives come from
            // the quadratic through the first three or last three points; with n = 3 or 4, these
            // four assignments set every derivative.
            d[0] = FirstOrderDiff(x[0], x[0], y[0], x[1], y[1], x[2], y[2]);
            d[1] = FirstOrderDiff(x[1], x[0], y[0], x[1], y[1], x[2], y[2]);
            d[n - 2] = FirstOrderDiff(x[n - 2], x[n - 3], y[n - 3], x[n - 2], y[n - 2], x[n - 1], y[n - 1]);
            d[n - 1] = FirstOrderDiff(x[n - 1], x[n - 3], y[n - 3], x[n - 2], y[n - 2], x[n - 1], y[n - 1]);
            this.buildhermitespline(x, y, d, n, out c);
        }

        /// <summary>
        /// Slope at x1 of the parabola through (x0, y0), (x2, y2) and (x3, y3). After shifting x by
        /// x0, the parabola is y0 + d2*t + d3*t^2, and its slope at t is 2*d3*t + d2. Example:
        /// (0,0), (1,1), (2,4) give d3 = (4 - 2)/(4 - 2) = 1 and d2 = 0, so the slope at x1 = 2 is
        /// 4. Equal x values make a denominator zero.
        /// </summary>
        private static double FirstOrderDiff(double x1, double x0, double y0, double x2, double y2, double x3, double y3) {
            double readfirstorderdiff = 0d, d2 = 0d, d3 = 0d;
            x1 = x1 - x0;
            x2 = x2 - x0;
            x3 = x3 - x0;
            d3 = (y3 - y0 - x3 / x2 * (y2 - y0)) / (x3 * x3 - x2 * x3);
            d2 = (y2 - y0 - d3 * x2 * x2) / x2;
            readfirstorderdiff = 2 * d3 * x1 + d2;
            return readfirstorderdiff;
        }

        /// <summary>
        /// Sorts x ascending and moves each y with its x. Strictly ascending input is left alone,
        /// and strictly descending input is reversed in place, so 5, 3, 1 becomes 1, 3, 5. Anything
        /// else, including repeated x values, goes through the heap sort below, which does not keep
        /// the order of equal x values.
        /// </summary>
        private void SortPoints(ref double[] x, ref double[] y, int n) {
            int i = 0, j = 0;
            int k = 0;
            int r1 = 0;
            double repl = 0d;
            bool isascending = false;
            bool isdescending = false;
            isascending = true;
            isdescending = true;
            for (i = 1; i <= n - 1; i++) {
                isascending = isascending & x[i] > x[i - 1];
                isdescending = isdescending & x[i] < x[i - 1];
            }
            if (isascending) {
                return;
            }
            if (isdescending) {
                i = 0;
                while (i <= n - 1) {
                    j = n - 1 - i;
                    if (j <= i) {
                        return;
                    }
                    repl = x[i];
                    x[i] = x[j];
                    x[j] = repl;
                    repl = y[i];
                    y[i] = y[j];
                    y[j] = repl;
                    i = i + 1;
                }
                return;
            }
            if (n == 1) {
                return;
            }
            // Builds a max-heap on x with 1-based positions k and parent k/2: each new element
            // rises while its parent's x is smaller.
            for (i = 2; i <= n; i++) {
                k = i;
                while (k != 1) {
                    r1 = k / 2;
                    if (x[r1 - 1] >= x[k - 1]) {
                        k = 1;
                    } else {
                        repl = x[r1 - 1];
                        x[r1 - 1] = x[k - 1];
                        x[k - 1] = repl;
                        repl = y[r1 - 1];
                        y[r1 - 1] = y[k - 1];
                        y[k - 1] = repl;
                        k = r1;
                    }
                }
            }
            // Each pass swaps the largest x, at position 0, into position i and sifts the new root
            // down within the first i elements, choosing the larger child. Example: 3, 1, 2 is
            // already a heap; pass i = 2 gives 2, 1, 3, and pass i = 1 gives 1, 2, 3.
            i = n - 1;
            do {
                repl = x[i];
                x[i] = x[0];
                x[0] = repl;
                repl = y[i];
                y[i] = y[0];
                y[0] = repl;
                k = 1;
                while (k != 0) {
                    r1 = 2 * k;
                    if (r1 > i) {
                        k = 0;
                    } else {
                        if (r1 < i && x[r1] > x[r1 - 1]) {
                            r1 = r1 + 1;
                        }
                        if (x[k - 1] >= x[r1 - 1]) {
                            k = 0;
                        } else {
                            repl = x[r1 - 1];
                            x[r1 - 1] = x[k - 1];
                            x[k - 1] = repl;
                            repl = y[r1 - 1];
                            y[r1 - 1] = y[k - 1];
                            y[k - 1] = repl;
                            k = r1;
                        }
                    }
                }
                i = i - 1;
            } while (i >= 1);
        }

        /// <summary>
        /// Same algorithm as the two-array overload, moving a third array d along with each x.
        /// </summary>
        private void SortPoints(ref double[] x, ref double[] y, ref double[] d, int n) {
            int i = 0, j = 0;
            int k = 0;
            int r1 = 0;
            double repl = 0d;
            bool isascending = false;
            bool isdescending = false;
            isascending = true;
            isdescending = true;
            for (i = 1; i <= n - 1; i++) {
                isascending = isascending & x[i] > x[i - 1];
                isdescending = isdescending & x[i] < x[i - 1];
            }
            if (isascending) {
                return;
            }
            if (isdescending) {
                for (i = 0; i <= n - 1; i++) {
                    j = n - 1 - i;
                    if (j <= i) {
                        return;
                    }
                    repl = x[i];
                    x[i] = x[j];
                    x[j] = repl;
                    repl = y[i];
                    y[i] = y[j];
                    y[j] = repl;
                    repl = d[i];
                    d[i] = d[j];
                    d[j] = repl;
                }
                return;
            }
            if (n == 1) {
                return;
            }
            for (i = 2; i <= n; i++) {
                k = i;
                while (k != 1) {
                    r1 = k / 2;
                    if (x[r1 - 1] >= x[k - 1]) {
                        k = 1;
                    } else {
                        repl = x[r1 - 1];
                        x[r1 - 1] = x[k - 1];
                        x[k - 1] = repl;
                        repl = y[r1 - 1];
                        y[r1 - 1] = y[k - 1];
                        y[k - 1] = repl;
                        repl = d[r1 - 1];
                        d[r1 - 1] = d[k - 1];
                        d[k - 1] = repl;
                        k = r1;
                    }
                }
            }
            i = n - 1;
            do {
                repl = x[i];
                x[i] = x[0];
                x[0] = repl;
                repl = y[i];
                y[i] = y[0];
                y[0] = repl;
                repl = d[i];
                d[i] = d[0];
                d[0] = repl;
                k = 1;
                while (k != 0) {
                    r1 = 2 * k;
                    if (r1 > i) {
                        k = 0;
                    } else {
                        if (r1 < i && x[r1] > x[r1 - 1]) {
                            r1 = r1 + 1;
                        }
                        if (x[k - 1] >= x[r1 - 1]) {
                            k = 0;
                        } else {
                            repl = x[r1 - 1];
                            x[r1 - 1] = x[k - 1];
                            x[k - 1] = repl;
                            repl = y[r1 - 1];
                            y[r1 - 1] = y[k - 1];
                            y[k - 1] = repl;
                            repl = d[r1 - 1];
                            d[r1 - 1] = d[k - 1];
                            d[k - 1] = repl;
                            k = r1;
                        }
                    }
                }
                i = i - 1;
            } while (i >= 1);
        }

        /// <summary>
        /// Solves the tridiagonal system by forward elimination and back substitution without
        /// pivoting, working on clones so the caller's coefficient arrays are kept. a[0] and
        /// dl[n-1] lie outside the matrix and are zeroed. Example: 2x0 + x1 = 3 and x0 + 2x1 = 3
        /// give t = 0.5, d1 = 1.5 and dr1 = 1.5, so x1 = 1 and x0 = 1. A zero d entry yields
        /// infinity or NaN in double arithmetic rather than an exception.
        /// </summary>
        private void SolveTridiagonal(double[] a, double[] d, double[] dl, double[] dr, int n, ref double[] x) {
            int i = 0;
            double t = 0;
            a = (double[])a.Clone();
            d = (double[])d.Clone();
            dl = (double[])dl.Clone();
            dr = (double[])dr.Clone();
            x = new double[n - 1 + 1];
            a[0] = 0;
            dl[n - 1] = 0;
            for (i = 1; i <= n - 1; i++) {
                t = a[i] / d[i - 1];
                d[i] = d[i] - t * dl[i - 1];
                dr[i] = dr[i] - t * dr[i - 1];
            }
            x[n - 1] = dr[n - 1] / d[n - 1];
            for (i = n - 2; i >= 0; i--) {
                x[i] = (dr[i] - dl[i] * x[i + 1]) / d[i];
            }
        }

        private TNumber[,] CopyUnit() {
            // Copies the cells into a new array of the same shape, so the sorting methods can
            // rearrange the copy without changing this matrix's order.
            TNumber[,] res = new TNumber[this.unit.GetLength(0), this.unit.GetLength(1)];
            for (int i = 0; i < this.unit.GetLength(0); i++) {
                for (int j = 0; j < this.unit.GetLength(1); j++) {
                    res[i, j] = this.unit[i, j];
                }
            }
            return res;
        }

        /// <summary>
        /// Performs matrix operations such as determinant, minor, inverse or rank.
        /// </summary>
        /// <param name="oper">Operation command.</param>
        /// <param name="row">Integer index.</param>
        /// <param name="col">Integer index.</param>
        private TMatrix Reduce(string oper, int row, int col) {
            // The shared fields are reset first so that nothing from an earlier call carries over;
            // Cofactor's operation then overwrites detValue with its sign.
            this.pivotProduct = (TComplex)1d;
            this.detValue = (TComplex)1d;
            this.rankValue = 1;
            // Every operation tested here needs a square matrix: the ones that Determinant,
            // Cofactor, VMinor and Minor pass, plus the one that widens N below. The operation
            // that Rank passes is not in this list.
            if (   oper == TextTable.ResolveText(-2055779419) 
                || oper == TextTable.ResolveText(-2055779409) 
                || oper == TextTable.ResolveText(-2055779407) 
                || oper == TextTable.ResolveText(-2055779452) 
                || oper == TextTable.ResolveText(-2055779448) 
                ) {
                if (this.unit.GetLength(0) != this.unit.GetLength(1)) { 
                    throw new TalviMex.Manager.EvaluationException(Errors.RectangularMatrix); 
                }
            }
            int M = this.unit.GetLength(0);
            int N = this.unit.GetLength(1);
            // This operation doubles the column count, so that the else branch below builds the
            // matrix with an identity block appended on the right.
            if (oper == TextTable.ResolveText(-2055779448)) 
            { 
                N = this.unit.GetLength(1) * 2; 
            }
            if (   oper == TextTable.ResolveText(-2055779407) 
                || oper == TextTable.ResolveText(-2055779452) 
                || oper == TextTable.ResolveText(-2055779409)
                ) {
                // The operations of VMinor, Minor and Cofactor work on the matrix with one row and
                // one column removed, so it is one smaller each way.
                N = N - 1;
                M = M - 1;
            }
            // matr holds the matrix being reduced, and matrAux is a synchronised copy that
            // elimination reads from while matr is written.
            TNumber[,] matr = new TNumber[M, N];
            TNumber[,] matrAux = new TNumber[M, N];
            TNumber[,] matrRes = new TNumber[1, 1];
            if (   oper == TextTable.ResolveText(-2055779407) 
                || oper == TextTable.ResolveText(-2055779452) 
                || oper == TextTable.ResolveText(-2055779409)
                ) {
                if (oper == TextTable.ResolveText(-2055779409)) {
                    // Cofactor's operation seeds the determinant with (-1)^(row + col) from the
                    // 1-based indices, so the elimination below multiplies this sign into the
                    // minor. Example: row 1, col 2 gives -1.
                    this.detValue = new TComplex(System.Math.Pow(-1, (row + col)), 0);
                }
                int auxRow = 0;
                int auxCol = 0;
                // i runs over the original columns and j over the original rows, skipping column
                // col - 1 and row row - 1. Example: a 3x3 matrix with row = 2 and col = 1 keeps
                // rows 0 and 2 and columns 1 and 2.
                for (int i = 0; i < N + 1; i++) {
                    auxRow = 0;
                    if (i != (col - 1)) {
                        for (int j = 0; j < M + 1; j++) {
                            if (j != row - 1) {
                                matrAux[auxRow, auxCol] = matr[auxRow, auxCol] = this.unit[j, i];
                                auxRow = auxRow + 1;
                            }
                        }
                        auxCol = auxCol + 1;
                    }
                }
                // VMinor's operation returns the reduced submatrix itself. Minor's and Cofactor's
                // operations fall through as the Determinant operation, so the elimination
                // computes the submatrix's determinant.
                if (oper == TextTable.ResolveText(-2055779407)) 
                { 
                    return new TMatrix(matrAux); 
                }
                oper = TextTable.ResolveText(-2055779419);
            }
            else if (oper == TextTable.ResolveText(-2055779438)) {
                // The Rank operation copies the matrix unchanged, with no squareness requirement.
                for (int i = 0; i < N; i++) {
                    for (int j = 0; j < M; j++) {
                        matrAux[j, i] = matr[j, i] = this.unit[j, i];
                    }
                }
            }
            else {
                // Any other operation copies the matrix. For columns beyond M, it writes 1 where
                // column i equals M + j and 0 elsewhere, which forms an identity block on the
                // right. For the Determinant operation N equals M, so only the copy happens.
                for (int i = 0; i < N; i++) {
                    for (int j = 0; j < M; j++) {
                        if (i < M) {
                            matrAux[j, i] = matr[j, i] = this.unit[j, i];
                        } else if (i == (M + j)) {
                            matrAux[j, i] = matr[j, i] = (TNumber)1d;
                        } else {
                            matrAux[j, i] = matr[j, i] = (TNumber)0d;
                        }
                    }
                }
            }
            // Forward elimination below the diagonal. An entry at [l, k] whose string form differs
            // from the resolved comparison text is eliminated. If the pivot's string form matches
            // that text, the rows are searched from the bottom for one whose column-k entry
            // differs. That row is swapped with row k, l is stepped back so the same row is
            // checked again against the new pivot, and pivotProduct changes sign. Otherwise
            // EliminateRow combines the rows.
            for (int k = 0; k < M; k++) {
                for (int l = k + 1; l < M; l++) {
                    if (matrAux[l, k].obj.ToString() != TextTable.ResolveText(-2055779527)) {
                        if (matr[k, k].obj.ToString() == TextTable.ResolveText(-2055779527)) {
                            for (int i = 0; i < (M - k); i++) {
                                if (matr[M - 1 - i, k].obj.ToString() != TextTable.ResolveText(-2055779527)) {
                                    for (int j = 0; j < N; j++) {
                                        // The swap reads both rows from matrAux, so it can write
                                        // the exchanged rows into matr before matrAux is
                                        // resynchronised below.
                                        matr[k, j] = matrAux[M - 1 - i, j];
                                        matr[M - 1 - i, j] = matrAux[k, j];
                                    }
                                    l = l - 1;
                                    for (int j = 0; j < N; j++) {
                                        for (int i1 = 0; i1 < M; i1++) {
                                            matrAux[i1, j] = matr[i1, j];
                                        }
                                    }
                                    this.pivotProduct = (TComplex)(this.pivotProduct * (TComplex)(-1d));
                                    break;
                                }
                            }
                        } else {
                            matr = this.EliminateRow(matr, matrAux, l, k, N, M, k);
                        }
                    }
                }
            }
            // Determinant: the product of the diagonal after elimination, divided by pivotProduct
            // to undo the row scaling and swaps. Example: for [[2,1],[4,3]], row 1 becomes 2*[4,3]
            // - 4*[2,1] = [0,2], so pivotProduct is 2, the diagonal product is 2*2 = 4, and the
            // determinant is 4 / 2 = 2. Rank transposes tall matrices before calling, so M <= N
            // and the diagonal reads stay in range.
            for (int i = 0; i < M; i++) {
                this.detValue = (TComplex)((TNumber)this.detValue * matr[i, i]);
            }
            this.detValue = (TComplex)((TNumber)this.detValue / (TNumber)this.pivotProduct);
            // Only the widening operation and the Rank operation continue into back elimination.
            if (   oper == TextTable.ResolveText(-2055779448) 
                || oper == TextTable.ResolveText(-2055779438)
                ) {
                // The widening operation throws DeterminentOf0 when the determinant's string form
                // matches the comparison text.
                if (oper == TextTable.ResolveText(-2055779448) 
                    && this.detValue.ToString() == TextTable.ResolveText(-2055779527)
                    ) {
                    throw new TalviMex.Manager.EvaluationException(Errors.DeterminentOf0);
                }
                // Back elimination, starting from the bottom row, clears entries above each pivot.
                // The returned array is ignored because EliminateRow writes into the matr it is
                // given. These calls still multiply pivotProduct, but detValue has already been
                // computed.
                for (int i = M - 1; i >= 0; i--) {
                    for (int k = i - 1; k >= 0; k--) {
                        if (!(matrAux[k, i].obj.ToString() == TextTable.ResolveText(-2055779527)) && !(matr[i, i].obj.ToString() == TextTable.ResolveText(-2055779527))) {
                            this.EliminateRow(matr, matrAux, k, i, N, M, 0);
                        }
                    }
                }
                for (int i = M - 1; i >= 0; i--) {
                    // Each row is divided, from the diagonal rightwards, by its pivot read from
                    // matrAux, unless that pivot's string form matches one of the two resolved
                    // comparison texts. Reading the divisor from matrAux keeps it fixed while
                    // matr[i, i] itself is overwritten in the first step.
                    if (matr[i, i].obj.ToString() != TextTable.ResolveText(-2055779543) && !(matrAux[i, i].obj.ToString() == TextTable.ResolveText(-2055779543)) && !(matrAux[i, i].obj.ToString() == TextTable.ResolveText(-2055779527))) {
                        for (int j = i; j < N; j++) {
                            matr[i, j] = matr[i, j] / matrAux[i, i];
                        }
                    }
                }
                if (oper == TextTable.ResolveText(-2055779448)) 
                {
                    // Keeps the right half of the widened matrix: result column i - N/2 takes
                    // column i for every i >= N/2. Example: M = 2 and N = 4 copies columns 2 and 3
                    // into columns 0 and 1.
                    matrRes = new TNumber[M, N / 2];
					for(int i = 0; i < N; ++i)
					{
						for(int j = 0; j < M; ++j)
						{
							if(i >= N/2)
								matrRes[j, i - N/2] = matr[j, i];
						}
					}
                }
                else if (oper == TextTable.ResolveText(-2055779438))
                {
                    // Rank counts the rows that have at least one entry whose string form differs
                    // from the comparison text, and returns the count as a 1-by-1 matrix, which
                    // Rank unwraps.
                    this.rankValue = 0;
                    for (int i = 0; i < M; i++) {
                        for (int j = 0; j < N; j++) {
                            if (matr[i, j].obj.ToString() != TextTable.ResolveText(-2055779527)) {
                                this.rankValue++;
                                break;
                            }
                        }
                    }
                    return new TMatrix((double)this.rankValue);
                }
            } else {
                // Determinant, Minor and Cofactor get the eliminated matrix back, but they read
                // their result from detValue.
                matrRes = matr;
            }
            return new TMatrix(matrRes);
        }

        private TNumber[,] EliminateRow(TNumber[,] matr, TNumber[,] matrAux, int row, int pivIndex, int n, int m, int ini) {
            // Fraction-free row step: from column ini onwards, the row becomes pivot * row -
            // row[pivIndex] * pivotRow. This zeroes the column-pivIndex entry but scales the row
            // by the pivot, and pivotProduct records that factor so Reduce can divide it out of
            // the determinant. Example: pivot row [2,1] and row [4,3] give 2*[4,3] - 4*[2,1] =
            // [0,2].
            for (int i = ini; i < n; i++) {
                matr[row, i] = matrAux[pivIndex, pivIndex] * matrAux[row, i] - matrAux[row, pivIndex] * matrAux[pivIndex, i];
            }
            this.pivotProduct = (TComplex)((TNumber)this.pivotProduct * matrAux[pivIndex, pivIndex]);
            // matrAux is refreshed from matr after every step so the next step reads the updated
            // rows; the same matr array is returned.
            for (int j = 0; j < n; j++) {
                for (int i = 0; i < m; i++) {
                    matrAux[i, j] = matr[i, j];
                }
            }
            return matr;
        }

        /// <summary>
        /// Inverts a square matrix in place from rmatrixlu's packed output: U on and above the
        /// diagonal, the multipliers of the unit-lower L below it, and the row pivots. Because the
        /// pivoted matrix equals L*U, the inverse is inv(U) * inv(L) with the row swaps applied to
        /// its columns. Returns false when U has a zero diagonal entry; n = 0 returns true at once.
        /// </summary>
        public bool rmatrixluinverse(ref TComplex[, ] a, ref int[]pivots, int n) {
            bool result = false;
            TComplex[] work = new TComplex[0];
            int i = 0;
            int i1 = 0;
            int j = 0;
            TComplex v = (TComplex)0d;
            int j1 = 0;
            result = true;
            if (n == 0) {
                return result;
            }
            work = new TComplex[n - 1 + 1];
            // inv(U) replaces the upper triangle in place; the multipliers below the diagonal are
            // left untouched by this call.
            if (!rmatrixtrinverse(ref a, n, true, false)) {
                result = false;
                return result;
            }
            // Columns are processed right to left. The L multipliers of column i are moved into
            // work and zeroed, and then column i becomes itself minus the already finished columns
            // to its right times those multipliers. This forms inv(U) * inv(L) one column at a
            // time.
            i = n - 1;
            for (; i >= 0; i--) {
                for(i1 = i + 1; i1 <= n - 1; i1++) {
                    work[i1] = a[i1, i];
                    a[i1, i] = (TComplex)0d;
                }
                if (i < (n - 1)) {
                    for(j = 0; j <= (n - 1); j++) {
                        v = (TComplex)0d;
                        for(j1 = i + 1; j1 <=(n - 1); j1++) {
                            v = (TComplex)((TNumber) v +(TNumber) a[j, j1] *(TNumber) work[j1]);
                        }
                        a[j, i] = (TComplex)(a[j, i] - v);
                    }
                }
            }
            // Undoes the row interchanges by swapping columns in the reverse order of the pivots.
            // For the square input that GetInverse passes, the last pivot can only name its own
            // row, so the loop starts at n - 2.
            for(i = n - 2; i >= 0; i--) {
                j = pivots[i];
                if (j != i) {
                    for(i1 = 0; i1<=n - 1; i1++) {
                        work[i1] = a[i1, i];
                    }
                    for(i1 = 0; i1<=n - 1; i1++) {
                        a[i1, i] = a[i1, j];
                    }
                    for(i1 = 0; i1<=n - 1; i1++) {
                        a[i1, j] = work[i1];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Inverts a triangular matrix in place, column by column, computing each new column from
        /// the part of the inverse already finished. In the upper case, column i is the inverse of
        /// the leading block times the old column above the diagonal, scaled by -1/a[i,i]. Example:
        /// [[2,1],[0,4]] becomes [[0.5,-0.125],[0,0.25]]. Returns false at the first zero diagonal
        /// entry when the diagonal is not assumed to be 1, leaving the matrix partly inverted.
        /// </summary>
        public bool rmatrixtrinverse(ref TComplex[,] a, int n, bool isupper, bool isunittriangular) {
            bool result = false;
            bool nounit = false;
            int i = 0;
            TComplex v = (TComplex)0d, ajj = (TComplex)0d;
            TComplex[] t = new TComplex[0];
            int j = 0;
            int j1 = 0;
            result = true;
            t = new TComplex[n - 1 + 1];
            //ОБработка параметров
            nounit = !isunittriangular;
            //Верхния треугольник
            if (isupper) {
                for (i = 0; i <= n - 1; i++) {
                    //Проверка нулиц
                    if (nounit) {
                        if (a[i, i] == (TComplex)0d) {
                            result = false;
                            return result;
                        }
                        // The diagonal entry becomes its reciprocal, and ajj becomes the negative
                        // of that reciprocal, which is the factor applied to the column above.
                        a[i, i] = (TComplex)((TComplex)1d / a[i, i]);
                        ajj = (TComplex)((TNumber)0d - (TNumber)a[i, i]);
                    } else {
                        ajj = (TComplex)(-1d);
                    }
                    //Вычисление
                    if (i > 0) {
                        for (j1 = 0; j1 <= (i - 1); j1++) {
                            // The old column above the diagonal is kept in t, and the products
                            // below read it from there.
                            t[j1] = a[j1, i];
                        }
                        for (j = 0; j <= (i - 1); j++) {
                            // Row j of the product is a[j, j] * t[j] plus the sum over j1 > j of
                            // a[j, j1] * t[j1], using only upper-triangular entries of the
                            // inverse; for j = i - 1 that sum is empty.
                            if (j < (i - 1)) {
                                v = (TComplex)0d;
                                for (j1 = j + 1; j1 <= (i - 1); j1++) {
                                    v = (TComplex)((TNumber)v + (TNumber)a[j, j1] * (TNumber)t[j1]);
                                }
                            } else {
                                v = (TComplex)0d;
                            }
                            if (nounit) {
                                a[j, i] = (TComplex)((TNumber)v + (TNumber)a[j, j] * (TNumber)t[j]);
                            } else {
                                a[j, i] = (TComplex)(v + t[j]);
                            }
                        }
                        for (j1 = 0; j1 <= i - 1; j1++) {
                            a[j1, i] = (TComplex)(ajj * a[j1, i]);
                        }
                    }
                }
            } else {
                // The lower case mirrors the upper one, working upward from the bottom-right
                // corner and filling the column below the diagonal.
                for (i = n - 1; i >= 0; i--) {
                    //Проверка на не равенство 0
                    if (nounit) {
                        if (a[i, i] == (TComplex)0d) {
                            result = false;
                            return result;
                        }
                        a[i, i] = (TComplex)((TComplex)1d / a[i, i]);
                        ajj = (TComplex)((TNumber)0d - (TNumber)a[i, i]);
                    } else {
                        ajj = (TComplex)(-1d);
                    }
                    //Вычисление
                    if (i < (n - 1)) {
                        for (j1 = i + 1; j1 <= n - 1; j1++) {
                            t[j1] = a[j1, i];
                        }
                        for (j = i + 1; j <= n - 1; j++) {
                            if (j > i + 1) {
                                v = (TComplex)0d;
                                for (j1 = i + 1; j1 <= j - 1; j1++) {
                                    v = (TComplex)((TNumber)v + (TNumber)a[j, j1] * (TNumber)t[j1]);
                                }
                            } else {
                                v = (TComplex)0d;
                            }
                            if (nounit) {
                                a[j, i] = (TComplex)((TNumber)v + (TNumber)a[j, j] * (TNumber)t[j]);
                            } else {
                                a[j, i] = (TComplex)(v + t[j]);
                            }
                        }
                        for (j1 = i + 1; j1 <= n - 1; j1++) {
                            a[j1, i] = (TComplex)(ajj * a[j1, i]);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Get inverse matrix
        /// </summary>
        /// <returns>Returns the matrix inverse.</returns>
        public TMatrix GetInverse() {
            // Copies the matrix into a separate TComplex array, factors it with rmatrixlu and
            // inverts it with rmatrixluinverse, so this matrix is not changed.
            if (this.unit.GetLength(0) != this.unit.GetLength(1)) {
                throw new TalviMex.Manager.EvaluationException(Errors.RectangularMatrix); 
            }
            int rows = this.unit.GetLength(0);
            TComplex[,] dInT = new TComplex[rows, rows];
            //Inicialization
            for (int i = 0; i < rows; i++) {
                for (int j = 0; j < rows; j++) {
                    // Each element is cast to TComplex and wrapped in a new TComplex, so the
                    // factorisation writes only into dInT.
                    dInT[i, j] = new TComplex((TComplex)this.unit[i, j]);
                }
            }
            int[] array = new int[0];
            //inverse rmatrix
            this.rmatrixlu(ref dInT, rows, rows, ref array);
            // A zero pivot is not an error in the factorisation itself. Singularity shows up as a
            // zero diagonal entry when U is inverted, and it is reported here as DeterminentOf0.
            if (!this.rmatrixluinverse(ref dInT, ref array, rows)) {
                throw new TalviMex.Manager.EvaluationException(Errors.DeterminentOf0);
            }
            TNumber[,] matrix = new TNumber[rows, rows];
            for (int i = 0; i < rows; i++) {
                for (int j = 0; j < rows; j++) {
                    matrix[i, j] = (TNumber)dInT[i, j];
                }
            }
            return new TMatrix(matrix);
        }

        /// <summary>
        /// In-place LU factorisation with partial pivoting, blocked in panels of j3 = 8 columns. A
        /// matrix with at most one column, or whose smaller side is at most 8, goes straight to
        /// LUDecompose. Larger matrices are processed panel by panel: factor the panel, copy it
        /// back, record the pivots, swap rows outside the panel, then update the rows and columns
        /// to the right. Example: a 20-by-20 matrix uses panels 0-7, 8-15 and 16-19.
        /// </summary>
        public void rmatrixlu(ref TComplex[, ] a, int m, int n, ref int[] pivots) {
            TComplex[,] a1 = new TComplex[0, 0];
            TComplex[] work = new TComplex[0];
            int[] cols = new int[0];
            int minmn = 0;
            int i = 0;
            int j = 0;
            int jb = 0;
            int jj = 0;
            int j1 = 0;
            int j2 = 0;
            int j3 = 0;
            TComplex s = (TComplex)0d;
            int i1 = 0;
            int i2 = 0;
            j3 = 8;
            if (n <= 1 | System.Math.Min(m, n) <= j3 | j3 == 1) {
                this.LUDecompose(ref a, m, n, ref pivots);
                return;
            }
            a1 = new TComplex[m - 1 + 1, j3 - 1 + 1];
            work = new TComplex[n - 1 + 1];
            pivots = new int[System.Math.Min(m, n) - 1 + 1];
            minmn = System.Math.Min(m, n);

            j = 0;
            j2 = System.Math.Min(minmn, j3) - 1;
            while (j < minmn) {
                jb = j2 - j + 1;

                // The panel, meaning rows j onwards and columns j to j2, is copied into a1 so that
                // LUDecompose can work on it as a separate matrix; its row swaps and multipliers
                // come back with the copy.
                for (i = j; i <= m - 1; i++) {
                    i2 = j;
                    for (i1 = 0; i1 <= jb - 1; i1++) {
                        a1[i - j, i1] = a[i, i1 + i2];
                    }
                }
                this.LUDecompose(ref a1, m - j, jb, ref cols);
                for(i = j; i <= m - 1;i++) {
                    i2 = -j;
                    for(i1 = j; i1 <= j2; i1++) {
                        a[i, i1] = a1[i - j, i1 + i2];
                    }
                }
                // Panel pivots are relative to row j, so j is added to make them global. Rows
                // swapped inside the panel also have to be swapped in the columns to its left and
                // right, which were not in a1.
                for(i = 0; i <= jb - 1; i++) {
                    jj = cols[i];
                    pivots[j + i] = j + jj;
                    if (cols[i] != i) {
                        if (j != 0) {
                            for(i1 = 0; i1 <= j - 1; i1++) {
                                work[i1] = a[j + i, i1];
                            }
                            for(i1 = 0; i1 <=j - 1; i1++) {
                                a[j + i, i1] = a[j + jj, i1];
                            }
                            for(i1 = 0; i1 <= j - 1; i1++) {
                                a[j + jj, i1] = work[i1];
                            }
                        }
                        if (j2 < n - 1) {
                            for(i1 = j2 + 1; i1 <= n - 1; i1++) {
                                work[i1] = a[j + i, i1];
                            }
                            for(i1 = j2 + 1; i1 <= n - 1; i1++) {
                                a[j + i, i1] = a[j + jj, i1];
                            }
                            for(i1 = j2 + 1; i1 <= n - 1; i1++) {
                                a[j + jj, i1] = work[i1];
                            }
                        }
                    }
                }
                if (j2 < n - 1) {
                    // Forward substitution with the panel's unit-lower L on rows j+1 to j2 right
                    // of the panel, giving that block's part of U; L's diagonal is 1, so no
                    // division is needed.
                    for (i = j + 1; i <= j2; i++) {
                        for (j1 = j; j1 <= i - 1; j1++) {
                            s = a[i, j1];
                            for (i1 = j2 + 1; i1 <= n - 1; i1++) {
                                a[i, i1] =(TComplex)((TNumber) a[i, i1] - (TNumber)s *(TNumber) a[j1, i1]);
                            }
                        }
                    }
                }
                if (j2 < n - 1) {
                    // The remaining rows below the panel subtract L times the new U block, the
                    // trailing update a[i, i1] -= a[i, j1] * a[j1, i1].
                    for (i = j2 + 1; i <= m - 1; i++) {
                        for(j1 = j; j1 <= j2;j1++) {
                            s = a[i, j1];
                            for(i1 = j2 + 1; i1 <= n - 1; i1++) {
                                a[i, i1] =(TComplex)((TNumber) a[i, i1] -(TNumber) s * (TNumber)a[j1, i1]);
                            }
                        }
                    }
                }
                // Moves to the next panel; its last column is capped at min(m, n) - 1.
                j = j2 + 1;
                j2 = System.Math.Min(minmn, j + j3) - 1;
            }
        }

        /// <summary>
        /// Unblocked in-place LU with partial pivoting. Afterwards the multipliers sit below the
        /// diagonal and U on and above it, and cols[j] is the row that was swapped with row j at
        /// step j.
        /// </summary>
        private void LUDecompose(ref TComplex[, ] a, int m, int n, ref int[] cols) {
            int j = 0;
            int jp = 0;
            int i = 0;
            TComplex[] temp = new TComplex[0];
            TComplex s = (TComplex)0d;
            int j1 = 0;

            cols = new int[System.Math.Min(m - 1, n - 1) + 1];
            temp = new TComplex[System.Math.Max(m - 1, n - 1) + 1];
            if (m == 0 | n == 0) {
                return;
            }
            for (j = 0; j <= System.Math.Min(m - 1, n - 1); j++) {
                jp = j;

                // The pivot row is the one with the largest Abs in column j at or below the
                // diagonal, and ties keep the earlier row. Example: column [1, 3, 2] picks row 1,
                // giving multipliers 1/3 and 2/3 after the swap.
                for (i = j + 1; i <= m - 1; i++) {
                    if (a[i, j].Abs() > a[jp, j].Abs()) {
                        jp = i;
                    }
                }
                cols[j] = jp;
                // When the largest candidate is zero, the whole column below is zero too. Skipping
                // the swap and the scaling then leaves nothing to eliminate, and the update below
                // subtracts zero.
                if (a[jp, j] != (TComplex)0d) {
                    if (jp != j) {
                        // Whole rows are swapped, earlier multipliers included, so L's rows stay
                        // consistent with the permutation.
                        for(j1 = 0; j1 <= n - 1; j1++) {
                            temp[j1] = a[j, j1];
                        }

                        for(j1 = 0; j1 <= n - 1; j1++) {
                            a[j, j1] = a[jp, j1];
                        }

                        for(j1 = 0; j1 <= n - 1; j1++) {
                            a[jp, j1] = temp[j1];
                        }
                    }
                    if (j < m) {
                        jp = j + 1;
                        s = (TComplex)((TComplex)1d / a[j, j]);

                        for(i = jp; i <= m - 1; i++) {
                            a[i, j] = (TComplex)(s * a[i, j]);
                        }
                    }
                }
                // Rank-one update of the trailing block with the new multipliers and the pivot
                // row; it is skipped after the last pivot column.
                if (j < System.Math.Min(m, n) - 1) {
                    jp = j + 1;

                    for(i = j + 1; i <= m - 1; i++) {
                        s = a[i, j];
                        for(j1 = jp; j1 <= n - 1; j1++) {
                            a[i, j1] = (TComplex)((TNumber)a[i, j1] - (TNumber)s * (TNumber)a[j, j1]);
                        }
                    }
                }
            }
        }
		
        public TMatrix PolyRoots() {
            if (this.unit.GetLength(1) != 1) {
                throw new TalviMex.Manager.EvaluationException(Errors.WrongVector);
            }
            int size = this.unit.GetLength(0);
            double[] coef = new double[size];
            double[] im;
            double[] re;
            int i;
            for (i = 0; i < size; i++) {
                coef[i] = this.unit[i, 0].obj.ToDouble();
            }
            // A false result means the root iteration did not converge, and that is reported with
            // the IntegerOnly code.
            if (!eigenpolyroots(coef, size - 1, out re, out im)) {
                throw new TalviMex.Manager.EvaluationException(Errors.IntegerOnly);
            }
            // The roots sit at indices 1 to n of re and im, so the column of size - 1 roots is
            // filled from index n downward.
            TMatrix res = new TMatrix(new TNumber[size - 1, 1]);
            for (i = 0; i < size - 1; i++) {
                res.unit[i, 0] = (TNumber)new TComplex(re[size - 1 - i], im[size - 1 - i]);
            }
            return res;
        }

        /// <summary>
        /// Finds the roots of the degree-n polynomial c[0] + c[1] x + ... + c[n] x^n as the
        /// eigenvalues of its companion matrix, using shifted double-step QR iterations on that
        /// upper Hessenberg matrix. The arrays are 1-based: a is (n+1) square with row and column 0
        /// unused, and wr and wi receive the real and imaginary parts at indices 1 to n. Returns
        /// false if any eigenvalue needs 30 iterations.
        /// </summary>
        public static bool eigenpolyroots(double[] c, int n, out double[] wr, out double[] wi) {
            bool result = false;
            bool failure = false;
            double[,] a = new double[0, 0];
            int nh = 0;
            int j = 0;
            int k = 0;
            int m = 0;
            int l = 0;
            int i = 0;
            int its = 0;
            int I = 0;
            double p = 0, q = 0, r = 0, s = 0, t = 0, w = 0, x = 0, y = 0, z = 0, tst1 = 0, tst2 = 0, dRandomValue = 0;

            // Companion matrix: ones on the subdiagonal and a first row of -c[n-i]/c[n]. Example:
            // x^2 - 2 gives [[0, 2], [1, 0]], whose eigenvalues are plus and minus sqrt(2).
            a = new double[n + 1, n + 1];
            for (j = 1; j <= n; j++) {
                for (i = 1; i <= n; i++) {
                    a[j, i] = 0;
                }
            }
            for (j = 2; j <= n; j++) {
                a[j, j - 1] = 1;
            }
            for (i = 1; i <= n; i++) {
                a[1, i] = -(c[n - i] / c[n]);
            }
            wr = new double[n + 1];
            wi = new double[n + 1];
            result = true;
            // dRandomValue sums |a[1,1]| and, for rows 2 to n, the magnitudes from the subdiagonal
            // rightwards; it stands in for s in the tests below when both diagonal neighbours are
            // zero. For [[0,2],[1,0]] it is 0 + 1 + 0 = 1.
            dRandomValue = System.Math.Abs(a[1, 1]);
            for (j = 2; j <= n; j++) {
                for (i = j - 1; i <= n; i++) {
                    dRandomValue = dRandomValue + System.Math.Abs(a[j, i]);
                }
            }
            nh = n;
            t = 0;
            failure = true;
            // nh is the bottom of the block still being reduced, and each pass either takes one or
            // two eigenvalues off the bottom or performs one QR step on rows l to nh. its counts
            // the steps spent on the current eigenvalue and is reset only after a pass that
            // removed one, because failure stays true unless a step ran. t accumulates the
            // exceptional shifts subtracted from the diagonal and is added back to each
            // eigenvalue.
            while (nh >= 1) {
                if (failure) {
                    its = 0;
                }
                failure = true;
                l = nh;
                // Searches upward for a subdiagonal entry that is negligible next to its two
                // diagonal neighbours; l ends as the top row of the unreduced block ending at nh.
                while (l >= 2) {
                    s = System.Math.Abs(a[l - 1, l - 1]) + System.Math.Abs(a[l, l]);
                    if (s == 0) {
                        s = dRandomValue;
                    }
                    if (System.Math.Abs(s * 100 * MachineEpsilon) >= System.Math.Abs(a[l, l - 1])) {
                        break;
                    }
                    l = l - 1;
                }
                r = a[nh, nh];
                // A one-row block gives the real eigenvalue a[nh, nh] plus the accumulated shift
                // t.
                if (l == nh) {
                    wr[nh] = r + t;
                    wi[nh] = 0;
                    nh = nh - 1;
                } else {
                    q = a[nh - 1, nh - 1];
                    w = a[nh, nh - 1] * a[nh - 1, nh];
                    // A two-row block is solved directly from its 2x2 entries: the roots are real
                    // when y = z^2 + w >= 0, and otherwise they are the complex pair (r + z) ± p
                    // i. Example: [[0, 2], [1, 0]] has z = 0, w = 2, y = 2 and p = sqrt(2), giving
                    // sqrt(2) and 0 - 2/sqrt(2) = -sqrt(2).
                    if (l == nh - 1) {
                        z = 0.5 * (q - r);
                        y = z * z + w;
                        p = System.Math.Sqrt(System.Math.Abs(y));
                        r = r + t;
                        if (y >= 0) {
                            // p takes z's sign, so adding z and the square root does not cancel.
                            if (z < 0) {
                                p = z - System.Math.Abs(p);
                            } else {
                                p = z + System.Math.Abs(p);
                            }
                            wr[nh] = r + p;
                            wr[nh - 1] = wr[nh];
                            if (p != 0) {
                                wr[nh] = r - w / p;
                            }
                            wi[nh] = 0;
                            wi[nh - 1] = 0;
                        } else {
                            wr[nh] = r + z;
                            wr[nh - 1] = wr[nh];
                            wi[nh] = p;
                            wi[nh - 1] = -p;
                        }
                        nh = nh - 2;
                    } else {
                        // After 30 steps without removing an eigenvalue, the routine gives up and
                        // returns false.
                        if (its == 30) {
                            result = false;
                            return result;
                        }
                        // At steps 10 and 20 an exceptional shift is used: r is subtracted from
                        // the diagonal and added to t, and the shift values are set from the
                        // magnitudes of the last two subdiagonal entries.
                        if (its == 10 || its == 20) {
                            t = t + r;
                            for (i = 1; i <= nh; i++) {
                                a[i, i] = a[i, i] - r;
                            }
                            s = System.Math.Abs(a[nh, nh - 1]) + System.Math.Abs(a[nh - 1, nh - 2]);
                            r = 0.75 * s;
                            q = r;
                            w = -(0.4375 * s * s);
                        }
                        its = its + 1;
                        // Looks upward from nh - 2 for the row m where the double-shift step can
                        // start, stopping early where the subdiagonal entry a[m, m-1] is
                        // negligible by the same 100 * MachineEpsilon test.
                        m = nh - 2;
                        while (m >= l) {
                            p = a[m, m];
                            x = r - p;
                            s = q - p;
                            z = (x * s - w) / a[m + 1, m] + a[m, m + 1];
                            y = a[m + 1, m + 1] - p - x - s;
                            x = a[m + 2, m + 1];
                            s = System.Math.Abs(z) + System.Math.Abs(y) + System.Math.Abs(x);
                            z = z / s;
                            y = y / s;
                            x = x / s;
                            if (m == l) {
                                break;
                            }
                            tst1 = System.Math.Abs(a[m, m - 1]) * (System.Math.Abs(y) + System.Math.Abs(x));
                            tst2 = System.Math.Abs(z) * (System.Math.Abs(a[m - 1, m - 1]) + System.Math.Abs(p) + System.Math.Abs(a[m + 1, m + 1]));
                            if (System.Math.Abs(tst2 * 100 * MachineEpsilon) >= System.Math.Abs(tst1)) {
                                break;
                            }
                            m = m - 1;
                        }
                        // Clears the entries two and three places below the diagonal from row m +
                        // 2 down, where the bulge created by the reflections below sits.
                        i = m + 2;
                        while (i <= nh) {
                            a[i, i - 2] = 0;
                            if (i != (m + 2)) {
                                a[i, i - 3] = 0;
                            }
                            i = i + 1;
                        }
                        // Bulge chase: for k from m to nh - 1, a reflection built from (z, y, x)
                        // is applied to rows k to k+2 across columns k to nh, and to columns k to
                        // k+2 across rows l to min(nh, k+3). At k = nh - 1 only two rows are
                        // involved, so x is 0 and the third row is skipped.
                        k = m;
                        while (k <= nh - 1) {
                            if (k != m) {
                                z = a[k, k - 1];
                                y = a[k + 1, k - 1];
                                x = 0;
                                if (k != nh - 1) {
                                    x = a[k + 2, k - 1];
                                }
                                r = System.Math.Abs(z) + System.Math.Abs(y) + System.Math.Abs(x);
                                if (r != 0) {
                                    z = z / r;
                                    y = y / r;
                                    x = x / r;
                                }
                            }
                            // s is the length of (z, y, x) with z's sign, so z + s does not
                            // cancel.
                            if (z < 0) {
                                s = -System.Math.Abs(System.Math.Sqrt(z * z + y * y + x * x));
                            } else {
                                s = System.Math.Abs(System.Math.Sqrt(z * z + y * y + x * x));
                            }
                            if (s != 0) {
                                if (k == m) {
                                    if (l != m) {
                                        a[k, k - 1] = -a[k, k - 1];
                                    }
                                } else {
                                    a[k, k - 1] = -(s * r);
                                }
                                z = z + s;
                                r = z / s;
                                q = y / s;
                                p = x / s;
                                y = y / z;
                                x = x / z;
                                for (j = k; j <= nh; j++) {
                                    z = a[k, j] + y * a[k + 1, j];
                                    if (k != nh - 1) {
                                        z = z + x * a[k + 2, j];
                                        a[k + 2, j] = a[k + 2, j] - z * p;
                                    }
                                    a[k + 1, j] = a[k + 1, j] - z * q;
                                    a[k, j] = a[k, j] - z * r;
                                }
                                if (nh < k + 3) {
                                    I = nh;
                                } else {
                                    I = k + 3;
                                }
                                for (i = l; i <= I; i++) {
                                    z = r * a[i, k] + q * a[i, k + 1];
                                    if (k != nh - 1) {
                                        z = z + p * a[i, k + 2];
                                        a[i, k + 2] = a[i, k + 2] - z * x;
                                    }
                                    a[i, k + 1] = a[i, k + 1] - z * y;
                                    a[i, k] = a[i, k] - z;
                                }
                            }
                            k = k + 1;
                        }
                        // Marks that a step ran, so its is not reset on the next pass.
                        failure = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Checks the transposed matrix.
        /// </summary>
        /// <returns>Returns the transposed matrix.</returns>
        public TMatrix Transpose() {
            // The result is cols by rows, with [i, j] taken from [j, i]; a cell that itself holds
            // a matrix is transposed as well.
            TMatrix t_sb = new TMatrix(new TNumber[this.unit.GetLength(1), this.unit.GetLength(0)]);
            for (int i = 0; i < this.unit.GetLength(1); i++) {
                for (int j = 0; j < this.unit.GetLength(0); j++) {
                    t_sb.unit[i, j] = (this.unit[j, i].obj is TMatrix) ? (TNumber)((TMatrix)this.unit[j, i]).Transpose() : this.unit[j, i];
                }
            }
            return t_sb;
        }

        public TMatrix VMultiplication(TMatrix value) {
            // Cross product of two 3-by-1 column vectors; any other shapes throw NonConformal.
            // Example: [1,0,0] x [0,1,0] gives [0,0,1].
            if (this.unit.GetLength(0) == 3 && this.unit.GetLength(1) == 1 && value.unit.GetLength(0) == 3 && value.unit.GetLength(1) == 1) {
                TNumber[,] m = new TNumber[3, 1];
                m[0, 0] = this.unit[1, 0] * value.unit[2, 0] - this.unit[2, 0] * value.unit[1, 0];
                m[1, 0] = this.unit[2, 0] * value.unit[0, 0] - this.unit[0, 0] * value.unit[2, 0];
                m[2, 0] = this.unit[0, 0] * value.unit[1, 0] - this.unit[1, 0] * value.unit[0, 0];
                return new TMatrix(m);
            }
            throw new TalviMex.Manager.EvaluationException(Errors.NonConformal);
        }

        /// <summary>
        /// Checks the trace of a square matrix, i.e. the sum of the elements in its principal diagonal. This command only makes sense when applied to square matrices.
        /// </summary>
        /// <returns>Returns the trace of a square matrix, i.e. the sum of the elements in its principal diagonal.</returns>
        public TComplex Trace() {
            // Sums the diagonal of a square matrix, starting from element [0,0], so the matrix
            // needs at least one element; non-square input throws RectangularMatrix.
            if (this.unit.GetLength(0) == this.unit.GetLength(1)) {
                TComplex res = (TComplex)this.unit[0, 0];
                for (int i = 1; i < this.unit.GetLength(0); i++) {
                    res = (TComplex)(res + (TComplex)this.unit[i, i]);
                }
                return res;
            }
            throw new TalviMex.Manager.EvaluationException(Errors.RectangularMatrix);
        }

        /// <summary>
        /// Checks the Rank, i.e. the highest order of all the non-zero minors of a matrix. 
        /// </summary>
        /// <returns>Returns the highest order of all the non-zero minors of a matrix.</returns>
        public TDouble Rank() {
            // A matrix with more rows than columns is transposed first, which keeps the rank and
            // gives Reduce no more rows than columns; for example, a 3x2 matrix is reduced as 2x3.
            // The count comes back as the real part of the 1-by-1 result.
            if (this.unit.GetLength(0) > this.unit.GetLength(1)) {
                return ((TComplex)this.Transpose().Reduce(TextTable.ResolveText(-2055779438), 0, 0).unit[0, 0]).Re.num;
            } else {
                TComplex ab = (TComplex)this.Reduce(TextTable.ResolveText(-2055779438), 0, 0).unit[0, 0];
                return ab.Re.num;
            }
        }

        /// <summary>
        /// Checks the determinant of a square matrix. This command only makes sense when applied to square matrices. 
        /// </summary>
        /// <returns>Returns the determinant of a square matrix.</returns>
        public TComplex Determinant() {
            // Reduce must run before detValue is read, because detValue holds whatever the last
            // Reduce call on this instance left there. Non-square matrices throw RectangularMatrix
            // inside Reduce.
            this.Reduce(TextTable.ResolveText(-2055779419), 0, 0);
            return this.detValue;
        }

        public TNumber Max() {
            // Real and imaginary parts are maximised separately, starting from a copy of element
            // [0,0], so the result can combine parts of different elements: [1+5i, 3+2i] gives
            // 3+5i. The Units come from the element that last raised either part.
            TComplex a = new TComplex((TComplex)this.unit[0, 0]);
            for (int col = 0; col < this.unit.GetLength(1); col++) {
                for (int row = 0; row < this.unit.GetLength(0); row++) {
                    // A nonzero current maximum and a nonzero element with different Units throw
                    // UnctionalUnits; zeros are exempt from this units check.
                    if (a != (TComplex)0 && this.unit[row, col] != (TNumber)0 && (a.Units != this.unit[row, col].obj.Units)) {
                        throw new TalviMex.Manager.EvaluationException(Errors.UnctionalUnits);
                    }
                    if (((TComplex)this.unit[row, col]).Re > a.Re) {
                        a.Re = ((TComplex)this.unit[row, col]).Re;
                        a.Units = this.unit[row, col].obj.Units;
                    }
                    if (((TComplex)this.unit[row, col]).Im > a.Im) {
                        a.Im = ((TComplex)this.unit[row, col]).Im;
                        a.Units = this.unit[row, col].obj.Units;
                    }
                }
            }
            return (TNumber)a;
        }

        public TNumber Min() {
            // Mirror of Max that keeps the smaller parts: [1+5i, 3+2i] gives 1+2i.
            TComplex a = new TComplex((TComplex)this.unit[0, 0]);
            for (int col = 0; col < this.unit.GetLength(1); col++) {
                for (int row = 0; row < this.unit.GetLength(0); row++) {
                    if (a != (TComplex)0 && this.unit[row, col] != (TNumber)0 && (a.Units != this.unit[row, col].obj.Units)) {
                        throw new TalviMex.Manager.EvaluationException(Errors.UnctionalUnits);
                    }
                    if (((TComplex)this.unit[row, col]).Re < a.Re) {
                        a.Re = ((TComplex)this.unit[row, col]).Re;
                        a.Units = this.unit[row, col].obj.Units;
                    }
                    if (((TComplex)this.unit[row, col]).Im < a.Im) {
                        a.Im = ((TComplex)this.unit[row, col]).Im;
                        a.Units = this.unit[row, col].obj.Units;
                    }
                }
            }
            return (TNumber)a;
        }

        /// <summary>
        /// Returns the real parts of all complex values in a matrix.
        /// </summary>
        /// <returns>Returns the real parts of all complex values in a matrix.</returns>
        public TMatrix RealPart() {
            // Each cell is cast to TComplex and only its real part is kept, in a matrix of the
            // same shape.
            TMatrix m = new TMatrix(new TNumber[this.unit.GetLength(0), this.unit.GetLength(1)]);
            for (int i = 0; i < this.unit.GetLength(1); i++) {
                for (int j = 0; j < this.unit.GetLength(0); j++) {
                    m.unit[j, i] = (TNumber)((TComplex)this.unit[j, i]).Re;
                }
            }
            return m;
        }

        /// <summary>
        /// Returns the imaginary parts of all complex values in a matrix.
        /// </summary>
        /// <returns>Returns the imaginary parts of all complex values in a matrix.</returns>
        public TMatrix ImagPart() {
            // Each cell is cast to TComplex and only its imaginary part is kept, in a matrix of
            // the same shape.
            TMatrix m = new TMatrix(new TNumber[this.unit.GetLength(0), this.unit.GetLength(1)]);
            for (int i = 0; i < this.unit.GetLength(1); i++) {
                for (int j = 0; j < this.unit.GetLength(0); j++) {
                    m.unit[j, i] = (TNumber)((TComplex)this.unit[j, i]).Im;
                }
            }
            return m;
        }

        /// <summary>
        /// Row selection.
        /// </summary>
        /// <param name="value">Row index.</param>
        /// <returns>Returns the selected row.</returns>
        public TMatrix Row(int value) {
            // value is 1-based and must lie from 1 to the row count, else ArgNotValid is thrown;
            // the result is a 1-by-cols matrix.
            if (this.unit.GetLength(0) < value || value < 1) {
                throw new TalviMex.Manager.EvaluationException(Errors.ArgNotValid); 
            }
            TMatrix row = new TMatrix(new TNumber[1, this.unit.GetLength(1)]);
            for (int i = 0; i < this.unit.GetLength(1); i++) {
                row.unit[0, i] = this.unit[value - 1, i];
            }
            return row;
        }

        /// <summary>
        /// Column selection.
        /// </summary>
        /// <param name="value">Column index.</param>
        /// <returns>Returns the selected column.</returns>
        public TMatrix Col(int value) {
            // 1-based column index, checked the same way as in Row; the result is a rows-by-1
            // matrix.
            if (this.unit.GetLength(1) < value || value < 1) {
                throw new TalviMex.Manager.EvaluationException(Errors.ArgNotValid); 
            }
            TMatrix col = new TMatrix(new TNumber[this.unit.GetLength(0), 1]);
            for (int i = 0; i < this.unit.GetLength(0); i++) {
                col.unit[i, 0] = this.unit[i, value - 1];
            }
            return col;
        }

        /// <summary>
        /// Element selection.
        /// </summary>
        /// <param name="row">Row index.</param>
        /// <param name="col">Column index.</param>
        /// <returns>Returns the element selection.</returns>
        public TNumber Element(int row, int col) {
            // 1-based row and column; out-of-range positions throw InvalidArgsNumber, a different
            // code from the one Row and Col use.
            if (this.unit.GetLength(0) < row || this.unit.GetLength(1) < col || row < 1 || col < 1) {
                throw new TalviMex.Manager.EvaluationException(Errors.InvalidArgsNumber); 
            }
            return this.unit[row - 1, col - 1];
        }

        /// <summary>
        /// Selects a specified minor matrix of a matrix.
        /// </summary>
        /// <param name="row">Row index.</param>
        /// <param name="col">Column index.</param>
        /// <returns>Returns the selected minor matrix of a matrix.</returns>
        public TMatrix VMinor(int row, int col) {
            // The indices are 1-based. Only a matrix with fewer than 2 rows and fewer than 2
            // columns is rejected here as 1-by-1; other non-square shapes reach Reduce and throw
            // RectangularMatrix there.
            if (this.unit.GetLength(0) < row || this.unit.GetLength(1) < col || row < 1 || col < 1) {
                throw new TalviMex.Manager.EvaluationException(Errors.ArgNotValid); 
            }
            if (this.unit.GetLength(0) < 2 && this.unit.GetLength(1) < 2) {
                throw new TalviMex.Manager.EvaluationException(Errors.Non1x1Matrix); 
            }
            // Returns the matrix without row row and column col.
            return this.Reduce(TextTable.ResolveText(-2055779407), row, col);
        }

        /// <summary>
        /// Selects just the specified minor complement of the matrix.
        /// </summary>
        /// <param name="row">Row index.</param>
        /// <param name="col">Column index.</param>
        /// <returns>Returns the specified minor complement of the matrix.</returns>
        public TNumber Minor(int row, int col) {
            if (this.unit.GetLength(0) < row || this.unit.GetLength(1) < col || row < 1 || col < 1) {
                throw new TalviMex.Manager.EvaluationException(Errors.ArgNotValid); 
            }
            if (this.unit.GetLength(0) < 2 && this.unit.GetLength(1) < 2) {
                throw new TalviMex.Manager.EvaluationException(Errors.Non1x1Matrix); 
            }
            // Reduce computes the determinant of the matrix without row row and column col and
            // leaves it in detValue, which is read right after. Example: for [[1,2],[3,4]],
            // Minor(1, 1) is 4.
            this.Reduce(TextTable.ResolveText(-2055779452), row, col);
            return (TNumber)this.detValue;
        }

        /// <summary>
        /// Selects just the specified algebraic complement of the matrix.
        /// </summary>
        /// <param name="row">Row index.</param>
        /// <param name="col">Column index.</param>
        /// <returns>Returns the specified algebraic complement of the matrix.</returns>
        public TNumber Cofactor(int row, int col) {
            if (this.unit.GetLength(0) < row || this.unit.GetLength(1) < col || row < 1 || col < 1) {
                throw new TalviMex.Manager.EvaluationException(Errors.ArgNotValid); 
            }
            if (this.unit.GetLength(0) < 2 && this.unit.GetLength(1) < 2) {
                throw new TalviMex.Manager.EvaluationException(Errors.Non1x1Matrix); 
            }
            // Same as Minor, but the determinant carries the sign (-1)^(row + col): for
            // [[1,2],[3,4]], Cofactor(1, 2) is -3.
            this.Reduce(TextTable.ResolveText(-2055779409), row, col);
            return (TNumber)this.detValue;
        }

        /// <summary>
        /// Returns a diagonal matrix (hold at the diagonal the vector that it was given and zero in the rest).
        /// </summary>
        /// <returns>Returns a diagonal matrix.</returns>
        public TMatrix Diag() {
            // Takes a column vector and returns a square matrix with its entries on the diagonal
            // and zeros elsewhere: [a, b] gives [[a, 0], [0, b]].
            if (this.unit.GetLength(1) != 1) {
                throw new TalviMex.Manager.EvaluationException(Errors.WrongVector); 
            }
            int size = this.unit.GetLength(0);
            TMatrix m = new TMatrix(new TNumber[size, size]);
            for (int i = 0; i < size; i++) {
                for (int j = 0; j < size; j++) {
                    m.unit[j, i] = (j == i) ? this.unit[j, 0] : (TNumber)0d;
                }
            }
            return m;
        }

        internal TNumber VStack(TMatrix[] param_Matrices, int param_RowCount) {
            // Stacks this matrix and each matrix in param_Matrices from top to bottom.
            // param_RowCount must equal the total row count, and the width is this matrix's column
            // count, so a narrower matrix leaves the rest of its rows at the array's default
            // value. Example: 2x3 on top of 1x3 with param_RowCount 3 gives 3x3.
            TMatrix res = new TMatrix(new TNumber[param_RowCount, this.unit.GetLength(1)]);
            int k = 0, i1, i;
            for (k = 0; k < this.unit.GetLength(0); k++) {
                for (i1 = 0; i1 < this.unit.GetLength(1); i1++) {
                    res.unit[k, i1] = this.unit[k, i1];
                }
            }
            // k ends at this matrix's row count after the first loop and keeps counting, so each
            // appended row lands just below the previous one.
            for (i = 0; i < param_Matrices.Length; i++) {
                for (int j = 0; j < param_Matrices[i].unit.GetLength(0); j++) {
                    for (i1 = 0; i1 < param_Matrices[i].unit.GetLength(1); i1++) {
                        res.unit[k, i1] = param_Matrices[i].unit[j, i1];
                    }
                    k++;
                }
            }
            return (TNumber)res;
        }

        internal TNumber HStack(TMatrix[] param_Matrices, int param_ColCount) {
            // Places this matrix and each matrix in param_Matrices side by side. param_ColCount
            // must be the total column count, and the height is this matrix's row count. Example:
            // 2x2 beside 2x1 with param_ColCount 3 gives 2x3.
            TMatrix res = new TMatrix(new TNumber[this.unit.GetLength(0), param_ColCount]);
            int i;
            int i1;
            for (i1 = 0; i1 < this.unit.GetLength(1); i1++) {
                for (i = 0; i < this.unit.GetLength(0); i++) {
                    res.unit[i, i1] = this.unit[i, i1];
                }
            }
            // i1 ends at this matrix's column count after the first loop and keeps counting, so
            // each appended column lands just right of the previous one.
            for (i = 0; i < param_Matrices.Length; i++) {
                for (int j = 0; j < param_Matrices[i].unit.GetLength(1); j++) {
                    for (int i0 = 0; i0 < param_Matrices[i].unit.GetLength(0); i0++) {
                        res.unit[i0, i1] = param_Matrices[i].unit[i0, j];
                    }
                    i1++;
                }
            }
            return (TNumber)res;
        }

        /// <summary>
        /// Matrix extractor.
        /// </summary>
        /// <param name="startRow">Starting row.</param>
        /// <param name="endRow">Ending row.</param>
        /// <param name="startCol">Starting column.</param>
        /// <param name="endCol">Ending column.</param>
        public TMatrix Submatrix(int startRow, int endRow, int startCol, int endCol) {
            // The bounds are zero-based and inclusive, must lie within the matrix and must satisfy
            // start <= end, else ArgNotValid is thrown. Example: (0, 1, 1, 2) on a 3x3 matrix
            // gives the 2x2 block of rows 0-1 and columns 1-2.
            if (this.unit.GetLength(0) <= startRow || startRow < 0 || this.unit.GetLength(1) <= startCol || startCol < 0 || this.unit.GetLength(0) <= endRow || endRow < 0 || this.unit.GetLength(1) <= endCol || endCol < 0 || startRow > endRow || startCol > endCol) {
                throw new TalviMex.Manager.EvaluationException(Errors.ArgNotValid); 
            }
            int row, i, j;
            int col;
            TMatrix x = new TMatrix(new TNumber[endRow - startRow + 1, endCol - startCol + 1]);
            row = startRow;
            for (i = 0; i < x.unit.GetLength(0); i++) {
                col = startCol;
                for (j = 0; j < x.unit.GetLength(1); j++) {
                    x.unit[i, j] = this.unit[row, col];
                    col++;
                }
                row++;
            }
            return x;
        }

        /// <summary>
        /// Returns the length of the math object.
        /// </summary>
        /// <returns>Returns the length of the math object.</returns>
        public double Length() {
            // Array.Length of a two-dimensional array counts every element, so a 2x3 matrix gives
            // 6.
            return this.unit.Length;
        }

        public override BaseEntry Clone() {
            // Returns this same instance, so changes made through the returned entry appear in
            // this matrix.
            return this;
        }

        public override double ToDouble() {
            // Only a 1-by-1 matrix has a double value; any other size gives NaN.
            if (this.unit.Length == 1) {
                return this.unit[0, 0].obj.ToDouble();
            }
            return double.NaN;
        }

        /// <summary>
        /// Gets the array of terms of math object with the inidicated decimal places, exponential threshold, type of rational reprentation and rounding.
        /// </summary>
        /// <param name="decimalPlaces">Number of decimal places shown.</param>
        /// <param name="exponentialThreshold">Exponential threshold.</param>
        /// <param name="fractionType">Type of representation of fractions.</param>
        /// <param name="trailingZeros">Indicates whether to use rounding.</param>
        /// <returns>Returns the array of terms of math object.</returns>
        public override Term[] ToTerms(int decimalPlaces, int exponentialThreshold, FractionsType fractionType, bool trailingZeros) {
            // Collects each element's terms in row-major order on a stack, then pops them into res
            // from the back so the original order returns. Three terms follow: the row count, the
            // column count and a Mat function whose count is the element count plus 2. Example: a
            // 2x2 matrix of one-term elements ends with 2, 2 and Mat with 6.
            Stack s = new Stack();
            for (int i = 0; i < this.unit.GetLength(0); i++) {
                for (int j = 0; j < this.unit.GetLength(1); j++) {
                    Term[] terms = this.unit[i, j].obj.ToTerms(decimalPlaces, exponentialThreshold, fractionType, trailingZeros);
                    for (int k = 0; k < terms.Length; k++) {
                        s.Push(terms[k]);
                    }
                }
            }
            // The three extra slots hold the trailing row, column and function terms.
            Term[] res = new Term[s.Count + 3];
            int n = s.Count - 1;
            while (n >= 0) {
                res[n] = (Term)s.Pop();
                n--;
            }
            res[res.Length - 3] = new Term(this.unit.GetLength(0).ToString(), TermType.Number, 0);
            res[res.Length - 2] = new Term(this.unit.GetLength(1).ToString(), TermType.Number, 0);
            res[res.Length - 1] = new Term(Functions.Mat, TermType.Function, this.unit.Length + 2);
            return res;
        }

        /// <summary>
        /// Gets a string representation of the math object with the inidicated decimal places, exponential threshold, type of rational reprentation and rounding.
        /// </summary>
        /// <param name="decimalPlaces">Number of decimal places shown.</param>
        /// <param name="exponentialThreshold">Exponential threshold.</param>
        /// <param name="fractionType">Type of representation of fractions.</param>
        /// <param name="trailingZeros">Indicates whether to use rounding.</param>
        /// <returns>Returns the string representation of the math object</returns>
        public override string ToString(int decimalPlaces, int exponentialThreshold, FractionsType fractionType, bool trailingZeros) {
            // Writes Mat, then the resolved opening text, then each element in row-major order
            // followed by the argument separator, then the row count, a separator, the column
            // count and the resolved closing text.
            string s = Functions.Mat + TextTable.ResolveText(-2055780055);
            for (int i = 0; i < this.unit.GetLength(0); i++) {
                for (int j = 0; j < this.unit.GetLength(1); j++) {
                    s += this.unit[i, j].obj.ToString(decimalPlaces, exponentialThreshold, fractionType, trailingZeros) + GlobalParams.ArgumentsSeparator;
                }
            }
            return s + this.unit.GetLength(0) + GlobalParams.ArgumentsSeparator + this.unit.GetLength(1) + TextTable.ResolveText(-2055780047);
        }

        internal string ToRowString() {
            // Builds one line per row: each element's default ToString followed by the resolved
            // separator text. Trailing spaces are trimmed from each row before the resolved row
            // ending is added, and trailing newline characters are trimmed from the end of the
            // whole string.
            string s = string.Empty;
            for (int i = 0; i < this.unit.GetLength(0); i++) {
                for (int j = 0; j < this.unit.GetLength(1); j++) {
                    s += unit[i, j].obj.ToString() + TextTable.ResolveText(-2055779353);
                }
                s = s.TrimEnd(' ') + TextTable.ResolveText(-2055779345);
            }
            return s.TrimEnd('\n');
        }
    }
}
