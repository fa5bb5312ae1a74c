/*
 * Defines a matrix of TComplex elements held in a two-dimensional array. It provides arithmetic
 * operators that return TNumber, conversions from the scalar number types, and element, row,
 * column and formatting helpers. Each operator picks a path from the operand shapes: a matrix
 * product or element-wise work, broadcasting of a one-element operand, a column-vector dot
 * product, or an exception whose text is looked up by index in
 * torronex.LangSelection.LanguageCanvas. Determinant, minors, signed minors, rank and the divisor
 * matrix used by division all go through MatDec, a Gaussian elimination that calls Gauss for each
 * row step. MatDec keeps its running results in the det, detrev and rank fields and resets them on
 * every call, so Determinant, Minor and Alg read det right after their own MatDec call.
 */
namespace BelreRex {
    using System;

    public partial class TMatrix {
        /// <summary>
        /// Elements indexed [row, column], zero-based. The array constructors store the reference
        /// without copying, so TMatrix objects built on the same array see each other's writes.
        /// </summary>
        public TComplex[,] unit;
        /// <summary>
        /// Running determinant from MatDec. It starts at 1, or at the cofactor sign in "alg" mode,
        /// is multiplied by each diagonal entry after elimination, and is then divided by detrev.
        /// </summary>
        private TComplex det;
        /// <summary>
        /// Product of every pivot Gauss scaled a row by, times -1 for each row swap. MatDec divides
        /// det by it to undo those factors.
        /// </summary>
        private TComplex detrev;
        /// <summary>
        /// Set by MatDec in "rank" mode to the count of rows that still hold a nonzero element.
        /// Rank() reads the returned 1x1 matrix instead of this field.
        /// </summary>
        private int rank;

        /// <summary>
        /// Keeps the given array itself and starts det and detrev at 1 and rank at 1.
        /// </summary>
        public TMatrix(TComplex[,] unit)
        { 
            this.rank = 1;
            this.det = (TComplex) 1d;
            this.detrev = (TComplex) 1d;
            this.unit = unit;
        }

        /// <summary>
        /// Shares value's array rather than copying it. Only the scratch fields restart at their
        /// defaults.
        /// </summary>
        public TMatrix(TMatrix value) : this(value.unit)
        {
        }

        public static TNumber operator *(TMatrix c1, TMatrix c2)
        {
            // Placeholder sized to the larger row and column counts. The broadcast branches fill
            // it, and because one operand there has a single element, its size equals the other
            // operand's.
            TMatrix a = new TMatrix(new TComplex[Math.Max(c1.unit.GetLength(0), c2.unit.GetLength(0)), Math.Max(c1.unit.GetLength(1), c2.unit.GetLength(1))]);
            if (c1.unit.GetLength(1) == c2.unit.GetLength(0))
            {
                // A 1x1 left operand skips the matrix product even when the inner sizes agree. So
                // 1x1 times 1xn is handled as scalar scaling, and 1x1 times 1x1 reaches the
                // dot-product branch.
                if ((c1.unit.GetLength(0) != 1) || (c1.unit.GetLength(1) != 1))
                {
                    a = new TMatrix(new TComplex[c1.unit.GetLength(0), c2.unit.GetLength(1)]);
                    for (int i = 0; i < a.unit.GetLength(1); i++)
                    {
                        for (int k = 0; k < a.unit.GetLength(0); k++)
                        {
                            a.unit[k, i] = new TComplex(0.0, 0.0);
                            for (int m = 0; m < c1.unit.GetLength(1); m++)
                            {
                                // Row-by-column sum. For 2x3 times 3x4 the result is 2x4, and each
                                // entry adds three products.
                                a.unit[k, i] = (TComplex) (((TNumber) a.unit[k, i]) + (((TNumber) c1.unit[k, m]) * ((TNumber) c2.unit[m, i])));
                            }
                        }
                    }
                    return new TNumber(a);
                }
            }
            // Length is the total element count, so this tests for a one-element left operand.
            if ((c1.unit.Length == 1) && (c2.unit.Length != 1))
            {
                for (int j = 0; j < a.unit.GetLength(1); j++)
                {
                    for (int num3 = 0; num3 < a.unit.GetLength(0); num3++)
                    {
                        a.unit[num3, j] = (TComplex) (((TNumber) c1.unit[0, 0]) * ((TNumber) c2.unit[num3, j]));
                    }
                }
            }
            else if ((c2.unit.Length == 1) && (c1.unit.Length != 1))
            {
                for (int k = 0; k < a.unit.GetLength(1); k++)
                {
                    for (int num5 = 0; num5 < a.unit.GetLength(0); num5++)
                    {
                        a.unit[num5, k] = (TComplex) (((TNumber) c1.unit[num5, k]) * ((TNumber) c2.unit[0, 0]));
                    }
                }
            }
            else
            {
                // Reached when neither or both operands have one element. Two column vectors of
                // equal height give their plain dot product as a scalar, with no conjugation:
                // [1;2;3] and [4;5;6] give 4+10+18 = 32. Two 1x1 matrices also land here and give
                // their single product.
                if ((c2.unit.GetLength(1) == 1) && ((c1.unit.GetLength(1) == 1) && (c2.unit.GetLength(0) == c1.unit.GetLength(0))))
                {
                    TComplex num7 = new TComplex(0.0, 0.0);
                    for (int m = 0; m < a.unit.GetLength(0); m++)
                    {
                        num7 = (TComplex) (((TNumber) num7) + (((TNumber) c1.unit[m, 0]) * ((TNumber) c2.unit[m, 0])));
                    }
                    return new TNumber(num7);
                }
                throw new Exception(torronex.LangSelection.LanguageCanvas[0x3d]);
            }
            return new TNumber(a);
        }

