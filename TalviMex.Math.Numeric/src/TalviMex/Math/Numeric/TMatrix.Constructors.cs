namespace TalviMex.Math.Numeric
{
    public partial class TMatrix
    {
        /// <summary>A 1×1 matrix holding value.</summary>
        public TMatrix(double value) : this(new TNumber[,] { { (TNumber)value } }) { }

        /// <summary>A 1×1 matrix holding value.</summary>
        public TMatrix(TDouble value) : this(new TNumber[,] { { (TNumber)value } }) { }

        /// <summary>A 1×1 matrix holding value.</summary>
        public TMatrix(TFraction value) : this(new TNumber[,] { { (TNumber)value } }) { }

        /// <summary>A 1×1 matrix holding value.</summary>
        public TMatrix(TInfinity value) : this(new TNumber[,] { { (TNumber)value } }) { }

        /// <summary>A 1×1 matrix holding value.</summary>
        public TMatrix(TComplex value) : this(new TNumber[,] { { (TNumber)value } }) { }

        /// <summary>Shares value's elements rather than copying them.</summary>
        public TMatrix(TMatrix value) : this(value.unit) { }

        /// <summary>A matrix of the given complex elements; an empty (null) element stays empty.</summary>
        public TMatrix(TComplex[,] value) : this(new TNumber[value.GetLength(0), value.GetLength(1)])
        {
            for (int i = 0; i < value.GetLength(0); i++)
            {
                for (int j = 0; j < value.GetLength(1); j++)
                {
                    if ((object)value[i, j] != null)
                    {
                        this.unit[i, j] = (TNumber)value[i, j];
                    }
                }
            }
        }
    }
}
