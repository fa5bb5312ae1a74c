/*
 * Int-backed so NotSupported can be -1; the rest follow as 0, 1, 2.
 */
namespace TalviMex.Control {
    public enum CtrlsOptimizationState : int {
        NotSupported = -1,
        NotOptimized,
        OptimizedSymbolic,
        OptimizedNumeric,
    }
}
