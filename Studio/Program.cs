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
            // The older screen settings measure the display through this control.
            torronex.LangSelection.detector = new System.Windows.Forms.Control();
            GlobalParams.LoadAvailableLanguages();
            GlobalParams.SetLanguage(System.Globalization.CultureInfo.CurrentUICulture.ThreeLetterISOLanguageName);
            GlobalParams.InitUnits();
            GlobalParams.LoadPlugins(GlobalParams.ApplicationPath);
        }
    }
}
