/*
 * Three byte-sized evaluation states, implicitly numbered 0, 1 and 2.
 */
namespace TalviMex.Control {
    public enum CtrlsEvalutionState : byte {
        NotSupported,
        Evaluate,
        Disabled
    }
}
