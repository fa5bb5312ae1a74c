/*
 * Draws a 2D or 3D plot control with GDI+, and changes the view on mouse drags by rotating,
 * scaling and translating its point data in place. Rotate, Scale and Transpose change the points,
 * axis points and limit points; Refresh then projects them to screen coordinates with cnx, cny and
 * dist; OnPaint draws the projected ScreenX and ScreenY values. Axes and grids are drawn from
 * underscore-prefixed copies that Actualize takes of the live fields, so scalar changes reach the
 * grid only after Actualize runs. In 2D, a drag that ends away from where it started raises the
 * reCalculate event.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace TalviMex.Control
{
    /// <summary>
    /// Holds two data sets, points3D and points2D. PType picks which one each transform, projection
    /// and paint works on. Rotate is the exception: it always works on the 3D data.
    /// </summary>
    public class Renderer : RegionEvaluable
    {
        #region [ Properties & fields ]

        /// <summary>
        /// PType selects the 3D or 2D branch in OnPaint, OnMouseMove, Scale, Transpose and Refresh.
        /// RType picks wireframe lines or dots, and METype picks what a mouse drag does. The
        /// constructor sets these same defaults again.
        /// </summary>
        public PlotType PType = PlotType.Plot2D;
        public RenderType RType = RenderType.Lines;
        public MouseEventType METype = MouseEventType.Rotate;

        #region [ Data arrays ]
        /// <summary>
        /// One two-dimensional grid of points per series. In Lines mode each point is joined to its
        /// neighbours at [k+1, j] and [k, j+1], which gives a mesh. The series index also picks the
        /// pen or brush through GetPen and GetBrush. Null series and null points are skipped
        /// everywhere.
        /// </summary>
        internal P3D[][,] points3D;
        /// <summary>
        /// One polyline per series. Consecutive non-null points are joined in Lines mode, and
        /// entries that are Marker instances are drawn as symbols.
        /// </summary>
        internal P2D[][] points2D;
        #endregion

        /// <summary>
        /// Scale of canvas
        /// </summary>
        public int cnx;
        public int cny;
        /// <summary>
        /// cnx, cny and dist go to every Project call in Refresh. dist also sets the near limit in
        /// OnPaint, where 3D points with Z at or below -dist are not drawn, and DrawAxis divides by
        /// Z / dist + 1.
        /// </summary>
        public int dist;

        /// <summary>
        /// The paremeters of rotate
        /// </summary>
        public int rotate_x;
        /// <summary>
        /// rotate_x, rotate_y and rotate_z only add up the degree counts passed to Rotate. The
        /// point coordinates are rotated in place, so the transforms never read these totals back.
        /// </summary>
        public int rotate_y;
        public int rotate_z;

        /// <summary>
        /// The paremeters of translate
        /// </summary>
        public int transpose_x;
        /// <summary>
        /// Running totals of the offsets passed to Transpose, in the same units as the point
        /// coordinates. Like the rotation totals, they are not used to rebuild positions.
        /// </summary>
        public int transpose_y;
        public int transpose_z;

        /// <summary>
        /// Running product of the factors passed to Scale on each axis.
        /// </summary>
        public double scale_x;
        public double scale_y;
        public double scale_z;

        /// <summary>
        /// Constant values
        /// </summary>
        public double rad;

        #region [ Data values ]

        /// <summary>
        /// Default values of PlotType.Plot3D
        /// </summary>
        internal P3D axisX, axisY, axisZ;
        /// <summary>
        /// Limit points mark the X, Y and Z extents in model space, and DrawAxis places its tick
        /// dots from their projected positions. Rotate and Transpose move them along with the data.
        /// Scale moves them but not axisX, axisY or axisZ.
        /// </summary>
        internal P3D limitX, limitY, limitZ, origin3D;

        #region [ Color classes ]
        /// <summary>
        /// Replaced together with axisBrush whenever Color_Axis is set, so both follow axisColor.
        /// </summary>
        private Pen axisPen;
        private Brush axisBrush;
        private Brush canvasBrush;
        private Font axisFont;
        #endregion

        /// <summary>
        /// Default values of PlotType.Plot2D
        /// </summary>
        internal P2D axis2DX, axis2DY;
        /// <summary>
        /// Screen-space reference for the 2D plot. Transpose moves it, Scale scales points around
        /// it, and the grid and axis lines are laid out from it.
        /// </summary>
        internal P2D origin2D;
        /// <summary>
        /// Start at 10 and are multiplied by each Scale factor. The 2D grids use the Actualize
        /// copies of limits_x and limits_y as the pixel length of one grid index.
        /// </summary>
        public double limits_x;
        public double limits_y;
        public double limits_z;
        #endregion

        #region [ Grid params ]

        /// <summary>
        /// Set by OnMouseDown and cleared by OnMouseUp. OnMouseMove ignores movement while it is
        /// false.
        /// </summary>
        private bool mousePressed = false;
        private Point lastMousePosition = new Point();
        /// <summary>
        /// Keeps the press position for the whole drag, while lastMousePosition moves with each
        /// move event. OnMouseUp compares against it to tell a drag from a click.
        /// </summary>
        private Point mouseDownPosition = new Point();

        /// <summary>
        /// Desktop color
        /// </summary>
        private Color axisColor, plotColor, canvasColor;

        /// <summary>
        /// Grid design
        /// </summary>
        private Pen gridPen;
        private Brush gridBrush;
        private Font gridFont;
        /// <summary>
        /// Target grid spacing in pixels. InitialSearchOfPattern and DrawAxis divide it by the
        /// current limit to choose a step. InitializeMembers resets it to 30.
        /// </summary>
        private int gridSize = 30;


        /// <summary>
        /// Scratch value written by both InitialSearchOfPattern and DrawAxis during a paint. Each
        /// of them reads back only the value it has just written.
        /// </summary>
        private long gridStep;
        #endregion

        #region [ Colors ]

        /// <summary>
        /// Six fixed series colors, matched index for index in brushes. GetPen and GetBrush wrap
        /// the series index onto them.
        /// </summary>
        private Pen[] pens;
        private Brush[] brushes;
        #endregion

        #region [ Temp params ]

        /// <summary>
        /// Scale of canvas
        /// </summary>
        public int _cnx;
        /// <summary>
        /// The underscore fields are snapshots that Actualize copies from the live fields above.
        /// Axes, grids and tick marks are drawn from these, so after changing cnx, limits_x or a
        /// similar scalar, call Actualize before painting or the old values stay on screen.
        /// </summary>
        public int _cny;
        public int _dist;

        /// <summary>
        /// The paremeters of rotate
        /// </summary>
        public int _rotate_x;
        public int _rotate_y;
        public int _rotate_z;

        /// <summary>
        /// The paremeters of translate
        /// </summary>
        public int _transpose_x;
        public int _transpose_y;
        public int _transpose_z;

        public double _scale_x;
        public double _scale_y;
        public double _scale_z;

        /// <summary>
        /// Default values of PlotType.Plot3D
        /// </summary>
        internal P3D _axisX, _axisY, _axisZ;
        /// <summary>
        /// Actualize assigns the point objects themselves, not fresh copies of their coordinates.
        /// If P3D is a reference type, an in-place Rotate, Scale or Translate of limitX and the
        /// others is seen through these names without a new Actualize.
        /// </summary>
        internal P3D _limitX, _limitY, _limitZ, _origin3D;

        /// <summary>
        /// Default values of PlotType.Plot2D
        /// </summary>
        internal P2D _axis2DX, _axis2DY;
        /// <summary>
        /// Assigned the same object as origin2D by Actualize. If P2D is a reference type, Transpose
        /// moving origin2D in place shifts the grid at once.
        /// </summary>
        internal P2D _origin2D;
        public double _limits_x;
        public double _limits_y;
        public double _limits_z;
        #endregion

        #endregion

        #region [ Events ]
        /// <summary>
        /// Invoked by OnMouseUp after a 2D drag. Handlers are added and removed by AddReCalculate
        /// and RemoveReCalculate.
        /// </summary>
        private EventReCalculate reCalculate;
        #endregion

        #region [ Constructors ]
        /// <summary>
        /// Sets up an axis triad of length 100, limits of 10 and a 230 by 150 control.
        /// InitializeMembers then builds the drawing resources, resets the origins and takes the
        /// first Actualize snapshot.
        /// </summary>
        public Renderer()
            : base()
        {
            scale_x = scale_y = scale_z = 1;
            cnx = cny = 100; dist = 500;

            rotate_x = rotate_y = rotate_z = 0;
            transpose_x = transpose_y = transpose_z = 0;

            PType = PlotType.Plot2D;
            RType = RenderType.Lines;
            METype = MouseEventType.Rotate;

            // Each axis point sits 100 units out along its own axis. DrawAxis uses the distance
            // from axisX to the origin as the tick range for all three axes.
            axisX = new P3D(100, 0, 0); axisY = new P3D(0, 100, 0); axisZ = new P3D(0, 0, 100);
            limits_x = limits_y = limits_z = 10;
            limitX = new P3D(limits_x, 0, 0); limitY = new P3D(0, limits_y, 0); limitZ = new P3D(0, 0, limits_z);
            this.Size = new System.Drawing.Size(230, 150);

            InitializeMembers();
        }
        /// <summary>
        /// Copies the view settings of another renderer and builds new axis and limit points from
        /// their coordinates, so the two instances never share those objects. Point arrays, colors,
        /// grid size and the 2D origin are not copied: InitializeMembers resets them to defaults.
        /// </summary>
        public Renderer(Renderer value)
            : base(value)
        {
            scale_x = value.scale_x; scale_y = value.scale_y; scale_z = value.scale_z;
            cnx = value.cnx; cny = value.cny; dist = value.dist;
            rotate_x = value.rotate_x; rotate_y = value.rotate_y; rotate_z = value.rotate_z;
            transpose_x = value.transpose_x; transpose_y = value.transpose_y; transpose_z = value.transpose_z;

            PType = value.PType;
            RType = value.RType;
            METype = value.METype;

            axisX = new P3D(value.axisX.X, value.axisX.Y, value.axisX.Z); axisY = new P3D(value.axisY.X, value.axisY.Y, value.axisY.Z); axisZ = new P3D(value.axisZ.X, value.axisZ.Y, value.axisZ.Z);
            limits_x = value.limits_x; limits_y = value.limits_y; limits_z = value.limits_z;
            limitX = new P3D(value.limitX.X, value.limitX.Y, value.limitX.Z); limitY = new P3D(value.limitY.X, value.limitY.Y, value.limitY.Z); limitZ = new P3D(value.limitZ.X, value.limitZ.Y, value.limitZ.Z);
            InitializeMembers();
            // Copied only after InitializeMembers, which sets origin3D back to zero.
            origin3D = new P3D(value.origin3D.X, value.origin3D.Y, value.origin3D.Z);
            // Takes a second snapshot, because the Actualize inside InitializeMembers saw the
            // zeroed origin rather than the copied one.
            Actualize();
        }
        #endregion

        #region [ Event interactions ]
        /// <summary>
        /// Synchronized on an instance method locks the instance, so calls to these two methods run
        /// one at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal void AddReCalculate(EventReCalculate value)
        {
            reCalculate += value;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal void RemoveReCalculate(EventReCalculate value)
        {
            reCalculate -= value;
        }
        #endregion

        #region [ Undocumented data ]
        /// <summary>
        /// Target pixel spacing, read at the next paint. InitializeMembers sets it back to 30.
        /// </summary>
        public int GridSize
        {
            get { return gridSize; }
            set { gridSize = value; }
        }
        /// <summary>
        /// Setting the color also builds a new brush and pen. The axis lines, axis labels and
        /// markers without their own color use them.
        /// </summary>
        public System.Drawing.Color Color_Axis
        {
            get { return axisColor; }
            set
            {
                axisColor = value;
                axisBrush = new SolidBrush(axisColor);
                axisPen = new Pen(axisColor);
            }
        }
        public System.Drawing.Color Color_Plot
        {
            get { return plotColor; }
            set { plotColor = value; }
        }
        /// <summary>
        /// Also builds the brush OnPaint fills the background with.
        /// </summary>
        public System.Drawing.Color Color_Canvas
        {
            get { return canvasColor; }
            set
            {
                canvasColor = value;
                canvasBrush = new SolidBrush(canvasColor);
            }
        }
        #endregion

        #region [ Preparations ]
        /// <summary>
        /// Builds pens, brushes and fonts, resets the 2D and 3D origins and the grid size, then
        /// takes a snapshot with Actualize. Both constructors call it, so any value set earlier for
        /// origin3D, origin2D, the colors or gridSize is overwritten.
        /// </summary>
        private void InitializeMembers()
        {
            // Six series colors. A seventh series reuses the first through the modulo in GetPen.
            pens = new Pen[] { new Pen(Color.Blue), new Pen(Color.Red), new Pen(Color.Green),
                new Pen(Color.Violet), new Pen(Color.SandyBrown), new Pen(Color.Brown) };
            brushes = new Brush[] { new SolidBrush(Color.Blue), new SolidBrush(Color.Red), new SolidBrush(Color.Green),
                new SolidBrush(Color.Violet), new SolidBrush(Color.SandyBrown), new SolidBrush(Color.Brown) };

            this.Color_Axis = Color.Black;
            this.Color_Plot = Color.Black;
            this.Color_Canvas = Color.White;

            canvasBrush = new SolidBrush(canvasColor);
            axisFont = new Font(this.Font.Name, 10.0F, FontStyle.Regular);

            // π/180. Rotate multiplies its integer degree steps by this before Math.Sin and
            // Math.Cos, so one pixel of drag turns the view by one degree.
            rad = 0.017453292519943295;
            axis2DX = new P2D(0, 0); axis2DY = new P2D(0, 0);
            origin2D = new P2D(0, 0);
            origin3D = new P3D(0, 0, 0);
            lastMousePosition = new Point();
            gridSize = 30;

            gridPen = new Pen(Color.LightGray);
            gridBrush = new SolidBrush(Color.Gray);
            gridFont = new System.Drawing.Font(this.Font.Name, 8.0F, FontStyle.Regular);

            Actualize();

        }

        /// <summary>
        /// Copies every live view field into its underscore twin. Scalars are copied by value, so
        /// changes to cnx, limits_x and the rest reach the grids only after this runs. OnMouseMove
        /// calls it after a 2D scale so the grid spacing follows the new limits.
        /// </summary>
        public void Actualize()
        {
            _cnx = cnx; _cny = cny; _dist = dist;
            _rotate_x = rotate_x; _rotate_y = rotate_y; _rotate_z = rotate_z;
            _transpose_x = transpose_x; _transpose_y = transpose_y; _transpose_z = transpose_z;
            _scale_x = scale_x; _scale_y = scale_y; _scale_z = scale_z;
            _axisX = axisX; _axisY = axisY; _axisZ = axisZ;
            _limitX = limitX; _limitY = limitY; _limitZ = limitZ; _origin3D = origin3D;
            _axis2DX = axis2DX; _axis2DY = axis2DY;
            _origin2D = origin2D;
            _limits_x = limits_x; _limits_y = limits_y; _limits_z = limits_z;
        }
        #endregion

        #region [ Measurement ]
        /// <summary>
        /// Picks a grid multiplier for a limit _x so that _x times the result is near gridSize
        /// pixels, rounding up to a power of two when above 1. With gridSize 30 and _x 10: 30/10
        /// gives 3, gridStep becomes 30, 30/30 is 1 so there is no boost, and 3 rounds up to 4,
        /// giving 40-pixel cells. With _x 100: 0.3 rounds to 0, the halving loop stops at 0.5 where
        /// 0.6 rounds to 1, and 0.5 is returned.
        /// </summary>
        private double InitialSearchOfPattern(double _x)
        {
            // Convert.ToInt64 rounds to the nearest integer instead of truncating, and sends
            // halves to the even neighbour.
            double result = Convert.ToInt64(gridSize / _x);
            if (result < 1)
            {
                double qwe = 1;
                // Halves the multiplier until gridSize / _x / qwe rounds to at least 1. This gives
                // fractional steps such as 0.5 or 0.25 for large limits.
                for (; Convert.ToInt64(gridSize / _x / qwe) < 1; qwe /= 2) { }
                result = qwe;
            }
            // Integer pixel length of one cell. Because the next test uses integer division, it
            // boosts the multiplier only when a cell is at most half of gridSize.
            gridStep = (long)(_x * result);
            if (gridSize / gridStep > 1)
                result *= gridSize / gridStep;
            if (result > 1)
            {
                // Rounds the multiplier up to the next power of two, so labels step by 2, 4, 8 and
                // so on. A result of 1 or less is left as it is.
                double rty = 1; for (; rty < result; rty *= 2) { }
                result = rty;
            }
            return result;
        }
        /// <summary>
        /// Even grid indexes get a label; odd ones get only a line.
        /// </summary>
        private bool IsGrid(long _x)
        {
            return _x % 2 == 0;
        }
        /// <summary>
        /// Draws the vertical grid lines, spaced mod1 * _limits_y pixels apart and counted from the
        /// 2D origin. Every second line gets a value label at the bottom edge.
        /// </summary>
        private void DrawRightGrid(PaintEventArgs e)
        {
            double mod1 = InitialSearchOfPattern(_limits_y);
            long res1, res2, res3, i;
            int ase5;
            double xxx;
            // res2 and res1 are the first and last line indexes inside the control, counted from
            // the origin; the casts truncate toward zero. With the origin at x 100, width 230 and
            // 40-pixel spacing: res2 = (long)(-2.5) = -2 and res1 = (long)(130 / 40) = 3, giving
            // lines at x 20, 60, 100, 140, 180 and 220.
            res1 = (long)((Size.Width - _origin2D.ScreenX) / (mod1 * _limits_y));
            res2 = (long)(-_origin2D.ScreenX / (mod1 * _limits_y));
            // Height of a sample label, used to raise the labels so they sit inside the bottom
            // edge.
            res3 = (long)e.Graphics.MeasureString("1000", gridFont).Height;
            for (i = res2; i <= res1; i++)
            {
                ase5 = (int)(i * mod1 * _limits_y) + _origin2D.ScreenX;
                CustomLineDrawing(e, gridPen,
                    ase5, 0,
                    ase5, Size.Height);
                // The label value is the index times the multiplier, so with mod1 of 4 the
                // labelled lines read -8, 0 and 8.
                if (IsGrid(i))
                {
                    xxx = i * mod1;
                    e.Graphics.DrawString(xxx.ToString(), gridFont, gridBrush,
                        (int)(e.ClipRectangle.X + ase5),
                        (int)(e.ClipRectangle.Y + Size.Height - res3));
                }
            }
        }
        /// <summary>
        /// Draws the horizontal grid lines the same way as DrawRightGrid, but spaced by _limits_x
        /// and with a label on every line at the left edge.
        /// </summary>
        private void DrawUpGrid(PaintEventArgs e)
        {
            double mod2 = InitialSearchOfPattern(_limits_x);
            long res1, res2, i;
            int ase5;
            double xxx;
            res1 = (long)((Size.Height - _origin2D.ScreenY) / (mod2 * _limits_x));
            res2 = (long)(-_origin2D.ScreenY / (mod2 * _limits_x));
            for (i = res2; i <= res1; i++)
            {
                ase5 = (int)(i * mod2 * _limits_x) + _origin2D.ScreenY;
                CustomLineDrawing(e, gridPen,
                    0, ase5,
                    Size.Width, ase5);
                // Screen Y grows downward, so the label is negated: lines above the origin have a
                // negative i and show positive values.
                xxx = -i * mod2;
                e.Graphics.DrawString(xxx.ToString(), gridFont, gridBrush,
                    (int)(e.ClipRectangle.X),
                    (int)(e.ClipRectangle.Y + ase5));
            }
        }
        private void DrawGrids(PaintEventArgs e)
        {
            DrawRightGrid(e);
            DrawUpGrid(e);
        }
        /// <summary>
        /// Places tick dots and numeric labels along the three projected 3D axes. Each tick lies on
        /// the line from the projected origin toward a projected limit point, at koeff times that
        /// offset, with koeff stepping by mod3. With a limit of 10 and gridSize 30: mod3 = 3 and
        /// gridStep = 30. With an axis length of 100 the loop runs i = 30, 60, 90, giving koeff 3,
        /// 6 and 9.
        /// </summary>
        private void DrawAxis(PaintEventArgs e)
        {
            double mod3;
            mod3 = Convert.ToInt32(gridSize / _limits_x);
            gridStep = (int)(_limits_x * mod3);
            // At a limit of 60 or more, 30 / limit rounds to 0, and so does gridStep. The control
            // height then serves as the loop step, and a mod3 of 0 makes every koeff 0.
            if (gridStep == 0)
                gridStep = Size.Height;

            // Perspective divisors Z / dist + 1 for each limit point. A point at Z = 0 gets a
            // divisor of 1.
            double xnorm1 = (double)_limitX.Z / _dist + 1;
            double ynorm1 = (double)_limitY.Z / _dist + 1;
            double znorm1 = (double)_limitZ.Z / _dist + 1;

            // Horizontal screen offsets from the projected origin toward the X, Y and Z limit
            // points under those divisors. ycorr2n, ycorr2o and ycorr2p below are the matching
            // vertical offsets, with Y subtracted because screen Y grows downward.
            double xcorr2 = _cnx - _origin3D.ScreenX + (double)_limitX.X / xnorm1;
            double ycorr2 = _cnx - _origin3D.ScreenX + (double)_limitY.X / ynorm1;
            double zcorr2 = _cnx - _origin3D.ScreenX + (double)_limitZ.X / znorm1;

            double ycorr2n = _cny - _origin3D.ScreenY - (double)_limitX.Y / xnorm1;
            double ycorr2o = _cny - _origin3D.ScreenY - (double)_limitY.Y / ynorm1;
            double ycorr2p = _cny - _origin3D.ScreenY - (double)_limitZ.Y / znorm1;

            // Model-space distance from the origin to the X axis point. It bounds how far the tick
            // index runs on all three axes.
            int ase7 = (int)System.Math.Sqrt((_axisX.X - _origin3D.X) * (_axisX.X - _origin3D.X)
                + (_axisX.Y - _origin3D.Y) * (_axisX.Y - _origin3D.Y)
                + (_axisX.Z - _origin3D.Z) * (_axisX.Z - _origin3D.Z));

            long i = gridStep;
            for (; i <= ase7; i += gridStep)
            {
                // Equals mod3 times the tick count, since i / gridStep is 1, 2, 3 and so on.
                double koeff = (double)i * mod3 / gridStep;
                e.Graphics.FillEllipse(axisBrush, e.ClipRectangle.X + Convert.ToInt32(xcorr2 * koeff + _origin3D.ScreenX),
                    e.ClipRectangle.Y + Convert.ToInt32(ycorr2n * koeff + _origin3D.ScreenY), 2, 2);
                e.Graphics.DrawString(koeff.ToString(), gridFont, gridBrush,
                    (int)(e.ClipRectangle.X + Convert.ToInt32(xcorr2 * koeff + _origin3D.ScreenX)),
                    (int)(e.ClipRectangle.Y + Convert.ToInt32(ycorr2n * koeff + _origin3D.ScreenY)));
                e.Graphics.FillEllipse(axisBrush, e.ClipRectangle.X + Convert.ToInt32(ycorr2 * koeff + _origin3D.ScreenX),
                        e.ClipRectangle.Y + Convert.ToInt32(ycorr2o * koeff + _origin3D.ScreenY), 2, 2);
                e.Graphics.DrawString(koeff.ToString(), gridFont, gridBrush,
                    (int)(e.ClipRectangle.X + Convert.ToInt32(ycorr2 * koeff + _origin3D.ScreenX)),
                    (int)(e.ClipRectangle.Y + Convert.ToInt32(ycorr2o * koeff + _origin3D.ScreenY)));
                e.Graphics.FillEllipse(axisBrush, e.ClipRectangle.X + Convert.ToInt32(zcorr2 * koeff + _origin3D.ScreenX),
                        e.ClipRectangle.Y + Convert.ToInt32(ycorr2p * koeff + _origin3D.ScreenY), 2, 2);
                e.Graphics.DrawString(koeff.ToString(), gridFont, gridBrush,
                    (int)(e.ClipRectangle.X + Convert.ToInt32(zcorr2 * koeff + _origin3D.ScreenX)),
                    (int)(e.ClipRectangle.Y + Convert.ToInt32(ycorr2p * koeff + _origin3D.ScreenY)));
            }
        }
        #endregion

        #region [ 2D/3D Renderer ]

        /// <summary>
        /// Wraps the series index onto the six colors, so series 0 and series 6 are both blue. The
        /// index always comes from non-negative loop counters.
        /// </summary>
        private Pen GetPen(int ase0)
        {
            ase0 %= 6;
            return pens[ase0];
        }
        private Brush GetBrush(int ase0)
        {
            ase0 %= 6;
            return brushes[ase0];
        }
        /// <summary>
        /// Fills the background, then draws either the 3D axes, ticks and series or the 2D grids,
        /// axes and series, all from already projected screen coordinates. It projects nothing
        /// itself, so Refresh has to run after a transform for the picture to change. Every
        /// position is offset by the clip rectangle's corner.
        /// </summary>
        public override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Fills a rectangle the size of the control, starting at the clip corner that every
            // later drawing call also adds.
            e.Graphics.FillRectangle(canvasBrush, new System.Drawing.Rectangle(
                e.ClipRectangle.X, e.ClipRectangle.Y, Size.Width, Size.Height));
            int k4, k5, k8, k13, k9;
            if (PType == PlotType.Plot3D)
            {
                CustomLineDrawing(e, axisPen,
                    _origin3D.ScreenX, _origin3D.ScreenY,
                    _axisX.ScreenX, _axisX.ScreenY);
                e.Graphics.DrawString("X", axisFont, axisBrush, (int)(e.ClipRectangle.X + _axisX.ScreenX), (int)(e.ClipRectangle.Y + _axisX.ScreenY));
                CustomLineDrawing(e, axisPen,
                    _origin3D.ScreenX, _origin3D.ScreenY,
                    _axisY.ScreenX, _axisY.ScreenY);
                e.Graphics.DrawString("Y", axisFont, axisBrush, (int)(e.ClipRectangle.X + _axisY.ScreenX), (int)(e.ClipRectangle.Y + _axisY.ScreenY));
                CustomLineDrawing(e, axisPen,
                    _origin3D.ScreenX, _origin3D.ScreenY,
                    _axisZ.ScreenX, _axisZ.ScreenY);
                e.Graphics.DrawString("Z", axisFont, axisBrush, (int)(e.ClipRectangle.X + _axisZ.ScreenX), (int)(e.ClipRectangle.Y + _axisZ.ScreenY));
                e.Graphics.DrawString("O", axisFont, axisBrush, (int)(e.ClipRectangle.X + _origin3D.ScreenX), (int)(e.ClipRectangle.Y + _origin3D.ScreenY));
                DrawAxis(e);

                if (points3D != null)
                {
                    if (RType == RenderType.Lines)
                    {
                        // Series are walked from last to first, so series 0 is painted last and
                        // lies on top where lines overlap.
                        for (k8 = points3D.Length - 1; k8 >= 0; k8--)
                        {
                            if (points3D[k8] != null)
                            {
                                for (k4 = points3D[k8].GetLength(0) - 1; k4 >= 0; k4--)
                                    for (k5 = points3D[k8].GetLength(1) - 1; k5 >= 0; k5--)
                                    {
                                        // Points with Z at or below -dist are skipped, and so is
                                        // every segment that touches one. At Z = -dist the Z /
                                        // dist + 1 factor would be zero.
                                        if (points3D[k8][k4, k5] != null && points3D[k8][k4, k5].Z > -dist)
                                        {
                                            // Only the neighbours at the next row and the next
                                            // column are joined, so each mesh edge is drawn once.
                                            // The last row and the last column have no such
                                            // neighbour.
                                            if (k4 + 1 < points3D[k8].GetLength(0))
                                            {
                                                if (points3D[k8][k4 + 1, k5] != null && points3D[k8][k4 + 1, k5].Z > -dist)
                                                {
                                                    CustomLineDrawing(e, GetPen(k8),
                                                    points3D[k8][k4, k5].ScreenX, points3D[k8][k4, k5].ScreenY,
                                                    points3D[k8][k4 + 1, k5].ScreenX, points3D[k8][k4 + 1, k5].ScreenY);
                                                }
                                            }
                                            if (k5 + 1 < points3D[k8].GetLength(1))
                                            {
                                                if (points3D[k8][k4, k5 + 1] != null && points3D[k8][k4, k5 + 1].Z > -dist)
                                                {
                                                    CustomLineDrawing(e, GetPen(k8),
                                                    points3D[k8][k4, k5].ScreenX, points3D[k8][k4, k5].ScreenY,
                                                    points3D[k8][k4, k5 + 1].ScreenX, points3D[k8][k4, k5 + 1].ScreenY);
                                                }
                                            }
                                        }
                                    }
                            }
                        }
                    }
                    else if (RType == RenderType.Points)
                    {
                        for (k8 = points3D.Length - 1; k8 >= 0; k8--)
                        {
                            if (points3D[k8] != null)
                            {
                                for (k4 = points3D[k8].GetLength(0) - 1; k4 >= 0; k4--)
                                    for (k5 = points3D[k8].GetLength(1) - 1; k5 >= 0; k5--)
                                    {
                                        if (points3D[k8][k4, k5] != null && points3D[k8][k4, k5].Z > -dist)
                                        {
                                            // A 2 by 2 dot with its corner one pixel up and left,
                                            // which centres it on the projected point.
                                            e.Graphics.FillEllipse(GetBrush(k8),
                                            e.ClipRectangle.X + points3D[k8][k4, k5].ScreenX - 1, e.ClipRectangle.Y + points3D[k8][k4, k5].ScreenY - 1, 2, 2);
                                        }
                                    }
                            }
                        }
                    }
                }
            }
            else if (PType == PlotType.Plot2D)
            {
                // The grids are drawn first, so the axis lines and labels drawn next lie over
                // them.
                DrawGrids(e);

                CustomLineDrawing(e, axisPen,
                    0, _origin2D.ScreenY, Size.Width, _origin2D.ScreenY);
                e.Graphics.DrawString("X", axisFont, axisBrush, (int)(e.ClipRectangle.X + Size.Width - 12), (int)(e.ClipRectangle.Y + _origin2D.ScreenY));
                CustomLineDrawing(e, axisPen,
                    _origin2D.ScreenX, 0, _origin2D.ScreenX, Size.Height);
                e.Graphics.DrawString("Y", axisFont, axisBrush, (int)(e.ClipRectangle.X + _origin2D.ScreenX), (int)(e.ClipRectangle.Y));

                if (points2D != null)
                {
                    if (RType == RenderType.Lines)
                    {
                        for (k9 = points2D.Length - 1; k9 >= 0; k9--)
                        {
                            if (points2D[k9] != null)
                            {
                                // Starts at the second-to-last point so k13 + 1 is always a valid
                                // index. The last point is handled after the loop.
                                for (k13 = points2D[k9].Length - 1 - 1; k13 >= 0; k13--)
                                {
                                    if (points2D[k9][k13] != null)
                                    {
                                        // A Marker draws its symbol instead of a segment to the
                                        // next point, so the line has no segment leaving a marker.
                                        // A plain point followed by a marker still gets a segment
                                        // into it.
                                        if (points2D[k9][k13] is Marker)
                                        {
                                            DrawMarker(e, (Marker)points2D[k9][k13]);
                                        }
                                        else if (points2D[k9][k13 + 1] != null)
                                        {
                                            CustomLineDrawing(e, GetPen(k9),
                                                points2D[k9][k13].ScreenX, points2D[k9][k13].ScreenY,
                                                points2D[k9][k13 + 1].ScreenX, points2D[k9][k13 + 1].ScreenY);
                                        }
                                    }
                                }
                                // The last point is never k13 inside the loop, so a marker there
                                // is drawn here. A plain last point needs nothing, because its
                                // incoming segment is already drawn.
                                if ((object)points2D[k9][points2D[k9].Length - 1] != null)
                                {
                                    if (points2D[k9][points2D[k9].Length - 1] is Marker)
                                        DrawMarker(e, (Marker)points2D[k9][points2D[k9].Length - 1]);
                                }
                            }
                        }
                    }
                    else if (RType == RenderType.Points)
                    {
                        for (k9 = points2D.Length - 1; k9 >= 0; k9--)
                        {
                            if (points2D[k9] != null)
                            {
                                for (k13 = points2D[k9].Length - 1; k13 >= 0; k13--)
                                {
                                    if (points2D[k9][k13] != null)
                                    {
                                        // In Points mode every point gets a dot, and a Marker gets
                                        // its symbol as well.
                                        e.Graphics.FillEllipse(GetBrush(k9),
                                            e.ClipRectangle.X + points2D[k9][k13].ScreenX - 1, e.ClipRectangle.Y + points2D[k9][k13].ScreenY - 1, 2, 2);
                                        if (points2D[k9][k13] is Marker)
                                            DrawMarker(e, (Marker)points2D[k9][k13]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Draws one marker at its screen point: a symbol chosen by its Text, or the text itself. A
        /// FontSize of float.MinValue means use the axis font, and a Color of Color.Empty means use
        /// the axis brush and pen. Symbol size follows the font through k3 = size / 10, so a
        /// 10-point font gives a 6-pixel O circle and a 20-point font gives 12 pixels.
        /// </summary>
        internal void DrawMarker(PaintEventArgs e, Marker value)
        {
            Font ase0;
            if (value.FontSize != float.MinValue)
                ase0 = new Font(axisFont.Name, value.FontSize, axisFont.Style);
            else
                ase0 = axisFont;
            Brush ase4;
            if (value.Color != Color.Empty)
                ase4 = new SolidBrush(value.Color);
            else
                ase4 = axisBrush;
            Pen ase5;
            if (value.Color != Color.Empty)
                ase5 = new Pen(value.Color);
            else
                ase5 = axisPen;
            float k3 = ase0.Size / 10.0f;
            switch (value.Text)
            {
                // Hollow circle of diameter 6 * k3, centred on the point.
                case ("O"):
                    e.Graphics.DrawEllipse(ase5, e.ClipRectangle.X + value.ScreenX - (int)(3 * k3),
                        e.ClipRectangle.Y + value.ScreenY - (int)(3 * k3), (int)(6 * k3), (int)(6 * k3));
                    break;
                // Two diagonals with half-length 3 * k3, forming an X.
                case ("X"):
                    e.Graphics.DrawLine(ase5,
                            e.ClipRectangle.X + value.ScreenX - (int)(3 * k3), e.ClipRectangle.Y + value.ScreenY - (int)(3 * k3),
                            e.ClipRectangle.X + value.ScreenX + (int)(3 * k3), e.ClipRectangle.Y + value.ScreenY + (int)(3 * k3));
                    e.Graphics.DrawLine(ase5,
                            e.ClipRectangle.X + value.ScreenX - (int)(3 * k3), e.ClipRectangle.Y + value.ScreenY + (int)(3 * k3),
                            e.ClipRectangle.X + value.ScreenX + (int)(3 * k3), e.ClipRectangle.Y + value.ScreenY - (int)(3 * k3));
                    break;
                // Five segments that close back on their start, tracing a five-pointed star.
                case ("P"):
                    e.Graphics.DrawLine(ase5,
                            e.ClipRectangle.X + value.ScreenX + (int)(0 * k3), e.ClipRectangle.Y + value.ScreenY - (int)(3 * k3),
                            e.ClipRectangle.X + value.ScreenX + (int)(2 * k3), e.ClipRectangle.Y + value.ScreenY + (int)(3 * k3));
                    e.Graphics.DrawLine(ase5,
                            e.ClipRectangle.X + value.ScreenX + (int)(2 * k3), e.ClipRectangle.Y + value.ScreenY + (int)(3 * k3),
                            e.ClipRectangle.X + value.ScreenX - (int)(3 * k3), e.ClipRectangle.Y + value.ScreenY - (int)(1 * k3));
                    e.Graphics.DrawLine(ase5,
                            e.ClipRectangle.X + value.ScreenX - (int)(3 * k3), e.ClipRectangle.Y + value.ScreenY - (int)(1 * k3),
                            e.ClipRectangle.X + value.ScreenX + (int)(3 * k3), e.ClipRectangle.Y + value.ScreenY - (int)(1 * k3));
                    e.Graphics.DrawLine(ase5,
                            e.ClipRectangle.X + value.ScreenX + (int)(3 * k3), e.ClipRectangle.Y + value.ScreenY - (int)(1 * k3),
                            e.ClipRectangle.X + value.ScreenX - (int)(2 * k3), e.ClipRectangle.Y + value.ScreenY + (int)(3 * k3));
                    e.Graphics.DrawLine(ase5,
                            e.ClipRectangle.X + value.ScreenX - (int)(2 * k3), e.ClipRectangle.Y + value.ScreenY + (int)(3 * k3),
                            e.ClipRectangle.X + value.ScreenX + (int)(0 * k3), e.ClipRectangle.Y + value.ScreenY - (int)(3 * k3));
                    break;
                // Filled circle of diameter 4 * k3, smaller than the O outline.
                case ("S"):
                    e.Graphics.FillEllipse(ase4, e.ClipRectangle.X + value.ScreenX - (int)(2 * k3), 
                        e.ClipRectangle.Y + value.ScreenY - (int)(2 * k3), (int)(4 * k3), (int)(4 * k3));
                    break;
                // Horizontal and vertical strokes with half-length 4 * k3, forming a plus.
                case ("D"):
                    e.Graphics.DrawLine(ase5,
                            e.ClipRectangle.X + value.ScreenX - (int)(4 * k3), e.ClipRectangle.Y + value.ScreenY - 0,
                            e.ClipRectangle.X + value.ScreenX + (int)(4 * k3), e.ClipRectangle.Y + value.ScreenY - 0);
                    e.Graphics.DrawLine(ase5,
                            e.ClipRectangle.X + value.ScreenX - 0, e.ClipRectangle.Y + value.ScreenY - (int)(4 * k3),
                            e.ClipRectangle.X + value.ScreenX - 0, e.ClipRectangle.Y + value.ScreenY + (int)(4 * k3));
                    break;
                // Any other text is drawn as a label with its top-left corner on the point.
                default:
                    e.Graphics.DrawString(value.Text, ase0, ase4, e.ClipRectangle.X +
                        value.ScreenX, e.ClipRectangle.Y + value.ScreenY);
                    break;
            }
        }

        #endregion

        #region [ Mouse Events ]

        /// <summary>
        /// Starts a drag. Both positions get the same point; mouseDownPosition then keeps the press
        /// location while lastMousePosition moves on.
        /// </summary>
        public override void OnMouseDown(MouseEventArgs e)
        {
            mousePressed = true;
            lastMousePosition = new System.Drawing.Point(e.X, e.Y);
            mouseDownPosition = lastMousePosition;
        }
        /// <summary>
        /// While the button is pressed, turns each movement into a small transform measured from
        /// the previous event, then reprojects with Refresh. One pixel of drag is one degree of
        /// rotation or one unit of translation. A Scale drag steps by 1.1 when the pointer moved up
        /// and by 0.9 otherwise, including when there was no vertical movement.
        /// </summary>
        public override void OnMouseMove(MouseEventArgs e)
        {
            if (mousePressed == true)
            {
                if (PType == PlotType.Plot3D)
                {

                    // A vertical drag turns the view about the X axis and a horizontal drag turns
                    // it about the Y axis.
                    if (METype == MouseEventType.Rotate)
                        Rotate(lastMousePosition.Y - e.Y, lastMousePosition.X - e.X, 0);
                    else if (METype == MouseEventType.Scale || e.Button == MouseButtons.Right)
                    {
                        // Reached in Scale mode, or by a right-button drag when METype is not
                        // Rotate, because the Rotate test comes first. Moving up makes
                        // lastMousePosition.Y - e.Y positive and zooms by 1.1.
                        if (lastMousePosition.Y - e.Y > 0)
                        {
                            Scale(1.1, 1.1, 1.1);
                        }
                        else
                        {
                            Scale(0.9, 0.9, 0.9);
                        }
                    }
                    else if (METype == MouseEventType.Scroll)
                    {
                        // X is negated so a drag to the right gives a positive offset. Y keeps the
                        // screen difference, so dragging up is positive.
                        Transpose(-(lastMousePosition.X - e.X), lastMousePosition.Y - e.Y, 0);
                    }
                }
                else if (PType == PlotType.Plot2D)
                {

                    // 2D has no rotation, so Rotate mode pans the same way as Scroll.
                    if (METype == MouseEventType.Scroll || METype == MouseEventType.Rotate)
                    {
                        Transpose(-(lastMousePosition.X - e.X), lastMousePosition.Y - e.Y, 0);
                    }
                    if (METype == MouseEventType.Scale)
                    {
                        if (lastMousePosition.Y - e.Y > 0)
                        {
                            // The third factor is 0 because, for 2D points, Scale uses only the
                            // first two factors.
                            Scale(1.1, 1.1, 0);
                        }
                        else
                        {
                            Scale(0.9, 0.9, 0);
                        }
                        // The grid spacing reads _limits_x and _limits_y, so the new limits are
                        // copied into them before the repaint.
                        Actualize();
                    }
                }

                // Moves the reference point so the next event produces only the new movement.
                lastMousePosition = new System.Drawing.Point(e.X, e.Y);
                Refresh();
            }
        }
        /// <summary>
        /// Ends a drag. In 2D, a release away from the press point invokes reCalculate with
        /// CalculateType.Numeric so handlers can recompute data for the changed view. A click
        /// without movement raises nothing, and neither does any 3D drag.
        /// </summary>
        public override void OnMouseUp(MouseEventArgs e)
        {
            if (PType == PlotType.Plot2D)
            {
                if (mouseDownPosition.X != e.X || mouseDownPosition.Y != e.Y)
                    reCalculate(CalculateType.Numeric, null);
            }
            mousePressed = false;
        }

        #endregion

        #region [ Compute Actions ]

        /// <summary>
        /// Rotates every 3D point, axis point and limit point in place about origin3D by the given
        /// degree counts. The sines and cosines are worked out once and passed to each point. This
        /// runs whatever PType is and does not project, so call Refresh afterwards. For example, _a
        /// = 5 gives an X angle of 5 * rad, about 0.0873 radians.
        /// </summary>
        public void Rotate(int _a, int _b, int _c)
        {
            this.rotate_x += _a; this.rotate_y += _b; this.rotate_z += _c;
            double angle_xn = _a * rad;
            double sinx = System.Math.Sin(angle_xn);
            double cosx = System.Math.Cos(angle_xn);
            double angle_xo = _b * rad;
            double siny = System.Math.Sin(angle_xo);
            double cosy = System.Math.Cos(angle_xo);
            double angle_xp = (double)_c * rad;
            double sinz = System.Math.Sin(angle_xp);
            double cosz = System.Math.Cos(angle_xp);
            if (points3D != null)
            {
                for (int i = points3D.Length - 1; i >= 0; i--)
                {
                    if (points3D[i] != null)
                    {
                        for (int k = points3D[i].GetLength(0) - 1; k >= 0; k--)
                            for (int j = points3D[i].GetLength(1) - 1; j >= 0; j--)
                            {
                                if (points3D[i][k, j] != null)
                                {
                                    points3D[i][k, j].Rotate(sinx, cosx, siny, cosy, sinz, cosz, origin3D);
                                }
                            }
                    }
                }
            }
            // Rotating the axis and limit points with the data keeps the drawn axes and the
            // DrawAxis ticks lined up with it. origin3D is the pivot and is not moved.
            axisX.Rotate(sinx, cosx, siny, cosy, sinz, cosz, origin3D); axisY.Rotate(sinx, cosx, siny, cosy, sinz, cosz, origin3D); axisZ.Rotate(sinx, cosx, siny, cosy, sinz, cosz, origin3D);
            limitX.Rotate(sinx, cosx, siny, cosy, sinz, cosz, origin3D); limitY.Rotate(sinx, cosx, siny, cosy, sinz, cosz, origin3D); limitZ.Rotate(sinx, cosx, siny, cosy, sinz, cosz, origin3D);
        }
        /// <summary>
        /// Multiplies the running scale and limit totals, then scales the active data set about its
        /// origin. In 3D the limit points scale with the data, which moves the DrawAxis ticks,
        /// while axisX, axisY and axisZ keep their length. In 2D only the points scale about
        /// origin2D, and the grid follows through the limits once Actualize copies them.
        /// </summary>
        public void Scale(double _a, double _b, double _c)
        {
            this.scale_x *= _a; this.scale_y *= _b; this.scale_z *= _c;
            // limits_x and limits_y change in both modes. A zoom of 1.1 turns 10 into 11, which
            // widens the 2D grid cells from 40 to 44 pixels at the next snapshot.
            this.limits_x *= _a; this.limits_y *= _b; this.limits_z *= _c;
            if (PType == PlotType.Plot3D)
            {
                if (points3D != null)
                {
                    for (int i = points3D.Length - 1; i >= 0; i--)
                    {
                        if (points3D[i] != null)
                        {
                            for (int k = points3D[i].GetLength(0) - 1; k >= 0; k--)
                                for (int j = points3D[i].GetLength(1) - 1; j >= 0; j--)
                                {
                                    if (points3D[i][k, j] != null)
                                    {
                                        points3D[i][k, j].Scale(_a, _b, _c, origin3D);
                                    }
                                }
                        }
                    }
                }
                limitX.Scale(_a, _b, _c, origin3D); limitY.Scale(_a, _b, _c, origin3D); limitZ.Scale(_a, _b, _c, origin3D);
            }
            else if (PType == PlotType.Plot2D)
            {
                if (points2D != null)
                {
                    for (int i = points2D.Length - 1; i >= 0; i--)
                    {
                        if (points2D[i] != null)
                        {
                            for (int j = points2D[i].Length - 1; j >= 0; j--)
                            {
                                if (points2D[i][j] != null)
                                {
                                    points2D[i][j].Scale(_a, _b, origin2D);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds an offset in place to the active data set and its reference points. In 3D, moving
        /// origin3D with the data keeps it the pivot for later Rotate and Scale calls. In 2D,
        /// moving origin2D shifts the grid and axis lines along with the plot.
        /// </summary>
        public void Transpose(int _a, int _b, int _c)
        {
            this.transpose_x += _a; this.transpose_y += _b; this.transpose_z += _c;
            if (PType == PlotType.Plot3D)
            {
                if (points3D != null)
                {
                    for (int i = points3D.Length - 1; i >= 0; i--)
                    {
                        if (points3D[i] != null)
                        {
                            for (int k = points3D[i].GetLength(0) - 1; k >= 0; k--)
                                for (int j = points3D[i].GetLength(1) - 1; j >= 0; j--)
                                {
                                    if (points3D[i][k, j] != null)
                                    {
                                        points3D[i][k, j].Translate(_a, _b, _c);
                                    }
                                }
                        }
                    }
                }
                axisX.Translate(_a, _b, _c); axisY.Translate(_a, _b, _c); axisZ.Translate(_a, _b, _c);
                limitX.Translate(_a, _b, _c); limitY.Translate(_a, _b, _c); limitZ.Translate(_a, _b, _c); origin3D.Translate(_a, _b, _c);
            }
            else if (PType == PlotType.Plot2D)
            {
                if (points2D != null)
                {
                    for (int i = points2D.Length - 1; i >= 0; i--)
                    {
                        if (points2D[i] != null)
                        {
                            for (int j = points2D[i].Length - 1; j >= 0; j--)
                            {
                                if (points2D[i][j] != null)
                                {
                                    points2D[i][j].Translate(_a, _b);
                                }
                            }
                        }
                    }
                }
                axis2DX.Translate(_a, _b); axis2DY.Translate(_a, _b); origin2D.Translate(_a, _b);
            }
        }
        /// <summary>
        /// Projects the active data set and its reference points to screen coordinates, using the
        /// live cnx, cny and dist rather than the Actualize copies. It has to run after every
        /// transform, because OnPaint reads only the projected values.
        /// </summary>
        public void Refresh()
        {
            if (PType == PlotType.Plot3D)
            {
                if (points3D != null)
                {
                    for (int i = points3D.Length - 1; i >= 0; i--)
                    {
                        if (points3D[i] != null)
                        {
                            for (int k = points3D[i].GetLength(0) - 1; k >= 0; k--)
                                for (int j = points3D[i].GetLength(1) - 1; j >= 0; j--)
                                {
                                    if (points3D[i][k, j] != null)
                                    {
                                        points3D[i][k, j].Project(cnx, cny, dist);
                                    }
                                }
                        }
                    }
                }
                axisX.Project(cnx, cny, dist); axisY.Project(cnx, cny, dist); axisZ.Project(cnx, cny, dist);
                limitX.Project(cnx, cny, dist); limitY.Project(cnx, cny, dist); limitZ.Project(cnx, cny, dist); origin3D.Project(cnx, cny, dist);
            }
            else if (PType == PlotType.Plot2D)
            {
                if (points2D != null)
                {
                    for (int i = points2D.Length - 1; i >= 0; i--)
                    {
                        if (points2D[i] != null)
                        {
                            for (int j = points2D[i].Length - 1; j >= 0; j--)
                            {
                                if (points2D[i][j] != null)
                                {
                                    points2D[i][j].Project(cnx, cny);
                                }
                            }
                        }
                    }
                }
                axis2DX.Project(cnx, cny); axis2DY.Project(cnx, cny); origin2D.Project(cnx, cny);
            }
        }

        #endregion
    }
}
