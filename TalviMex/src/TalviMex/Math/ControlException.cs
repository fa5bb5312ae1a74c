/*
 * Evaluation error carrying the position and Term where it arose, plus optionally the control
 * involved; the shorter constructor leaves Control null.
 */
using TalviMex.Control;
using TalviMex.Manager;

namespace TalviMex.Math {
	public class ControlException : EvaluationException {
		public int Position;
		public Term Element;
		public CommonControl Control;

		public ControlException (Errors ErrorId, int Position, Term Element, CommonControl Control)
			: base (ErrorId) {
			this.Position = Position;
			this.Element = Element;
			this.Control = Control;
		}

		public ControlException (Errors ErrorId, int Position, Term Element)
			: base (ErrorId) {
			this.Position = Position;
			this.Element = Element;
			this.Control = null;
		}
	}
}
