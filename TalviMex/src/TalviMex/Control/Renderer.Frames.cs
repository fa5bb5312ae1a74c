namespace TalviMex.Control
{
    /// <summary>
    /// The frames of an animated plot (the plot plugin steps through them and exports them): each
    /// setter puts one frame on the canvas. The canvas gets copies of the frame's points, so
    /// rotating, scaling or moving the view leaves the stored frames as they were computed.
    /// </summary>
    public partial class Renderer
    {
        /// <summary>
        /// Shows a 2D frame: one point series per curve, in the canvas offsets that
        /// PlotRegion.Calculate2D gives. Null clears the canvas.
        /// </summary>
        public Vertex2D[][] cutPlaneAngle
        {
            set
            {
                if (value == null)
                {
                    v2d = null;
                    return;
                }
                v2d = new Vertex2D[value.Length][];
                for (int l = value.Length - 1; l >= 0; --l)
                    if (value[l] != null)
                    {
                        v2d[l] = new Vertex2D[value[l].Length];
                        for (int p = value[l].Length - 1; p >= 0; --p)
                            if (value[l][p] != null)
                                v2d[l][p] = new Vertex2D(value[l][p].X, value[l][p].Y);
                    }
            }
        }

        /// <summary>
        /// Shows a 3D frame: one surface per function, in model coordinates (one unit is Large, as
        /// PlotRegion.Calculate3D gives them), placed into the current view. Null clears the canvas.
        /// </summary>
        public Vertex3D[][,] cutPlaneAngleB
        {
            set
            {
                if (value == null)
                {
                    v3d = null;
                    return;
                }
                // The unit vectors ortX3D, ortY3D, ortZ3D and StartPoint3D went through every
                // rotation, scaling and move of the view, so a model point (x, y, z) is seen at
                // StartPoint3D + x * (ortX3D - StartPoint3D) + y * (...) + z * (...), with x, y, z
                // in model units. Reset sets ortX3D to (Large, 0, 0), so one model unit is the
                // length of ortX3D - StartPoint3D divided by the scale since then.
                double ux = ortX3D.X - StartPoint3D.X, uy = ortX3D.Y - StartPoint3D.Y, uz = ortX3D.Z - StartPoint3D.Z;
                double unit = System.Math.Sqrt(ux * ux + uy * uy + uz * uz) / scale_x;
                if (unit == 0)
                    unit = 1;
                v3d = new Vertex3D[value.Length][,];
                for (int l = value.Length - 1; l >= 0; --l)
                    if (value[l] != null)
                    {
                        v3d[l] = new Vertex3D[value[l].GetLength(0), value[l].GetLength(1)];
                        for (int p = value[l].GetLength(0) - 1; p >= 0; --p)
                            for (int q = value[l].GetLength(1) - 1; q >= 0; --q)
                                if (value[l][p, q] != null)
                                {
                                    double x = value[l][p, q].X / unit, y = value[l][p, q].Y / unit, z = value[l][p, q].Z / unit;
                                    v3d[l][p, q] = new Vertex3D(
                                        StartPoint3D.X + x * (ortX3D.X - StartPoint3D.X) + y * (ortY3D.X - StartPoint3D.X) + z * (ortZ3D.X - StartPoint3D.X),
                                        StartPoint3D.Y + x * (ortX3D.Y - StartPoint3D.Y) + y * (ortY3D.Y - StartPoint3D.Y) + z * (ortZ3D.Y - StartPoint3D.Y),
                                        StartPoint3D.Z + x * (ortX3D.Z - StartPoint3D.Z) + y * (ortY3D.Z - StartPoint3D.Z) + z * (ortZ3D.Z - StartPoint3D.Z));
                                }
                    }
            }
        }
    }
}