        /// <summary>
        /// Element-wise when the shapes are equal, two 1x1 matrices included. A 1x1 operand is
        /// broadcast as a scalar. Other shape mixes throw.
        /// </summary>
        public static TNumber operator +(TMatrix c1, TMatrix c2)
        {
            TMatrix a = new TMatrix(new TComplex[Math.Max(c1.unit.GetLength(0), c2.unit.GetLength(0)), Math.Max(c1.unit.GetLength(1), c2.unit.GetLength(1))]);
            if ((c1.unit.GetLength(0) == c2.unit.GetLength(0)) && (c1.unit.GetLength(1) == c2.unit.GetLength(1)))
            {
                // The c2.Length clause is what admits two 1x1 operands. When the shapes match and
                // c1 is 1x1, c2 is 1x1 as well.
                if ((c1.unit.GetLength(0) != 1) || (c1.unit.GetLength(1) != 1) || (c2.unit.Length == 1))
                {
                    for (int i = 0; i < a.unit.GetLength(1); i++)
                    {
                        for (int k = 0; k < a.unit.GetLength(0); k++)
                        {
                            a.unit[k, i] = (TComplex) (((TNumber) c1.unit[k, i]) + ((TNumber) c2.unit[k, i]));
                        }
                    }
                    return new TNumber(a);
                }
            }
            // One-element left operand. Its value is added to each element of c2, and the result
            // takes c2's shape through the placeholder sizing.
            if (((c1.unit.GetLength(0) * c1.unit.GetLength(1)) == 1) && ((c2.unit.GetLength(0) * c2.unit.GetLength(1)) != 1))
            {
                for (int j = 0; j < a.unit.GetLength(1); j++)
                {
                    for (int num3 = 0; num3 < a.unit.GetLength(0); num3++)
                    {
                        a.unit[num3, j] = (TComplex) (((TNumber) c1.unit[0, 0]) + ((TNumber) c2.unit[num3, j]));
                    }
                }
            }
            else if (((c2.unit.GetLength(0) * c2.unit.GetLength(1)) == 1) && ((c1.unit.GetLength(0) * c1.unit.GetLength(1)) != 1))
            {
                for (int k = 0; k < a.unit.GetLength(1); k++)
                {
                    for (int num5 = 0; num5 < a.unit.GetLength(0); num5++)
                    {
                        a.unit[num5, k] = (TComplex) (((TNumber) c1.unit[num5, k]) + ((TNumber) c2.unit[0, 0]));
                    }
                }
            }
            else
            {
                throw new Exception(torronex.LangSelection.LanguageCanvas[60]);
            }
            return new TNumber(a);
        }

        /// <summary>
        /// Uses the same shape rules as addition, broadcasting a one-element operand on either
        /// side. Order is kept, so with c1 = 10 and c2 = [1 2] the result is [9 8].
        /// </summary>
        public static TNumber operator -(TMatrix c1, TMatrix c2)
        {
            TMatrix a = new TMatrix(new TComplex[Math.Max(c1.unit.GetLength(0), c2.unit.GetLength(0)), Math.Max(c1.unit.GetLength(1), c2.unit.GetLength(1))]);
            if ((c1.unit.GetLength(0) == c2.unit.GetLength(0)) && (c1.unit.GetLength(1) == c2.unit.GetLength(1)))
            {
                if ((c1.unit.GetLength(0) != 1) || (c1.unit.GetLength(1) != 1))
                {
                    for (int i = 0; i < a.unit.GetLength(1); i++)
                    {
                        for (int k = 0; k < a.unit.GetLength(0); k++)
                        {
                            a.unit[k, i] = (TComplex) (((TNumber) c1.unit[k, i]) - ((TNumber) c2.unit[k, i]));
                        }
                    }
                    return new TNumber(a);
                }
            }
            if (((c1.unit.GetLength(0) * c1.unit.GetLength(1)) == 1) && ((c2.unit.GetLength(0) * c2.unit.GetLength(1)) != 1))
            {
                for (int j = 0; j < a.unit.GetLength(1); j++)
                {
                    for (int num3 = 0; num3 < a.unit.GetLength(0); num3++)
                    {
                        a.unit[num3, j] = (TComplex) (((TNumber) c1.unit[0, 0]) - ((TNumber) c2.unit[num3, j]));
                    }
                }
            }
            else if (((c2.unit.GetLength(0) * c2.unit.GetLength(1)) == 1) && ((c1.unit.GetLength(0) * c1.unit.GetLength(1)) != 1))
            {
                for (int k = 0; k < a.unit.GetLength(1); k++)
                {
                    for (int num5 = 0; num5 < a.unit.GetLength(0); num5++)
                    {
                        a.unit[num5, k] = (TComplex) (((TNumber) c1.unit[num5, k]) - ((TNumber) c2.unit[0, 0]));
                    }
                }
            }
            else
            {
                throw new Exception(torronex.LangSelection.LanguageCanvas[60]);
            }
            return new TNumber(a);
        }

