/*
 * Holds six free-text descriptive fields of a canvas, such as title, author and keywords. It can
 * be built empty, copied field by field from another instance, or filled from all six values at
 * once.
 */
namespace TalviMex.Control {
    /// <summary>
    /// Information about the Canvas.
    /// </summary>
    public class CanvasInfo {

        #region Fields

        public string Title;
        public string Author;
        public string Translator;
        public string Description;
        public string Company;
        public string Keywords;

        #endregion

        #region Constructors

        public CanvasInfo() {
        }
        /// <summary>
        /// Strings are immutable, so sharing the references gives an independent copy; a null value
        /// argument throws.
        /// </summary>
        public CanvasInfo(CanvasInfo value) {
            this.Title = value.Title;
            this.Author = value.Author;
            this.Translator = value.Translator;
            this.Description = value.Description;
            this.Company = value.Company;
            this.Keywords = value.Keywords;
        }
        public CanvasInfo(string Title, string Author, string Translator, string Description, string Company, string Keywords) {
            this.Title = Title;
            this.Author = Author;
            this.Translator = Translator;
            this.Description = Description;
            this.Company = Company;
            this.Keywords = Keywords;
        }

        #endregion
    }
}
