/*
 * Bundles a snapshot of canvas state into one object: edit and selection status,
 * control-in-selection, clipboard, undo/redo status, evaluation state, an edited flag and the
 * control type. The constructor just copies each argument into a public field.
 */
namespace BelreRex
{
    public class CanvasStatus
    {
        public CanvasEditStatus pageStatus;
        public CanvasSelectionStatus pageSelection;
        public CtrlInSelection inCtrlSelection;
        public ClipboardStatus clipboardStatus;
        public UnReDoStatus unReDoStatus;
        public CtrlsEvalutionState ctrlsEvaluationState;
        public bool edited;
        public ControlType controlType;

        /// <summary>
        /// No argument is checked, so null references are stored as given.
        /// </summary>
        public CanvasStatus(CanvasEditStatus pageStatus, CanvasSelectionStatus pageSelection,
            CtrlInSelection inCtrlSelection, ClipboardStatus clipboardStatus,
            UnReDoStatus unReDoStatus, CtrlsEvalutionState ctrlsEvaluationState,
            bool edited, ControlType controlType)
        {
            this.pageSelection = pageSelection;
            this.pageStatus = pageStatus;
            this.inCtrlSelection = inCtrlSelection;
            this.clipboardStatus = clipboardStatus;
            this.unReDoStatus = unReDoStatus;
            this.ctrlsEvaluationState = ctrlsEvaluationState;
            this.edited = edited;
            this.controlType = controlType;
        }
    }
}
