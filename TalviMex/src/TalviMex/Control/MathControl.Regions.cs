using TalviMex.Manager;

namespace TalviMex.Control
{
    /// <summary>
    /// The members that MathImpl and PlotRegion call on the math region under its later name
    /// MathRegion.
    /// </summary>
    public partial class MathControl
    {
        private int decimalPlaces = GlobalParams.DecimalPlaces;
        private int exponentialThreshold = GlobalParams.ExponentialThreshold;

        /// <summary>Number of decimal places chosen for this region's results.</summary>
        public int DecimalPlaces
        {
            get { return decimalPlaces; }
            set { decimalPlaces = value; }
        }

        /// <summary>Exponent from which this region's results are shown in exponential form.</summary>
        public int ExponentialThreshold
        {
            get { return exponentialThreshold; }
            set { exponentialThreshold = value; }
        }

        /// <summary>Raised when the region starts or ends its evaluation (setControlEvaluationState).</summary>
        public event RegionEvaluationStateEventHandler onRegionEvaluationStateChanged
        {
            add { setControlEvaluationState += new ControlEvaluationStateEventHandler(value); }
            remove { setControlEvaluationState -= new ControlEvaluationStateEventHandler(value); }
        }

        /// <summary>
        /// A history step of a formula edited inside another region (a plot): its terms and
        /// evaluable flag, the caret and selection pairs and the optimization.
        /// </summary>
        public class MathHistoryStep : HistoryStepEvaluable
        {
            public int[] sel = new int[2];
            public int[] watch = new int[2];
            public OptimizationType optimize;

            public MathHistoryStep(int[] sel, int[] watch, OptimizationType optimize)
            {
                for (int i = 1; i >= 0; i--)
                {
                    this.sel[i] = sel[i];
                    this.watch[i] = watch[i];
                }
                this.optimize = optimize;
            }
        }

        /// <summary>
        /// Asks the canvas to evaluate the region; with force the region is first marked out of date.
        /// </summary>
        /// <param name="type">The kind of evaluation.</param>
        /// <param name="sender">The region that asks (this region when null).</param>
        /// <param name="force">True to evaluate even when the region is in date.</param>
        public void RequestForEvaluation(CalculateType type, CommonControl sender, bool force)
        {
            if (force)
                InDate = false;
            NeedToCalculate(type, sender ?? this);
        }
    }
}
