/*
 * One canvas undo step: an array of controls, an index and an undo type. The array reference is
 * kept as passed, not copied.
 */
namespace TalviMex.Control {
    /// <summary>
    /// Unit of memorization to Un-Re-Do operations.
    /// </summary>
    internal class UnReDO_Canvas {
        public CommonControl[] controls;
        public UnReDoType type;
        public int current;
        public UnReDO_Canvas(CommonControl[] controls, int current, UnReDoType type) {
            this.controls = controls;
            this.current = current;
            this.type = type;
        }
    }
}
