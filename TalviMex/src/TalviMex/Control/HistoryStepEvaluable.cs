/*
 * Adds an array of terms and an evaluate flag to the base history-step data.
 */
using TalviMex.Manager;

namespace TalviMex.Control {
	public class HistoryStepEvaluable : HistoryStepBase {
		public Term[] value;
		public bool evaluate;
	}
}
