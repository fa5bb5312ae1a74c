/*
 * Lists the two plot kinds, two-dimensional and three-dimensional.
 */
namespace TalviMex.Control
{
    public enum PlotType
    {
        Plot2D,
        Plot3D
    }
}
