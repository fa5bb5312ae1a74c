namespace BelreRex
{
    /// <summary>
    /// Undo/ Redo buffers for the Canvas class
    /// </summary>
    public class UnReDO_Canvas
    {
        public CommonControl[] controls;
        public UnReDoType type;
        public int current;

        /// <summary>
        /// Constructor sets the needed fields
        /// </summary>
        /// <param name="controls"></param>
        /// <param name="current"></param>
        /// <param name="type"></param>
        public UnReDO_Canvas(CommonControl[] controls, int current, UnReDoType type)
        {
            this.controls = controls;
            this.current = current;
            this.type = type;
        }
    }
}
