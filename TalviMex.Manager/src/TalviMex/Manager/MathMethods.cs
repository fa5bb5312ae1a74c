/*
 * Supports an expression calculator and its plugin system. Language maps between short and full
 * language names through the GlobalParams.AvailableLanguages table. MathMethods ranks operator
 * tokens by priority, checks and parses numbers, and moves between the user's decimal separator
 * and the system one. PluginsManager loads each DLL in a Plugins folder and creates every type
 * that implements IPlugin. It then checks each plugin's dependencies and asks the user whether to
 * keep a plugin that has warnings. GetPluginsHash turns the loaded plugin list in GlobalParams
 * into a string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Drawing.Drawing2D;
using System.Diagnostics;

namespace TalviMex.Manager
{
    /// <summary>
    /// Both lookups scan AvailableLanguages row by row, with column 0 holding the short name and
    /// column 1 the full name; the first match wins.
    /// </summary>
    public class Language
    {
        /// <summary>
        /// Получает полное имя языка по сокращенному имени.
        /// </summary>
        /// <param name="shortName">Сокращенное название.</param>
        /// <returns>
        /// Строка, содержащая полное имя языка.
        /// </returns>
        public static string GetFullName(string shortName)
        {
            // GetLength(0) is the row count of the two-column table, so every language is tried
            // once.
            for (Int32 i = 0; i < GlobalParams.AvailableLanguages.GetLength(0); i++)
            {
                // The match ignores case, so "EN" and "en" find the same row; a null shortName
                // throws here.
                if (shortName.ToLower() == GlobalParams.AvailableLanguages[i, 0].ToLower())
                {
                    return GlobalParams.AvailableLanguages[i, 1];
                }
            }

            // An unknown short name comes back unchanged, so callers always get a displayable
            // string.
            return shortName;
        }

        /// <summary>
        /// Получает сокращенное имя языка по полному имени.
        /// </summary>
        /// <param name="fullName">Полное название языка.</param>
        /// <returns>
        /// Строка, содержащая сокращенное имя языка.
        /// </returns>
        public static string GetShortName(string fullName)
        {
            // Mirrors GetFullName but searches column 1 instead of column 0.
            for (Int32 i = 0; i < GlobalParams.AvailableLanguages.GetLength(0); i++)
            {
                if (fullName.ToLower() == GlobalParams.AvailableLanguages[i, 1].ToLower())
                {
                    // The found short name is lowercased, so the table may hold it in any case.
                    return GlobalParams.AvailableLanguages[i, 0].ToLower();
                }
            }

            // An unmatched full name is returned as given and is not lowercased.
            return fullName;
        }
    }

    /// <summary>
    /// Вспомогательный класс, реализующий вспомогательные методы для работы с выражениями.
    /// </summary>
    public class MathMethods
    {
        /// <summary>
        /// Проверяет строку на соответствие ее представлению числа.
        /// </summary>
        /// <param name="value">Строка для проверки на принадлежность числу.</param>
        /// <returns>
        /// Истина, если строка может быть представлена в виде числа; в противном случае - ложь.
        /// </returns>
        public static Boolean IsNumber(String value)
        {
            // Null and empty both count as non-numbers.
            if (String.IsNullOrEmpty(value))
            {
                return false;
            }

            // The literal "NaN" is accepted as a number, though it has no digits.
            if (value == @"NaN")
            {
                return true;
            }

            for (Int32 i = 0; i < value.Length; i++)
            {
                // Each character must be a digit (Char.IsNumber, which also accepts other Unicode
                // numeric characters) or the user decimal symbol, so "-5" or "1e3" return false
                // while "1,2,3" passes when ',' is that symbol.
                if ((!Char.IsNumber(value[i])) && (value[i] != GlobalParams.DecimalSymbol))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Maps a token to its priority level, 0 to 8, while 12 marks anything that is not a listed
        /// operator. IsParam relies on that 12.
        /// </summary>
        public static int Priority(string value)
        {
            // This is tested before the switch so that a configured argument separator other than
            // ';' or ',' still gets level 0.
            if (value == GlobalParams.ArgumentsSeparator.ToString())
            {
                return 0;
            }

            switch (value)
            {
                // Разделение аргументов
                case @";":
                case @",":
                    return 0;

                // равенство
                case @"=":
                case @">":
                case @"<":
                case @"≠":
                case @"≤":
                case @"≥":
                // definition and the other relation and logic signs of the formula editor
                case @"←":
                case @"≡":
                case @"|":
                case @"&":
                case @"¤":
                    return 0;

                // сложение/вычитание
                case @"+":
                case @"-":
                case @"%":
                case @"±":
                case @"$":
                    return 1;

                // умножение/деление
                case @"*":
                case @"/":
                case @"†":
                    return 2;

                // степень
                case @"^":
                    return 3;

                // нтко и сочетания
                case @"ntko":
                case @"C":
                case @"P":
                    return 4;

                // приоритет логики
                case @"«":
                case @"»":
                    return 5;

                // логические операторы
                case @"not":
                case @"and":
                case @"nand":
                case @"or":
                case @"nor":
                    return 6;

                // умножение и деление на одном уровне
                case @"ֳ—":
                case @"÷":
                    return 7;

                // унарные операторы
                case @"d":
                case @"→":
                case @"!":
                case @"~":
                    return 8;

                // после проверки не подходит ни под один символ,
                // проверяется, не является ли значением (или параметром)
                default:
                    // Any token not listed falls here, including numbers, names and an empty
                    // string.
                    return 12;
            }
        }

        public static bool IsParam(ref char value)
        {
            // A char is a parameter character when it is not a space and Priority gives it no
            // operator level; for example, 'x' gives true and '+' gives false.
            return (value != ' ') && (Priority(value.ToString()) == 12);
        }

        public static double ParseString(string text)
        {
            // The user decimal symbol is swapped for the standard one, then the text is parsed
            // with invariant culture. With ',' as the user symbol, "3,5" becomes "3.5", which
            // gives 3.5. Text that does not parse makes Double.Parse throw.
            return Double.Parse(text.Replace(GlobalParams.DecimalSymbol, GlobalParams.DecimalSymbolStandard),
                            System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
        }

        public static String LongNumber(String D)
        {
            return LongNumber(Convert.ToDouble(D));
        }

        public static String LongNumber(Double D)
        {
            // The number is formatted with MaxDigitsAfterComa fixed decimals, trailing zeros are
            // cut, then a bare separator is cut. With 4 digits, 2.5 gives "2.5000", then "2.5",
            // and 3 gives "3.0000", then "3.", then "3". The result is then shown with the user
            // separator.
            string str = D.ToString(@"f" + GlobalParams.MaxDigitsAfterComa).TrimEnd('0').TrimEnd(GlobalParams.DecimalSymbolSystem).TrimEnd(GlobalParams.DecimalSymbol);
            return SetUserSeparator(str);
        }

        public static String LongNumberSystem(Double D)
        {
            // Infinite values are rejected with an evaluation error that names the sign, rather
            // than being formatted.
            if (Double.IsInfinity(D))
            {
                if (D > 0)
                {
                    throw new EvaluationException(Errors.ResultIsAboveMaxAllowedPositiveNumber);
                }
                else
                {
                    throw new EvaluationException(Errors.ResultIsBelowMinAllowedNegativeNumber);
                }
            }

            // This uses the same trimming as LongNumber but keeps the system separator, so the
            // output can be parsed again.
            return D.ToString(@"f" + GlobalParams.MaxDigitsAfterComa).TrimEnd('0').TrimEnd(GlobalParams.DecimalSymbolSystem).TrimEnd(GlobalParams.DecimalSymbol);
        }

        public static String SetSystemSeparator(String value)
        {
            // A value of at least two characters, wrapped in double quotes, is a text literal. It
            // is returned untouched so that its characters are not rewritten.
            if (!String.IsNullOrEmpty(value) && (value.Length >= 2) && (value[0] == '\"') && (value[value.Length - 1] == '\"'))
            {
                return value;
            }

            // Every user decimal symbol in the value is replaced, not only the first one.
            return value.Replace(GlobalParams.DecimalSymbol,
                                 GlobalParams.DecimalSymbolSystem);
        }

        public static String SetUserSeparator(String value)
        {
            if (!String.IsNullOrEmpty(value) && (value.Length >= 2) && (value[0] == '\"') && (value[value.Length - 1] == '\"'))
            {
                return value;
            }

            // This is the reverse of SetSystemSeparator, and quoted literals are likewise left as
            // they are.
            return value.Replace(GlobalParams.DecimalSymbolSystem,
                                 GlobalParams.DecimalSymbol);
        }

        public static String IntToFileSize(Double s)
        {
            int o = 0;
            // The value is divided by 1024 while it stays above 1024, at most four times. For
            // example, 1536 gives 1.5 with o=1, while exactly 1024 is not divided and stays at
            // o=0.
            for (; (s / 1024 > 1) && (o < 4); s /= 1024, o++)
            {
            }

            // One decimal place in the current culture, so 1536 is shown as "1.5" followed by the
            // o=1 suffix.
            String R = s.ToString(@"f1");

            // o counts the divisions made and picks the unit suffix, from bytes at 0 up to the
            // level-4 suffix. The loop cap keeps o within 0 to 4, so one branch always matches.
            if (o == 0)
            {
                R += "б";
            }
            else if (o == 1)
            {
                R += "кБ";
            }
            else if (o == 2)
            {
                R += "Мб";
            }
            else if (o == 3)
            {
                R += "гб";
            }
            else if (o == 4)
            {
                R += "Тб";
            }

            return R;
        }
    }

    public sealed class PluginsManager
    {
        /// <summary>
        /// Returns an empty list when the Plugins subfolder does not exist.
        /// </summary>
        public static List<PluginInfo> Load(String path)
        {
            List<PluginInfo> Plugins = new List<PluginInfo>();

            // The folder name is appended with backslashes, so path is expected without a trailing
            // separator.
            path += "\\Plugins\\";

            DirectoryInfo d = new DirectoryInfo(path);

            if (d.Exists)
            {
                String[] files = System.IO.Directory.GetFiles(path, "*.dll");

                foreach (String s in files)
                {
                    // Each DLL goes through LoadOne on its own, so its dependency checks and
                    // prompts happen before the next file is read.
                    Plugins.AddRange(LoadOne(s));
                }
            }

            return Plugins;
        }

        public static IEnumerable<PluginInfo> LoadOne(String fileName)
        {
            List<PluginInfo> Plugins = new List<PluginInfo>();

            try
            {
                // LoadFrom loads the file into the running process, and any failure from here to
                // the end of the loop is caught below.
                System.Reflection.Assembly FC = System.Reflection.Assembly.LoadFrom(fileName);

                foreach (System.Type t in FC.GetTypes())
                {
                    foreach (System.Type interf in t.GetInterfaces())
                    {
                        // A type counts as a plugin when one of its interfaces equals the IPlugin
                        // type, as GetType resolves that name.
                        if (interf.Equals(System.Type.GetType("TalviMex.Manager.IPlugin")))
                        {
                            if (GlobalParams.Debug)
                            {
                                GlobalParams.AppendToLog("Loaded plugin \"" + FC.FullName + "\"", "Плагин");
                            }

                            // CreateInstance needs a public parameterless constructor, and
                            // Initialize runs before any metadata is read.
                            IPlugin p = (IPlugin)System.Activator.CreateInstance(t);
                            p.Initialize();

                            Guid G = new Guid();
                            String Title = String.Empty, Description = String.Empty, Company = String.Empty;
                            // Title, description, company, GUID and version all come from the
                            // assembly, not from the type. Plugin types in the same DLL therefore
                            // share them, and any attribute that is missing keeps its default.
                            Object[] attributes = FC.GetCustomAttributes(typeof(System.Runtime.InteropServices.GuidAttribute), false);

                            if (attributes.Length > 0)
                            {
                                G = new Guid(((System.Runtime.InteropServices.GuidAttribute)attributes[0]).Value);
                            }

                            attributes = FC.GetCustomAttributes(typeof(System.Reflection.AssemblyTitleAttribute), false);

                            if (attributes.Length > 0)
                            {
                                Title = ((System.Reflection.AssemblyTitleAttribute)attributes[0]).Title;
                            }

                            attributes = FC.GetCustomAttributes(typeof(System.Reflection.AssemblyDescriptionAttribute), false);

                            if (attributes.Length > 0)
                            {
                                Description = ((System.Reflection.AssemblyDescriptionAttribute)attributes[0]).Description;
                            }

                            attributes = FC.GetCustomAttributes(typeof(System.Reflection.AssemblyCompanyAttribute), false);

                            if (attributes.Length > 0)
                            {
                                Company = ((System.Reflection.AssemblyCompanyAttribute)attributes[0]).Company;
                            }

                            // The file name is stored so that each PluginInfo records where it
                            // came from.
                            Plugins.Add(new PluginInfo(p, new AssemblyInfo(Title, Description, Company, FC.GetName().Version, G), fileName));

                            // This leaves only the interface loop, so other types in the same
                            // assembly are still checked.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is shown and loading goes on. Plugins added before the failure stay in
                // the list and still get their dependency checks.
                System.Windows.Forms.MessageBox.Show(EvaluationException.GetErrorText(Errors.PluginCannotBeEnabled) + @": " + ex.Message);
            }

            // Each plugin gathers its warnings first, so the user sees them all in a single
            // prompt.
            foreach (var pluginInfo in Plugins)
            {
                var warnings = new List<string>();

                foreach (var dependency in pluginInfo.Plugin.Dependences)
                {
                    // Dependencies whose PublicGuid equals the application's own are checked
                    // against the running program's version; any other GUID is looked up among the
                    // plugins found in this same file, then among the other DLLs of its folder.
                    if (dependency.PublicGuid == GlobalParams.Info.PublicGuid) // dependency to app itself
                    {
                        // System.Version compares component by component, so a dependency on 2.1
                        // against a program at 2.0.5 adds a warning.
                        if (dependency.Version > GlobalParams.Info.Version)
                        {
                            warnings.Add(String.Format(
                                EvaluationException.GetErrorText(Errors.PluginRequiresNewerProgram),
                                pluginInfo.Info.Title, dependency.Title, dependency.Version.ToString()));
                        }
                    }
                    else // dependency to other plugin
                    {
                        // find matching plugin
                        bool found = false;
                        foreach (var existingPlugin in Plugins)
                        {
                            // A plugin never satisfies its own dependency.
                            if (existingPlugin == pluginInfo)
                                continue;

                            if (dependency.PublicGuid == existingPlugin.Info.PublicGuid)
                            {
                                found = true;
                                // A found plugin that is older than required still counts as
                                // found, so only the version warning is added.
                                if (dependency.Version > existingPlugin.Info.Version)
                                {
                                    warnings.Add(String.Format(
                                        EvaluationException.GetErrorText(Errors.PluginRequiresNewerPlugin),
                                        pluginInfo.Info.Title, dependency.Title, dependency.Version.ToString()));
                                }
                                break;
                            }
                        }
                        // Plugins is the list built from this one file: a plugin of another DLL in
                        // the same folder is found by its assembly's GUID and version, which its
                        // PluginInfo takes as above.
                        if (!found)
                        {
                            foreach (String other in Directory.GetFiles(Path.GetDirectoryName(fileName), "*.dll"))
                            {
                                try
                                {
                                    System.Reflection.Assembly otherAssembly = System.Reflection.Assembly.LoadFrom(other);
                                    Object[] guids = otherAssembly.GetCustomAttributes(typeof(System.Runtime.InteropServices.GuidAttribute), false);
                                    // The DLL being loaded is skipped, as are DLLs with no Guid
                                    // attribute or a different GUID; the comparison uses file
                                    // names only.
                                    if (Path.GetFileName(other) == Path.GetFileName(fileName) || guids.Length == 0 || new Guid(((System.Runtime.InteropServices.GuidAttribute)guids[0]).Value) != dependency.PublicGuid)
                                        continue;
                                    found = true;
                                    // The other assembly's version is compared the same way as the
                                    // version of a plugin in the same file.
                                    if (dependency.Version > otherAssembly.GetName().Version)
                                    {
                                        warnings.Add(String.Format(
                                            EvaluationException.GetErrorText(Errors.PluginRequiresNewerPlugin),
                                            pluginInfo.Info.Title, dependency.Title, dependency.Version.ToString()));
                                    }
                                    break;
                                }
                                catch (BadImageFormatException)
                                {
                                    // not an assembly: it holds no plugin
                                }
                            }
                        }
                        // The dependency was matched neither in this file nor in any other DLL of
                        // the folder, so a missing-dependency warning with its GUID is added.
                        if (!found)
                        {
                            warnings.Add(String.Format(
                                EvaluationException.GetErrorText(Errors.PluginRequiresForPlugin),
                                pluginInfo.Info.Title, dependency.Title, dependency.Version.ToString(), dependency.PublicGuid.ToString()));
                        }
                    }
                }

                // A plugin with no warnings is kept without any prompt.
                if (warnings.Count > 0)
                {
                    String message = String.Format(
                        EvaluationException.GetErrorText(Errors.AlertsOccuredOnPluginOpen),
                        pluginInfo.Info.Title) + "\n\n";
                    // Each warning is bulleted and followed by a blank line; the closing question
                    // names the plugin again.
                    for (int i = 0; i < warnings.Count; i++)
                        message += @"- " + warnings[i] + "\n\n";
                    message += String.Format(
                        EvaluationException.GetErrorText(Errors.PluginCanBeOpenedWithErrors),
                        pluginInfo.Info.Title);

                    // Button2 makes No the default, so simply pressing Enter disables the plugin.
                    System.Windows.Forms.DialogResult res = System.Windows.Forms.MessageBox.Show(message,
                        GlobalParams.Info.Title + " " + GlobalParams.Info.Version.ToString(),
                        System.Windows.Forms.MessageBoxButtons.YesNo,
                        System.Windows.Forms.MessageBoxIcon.Question,
                        System.Windows.Forms.MessageBoxDefaultButton.Button2);

                    // Only No changes Enabled; Yes leaves the plugin as it was built.
                    if (res == System.Windows.Forms.DialogResult.No)
                        pluginInfo.Enabled = false;
                }
            }

            // Disabled plugins stay in the list and are only flagged, so they still reach Load's
            // result.
            return Plugins;
        }

        public static String GetPluginsHash()
        {
            // The string starts with the plugin count, then adds each plugin's GUID and Enabled
            // flag in list order. Adding, removing, reordering or toggling a plugin therefore
            // changes it.
            StringBuilder sb = new StringBuilder(GlobalParams.Plugins.Count.ToString());

            foreach (PluginInfo Plugin in GlobalParams.Plugins)
            {
                sb.Append(Plugin.Info.PublicGuid.ToString());
                // bool.ToString gives "True" or "False", which separates the GUIDs in the string.
                sb.Append(Plugin.Enabled.ToString());
            }

            return sb.ToString();
        }
    }
}
