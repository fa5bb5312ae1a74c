namespace BelreRex
{
    /// <summary>
    /// Holds extended information about a file
    /// </summary>
    public class CanvasInfo
    {
        #region fields
        public string Title;
        public string Author;
        public string Description;
        public string Company;
        public string Keywords;
        #endregion
        #region constructors
        /// <summary>
        /// This parameterless constructor instantiates a new CanvasInfo
        /// class with default settings
        /// </summary>
        public CanvasInfo()
        {
        }
        /// <summary>
        /// Copy constructor. Instantiates a new CanvasInfo
        /// class with the settings from value
        /// </summary>
        /// <param name="value"></param>
        public CanvasInfo(CanvasInfo value)
        {
            Title = value.Title;
            Author = value.Author;
            Description = value.Description;
            Company = value.Company;
            Keywords = value.Keywords;
        }
        ///<summary>
        ///Instantiates a new CanvasInfo
        ///class with the specified values
        ///</summary>
        public CanvasInfo(string Title, string Author, string Description, string Company, string Keywords)
        {
            this.Title = Title;
            this.Author = Author;
            this.Description = Description;
            this.Company = Company;
            this.Keywords = Keywords;
        }
        #endregion
    }
}
