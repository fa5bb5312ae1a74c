/*
 * Keeps one value per language key for a region, plus the key currently in use.
 * ShowTranslationValue makes a language current, passes its value or string.Empty to the
 * subclass's LanguageChange, calls PrePainter and Invalidate, and then notifies handlers added
 * through AddShowLanguage. SetCurrentValue chooses which stored language to show, and
 * RemoveCurrentValue relies on it after deleting an entry. Both that choice and copying look at
 * keys in column 0 of GlobalParams.AvailableLanguages.
 */
#region Using Directives
using System;
using System.Collections;
using System.Collections.Generic;

using TalviMex.Manager;
#endregion

namespace TalviMex.Control{
    public abstract class RegionTranslatable: RegionBase {

        private Hashtable translations;
        /// <summary>
        /// Key used by the one-argument SetTranslationValue, RemoveCurrentValue and ToString; both
        /// ShowTranslationValue and the two-argument SetTranslationValue change it.
        /// </summary>
        private string currentLanguage;

        /// <summary>
        /// CompareExchange stores the combined delegate only if the field still holds the snapshot,
        /// and returns what it found, so a mismatch means another thread changed the field and the
        /// loop retries.
        /// </summary>
        internal void AddShowLanguage(ChangeLanguageEventHandler value) {
            ChangeLanguageEventHandler temp;
            ChangeLanguageEventHandler comparand;
            do {
                temp = languages;
                ChangeLanguageEventHandler newValue = (ChangeLanguageEventHandler)Delegate.Combine(temp, value);
                comparand = temp;
                temp = System.Threading.Interlocked.CompareExchange<ChangeLanguageEventHandler>(ref languages, newValue, comparand);
            } while (temp != comparand);
        }
        /// <summary>
        /// Same retry loop with Delegate.Remove; removing the only handler leaves the field null,
        /// which ShowTranslationValue checks before invoking.
        /// </summary>
        internal void RemoveShowLanguage(ChangeLanguageEventHandler value) {
            ChangeLanguageEventHandler temp;
            ChangeLanguageEventHandler comparand;
            do {
                temp = languages;
                ChangeLanguageEventHandler newValue = (ChangeLanguageEventHandler)Delegate.Remove(temp, value);
                comparand = temp;
                temp = System.Threading.Interlocked.CompareExchange<ChangeLanguageEventHandler>(ref languages, newValue, comparand);
            } while (temp != comparand);
        }
        protected abstract void LanguageChange(object value);

        private ChangeLanguageEventHandler languages;
        private Hashtable Translations {
            get { return translations; } 
        }
        private void SetTranslations(Hashtable c) {
            translations = c;
        }

        /// <summary>
        /// Current language of control (identify by calture)
        /// </summary>
        public string CurrentLanguage {
            get { return currentLanguage; }
        }
        private void SetCurrentLanguage(string c) {
            currentLanguage = c;
        }

