/*
 * Holds the program's shared constants and global state: bracket and symbol strings, error codes,
 * answer and angle modes, and the static LangSelection settings store. LangSelection works out
 * screen DPI, scale factor, scroll bar width, OS and platform on first read and caches each one in
 * a private field. Language text comes from .lang files in the application's lang folder. Loading
 * reads only the header of each file to build Languages, then LanguageChooser picks one row and
 * Compilator loads that file fully into the text arrays. FatalErrors must be filled and detector
 * set before these run, since error paths and the DPI lookup read them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Collections;

namespace torronex
{
    #region Perem
    #region Typ

    public struct Bracket
    {
        public const string LeftVisible = "(";
        public const string RightVisible = ")";
        public const string LeftInvisible = "{";
        public const string RightInvisible = "}";
    }

    public struct Symbol
    {
        public const string Infinity = "∞";
        public const string EmptyOperand = "#";
    }

    /// <summary>
    /// Values are set explicitly at several points and the members after each one count up from it,
    /// so every member keeps a fixed number: ArgumentMustBeVector is 26, FunctionNotDefined jumps
    /// to 42, and NoElementByIndex ends at 88. Inserting a member shifts every implicit value after
    /// it, up to the next explicit one.
    /// </summary>
    public enum Error
    {
        NoError = -1,

        EmptyElements = 0,
        EmptyOperators,
        NotDefined,
        SystemsNotSupported,
        ArgumentMustBeScalar,
        LimitsMustBeInteger,
        TypeConversionError,
        ArgumentCanNotBeZero,
        NoResult,
        CriticalError,
		RestorationStarted,
		Uncertainty,
		ArgumentMustBePositiveInteger,
		RoundingCoefficientError,
		VariableOfIntegrationNotSpecified,
		LimitsMustBeReal,
		NoRealRoots,
		InequalitiesNotSupported,
		CanNotFindFile,
		CanNotStartsWithNumber,
		ControlCanNotBeDisplayed,
		XMCDFileCanNotBeFullyParsed,
		RealPartMustBeMoreThanZero,
		XMCDFileCanNotBeFullySaved,
		DimensionsDifferent,
		ProcessingInterruptedByUser,
		ArgumentMustBeVector,
        FunctionNotDefined = 42,
        ResultIsAboveMaxAllowedPositiveNumber,
        ResultIsBelowMinAllowedNegativeNumber,
        CanNotParseString = 46,
        ResultIsAboveMaxAllowedForByte = 49,
		ResultIsAboveMaxAllowedWhenIncreasing = 52,
		ResultIsBelowMinAllowedWhenDecreasing,
		IncreaseMaximumNumberLength,
		NumeralSystemBaseError = 56,
		DivisionByZero,
		LogarithmOfZeroIsNotDefined,
		ArgumentMustBeRealNumber,

		NumberOfRowsOrColumnsDoNotMatch,
		MatricesDoNotMatch,
		DivisorMatrixMustBeSquare,
		CrossProductCanNotBeCalculated,
		CanNotCalculate,
		MatrixMustBeSquare,
		FactorialNotDefined,
		MatrixNoninvertible,

		ExampleIncorrect,
		ArgumentMustBeMatrixOrVector,
		CanNotSolve,
		LogarithmCanNotBeZeroBase,
		LogarithmCanNotBeOneBase,
		CanNotParseMatrix,
		/// <summary>
		/// CanNotParseMatrix counts up to 73, so no member has 74 and CanNotInsert restarts the
		/// count at 75.
		/// </summary>
		CanNotInsert = 75,
		CanNotParse,
		SelectExpression,
		ExportError,

		EquationTooLongForVisualisation = 81,
		ResultPlacedToClipboard,
		HighlightVariable,
		AssignVariable,

		FileNotExists,
		FillInFileName,
		FileAlreadyExistsContinue,
		NoElementByIndex
    }

    /// <summary>
    /// Hide is an alias of None, and both are 0, so a switch on this enum can't use both as
    /// separate case labels.
    /// </summary>
    public enum SysSettings
    {
        None = 0,
        UnRepeatable,
        // Name NuLib's TSystem uses for showing every branch, repeated ones too.
        Hide = None
    }

    /// <summary>
    /// Each lower-case name shares its value with one of the first five members, so turning a value
    /// back into text may give either name.
    /// </summary>
    public enum AnswerType
    {
        All = 0,
        Real,
        Imaginary,
        Single,
        Standart,
        // Names NuLib's TComplex uses: the principal root only, the first real root, real roots, imaginary roots.
        arg = Single,
        auto = Standart,
        re = Real,
        im = Imaginary
    }

    public enum FractionType
    {
        None,
        Fraction,
        Auto,
        Undefined
    }

    /// <summary>
    /// Grad and grad both equal Deg (1), so every degree setting compares equal to Deg whichever
    /// name was used.
    /// </summary>
    public enum CornerType
    {
        Rad,
        Deg,
        // Names NuLib's number types use for degrees.
        Grad = Deg,
        grad = Deg
    }

	public class LangSelection
	{
		public enum OSType
		{
			NotDefined,
			Windows,
			Linux
		}

		public enum PlatformType
		{
			NotDefined,
			PC,
			PPC,
			Smartphone
		}

		#region Variables

		/// <summary>
		/// 0 means not yet computed. The ScrollBarWidth getter fills it, and setting it back to 0
		/// makes the next read compute it again.
		/// </summary>
		private static int scrollBarWidth = 0;

		/// <summary>
		/// Stays null until ApplicationPath is first read.
		/// </summary>
		private static string applicationPath = null;

		/// <summary>
		/// Both use 0 to mean not yet measured, so each getter measures once and then returns the
		/// cached value.
		/// </summary>
		private static double screenDpi = 0;
		private static double screenResolutionFactor = 0;

		/// <summary>
		/// NotDefined means not yet detected. The OS and Platform getters replace it on first read.
		/// </summary>
		private static OSType os = OSType.NotDefined;
		private static PlatformType platform = PlatformType.NotDefined;

        public static string[] TypeEURO;                                // Перечень функция для европейской нотации обозначений

        public static string[] TypeWORLD;                               // Перечень функция для американо-британской нотации обозначений

        public static int[] FunctionVisibility;

		public static string[] FatalErrors;                             // Перечень ошибок, возникающих при запуске программы

		public static string[] LanguageForm;                            // Перечень элементов формы и проч.

		public static string[] LanguageErrors;                          // Перечень ошибок и уведомлений

        public static string[] FunctionName;                            // Перечень функций

        public static string[] Descriptions;                            // Перечень пояснений к функциям

        public static string[] MathBook;                                // Перечень объяснений для получения справки

        public static string[] ToolTip;                                 // Перечень подсказок к элементам формы

        public static string[,] Languages;                              // Доступные языки

		public static DateTime releaseDate;								// Дата выпуска

		public static string FTitle;                                    // Полное название программы

		public static string FVersion;                                  // Номер версии программы

        public static string CurLang3Letter;                            // 3-х буквенный код языка

        public static string CurLangFull;        

		public static int clipper_ISO = 0;                              // Способ сокращения результата (1 - да, 0 - нет)

		public static int num_ISO = 0;                                  // Максимальная длина дробной части результата

		public static int fontsize_ISO = 0;                             // Размер шрифта на главной экране программы

		public static int integral_ISO = 0;

		public static int rootA_ISO = 0;

		public static int rootB_ISO = 0;

		public static int titleH;

		public static int Type_ISO = 0;										//Тип написания функций: 0 - евро; 1 - мировая

		public static int gridSize;

		public static int lang_ISO = 0;                                 // Текущий язык сессии программы

        public static char sep;                                         // Десятичный разделитель

		public static char fun;											// То, что выводится вместо знака "="

        public static FractionType fraction_ISO = 0;                    // Представление результата (1 - обыкновенная дробь, 0 - десятичная дробь)

        public static AnswerType ansType_ISO = AnswerType.Single;   	// Тип выводимого ответа

        public static SysSettings sysset_ISO = 0;

		public static CornerType corner_ISO = CornerType.Rad;           // Нотация измерения углов по умолчанию (в градусах / радианах)

		public static Color[] clr = new Color[256];                     // Перечень используемых цветов в заливке фона главной формы программы

		public static string pth = "";                                  // Путь к текущей папке

		public static float titleF = 12;

		public static Color titleC = Color.FromArgb(255, 107, 237, 255);

		public static Color titleFC = Color.Black;

		public static Color buttonL = Color.FromArgb(255, 169, 200, 238);

		public static Bitmap ttlLeft = null;

		public static Bitmap ttlCenter = null;

		public static Bitmap ttlRight = null;

		public static Bitmap[] toolBt = new Bitmap[10];

		public static bool smoothGraphics = true;

		public static bool autoReCalc = false;

		public static bool ctrlKeyPressed = false;

		public static bool shiftKeyPressed = false;

		/// <summary>
		/// Must be set before ScreenDpi is first read, because that getter calls CreateGraphics on
		/// it.
		/// </summary>
		public static Control detector = null;												// Контрол для определения экранных настроек

		#endregion

		#region Properties

		/// <summary>
		/// Base widths per platform (17 for PC, 13 for PPC, 6 for Smartphone) are scaled by
		/// ScreenFactor. At 144 DPI the factor is 1.5, so a PC bar is (int)25.5 = 25.
		/// </summary>
		public static int ScrollBarWidth
		{
			get
			{
				if (scrollBarWidth == 0)
				{
					if (Platform == PlatformType.PC)
						scrollBarWidth = ScreenFactor(17);
					else if (Platform == PlatformType.PPC)
						scrollBarWidth = ScreenFactor(13);
					else if (Platform == PlatformType.Smartphone)
						scrollBarWidth = ScreenFactor(6);
				}

				return scrollBarWidth;
			}
			set
			{
				scrollBarWidth = value;
			}
		}

		public static string ApplicationPath
		{
			get
			{
				if (applicationPath == null)
				{
					// Takes the first module's full file name and cuts it after the last directory
					// separator, keeping the separator so callers can append folder names
					// directly; /opt/app/x.exe gives /opt/app/.
					String filename = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
					applicationPath = filename.Substring(0, filename.LastIndexOf(Path.DirectorySeparatorChar) + 1);
				}

				return applicationPath;
			}
		}

		public static double ScreenDpi
		{
			get
			{
				if (screenDpi == 0)
				{
					// Reads the vertical DPI from a Graphics created on detector, and the using
					// block disposes that Graphics right after.
					using (Graphics graphics = detector.CreateGraphics())
						screenDpi = graphics.DpiY;
				}

				return screenDpi;
			}
		}

		public static double ScreenResolutionFactor
		{
			get
			{
				// 96 DPI is scale 1, 120 DPI gives 1.25 and 144 DPI gives 1.5.
				if (screenResolutionFactor == 0)
					screenResolutionFactor = LangSelection.ScreenDpi / 96;

				return screenResolutionFactor;
			}
		}

		public static OSType OS
		{
			get
			{
				if (os == OSType.NotDefined)
				{
					// If the Mono.Runtime type is present, the OS counts as Linux; on any other
					// runtime it counts as Windows.
					if (Type.GetType("Mono.Runtime") != null)
						os = OSType.Linux;
					else
						os = OSType.Windows;
				}

				return os;
			}
		}

		public static PlatformType Platform
		{
			get
			{
				if (platform == PlatformType.NotDefined)
				{
					// Only Windows CE is told apart by DPI: 131 means Smartphone, 128 or 192 means
					// PPC, and any other value asks the user with FatalErrors[2], where Yes picks
					// Smartphone. Every other system is PC.
					if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
					{
						if (ScreenDpi == 131)
							platform = PlatformType.Smartphone;
						else if (ScreenDpi == 128 || ScreenDpi == 192)
							platform = PlatformType.PPC;
						else
							if (MessageBox.Show(FatalErrors[2], FTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
								platform = PlatformType.Smartphone;
							else
								platform = PlatformType.PPC;
					}
					else
						platform = PlatformType.PC;
				}

				return platform;
			}
			// Overrides detection. A ScrollBarWidth that already holds a nonzero value is not
			// recomputed.
			set
			{
				platform = value;
			}
		}

		#endregion

        #region Methods

        /// <summary>
        /// Scales a size given for 96 DPI to the current screen. The cast truncates, so 13 at
        /// factor 1.25 gives 16 rather than 16.25.
        /// </summary>
        public static int ScreenFactor(int value)
		{
			return (int)(value * ScreenResolutionFactor);
		}

		public static Bitmap GetImageFromResources(Assembly assembly, string resourceName)
		{
			Bitmap result = null;

			using (Stream resixe = assembly.GetManifestResourceStream(resourceName))
				result = new Bitmap(resixe);

			return result;
		}



		/// <summary>
		/// "e" picks the TypeEURO names with Type_ISO 0, and "w" picks TypeWORLD with Type_ISO 1;
		/// any other value leaves both unchanged. FunctionName then refers to the chosen array
		/// itself, not a copy.
		/// </summary>
		public static void FunctionsChooser(string value)
		{
			if (value == "e")
			{
				FunctionName = TypeEURO;
				Type_ISO = 0;
			}
			else if (value == "w")
			{
				FunctionName = TypeWORLD;
				Type_ISO = 1;
			}
		}

		/// <summary>
		/// Needs Languages filled by Loading. A code that isn't three characters long becomes
		/// "eng", and matching ignores case. With no match, lang_ISO ends at the "eng" row, or 0 if
		/// there is none. For example, "DEU" over rows eng, deu gives 1, and "xx" gives the eng
		/// row.
		/// </summary>
		public static void LanguageChooser(string value)
		{
			lang_ISO = 0;

			if (value.Length != 3)
				value = "eng";

			for (int i = 0; i < Languages.GetLength(0); i++)
			{
				if (Languages[i, 0].ToLower() == value.ToLower())
				{
					lang_ISO = i;
					break;
				}
				if (Languages[i, 0].ToLower() == "eng")
					lang_ISO = i;

			}

			// A full load replaces all text arrays as well as clipper_ISO and Type_ISO.
			Compilator(Languages[lang_ISO, 0], true);
		}

		public static void Loading()
		{
			Loading(ApplicationPath);
		}

		/// <summary>
		/// path must end with a directory separator, as ApplicationPath does, because "lang" is
		/// appended to it directly.
		/// </summary>
		public static void Loading(string path)
		{
			try
			{
				DirectoryInfo directory = new DirectoryInfo(path + "lang" + Path.DirectorySeparatorChar);
				FileInfo[] languageFiles = directory.GetFiles("*.lang");

				Stack userLanguages = new Stack();

				for (int indexFile = 0; indexFile < languageFiles.Length; indexFile++)
				{
					try
					{
						// Substring(5, 3) takes the three letters after the five-character prefix,
						// so Text_RUS.lang gives RUS. The header-only call reads just
						// CurLang3Letter and CurLangFull. A file that fails to open or fails the
						// check throws, and the empty catch skips it.
						Compilator(languageFiles[indexFile].Name.Substring(5, 3), false, path);
						userLanguages.Push(CurLang3Letter + "/" + CurLangFull);
					}
					catch { }
				}

				// Popping from the last index down puts the first file pushed at index 0, so
				// Languages keeps the directory listing order. Each row holds the code and then
				// the full name, split at '/'.
				Languages = new string[userLanguages.Count, 2];

				for (int indexFile = userLanguages.Count - 1; indexFile >= 0; indexFile--)
				{
					string[] temp = Convert.ToString(userLanguages.Pop()).Split('/');
					Languages[indexFile, 0] = temp[0];
					Languages[indexFile, 1] = temp[1];
				}
			}
			catch
			{
				// Any failure outside a single file, such as a missing lang folder, becomes one
				// exception whose message is FatalErrors[0].
				throw new Exception(LangSelection.FatalErrors[0]);
			}
		}

		public static void Compilator(string country, bool fullload)
		{
			Compilator(country, fullload, null);
		}

		public static void Compilator(string country, bool fullload, string path)
		{
			try
			{
				int PageNumber = -1;
				int lineNumber = 0;

				// From here on, country holds the full file path: path + "lang" + separator +
				// Text_DEU.lang for "deu". The catch below reports this path.
				country = (path ?? ApplicationPath) + "lang" + Path.DirectorySeparatorChar + "Text_" + country.ToUpper() + ".lang";

				FileInfo info = new FileInfo(country);
				// The size in bytes, which the check below uses.
				long length = info.Length;

				FileStream file = File.Open(country, FileMode.Open, FileAccess.Read);
				if (file != null)
				{
					using (StreamReader stream = new StreamReader(file))
					{
						// The header has three lines: the three-letter code, the full language
						// name, and a digit string used for the check and for two settings.
						CurLang3Letter = stream.ReadLine();
						CurLangFull = stream.ReadLine();

						string checksum = stream.ReadLine();
						// The third line needs at least 11 characters and must parse as a number.
						// Its eleventh character, read as a digit, is multiplied by 100000000 and
						// added to that number.
						long lineLength = Convert.ToInt64(checksum) + Convert.ToInt64(checksum[10].ToString()) * 100000000;

						// Drops the first three digits of the sum's decimal text, divides the rest
						// by 10 with integer division, adds the file length and requires 6543210.
						// Any change in the file's size changes the result.
						bool check = Convert.ToInt64(lineLength.ToString().Remove(0, 3)) / 10 + length == 6543210;

						// A header-only load (fullload false) stops here when the check passes,
						// leaving the text arrays and settings untouched.
						if (!fullload && check)
							return;

						// A failed check throws, and the catch below turns it into a fatal error
						// that names the file.
						if (!check)
							throw new Exception();

						// Both settings come from the sum's digits: clipper_ISO is 1 only when the
						// third digit is 8, and Type_ISO is 1 only when the second digit is 7.
						clipper_ISO = lineLength.ToString()[2] != '8' ? 0 : 1;
						Type_ISO = lineLength.ToString()[1] != '7' ? 0 : 1;

						string line;
						bool stopReading = false;
						while (!stopReading && stream.Peek() >= 0)
						{
							line = stream.ReadLine();

							// Each line starting with // opens the next section and gives its size
							// after the slashes, so //120 makes a 120-slot array. Sections 0 to 4
							// fill LanguageForm, Descriptions, LanguageErrors, MathBook and
							// ToolTip in that order, and lineNumber restarts at 0 for each.
							if (line.StartsWith("//"))
							{
								PageNumber += 1;

								switch (PageNumber)
								{
									case 0:
										LanguageForm = new string[Convert.ToInt16(line.Remove(0, 2))];
										break;

									case 1:
										Descriptions = new string[Convert.ToInt16(line.Remove(0, 2))];
										break;

									case 2:
										LanguageErrors = new string[Convert.ToInt16(line.Remove(0, 2))];
										break;

									case 3:
										MathBook = new string[Convert.ToInt16(line.Remove(0, 2))];
										break;

									case 4:
										ToolTip = new string[Convert.ToInt16(line.Remove(0, 2))];
										break;
								}

								lineNumber = 0;
							}
							else
								if (line != "")
								{
									switch (PageNumber)
									{
										case 0:
											LanguageForm[lineNumber++] = line;
											break;

										case 1:
											Descriptions[lineNumber++] = line;
											break;

										case 2:
											LanguageErrors[lineNumber++] = line;
											break;

										case 3:
											MathBook[lineNumber++] = line;
											break;

										case 4:
											ToolTip[lineNumber++] = line;
											break;

										// After a sixth // header, the first non-empty line stops
										// reading, so that line and everything after it are
										// ignored.
										case 5:
											stopReading = true;
											break;
									}
								}
						}
					}
				}

				file.Close();
			}
			catch
			{
				// Every failure, including a failed check or a missing file, is rethrown as
				// FatalErrors[0], a newline and the path.
				throw new Exception(FatalErrors[0] + "\n" + country);
			}
		}

		/// <summary>
		/// Divides by 1024 while the quotient stays above 1, at most four times, then rounds to two
		/// decimals and appends B, K, M, G or T. 1536 gives 1.5K, but exactly 1024 gives 1024B
		/// because 1 is not above 1. The decimal separator follows the current culture.
		/// </summary>
		public static string IntToFileSize(double s)
		{
			int cnt;

			for (cnt = 0; s / 1024 > 1 && cnt < 4; s /= 1024, cnt++) ;

			string ss = Convert.ToString(Math.Round(s, 2));

			if (cnt == 0)
				ss += "B";
			else if (cnt == 1)
				ss += "K";
			else if (cnt == 2)
				ss += "M";
			else if (cnt == 3)
				ss += "G";
			else if (cnt == 4)
				ss += "T";

			return ss;
		}
		#endregion
	}
	#endregion
	#endregion
}
