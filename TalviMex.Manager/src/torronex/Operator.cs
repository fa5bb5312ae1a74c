/*
 * Names the one-character symbols the expression language uses for operators, which
 * Conversion.Priority ranks, for example "^" at 10 above "*" at 8 and "+" at 7. GetArray builds,
 * once, a 24-entry array of them, starting with EmptyOperator and ending with Factorial.
 */
namespace torronex
{
	public struct Operator
	{
		public const string EmptyOperator = "$";
		public const string BooleanEqual = "≡";
		public const string BooleanNotEqual = "≠";
		public const string BooleanOr = "|";
		public const string BooleanXor = "¤";
		public const string BooleanAnd = "&";
		public const string BooleanLess = "<";
		public const string BooleanMore = ">";
		public const string BooleanLessOrEqual = "≤";
		public const string BooleanMoreOrEqual = "≥";
		public const string BooleanNot = "~";
		public const string NumericEqual = "=";
		public const string SymbolicEqual = "—";
		public const string Definition = "←";
		/// <summary>
		/// Conversion.Priority ranks this with Definition, at 5.
		/// </summary>
		public const string DefinitionOld = ":";
		public const string Composition = "+";
		public const string Substraction = "-";
		public const string Multiplication = "*";
		public const string Division = "/";
		public const string Exponentiation = "^";
		public const string MinusPlus = "%";
		public const string PlusMinus = "±";
		public const string VectorMultiplication = "†";
		public const string Factorial = "!";
		private static string[] array;
		private		byte				reserved;
		static Operator()
		{
		}
		/// <summary>
		/// The same array instance is returned on every call, so a caller that changes an entry
		/// changes it for all later callers.
		/// </summary>
		static public string[] GetArray
		{
			get
			{
				if ( array == null )
				{
					array = new string[24] {EmptyOperator, BooleanEqual, BooleanNotEqual, BooleanOr, BooleanXor, BooleanAnd, BooleanLess, BooleanMore, BooleanLessOrEqual, BooleanMoreOrEqual, BooleanNot, NumericEqual, SymbolicEqual, Definition, DefinitionOld, Composition, Substraction, Multiplication, Division, Exponentiation, MinusPlus, PlusMinus, VectorMultiplication, Factorial};
				}
				return array;
			}
		}
	}
}
