namespace TalviMex.Control
{
    /// <summary>
    /// Holds information about a cursor status.
    /// </summary>
    public class CursorStatus
    {
        #region fields
        private int control;
        private CursorType cursorType;
        #endregion
        #region constructors
        /// <summary>
        /// Instantiates a new CursorStatus
        /// class with the specified values
        /// </summary>
        public CursorStatus(int control, CursorType cursorType)
        {
            this.control = control;
            this.cursorType = cursorType;
        }
        #endregion
        #region properties
        public int Control
        {
            get { return control; }
            set { control = value; }
        }
        public CursorType CursorType
        {
            get { return cursorType; }
            set { cursorType = value; }
        }
        #endregion
    }
}
