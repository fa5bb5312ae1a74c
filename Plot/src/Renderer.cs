/*
 * Draws an interactive plot in 2D or 3D: 3D surfaces as grids of points, 2D curves as point
 * sequences, plus axes, a grid and point markers. Mouse drags call Rotate, Scale and Transpose,
 * which change the stored model coordinates and add to the running view totals. Refresh then
 * recomputes screen coordinates, and OnPaint draws from them. Actualize copies the view state into
 * the underscore and saved fields, which the grid and axis drawing read; data points are drawn
 * from their own screen coordinates. HandleMouseMove and the *All methods apply the same
 * transforms to supplied sets of curves and surfaces. In 2D, a drag that ends away from its start
 * asks the base region for re-evaluation.
 */
using System;
using TalviMex.Control.Primitives;
using System.Drawing;
using System.Windows.Forms;
using TalviMex.Control;
using TalviMex.Math;
using TalviMex.Math.Numeric;
using TalviMex.Manager;

namespace TalviMex.Control
{
    /// <summary>
    /// Holds one view transform (rotation, scale, translation, projection centre and distance) and
    /// the data it acts on. OnPaint, Scale, Transpose and Refresh branch on PType: the 3D branch
    /// uses surfaces and the 2D branch uses curves.
    /// </summary>
    public class Renderer : RegionEvaluable
    {
        //Variables
        #region Variables
        public PlotType PType;
        /// <summary>
        /// Lines joins neighbouring points and Points draws a 2×2 dot per point; OnPaint draws no
        /// data for any other value.
        /// </summary>
        public RenderType RType;
        /// <summary>
        /// Picks what a drag does in OnMouseMove: Rotate, Scale or Scroll. In 2D, Rotate pans just
        /// as Scroll does.
        /// </summary>
        public MouseEventType METype;

        /// <summary>
        /// One entry per surface, each a grid indexed [row, column]; the entry's index picks its
        /// colour. Null grids and null points are skipped everywhere, so a null point leaves a hole
        /// in the mesh.
        /// </summary>
        internal Point3D[][,] surfaces;
        /// <summary>
        /// One polyline per entry. In Lines mode a segment is drawn only between two non-null
        /// neighbours, so a null point breaks the line. Each curve must hold at least one point,
        /// because OnPaint reads its last element directly.
        /// </summary>
        internal Point2D[][] curves;

        /// <summary>
        /// cnx and cny are the screen centre and dist is the perspective distance that Refresh
        /// passes to Project; OnPaint skips surface points whose Z is at or below -dist.
        /// </summary>
        public int cnx, cny;
        public int dist;
        /// <summary>
        /// Running totals in degrees of all Rotate and RotateAll calls. Points are turned by each
        /// call's delta, never by these totals.
        /// </summary>
        public int rotate_x, rotate_y, rotate_z;
        /// <summary>
        /// Running sums of every offset passed to Transpose and TransposeAll, including the z
        /// offset in 2D.
        /// </summary>
        public int transpose_x, transpose_y, transpose_z;
        /// <summary>
        /// Running product of scale factors. A 2D scale drag passes a z factor of 0, which leaves
        /// scale_z at zero.
        /// </summary>
        public double scale_x, scale_y, scale_z;
        /// <summary>
        /// Degrees-to-radians factor (π/180) set in Initialize, so a drag of one pixel turns the
        /// view by one degree.
        /// </summary>
        public double rad;

        /// <summary>
        /// Axis endpoints start 100 units out along each axis, and the limit points sit limits_*
        /// units out. origin3D is the pivot for rotation and scaling, and the start point of the
        /// drawn axes.
        /// </summary>
        internal Point3D axisX, axisY, axisZ, limitX, limitY, limitZ, origin3D;
        /// <summary>
        /// Moved with the curves by Transpose and projected by Refresh. origin2D is the pivot for
        /// 2D scaling and the point the 2D axes and grid lines are laid out from.
        /// </summary>
        internal Point2D referenceA, referenceB, origin2D;
        /// <summary>
        /// Grid unit. In 2D, a grid label v sits v × limit pixels from the origin: vertical lines
        /// are spaced with limits_y and horizontal lines with limits_x.
        /// </summary>
        public double limits_x, limits_y, limits_z;

        /// <summary>
        /// Rebuilt each time Color_Axis is set. Markers without their own colour fall back to this
        /// pen and brush.
        /// </summary>
        Pen axisPen;
        /// <summary>
        /// Built once in Initialize from canvasColor; OnPaint clears the canvas with it.
        /// </summary>
        Brush axisBrush, canvasBrush;
        Font axisFont;

        /// <summary>
        /// Set by OnMouseDown and cleared by OnMouseUp; both move handlers do nothing while it is
        /// false.
        /// </summary>
        public bool IsClicked;
        /// <summary>
        /// lastMousePosition moves with every drag step, so each step applies only the change since
        /// the previous event. mouseDownPosition keeps the press point for OnMouseUp.
        /// </summary>
        Point lastMousePosition, mouseDownPosition;

        Color axisColor, plotColor, canvasColor;

        Pen gridPen;
        Brush gridBrush;
        Font gridFont;
        /// <summary>
        /// Target grid spacing in pixels, 30 by default; GetGridMultiplier and DrawGrid3D derive
        /// the actual spacing from it.
        /// </summary>
        int gridSize;
        /// <summary>
        /// Written by GetGridMultiplier and by DrawGrid3D on every call; neither reads it from an
        /// earlier call.
        /// </summary>
        long gridStep;

        /// <summary>
        /// Six fixed colours chosen by data index modulo 6, so curve or surface 6 shares the colour
        /// of index 0.
        /// </summary>
        Pen[] plotPens;
        Brush[] plotBrushes;

        /// <summary>
        /// Snapshot of the live view fields, written by Actualize. Grid drawing reads _limits_*,
        /// _cnx, _cny and _dist rather than the live fields, so changes to those show in the grid
        /// only after Actualize.
        /// </summary>
        public int _cnx, _cny;
        public int _dist;
        public int _rotate_x, _rotate_y, _rotate_z;
        public int _transpose_x, _transpose_y, _transpose_z;
        public double _scale_x, _scale_y, _scale_z;

        /// <summary>
        /// Snapshot point fields, also written by Actualize. OnPaint draws the axes from them and
        /// the grid code reads them.
        /// </summary>
        internal Point3D savedAxisX, savedAxisY, savedAxisZ;
        internal Point3D savedLimitX, savedLimitY, savedLimitZ, savedOrigin3D;
        internal Point2D savedReferenceA, savedReferenceB, savedOrigin2D;
        public double _limits_x, _limits_y, _limits_z;
        #endregion

