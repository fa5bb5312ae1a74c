namespace TalviMex.Control
{
    /// <summary>
    /// The names under which the plot region (PlotRegion) sets the axes and origins of the plot
    /// canvas; each is one of the canvas's own vectors.
    /// </summary>
    public partial class Renderer
    {
        internal Vertex3D AxisX { get { return axisX3D; } set { axisX3D = value; } }
        internal Vertex3D AxisY { get { return axisY3D; } set { axisY3D = value; } }
        internal Vertex3D AxisZ { get { return axisZ3D; } set { axisZ3D = value; } }
        internal Vertex3D UnitX { get { return ortX3D; } set { ortX3D = value; } }
        internal Vertex3D UnitY { get { return ortY3D; } set { ortY3D = value; } }
        internal Vertex3D UnitZ { get { return ortZ3D; } set { ortZ3D = value; } }
        internal Vertex3D Origin { get { return StartPoint3D; } set { StartPoint3D = value; } }
        internal Vertex2D Origin2D { get { return axisX2D; } set { axisX2D = value; } }
        internal Vertex2D Shift2D { get { return axisY2D; } set { axisY2D = value; } }
        internal Vertex2D Corner2D { get { return StartPoint2D; } set { StartPoint2D = value; } }
    }
}
