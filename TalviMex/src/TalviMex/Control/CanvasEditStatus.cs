/*
 * Three page states; ReCalcInThread requires Editable and sets Calculation while evaluating.
 */
namespace TalviMex.Control {
    public enum CanvasEditStatus : byte {
        Editable = 0,
        ReadOnly = 1,
        Calculation = 2,
    }
}