        public static TNumber operator /(TMatrix c1, TMatrix c2)
        {
            TMatrix value = new TMatrix(new TComplex[Math.Max(c1.unit.GetLength(0), c2.unit.GetLength(0)), Math.Max(c1.unit.GetLength(1), c2.unit.GetLength(1))]);
            // Two cases multiply c1 by the matrix MatDec returns in "obr" mode for c2: equal
            // shapes other than 1x1, or a one-element dividend over a larger divisor. MatDec
            // throws unless c2 is square, and it resets c2's det, detrev and rank fields.
            if (((c1.unit.GetLength(0) == c2.unit.GetLength(0)) && ((c1.unit.GetLength(1) == c2.unit.GetLength(1)) && ((c1.unit.GetLength(0) != 1) || (c1.unit.GetLength(1) != 1)))) || (((c1.unit.GetLength(0) * c1.unit.GetLength(1)) == 1) && ((c2.unit.GetLength(0) * c2.unit.GetLength(1)) != 1)))
            {
                // The product's TNumber is cast back to TMatrix through the TNumber conversion
                // below. A one-element c1 is broadcast by the multiplication's scalar branch.
                value = (TMatrix) (((TNumber) c1) * ((TNumber) c2.MatDec("obr", 0, 0)));
            }
            else if ((c2.unit.Length == 1) && (c1.unit.Length != 1))
            {
                for (int i = 0; i < value.unit.GetLength(1); i++)
                {
                    for (int k = 0; k < value.unit.GetLength(0); k++)
                    {
                        value.unit[k, i] = (TComplex) (((TNumber) c1.unit[k, i]) / ((TNumber) c2.unit[0, 0]));
                    }
                }
            }
            else if (c2.unit.GetLength(0) != c2.unit.GetLength(1))
            {
                throw new Exception(torronex.LangSelection.LanguageCanvas[62]);
            }
            else
            {
                throw new Exception(torronex.LangSelection.LanguageCanvas[61]);
            }
            return new TNumber(value);
        }

