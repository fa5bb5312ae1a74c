using TalviMex.Manager;

namespace TalviMexFileType {
    public partial class TalviMexFileType {

        /// <summary>
        /// The optimization given in a region's term stream (a speed element, or a ";" or '"'
        /// operator); bOptimizationRead tells that one was given.
        /// </summary>
        private sealed partial class SubstituteTermsGroup {

            public void SetOptimization(OptimizationType value) {
                optimization = value;
                bOptimizationRead = true;
            }

            public OptimizationType GetOptimization() {
                return optimization;
            }
        }
    }
}