        /// <summary>
        /// Sets the default view before calling Initialize. Initialize ends with Actualize, which
        /// snapshots these values, so they must be assigned first.
        /// </summary>
        public Renderer()
        {
            scale_x = scale_y = scale_z = 1;
            cnx = 100; cny = 100; dist = 500;
            rotate_x = 0; rotate_y = 0; rotate_z = 0;
            transpose_x = 0; transpose_y = 0; transpose_z = 0;
            PType = PlotType.Plot2D;
            RType = RenderType.Lines;
            METype = MouseEventType.Rotate;
            // Axes run 100 units and limit points sit 10 units out, so the 3D tick labels count
            // multiples of the limit distance along each axis.
            axisX = new Point3D(100, 0, 0);
            axisY = new Point3D(0, 100, 0);
            axisZ = new Point3D(0, 0, 100);
            limits_x = 10; limits_y = 10; limits_z = 10;
            limitX = new Point3D(limits_x, 0, 0);
            limitY = new Point3D(0, limits_y, 0);
            limitZ = new Point3D(0, 0, limits_z);

            // Default region size in pixels; the grid and axis code measures against Size.
            Size = new Size(230, 150);
            DrawGrid = true; DrawAxes = true;

            Initialize();
        }

        /// <summary>
        /// Copies view settings from another renderer. The axis and limit points are copied into new objects, and
        /// surfaces and curves are not copied. Initialize then rebuilds the pens, fonts and
        /// snapshot.
        /// </summary>
        public Renderer(Renderer r)
            : base(r)
        {
            scale_x = r.scale_x; scale_y = r.scale_y; scale_z = r.scale_z;
            cnx = r.cnx; cny = r.cny; dist = r.dist;
            rotate_x = r.rotate_x; rotate_y = r.rotate_y; rotate_z = r.rotate_z;
            transpose_x = r.transpose_x; transpose_y = r.transpose_y; transpose_z = r.transpose_z;
            PType = r.PType; RType = r.RType; METype = r.METype;
            axisX = new Point3D(r.axisX.X, r.axisX.Y, r.axisX.Z); axisY = new Point3D(r.axisY.X, r.axisY.Y, r.axisY.Z); axisZ = new Point3D(r.axisZ.X, r.axisZ.Y, r.axisZ.Z);
            limits_x = r.limits_x; limits_y = r.limits_y; limits_z = r.limits_z;
            limitX = new Point3D(r.limitX.X, r.limitX.Y, r.limitX.Z); limitY = new Point3D(r.limitY.X, r.limitY.Y, r.limitY.Z); limitZ = new Point3D(r.limitZ.X, r.limitZ.Y, r.limitZ.Z);
            DrawGrid = r.DrawGrid; DrawAxes = r.DrawAxes;

            // Initialize resets the colours (black axes on white), the grid size to 30, and the
            // origins and reference points to zero, so none of these come from r.
            Initialize();
        }

        // Публичные члены

        public int GridSize { get { return gridSize; } set { gridSize = value; } }
        /// <summary>
        /// Each set creates a new brush and pen from the colour, so axisPen and axisBrush always
        /// match axisColor.
        /// </summary>
        public Color Color_Axis { get { return axisColor; } set { axisColor = value; axisBrush = new SolidBrush(axisColor); axisPen = new Pen(axisColor); } }
        public Color Color_Plot { get { return plotColor; } set { plotColor = value; } }
        /// <summary>
        /// Setting this only stores the colour; canvasBrush, which OnPaint fills with, is built
        /// from canvasColor in Initialize.
        /// </summary>
        public Color Color_Canvas { get { return canvasColor; } set { canvasColor = value; } }

        /// <summary>
        /// Read by OnPaint on every paint. In 3D the axes are drawn before the grid ticks; in 2D
        /// the grid comes first, so the axes lie on top.
        /// </summary>
        public bool DrawGrid
        {
            get { return drawGrid; }
            set { drawGrid = value; }
        }
        bool drawGrid;

        public bool DrawAxes
        {
            get { return drawAxes; }
            set { drawAxes = value; }
        }
        bool drawAxes;

        // Частные члены

        private void Initialize()
        {
            // Six pens and six brushes in the same colour order, so GetPlotPen and GetPlotBrush
            // give matching colours for one index.
            plotPens = new Pen[] {new Pen(Color.Blue),        new Pen(Color.Red),     new Pen(Color.Green), 
                    new Pen(Color.Violet),      new Pen(Color.SandyBrown),  new Pen(Color.Brown) };

            plotBrushes = new Brush[] {new SolidBrush(Color.Blue),       new SolidBrush(Color.Red),      new SolidBrush(Color.Green), 
                      new SolidBrush(Color.Violet),     new SolidBrush(Color.SandyBrown),   new SolidBrush(Color.Brown) };

            // Goes through the property so that axisPen and axisBrush are built. canvasBrush is
            // then built from the canvas colour set just above it.
            Color_Axis = Color.Black;
            Color_Plot = Color.Black;
            Color_Canvas = Color.White;
            canvasBrush = new SolidBrush(canvasColor);
            // Uses the region's own font family at 10 points. DrawMarker scales its shapes by font
            // size / 10, so this font gives a factor of 1.
            axisFont = new Font(Font.Name, 10, FontStyle.Regular);

            // π/180; Rotate and RotateAll multiply the integer degree deltas by it before taking
            // sine and cosine.
            rad = (double)0.017453292519943295d;

            // The 2D origin and reference points start at screen (0, 0) until Transpose moves them
            // and Refresh projects them.
            referenceA = new Point2D(0, 0);
            referenceB = new Point2D(0, 0);
            origin2D = new Point2D(0, 0);
            origin3D = new Point3D(0, 0, 0);

            lastMousePosition = new Point();
            mouseDownPosition = new Point();

            gridSize = 30;
            gridPen = new Pen(Color.LightGray);
            gridBrush = new SolidBrush(Color.Gray);
            gridFont = new Font(Font.Name, 8, FontStyle.Regular);
            // Runs last so the snapshot holds every value set above, and the grid code never reads
            // unset saved fields.
            Actualize();
        }

        /// <summary>
        /// Copies the live view state into the snapshot fields. OnMouseMove calls it after each 2D
        /// scale step so the grid spacing follows the zoom; its other drag branches do not call it.
        /// </summary>
        public void Actualize()
        {
            _cnx = cnx;
            _cny = cny;
            _dist = dist;

            _rotate_x = rotate_x;
            _rotate_y = rotate_y;
            _rotate_z = rotate_z;

            _transpose_x = transpose_x;
            _transpose_y = transpose_y;
            _transpose_z = transpose_z;

            _scale_x = scale_x;
            _scale_y = scale_y;
            _scale_z = scale_z;

            savedAxisX = axisX;
            savedAxisY = axisY;
            savedAxisZ = axisZ;

            savedLimitX = limitX;
            savedLimitY = limitY;
            savedLimitZ = limitZ;
            savedOrigin3D = origin3D;
            savedReferenceA = referenceA;
            savedReferenceB = referenceB;
            savedOrigin2D = origin2D;

            _limits_x = limits_x;
            _limits_y = limits_y;
            _limits_z = limits_z;
        }

