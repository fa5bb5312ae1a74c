/*
 * Byte-sized history states numbered 0 to 3, with NoHistory as 0.
 */
namespace TalviMex.Control {
    public enum UnReDoStatus : byte {
        NoHistory = 0,
        FullHistory = 1,
        NoBack = 2,
        NoForward = 3,
    }
}
