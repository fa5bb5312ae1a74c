using TalviMex.Math.Numeric;

partial class BufferCursor
{
	/// <summary>What SortElements orders: the single column of a vector, the columns by one row, or the rows by one column.</summary>
	public enum Source
	{
		vector,
		row,
		col
	}

	/// <summary>
	/// Sorts arr in ascending order. A vector is sorted itself; for row the columns are put in the
	/// order of the values in row index, for col the rows in the order of the values in column index.
	/// Equal values keep their order.
	/// </summary>
	/// <param name="arr">Elements; replaced by the sorted copy.</param>
	/// <param name="scratch">What is sorted.</param>
	/// <param name="index">Row (row) or column (col) that gives the order; unused for vector.</param>
	public static void SortElements(ref TNumber[,] arr, BufferCursor.Source scratch, int index)
	{
		int rows = arr.GetLength(0);
		int cols = arr.GetLength(1);
		BufferCursor cursor = new BufferCursor(scratch, scratch == Source.row ? cols : rows);
		cursor.items = new int[cursor.length];
		for (cursor.count = 0; cursor.count < cursor.length; cursor.count++)
		{
			int item = cursor.count;
			int i = cursor.count;
			while (i > 0 && cursor.Key(arr, item, index) < cursor.Key(arr, cursor.items[i - 1], index))
			{
				cursor.items[i] = cursor.items[i - 1];
				i--;
			}
			cursor.items[i] = item;
		}
		TNumber[,] res = new TNumber[rows, cols];
		for (int row = 0; row < rows; row++)
		{
			for (int col = 0; col < cols; col++)
			{
				if (cursor.source == Source.row)
					res[row, col] = arr[row, cursor.items[col]];
				else
					res[row, col] = arr[cursor.items[row], col];
			}
		}
		arr = res;
	}

	/// <summary>The value that places item (a column for row, else a row).</summary>
	private TNumber Key(TNumber[,] arr, int item, int index)
	{
		if (source == Source.row)
			return arr[index, item];
		return arr[item, source == Source.vector ? 0 : index];
	}
}