        //Рассчитывает расстояние между клеточками сетки
        private double GetGridMultiplier(double limit)
        {
            // Returns r, the number of units one grid cell spans, so a cell is r × limit pixels
            // wide. It starts from gridSize / limit rounded to a whole number, widens it by the
            // integer quotient gridSize / gridStep, and rounds any r above 1 up to a power of two.
            // Example: gridSize 30, limit 10: 30/10 = 3, gridStep = 30, 30/30 = 1 leaves r at 3,
            // then r rounds up to 4, so a cell spans 4 units, 40 pixels.
            double r = Convert.ToInt64(gridSize / limit);
            // When limit is more than twice gridSize, the rounded ratio is 0. Halving mult until
            // gridSize / limit / mult rounds to at least 1 yields a fraction instead. Example:
            // limit 100: 0.3 rounds to 0, mult 0.5 gives 0.6, which rounds to 1, so r = 0.5 and a
            // cell is 50 pixels.
            if (r < 1)
            {
                double mult = 1.0d;
                while (Convert.ToInt64(gridSize / limit / mult) < 1)
                    mult /= 2;
                r = mult;
            }

            // gridStep is truncated to a whole number. The test below uses integer division, so it
            // changes r only when gridStep is at most half of gridSize.
            gridStep = (long)(limit * r);

            if (gridSize / gridStep > 1)
                r *= gridSize / gridStep;

            // Rounds r up to the next power of two, e.g. 3 → 4 and 5 → 8; exact powers of two stay
            // as they are.
            if (r > 1)
            {
                double mult = 1.0d;
                while (mult < r)
                    mult *= 2;
                r = mult;
            }

            return r;
        }

        /// <summary>
        /// Zero and negative even numbers also pass, so vertical labels fall on indices …, -2, 0,
        /// 2, …, one on every second line.
        /// </summary>
        private bool IsEven(long value)
        {
            return value % 2 == 0;
        }

        private void DrawVerticalGridLines(PaintEventArgs e)
        {
            // Vertical lines are spaced r × _limits_y pixels apart, counted out from the origin,
            // and line index k is labelled k × r. Example: _limits_y 10 gives r = 4, so lines fall
            // 40 pixels apart and the even indices read 0, 8, 16.
            double r = GetGridMultiplier(_limits_y);
            long lastIndex, firstIndex, labelHeight, index;
            int x;
            double value;

            // Range of line indices that fit on screen; the cast to long truncates toward zero.
            // Example: width 230, origin x 115, spacing 40: lastIndex = 115/40 → 2 and firstIndex
            // = -115/40 → -2, giving five lines at x = 35 to 195.
            lastIndex = (long)((this.Size.Width - savedOrigin2D.ScreenX) / (r * _limits_y));
            firstIndex = (long)(-savedOrigin2D.ScreenX / (r * _limits_y));
            // The height of a fixed table string is measured so that the labels sit just above the
            // bottom edge.
            labelHeight = (long)(e.Graphics.MeasureString(StringTable.Get(-675077299), gridFont).Height);

            for (index = firstIndex; index <= lastIndex; index++)
            {
                x = (int)(index * r * _limits_y) + savedOrigin2D.ScreenX;
                CustomLineDrawing(e, gridPen, x, 0, x, this.Size.Height);

                if (IsEven(index))
                {
                    value = index * r;
                    // Text positions add the clip rectangle's X and Y, as every DrawString and
                    // Fill call in this class does.
                    e.Graphics.DrawString(value.ToString(), gridFont, gridBrush, e.ClipRectangle.X + x, e.ClipRectangle.Y + this.Size.Height - labelHeight);
                }
            }
        }

        private void DrawHorizontalGridLines(PaintEventArgs e)
        {
            // Same scheme along y, using _limits_x for the spacing. Every horizontal line gets a
            // label, not only the even ones.
            double r = GetGridMultiplier(_limits_x);
            long lastIndex, firstIndex, index;
            int y;
            double value;

            lastIndex = (long)((this.Size.Height - savedOrigin2D.ScreenY) / (r * _limits_x));
            firstIndex = (long)(-savedOrigin2D.ScreenY / (r * _limits_x));

            for (index = firstIndex; index <= lastIndex; index++)
            {
                y = (int)(index * r * _limits_x) + savedOrigin2D.ScreenY;
                CustomLineDrawing(e, gridPen, 0, y, this.Size.Width, y);

                value = -index * r;
                e.Graphics.DrawString(value.ToString(), gridFont, gridBrush, e.ClipRectangle.X, e.ClipRectangle.Y + y);
            }
        }

        private void DrawGrid2D(PaintEventArgs e)
        {
            DrawVerticalGridLines(e);
            DrawHorizontalGridLines(e);
        }

