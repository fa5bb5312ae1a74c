/*
 * Holds the application's process-wide state as static members: interface strings read from
 * language files, the function and unit catalogs, numeric and display settings, screen and
 * platform measurements, and the plugin list. Language files are read by ParseLanguage.
 * LoadAvailableLanguages reads only the header of every file found, and SetLanguage then fully
 * loads the chosen one, filling the string arrays. The lazily built function and variable catalogs
 * and InitUnits read those arrays by index, so a full language load must come first. Paths, DPI,
 * OS, platform and scroll-bar width are worked out on first read and cached in private fields,
 * while NamingType switches every function info to one naming at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Diagnostics;
using TalviMex;
namespace TalviMex.Manager
{
    /// <summary>
    /// Only static members, so every value is shared by the whole process. Reading some members for
    /// the first time does file, screen or dialog work.
    /// </summary>
    public class GlobalParams
    {
		/// <summary>
		/// Unit language codes taken from units.xml. InitUnits appends new codes without duplicates
		/// and never clears the list, so reloading keeps codes found earlier.
		/// </summary>
		public static List<string> AvailableUnitsLanguages = new List<string>();
        /// <summary>
        /// Cache behind BuiltInVariables. It is filled on first read and nothing here resets it.
        /// </summary>
        static object[,] builtIn_vars = null;
        /// <summary>
        /// Cache behind BuiltInFunctions. TypeEURO and TypeWORLD index their name arrays by
        /// positions in this array.
        /// </summary>
        static TermInfo[] builtIn_functs = null;
		/// <summary>
		/// Messages used before any language file is available. Entry 0 is the text of the
		/// exception thrown when language files cannot be listed or parsed. Entry 2 is the question
		/// Platform asks on a Windows CE screen whose DPI it cannot classify.
		/// </summary>
		public static string[] FatalErrors = {
			"torroNex.dll is corrupt, missing or is incompatible with this version", "Insufficient memory.",
			"This is the first time TalviMex Studio is being run on your device, or the settings file has been removed. If your device has not been designed for use with a stylus, answer No.",
            "Settings previously saved in the registry will be lost. Ok to continue?"
		}; 
        //settings
		public static string[] StringsGUI;
		/// <summary>
		/// These arrays and StringsGUI before them stay null until a full ParseLanguage. It fills
		/// them from the file's sections in this order: GUI, function descriptions, errors, math
		/// book, tooltips. Each array is sized by its section header.
		/// </summary>
		public static string[] StringsFunctionsDescription;
		public static string[] StringsErrors;
		public static string[] StringsMathBookContent;
		public static string[] StringsToolTip;
        /// <summary>
        /// One row per language file whose header parsed: column 0 is the three-letter code, column
        /// 1 the full name, in file listing order. SetLanguage picks its row by code.
        /// </summary>
        public static string[,] AvailableLanguages;
        //common information
        public readonly static DateTime ReleaseDate = new DateTime(2012, 6, 17);
		/// <summary>
		/// Title, version and identifier shown in the platform dialog and written to the debug log.
		/// </summary>
		public readonly static AssemblyInfo Info = new AssemblyInfo("TalviMex Studio", new Version(0, 95), new Guid("2a2c1842-e921-404c-8a25-2ddf13b8fc5c"));
        //name of functions
        public static Guid namingWorld = new Guid("81EB7260-91B7-4316-8E45-8C8C3CBE02CF");
        /// <summary>
        /// With namingWorld above, these are the two keys TermInfo names are registered under.
        /// NamingType, FunctionsType and the language file choose between them.
        /// </summary>
        public static Guid namingEuro = new Guid("169F138D-63A6-4ea2-BD10-A9E5C77ADFFA");
        //session information
        public static string CurLang3Letter = string.Empty;
        /// <summary>
        /// Full language name from the second line of that same file.
        /// </summary>
        public static string CurLangFull = string.Empty;
        public static string SessionLogin = "Session Login";
        public static string SessionHost = "Session Host";
        //fields
        public static int DecimalPlaces = 4;
        /// <summary> Digits after the decimal symbol that a long number is written with </summary>
        public const int MaxDigitsAfterComa = 15;
        public static int ExponentialThreshold = 5;
        /// <summary>
        /// Operator and bracket symbols the symbolic part (009) reads by index. The places it reads
        /// are 2 power, 4/5 closing invisible/visible bracket, 6 product, 12 sum, 22 string flag,
        /// 29/30 opening visible/invisible bracket, 31 division, 35 factorial and 37 minus.
        /// </summary>
        public static readonly string[] Operations = {
            "=", "≠", "^", "<", Brackets.RightInvisible, Brackets.RightVisible, "*", ">", "≤", "≥",
            "and", "or", "+", "not", "nand", "nor", "÷", "→", "d", "ntko",
            "C", "P", Symbols.StringChar, "«", "»", "≡", "|", "&", "~", Brackets.LeftVisible,
            Brackets.LeftInvisible, "/", "←", "±", "%", "!", "†", "-" };
        public static int FontHeight = 10;
        public static int IntegralAccuracy = 100;
        public static int SolveFromPoint = -20;
        public static int SolveToPoint = 20;
		/// <summary>
		/// Step that Grider snaps values to.
		/// </summary>
		public static int CanvasGridSize = 9;
		/// <summary>
		/// Row of AvailableLanguages chosen by SetLanguage; 0 until then.
		/// </summary>
		public static int InterfaceLanguage = 0;
        /// <summary>
        /// Formats 0.5 in the current culture and strips the leading 0 and the trailing 5, leaving
        /// the separator: "0.5" gives '.', "0,5" gives ','. Convert.ToChar throws if what remains
        /// is not exactly one character.
        /// </summary>
        public static char DecimalSymbolSystem = System.Convert.ToChar(System.Convert.ToString(0.5).TrimStart('0').TrimEnd('5'));
		/// <summary>
		/// A comma cannot separate arguments while it is the decimal mark, so ';' is used in that
		/// case.
		/// </summary>
		public static char ArgumentsSeparatorSystem = DecimalSymbolSystem == '.' ? ',' : ';';
        public static char DecimalSymbolStandard = '.';
        public static char ArgumentsSeparatorStandard = ',';
		/// <summary>
		/// Set from the system values when the type loads. These public fields and the
		/// DecimalSymbol and ArgumentsSeparator properties are stored separately, so assigning one
		/// does not change the other.
		/// </summary>
		public static char CurrentDecimalSymbol = DecimalSymbolSystem;
		public static char CurrentArgumentsSeparator = ArgumentsSeparatorSystem;

		public static FractionsType FractionsTypeNumeric = FractionsType.Decimal;
        public static AnswerType ansType_ISO = AnswerType.Single;
        public static SysSettings SystemItemsType = SysSettings.None;
        public static ModeEnum PrintingBoundsMode = 0;
		public static Color[] ControlColors = { SystemColors.WindowText, SystemColors.HighlightText, SystemColors.Window, SystemColors.Highlight, Color.Red };
		public static bool IsSmoothGraphics = false;
        public static bool IsAutoReCalc = true;
		public static bool IsAltKeyPressed = false;
		public static bool IsCtrlKeyPressed = false;
		public static bool IsShiftKeyPressed = false;
		public static bool IsDynamicAssistance = true;
		public static bool IsSmoothMoving = true;
		public static bool IsWebApplication = false;
        public static OptimizationType DefinitionOptimization = OptimizationType.Symbolic;
        /// <summary> Unit of angles, written to and read from the worksheet's calculation settings </summary>
        public static AnglesType AnglesTypeMath = AnglesType.Radians;
        /// <summary>
        /// Filled by LoadPlugins. NamingType and DisposePlugins walk this list.
        /// </summary>
        public static System.Collections.Generic.List<PluginInfo> Plugins = new System.Collections.Generic.List<PluginInfo>();
        //extended fields
        static System.Windows.Forms.Control c = new System.Windows.Forms.Control();
		/// <summary>
		/// 0 means not yet computed; ScrollBarWidth fills it on its first read.
		/// </summary>
		static int sbWnd = 0;
		/// <summary>
		/// Starts as the empty Guid, which matches neither naming, so FunctionsType reports 0 until
		/// NamingType is set.
		/// </summary>
		static Guid cur_namingType = new Guid();	
		static char argsep = ArgumentsSeparatorSystem;
		static char decsym = DecimalSymbolSystem;
		static string appPath = null;
		static string setDirectory = null;
		/// <summary>
		/// For sizfac and srndpi, 0 marks a value not yet measured.
		/// </summary>
		static double sizfac = 0;
		static double srndpi = 0;
		/// <summary>
		/// NotDefined marks a value not yet detected; OS and Platform each fill theirs once.
		/// </summary>
		static OSType cur_os = OSType.NotDefined;
		static PlatformType cur_platform = PlatformType.NotDefined;
		/// <summary>
		/// Captures the empty Guid when the type loads. It is an independent field that
		/// ParseLanguage sets from the language file, and it is not tied to NamingType.
		/// </summary>
		public static Guid CurrentNamingType = cur_namingType;
		static Size iconSize = new Size(100, 100);
		public static TalviMex.Manager.PageModel PageModel = new TalviMex.Manager.PageModel();
		
        /// <summary>
        /// AppendToLog switches this on itself, so a single log call enables logging for the rest
        /// of the session.
        /// </summary>
        public static bool Debug = false;
        public static string DebugPath = string.Empty;
		
		/// <summary>
		/// Units language code; null until InitUnits or the setter picks one.
		/// </summary>
		static string curLangUnits = null;
		static Dictionary<string, UnitDefinition> linearUnits;
		static Dictionary<string, UnitDefinition> nonLinearUnits;
		/// <summary>
		/// Case-insensitive enum lookup of a group's name attribute. A name matching no
		/// UnitSections member makes Enum.Parse throw, which aborts InitUnits.
		/// </summary>
		static UnitSections ToUnitSection(string s)
		{
			return (UnitSections)Enum.Parse(typeof(UnitSections), s, true);
		}
		/// <summary>
		/// InitUnits picks a default only while this is null or empty, so setting it beforehand
		/// forces a units language.
		/// </summary>
		public static string CurrentUnitsLanguage { get { return curLangUnits; } set { curLangUnits = value; } }

		/// <summary>
		/// Initializes units to libraries included in TalviMex Studio.
		/// </summary>
		public static void InitUnits()
		{
			// The default catalog is Resources/math/units.xml under ApplicationPath, which already
			// ends with a separator.
			InitUnits(ApplicationPath + "Resources" + Path.DirectorySeparatorChar + "math" + Path.DirectorySeparatorChar + "units.xml");
		}
		/// <summary>
		/// Initializes units to libraries loaded from the specified file.
		/// </summary>
		/// <param name="path">Path to the file containing units' definitions.</param>
		public static void InitUnits(string path)
		{
				// Replaces both unit dictionaries, dropping earlier entries. It then collects
				// language codes, picks the units language, turns each group element into
				// UnitDefinition entries, and finally renames underscore operands. StringsGUI must
				// already be loaded, because a group code starting with a digit is replaced by a
				// GUI string.
				BuiltInUnitsLinear = new Dictionary<string, UnitDefinition>();
				BuiltInUnitsNonLinear = new Dictionary<string, UnitDefinition>();
				
				XmlDocument doc = new XmlDocument();
				// With no resolver, XmlDocument does not fetch external DTDs or entities
				// referenced by the file.
				doc.XmlResolver = null;
				doc.Load(path);
				
				// Codes are gathered from every langVariant element in the document, whatever its
				// parent; one without a Code attribute is ignored.
				foreach(XmlNode lang in doc.GetElementsByTagName("langVariant"))
					if(lang.Attributes["Code"]!=null)
					{
						string langCode=lang.Attributes["Code"].Value;
						if(!AvailableUnitsLanguages.Contains(langCode))
							AvailableUnitsLanguages.Add(langCode);
					}
				
				// Defaults to the interface language's code in lower case when units.xml offers
				// it, otherwise "en". For example, CurLang3Letter "DEU" becomes "deu" only if some
				// langVariant has Code="deu".
				if(string.IsNullOrEmpty(CurrentUnitsLanguage))
					if(AvailableUnitsLanguages.Contains(CurLang3Letter.ToLower()))
						CurrentUnitsLanguage=CurLang3Letter.ToLower();
					else
						CurrentUnitsLanguage="en";
				
				// Within a group, son holds the formula of the item just processed and alg the
				// relation for linear units; both carry over between loop iterations.
				string	son = string.Empty, 
						code,
						alg=string.Empty, 
						l="";
				bool spc;
				UnitDefinition tmp;
				XmlNodeList items;
				
				foreach(XmlNode grp in doc.GetElementsByTagName("group"))
				{
					son=string.Empty;
					// The "code" and "name" attributes are required, and a missing one throws
					// NullReferenceException. A code such as "57" is replaced by StringsGUI[57]; a
					// code not starting with a digit is kept as written.
					code=grp.Attributes["code"].Value;
					l=grp.Attributes["name"].Value;
					if(code.Length>0&&Char.IsDigit(code[0]))
						code=StringsGUI[System.Convert.ToInt32(code)];
					
					// noplural counts as set only when its value is exactly "true".
					spc=grp.Attributes["noplural"] !=null ? grp.Attributes["noplural"].Value == "true" : false;
					
					tmp=null;
					
					//check is available translation
					XmlNodeList names=grp.SelectNodes("items/item");
					
					// The language is inserted into an XPath predicate, so only items whose lang
					// attribute equals it are selected.
					items=grp.SelectNodes("items/item[@lang='" + CurrentUnitsLanguage + "']");
					
					bool hasTranslation=items.Count>0;
					string[] transNames=new string[0];
					// When translated items exist and the language is not "en", only those items
					// become units. transNames then collects the formulas of every item in all
					// languages, with '.' replaced by the current decimal symbol, and attaches
					// them as DefaultNames. Otherwise all items become units and DefaultNames is
					// an empty array.
					if(hasTranslation&&CurrentUnitsLanguage!="en")
					{
						transNames=new string[names.Count];
						for(int j=0;j<names.Count;j++)
							transNames[j]=names[j].Attributes["formula"].Value.Replace(GlobalParams.DecimalSymbolStandard,GlobalParams.DecimalSymbol);
					}
					else
						items=names;
					
					// A group with an "equal" attribute yields linear units related by that
					// expression. A group without one yields nonlinear units built from its
					// convfrom and convto attributes.
					if(grp.Attributes["equal"]!=null)
					{
						alg=grp.Attributes["equal"].Value;
						foreach(XmlNode item in items)
						{
							// With noplural set and an empty equal, the first item gets no
							// relation and every later item is related to the first item's
							// formula. For items A, B, C this creates (A, ""), (B, A), (C, A),
							// with the flag cleared from B onward. son is reset at the start of
							// each group, so this never reaches into the previous group.
							if (spc && !string.IsNullOrEmpty(son) && string.IsNullOrEmpty(alg))
							{
								alg = son;
								spc = false;
							}
							son = item.Attributes["formula"].Value;
							tmp = new UnitDefinition(son, alg, code, ToUnitSection(l), spc);
							tmp.DefaultNames = transNames;
							// Units are keyed by their Text. Dictionary.Add throws on a duplicate
							// key, so two items producing the same text in one dictionary abort
							// loading.
							BuiltInUnitsLinear.Add(tmp.Text, tmp);
						}
					}
					else
						foreach(XmlNode item in items)
						{
							son = item.Attributes["formula"].Value;
							// Both conversion attributes are read for every item and must be
							// present on groups without "equal".
							string a = grp.Attributes["convfrom"].Value;
							string b = grp.Attributes["convto"].Value;
							tmp = new UnitDefinition(son, a, b, code, ToUnitSection(l));
							tmp.DefaultNames = transNames;
							BuiltInUnitsNonLinear.Add(tmp.Text, tmp);
						}
				}
				
				// Runs only after every group is read, over all units: operands whose text starts
				// with '_' are rewritten through UnitDefinition.GetCurrentUnitName. Linear units
				// without a Relation are skipped, while the conversion lists of nonlinear units
				// are walked without a null check.
				foreach(KeyValuePair<string,UnitDefinition> d in BuiltInUnitsLinear)
				{
					if(d.Value.Relation!=null)
						foreach(Term t in d.Value.Relation )
							if(t.Type==TermType.Operand&&t.Text[0]=="_"[0])
                                t.Text=UnitDefinition.GetCurrentUnitName(t.Text);
				}

				foreach(KeyValuePair<string,UnitDefinition> d in BuiltInUnitsNonLinear)
				{
					foreach(Term t in d.Value.ConvertFrom)
						if(t.Type==TermType.Operand&&t.Text[0]=="_"[0])
							t.Text=UnitDefinition.GetCurrentUnitName(t.Text);
					foreach(Term t in d.Value.ConvertTo)
						if(t.Type==TermType.Operand&&t.Text[0]=="_"[0])
							t.Text=UnitDefinition.GetCurrentUnitName(t.Text);
				}

		}
		
        /// <summary>
        /// Nonlinear, nonadditive units
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, UnitDefinition> BuiltInUnitsNonLinear { get { return nonLinearUnits; } set { nonLinearUnits = value; } }
		
        /// <summary>
        /// Linear, additive units
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, UnitDefinition> BuiltInUnitsLinear { get { return linearUnits; } set { linearUnits = value; } }
        /// <summary>
        /// Built-in variables
        /// </summary>
        public static object[,] BuiltInVariables
        {
            // Built on first read and cached, so a later language change does not refresh the
            // descriptions. StringsToolTip must be loaded, since entries 125, 42 and 43 supply
            // them. Each row is name, description and term list: pi and e are one numeric operand
            // each, and "root(" is a radicand operand, an argument indicator and the Sqrt function
            // term.
            get
            {
                if (builtIn_vars == null)
					builtIn_vars = new object[3, 3]
                    { { "pi", StringsToolTip[125], new Term[] { new Term("3.1415926536", TermType.Operand, 0) } },
                        {"e", StringsToolTip[42], new Term[] {new Term("2.7182818285", TermType.Operand, 0)} },
                        {"root(", StringsToolTip[43], new Term[] {new Term("radicand", TermType.Operand, 0),
                        new Term("0", TermType.ArgumentIndicator, 1), new Term(Functions.Sqrt, TermType.Function, 1)}},
					};
                return builtIn_vars;
            }
        }

        /// <summary>
        /// Registers a function under one name with no naming pairs. i indexes
        /// StringsFunctionsDescription for its description.
        /// </summary>
        static void AddTermnfo(List<TermInfo> res, string name, int i, FunctionSections fs, bool custRes, ArgumentInfo[] args)
        {
            res.Add(new TermInfo(name, TermType.Function, StringsFunctionsDescription[i], fs, custRes, args));
        }
        /// <summary>
        /// Registers a function whose name differs between namings. nameEn is the default text and
        /// is paired with namingWorld, and nameEu is paired with namingEuro, so the NameGuid of the
        /// info decides which text it shows.
        /// </summary>
        static void AddTermnfo(List<TermInfo> res, string nameEn, string nameEu, int i, FunctionSections fs, bool custRes, ArgumentInfo[] args)
        {
            TermInfo inf =new TermInfo(nameEn, TermType.Function, StringsFunctionsDescription[i], fs, custRes, args);
            inf.AddNameGuidPair(nameEn, namingWorld);
            inf.AddNameGuidPair(nameEu, namingEuro);
            res.Add(inf);
        }


        /// <summary>
        /// Function naming as a worksheet stores it: 0 the euro names, 1 the world names
        /// </summary>
        public static int FunctionsType { get { return NamingType == namingWorld ? 1 : 0; } }
        /// <summary> Built-in function names under the euro naming, in the order of BuiltInFunctions </summary>
        public static string[] TypeEURO { get { return GetFunctionNames(namingEuro); } }
        /// <summary> Built-in function names under the world naming, in the order of BuiltInFunctions </summary>
        public static string[] TypeWORLD { get { return GetFunctionNames(namingWorld); } }

        /// <summary>
        /// Returns one name per BuiltInFunctions entry, in the same order, as the entry shows it
        /// under the given naming.
        /// </summary>
        static string[] GetFunctionNames(Guid naming)
        {
            TermInfo[] infos = BuiltInFunctions;
            string[] res = new string[infos.Length];
            for (int i = 0; i < infos.Length; i++)
            {
                // The shared info is switched to the naming to read its name, then switched back.
                Guid gid = infos[i].NameGuid;
                infos[i].NameGuid = naming;
                res[i] = infos[i].Text;
                infos[i].NameGuid = gid;
            }
            return res;
        }

        /// <summary>
        /// Built once on first read, and StringsFunctionsDescription must already be loaded because
        /// each entry takes its description by index. Indices mostly follow list order, but zeta
        /// uses 114, and some names (distr, covar, round) appear twice as separate entries. New
        /// entries belong at the end, so the positions TypeEURO and TypeWORLD follow stay the same.
        /// </summary>
        public static TermInfo[] BuiltInFunctions
        {
            get
            {
                if (builtIn_functs == null)
                {
                    List<TermInfo> res = new List<TermInfo>();
                    AddTermnfo(res, "sign", 0, FunctionSections.Unknown, false, new ArgumentInfo[] { });
                    AddTermnfo(res, "min", 1, FunctionSections.Unknown, false, new ArgumentInfo[] { });
                    AddTermnfo(res, "max", 2, FunctionSections.Unknown, false, new ArgumentInfo[] { });
                    AddTermnfo(res, "abs", 3, FunctionSections.Unknown, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "sin", "sen", 4, FunctionSections.TrigonometricFunctions, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "cos", "cos", 5, FunctionSections.TrigonometricFunctions, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "tan", "tan", 6, FunctionSections.TrigonometricFunctions, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "cot", "cot", 7, FunctionSections.TrigonometricFunctions, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "ln", 8, FunctionSections.TrigonometricFunctions, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "sinh", "senh", 9, FunctionSections.TrigonometricFunctions, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "cosh", "cosh", 10, FunctionSections.TrigonometricFunctions, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "tanh", "tanh", 11, FunctionSections.TrigonometricFunctions, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "coth", "coth", 12, FunctionSections.TrigonometricFunctions, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "asin", "asen", 13, FunctionSections.TrigonometricFunctions, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "acos", 14, FunctionSections.Unknown, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.RealNumber) });
                    AddTermnfo(res, "atan", "atan", 15, FunctionSections.SpecialFunctions, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "acot", "acot", 16, FunctionSections.SpecialFunctions, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "asinh", "asenh", 17, FunctionSections.SpecialFunctions, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "acosh", "acosh", 18, FunctionSections.SpecialFunctions, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "atanh", 19, FunctionSections.SpecialFunctions, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "acoth", 20, FunctionSections.SpecialFunctions, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "floor", "floor", 21, FunctionSections.SpecialFunctions, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "frac", "frac", 22, FunctionSections.SpecialFunctions, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "ceiling", 23, FunctionSections.SpecialFunctions, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "round", "round", 24, FunctionSections.SpecialFunctions, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "trunc", "trunc", 25, FunctionSections.Unknown, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.RealNumber) });
                    AddTermnfo(res, "atan2", 26, FunctionSections.Unknown, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.RealNumber), new ArgumentInfo(ArgumentSections.RealNumber) });
                    AddTermnfo(res, "atan2b", 27, FunctionSections.Unknown, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.RealNumber), new ArgumentInfo(ArgumentSections.RealNumber) });
                    AddTermnfo(res, "cbrt", 28, FunctionSections.Unknown, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "Gamma", 29, FunctionSections.Unknown, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber), new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "signGamma", 30, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Matrix) });
                    AddTermnfo(res, "lambertW", 31, FunctionSections.Unknown, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "erf", 32, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Matrix) });
                    AddTermnfo(res, "erfc", 33, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Matrix) });
                    AddTermnfo(res, "Ei", 34, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Matrix) });
                    AddTermnfo(res, "besselJ", 35, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Matrix) });
                    AddTermnfo(res, "besselI", 36, FunctionSections.StatisticalFunctions, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "besselY", 37, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Matrix), new ArgumentInfo(ArgumentSections.RealNumber), new ArgumentInfo(ArgumentSections.RealNumber) });
                    AddTermnfo(res, "besselK", 38, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Matrix), new ArgumentInfo(ArgumentSections.RealNumber), new ArgumentInfo(ArgumentSections.RealNumber) });
					AddTermnfo(res, "Ai", 39, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Matrix), new ArgumentInfo(ArgumentSections.RealNumber), new ArgumentInfo(ArgumentSections.RealNumber) });
					AddTermnfo(res, "BiryAiry", 40, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] { });
					AddTermnfo(res, "BairyAi1", 41, FunctionSections.Unknown, true, new ArgumentInfo[] { });
                    AddTermnfo(res, "beta", "beta", 42, FunctionSections.SpecialFunctions, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "binomial", "binomial", 43, FunctionSections.SpecialFunctions, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "expectation", 44, FunctionSections.Unknown, false, new ArgumentInfo[] { });
                    AddTermnfo(res, "E", 45, FunctionSections.Unknown, false, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Default) });
                    AddTermnfo(res, "P", 46, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Matrix), new ArgumentInfo(ArgumentSections.RealNumber) });
                    AddTermnfo(res, "Q", 47, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Matrix), new ArgumentInfo(ArgumentSections.RealNumber) });
                    AddTermnfo(res, "Z", 48, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ColumnVector), new ArgumentInfo(ArgumentSections.RealNumber) });
                    AddTermnfo(res, "zeta", 114, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Matrix), new ArgumentInfo(ArgumentSections.RealNumber), new ArgumentInfo(ArgumentSections.RealNumber) });
                    AddTermnfo(res, "root", 49, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Matrix) });
                    AddTermnfo(res, "c", 50, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Matrix) });
                    AddTermnfo(res, "dens", 51, FunctionSections.StatisticalFunctions, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Default), new ArgumentInfo(ArgumentSections.Default) }); 
                    AddTermnfo(res, "distr", 52, FunctionSections.StatisticalFunctions, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Default), new ArgumentInfo(ArgumentSections.Default) });
                    AddTermnfo(res, "distr", 53, FunctionSections.Unknown, false, new ArgumentInfo[] { });
                    AddTermnfo(res, "midpoints", 54, FunctionSections.Unknown, false, new ArgumentInfo[] { });
                    AddTermnfo(res, "interv", 55, FunctionSections.StatisticalFunctions, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "linest", 56, FunctionSections.StatisticalFunctions, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "logest", 57, FunctionSections.Unknown, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ColumnVector) });
                    AddTermnfo(res, "slope", 58, FunctionSections.Unknown, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.ComplexNumber) });
                    AddTermnfo(res, "intercept", 59, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Matrix) });
                    AddTermnfo(res, "correl", 60, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Matrix) });
                    AddTermnfo(res, "covar", 61, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Matrix), new ArgumentInfo(ArgumentSections.Default), new ArgumentInfo(ArgumentSections.Default), new ArgumentInfo(ArgumentSections.Default), new ArgumentInfo(ArgumentSections.Default) });
                    AddTermnfo(res, "covar", 62, FunctionSections.Unknown, false, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Default) });
                    AddTermnfo(res, "residual", 63, FunctionSections.Unknown, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.RealNumber) });
                    AddTermnfo(res, "chisq.test", 64, FunctionSections.Unknown, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.RealNumber), new ArgumentInfo(ArgumentSections.RealNumber)} );
                    AddTermnfo(res, "F.test", 65, FunctionSections.Unknown, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.RealNumber), new ArgumentInfo(ArgumentSections.RealNumber) });
                    AddTermnfo(res, "t.test", 66, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Matrix) });
					AddTermnfo(res, "z.test", 67, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[]{new ArgumentInfo(ArgumentSections.Matrix)});
					AddTermnfo(res, "correction", 68, FunctionSections.Unknown, false, new ArgumentInfo[] { });
					AddTermnfo(res, "unnegative", 69, FunctionSections.Unknown, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.RealNumber) });
					AddTermnfo(res, "margins", 70, FunctionSections.Unknown, false, new ArgumentInfo[] { });
					AddTermnfo(res, "if", 71, FunctionSections.Unknown, false, new ArgumentInfo[] { });
					AddTermnfo(res, "unit", 72, FunctionSections.Unknown, false, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Default), new ArgumentInfo(ArgumentSections.Default), new ArgumentInfo(ArgumentSections.Default)});
					AddTermnfo(res, "convert", 73, FunctionSections.Unknown, false, new ArgumentInfo[] {});
					AddTermnfo(res, "sinc", 74, FunctionSections.Unknown, false, new ArgumentInfo[] {});
					AddTermnfo(res, "threshold", 75, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.RealNumber), new ArgumentInfo(ArgumentSections.RealNumber)});
					AddTermnfo(res, "round", 76, FunctionSections.Unknown, false, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Default), new ArgumentInfo(ArgumentSections.Default), new ArgumentInfo(ArgumentSections.Default)});
					AddTermnfo(res, "move", 77, FunctionSections.Unknown, false, new ArgumentInfo[] {});
					AddTermnfo(res, "num2text", 78, FunctionSections.Unknown, false, new ArgumentInfo[] {});
					AddTermnfo(res, "text2num", 79, FunctionSections.Unknown, false, new ArgumentInfo[] {});
					AddTermnfo(res, "assert", 80, FunctionSections.Unknown, false, new ArgumentInfo[] {});
					AddTermnfo(res, "test", 81, FunctionSections.Unknown, false, new ArgumentInfo[] {});
					AddTermnfo(res, "r2d", 82, FunctionSections.Unknown, true, new ArgumentInfo[] {new ArgumentInfo(ArgumentSections.Expression)});
					AddTermnfo(res, "d2r", 83, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] {});
					AddTermnfo(res, "valid", 84, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] {new ArgumentInfo(ArgumentSections.RealNumber)});
					
					AddTermnfo(res, "align", 85, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] {});
					
					AddTermnfo(res, "hr", 86, FunctionSections.Unknown, false, new ArgumentInfo[] { });
					AddTermnfo(res, "vr", 87, FunctionSections.Unknown, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Default), new ArgumentInfo(ArgumentSections.Default), new ArgumentInfo(ArgumentSections.Default)});
					AddTermnfo(res, "hmn", 88, FunctionSections.Unknown, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Default), new ArgumentInfo(ArgumentSections.Default), new ArgumentInfo(ArgumentSections.Default)});
					AddTermnfo(res, "vmn", 89, FunctionSections.Unknown, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Default), new ArgumentInfo(ArgumentSections.Default), new ArgumentInfo(ArgumentSections.Default)});
					AddTermnfo(res, "hmx", 90, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Matrix)});
					AddTermnfo(res, "vmx", 91, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Matrix)});
					AddTermnfo(res, "ri", 92, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Matrix)});	
					AddTermnfo(res, "deg", 93, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Matrix)});	
					AddTermnfo(res, "rad", 94, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Matrix), new ArgumentInfo(ArgumentSections.RealNumber)});
					AddTermnfo(res, "poincare", 95, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Matrix), new ArgumentInfo(ArgumentSections.RealNumber)});	
					AddTermnfo(res, "approx", 96, FunctionSections.MatricesAndVectors, true, new ArgumentInfo[] { new ArgumentInfo(ArgumentSections.Matrix)});						
                    builtIn_functs = res.ToArray();
                }
                return builtIn_functs;
            }
        }

        /// <summary>
        /// Current naming of functions and units
        /// </summary>
        public static Guid NamingType
        {
            get { return cur_namingType; }
            set
            {
                // Assigning the current value returns early, so the loops below run only on a real
                // change.
                if (cur_namingType == value) return;
                cur_namingType = value;
                // Every built-in function info is switched. CurrentNamingType is a separate field
                // and is not touched here.
                foreach (TermInfo inf in BuiltInFunctions)  
                     inf.NameGuid = cur_namingType ;
                // torronex.Function takes these names again on its next use.
                torronex.LangSelection.FunctionName = null;
                // Only plugins that are enabled and handle evaluation have their term infos
                // switched. A plugin enabled later keeps the naming its infos already had.
                foreach (PluginInfo inf in Plugins)
                    if (inf.Enabled && inf.Plugin is IPluginHandleEvaluation)
                    {
                        IPluginHandleEvaluation funcNames = (IPluginHandleEvaluation)inf.Plugin;
                        foreach (TermInfo ti in funcNames.TermsHandled)
                            ti.NameGuid = cur_namingType;
                    }
            }
        }

        /// <summary>
        /// Function Arguments Separator
        /// </summary>
        public static char ArgumentsSeparator
        {
            // Backed by argsep, which starts at the system separator and is independent of
            // CurrentArgumentsSeparator.
            get { return argsep; }
            set { argsep = value; }        
        }

        /// <summary>
        /// Decimal significance separator
        /// </summary>
        public static char DecimalSymbol
        {
            // Backed by decsym, which starts at the system symbol. InitUnits uses this value when
            // it rewrites translated formulas.
            get { return decsym; }
            set { decsym = value; }
        }

        /// <summary>
        /// Portable version
        /// </summary>
        public static bool IsPortableVersion
        {
            // Checked again on every read, not cached. On a Windows PC it reports whether a file
            // named "portableversion" exists in the application folder; an exception or any other
            // OS or platform gives false.
            get 
            {
                if (OS == OSType.Windows && Platform == PlatformType.PC)
					try
                    {
					return File.Exists(ApplicationPath + "portableversion");
					}
					catch
					{}
				return false;
            }
        }

        /// <summary>
        /// Scroll bar width
        /// </summary>
        public static int ScrollBarWidth
        {
            // Computed once from a base width scaled by ScreenFactorAccept: 17 on PC, 13 on PPC
            // and 6 on Smartphone. At 144 DPI the PC width is (int)(17 * 1.5) = 25. A value of 0,
            // whether initial or assigned, triggers the computation again on the next read.
            get
            {
				if(sbWnd == 0)
				{
                    if (Platform == PlatformType.PC)
						sbWnd = ScreenFactorAccept(17);
                    else if (Platform == PlatformType.PPC)
						sbWnd = ScreenFactorAccept(13);
                    else if (Platform == PlatformType.Smartphone)
						sbWnd = ScreenFactorAccept(6);
				}
				return sbWnd;
            }
            // Assigning a non-zero width overrides the computed one.
            set
            {
				sbWnd=value;
            }
        }

        /// <summary>
        /// Application path
        /// </summary>
        public static string ApplicationPath
        {
			// Cached folder of the first module of the executing assembly, cut after the last
			// directory separator so it ends with one. Callers append "Resources" and file names
			// directly.
			get{
				if(appPath==null)
					{
						string path=Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
					appPath= path.Substring(0,path.LastIndexOf(Path.DirectorySeparatorChar)+1);
					}
				return appPath;
               }
        }

        /// <summary>
        /// Its first read goes through IsPortableVersion, which resolves OS and Platform, so on
        /// Windows CE it can show the platform question.
        /// </summary>
        public static string SettingsDirectory
        {
            get
            {
                if (setDirectory == null)
                {
                    // The settings folder is fixed on first read: the application folder when
                    // portable, otherwise a TalviMex folder under ApplicationData, created if
                    // missing. Any failure falls back to the application folder. Either way the
                    // path ends with a separator, so file names can be appended directly.
                    if (IsPortableVersion)
                        setDirectory = ApplicationPath;
                    else
						try
                    	{
							setDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)+Path.DirectorySeparatorChar+"TalviMex"+Path.DirectorySeparatorChar;
                        	if(!Directory.Exists(setDirectory))
								Directory.CreateDirectory(setDirectory);
						}									
						catch{setDirectory=ApplicationPath;}						
                }
                return setDirectory;
            }
        }

		/// <summary>
		/// Measured once through a Graphics from a hidden control; a non-positive reading falls
		/// back to 96. Platform compares this value against fixed DPIs.
		/// </summary>
		public static double ScreenDpi
		{
			get
			{
				if(srndpi==0)
					{
						using(Graphics g = c.CreateGraphics())
							srndpi=g.DpiY;
						if(srndpi<=0)
							srndpi=96;
					}
				return srndpi;	
			}
		}
		
		/// <summary>
		/// Ratio of the DPI to 96, cached: 96 DPI gives 1.0, 120 gives 1.25.
		/// </summary>
		public static double ScreenResolutionFactor
		{
			get
			{
				if(sizfac==0)
					sizfac=ScreenDpi/96;
				return sizfac;	
			}
		}
		
		/// <summary>
		/// Decided once by whether Type.GetType resolves System.Windows.Forms.Clipboard from that
		/// name alone. A resolved type selects Linux, and null selects Windows.
		/// </summary>
		public static OSType OS
		{
			get
			{
				if(cur_os==OSType.NotDefined)
					if(Type.GetType("System.Windows.Forms.Clipboard")!=null)
						cur_os=OSType.Linux;
					else
						cur_os=OSType.Windows;
				return cur_os;
			}
		}
		
		/// <summary>
		/// Only Windows CE is split further. 131 DPI maps to Smartphone, 128 or 192 to PPC, and any
		/// other DPI asks the user with FatalErrors[2], where Yes chooses Smartphone. Every other
		/// OS is PC. The result is cached once decided, and the setter overrides detection.
		/// </summary>
		public static PlatformType Platform
		{
			get
			{
				if(cur_platform==PlatformType.NotDefined)
					if(Environment.OSVersion.Platform==PlatformID.WinCE)
						if(GlobalParams.ScreenDpi==131)
   	                		cur_platform=PlatformType.Smartphone;
						else if(GlobalParams.ScreenDpi==128||GlobalParams.ScreenDpi==192)
						cur_platform=PlatformType.PPC;
						else if (MessageBox.Show(FatalErrors[2], GlobalParams.Info.Title, MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
   		                		cur_platform = PlatformType.Smartphone;
						else
   	                			cur_platform = PlatformType.PPC;
					else
						cur_platform=PlatformType.PC;
				return cur_platform;
			}
			set{cur_platform=value;}
		}
		
		/// <summary>
		/// Scales a pixel size by ScreenResolutionFactor and truncates the result: 13 at a factor
		/// of 1.25 gives 16.
		/// </summary>
		public static int ScreenFactorAccept(int value)
		{
			return (int)(value*ScreenResolutionFactor);
		}
		
		/// <summary>
		/// Writes "#RRGGBB" with upper-case hex and drops alpha. For example, Color.FromArgb(255,
		/// 128, 0) gives "#FF8000".
		/// </summary>
		public static string ColorToWebColor(Color value)
		{
			string red=value.R.ToString("X2");
			string green=value.G.ToString("X2");
			string blue=value.B.ToString("X2");
			return "#"+(red=="0"?"00":red)+(green=="0"?"00":green)+(blue=="0"?"00":blue);
		}
		
		/// <summary>
		/// Value of one hex digit: a to f in either case map to 10 to 15. Anything else goes
		/// through Convert.ToInt16, so a character that is not a digit throws FormatException.
		/// </summary>
		static int Conv(char ch)
		{
			switch(ch.ToString().ToLower())
			{
				case "a": return 10;
				case "b": return 11;
				case "c": return 12;
				case "d": return 13;
				case "e": return 14;
				case "f": return 15;
				default: return Convert.ToInt16(ch.ToString());

			}
		}
		
		/// <summary>
		/// Reads six hex digits after any leading '#' as red, green and blue pairs and returns an
		/// opaque ARGB int. "#FF8000" gives 15*16+15 = 255, 8*16+0 = 128 and 0. Fewer than six
		/// digits throw IndexOutOfRangeException.
		/// </summary>
		public static int WebColorToColor(string value)
		{
			value=value.TrimStart('#');
			int rc = Conv(value[0]) * 16 + Conv(value[1]);
			int gc = Conv(value[2]) * 16 + Conv(value[3]);
			int bc = Conv(value[4]) * 16 + Conv(value[5]);
			return Color.FromArgb(rc, gc, bc).ToArgb();
		}

        /// <summary>
        /// Loads embedded picture from assembly
        /// </summary>
        public static Bitmap GetImageFromResources(System.Reflection.Assembly assembly, string resourceName)
        {
            // Opens the named manifest resource of the given assembly and builds a Bitmap from it;
            // the stream is disposed when the using block ends.
            Bitmap tmp = null;
            using (Stream s = assembly.GetManifestResourceStream(resourceName))
            {
                tmp = new Bitmap(s);
            }
            return tmp;
        }
		
		/// <summary>
		/// Snaps down to a multiple of CanvasGridSize by integer division: with grid 9, 25 gives 18
		/// and 27 stays 27. Negative values truncate toward zero, so -5 gives 0, and a grid size of
		/// 0 throws DivideByZeroException.
		/// </summary>
		public static int Grider(int value)
			{
				return value/CanvasGridSize*CanvasGridSize;
			}

        /// <summary>
        /// Appends one entry to the debug log and switches Debug on. The first call fixes DebugPath
        /// from the setDirectory field, which only SettingsDirectory fills; while that is still
        /// null the bare file name is used, relative to the working directory. An entry is
        /// "timestamp; signature &gt;&gt; " followed by the text between newlines, and either part
        /// is left out when empty.
        /// </summary>
        public static void AppendToLog(string text, string signature)
        {
            if (string.IsNullOrEmpty(DebugPath))
                DebugPath = setDirectory + "debug_log.txt";
            if (!Debug)
                Debug = true;
            string content = string.Empty;
            if (!string.IsNullOrEmpty(signature))
                content = content + DateTime.Now.ToString() + "; " + signature + " >> ";
            if (!string.IsNullOrEmpty(text))
                content = content + Environment.NewLine + text + Environment.NewLine;
            using (StreamWriter w = File.AppendText(DebugPath))
            {
                w.Write(content);
            }
        }
		
        /// <summary>
        /// Adds the plugins PluginsManager.Load returns for path to Plugins. Repeated calls append,
        /// and nothing here checks for duplicates. With Debug on, the calling assembly's name and
        /// this build's version and identifier are logged first.
        /// </summary>
        public static void LoadPlugins(string path)
        {
            if (Debug)
                AppendToLog(System.Reflection.Assembly.GetCallingAssembly().FullName + (IsPortableVersion ? " (Portable)" : string.Empty) +
                    (Platform != PlatformType.PC ? " (Mobile)" : string.Empty) + " GlobalParams build " 
                    + Info.Version + " with GUID "+Info.PublicGuid + ": this item is registerd in GlobalParams.Plugins", "Plugins Manager");
            Plugins.AddRange(PluginsManager.Load(path));
        }

        /// <summary>
        /// Disposes every plugin in Plugins but leaves them in the list. With Debug on it logs each
        /// disposal, then opens the debug log with the shell's default handler if the file exists.
        /// </summary>
        public static void DisposePlugins()
        {
            foreach (PluginInfo p in Plugins)
            {
                p.Plugin.Dispose();
                if (Debug)
                    AppendToLog(p.Info + " was disposed", "Plugins Manager");
            }
            if (Debug)
                AppendToLog(GlobalParams.Info + " was disposed", "Plugins Manager");
            if (Debug)
            {
                string path = setDirectory + "debug_log.txt";
                if (File.Exists(path))
                    System.Diagnostics.Process.Start(path, string.Empty);
            }
        }

		/// <summary>
		/// Parses "#RRGGBB" as opaque or "#AARRGGBB" with alpha. k is 2 when alpha is present and
		/// shifts the color offsets, so "#80FF0000" gives alpha 128 and red 255. Any other length
		/// gives Black.
		/// </summary>
		static Color WebColorToColor2(string colorName)
		{
			if(colorName.Length == 7 || colorName.Length == 9)
				{
					int k=colorName.Length-7; //2 -- with alpha channel
					int alpha = k==2?Convert.ToInt32(colorName.Substring(1,2), 16):255;
					int red   = Convert.ToInt32(colorName.Substring(1+k,2), 16);
					int green = Convert.ToInt32(colorName.Substring(3+k,2), 16);
					int blue  = Convert.ToInt32(colorName.Substring(5+k,2), 16);
					return Color.FromArgb(alpha, red, green, blue);
				}
			return Color.Black;
		}
		
        /// <summary>
        /// Removes every "sys_" and "clr_" occurrence and lower-cases the name. A name starting
        /// with '#' is parsed as hex; anything else is matched against the named colors below, and
        /// an unknown name gives Black rather than throwing.
        /// </summary>
        public static Color GetColorByName(string colorName)
        {
			colorName = colorName.Replace("sys_", string.Empty).Replace("clr_", string.Empty).ToLower();
			if (colorName.StartsWith("#"))
				return WebColorToColor2(colorName);
			switch (colorName)
            {
				case "aliceblue": return Color.AliceBlue;
				case "antiquewhite": return Color.AntiqueWhite;
				case "aqua": return Color.Aqua;
				case "aquamarine": return Color.Aquamarine;
				case "azure": return Color.Azure;
				case "beige": return Color.Beige;
				case "bisque": return Color.Bisque;
				case "blanchedalmond": return Color.BlanchedAlmond;
				case "blue": return Color.Blue;
				case "blueviolet": return Color.BlueViolet;
				case "brown": return Color.Brown;
				case "burlywood": return Color.BurlyWood;
				case "cadetblue": return Color.CadetBlue;
				case "chartreuse": return Color.Chartreuse;
				case "chocolate": return Color.Chocolate;
				case "coral": return Color.Coral;
				case "cornflowerblue": return Color.CornflowerBlue;
				case "cornsilk": return Color.Cornsilk;
				case "crimson": return Color.Crimson;
				case "cyan": return Color.Cyan;
				case "darkblue": return Color.DarkBlue;
				case "darkcyan": return Color.DarkCyan;
				case "darkgoldenrod": return Color.DarkGoldenrod;
				case "darkgray": return Color.DarkGray;
				case "darkgreen": return Color.DarkGreen;
				case "darkkhaki": return Color.DarkKhaki;
				case "darkmagenta": return Color.DarkMagenta;
				case "darkolivegreen": return Color.DarkOliveGreen;
				case "darkorange": return Color.DarkOrange;
				case "darkorchid": return Color.DarkOrchid;
				case "darkred": return Color.DarkRed;
				case "darksalmon": return Color.DarkSalmon;
				case "darkseagreen": return Color.DarkSeaGreen;
				case "darkslateblue": return Color.DarkSlateBlue;
				case "darkslategray": return Color.DarkSlateGray;
				case "darkturquoise": return Color.DarkTurquoise;
				case "darkviolet": return Color.DarkViolet;
				case "deeppink": return Color.DeepPink;
				case "deepskyblue": return Color.DeepSkyBlue;
				case "dimgray": return Color.DimGray;
				case "dodgerblue": return Color.DodgerBlue;
				case "firebrick": return Color.Firebrick;
				case "floralwhite": return Color.FloralWhite;
				case "forestgreen": return Color.ForestGreen;
				case "fuchsia": return Color.Fuchsia;
				case "gainsboro": return Color.Gainsboro;
				case "ghostwhite": return Color.GhostWhite;
				case "gold": return Color.Gold;
				case "goldenrod": return Color.Goldenrod;
				case "gray": return Color.Gray;
				case "green": return Color.Green;
				case "greenyellow": return Color.GreenYellow;
				case "honeydew": return Color.Honeydew;
				case "hotpink": return Color.HotPink;
				case "indianred": return Color.IndianRed;
				case "indigo": return Color.Indigo;
				case "ivory": return Color.Ivory;
				case "khaki": return Color.Khaki;
				case "lavender": return Color.Lavender;
				case "lavenderblush": return Color.LavenderBlush;
				case "lawngreen": return Color.LawnGreen;
				case "lemonchiffon": return Color.LemonChiffon;
				case "lightblue": return Color.LightBlue;
				case "lightcoral": return Color.LightCoral;
				case "lightcyan": return Color.LightCyan;
				case "lightgoldenrodyellow": return Color.LightGoldenrodYellow;
				case "lightgray": return Color.LightGray;
				case "lightgreen": return Color.LightGreen;
				case "lightpink": return Color.LightPink;
				case "lightsalmon": return Color.LightSalmon;
				case "lightseagreen": return Color.LightSeaGreen;
				case "lightskyblue": return Color.LightSkyBlue;
				case "lightslategray": return Color.LightSlateGray;
				case "lightsteelblue": return Color.LightSteelBlue;
				case "lightyellow": return Color.LightYellow;
				case "lime": return Color.Lime;
				case "limegreen": return Color.LimeGreen;
				case "linen": return Color.Linen;
				case "magenta": return Color.Magenta;
				case "maroon": return Color.Maroon;
				case "mediumaquamarine": return Color.MediumAquamarine;
				case "mediumblue": return Color.MediumBlue;
				case "mediumorchid": return Color.MediumOrchid;
				case "mediumpurple": return Color.MediumPurple;
				case "mediumseagreen": return Color.MediumSeaGreen;
				case "mediumslateblue": return Color.MediumSlateBlue;
				case "mediumspringgreen": return Color.MediumSpringGreen;
				case "mediumturquoise": return Color.MediumTurquoise;
				case "mediumvioletred": return Color.MediumVioletRed;
				case "midnightblue": return Color.MidnightBlue;
				case "mintcream": return Color.MintCream;
				case "mistyrose": return Color.MistyRose;
				case "moccasin": return Color.Moccasin;
				case "navajowhite": return Color.NavajoWhite;
				case "navy": return Color.Navy;
				case "oldlace": return Color.OldLace;
				case "olive": return Color.Olive;
				case "olivedrab": return Color.OliveDrab;
				case "orange": return Color.Orange;
				case "orangered": return Color.OrangeRed;
				case "orchid": return Color.Orchid;
				case "palegoldenrod": return Color.PaleGoldenrod;
				case "palegreen": return Color.PaleGreen;
				case "paleturquoise": return Color.PaleTurquoise;
				case "palevioletred": return Color.PaleVioletRed;
				case "papayawhip": return Color.PapayaWhip;
				case "peachpuff": return Color.PeachPuff;
				case "peru": return Color.Peru;
				case "pink": return Color.Pink;
				case "plum": return Color.Plum;
				case "powderblue": return Color.PowderBlue;
				case "purple": return Color.Purple;
				case "red": return Color.Red;
				case "rosybrown": return Color.RosyBrown;
				case "royalblue": return Color.RoyalBlue;
				case "saddlebrown": return Color.SaddleBrown;
				case "salmon": return Color.Salmon;
				case "sandybrown": return Color.SandyBrown;
				case "seagreen": return Color.SeaGreen;
				case "seashell": return Color.SeaShell;
				case "sienna": return Color.Sienna;
				case "silver": return Color.Silver;
				case "skyblue": return Color.SkyBlue;
				case "slateblue": return Color.SlateBlue;
				case "slategray": return Color.SlateGray;
				case "snow": return Color.Snow;
				case "springgreen": return Color.SpringGreen;
				case "steelblue": return Color.SteelBlue;
				case "tan": return Color.Tan;
				case "teal": return Color.Teal;
				case "thistle": return Color.Thistle;
				case "tomato": return Color.Tomato;
				case "turquoise": return Color.Turquoise;
				case "violet": return Color.Violet;
				case "wheat": return Color.Wheat;
				case "white": return Color.White;
				case "whitesmoke": return Color.WhiteSmoke;
				case "yellow": return Color.Yellow;
				case "yellowgreen": return Color.YellowGreen;
				default: return Color.Black;
                }
        }

		/// <summary>
		/// Picks the interface language by code and fully loads its file; AvailableLanguages must
		/// already be filled by LoadAvailableLanguages. A value that is not three characters
		/// becomes "eng". The loop stops at a case-insensitive match and, before that, remembers
		/// the last "eng" row seen. So with rows ENG, DEU, FRA, "deu" selects row 1 and "ita" falls
		/// back to row 0, or to row 0 anyway when there is no English row.
		/// </summary>
		public static void SetLanguage(string value)
		{
			if (Debug)
				AppendToLog("Available language variants: '" + value + "' // Default language '" +
					AvailableLanguages.GetLength(0) + "'", "SetLanguage");
			InterfaceLanguage = 0;
			if (value.Length != 3) 
				value = "eng";
			for (int i = 0; i < AvailableLanguages.GetLength(0); i++)
			{
				if (AvailableLanguages[i, 0].ToLower() == value.ToLower())
				{
					InterfaceLanguage = i;
					break;
				}
				if (AvailableLanguages[i, 0].ToLower() == "eng") 
					InterfaceLanguage = i;
				}
				// Loads the chosen file with all string sections, replacing the header values that
				// LoadAvailableLanguages left behind.
				ParseLanguage(AvailableLanguages[InterfaceLanguage, 0], true);
			}

		public static void LoadAvailableLanguages()
		{
			if (Debug)
				AppendToLog(string.Empty, "LoadAvailableLanguages");
			// Searches Resources/lang under the application folder.
			LoadAvailableLanguages(ApplicationPath);
        }

		/// <summary>
		/// Lists Resources/lang/sl*.sml under path and reads only the header of each file to
		/// collect its code and name. A file whose header fails is skipped silently, while a
		/// failure to list the folder is rethrown as FatalErrors[0].
		/// </summary>
		public static void LoadAvailableLanguages(string path)
   		{
			try
			{
                FileInfo[] FI = new DirectoryInfo(path + "Resources" + Path.DirectorySeparatorChar + "lang" + Path.DirectorySeparatorChar).GetFiles("sl*.sml");
                if (Debug)
                    AppendToLog("in " + path + "Resources" + Path.DirectorySeparatorChar, "LoadAvailableLanguages");
				Stack st = new Stack();
                for (int i = 0; i < FI.Length; i++)
                    try
                    {
						// Characters 2 to 4 of the file name are the code, so "slDEU.sml" gives
						// "DEU". The header-only parse sets CurLang3Letter and CurLangFull, which
						// are then pushed as "code/name".
						ParseLanguage(FI[i].Name.Substring(2, 3), false, path);
						st.Push(CurLang3Letter + "/" + CurLangFull);
                    }
                    catch {}
				AvailableLanguages = new string[st.Count, 2];
				// Popping from the top while counting down restores listing order: the file pushed
				// last lands in the last row.
				for (int i = st.Count - 1; i >= 0; i--)
				{
					string[] txts = Convert.ToString(st.Pop()).Split('/');
					AvailableLanguages[i, 0] = txts[0];
					AvailableLanguages[i, 1] = txts[1];
				}
			}
			catch
			{
				throw new Exception(FatalErrors[0]);
			}
		}

		/// <summary>
		/// Reads from the application folder.
		/// </summary>
		public static void ParseLanguage(string country, bool fullload)
		{
            ParseLanguage(country, fullload, null);
		}

		/// <summary>
		/// Opens Resources/lang/sl&lt;CODE&gt;.sml under path, or under the application folder when
		/// path is null, with the code upper-cased. The first two lines become CurLang3Letter and
		/// CurLangFull. The third line, combined with the file length, must pass a fixed test or
		/// loading fails. Any exception, a missing file included, is rethrown as FatalErrors[0]
		/// followed by the file path.
		/// </summary>
		public static void ParseLanguage(string country, bool fullload, string path)
		{
            if (Debug)
                AppendToLog("Loading language: " + country + "> " + fullload.ToString() + "> " + path, "ParseLanguage");
            try
			{
                int n = -1, m = 0;
                country = (path ?? ApplicationPath) + "Resources" + Path.DirectorySeparatorChar
                    + "lang" + Path.DirectorySeparatorChar + "sl" + country.ToUpper() + ".sml";
                if (Debug)
                    AppendToLog("from " + country, "ParseLanguage");
                // The file length is read before opening because the header test uses it.
                long fl = new FileInfo(country).Length;
                using (FileStream fs = File.Open(country, FileMode.Open, FileAccess.Read))
				{
                    if (fs != null)
                    {
                        using (StreamReader sr = new StreamReader(fs))
                        {
							CurLang3Letter = sr.ReadLine();
							CurLangFull = sr.ReadLine();
							string data = sr.ReadLine();
							// The third line must have at least 11 characters. This computed value
							// drives both the test and the naming choice at the end.
							long dataEncrypt = Convert.ToInt64(data) + Convert.ToInt64(data[10].ToString()) * 100000000;
							bool check = (Convert.ToInt64(dataEncrypt.ToString().Remove(0, 3)) / 10 + fl) == 6543210;
							// A header-only load returns here when the test passes, leaving the
							// string arrays and CurrentNamingType unchanged.
							if (!fullload)
							    if (check) return;
							if (!check)
                                throw new Exception();
							// The body is split into sections, each opened by a line "//N", where
							// N sizes the next array. Lines before the first header are ignored
							// because n is still -1, and empty lines are skipped. The first
							// content line after a sixth header stops reading. A section with more
							// lines than its declared size throws, which aborts the load.
							while (sr.Peek() >= 0)
                            {
                                string line = sr.ReadLine();
								if (line.StartsWith("//"))
                                {
                                    n++;
                                    if (n == 0) StringsGUI = new string[Convert.ToInt16(line.Remove(0, 2))];
                                    else if (n == 1) StringsFunctionsDescription = new string[Convert.ToInt16(line.Remove(0, 2))];
                                    else if (n == 2) StringsErrors = new string[Convert.ToInt16(line.Remove(0, 2))];
                                    else if (n == 3) StringsMathBookContent = new string[Convert.ToInt16(line.Remove(0, 2))];
                                    else if (n == 4) StringsToolTip = new string[Convert.ToInt16(line.Remove(0, 2))];
                                    // m restarts so that each section fills its own array from
                                    // index 0.
                                    m = 0;
                                    continue;
                                }
								if (line == string.Empty)
                                    continue;
                                if (n == 0) StringsGUI[m++] = line;
                                else if (n == 1) StringsFunctionsDescription[m++] = line;
                                else if (n == 2) StringsErrors[m++] = line;
                                else if (n == 3) StringsMathBookContent[m++] = line;
                                else if (n == 4) StringsToolTip[m++] = line;
                                else if (n == 5) break;
                            }
							// Chooses the function naming from the second digit of the computed
							// header value: '7' selects namingWorld and anything else namingEuro.
							// Only CurrentNamingType is set; NamingType and the function infos are
							// not switched here.
							CurrentNamingType = dataEncrypt.ToString()[1] == '7' ? GlobalParams.namingWorld : GlobalParams.namingEuro;
						}
					}
				}
            }
            catch (Exception)
			{
                throw new Exception(FatalErrors[0] + Environment.NewLine + country);
			}
		}
    }
}
