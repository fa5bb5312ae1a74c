namespace TalviMex.Math.Numeric
{
    using TalviMex.Manager;

    /// <summary>
    /// The matrix functions of TalviMex.Math.Numeric.TMatrix that Expression reaches through TNumber.
    /// Each one needs a matrix; any other kind throws ArgumentMustBeMatrixOrVector.
    /// </summary>
    public partial class TNumber
    {
        private TMatrix MatrixOnly()
        {
            if (obj is TMatrix)
            {
                return (TMatrix)obj;
            }
            throw new EvaluationException(Errors.ArgumentMustBeMatrixOrVector);
        }

        /// <summary>Values of a one-column or one-row matrix, in order.</summary>
        private static double[] Values(BaseEntry value)
        {
            if (!(value is TMatrix))
            {
                throw new EvaluationException(Errors.ArgumentMustBeVector);
            }
            TMatrix m = (TMatrix)value;
            if (m.unit.GetLength(0) != 1 && m.unit.GetLength(1) != 1)
            {
                throw new EvaluationException(Errors.ArgumentMustBeVector);
            }
            double[] res = new double[m.unit.Length];
            int k = 0;
            for (int i = 0; i < m.unit.GetLength(0); i++)
            {
                for (int j = 0; j < m.unit.GetLength(1); j++)
                {
                    res[k++] = m.unit[i, j].obj.ToDouble();
                }
            }
            return res;
        }

        /// <summary>Element index (1-based) of a vector: along a row vector, else down the first column.</summary>
        public TNumber El(int index)
        {
            if (obj is TMatrix && ((TMatrix)obj).unit.GetLength(0) == 1)
            {
                return El(1, index);
            }
            return El(index, 1);
        }

        /// <summary>Roots of the polynomial whose coefficients (constant term first) this column holds.</summary>
        public TNumber PolyRoots()
        {
            return (TNumber)MatrixOnly().PolyRoots();
        }

        public TNumber NormI()
        {
            return MatrixOnly().NormI();
        }

        public TNumber Norm1()
        {
            return MatrixOnly().Norm1();
        }

        public TNumber NormE()
        {
            return MatrixOnly().NormE();
        }

        public TNumber Sort()
        {
            return (TNumber)MatrixOnly().Sort();
        }

        public TNumber Reverse()
        {
            return (TNumber)MatrixOnly().Reverse();
        }

        /// <summary>Orders the columns by row value (1-based).</summary>
        public TNumber RSort(TNumber value)
        {
            return (TNumber)MatrixOnly().RSort(System.Convert.ToInt32(value.obj.ToDouble()) - 1);
        }

        /// <summary>Orders the rows by column value (1-based).</summary>
        public TNumber CSort(TNumber value)
        {
            return (TNumber)MatrixOnly().CSort(System.Convert.ToInt32(value.obj.ToDouble()) - 1);
        }

        /// <summary>Magnitude spectrum of the first value points of this vector.</summary>
        public TNumber FFT(TNumber value)
        {
            MatrixOnly();
            return (TNumber)((TMatrix)obj).FFT(Values(obj), System.Convert.ToInt32(value.obj.ToDouble()), 0);
        }

        /// <summary>Linear interpolation at x; this vector holds the abscissas and y the ordinates.</summary>
        public TNumber Linterp(BaseEntry y, BaseEntry x)
        {
            return (TNumber)MatrixOnly().Linterp(Values(obj), Values(y), x.ToDouble());
        }

        /// <summary>Cubic spline interpolation at x; this vector holds the abscissas and y the ordinates.</summary>
        public TNumber Cinterp(BaseEntry y, BaseEntry x)
        {
            return (TNumber)MatrixOnly().Cinterp(Values(obj), Values(y), x.ToDouble());
        }

        /// <summary>Akima spline interpolation at x; this vector holds the abscissas and y the ordinates.</summary>
        public TNumber Ainterp(BaseEntry y, BaseEntry x)
        {
            return (TNumber)MatrixOnly().Ainterp(Values(obj), Values(y), x.ToDouble());
        }
    }
}
