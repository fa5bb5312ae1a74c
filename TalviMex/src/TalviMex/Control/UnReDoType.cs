namespace TalviMex.Control {
    /// <summary>
    /// Kind of undoable change: a control edit, an added control, or a removed one.
    /// </summary>
    public enum UnReDoType : byte {
        Control = 0,
        ControlAdd = 1,
        ControlRemove = 2,
        // A change reported to the host that is not an undo step (focus changes).
        None = 3,
    }
}
