/*
 * Gives each built-in function of the expression language a name through a static property that
 * reads a fixed slot of a shared name table, falling back to "function" plus the slot number when
 * the table has no such slot. The table lives in LangSelection.FunctionName and is built on first
 * use, under a lock, by reading every public static property while the table is still empty. The
 * build parses the slot from the placeholder each property returns and stores the property's
 * lower-case name there, renamed where the built-in list knows it. Contains checks a name against
 * the table.
 */
using System;
namespace torronex
{
	// має прив'язку до фіксованої сигнатури функцій при поточному обчисленні
	public class Function
	{
		public Function()
		{
		}
		/// <summary>
		/// Reads Names twice, each under the lock; any index at or past the table's length yields
		/// the placeholder, e.g. 21 gives "function21".
		/// </summary>
		static private string GetFunctionName( int inc )
		{
			if ( Names.GetLength( 0 ) > inc )
				return Names[inc];
			return "function"+inc.ToString();
		}
		/// <summary>
		/// Guards building and reading the table; Monitor locks are re-entrant, so the property
		/// reads made while building can enter Names again on the same thread.
		/// </summary>
		static private readonly object namesLock = new object();
		/// <summary>
		/// Properties whose function GlobalParams.BuiltInFunctions lists under another name: the
		/// property's name in lower case, then the world name of the built-in function.
		/// </summary>
		static private readonly string[,] builtInNames = {
			{ "tg", "tan" }, { "ctg", "cot" }, { "sh", "sinh" }, { "ch", "cosh" }, { "th", "tanh" },
			{ "cth", "coth" }, { "arsh", "asinh" }, { "arch", "acosh" }, { "arth", "atanh" },
			{ "arcth", "acoth" }, { "arcsin", "asin" }, { "arccos", "acos" }, { "arctg", "atan" },
			{ "arcctg", "acot" } };
		/// <summary>
		/// The current language's function names. Nothing loads them at run time, so while there
		/// are none the table is made from the names of this class's properties in lower case,
		/// each at the index its property reads. A function that GlobalParams.BuiltInFunctions
		/// lists (what dynamic assistance offers) takes the name it has there under the current
		/// naming (GlobalParams.NamingType), e.g. Tg "tan", Sin "sin" or "sen". Before the
		/// language is loaded there is no such list: the names are then not kept.
		/// </summary>
		static private string[] Names
		{
			get
			{
				lock ( namesLock )
				{
					// A null table means it has not been built, or the last build was not kept.
					if ( LangSelection.FunctionName == null )
					{
						// While the table is empty each property returns "function" and its
						// index, which tells where its name goes.
						LangSelection.FunctionName = new string[0];
						// Only when StringsFunctionsDescription is set are the built-in names
						// looked up and the finished table kept.
						bool builtIn = TalviMex.Manager.GlobalParams.StringsFunctionsDescription != null;
						// With an empty world list no BuiltInFunctions lookup happens, so entries
						// stay as the lower-case or builtInNames names.
						string[] world = builtIn ? TalviMex.Manager.GlobalParams.TypeWORLD : new string[0];
						string[] names = new string[0];
						// Every public static property of this class is one of the name
						// properties, each returning its placeholder while the table is empty.
						foreach ( System.Reflection.PropertyInfo p in typeof( Function ).GetProperties( System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public ) )
						{
							// The placeholder is "function" (eight characters) followed by the
							// slot, so Tg returns "function21" and i is 21.
							int i = int.Parse( ( (string)p.GetValue( null, null ) ).Substring( 8 ) );
							// The array grows to the largest slot seen; the properties use each
							// slot from 0 to 99 once, so it ends with 100 entries.
							if ( names.Length <= i )
								Array.Resize( ref names, i + 1 );
							// The lower-case property name is the default entry, e.g. Sin gives
							// "sin".
							names[i] = p.Name.ToLowerInvariant();
							// Then map it to its world name where builtInNames lists it, e.g.
							// "arctg" to "atan"; other names stay as they are.
							for ( int k = 0 ; k < builtInNames.GetLength( 0 ) ; k++ )
								if ( builtInNames[k, 0] == names[i] ) names[i] = builtInNames[k, 1];
							// If the world name is found in TypeWORLD, the entry becomes the text
							// at the same position in BuiltInFunctions, the two lists being read
							// as parallel.
							int w = Array.IndexOf( world, names[i] );
							if ( w >= 0 ) names[i] = TalviMex.Manager.GlobalParams.BuiltInFunctions[w].Text;
						}
						// While the built-in list is missing the table is reset to null, so the
						// next read builds it again and can pick up the names once they exist.
						LangSelection.FunctionName = builtIn ? names : null;
						// The freshly built array is returned even when it is not kept, so this
						// read still gets the names.
						return names;
					}
					return LangSelection.FunctionName;
				}
			}
		}
		/// <summary>
		/// Exact, case-sensitive match against every entry; Names is read on each pass, so while
		/// the table is not kept each pass rebuilds it.
		/// </summary>
		static public bool Contains( string name )
		{
			for ( int i = 0 ; i < Names.Length ; i++ )
				{
					if ( name == Names[i] ) return true;
				}
			return false;
		}
		/// <summary>
		/// Each property's slot must differ from every other's, since the build uses the returned
		/// number as the table index.
		/// </summary>
		static public string Diff
		{
			get
			{
				return GetFunctionName(0);
			}
		}
		static public string Graph
		{
			get
			{
				return GetFunctionName(1);
			}
		}
		static public string Expand
		{
			get
			{
				return GetFunctionName(2);
			}
		}
		static public string Ln
		{
			get
			{
				return GetFunctionName(3);
			}
		}
		/// <summary>
		/// Listed in builtInNames, so its entry is looked up under "sinh".
		/// </summary>
		static public string Sh
		{
			get
			{
				return GetFunctionName(4);
			}
		}
		static public string Ch
		{
			get
			{
				return GetFunctionName(5);
			}
		}
		static public string Th
		{
			get
			{
				return GetFunctionName(6);
			}
		}
		static public string Cth
		{
			get
			{
				return GetFunctionName(7);
			}
		}
		static public string Sech
		{
			get
			{
				return GetFunctionName(8);
			}
		}
		static public string CosecH
		{
			get
			{
				return GetFunctionName(9);
			}
		}
		static public string Arsh
		{
			get
			{
				return GetFunctionName(10);
			}
		}
		static public string Arch
		{
			get
			{
				return GetFunctionName(11);
			}
		}
		static public string Arth
		{
			get
			{
				return GetFunctionName(12);
			}
		}
		static public string Arcth
		{
			get
			{
				return GetFunctionName(13);
			}
		}
		static public string Sign
		{
			get
			{
				return GetFunctionName(14);
			}
		}
		static public string Arcsin
		{
			get
			{
				return GetFunctionName(15);
			}
		}
		static public string Arccos
		{
			get
			{
				return GetFunctionName(16);
			}
		}
		static public string Arctg
		{
			get
			{
				return GetFunctionName(17);
			}
		}
		static public string Arcctg
		{
			get
			{
				return GetFunctionName(18);
			}
		}
		/// <summary>
		/// Not in builtInNames, so its entry is looked up under "sin" as it stands.
		/// </summary>
		static public string Sin
		{
			get
			{
				return GetFunctionName(19);
			}
		}
		static public string Cos
		{
			get
			{
				return GetFunctionName(20);
			}
		}
		/// <summary>
		/// Listed in builtInNames as "tg" to "tan", so its entry becomes the built-in text for
		/// "tan" when that list is present.
		/// </summary>
		static public string Tg
		{
			get
			{
				return GetFunctionName(21);
			}
		}
		static public string Ctg
		{
			get
			{
				return GetFunctionName(22);
			}
		}
		static public string Sec
		{
			get
			{
				return GetFunctionName(23);
			}
		}
		static public string Cosec
		{
			get
			{
				return GetFunctionName(24);
			}
		}
		/// <summary>
		/// Not in builtInNames, so "lg" is looked up unchanged and stays "lg" if the world list
		/// lacks it.
		/// </summary>
		static public string Lg
		{
			get
			{
				return GetFunctionName(25);
			}
		}
		static public string Log
		{
			get
			{
				return GetFunctionName(26);
			}
		}
		static public string Perc
		{
			get
			{
				return GetFunctionName(27);
			}
		}
		static public string Sqrt
		{
			get
			{
				return GetFunctionName(28);
			}
		}
		static public string Nthroot
		{
			get
			{
				return GetFunctionName(29);
			}
		}
		static public string Tr
		{
			get
			{
				return GetFunctionName(30);
			}
		}
		static public string Abs
		{
			get
			{
				return GetFunctionName(31);
			}
		}	
		static public string Det
		{
			get
			{
				return GetFunctionName(32);
			}
		}
		static public string Rank
		{
			get
			{
				return GetFunctionName(33);
			}
		}
		static public string Invert
		{
			get
			{
				return GetFunctionName(34);
			}
		}
		static public string Transpose
		{
			get
			{
				return GetFunctionName(35);
			}
		}
		static public string Arg
		{
			get
			{
				return GetFunctionName(36);
			}
		}
		static public string Vminor
		{
			get
			{
				return GetFunctionName(37);
			}
		}
		static public string Minor
		{
			get
			{
				return GetFunctionName(38);
			}
		}
		static public string Alg
		{
			get
			{
				return GetFunctionName(39);
			}
		}
		static public string Mat
		{
			get
			{
				return GetFunctionName(40);
			}
		}
		static public string Sys
		{
			get
			{
				return GetFunctionName(41);
			}
		}
		static public string Arcsec
		{
			get
			{
				return GetFunctionName(42);
			}
		}
		static public string Arccosec
		{
			get
			{
				return GetFunctionName(43);
			}
		}
		static public string Int
		{
			get
			{
				return GetFunctionName(44);
			}
		}
		static public string A2t
		{
			get
			{
				return GetFunctionName(45);
			}
		}
		static public string Row
		{
			get
			{
				return GetFunctionName(46);
			}
		}
		static public string Col
		{
			get
			{
				return GetFunctionName(47);
			}
		}
		static public string El
		{
			get
			{
				return GetFunctionName(48);
			}
		}
		static public string Rows
		{
			get
			{
				return GetFunctionName(49);
			}
		}
		static public string Cols
		{
			get
			{
				return GetFunctionName(50);
			}
		}
		static public string Xy2pol
		{
			get
			{
				return GetFunctionName(51);
			}
		}
		static public string Pol2xy
		{
			get
			{
				return GetFunctionName(52);
			}
		}
		static public string Sum
		{
			get
			{
				return GetFunctionName(53);
			}
		}
		static public string Product
		{
			get
			{
				return GetFunctionName(54);
			}
		}
		static public string Re
		{
			get
			{
				return GetFunctionName(55);
			}
		}
		static public string Im
		{
			get
			{
				return GetFunctionName(56);
			}
		}
		static public string Polyroots
		{
			get
			{
				return GetFunctionName(57);
			}
		}
		static public string Exp
		{
			get
			{
				return GetFunctionName(58);
			}
		}
		static public string Max
		{
			get
			{
				return GetFunctionName(59);
			}
		}
		static public string Min
		{
			get
			{
				return GetFunctionName(60);
			}
		}
		static public string Submatrix
		{
			get
			{
				return GetFunctionName(61);
			}
		}
		static public string Eigenvals
		{
			get
			{
				return GetFunctionName(62);
			}
		}
		static public string Trunc
		{
			get
			{
				return GetFunctionName(63);
			}
		}
		static public string Round
		{
			get
			{
				return GetFunctionName(64);
			}
		}
		static public string Mod
		{
			get
			{
				return GetFunctionName(65);
			}
		}
		static public string Identity
		{
			get
			{
				return GetFunctionName(66);
			}
		}
		static public string Length
		{
			get
			{
				return GetFunctionName(67);
			}
		}
		static public string If
		{
			get
			{
				return GetFunctionName(68);
			}
		}
		static public string Random
		{
			get
			{
				return GetFunctionName(69);
			}
		}	
		static public string Solve
		{
			get
			{
				return GetFunctionName(70);
			}
		}
		static public string For
		{
			get
			{
				return GetFunctionName(71);
			}
		}
		static public string Switch
		{
			get
			{
				return GetFunctionName(72);
			}
		}
		static public string While
		{
			get
			{
				return GetFunctionName(73);
			}
		}
		static public string Line
		{
			get
			{
				return GetFunctionName(74);
			}
		}
		static public string Matrix
		{
			get
			{
				return GetFunctionName(75);
			}
		}
		static public string Lim
		{
			get
			{
				return GetFunctionName(76);
			}
		}
		static public string WFile
		{
			get
			{
				return GetFunctionName(77);
			}
		}
		static public string RFile
		{
			get
			{
				return GetFunctionName(78);
			}
		}
		static public string DFile
		{
			get
			{
				return GetFunctionName(79);
			}
		}
		static public string Range
		{
			get
			{
				return GetFunctionName(80);
			}
		}
		static public string Gamma
		{
			get
			{
				return GetFunctionName(81);
			}
		}
		static public string Numden
		{
			get
			{
				return GetFunctionName(82);
			}
		}
		static public string Stack
		{
			get
			{
				return GetFunctionName(83);
			}
		}
		static public string Diag
		{
			get
			{
				return GetFunctionName(84);
			}
		}
		static public string Augment
		{
			get
			{
				return GetFunctionName(85);
			}
		}
		static public string Eval
		{
			get
			{
				return GetFunctionName(86);
			}
		}
		static public string Linterp
		{
			get
			{
				return GetFunctionName(87);
			}
		}
		static public string Cinterp
		{
			get
			{
				return GetFunctionName(88);
			}
		}
		static public string Ainterp
		{
			get
			{
				return GetFunctionName(89);
			}
		}
		static public string NormI
		{
			get
			{
				return GetFunctionName(90);
			}
		}
		static public string Norm1
		{
			get
			{
				return GetFunctionName(91);
			}
		}
		static public string NormE
		{
			get
			{
				return GetFunctionName(92);
			}
		}
		static public string Sort
		{
			get
			{
				return GetFunctionName(93);
			}
		}
		static public string RSort
		{
			get
			{
				return GetFunctionName(94);
			}
		}
		static public string CSort
		{
			get
			{
				return GetFunctionName(95);
			}
		}
		static public string Reverse
		{
			get
			{
				return GetFunctionName(96);
			}
		}
		static public string Approx
		{
			get
			{
				return GetFunctionName(97);
			}
		}
		static public string Evaluate
		{
			get
			{
				return GetFunctionName(98);
			}
		}
		static public string Simplify
		{
			get
			{
				return GetFunctionName(99);
			}
		}
	}
}
