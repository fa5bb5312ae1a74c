using System;
using System.Windows.Forms;
using TalviMex.Manager;

namespace TalviMex
{
    public static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Start();
            Application.Run(new MainForm());
        }

        /// <summary>
        /// Loads the languages, the interface language, the units and the plugins.
        /// </summary>
        public static void Start()
        {
            GlobalParams.LoadAvailableLanguages();
            GlobalParams.SetLanguage(System.Globalization.CultureInfo.CurrentUICulture.ThreeLetterISOLanguageName);
            GlobalParams.InitUnits();
            GlobalParams.LoadPlugins(GlobalParams.ApplicationPath);
        }
    }
}
