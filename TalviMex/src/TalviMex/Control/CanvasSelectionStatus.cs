/*
 * Byte-sized enum of three selection states: InEdit 0, Selected 1, None 2.
 */
namespace TalviMex.Control {
    public enum CanvasSelectionStatus : byte {
        InEdit = 0,
        
        Selected = 1,
        
        None = 2,
    }
}
