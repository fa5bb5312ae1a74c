using System;
using TalviMex.Manager;

namespace TalviMex.Control {
    /// <summary>
    /// Represent the state of a Canvas.
    /// </summary>
    public class CanvasStatus {
        public CanvasEditStatus pageStatus;
        public CanvasSelectionStatus pageSelection;
        public CtrlInSelection inCtrlSelection;
        public CtrlsOptimizationState ctrlsOptimization;
        public ClipboardStatus clipboardStatus;
        public UnReDoStatus unReDoStatus;
        public CtrlsEvalutionState ctrlsEvaluationState;
        public bool edited;
        public ControlType controlType;

        /// <summary>
        /// Creates a new canvas state.
        /// </summary>
        /// <param name="pageStatus">Edit state of page.</param>
        /// <param name="pageSelection">Selection state of page.</param>
        /// <param name="inCtrlSelection">Selection state of controls.</param>
        /// <param name="clipboardStatus">Clipboard state.</param>
        /// <param name="unReDoStatus">Unredo state</param>
        /// <param name="ctrlsEvaluationState">Control evaluation state.</param>
        /// <param name="edited">True if the page has been edited.</param>
        /// <param name="controlType">Type of active control.</param>
        /// <param name="ctrlsOptimization">Optimization state of control cells.</param>
        public CanvasStatus(CanvasEditStatus pageStatus, CanvasSelectionStatus pageSelection, CtrlInSelection inCtrlSelection, ClipboardStatus clipboardStatus, UnReDoStatus unReDoStatus, CtrlsEvalutionState ctrlsEvaluationState, bool edited, ControlType controlType, CtrlsOptimizationState ctrlsOptimization) {
            this.pageSelection = pageSelection;
            this.pageStatus = pageStatus;
            this.inCtrlSelection = inCtrlSelection;
            this.clipboardStatus = clipboardStatus;
            this.unReDoStatus = unReDoStatus;
            this.ctrlsEvaluationState = ctrlsEvaluationState;
            this.edited = edited;
            this.controlType = controlType;
            this.ctrlsOptimization = ctrlsOptimization;
        }
    }
}
