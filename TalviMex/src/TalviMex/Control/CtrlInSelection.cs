/*
 * Byte-sized selection content kinds numbered 0 to 4, None being 0.
 */
namespace TalviMex.Control {
    public enum CtrlInSelection : byte {
        None = 0,
        Text = 1,
        Variable = 2,
        Constant = 3,
        MathExpression = 4,        
    }
}