        private void DrawGrid3D(PaintEventArgs e)
        {
            // Puts tick dots and labels along the three projected axes. r is gridSize / _limits_x
            // rounded to an int, and gridStep = _limits_x × r truncated. If gridStep is 0 it falls
            // back to the control height, so the loop below never steps by zero. Example:
            // _limits_x 10 gives r 3 and gridStep 30.
            double r = Convert.ToInt32(gridSize / _limits_x);
            gridStep = (int)(_limits_x * r);
            if (gridStep == 0)
                gridStep = this.Size.Height;

            // Perspective divisors for the three limit points: Z / distance + 1. A larger Z gives
            // a larger divisor and a shorter screen offset.
            double kx = (double)savedLimitX.Z / _dist + 1;
            double ky = (double)savedLimitY.Z / _dist + 1;
            double kz = (double)savedLimitZ.Z / _dist + 1;

            // Screen offset from the projected origin to each limit point; y is subtracted because
            // screen y grows downward. A tick labelled v is drawn at the origin's screen position
            // plus v times this offset.
            double xAxisX = _cnx - savedOrigin3D.ScreenX + ((double)(savedLimitX.X) / kx);
            double yAxisX = _cnx - savedOrigin3D.ScreenX + ((double)(savedLimitY.X) / ky);
            double zAxisX = _cnx - savedOrigin3D.ScreenX + ((double)(savedLimitZ.X) / kz);

            double xAxisY = _cny - savedOrigin3D.ScreenY - ((double)(savedLimitX.Y) / kx);
            double yAxisY = _cny - savedOrigin3D.ScreenY - ((double)(savedLimitY.Y) / ky);
            double zAxisY = _cny - savedOrigin3D.ScreenY - ((double)(savedLimitZ.Y) / kz);

            // The tick count comes only from the length of the X axis, from origin3D to the X axis
            // endpoint, truncated. The same label values are used on all three axes.
            int length = (int)(System.Math.Sqrt((savedAxisX.X - savedOrigin3D.X) * (savedAxisX.X - savedOrigin3D.X) + (savedAxisX.Y - savedOrigin3D.Y) * (savedAxisX.Y - savedOrigin3D.Y) + (savedAxisX.Z - savedOrigin3D.Z) * (savedAxisX.Z - savedOrigin3D.Z)));

            long step;
            double value;
            for (step = gridStep; step <= length; step += gridStep)
            {
                // value = step × r / gridStep, so the labels are multiples of r. Example: length
                // 100, gridStep 30, r 3: steps 30, 60 and 90 give labels 3, 6 and 9.
                value = step * r / gridStep;

                // Each axis gets a 2×2 dot with its label value drawn beside it.
                e.Graphics.FillEllipse(axisBrush, e.ClipRectangle.X + Convert.ToInt32(xAxisX * value + savedOrigin3D.ScreenX), e.ClipRectangle.Y + Convert.ToInt32(xAxisY * value + savedOrigin3D.ScreenY), 2, 2);
                e.Graphics.DrawString(value.ToString(), gridFont, gridBrush, e.ClipRectangle.X + Convert.ToInt32(xAxisX * value + savedOrigin3D.ScreenX), e.ClipRectangle.Y + Convert.ToInt32(xAxisY * value + savedOrigin3D.ScreenY));

                e.Graphics.FillEllipse(axisBrush, e.ClipRectangle.X + Convert.ToInt32(yAxisX * value + savedOrigin3D.ScreenX), e.ClipRectangle.Y + Convert.ToInt32(yAxisY * value + savedOrigin3D.ScreenY), 2, 2);
                e.Graphics.DrawString(value.ToString(), gridFont, gridBrush, e.ClipRectangle.X + Convert.ToInt32(yAxisX * value + savedOrigin3D.ScreenX), e.ClipRectangle.Y + Convert.ToInt32(yAxisY * value + savedOrigin3D.ScreenY));

                e.Graphics.FillEllipse(axisBrush, e.ClipRectangle.X + Convert.ToInt32(zAxisX * value + savedOrigin3D.ScreenX), e.ClipRectangle.Y + Convert.ToInt32(zAxisY * value + savedOrigin3D.ScreenY), 2, 2);
                e.Graphics.DrawString(value.ToString(), gridFont, gridBrush, e.ClipRectangle.X + Convert.ToInt32(zAxisX * value + savedOrigin3D.ScreenX), e.ClipRectangle.Y + Convert.ToInt32(zAxisY * value + savedOrigin3D.ScreenY));
            }
        }

        private Pen GetPlotPen(int index)
        {
            // Data index modulo 6 selects the colour, so any non-negative index is valid.
            return plotPens[index % 6];
        }

        private Brush GetPlotBrush(int index)
        {
            return plotBrushes[index % 6];
        }

        //Отрисовка
        public override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Clears the full control size, placed at the clip rectangle's origin like every other
            // drawing call here.
            e.Graphics.FillRectangle(canvasBrush, new Rectangle(e.ClipRectangle.X, e.ClipRectangle.Y, this.Size.Width, this.Size.Height));

            int j, i, s;

            if (PType == PlotType.Plot3D)
            {
                if (DrawAxes)
                {
                    // Each axis is drawn from the projected origin to its projected endpoint and
                    // labelled at the endpoint with a table string; the origin gets its own label.
                    CustomLineDrawing(e, axisPen, savedOrigin3D.ScreenX, savedOrigin3D.ScreenY, savedAxisX.ScreenX, savedAxisX.ScreenY);
                    e.Graphics.DrawString(StringTable.Get(-675077291), axisFont, axisBrush, e.ClipRectangle.X + savedAxisX.ScreenX, e.ClipRectangle.Y + savedAxisX.ScreenY);
                    CustomLineDrawing(e, axisPen, savedOrigin3D.ScreenX, savedOrigin3D.ScreenY, savedAxisY.ScreenX, savedAxisY.ScreenY);
                    e.Graphics.DrawString(StringTable.Get(-675077283), axisFont, axisBrush, e.ClipRectangle.X + savedAxisY.ScreenX, e.ClipRectangle.Y + savedAxisY.ScreenY);
                    CustomLineDrawing(e, axisPen, savedOrigin3D.ScreenX, savedOrigin3D.ScreenY, savedAxisZ.ScreenX, savedAxisZ.ScreenY);
                    e.Graphics.DrawString(StringTable.Get(-675077275), axisFont, axisBrush, e.ClipRectangle.X + savedAxisZ.ScreenX, e.ClipRectangle.Y + savedAxisZ.ScreenY);

                    e.Graphics.DrawString(StringTable.Get(-675077267), axisFont, axisBrush, e.ClipRectangle.X + savedOrigin3D.ScreenX, e.ClipRectangle.Y + savedOrigin3D.ScreenY);
                }
                if (DrawGrid)
                    DrawGrid3D(e);

                if (surfaces != null)
                {
                    if (RType == RenderType.Lines)
                    {
                        // Surfaces are drawn from the last index down to 0, so surface 0 is
                        // painted over the others.
                        for (i = surfaces.Length - 1; i >= 0; i--)
                        {
                            if (surfaces[i] != null)
                            {
                                // A point counts only if its Z is above -dist, where the divisor Z
                                // / dist + 1 used in DrawGrid3D is still positive.
                                for (j = surfaces[i].GetLength(0) - 1; j >= 0; j--)
                                {
                                    for (s = surfaces[i].GetLength(1) - 1; s >= 0; s--)
                                        if (surfaces[i][j, s] != null && surfaces[i][j, s].Z > -dist)
                                        {
                                            // Each point draws its edge to the next row and to the
                                            // next column, so every mesh edge is drawn once. An
                                            // edge is skipped when either end is null or at or
                                            // below -dist.
                                            if (j + 1 < surfaces[i].GetLength(0) && surfaces[i][j + 1, s] != null && surfaces[i][j + 1, s].Z > -dist)
                                                CustomLineDrawing(e, GetPlotPen(i), surfaces[i][j, s].ScreenX, surfaces[i][j, s].ScreenY, surfaces[i][j + 1, s].ScreenX, surfaces[i][j + 1, s].ScreenY);

                                            if (s + 1 < surfaces[i].GetLength(1) && surfaces[i][j, s + 1] != null && surfaces[i][j, s + 1].Z > -dist)
                                                CustomLineDrawing(e, GetPlotPen(i), surfaces[i][j, s].ScreenX, surfaces[i][j, s].ScreenY, surfaces[i][j, s + 1].ScreenX, surfaces[i][j, s + 1].ScreenY);
                                        }
                                }
                            }
                        }
                    }
                    else if (RType == RenderType.Points)
                    {
                        for (i = surfaces.Length - 1; i >= 0; i--)
                        {
                            if (surfaces[i] != null)
                            {
                                for (j = surfaces[i].GetLength(0) - 1; j >= 0; j--)
                                {
                                    for (s = surfaces[i].GetLength(1) - 1; s >= 0; s--)
                                        if (surfaces[i][j, s] != null && surfaces[i][j, s].Z > -dist)
                                        {
                                            // The -1 offset centres the 2×2 dot on the point.
                                            e.Graphics.FillEllipse(GetPlotBrush(i), e.ClipRectangle.X + surfaces[i][j, s].ScreenX - 1, e.ClipRectangle.Y + surfaces[i][j, s].ScreenY - 1, 2, 2);
                                        }
                                }
                            }
                        }
                    }
                }
                return;
            }

