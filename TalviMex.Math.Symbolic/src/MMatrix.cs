using TalviMex.Manager;

namespace TalviMex.Math.Symbolic
{
	/// <summary>
	/// A symbolic matrix: the Mat function whose items are the elements row by row, then the
	/// number of rows and the number of columns, as the terms of a matrix are laid out.
	/// </summary>
	public class MMatrix : MItem
	{
		public MMatrix(MItem value) : base(value.Items, Functions.Mat, TermType.Function, TermOrigin.UserDefined, value.Negative, value.Inverse) { }

		public MMatrix(MItem[] items, bool negative, bool inverse) : base(items, Functions.Mat, TermType.Function, TermOrigin.UserDefined, negative, inverse) { }

		/// <summary>
		/// A rows by columns matrix whose elements are zero until set.
		/// </summary>
		public MMatrix(bool negative, bool inverse, int rows, int columns) : base(new MItem[0], Functions.Mat, TermType.Function, TermOrigin.UserDefined, negative, inverse)
		{
			MItem[] items = new MItem[rows * columns + 2];
			for (int i = 0; i < rows * columns; i++)
				items[i] = 0;
			items[rows * columns] = rows;
			items[rows * columns + 1] = columns;
			Items = items;
		}

		public int Rows
		{
			get { return (int)Items[Items.Length - 2].ToDouble(); }
		}

		public int Columns
		{
			get { return (int)Items[Items.Length - 1].ToDouble(); }
		}

		public MItem this[int row, int column]
		{
			get { return Items[row * Columns + column]; }
			set { Items[row * Columns + column] = value; }
		}

		// Element with the matrix's own sign on it.
		MItem Element(int row, int column)
		{
			return Negative ? -this[row, column] : this[row, column];
		}

		static MMatrix Apply(MMatrix c1, System.Func<MItem, MItem> action)
		{
			MMatrix result = new MMatrix(false, false, c1.Rows, c1.Columns);
			for (int i = 0; i < c1.Rows; i++)
				for (int j = 0; j < c1.Columns; j++)
					result[i, j] = action(c1.Element(i, j));
			return result;
		}

		public static MItem operator +(MMatrix c1, MMatrix c2)
		{
			if (c1.Rows != c2.Rows || c1.Columns != c2.Columns)
				throw new EvaluationException(Errors.MatricesDoNotMatch);
			MMatrix result = new MMatrix(false, false, c1.Rows, c1.Columns);
			for (int i = 0; i < c1.Rows; i++)
				for (int j = 0; j < c1.Columns; j++)
					result[i, j] = c1.Element(i, j) + c2.Element(i, j);
			return result;
		}

		/// <summary>
		/// A scalar is added to every element.
		/// </summary>
		public static MItem operator +(MMatrix c1, MItem c2)
		{
			return Apply(c1, e => e + c2);
		}

		public static MItem operator +(MItem c1, MMatrix c2)
		{
			return Apply(c2, e => c1 + e);
		}

		public static MItem operator *(MMatrix c1, MMatrix c2)
		{
			if (c1.Columns != c2.Rows)
				throw new EvaluationException(Errors.NumberOfRowsOrColumnsDoNotMatch);
			MMatrix result = new MMatrix(false, false, c1.Rows, c2.Columns);
			for (int i = 0; i < c1.Rows; i++)
				for (int j = 0; j < c2.Columns; j++)
				{
					MItem sum = c1.Element(i, 0) * c2.Element(0, j);
					for (int k = 1; k < c1.Columns; k++)
						sum = sum + c1.Element(i, k) * c2.Element(k, j);
					result[i, j] = sum;
				}
			return result;
		}

		public static MItem operator *(MMatrix c1, MItem c2)
		{
			return Apply(c1, e => e * c2);
		}

		public static MItem operator *(MItem c1, MMatrix c2)
		{
			return Apply(c2, e => c1 * e);
		}

		/// <summary>
		/// A square matrix to a whole power of one or more, by repeated products.
		/// </summary>
		public static MItem operator ^(MMatrix c1, MItem c2)
		{
			if (c1.Rows != c1.Columns)
				throw new EvaluationException(Errors.MatrixMustBeSquare);
			if (!c2.IsDouble() || c2.ToDouble() < 1 || c2.ToDouble() != (int)c2.ToDouble())
				throw new EvaluationException(Errors.ArgumentMustBePositiveInteger);
			MItem result = new MMatrix(c1);
			for (int n = (int)c2.ToDouble(); n > 1; n--)
				result = (MMatrix)result * c1;
			return result;
		}
	}
}
