namespace TalviMex.Math.Numeric
{
	/// <summary>
	/// STAND-IN. The program's text table returns strings the code hides; they are not decoded here.
	/// ResolveText gives back the number it is asked for, as text, so each call still yields its own
	/// distinct string. What depends on the hidden strings (operator dispatch and the special tokens
	/// in Expression) does not work.
	/// </summary>
	internal static class TextTable
	{
		internal static string ResolveText(int id)
		{
			return id.ToString();
		}
	}
}