        #region Constructors
        public RegionTranslatable()
            : base() {

            SetTranslations(new Hashtable());
            SetCurrentLanguage(GlobalParams.CurLang3Letter);
        }
        public RegionTranslatable(RegionTranslatable region)
            : base(region) {

            region.CopyTranslations(this);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Gives the target a fresh table and copies only keys found in column 0 of
        /// AvailableLanguages, so other keys are dropped; the target also takes this region's
        /// current language even if it has no value.
        /// </summary>
        public void CopyTranslations(RegionTranslatable region) {
            region.SetTranslations(new Hashtable());

            for (int i = GlobalParams.AvailableLanguages.GetLength(0) - 1; i >= 0; i--) {
                if (Translations.ContainsKey(GlobalParams.AvailableLanguages[i, 0])) {
                    region.Translations.Add(GlobalParams.AvailableLanguages[i, 0], Translations[GlobalParams.AvailableLanguages[i, 0]]);
                }
            }
            region.SetCurrentLanguage(CurrentLanguage);
        }

        /// <summary>
        /// Set value of current language to control
        /// </summary>
        /// <param name="value">Translation string</param>
        public void SetTranslationValue(object value) {
            // Overwrites or adds; the ContainsKey check avoids Hashtable.Add throwing on an
            // existing key. Nothing is redrawn until ShowTranslationValue is called.
            if (Translations.ContainsKey(CurrentLanguage)) {
                Translations[CurrentLanguage] = value;
            } else {
                Translations.Add(CurrentLanguage, value);
            }
        }
        /// <summary>
        /// Set value of well language to control
        /// </summary>
        /// <param name="value">Translation string</param>
        /// <param name="lang">Well language</param>
        public void SetTranslationValue(object value, string lang) {
            // lang stays current afterwards, so later ToString or RemoveCurrentValue calls use it.
            this.SetCurrentLanguage(lang);
            this.SetTranslationValue(value);
        }
        /// <summary>
        /// Get value of well language
        /// </summary>
        /// <param name="lang">Well language</param>
        public object GetTranslationValue(string lang) {
            if (Translations.ContainsKey(lang)) {
                return Translations[lang];
            } else 
                return null;
        }

        /// <summary>
        /// Show well language translation
        /// </summary>
        /// <param name="lang">Language to show</param>
        public void ShowTranslationValue(string lang) {
            // lang becomes current even without an entry, and then the subclass gets string.Empty.
            SetCurrentLanguage(lang);
            if (Translations.ContainsKey(CurrentLanguage)) {
                LanguageChange(Translations[CurrentLanguage]);
            } else
                LanguageChange(string.Empty);

            PrePainter();
            Invalidate();

            // Handlers run only after LanguageChange, PrePainter and Invalidate, and receive this
            // region.
            if (languages != null)
                languages(this);
        }

        /// <summary>
        /// Select well text according to current culture
        /// </summary>
        public void SetCurrentValue() {
            // Running from the last row to the first leaves index at the lowest row with a value.
            // The CurLang3Letter key wins if stored and listed, then "yrl", then that lowest row;
            // with none of these, "yrl" is shown anyway. Example: rows 0 to 3, values for rows 1
            // and 3, neither preferred key stored, so row 1 is shown.
            int curlang3letterIndex = -1,
                primaryIndex = -1,
                index = -1;
            string language;
            for (int i = GlobalParams.AvailableLanguages.GetLength(0) - 1; i >= 0; i--) {
                if (Translations.ContainsKey(GlobalParams.AvailableLanguages[i, 0])) {
                    index = i;
                    if (GlobalParams.AvailableLanguages[i, 0] == "yrl") 
                        primaryIndex = i;
                    if (GlobalParams.AvailableLanguages[i, 0] == GlobalParams.CurLang3Letter)
                        curlang3letterIndex = i;
                }
            }
            if(curlang3letterIndex != -1)
                language = GlobalParams.AvailableLanguages[curlang3letterIndex, 0];
            else if (primaryIndex != -1)
                language = GlobalParams.AvailableLanguages[primaryIndex, 0];
            else if (index != -1)
                language = GlobalParams.AvailableLanguages[index, 0];
            else language = "yrl";

            ShowTranslationValue(language);
        }

        /// <summary>
        /// Return true if contain value in well language
        /// </summary>
        /// <param name="lang">Language to check</param>
        public bool ContainsTranslationValue(string lang) {
            return Translations.ContainsKey(lang);
        }
        /// <summary>
        /// Remove value of current language from control
        /// </summary>
        public bool RemoveCurrentValue() {
            // Returns false when the table is empty or holds only the current language, so the
            // last value is never removed. Otherwise it removes the current entry (a no-op if
            // absent), lets SetCurrentValue show another language and returns true. For example,
            // entries a and b with a current removes a and shows b if b is listed in
            // AvailableLanguages.
            if (Translations.Count != 0)
                if (Translations.Count > 1 || !Translations.ContainsKey(CurrentLanguage)) {
                    Translations.Remove(CurrentLanguage);

                    this.SetCurrentValue();

                    return true;
                }
            return false;
        }

        public override string ToString() {
            object value = GetTranslationValue(CurrentLanguage);
            return value == null ? string.Empty : value.ToString();
        }
        #endregion
    }
}
