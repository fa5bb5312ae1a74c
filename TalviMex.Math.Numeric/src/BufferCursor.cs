using TalviMex.Math.Numeric;

sealed partial class BufferCursor
{
	private int length;
	private BufferCursor.Source source;

	private int[] items;

	private int count;

	/// <summary>Create a cursor with given source and length.</summary>
	/// <param name="scratch">Source item.</param>
	/// <param name="length1">Length.</param>
	public BufferCursor(BufferCursor.Source scratch, int length1)
	{
		source = scratch;
		length = length1;
	}
}
