using TalviMex.Math;

namespace TalviMex.Control
{
    public partial class PlotRegion
    {
        /// <summary>
        /// Evaluates the plot: computes the points of the formula for the current plot type with
        /// the values in the store, hands them to the canvas, then rebuilds, actualizes and
        /// repaints it. Errors are shown by Calculate2D/Calculate3D, and the part of the plot with
        /// the error draws nothing.
        /// </summary>
        /// <param name="store">The store of the values defined above the plot</param>
        public override void OnEvaluation(Store store)
        {
            // With an animation variable chosen, the canvas shows the current frame of the
            // animation (CalculateFrames) instead of the formula as it is.
            if (string.IsNullOrEmpty(userFunction))
            {
                // The 3D points are in model units; the setter places them into the canvas's
                // current (rotated, scaled, moved) view, as the axes are.
                if (ren.PType == PlotType.Plot3D)
                    ren.cutPlaneAngleB = Calculate3D(store);
                else
                    ren.v2d = Calculate2D(store);
            }
            CalculateFrames(store);

            ren.Refresh();
            ren.Actualize();
            InDate = true;
            RePainter();
        }
    }
}