            // 2D branch: the grid is drawn first so the axis lines and their labels lie on top.
            if (PType == PlotType.Plot2D)
            {
                if (DrawGrid)
                    DrawGrid2D(e);

                if (DrawAxes)
                {
                    // The X axis runs through origin2D across the full width, with its label 12
                    // pixels in from the right edge; the Y axis spans the full height, labelled at
                    // the top.
                    CustomLineDrawing(e, axisPen, 0, savedOrigin2D.ScreenY, this.Size.Width, savedOrigin2D.ScreenY);
                    e.Graphics.DrawString(StringTable.Get(-675077291), axisFont, axisBrush, e.ClipRectangle.X + this.Size.Width - 12, e.ClipRectangle.Y + savedOrigin2D.ScreenY);

                    CustomLineDrawing(e, axisPen, savedOrigin2D.ScreenX, 0, savedOrigin2D.ScreenX, this.Size.Height);
                    e.Graphics.DrawString(StringTable.Get(-675077283), axisFont, axisBrush, e.ClipRectangle.X + savedOrigin2D.ScreenX, e.ClipRectangle.Y);
                }

                if (curves != null)
                {
                    if (RType == RenderType.Lines)
                    {
                        for (i = curves.Length - 1; i >= 0; i--)
                        {
                            if (curves[i] != null)
                            {
                                // Starts at the second-to-last point and joins each point to the
                                // one after it. A LabelPoint2D gets its marker instead of the
                                // segment to its successor, so the line reaches a label point but
                                // does not leave it; a null successor also leaves a gap.
                                for (s = curves[i].Length - 1 - 1; s >= 0; s--)
                                    if (curves[i][s] != null)
                                    {
                                        if (curves[i][s] is LabelPoint2D)
                                            DrawMarker(e, curves[i][s] as LabelPoint2D);
                                        else if (curves[i][s + 1] != null)
                                            CustomLineDrawing(e, GetPlotPen(i), curves[i][s].ScreenX, curves[i][s].ScreenY, curves[i][s + 1].ScreenX, curves[i][s + 1].ScreenY);
                                    }

                                // The loop never reaches the last point, so its marker is drawn
                                // here. Reading index Length - 1 is why each curve needs at least
                                // one point.
                                if (curves[i][curves[i].Length - 1] != null && curves[i][curves[i].Length - 1] is LabelPoint2D)
                                    DrawMarker(e, curves[i][curves[i].Length - 1] as LabelPoint2D);
                            }
                        }
                    }
                    else if (RType == RenderType.Points)
                    {
                        for (i = curves.Length - 1; i >= 0; i--)
                        {
                            if (curves[i] != null)
                            {
                                // Every non-null point gets a dot, and label points get their
                                // marker on top of it.
                                for (s = curves[i].Length - 1; s >= 0; s--)
                                    if (curves[i][s] != null)
                                    {
                                        e.Graphics.FillEllipse(GetPlotBrush(i), e.ClipRectangle.X + curves[i][s].ScreenX - 1, e.ClipRectangle.Y + curves[i][s].ScreenY - 1, 2, 2);
                                        if (curves[i][s] is LabelPoint2D)
                                            DrawMarker(e, curves[i][s] as LabelPoint2D);
                                    }
                            }
                        }
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Draws one label point's marker at its screen position, using the point's own font size
        /// and colour when they are set and the axis font, pen and brush otherwise. Shapes scale
        /// with the chosen font size.
        /// </summary>
        internal void DrawMarker(PaintEventArgs e, LabelPoint2D point)
        {
            Font font;
            // float.MinValue marks an unset size. Otherwise a new font is made at that size, in
            // the axis font's family and style.
            if (point.FontSize != float.MinValue)
                font = new Font(axisFont.Name, point.FontSize, axisFont.Style);
            else
                font = axisFont;

            Brush brush;
            // Color.Empty marks no marker colour; then the axis brush and pen are used.
            if (point.MarkerColor != System.Drawing.Color.Empty)
                brush = new SolidBrush(point.MarkerColor);
            else
                brush = axisBrush;

            Pen pen;
            if (point.MarkerColor != System.Drawing.Color.Empty)
                pen = new Pen(point.MarkerColor);
            else
                pen = axisPen;

            // Shape scale factor, font size / 10: the default 10-point axis font gives 1. Example:
            // a 20-point font gives i = 2, so the outline circle is 12 pixels across.
            float i = font.Size / 10;

            string marker = point.Marker;
            // The marker string is compared with table strings; each match selects a drawn shape,
            // and a string that matches none is drawn as text.
            if (marker == StringTable.Get(-675077259))
            {
                // Outline circle 6i across, centred on the point.
                e.Graphics.DrawEllipse(pen, e.ClipRectangle.X + point.ScreenX - (int)(3 * i), e.ClipRectangle.Y + point.ScreenY - (int)(3 * i), (int)(6 * i), (int)(6 * i));
            }
            else if (marker == StringTable.Get(-675077291))
            {
                // Two diagonals across a 6i square, forming an X.
                e.Graphics.DrawLine(pen, e.ClipRectangle.X + point.ScreenX - (int)(3 * i), e.ClipRectangle.Y + point.ScreenY - (int)(3 * i), e.ClipRectangle.X + point.ScreenX + (int)(3 * i), e.ClipRectangle.Y + point.ScreenY + (int)(3 * i));
                e.Graphics.DrawLine(pen, e.ClipRectangle.X + point.ScreenX - (int)(3 * i), e.ClipRectangle.Y + point.ScreenY + (int)(3 * i), e.ClipRectangle.X + point.ScreenX + (int)(3 * i), e.ClipRectangle.Y + point.ScreenY - (int)(3 * i));
            }
            else if (marker == StringTable.Get(-675077251))
            {
                // Five segments through (0,-3), (2,3), (-3,-1), (3,-1), (-2,3) and back to the
                // start, in units of i, tracing a five-pointed star.
                e.Graphics.DrawLine(pen, e.ClipRectangle.X + point.ScreenX + (int)(0 * i), e.ClipRectangle.Y + point.ScreenY - (int)(3 * i), e.ClipRectangle.X + point.ScreenX + (int)(2 * i), e.ClipRectangle.Y + point.ScreenY + (int)(3 * i));
                e.Graphics.DrawLine(pen, e.ClipRectangle.X + point.ScreenX + (int)(2 * i), e.ClipRectangle.Y + point.ScreenY + (int)(3 * i), e.ClipRectangle.X + point.ScreenX - (int)(3 * i), e.ClipRectangle.Y + point.ScreenY - (int)(1 * i));

                e.Graphics.DrawLine(pen, e.ClipRectangle.X + point.ScreenX - (int)(3 * i), e.ClipRectangle.Y + point.ScreenY - (int)(1 * i), e.ClipRectangle.X + point.ScreenX + (int)(3 * i), e.ClipRectangle.Y + point.ScreenY - (int)(1 * i));
                e.Graphics.DrawLine(pen, e.ClipRectangle.X + point.ScreenX + (int)(3 * i), e.ClipRectangle.Y + point.ScreenY - (int)(1 * i), e.ClipRectangle.X + point.ScreenX - (int)(2 * i), e.ClipRectangle.Y + point.ScreenY + (int)(3 * i));
                e.Graphics.DrawLine(pen, e.ClipRectangle.X + point.ScreenX - (int)(2 * i), e.ClipRectangle.Y + point.ScreenY + (int)(3 * i), e.ClipRectangle.X + point.ScreenX + (int)(0 * i), e.ClipRectangle.Y + point.ScreenY - (int)(3 * i));
            }
            else if (marker == StringTable.Get(-675077371))
            {
                // Filled disc 4i across, centred on the point.
                e.Graphics.FillEllipse(brush, e.ClipRectangle.X + point.ScreenX - (int)(2 * i), e.ClipRectangle.Y + point.ScreenY - (int)(2 * i), (int)(4 * i), (int)(4 * i));
            }
            else if (marker == StringTable.Get(-675077363))
            {
                // Plus sign with arms 4i long on each side of the point.
                e.Graphics.DrawLine(pen, e.ClipRectangle.X + point.ScreenX - (int)(4 * i), e.ClipRectangle.Y + point.ScreenY, e.ClipRectangle.X + point.ScreenX + (int)(4 * i), e.ClipRectangle.Y + point.ScreenY);
                e.Graphics.DrawLine(pen, e.ClipRectangle.X + point.ScreenX, e.ClipRectangle.Y + point.ScreenY - (int)(4 * i), e.ClipRectangle.X + point.ScreenX, e.ClipRectangle.Y + point.ScreenY + (int)(4 * i));
            }
            else
            {
                // The marker string itself is drawn as text with the chosen font and brush, with
                // its top-left corner at the point.
                e.Graphics.DrawString(point.Marker, font, brush, e.ClipRectangle.X + point.ScreenX, e.ClipRectangle.Y + point.ScreenY);
            }
        }

        /// <summary>
        /// Starts a drag. Both positions record the press point; only lastMousePosition moves as
        /// the drag goes on.
        /// </summary>
        public override void OnMouseDown(MouseEventArgs e)
        {
            IsClicked = true;
            lastMousePosition = new Point(e.X, e.Y);
            mouseDownPosition = new Point(e.X, e.Y);
            base.OnMouseDown(e);
        }

        /// <summary>
        /// During a drag, turns each move event into one incremental transform, based on the change
        /// since the previous event.
        /// </summary>
        public override void OnMouseMove(MouseEventArgs e)
        {
            if (IsClicked)
            {
                if (PType == PlotType.Plot3D)
                {
                    // Vertical movement feeds the first angle and horizontal movement the second,
                    // one degree per pixel.
                    if (METype == MouseEventType.Rotate)
                        Rotate(lastMousePosition.Y - e.Y, lastMousePosition.X - e.X, 0);
                    else if (METype == MouseEventType.Scale || e.Button == MouseButtons.Right)
                    {
                        if (lastMousePosition.Y - e.Y > 0)
                            Scale(1.1, 1.1, 1.1);
                        else
                            Scale(0.9, 0.9, 0.9);
                    }
                    else if (METype == MouseEventType.Scroll)
                        Transpose(-(lastMousePosition.X - e.X), lastMousePosition.Y - e.Y, 0);
                }
                else if (PType == PlotType.Plot2D)
                {
                    if (METype == MouseEventType.Scroll || METype == MouseEventType.Rotate)
                        Transpose(-(lastMousePosition.X - e.X), lastMousePosition.Y - e.Y, 0);
                    else if (METype == MouseEventType.Scale)
                    {
                        if (lastMousePosition.Y - e.Y > 0)
                            Scale(1.1, 1.1, 0);
                        else
                            Scale(0.9, 0.9, 0);
                        // Snapshots the new limits so the 2D grid spacing follows the zoom on the
                        // next paint.
                        Actualize();
                    }
                }

                // The next event measures from here. Refresh recomputes screen coordinates for
                // this renderer's own data and axes; it does not paint.
                lastMousePosition = new Point(e.X, e.Y);
                Refresh();
            }
            // The base handler runs on every move, whether or not a drag is in progress.
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Same dispatch as OnMouseMove, but it transforms the supplied curve and surface sets
        /// instead of this renderer's fields, so several data sets share one view. It does not call
        /// base.OnMouseMove. The Refresh at the end projects only this renderer's own data and
        /// axes, not the sets.
        /// </summary>
        internal void HandleMouseMove(MouseEventArgs e, Point2D[][][] curveSets, Point3D[][][,] surfaceSets)
        {
            if (IsClicked)
            {
                if (PType == PlotType.Plot3D)
                {
                    if (METype == MouseEventType.Rotate)
                        RotateAll(lastMousePosition.Y - e.Y, lastMousePosition.X - e.X, 0, surfaceSets);
                    else if (METype == MouseEventType.Scale || e.Button == MouseButtons.Right)
                    {
                        if (lastMousePosition.Y - e.Y > 0)
                            ScaleAll(1.1, 1.1, 1.1, curveSets, surfaceSets);
                        else
                            ScaleAll(0.9, 0.9, 0.9, curveSets, surfaceSets);
                    }
                    else if (METype == MouseEventType.Scroll)
                        TransposeAll(-(lastMousePosition.X - e.X), lastMousePosition.Y - e.Y, 0, curveSets, surfaceSets);
                }
                else if (PType == PlotType.Plot2D)
                {
                    if (METype == MouseEventType.Scroll || METype == MouseEventType.Rotate)
                        TransposeAll(-(lastMousePosition.X - e.X), lastMousePosition.Y - e.Y, 0, curveSets, surfaceSets);
                    else if (METype == MouseEventType.Scale)
                    {
                        if (lastMousePosition.Y - e.Y > 0)
                            ScaleAll(1.1, 1.1, 0, curveSets, surfaceSets);
                        else
                            ScaleAll(0.9, 0.9, 0, curveSets, surfaceSets);
                        Actualize();
                    }
                }
                lastMousePosition = new Point(e.X, e.Y);
                Refresh();
            }
        }

        /// <summary>
        /// Only a 2D drag that ends away from its press point asks for re-evaluation; a click in
        /// place or any 3D drag does not. IsClicked is cleared afterwards in every case.
        /// </summary>
        public override void OnMouseUp(MouseEventArgs e)
        {
            if (IsClicked && PType == PlotType.Plot2D)
                if (mouseDownPosition.X != e.X || mouseDownPosition.Y != e.Y)
                    RequestForEvaluation();
            IsClicked = false;
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Adds the angles, in degrees, to the running totals, then turns every non-null surface
        /// point, the axis endpoints and the limit points about origin3D. Sine and cosine are
        /// computed once per call. Curves and origin3D are not turned, so the pivot stays put.
        /// </summary>
        public void Rotate(int _a, int _b, int _c)
        {
            rotate_x += _a;
            rotate_y += _b;
            rotate_z += _c;

            double sx, cx, sy, cy, sz, cz;

            // Each angle is converted to radians; the sine and cosine of _a, _b and _c are passed
            // to Point3D.Rotate in that order.
            sx = System.Math.Sin(_a * rad);
            cx = System.Math.Cos(_a * rad);

            sy = System.Math.Sin(_b * rad);
            cy = System.Math.Cos(_b * rad);

            sz = System.Math.Sin(_c * rad);
            cz = System.Math.Cos(_c * rad);

            if (surfaces != null)
            {
                for (int i = surfaces.Length - 1; i >= 0; i--)
                    if (surfaces[i] != null)
                        for (int j = surfaces[i].GetLength(0) - 1; j >= 0; j--)
                            for (int s = surfaces[i].GetLength(1) - 1; s >= 0; s--)
                                if (surfaces[i][j, s] != null)
                                    surfaces[i][j, s].Rotate(sx, cx, sy, cy, sz, cz, origin3D);
            }

            axisX.Rotate(sx, cx, sy, cy, sz, cz, origin3D);
            axisY.Rotate(sx, cx, sy, cy, sz, cz, origin3D);
            axisZ.Rotate(sx, cx, sy, cy, sz, cz, origin3D);

            limitX.Rotate(sx, cx, sy, cy, sz, cz, origin3D);
            limitY.Rotate(sx, cx, sy, cy, sz, cz, origin3D);
            limitZ.Rotate(sx, cx, sy, cy, sz, cz, origin3D);
        }

        /// <summary>
        /// Same as Rotate, applied to every grid of every set in surfaceSets, which must not be
        /// null since its length is read without a check. Curves are not rotated.
        /// </summary>
        internal void RotateAll(int _a, int _b, int _c, Point3D[][][,] surfaceSets)
        {
            rotate_x += _a;
            rotate_y += _b;
            rotate_z += _c;

            double sx, cx, sy, cy, sz, cz;

            sx = System.Math.Sin(_a * rad);
            cx = System.Math.Cos(_a * rad);

            sy = System.Math.Sin(_b * rad);
            cy = System.Math.Cos(_b * rad);

            sz = System.Math.Sin(_c * rad);
            cz = System.Math.Cos(_c * rad);

            for (int i = 0; i < surfaceSets.Length; i++)
            {
                if (surfaceSets[i] != null)
                    for (int j = surfaceSets[i].Length - 1; j >= 0; j--)
                        if (surfaceSets[i][j] != null)
                            for (int s = surfaceSets[i][j].GetLength(0) - 1; s >= 0; s--)
                                for (int q = surfaceSets[i][j].GetLength(1) - 1; q >= 0; q--)
                                    if (surfaceSets[i][j][s, q] != null)
                                        surfaceSets[i][j][s, q].Rotate(sx, cx, sy, cy, sz, cz, origin3D);
            }

            axisX.Rotate(sx, cx, sy, cy, sz, cz, origin3D);
            axisY.Rotate(sx, cx, sy, cy, sz, cz, origin3D);
            axisZ.Rotate(sx, cx, sy, cy, sz, cz, origin3D);

            limitX.Rotate(sx, cx, sy, cy, sz, cz, origin3D);
            limitY.Rotate(sx, cx, sy, cy, sz, cz, origin3D);
            limitZ.Rotate(sx, cx, sy, cy, sz, cz, origin3D);
        }

        /// <summary>
        /// Multiplies the running scale and the limits by the factors, then scales the data about
        /// the pivot. In 3D the limit points move but the axis endpoints do not, so the axes keep
        /// their length while the DrawGrid3D tick spacing changes. Example: three zoom-in steps
        /// make limits_x 10 × 1.1³ = 13.31.
        /// </summary>
        public void Scale(double _a, double _b, double _c)
        {
            scale_x *= _a;
            scale_y *= _b;
            scale_z *= _c;

            limits_x *= _a;
            limits_y *= _b;
            limits_z *= _c;

            if (PType == PlotType.Plot3D)
            {
                if (surfaces != null)
                {
                    for (int i = surfaces.Length - 1; i >= 0; i--)
                        if (surfaces[i] != null)
                            for (int j = surfaces[i].GetLength(0) - 1; j >= 0; j--)
                                for (int s = surfaces[i].GetLength(1) - 1; s >= 0; s--)
                                    if (surfaces[i][j, s] != null)
                                        surfaces[i][j, s].Scale(_a, _b, _c, origin3D);
                }

                limitX.Scale(_a, _b, _c, origin3D);
                limitY.Scale(_a, _b, _c, origin3D);
                limitZ.Scale(_a, _b, _c, origin3D);
            }
            else if (PType == PlotType.Plot2D)
            {
                if (curves != null)
                {
                    for (int i = curves.Length - 1; i >= 0; i--)
                        if (curves[i] != null)
                            for (int j = curves[i].Length - 1; j >= 0; j--)
                                if (curves[i][j] != null)
                                    curves[i][j].Scale(_b, _a, origin2D);
                }
            }
        }

        /// <summary>
        /// Same bookkeeping as Scale over the supplied sets; in 2D the curve factors are passed in
        /// the order (_a, _b). surfaceSets must be non-null in 3D and curveSets in 2D, as both are
        /// read without a check.
        /// </summary>
        internal void ScaleAll(double _a, double _b, double _c, Point2D[][][] curveSets, Point3D[][][,] surfaceSets)
        {
            scale_x *= _a;
            scale_y *= _b;
            scale_z *= _c;

            limits_x *= _a;
            limits_y *= _b;
            limits_z *= _c;

            if (PType == PlotType.Plot3D)
            {
                for (int i = 0; i < surfaceSets.Length; i++)
                {
                    if (surfaceSets[i] != null)
                        for (int j = surfaceSets[i].Length - 1; j >= 0; j--)
                            if (surfaceSets[i][j] != null)
                                for (int s = surfaceSets[i][j].GetLength(0) - 1; s >= 0; s--)
                                    for (int q = surfaceSets[i][j].GetLength(1) - 1; q >= 0; q--)
                                        if (surfaceSets[i][j][s, q] != null)
                                            surfaceSets[i][j][s, q].Scale(_a, _b, _c, origin3D);
                }

                limitX.Scale(_a, _b, _c, origin3D);
                limitY.Scale(_a, _b, _c, origin3D);
                limitZ.Scale(_a, _b, _c, origin3D);
            }
            else if (PType == PlotType.Plot2D)
            {
                {
                    for (int i = 0; i < curveSets.Length; i++)
                        if (curveSets[i] != null)
                            for (int j = curveSets[i].Length - 1; j >= 0; j--)
                                if (curveSets[i][j] != null)
                                    for (int s = curveSets[i][j].Length - 1; s >= 0; s--)
                                        if (curveSets[i][j][s] != null)
                                            curveSets[i][j][s].Scale(_a, _b, origin2D);
                }
            }
        }

        /// <summary>
        /// Moves the data, axes, limit points and origin by one offset, so later rotations and
        /// scalings pivot on the moved origin. In 2D only _a and _b are applied, to the curves, the
        /// reference points and origin2D, while transpose_z still adds up _c.
        /// </summary>
        public void Transpose(int _a, int _b, int _c)
        {
            transpose_x += _a;
            transpose_y += _b;
            transpose_z += _c;

            if (PType == PlotType.Plot3D)
            {
                if (surfaces != null)
                {
                    for (int i = surfaces.Length - 1; i >= 0; i--)
                        if (surfaces[i] != null)
                            for (int j = surfaces[i].GetLength(0) - 1; j >= 0; j--)
                                for (int s = surfaces[i].GetLength(1) - 1; s >= 0; s--)
                                    if (surfaces[i][j, s] != null)
                                        surfaces[i][j, s].Translate(_a, _b, _c);
                }

                axisX.Translate(_a, _b, _c);
                axisY.Translate(_a, _b, _c);
                axisZ.Translate(_a, _b, _c);

                limitX.Translate(_a, _b, _c);
                limitY.Translate(_a, _b, _c);
                limitZ.Translate(_a, _b, _c);

                origin3D.Translate(_a, _b, _c);
            }
            else if (PType == PlotType.Plot2D)
            {
                if (curves != null)
                {
                    for (int i = curves.Length - 1; i >= 0; i--)
                        if (curves[i] != null)
                            for (int j = curves[i].Length - 1; j >= 0; j--)
                                if (curves[i][j] != null)
                                    curves[i][j].Translate(_a, _b);
                }

                referenceA.Translate(_a, _b);
                referenceB.Translate(_a, _b);
                origin2D.Translate(_a, _b);
            }
        }

        /// <summary>
        /// Same as Transpose over every grid or curve in the supplied sets. surfaceSets must be
        /// non-null in 3D and curveSets in 2D.
        /// </summary>
        internal void TransposeAll(int _a, int _b, int _c, Point2D[][][] curveSets, Point3D[][][,] surfaceSets)
        {
            transpose_x += _a;
            transpose_y += _b;
            transpose_z += _c;

            if (PType == PlotType.Plot3D)
            {
                for (int i = 0; i < surfaceSets.Length; i++)
                {
                    if (surfaceSets[i] != null)
                        for (int j = surfaceSets[i].Length - 1; j >= 0; j--)
                            if (surfaceSets[i][j] != null)
                                for (int s = surfaceSets[i][j].GetLength(0) - 1; s >= 0; s--)
                                    for (int q = surfaceSets[i][j].GetLength(1) - 1; q >= 0; q--)
                                        if (surfaceSets[i][j][s, q] != null)
                                            surfaceSets[i][j][s, q].Translate(_a, _b, _c);
                }
                axisX.Translate(_a, _b, _c);
                axisY.Translate(_a, _b, _c);
                axisZ.Translate(_a, _b, _c);

                limitX.Translate(_a, _b, _c);
                limitY.Translate(_a, _b, _c);
                limitZ.Translate(_a, _b, _c);

                origin3D.Translate(_a, _b, _c);
            }
            else if (PType == PlotType.Plot2D)
            {
                {
                    for (int i = 0; i < curveSets.Length; i++)
                        if (curveSets[i] != null)
                            for (int j = curveSets[i].Length - 1; j >= 0; j--)
                                if (curveSets[i][j] != null)
                                    for (int s = curveSets[i][j].Length - 1; s >= 0; s--)
                                        if (curveSets[i][j][s] != null)
                                            curveSets[i][j][s].Translate(_a, _b);
                }

                referenceA.Translate(_a, _b);
                referenceB.Translate(_a, _b);
                origin2D.Translate(_a, _b);
            }
        }

        /// <summary>
        /// Recomputes screen coordinates for the active mode's data, axes and reference points from
        /// the live cnx, cny and dist rather than the snapshot. Call it after any transform and
        /// before painting.
        /// </summary>
        public void Refresh()
        {
            if (PType == PlotType.Plot3D)
            {
                if (surfaces != null)
                {
                    for (int i = surfaces.Length - 1; i >= 0; i--)
                        if (surfaces[i] != null)
                            for (int j = surfaces[i].GetLength(0) - 1; j >= 0; j--)
                                for (int s = surfaces[i].GetLength(1) - 1; s >= 0; s--)
                                    if (surfaces[i][j, s] != null)
                                        surfaces[i][j, s].Project(cnx, cny, dist);
                }

                axisX.Project(cnx, cny, dist);
                axisY.Project(cnx, cny, dist);
                axisZ.Project(cnx, cny, dist);

                limitX.Project(cnx, cny, dist);
                limitY.Project(cnx, cny, dist);
                limitZ.Project(cnx, cny, dist);

                origin3D.Project(cnx, cny, dist);
            }
            else if (PType == PlotType.Plot2D)
            {
                if (curves != null)
                {
                    for (int i = curves.Length - 1; i >= 0; i--)
                        if (curves[i] != null)
                            for (int j = curves[i].Length - 1; j >= 0; j--)
                                if (curves[i][j] != null)
                                    curves[i][j].Project(cnx, cny);
                }

                referenceA.Project(cnx, cny);
                referenceB.Project(cnx, cny);
                origin2D.Project(cnx, cny);
            }
        }

        /// <summary>
        /// Goes through the copy constructor, so the clone has the view settings but no surfaces or
        /// curves.
        /// </summary>
        public override RegionBase Clone()
        {
            return new Renderer(this);
        }
    }
}