        /// <summary>
        /// Unequal shapes compare false without looking at elements. Otherwise each pair of
        /// elements is compared with TComplex's != operator.
        /// </summary>
        public static bool operator ==(TMatrix c1, TMatrix c2)
        {
            if ((c1.unit.GetLength(0) != c2.unit.GetLength(0)) || (c1.unit.GetLength(1) != c2.unit.GetLength(1)))
            {
                return false;
            }
            for (int i = 0; i < c1.unit.GetLength(1); i++)
            {
                for (int k = 0; k < c1.unit.GetLength(0); k++)
                {
                    if (c1.unit[k, i] != c2.unit[k, i])
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public static bool operator !=(TMatrix c1, TMatrix c2)
        {
            return !(c1 == c2);
        }

        public static implicit operator TMatrix(double value)
        {
            return new TMatrix(value);
        }

        public static implicit operator TMatrix(TDouble value)
        {
            return new TMatrix(value);
        }

        public static implicit operator TMatrix(TDrob value)
        {
            return new TMatrix(value);
        }

        public static implicit operator TMatrix(TInfinity value)
        {
            return new TMatrix(value);
        }

        public static implicit operator TMatrix(TComplex value)
        {
            return new TMatrix(value);
        }

        /// <summary>
        /// Unwraps a TNumber by its type tag. Scalar kinds go through the conversions above. A
        /// TMatrix tag returns the stored object itself, not a copy. Any other tag throws.
        /// </summary>
        public static implicit operator TMatrix(TNumber value)
        {
            switch (value.type)
            {
                case EquVar.TDouble:
                    return (TMatrix) ((TDouble) value.obj);

                case EquVar.TComplex:
                    return (TMatrix) ((TComplex) value.obj);

                case EquVar.TDrob:
                    return (TMatrix) ((TDrob) value.obj);

                case EquVar.TInfinity:
                    return (TMatrix) ((TInfinity) value.obj);

                case EquVar.TMatrix:
                    return (TMatrix) value.obj;
            }
            throw new Exception(torronex.LangSelection.LanguageCanvas[6]);
        }

        /// <summary>
        /// Defers to the base class, not to the element-wise == above. GetHashCode does the same.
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
        /// Performs one elimination step on row y against pivot row z, with no division. The first
        /// array is the working copy and the second a snapshot of it. Reading the factor rev3[y, z]
        /// from the snapshot keeps it fixed while row y is overwritten column by column from k. Row
        /// y becomes pivot times row y minus factor times row z. That scales the determinant by the
        /// pivot, so detrev records the pivot. Example: rows [2 1] and [4 3] give row y = [2*4-4*2,
        /// 2*3-4*1] = [0 2] and detrev 2.
        /// </summary>
        private TMatrix Gauss(TComplex[,] rev2, TComplex[,] rev3, int y, int z, int ss, int pp, int k)
        {
            for (int i = k; i < ss; i++)
            {
                rev2[y, i] = (TComplex) ((((TNumber) rev2[z, z]) * ((TNumber) rev3[y, i])) - (((TNumber) rev3[y, z]) * ((TNumber) rev2[z, i])));
            }
            this.detrev = (TComplex) (((TNumber) this.detrev) * ((TNumber) rev2[z, z]));
            // Copies the updated working array back into the snapshot, pp rows by ss columns, so
            // the next step reads current values.
            for (int j = 0; j < ss; j++)
            {
                for (int num3 = 0; num3 < pp; num3++)
                {
                    rev3[num3, j] = rev2[num3, j];
                }
            }
            // Wraps the same working array, not a copy. The forward pass keeps its unit, and the
            // backward pass ignores it because the array was changed in place.
            return new TMatrix(rev2);
        }

        /// <summary>
        /// Shared elimination routine chosen by an exact match on the type string: "det", "minor",
        /// "alg", "vminor", "rank" or "obr". row and col are one-based and used only by the minor
        /// modes. It builds a working array rev and a snapshot rev2, eliminates below the diagonal,
        /// and for "obr" and "rank" also eliminates above it. An unrecognized string follows the
        /// "det" path but skips the square check.
        /// </summary>
        private TMatrix MatDec(string type, int row, int col)
        {
            // Every mode starts from det = detrev = 1. Results of an earlier call on this instance
            // are overwritten.
            this.detrev = (TComplex) 1.0;
            this.det = (TComplex) 1.0;
            this.rank = 1;
            if (((type == "det") || (type == "alg")) || (((type == "vminor") || (type == "minor")) || (type == "obr")))
            {
                if (this.unit.GetLength(0) != this.unit.GetLength(1))
                {
                    throw new Exception(torronex.LangSelection.LanguageCanvas[0x41]);
                }
            }
            int length = this.unit.GetLength(0);
            int num2 = this.unit.GetLength(1);
            if (type == "obr")
            {
                // Leaves room for an identity block to the right of the matrix.
                num2 = this.unit.GetLength(1) * 2;
            }
            if ((type == "vminor") || ((type == "minor") || (type == "alg")))
            {
                // The minor modes work on the matrix with one row and one column removed.
                num2--;
                length--;
            }
            TComplex[,] rev = new TComplex[length, num2];
            TComplex[,] rev2 = new TComplex[length, num2];
            // Placeholder. It is replaced by the right half in "obr" mode, or by rev in modes that
            // return the eliminated array.
            TComplex[,] rev3 = new TComplex[1, 1];
            if ((type == "vminor") || ((type == "minor") || (type == "alg")))
            {
                if (type == "alg")
                {
                    // Cofactor sign stored in det so that the later diagonal product carries it.
                    // For row 2 and col 3 the sign is (-1)^5 = -1.
                    this.det = new TComplex(Math.Pow(-1.0, (double) (row + col)), 0.0);
                }
                int num3 = 0;
                int num4 = 0;
                // Walks all original columns and rows, skipping column col-1 and row row-1; num3
                // and num4 are the target row and column. For a 3x3 matrix with row 2 and col 3,
                // it keeps rows 1 and 3 and columns 1 and 2.
                for (int i = 0; i < (num2 + 1); i++)
                {
                    num3 = 0;
                    if (i != (col - 1))
                    {
                        for (int num7 = 0; num7 < (length + 1); num7++)
                        {
                            if (num7 != (row - 1))
                            {
                                rev[num3, num4] = rev2[num3, num4] = this.unit[num7, i];
                                num3++;
                            }
                        }
                        num4++;
                    }
                }
                if (type == "vminor")
                {
                    return new TMatrix(rev);
                }
                // From here the minor is treated as a determinant. At the end rev is returned for
                // it.
                type = "det";
            }
            else if (type == "rank")
            {
                // Rank works on the matrix unchanged, so it needs no square shape.
                for (int j = 0; j < num2; j++)
                {
                    for (int num9 = 0; num9 < length; num9++)
                    {
                        rev[num9, j] = rev2[num9, j] = this.unit[num9, j];
                    }
                }
            }
            else
            {
                // Covers "det", "obr" and unrecognized type strings. The matrix is copied into the
                // left columns. When num2 is larger, row r gets a 1 in column length + r and 0
                // elsewhere in the right half.
                for (int k = 0; k < num2; k++)
                {
                    for (int num11 = 0; num11 < length; num11++)
                    {
                        if (k < length)
                        {
                            rev[num11, k] = rev2[num11, k] = this.unit[num11, k];
                        }
                        else if (k == (length + num11))
                        {
                            rev[num11, k] = rev2[num11, k] = (TComplex) 1.0;
                        }
                        else
                        {
                            rev[num11, k] = rev2[num11, k] = (TComplex) 0.0;
                        }
                    }
                }
            }
            // Forward elimination: for each pivot column m, clear the entries below it. An entry
            // counts as zero when its string form is "0".
            for (int m = 0; m < length; m++)
            {
                for (int num13 = m + 1; num13 < length; num13++)
                {
                    if (rev2[num13, m].ToString() != "0")
                    {
                        if (rev[m, m].ToString() != "0")
                        {
                            // Nonzero pivot: row num13 is eliminated directly, and Gauss returns
                            // the same working array.
                            rev = this.Gauss(rev, rev2, num13, m, num2, length, m).unit;
                        }
                        else
                        {
                            // Zero pivot: search upward from the last row for a nonzero in column
                            // m, then swap that row with row m. Both rows are built from the
                            // snapshot so neither overwrites the other mid-swap.
                            for (int num14 = 0; num14 < (length - m); num14++)
                            {
                                if (rev[(length - 1) - num14, m].ToString() != "0")
                                {
                                    for (int num15 = 0; num15 < num2; num15++)
                                    {
                                        rev[m, num15] = rev2[(length - 1) - num14, num15];
                                        rev[(length - 1) - num14, num15] = rev2[m, num15];
                                    }
                                    // Offsets the loop's increment, so row num13 is checked again
                                    // against the new pivot.
                                    num13--;
                                    // Resyncs the snapshot after the swap, as Gauss does after
                                    // each step.
                                    for (int num16 = 0; num16 < num2; num16++)
                                    {
                                        for (int num17 = 0; num17 < length; num17++)
                                        {
                                            rev2[num17, num16] = rev[num17, num16];
                                        }
                                    }
                                    // A row swap flips the determinant's sign. Folding -1 into
                                    // detrev lets the final division undo it.
                                    this.detrev = (TComplex) (this.detrev * (TComplex) (-1.0));
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // det becomes the starting factor times the diagonal product, divided by detrev. With
            // the example in Gauss that is 2 * 2 / 2 = 2, the determinant of [2 1; 4 3].
            for (int n = 0; n < length; n++)
            {
                this.det = (TComplex) (((TNumber) this.det) * ((TNumber) rev[n, n]));
            }
            this.det = (TComplex) (((TNumber) this.det) / ((TNumber) this.detrev));
            if ((type == "obr") || (type == "rank"))
            {
                // In "obr" mode a zero determinant throws before the backward pass.
                if ((this.det.ToString() == "0") && (type == "obr"))
                {
                    throw new Exception(torronex.LangSelection.LanguageCanvas[0x43]);
                }
                // Backward elimination: from the last pivot upward, clear the entries above each
                // nonzero pivot, updating every column from 0.
                for (int num18 = length - 1; num18 >= 0; num18--)
                {
                    for (int num19 = num18 - 1; num19 >= 0; num19--)
                    {
                        if ((rev2[num19, num18].ToString() != "0") && (rev[num18, num18].ToString() != "0"))
                        {
                            this.Gauss(rev, rev2, num19, num18, num2, length, 0);
                        }
                    }
                }
                // Each row whose pivot is nonzero and not 1 is divided by that pivot from the
                // diagonal onward. The divisor comes from the snapshot rev2 because rev[num20,
                // num20] is itself overwritten at the first column.
                for (int num20 = length - 1; num20 >= 0; num20--)
                {
                    if (((rev[num20, num20].ToString() != "1") && (rev2[num20, num20].ToString() != "1")) && (rev2[num20, num20].ToString() != "0"))
                    {
                        for (int num21 = num20; num21 < num2; num21++)
                        {
                            rev[num20, num21] = (TComplex) (((TNumber) rev[num20, num21]) / ((TNumber) rev2[num20, num20]));
                        }
                    }
                }
                if (type == "obr")
                {
                    // Keeps the right half of the augmented array. For a 2x2 input that is columns
                    // 2 and 3 of the 2x4 array.
                    rev3 = new TComplex[length, num2 / 2];
                    for (int num22 = 0; num22 < num2; num22++)
                    {
                        for (int num23 = 0; num23 < length; num23++)
                        {
                            if (num22 >= (num2 / 2))
                            {
                                rev3[num23, num22 - (num2 / 2)] = rev[num23, num22];
                            }
                        }
                    }
                }
                else if (type == "rank")
                {
                    // Counts rows that still hold any nonzero element; the break keeps each row to
                    // one count. The count is returned as a 1x1 matrix.
                    this.rank = 0;
                    for (int num24 = 0; num24 < length; num24++)
                    {
                        for (int num25 = 0; num25 < num2; num25++)
                        {
                            if (rev[num24, num25].ToString() != "0")
                            {
                                this.rank++;
                                break;
                            }
                        }
                    }
                    return new TMatrix((double) this.rank);
                }
            }
            else
            {
                // The determinant and minor modes return the eliminated working array, though
                // their callers read det instead.
                rev3 = rev;
            }
            return new TMatrix(rev3);
        }

        /// <summary>
        /// Determinant of the matrix with row row and column col removed, both one-based. Bounds
        /// are checked here and a 1x1 matrix is rejected. A non-square matrix throws from MatDec.
        /// The answer is the det field MatDec has just set.
        /// </summary>
        public TComplex Minor(int row, int col)
        {
            if ((this.unit.GetLength(0) < row) || ((this.unit.GetLength(1) < col) || ((row < 1) || (col < 1))))
            {
                throw new Exception(torronex.LangSelection.LanguageCanvas[0x44]);
            }
            if ((this.unit.GetLength(0) < 2) && (this.unit.GetLength(1) < 2))
            {
                throw new Exception(torronex.LangSelection.LanguageCanvas[0x45]);
            }
            this.MatDec("minor", row, col);
            return this.det;
        }

        /// <summary>
        /// Needs a TDouble exponent n. A negative n starts from this matrix's "obr" result, zero
        /// from an identity, and a positive n from the matrix itself. The start is then multiplied
        /// in repeatedly: n = 3 runs the loop for i = 1 and 2 to give three factors, and n = -2
        /// squares the "obr" result. For n = 0 the loop does not run and the identity is returned.
        /// </summary>
        public TNumber Power(TNumber value)
        {
            if (value.type != EquVar.TDouble)
            {
                throw new Exception(torronex.LangSelection.LanguageCanvas[0x40]);
            }
            TDouble num = (TDouble) value.obj;
            TMatrix matrix = new TMatrix(this.unit);
            if (num.D < 0.0)
            {
                // MatDec runs on a fresh wrapper so that this matrix's det, detrev and rank are
                // not reset. The wrapper shares the array, which MatDec only reads.
                matrix.unit = new TMatrix(this.unit).MatDec("obr", 0, 0).unit;
            }
            else if (num.D == 0.0)
            {
                // The identity is written into a new array, so this matrix keeps its elements.
                matrix.unit = new TComplex[this.unit.GetLength(0), this.unit.GetLength(1)];
                for (int j = 0; j < this.unit.GetLength(1); j++)
                {
                    for (int k = 0; k < this.unit.GetLength(0); k++)
                    {
                        if (j == k)
                        {
                            matrix.unit[k, j] = (TComplex) 1.0;
                        }
                        else
                        {
                            matrix.unit[k, j] = (TComplex) 0.0;
                        }
                    }
                }
            }
            // Separate wrapper over the start array. Each product builds a new array, so
            // matrix.unit stays the base factor throughout.
            TMatrix matrix2 = new TMatrix(matrix.unit);
            for (int i = 1; i < Math.Abs(num.D); i++)
            {
                matrix2 = (TMatrix) (matrix2 * matrix);
            }
            return new TNumber(matrix2);
        }

        /// <summary>
        /// The result is columns by rows, with [i, k] taken from [k, i]. Elements are placed as
        /// they are, not converted.
        /// </summary>
        public TMatrix Transpose()
        {
            TMatrix matrix = new TMatrix(new TComplex[this.unit.GetLength(1), this.unit.GetLength(0)]);
            for (int i = 0; i < this.unit.GetLength(1); i++)
            {
                for (int k = 0; k < this.unit.GetLength(0); k++)
                {
                    matrix.unit[i, k] = this.unit[k, i];
                }
            }
            return matrix;
        }
        
		/// <summary>
		/// Cross product of two 3x1 column vectors, returned as 3x1; any other shape throws.
		/// Example: (1,0,0) and (0,1,0) give (0,0,1), since the last entry is 1*1 - 0*0.
		/// </summary>
		public TMatrix VMultiplication(TMatrix value)
        {
            if ((((this.unit.GetLength(0) == 3) && (this.unit.GetLength(1) == 1)) && (value.unit.GetLength(0) == 3)) && (value.unit.GetLength(1) == 1))
            {
                TComplex[,] rev = new TComplex[3, 1];
                rev[0, 0] = (TComplex) (((this.unit[1, 0] * value.unit[2, 0]) - (this.unit[2, 0] * value.unit[1, 0])));
                rev[1, 0] = (TComplex) (((this.unit[2, 0] * value.unit[0, 0]) - (this.unit[0, 0] * value.unit[2, 0])));
                rev[2, 0] = (TComplex) (((this.unit[0, 0] * value.unit[1, 0]) - (this.unit[1, 0] * value.unit[0, 0])));
                return new TMatrix(rev);
            }
            throw new Exception(torronex.LangSelection.LanguageCanvas[0x3f]);
        }

        /// <summary>
        /// Sums the diagonal of a square matrix. A non-square matrix throws with the same message
        /// index MatDec uses for its square check.
        /// </summary>
        public TComplex Trace()
        {
            if (this.unit.GetLength(0) == this.unit.GetLength(1))
            {
                TComplex num = new TComplex(0.0, 0.0);
                for (int i = 0; i < this.unit.GetLength(1); i++)
                {
                    num = (TComplex) (num + this.unit[i, i]);
                }
                return num;
            }
            throw new Exception(torronex.LangSelection.LanguageCanvas[0x41]);
        }

        /// <summary>
        /// A tall matrix is transposed first, so MatDec eliminates one with no more rows than
        /// columns. The rank comes back as the single element of the returned matrix.
        /// </summary>
        public TDouble Rank()
        {
            if (this.unit.GetLength(0) > this.unit.GetLength(1))
            {
                return this.Transpose().MatDec("rank", 0, 0).unit[0, 0].Re.num;
            }
            return this.MatDec("rank", 0, 0).unit[0, 0].Re.num;
        }

        /// <summary>
        /// The returned array is ignored; the value is the det field MatDec leaves behind. A
        /// non-square matrix throws from MatDec.
        /// </summary>
        public TComplex Determinant()
        {
            this.MatDec("det", 0, 0);
            return this.det;
        }

        /// <summary>
        /// Tracks the real and imaginary parts separately, so the result can mix parts of different
        /// elements: 1+5i and 3+2i give 3+5i. It needs at least one element, since it starts from
        /// [0, 0].
        /// </summary>
        public TNumber Max()
        {
            TComplex num = new TComplex(this.unit[0, 0]);
            for (int i = 0; i < this.unit.GetLength(1); i++)
            {
                for (int k = 0; k < this.unit.GetLength(0); k++)
                {
                    if (this.unit[k, i].Re > num.Re)
                    {
                        num.Re = this.unit[k, i].Re;
                    }
                    if (this.unit[k, i].Im > num.Im)
                    {
                        num.Im = this.unit[k, i].Im;
                    }
                }
            }
            return (TNumber) num;
        }

        /// <summary>
        /// Mirrors Max, taking the smallest real part and the smallest imaginary part
        /// independently: 1+5i and 3+2i give 1+2i.
        /// </summary>
        public TNumber Min()
        {
            TComplex num = new TComplex(this.unit[0, 0]);
            for (int i = 0; i < this.unit.GetLength(1); i++)
            {
                for (int k = 0; k < this.unit.GetLength(0); k++)
                {
                    if (this.unit[k, i].Re < num.Re)
                    {
                        num.Re = this.unit[k, i].Re;
                    }
                    if (this.unit[k, i].Im < num.Im)
                    {
                        num.Im = this.unit[k, i].Im;
                    }
                }
            }
            return (TNumber) num;
        }

        /// <summary>
        /// Builds a same-shaped matrix holding each element's real part converted back to TComplex.
        /// Im below does the same with imaginary parts.
        /// </summary>
        public TMatrix Re()
        {
            TMatrix matrix = new TMatrix(new TComplex[this.unit.GetLength(0), this.unit.GetLength(1)]);
            for (int i = 0; i < this.unit.GetLength(1); i++)
            {
                for (int k = 0; k < this.unit.GetLength(0); k++)
                {
                    matrix.unit[k, i] = (TComplex) this.unit[k, i].Re;
                }
            }
            return matrix;
        }

        public TMatrix Im()
        {
            TMatrix matrix = new TMatrix(new TComplex[this.unit.GetLength(0), this.unit.GetLength(1)]);
            for (int i = 0; i < this.unit.GetLength(1); i++)
            {
                for (int k = 0; k < this.unit.GetLength(0); k++)
                {
                    matrix.unit[k, i] = (TComplex) this.unit[k, i].Im;
                }
            }
            return matrix;
        }

        /// <summary>
        /// Takes a one-based row index and returns a 1 by columns matrix holding that row's
        /// elements. An out-of-range index throws.
        /// </summary>
        public TMatrix Row(int value)
        {
            if ((this.unit.GetLength(0) < value) || (value < 1))
            {
                throw new Exception(torronex.LangSelection.LanguageCanvas[0x44]);
            }
            TMatrix matrix = new TMatrix(new TComplex[1, this.unit.GetLength(1)]);
            for (int i = 0; i < this.unit.GetLength(1); i++)
            {
                matrix.unit[0, i] = this.unit[value - 1, i];
            }
            return matrix;
        }

        /// <summary>
        /// One-based column counterpart of Row, returning a rows by 1 matrix.
        /// </summary>
        public TMatrix Col(int value)
        {
            if ((this.unit.GetLength(1) < value) || (value < 1))
            {
                throw new Exception(torronex.LangSelection.LanguageCanvas[0x44]);
            }
            TMatrix matrix = new TMatrix(new TComplex[this.unit.GetLength(0), 1]);
            for (int i = 0; i < this.unit.GetLength(0); i++)
            {
                matrix.unit[i, 0] = this.unit[i, value - 1];
            }
            return matrix;
        }

        /// <summary>
        /// Returns the element at a one-based row and column, bounds-checked with the same message
        /// index as Row and Col.
        /// </summary>
        public TComplex El(int row, int col)
        {
            if ((this.unit.GetLength(0) < row) || ((this.unit.GetLength(1) < col) || ((row < 1) || (col < 1))))
            {
                throw new Exception(torronex.LangSelection.LanguageCanvas[0x44]);
            }
            return this.unit[row - 1, col - 1];
        }

        /// <summary>
        /// Returns the submatrix without the given row and column. MatDec's "vminor" mode builds it
        /// and returns before any elimination, and a non-square matrix throws there.
        /// </summary>
        public TMatrix VMinor(int row, int col)
        {
            if ((this.unit.GetLength(0) < row) || ((this.unit.GetLength(1) < col) || ((row < 1) || (col < 1))))
            {
                throw new Exception(torronex.LangSelection.LanguageCanvas[0x44]);
            }
            if ((this.unit.GetLength(0) < 2) && (this.unit.GetLength(1) < 2))
            {
                throw new Exception(torronex.LangSelection.LanguageCanvas[0x45]);
            }
            return this.MatDec("vminor", row, col);
        }

        /// <summary>
        /// Runs the same checks as Minor. MatDec's "alg" mode seeds det with (-1)^(row+col), so the
        /// result is the minor carrying that sign.
        /// </summary>
        public TComplex Alg(int row, int col)
        {
            if ((this.unit.GetLength(0) < row) || ((this.unit.GetLength(1) < col) || ((row < 1) || (col < 1))))
            {
                throw new Exception(torronex.LangSelection.LanguageCanvas[0x44]);
            }
            if ((this.unit.GetLength(0) < 2) && (this.unit.GetLength(1) < 2))
            {
                throw new Exception(torronex.LangSelection.LanguageCanvas[0x45]);
            }
            this.MatDec("alg", row, col);
            return this.det;
        }

        /// <summary>
        /// Total element count, rows times columns, returned as a double.
        /// </summary>
        public double Length()
        {
            return (double) this.unit.Length;
        }

        /// <summary>
        /// Only a one-element matrix converts. Anything larger gives NaN instead of throwing.
        /// </summary>
        public double ToDouble()
        {
            if (this.unit.Length == 1)
            {
                return this.unit[0, 0].ToDouble();
            }
            return double.NaN;
        }

        /// <summary>
        /// For more than one element, it emits each element's EquImage items in row-major order. It
        /// then adds the row count, the column count, and a function item named by Functions[0x28],
        /// the same entry 40 that ToString uses, with the count unit.Length + 2. A single element
        /// yields just its own items.
        /// </summary>
        public EquImage[] ToEI()
        {
            if (this.unit.Length != 1)
            {
                System.Collections.Stack semantics = new System.Collections.Stack();
                for (int i = 0; i < this.unit.GetLength(0); i++)
                {
                    for (int j = 0; j < this.unit.GetLength(1); j++)
                    {
                        EquImage[] imageArray = this.unit[i, j].ToEI();
                        for (int x = 0; x < imageArray.Length; x++)
                        {
                            semantics.Push(imageArray[x]);
                        }
                    }
                }
                EquImage[] array = new EquImage[semantics.Count + 3];
                // Popping into descending indexes undoes the stack's reversal and restores
                // row-major order. The last three slots stay free for the trailing items.
                for (int k = semantics.Count - 1; k >= 0; k--)
                {
                    array[k] = (EquImage) semantics.Pop();
                }
                array[array.Length - 3] = new EquImage(this.unit.GetLength(0).ToString(), EquType.Operand, 0);
                array[array.Length - 2] = new EquImage(this.unit.GetLength(1).ToString(), EquType.Operand, 0);
                array[array.Length - 1] = new EquImage(torronex.LangSelection.Functions[0x28], EquType.Function, (this.unit.Length + 2));
                return array;
            }
            return this.unit[0, 0].ToEI();
        }

        /// <summary>
        /// One element prints as that element. Otherwise the output is the function name, the
        /// elements row by row, then the row and column counts, all separated by ';': a 2x2 [1 2; 3
        /// 4] prints as name(1;2;3;4;2;2).
        /// </summary>
        public override string ToString()
        {
            if ((this.unit.GetLength(0) * this.unit.GetLength(1)) == 1)
            {
                return this.unit[0, 0].ToString();
            }
            string str = torronex.LangSelection.Functions[40] + "(";
            for (int i = 0; i < this.unit.GetLength(0); i++)
            {
                for (int j = 0; j < this.unit.GetLength(1); j++)
                {
                    str = str + this.unit[i, j].ToString() + ";";
                }
            }
            return string.Concat(new object[] { str, this.unit.GetLength(0), ";", this.unit.GetLength(1), ")" });
        }

        /// <summary>
        /// Writes plain text with elements separated by spaces and rows by newlines, with trailing
        /// separators trimmed: [1 2; 3 4] gives "1 2\n3 4".
        /// </summary>
        internal string Export()
        {
            string str = "";
            for (int i = 0; i < this.unit.GetLength(0); i++)
            {
                for (int j = 0; j < this.unit.GetLength(1); j++)
                {
                    str = str + this.unit[i, j].ToString() + " ";
                }
                str = str.TrimEnd(new char[] { ' ' }) + "\n";
            }
            return str.TrimEnd(new char[] { '\n' });
        }

        internal void Import()
        {
        }
    }
}
