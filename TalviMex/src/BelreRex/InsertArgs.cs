using System;

namespace BelreRex
{
    /// <summary>
    /// Custom Event Args class holding a text.
    /// </summary>
    public class InsertArgs : EventArgs
    {
        /// <summary>
        /// The text is stored as given and may be null.
        /// </summary>
        private string text;
        public InsertArgs(string text)
        {
            this.text = text;
        }
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }
    }
}
