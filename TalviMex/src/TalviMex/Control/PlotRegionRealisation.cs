/*
 * Combines a plot canvas (ren) with an expression editor (math) placed just below it, and turns
 * the editor's expression into points for the canvas. Both constructors create ren and math before
 * Initiate subscribes to their events, so Initiate must run last. Calculate2D and Calculate3D copy
 * the editor's terms, simplify them, split systems and lines into parts, and sample each part into
 * 2D polylines or 3D grids through the Get*Points helpers. Mouse input is routed by hit-testing:
 * the corner and edge handles resize the region, clicks elsewhere in the canvas go to ren, and
 * clicks in the editor go to math. Term edits flow through HistoryManager into undo steps, and
 * AcceptHistoryStep restores them.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using TalviMex.Manager;
using TalviMex.Math;
using TalviMex.Math.Numeric;
namespace TalviMex.Control {
    public partial class PlotRegion : RegionEvaluable {
        #region Fields
        /// <summary>
        /// Created in Initiate; OnPaint uses it to draw the frame around the canvas.
        /// </summary>
        Pen drawPen;
        /// <summary>
        /// Child editor region holding the plotted expression; the Terms property reads and writes
        /// through it.
        /// </summary>
        public MathRegion math;
        /// <summary>
        /// Multiplier from 3D math units to renderer units; Initiate sets it to
        /// ScreenFactorAccept(10), and Reset uses it for unit vectors, axis lengths and camera
        /// distance.
        /// </summary>
        public int Large;
        /// <summary>
        /// Half-range of the 3D sampling grid: with (7, 7), x and y both run from -7 to 7.
        /// </summary>
        public Point Accuracy;
        /// <summary>
        /// The region's own transform values, copied by the copy constructor; Reset clears ren's
        /// transform fields, not these.
        /// </summary>
        public int rotate_x = 0;
        public int rotate_y = 0;
        public int rotate_z = 0;
        public int transpose_x = 0;
        public int transpose_y = 0;
        public int transpose_z = 0;
        public double scale_x = 1;
        public double scale_y = 1;
        public double scale_z = 1;
        public bool prefs = false;
        /// <summary>
        /// Canvas renderer whose size, location and transform drive both the layout and the 2D
        /// sampling range.
        /// </summary>
        public Renderer ren;
        protected int selecter;
        /// <summary>
        /// Most recent mouse point translated into the local coordinates of ren or math;
        /// OnMouseMove skips events at exactly this point.
        /// </summary>
        Point spliter = new Point(0, 0);
        /// <summary>
        /// True from a mouse down on a resize handle until the next mouse up; while set, mouse
        /// moves resize the region instead of reaching ren.
        /// </summary>
        bool splitting = false;
        /// <summary>
        /// Records which child got the last mouse down inside it, so later moves and the mouse up
        /// go to that same child.
        /// </summary>
        bool onMath;
        /// <summary>
        /// Previous mouse position during a resize drag; each move adds only the difference from
        /// this point, then replaces it.
        /// </summary>
        Point mouseMovingSaver;
        /// <summary>
        /// Which handle is being dragged: XY for the corner, Y for the bottom edge, X for the right
        /// edge; OnMouseUp sets None.
        /// </summary>
        ResizeType resizeType = ResizeType.XY;
        #endregion

        #region Constructor
        /// <summary>
        /// Starts from an identity transform, builds a fresh renderer and editor, then wires them
        /// through Initiate.
        /// </summary>
        public PlotRegion() {
            this.rotate_x = 0;
            this.rotate_y = 0;
            this.rotate_z = 0;
            this.transpose_x = 0;
            this.transpose_y = 0;
            this.transpose_z = 0;
            this.scale_x = 1;
            this.scale_y = 1;
            this.scale_z = 1;
            this.ren = new Renderer();
            this.math = new MathRegion();
            Initiate();
        }
        /// <summary>
        /// Deep-copies ren and math through their copy constructors, so the clone never shares
        /// children with the source. Initiate then reapplies the defaults it sets, so the copy's
        /// render type, mouse mode and plot colour become Lines, Rotate and Blue, and Reset clears
        /// ren's transform again.
        /// </summary>
        public PlotRegion(PlotRegion value)
            : base(value) {
            this.rotate_x = value.rotate_x;
            this.rotate_y = value.rotate_y;
            this.rotate_z = value.rotate_z;
            this.transpose_x = value.transpose_x;
            this.transpose_y = value.transpose_y;
            this.transpose_z = value.transpose_z;
            this.scale_x = value.scale_x;
            this.scale_y = value.scale_y;
            this.scale_z = value.scale_z;
            this.ren = new Renderer(value.ren);
            this.math = new MathRegion(value.math);
            Initiate();
        }
        #endregion

        #region Public propertyes
        /// <summary>
        /// The region is up to date only when the base flag and both children agree; while either
        /// child is still null, only the base flag counts.
        /// </summary>
        public override bool InDate {
            get {
                if (this.math != null && this.ren != null)
                    return base.InDate && this.math.InDate && this.ren.InDate;
                else
                    return base.InDate;
            }
            // Pushes the flag into both children before the base, so a later read of the getter
            // sees the same value everywhere.
            set {
                if (this.math != null && this.ren != null) {
                    this.math.InDate = value;
                    this.ren.InDate = value;
                }
                base.InDate = value;
            }
        }
        /// <summary>
        /// Reads come from the editor, or an empty array when it is null; writes go to the editor
        /// and to the local terms field.
        /// </summary>
        public override Term[] Terms {
            get { return math == null ? new Term[0] : math.Terms; }
            set {
                if (math != null)
                    math.Terms = value;
                terms = value;
            }
        }
        /// <summary>
        /// Mirrored into the editor so the child shows the same error text as this region.
        /// </summary>
        public override string ErrorText {
            get { return base.ErrorText; }
            set {
                if (math != null)
                    math.ErrorText = value;
                base.ErrorText = value;
            }
        }
        /// <summary>
        /// The text colour is mirrored into the editor the same way.
        /// </summary>
        public override System.Drawing.Color TextColor {
            get { return base.TextColor; }
            set {
                if (math != null)
                    math.TextColor = value;
                base.TextColor = value;
            }
        }
        /// <summary>
        /// The background colour is mirrored into the editor the same way.
        /// </summary>
        public override System.Drawing.Color BackColor {
            get { return base.BackColor; }
            set {
                if (math != null)
                    math.BackColor = value;
                base.BackColor = value;
            }
        }
        /// <summary>
        /// Repaints only on a real change, so assigning the same value costs nothing.
        /// </summary>
        public override bool Evaluable {
            get { return base.Evaluable; }
            set {
                if (base.Evaluable != value) {
                    base.Evaluable = value;
                    RePainter();
                }
            }
        }
        /// <summary>
        /// These three properties keep no state of their own and read or write ren directly.
        /// </summary>
        public Size CanvasSize { get { return ren.Size; } set { ren.Size = value; } }
        public PlotType PType { get { return ren.PType; } set { ren.PType = value; } }
        public RenderType RType { get { return ren.RType; } set { ren.RType = value; } }
        #endregion

        #region Initialize fields
        internal MouseEventType GetMouseEventType() {
            return ren.METype;
        }
        internal void SetMouseEventType(MouseEventType e) {
            ren.METype = e;
        }
        /// <summary>
        /// Applies the defaults and connects the children; it needs ren and math to exist already.
        /// </summary>
        void Initiate() {
            drawPen = new Pen(Color.Black);
            spliter = new Point(0, 0);
            // Scales the 3D unit length to the screen factor.
            Large = GlobalParams.ScreenFactorAccept(10);
            Accuracy = new Point(7, 7);
            // Offset by one pixel so the frame drawn in OnPaint at the region origin surrounds the
            // canvas.
            ren.Location = new Point(1, 1);
            ren.GridSize = GlobalParams.ScreenFactorAccept(25);
            ren.METype = MouseEventType.Rotate;
            ren.RType = RenderType.Lines;
            ren.Color_Plot = Color.Blue;
            // Canvas redraw and recalculation requests come back to this region; canvas lines are
            // drawn at the coordinates given.
            ren.onNeedToRedraw += new NeedReDrawEventHandler(region_NeedToRedraw);
            ren.AddCalculateHandler(new CalculateForRegion(math_CalculateMe));
            ren.onDrawLine += new DrawLineEventHandler(DrawLine);
            // Marks the editor as embedded, and places it two pixels under the bottom of the
            // canvas.
            math.IsChildRegion = true;
            math.Location = new Point(0, ren.Location.Y + ren.Size.Height + 2);
            math.onNeedToRedraw += new NeedReDrawEventHandler(region_NeedToRedraw);
            // Size, evaluation-state and content changes of the editor are handled here, and its
            // lines are drawn relative to the clip origin.
            math.AddCalculateHandler(new CalculateForRegion(math_CalculateMe));
            math.AddSizeChangedHandler(new RegionEventHandler(math_SizeChanged));
            math.onRegionEvaluationStateChanged += new RegionEvaluationStateEventHandler(math_EvaluationStateChanged);
            math.AddChangedHandler(new RegionEventHandler(math_Changed));
            math.onDrawLine += new DrawLineEventHandler(DrawLineRelative);
            // Reset reads ren.Size and ren.PType, so it runs after the canvas has its location and
            // mode set.
            this.Reset();
            ren.Refresh();
        }
        #endregion

        #region Common methods

        /// <summary>
        /// Canvas lines arrive in absolute coordinates and go straight to the Graphics object.
        /// </summary>
        private void DrawLine(PaintEventArgs e, Pen pen, int x1, int y1, int x2, int y2) {
            e.Graphics.DrawLine(pen, x1, y1, x2, y2);
        }
        /// <summary>
        /// Editor lines are shifted by the clip origin before CustomLineDrawing; with the clip at
        /// (30, 40), a line from (35, 50) is passed as starting at (5, 10).
        /// </summary>
        private void DrawLineRelative(PaintEventArgs e, Pen pen, int x1, int y1, int x2, int y2) {
            this.CustomLineDrawing(e, pen, x1 - e.ClipRectangle.X, y1 - e.ClipRectangle.Y, x2 - e.ClipRectangle.X, y2 - e.ClipRectangle.Y);
        }
        /// <summary>
        /// Any change in the editor offers a history step; an empty referer lets HistoryManager
        /// choose the label.
        /// </summary>
        private void math_Changed(RegionBase e) {
            this.HistoryManager(string.Empty);
        }
        private void math_EvaluationStateChanged(RegionBase e, bool a) {
            this.SetEvaluationState(a);
        }
        /// <summary>
        /// Gives the canvas the region width minus 10 and the height left above the editor; region
        /// 300x250 with a 30-pixel editor yields a 290x217 canvas and puts the editor at y = 1 +
        /// 217 + 2 = 220.
        /// </summary>
        protected override void Resize() {
            ren.Size = new Size(Size.Width - 10, Size.Height - (math.Size.Height + 3));
            math.Location = new Point(0, ren.Location.Y + ren.Size.Height + 2);
            base.Resize();
        }
        /// <summary>
        /// Prepares both children before the base.
        /// </summary>
        public override void PrePainter() {
            if (this.math != null)
                this.math.PrePainter();
            if (this.ren != null)
                this.ren.PrePainter();
            base.PrePainter();
        }
        /// <summary>
        /// Runs the canvas's three update calls in this order.
        /// </summary>
        public void RefreshCanvas() {
            this.ren.Refresh();
            this.ren.Actualize();
            this.ren.RePainter();
        }
        /// <summary>
        /// Grows the region to fit the canvas and the editor: width is the larger of canvas width
        /// plus 10 and editor width, height ends at the editor's bottom. base.Resize is called
        /// rather than this.Resize, so the canvas keeps its size instead of being recomputed from
        /// the new editor height.
        /// </summary>
        private void math_SizeChanged(RegionBase a) {
            this.Size = new Size(System.Math.Max(this.ren.Size.Width + 10, this.math.Size.Width), this.math.Location.Y + this.math.Size.Height);
            base.Resize();
        }
        /// <summary>
        /// Copies the editor's state into this region; the setter then passes it on to ren as well,
        /// and a repaint follows.
        /// </summary>
        private void region_NeedToRedraw(RegionBase a, Rectangle p) {
            this.InDate = math.InDate;
            this.RePainter();
        }
        /// <summary>
        /// Shared handler for calculation requests from both children, also called directly by
        /// Action.
        /// </summary>
        public void math_CalculateMe(CalculateType e, RegionBase sender) {
            this.NeedToCalculate(e, sender);
        }
        /// <summary>
        /// Maps a colour name to a Color; unknown names give Black. Prefix removal is
        /// case-sensitive and runs before lowering, so only lowercase prefixes are stripped. A null
        /// argument throws.
        /// </summary>
        internal Color ParseColor(string a) {
            string temp = a.Replace("system.drawing.", string.Empty).Replace("windowsmedia.", string.Empty).ToLower();
            switch (temp) {
                case "aliceblue": return Color.AliceBlue;
                case "antiquewhite": return Color.AntiqueWhite;
                case "aqua": return Color.Aqua;
                case "aquamarine": return Color.Aquamarine;
                case "azure": return Color.Azure;
                case "beige": return Color.Beige;
                case "bisque": return Color.Bisque;
                case "blanchedalmond": return Color.BlanchedAlmond;
                case "blue": return Color.Blue;
                case "blueviolet": return Color.BlueViolet;
                case "brown": return Color.Brown;
                case "burlywood": return Color.BurlyWood;
                case "cadetblue": return Color.CadetBlue;
                case "chartreuse": return Color.Chartreuse;
                case "chocolate": return Color.Chocolate;
                case "coral": return Color.Coral;
                case "cornflowerblue": return Color.CornflowerBlue;
                case "cornsilk": return Color.Cornsilk;
                case "crimson": return Color.Crimson;
                case "cyan": return Color.Cyan;
                case "darkblue": return Color.DarkBlue;
                case "darkcyan": return Color.DarkCyan;
                case "darkgoldenrod": return Color.DarkGoldenrod;
                case "darkgray": return Color.DarkGray;
                case "darkgreen": return Color.DarkGreen;
                case "darkkhaki": return Color.DarkKhaki;
                case "darkmagenta": return Color.DarkMagenta;
                case "darkolivegreen": return Color.DarkOliveGreen;
                case "darkorange": return Color.DarkOrange;
                case "darkorchid": return Color.DarkOrchid;
                case "darkred": return Color.DarkRed;
                case "darksalmon": return Color.DarkSalmon;
                case "darkseagreen": return Color.DarkSeaGreen;
                case "darkslateblue": return Color.DarkSlateBlue;
                case "darkslategray": return Color.DarkSlateGray;
                case "darkturquoise": return Color.DarkTurquoise;
                case "darkviolet": return Color.DarkViolet;
                case "deeppink": return Color.DeepPink;
                case "deepskyblue": return Color.DeepSkyBlue;
                case "dimgray": return Color.DimGray;
                case "dodgerblue": return Color.DodgerBlue;
                case "firebrick": return Color.Firebrick;
                case "floralwhite": return Color.FloralWhite;
                case "forestgreen": return Color.ForestGreen;
                case "fuchsia": return Color.Fuchsia;
                case "gainsboro": return Color.Gainsboro;
                case "ghostwhite": return Color.GhostWhite;
                case "gold": return Color.Gold;
                case "goldenrod": return Color.Goldenrod;
                case "gray": return Color.Gray;
                case "green": return Color.Green;
                case "greenyellow": return Color.GreenYellow;
                case "honeydew": return Color.Honeydew;
                case "hotpink": return Color.HotPink;
                case "indianred": return Color.IndianRed;
                case "indigo": return Color.Indigo;
                case "ivory": return Color.Ivory;
                case "khaki": return Color.Khaki;
                case "lavender": return Color.Lavender;
                case "lavenderblush": return Color.LavenderBlush;
                case "lawngreen": return Color.LawnGreen;
                case "lemonchiffon": return Color.LemonChiffon;
                case "lightblue": return Color.LightBlue;
                case "lightcoral": return Color.LightCoral;
                case "lightcyan": return Color.LightCyan;
                case "lightgoldenrodyellow": return Color.LightGoldenrodYellow;
                case "lightgray": return Color.LightGray;
                case "lightgreen": return Color.LightGreen;
                case "lightpink": return Color.LightPink;
                case "lightsalmon": return Color.LightSalmon;
                case "lightseagreen": return Color.LightSeaGreen;
                case "lightskyblue": return Color.LightSkyBlue;
                case "lightslategray": return Color.LightSlateGray;
                case "lightsteelblue": return Color.LightSteelBlue;
                case "lightyellow": return Color.LightYellow;
                case "lime": return Color.Lime;
                case "limegreen": return Color.LimeGreen;
                case "linen": return Color.Linen;
                case "magenta": return Color.Magenta;
                case "maroon": return Color.Maroon;
                case "mediumaquamarine": return Color.MediumAquamarine;
                case "mediumblue": return Color.MediumBlue;
                case "mediumorchid": return Color.MediumOrchid;
                case "mediumpurple": return Color.MediumPurple;
                case "mediumseagreen": return Color.MediumSeaGreen;
                case "mediumslateblue": return Color.MediumSlateBlue;
                case "mediumspringgreen": return Color.MediumSpringGreen;
                case "mediumturquoise": return Color.MediumTurquoise;
                case "mediumvioletred": return Color.MediumVioletRed;
                case "midnightblue": return Color.MidnightBlue;
                case "mintcream": return Color.MintCream;
                case "mistyrose": return Color.MistyRose;
                case "moccasin": return Color.Moccasin;
                case "navajowhite": return Color.NavajoWhite;
                case "navy": return Color.Navy;
                case "oldlace": return Color.OldLace;
                case "olive": return Color.Olive;
                case "olivedrab": return Color.OliveDrab;
                case "orange": return Color.Orange;
                case "orangered": return Color.OrangeRed;
                case "orchid": return Color.Orchid;
                case "palegoldenrod": return Color.PaleGoldenrod;
                case "palegreen": return Color.PaleGreen;
                case "paleturquoise": return Color.PaleTurquoise;
                case "palevioletred": return Color.PaleVioletRed;
                case "papayawhip": return Color.PapayaWhip;
                case "peachpuff": return Color.PeachPuff;
                case "peru": return Color.Peru;
                case "pink": return Color.Pink;
                case "plum": return Color.Plum;
                case "powderblue": return Color.PowderBlue;
                case "purple": return Color.Purple;
                case "red": return Color.Red;
                case "rosybrown": return Color.RosyBrown;
                case "royalblue": return Color.RoyalBlue;
                case "saddlebrown": return Color.SaddleBrown;
                case "salmon": return Color.Salmon;
                case "sandybrown": return Color.SandyBrown;
                case "seagreen": return Color.SeaGreen;
                case "seashell": return Color.SeaShell;
                case "sienna": return Color.Sienna;
                case "silver": return Color.Silver;
                case "skyblue": return Color.SkyBlue;
                case "slateblue": return Color.SlateBlue;
                case "slategray": return Color.SlateGray;
                case "snow": return Color.Snow;
                case "springgreen": return Color.SpringGreen;
                case "steelblue": return Color.SteelBlue;
                case "tan": return Color.Tan;
                case "teal": return Color.Teal;
                case "thistle": return Color.Thistle;
                case "tomato": return Color.Tomato;
                case "turquoise": return Color.Turquoise;
                case "violet": return Color.Violet;
                case "wheat": return Color.Wheat;
                case "white": return Color.White;
                case "whitesmoke": return Color.WhiteSmoke;
                case "yellow": return Color.Yellow;
                case "yellowgreen": return Color.YellowGreen;
                default: return Color.Black;
            }
        }
        public override void Action(string Expression) {
            if (Expression.StartsWith("@RG")) {
                // Switching mode resets the transform for that mode, refreshes the canvas and
                // returns focus to the editor.
                if (Expression == "@RG2D") {
                    this.ren.PType = PlotType.Plot2D;
                    this.Reset();
                    this.ren.Refresh();
                    this.math.Focused = true;
                }
                else if (Expression == "@RG3D") {
                    this.ren.PType = PlotType.Plot3D;
                    this.Reset();
                    // 3D mode additionally starts from a fixed rotation applied after Reset.
                    this.ren.Rotate(-100, 10, -2);
                    this.ren.Refresh();
                    this.math.Focused = true;
                }
                else if (Expression.StartsWith("@RG!Render:")) {
                    this.ren.RType = (RenderType)Convert.ToInt32(Expression.Split('|')[1]);
                    this.ren.Refresh();
                }
                else if (Expression.StartsWith("@RG!Mouse:")) {
                    this.ren.METype = (MouseEventType)Convert.ToInt32(Expression.Split('|')[1]);
                    this.ren.Refresh();
                }
                else if (Expression.StartsWith("@RG!PType:")) {
                    int i = Convert.ToInt32(Expression.Split('|')[1]);
                    this.ren.PType = (PlotType)i;
                    this.math.InDate = false;
                    this.math_CalculateMe(CalculateType.Numeric, this);
                }
                else if (Expression.StartsWith("@RG!Calculate:")) {
                    this.math.InDate = false;
                    this.math_CalculateMe(CalculateType.Numeric, this);

                }
            }
            else
                this.math.Action(Expression);
            this.Resize();
            this.RePainter();
        }
        /// <summary>
        /// Evaluates the terms to a matrix and turns each row into one point of a single polyline.
        /// The screen coordinate is (value - trans) / r - size; with x0 = 400, transx = -10 and rx
        /// = 0.05, a value of 0 maps to 200 - 400 = -200.
        /// </summary>
        internal PlotPoint[][] GetMatrixPoints2D(Term[] terms, Store ans, int x0, int y0, double rx, double ry, double transx, double transy) {
            PlotPoint[][] result = new PlotPoint[1][];
            try {
                // A result that is not a TMatrix throws here; the empty catch then returns the
                // array with a null polyline.
                TMatrix mt = (TMatrix)Decision.NumericCalculation(terms, ref ans);
                result[0] = new PlotPoint[mt.unit.GetLength(0)];
                // Two columns give plain points.
                if (mt.unit.GetLength(1) == 2) {
                    for (int i = mt.unit.GetLength(0) - 1; i >= 0; i--) {
                        result[0][i] = new PlotPoint((mt.unit[i, 0].obj.ToDouble() - transx) / rx - x0, (mt.unit[i, 1].obj.ToDouble() - transy) / ry - y0);
                    }
                } else if (mt.unit.GetLength(1) >= 3) {
                    for (int i = mt.unit.GetLength(0) - 1; i >= 0; i--) {
                        if (mt.unit[i, 2].obj is TDouble && ((TDouble)mt.unit[i, 2].obj).isText) {
                            PlotTextPoint d = new PlotTextPoint((mt.unit[i, 0].obj.ToDouble() - transx) / rx - x0, (mt.unit[i, 1].obj.ToDouble() - transy) / ry - y0, ((TDouble)mt.unit[i, 2].obj).Text);
                            if (mt.unit.GetLength(1) >= 4) {
                                // Column four is the text angle; values below 1 are replaced with
                                // float.MinValue.
                                d.textAngle = (float)mt.unit[i, 3].obj.ToDouble();
                                if (d.textAngle < 1) d.textAngle = float.MinValue;
                            }
                            // Column five is the text colour, either a name passed to ParseColor
                            // or a number used as ARGB.
                            if (mt.unit.GetLength(1) >= 5) {
                                Color color;
                                if (mt.unit[i, 4].obj is TDouble && ((TDouble)mt.unit[i, 4].obj).isText) {
                                    color = ParseColor(((TDouble)mt.unit[i, 4].obj).Text);
                                } else {
                                    color = Color.FromArgb((int)mt.unit[i, 4].obj.ToDouble());
                                }
                                d.textColor = color;
                            }
                            result[0][i] = d;
                        }
                    }
                } else {
                    // Fewer than two columns yields a null polyline.
                    result[0] = null;
                }
            } catch { }
            return result;
        }
        /// <summary>
        /// Samples the expression at x0 + 1 screen columns, starting at x = transx and advancing by
        /// rx, and returns one polyline per row of the result. It writes each x value into the
        /// terms in place, so callers pass a copy.
        /// </summary>
        internal PlotPoint[][] GetFunctionPoints2D(Term[] terms, Store ans, int x0, int y0, double rx, double ry, double transx, double transy) {

            PlotPoint[][] result;
            double xTmp = transx;
            double yTmp;
            Stack stackVar = new Stack();
            // Collects the index of every x operand; their order does not matter because each
            // receives the same value.
            for (int i = terms.Length - 1; i >= 0; i--) {
                if (terms[i].Type == TermType.Operand) {
                    if (terms[i].Text == Variables.variable_x.Text) {
                        stackVar.Push(i);
                    }
                }
            }

            int j;
            int[] variable_x = new int[stackVar.Count];
            for (int i = stackVar.Count - 1; i >= 0; i--) {
                variable_x[i] = (int)stackVar.Pop();
            }

            // A trial evaluation finds how many curves there are: a TSystem result gives one row
            // per member.
            TNumber Get;
            int rows = 1;
            try {
                Get = TalviMex.Math.Numeric.Expression.Calculate(terms, (ActionContext)ans);
                if (Get.obj is TSystem)
                    rows = ((TSystem)Get.obj).matrix.Length;
            } catch (Exception error) {
                // If the error is not caused by the unset x, it has been shown and the part is
                // dropped.
                if (HandleError(error, terms, false)) {
                    return null;
                }
                // Otherwise the row count is taken from the last term: a Sys function gives
                // ChildCount - 2, and an operator whose text equals the i or j variable gives 2.
                if (terms[terms.Length - 1].Type == TermType.Function && terms[terms.Length - 1].Text == Functions.Sys) {
                    rows = terms[terms.Length - 1].ChildCount - 2;
                } else if (terms[terms.Length - 1].Type == TermType.Operator) {
                    if (terms[terms.Length - 1].Text == Variables.variable_i.Text || terms[terms.Length - 1].Text == Variables.variable_j.Text) {
                        rows = 2;
                    }
                }
            }
            double[] y = new double[rows];
            double[] y_d = new double[rows];
            double[] y_old = new double[rows];
            result = new PlotPoint[rows][];
            for (j = rows - 1; j >= 0; j--)
                result[j] = new PlotPoint[x0 + 1];
            // Each pass fills column j of every row.
            for (j = 0; j <= x0; j++) {
                yTmp = double.NaN;
                for (int i = variable_x.Length - 1; i >= 0; i--) {
                    // MathMethods.LongNumber supplies the text for the current x.
                    terms[variable_x[i]].Text = MathMethods.LongNumber(xTmp);
                }
                try {
                    Get = Decision.NumericCalculation(terms, ref ans);
                    for (int k = rows - 1; k >= 0; k--) {
                        if (rows == 1) yTmp = Get.obj.ToDouble();
                        else yTmp = ((TSystem)Get.obj).matrix[k].obj.ToDouble();
                        // y[k] holds the mapped screen x coordinate, and y_d[k] holds the mapped
                        // screen y coordinate.
                        y[k] = (xTmp - transx) / rx - x0;

                        y_d[k] = (yTmp - transy) / ry - y0;

                        // A jump taller than the canvas height breaks the line; with height 300, a
                        // move from -150 to 200 differs by 350 and is replaced by a gap. A gap
                        // stores NaN as the previous value, so the next point is always kept.
                        if (j != 0)
                            if (System.Math.Abs(y_d[k] - y_old[k]) > y0) {
                                y_d[k] = double.NaN;
                            }
                        // Gaps, infinities and values outside the short range become null entries,
                        // so no line is drawn through them.
                        if (double.IsNaN(y_d[k]) || double.IsInfinity(y_d[k]) || y_d[k] > short.MaxValue || y_d[k] < short.MinValue) {
                            result[k][j] = null;
                        } else {
                            result[k][j] = new PlotPoint(y[k], y_d[k]);
                        }
                        // Remembers this value to check the next column for a jump.
                        y_old[k] = y_d[k];
                    }
                } catch (Exception error) {
                    // An error caused by the x variable only leaves this column empty, and
                    // sampling goes on to the next x.
                    if (HandleError(error, terms, false)) {
                        return null;
                    }
                }

                xTmp += rx;
            }
            return result;
        }
        /// <summary>
        /// Computes the visible 2D range from the canvas size and pan, then samples every part of
        /// the editor's expression into polylines.
        /// </summary>
        internal PlotPoint[][] Calculate2D(Store ans) {
            int width, height;
            double x_old, x_min, x_add, y_old, y_min, rx, ry, delta_x, delta_y;
            Term[] ListAction;
            int k, simple;
            Term[][] termsw;
            System.Collections.Generic.List<PlotPoint[]> points;
            int i;

            Size size = ren.Size;
            width = (int)size.Width;
            height = ren.Size.Height;

            // Half the width divided by limits_y gives the x range, and half the height divided by
            // limits_x gives the y range; width 400 with limits_y 20 gives x from -10 to 10.
            x_min = -width / ren.limits_y / 2;
            x_add = width / ren.limits_y / 2;
            y_min = -height / ren.limits_x / 2;
            y_old = height / ren.limits_x / 2;
            delta_x = (x_add - x_min) / width;
            delta_y = (y_old - y_min) / height;
            // Panning shifts the range by pixels times units per pixel: delta_x = 20 / 400 = 0.05,
            // so transpose_x 40 moves the range to -12 to 8.
            x_min -= ren.transpose_x * delta_x;
            x_add -= ren.transpose_x * delta_x;
            y_min -= ren.transpose_y * delta_y;
            y_old -= ren.transpose_y * delta_y;
            // rx and ry are units per pixel, and the limits are written back as pixels per unit
            // for the renderer.
            rx = (x_add - x_min) / width;
            ry = (y_old - y_min) / height;
            ren.limits_x = height / (y_old - y_min);
            ren.limits_y = width / (x_add - x_min);
            this.ErrorText = string.Empty;
            // The editor's terms are copied because the sampling helpers overwrite x operands in
            // place; the editor keeps its own text.
            ListAction = new Term[this.math.Terms.Length];
            for (k = this.math.Terms.Length - 1; k >= 0; k--) {
                ListAction[k] = new Term(this.math.Terms[k]);
            }

            try {
                // A failed symbolic pass leaves the copied terms unchanged.
                ListAction = Decision.SymbolicCalculation(ListAction, ref ans);
            } catch { }
            if (ListAction.Length < 1) return null;

            simple = 0; termsw = null;

            // A system or line function is split into its parts, and only the first Length - 2
            // parts are plotted. The same names as a non-function, or any other expression, form a
            // single part.
            if (ListAction[ListAction.Length - 1].Text == Functions.Sys ||
               ListAction[ListAction.Length - 1].Text == Functions.Line) {
                if (ListAction[ListAction.Length - 1].Type == TermType.Function) {
                    termsw = TalviMex.Manager.Expression.Split(ListAction, ListAction.Length - 1);
                    simple = termsw.Length - 2;
                } else {
                    termsw = new Term[1][] { ListAction }; simple = termsw.Length;
                }
            } else { termsw = new Term[1][] { ListAction }; simple = termsw.Length; }
            points = new System.Collections.Generic.List<PlotPoint[]>();
            for (i = 0; i < simple; i++) {
                try {
                    // Each part is first reduced numerically and converted back to terms; on
                    // failure it is kept as it was.
                    termsw[i] = TalviMex.Math.Numeric.Expression.Calculate(termsw[i], (ActionContext)ans).obj.ToTerms();
                } catch { }
                // A part ending in a Mat function is read as a table of points, any other part as
                // a function of x.
                if (termsw[i][termsw[i].Length - 1].Text == Functions.Mat && termsw[i][termsw[i].Length - 1].Type == TermType.Function) {
                    points.AddRange(GetMatrixPoints2D(termsw[i], ans, width, height, rx, ry, x_min, y_min));
                } else {
                    // Null means the error has been shown; that part draws nothing.
                    points.AddRange(GetFunctionPoints2D(termsw[i], ans, width, height, rx, ry, x_min, y_min) ?? new PlotPoint[0][]);
                }
            }
            return points.ToArray();
        }
        /// <summary>
        /// Evaluates the terms to a matrix and returns its rows as a single n x 1 point set, scaled
        /// by Large; two columns give z = 0, other widths give null. Failures part-way are
        /// swallowed, so the caller may get a partly filled array.
        /// </summary>
        internal PlotPoint3D[][,] GetMatrixPoints3D(Term[] terms, Store ans) {
            PlotPoint3D[][,] result = new PlotPoint3D[1][,];
            try {
                TMatrix Mt = (TMatrix)Decision.NumericCalculation(terms, ref ans);
                result[0] = new PlotPoint3D[Mt.unit.GetLength(0), 1];
                if (Mt.unit.GetLength(1) == 3) {
                    for (int i = Mt.unit.GetLength(0) - 1; i >= 0; i--) {
                        result[0][i, 0] = new PlotPoint3D(Mt.unit[i, 0].obj.ToDouble() * Large, Mt.unit[i, 1].obj.ToDouble() * Large, Mt.unit[i, 2].obj.ToDouble() * Large);
                    }
                } else if (Mt.unit.GetLength(1) == 2) {
                    for (int i = Mt.unit.GetLength(0) - 1; i >= 0; i--) {
                        result[0][i, 0] = new PlotPoint3D(Mt.unit[i, 0].obj.ToDouble() * Large, Mt.unit[i, 1].obj.ToDouble() * Large, 0);
                    }
                } else { result = null; }

            } catch { }
            return result;
        }
        /// <summary>
        /// Samples z over a square grid of x and y values from -Accuracy to +Accuracy. With
        /// Accuracy 7 the grid is 15x15 at step 1 and 29x29 at step 0.5. Each point is scaled by
        /// Large, and one grid is produced per row of a system.
        /// </summary>
        internal PlotPoint3D[][,] GetFunctionPoints3D(Term[] terms, Store ans) {
            PlotPoint3D[][,] result;
            double x_tmp;
            double step;
            int i, j, k;
            double y_tmp, z;

            // The Windows Mobile platform uses the finer step of 0.5.
            if (GlobalParams.Platform == PlatformType.DesignedForWindowsMobile) {
                step = 0.5;
            } else {
                step = 1d;
            }

            Stack stackVarX = new Stack();
            Stack stackVarY = new Stack();
            // Records where the x and y operands sit, so each grid point can be written into them.
            for (i = terms.Length - 1; i >= 0; i--) {
                if (terms[i].Type == TermType.Operand) {
                    if (terms[i].Text == Variables.variable_x.Text) {
                        stackVarX.Push(i);
                    } else if (terms[i].Text == Variables.variable_y.Text) {
                        stackVarY.Push(i);
                    }
                }
            }

            int[] variable_x = new int[stackVarX.Count];
            int[] variable_y = new int[stackVarY.Count];

            for (i = stackVarX.Count - 1; i >= 0; i--) {
                variable_x[i] = (int)stackVarX.Pop();
            }
            for (i = stackVarY.Count - 1; i >= 0; i--) {
                variable_y[i] = (int)stackVarY.Pop();
            }


            TNumber Get;
            int rows = 1;
            try {
                Get = TalviMex.Math.Numeric.Expression.Calculate(terms, (ActionContext)ans);
                if (Get.obj is TSystem)
                    rows = ((TSystem)Get.obj).matrix.Length;
            } catch (Exception error) {
                // Passing true also treats an error at an unset y as expected.
                if (HandleError(error, terms, true)) {
                    return null;
                }
                // Same row-count fallback as the 2D sampler.
                if (terms[terms.Length - 1].Type == TermType.Function && terms[terms.Length - 1].Text == Functions.Sys) {
                    rows = terms[terms.Length - 1].ChildCount - 2;
                } else if (terms[terms.Length - 1].Type == TermType.Operator) {
                    if (terms[terms.Length - 1].Text == Variables.variable_i.Text || terms[terms.Length - 1].Text == Variables.variable_j.Text) {
                        rows = 2;
                    }
                }
            }

            result = new PlotPoint3D[rows][,];
            for (k = rows - 1; k >= 0; k--)
                result[k] = new PlotPoint3D[(int)(Accuracy.X * 2d / step) + 1, (int)(Accuracy.Y * 2 / step) + 1];
            x_tmp = -Accuracy.X;
            i = 0;
            // i and j index the grid; steps of 0.5 and 1 add up exactly, so the last value
            // Accuracy is still reached.
            while (x_tmp <= Accuracy.X) {
                y_tmp = -Accuracy.Y;
                j = 0;
                while (y_tmp <= Accuracy.Y) {
                    z = double.NaN;
                    //Set variables X and Y
                    for (k = variable_x.Length - 1; k >= 0; k--)
                        terms[variable_x[k]].Text = MathMethods.LongNumber(x_tmp);
                    for (k = variable_y.Length - 1; k >= 0; k--)
                        terms[variable_y[k]].Text = MathMethods.LongNumber(y_tmp);
                    try {
                        Get = Decision.NumericCalculation(terms, ref ans);

                        for (int q = rows - 1; q >= 0; q--) {
                            if (rows == 1) z = Get.obj.ToDouble();
                            else z = ((TSystem)Get.obj).matrix[q].obj.ToDouble();

                            // Undefined or infinite heights leave a hole in the grid.
                            if (double.IsNaN(z) || double.IsInfinity(z)) {
                                result[q][i, j] = null;
                            } else {

                                result[q][i, j] = new PlotPoint3D(x_tmp * Large, y_tmp * Large, z * Large);
                            }
                        }

                    } catch (Exception error) {
                        // Errors at the unset variables only leave this cell empty; any other
                        // error has been shown and drops the part.
                        if (HandleError(error, terms, true)) {
                            return null;
                        }
                    }
                    y_tmp += step;
                    j++;
                }
                x_tmp += step;
                i++;
            }
            return result;
        }
        /// <summary>
        /// Same preparation as Calculate2D, but without a screen range, and without reducing each
        /// part numerically before sampling.
        /// </summary>
        internal PlotPoint3D[][,] Calculate3D(Store ans) {
            ErrorText = string.Empty;
            Term[] ListAction;
            int k;
            ListAction = new Term[this.math.Terms.Length];
            for (k = this.math.Terms.Length - 1; k >= 0; k--) {
                ListAction[k] = new Term(this.math.Terms[k]);
            }
            try {
                ListAction = Decision.SymbolicCalculation(ListAction, ref ans);
            } catch { }

            if (ListAction.Length < 1) return null;

            int simple = 0; Term[][] termsw = null;

            if (ListAction[ListAction.Length - 1].Text == Functions.Sys ||
               ListAction[ListAction.Length - 1].Text == Functions.Line) {
                if (ListAction[ListAction.Length - 1].Type == TermType.Function) {
                    termsw = TalviMex.Manager.Expression.Split(ListAction, ListAction.Length - 1);
                    simple = termsw.Length - 2;
                } else {
                    termsw = new Term[1][] { ListAction }; simple = termsw.Length;
                }
            } else { termsw = new Term[1][] { ListAction }; simple = termsw.Length; }

            System.Collections.Generic.List<PlotPoint3D[,]> result = new System.Collections.Generic.List<PlotPoint3D[,]>();
            for (int i = 0; i < simple; i++) {
                if (termsw[i][termsw[i].Length - 1].Text == Functions.Mat && termsw[i][termsw[i].Length - 1].Type == TermType.Function) {
                    result.AddRange(GetMatrixPoints3D(termsw[i], ans) ?? new PlotPoint3D[0][,]);
                } else {
                    // Null means the error has been shown; that part draws nothing.
                    result.AddRange(GetFunctionPoints3D(termsw[i], ans) ?? new PlotPoint3D[0][,]);
                }

            }

            return result.ToArray();
        }

        /// <summary>
        /// Reads the index of the failing term from the inner exception's message. An error at an x
        /// operand, or at a y operand when x is true, is expected while the variables have no
        /// value, so it returns false. Any other error is shown and returns true, which makes the
        /// caller stop. Without an inner exception it returns false; a message that is not a number
        /// makes Convert.ToInt32 throw.
        /// </summary>
        private bool HandleError(Exception error, Term[] terms, bool x) {
            if (error.InnerException != null) {
                int j = Convert.ToInt32(error.InnerException.Message);
                if (!((terms[j].Text == Variables.variable_x.Text || x && terms[j].Text == Variables.variable_y.Text) && terms[j].Type == TermType.Operand)) {
                    this.ShowError(error, j, terms[j]);
                    return true;
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Clears ren's pan, scale and rotation, then sets the view for the current plot type; it
        /// reads ren.Size, so it must follow any size change it should reflect. Plot types other
        /// than 2D and 3D only get the transform cleared.
        /// </summary>
        public void Reset() {
            ren.transpose_x = 0;
            ren.transpose_y = 0;
            ren.transpose_z = 0;
            ren.scale_x = 1;
            ren.scale_y = 1;
            ren.scale_z = 1;
            ren.rotate_x = 0;
            ren.rotate_y = 0;
            ren.rotate_z = 0;
            if (ren.PType == PlotType.Plot3D) {
                ren.limits_x = GlobalParams.ScreenFactorAccept(10);
                ren.limits_y = GlobalParams.ScreenFactorAccept(10);
                ren.limits_z = GlobalParams.ScreenFactorAccept(10);
                // The 3D camera is centred on the canvas, 50 units of Large away.
                ren.cnx = ren.Size.Width / 2;
                ren.cny = ren.Size.Height / 2;
                ren.dist = 50 * Large;
                // The axes reach one unit past the sampled grid; the z axis also uses Accuracy.X.
                ren.AxisX = new PlotPoint3D((Accuracy.X + 1) * Large, 0, 0);
                ren.AxisY = new PlotPoint3D(0, (Accuracy.Y + 1) * Large, 0);
                ren.AxisZ = new PlotPoint3D(0, 0, (Accuracy.X + 1) * Large);
                ren.UnitX = new PlotPoint3D(Large, 0, 0);
                ren.UnitY = new PlotPoint3D(0, Large, 0);
                ren.UnitZ = new PlotPoint3D(0, 0, Large);
                ren.Origin = new PlotPoint3D(0, 0, 0);
            } else if (ren.PType == PlotType.Plot2D) {
                // The scale grows with the aspect ratio: a 400x200 canvas gives e = 2 / 1.66 ≈
                // 1.2, so both limits are about 12.
                double e = (double)this.ren.Size.Width / (double)this.ren.Size.Height / 1.66;
                ren.limits_x = 10 * e;
                ren.limits_y = 10 * e;
                // The 2D origin is set at canvas width and zero, matching what OnMouseMove
                // restores after a resize.
                ren.cnx = ren.Size.Width;
                ren.cny = 0;
                ren.Origin2D = new PlotPoint(0, 0);
                ren.Shift2D = new PlotPoint(0, 0);
                ren.Corner2D = new PlotPoint(-ren.Size.Width / 2, -ren.Size.Height / 2);
            }
        }

        public string GetRegionType(Point point) {
            if (point.X > this.ren.Location.X && point.X < this.ren.Location.X + this.ren.Size.Width && point.Y > this.ren.Location.Y && point.Y < this.ren.Location.Y + this.ren.Size.Height) {
                return "@RG";
            }
            if (point.X > this.math.Location.X && point.X < this.math.Location.X + this.math.Size.Width && point.Y > this.math.Location.Y && point.Y < this.math.Location.Y + this.math.Size.Height) {
                return "@MR";
            }
            return null;
        }

        /// <summary>
        /// Uses the same handle zones as OnMouseDown: 8 scaled pixels at the bottom-right corner,
        /// and a band 8 scaled pixels wide centred on the middle of the bottom or right edge. A
        /// point elsewhere in the canvas falls back to the base cursor.
        /// </summary>
        public override CursorType GetCursorType(MouseEventArgs e) {
            if (e.X > this.ren.Location.X && e.X < this.ren.Location.X + this.ren.Size.Width && e.Y > this.ren.Location.Y && e.Y < this.ren.Location.Y + this.ren.Size.Height) {
                if (e.X > this.ren.Location.X + ren.Size.Width - GlobalParams.ScreenFactorAccept(8) && e.Y > this.ren.Location.Y + ren.Size.Height - GlobalParams.ScreenFactorAccept(8)) {
                    return CursorType.SizeNWSE;
                }
                if (e.X > this.ren.Location.X + ren.Size.Width / 2 - GlobalParams.ScreenFactorAccept(4) && e.X < this.ren.Location.X + ren.Size.Width / 2 + GlobalParams.ScreenFactorAccept(4) && e.Y > this.ren.Location.Y + ren.Size.Height - GlobalParams.ScreenFactorAccept(8)) {
                    return CursorType.SizeV;
                }
                if (e.X > this.ren.Location.X + ren.Size.Width - GlobalParams.ScreenFactorAccept(8) && e.Y > this.ren.Location.Y + ren.Size.Height / 2 - GlobalParams.ScreenFactorAccept(4) && e.Y < this.ren.Location.Y + ren.Size.Height / 2 + GlobalParams.ScreenFactorAccept(4)) {
                    return CursorType.SizeH;
                }
            } else if (e.X > this.math.Location.X && e.X < this.math.Location.X + this.math.Size.Width && e.Y > this.math.Location.Y && e.Y < this.math.Location.Y + this.math.Size.Height) {
                // Inside the editor, the point is translated into editor coordinates and the
                // editor chooses the cursor.
                spliter = new Point(e.X - math.Location.X, e.Y - math.Location.Y);
                return math.GetCursorType(new MouseEventArgs(e.Button, 1, spliter.X, spliter.Y, 0));
            }
            return base.GetCursorType(e);
        }

        /// <summary>
        /// Focuses the region, then either starts a resize or forwards the click, in local
        /// coordinates, to the child under the pointer. A click outside both children leaves onMath
        /// unchanged.
        /// </summary>
        public override void OnMouseDown(MouseEventArgs e) {
            this.Focused = true;
            if (e.X > this.ren.Location.X && e.X < this.ren.Location.X + this.ren.Size.Width && e.Y > this.ren.Location.Y && e.Y < this.ren.Location.Y + this.ren.Size.Height) {
                onMath = false;
                // A handle hit records the start point and handle type, and returns before ren
                // sees the click.
                if (e.X > this.ren.Location.X + ren.Size.Width - GlobalParams.ScreenFactorAccept(8) && e.Y > this.ren.Location.Y + ren.Size.Height - GlobalParams.ScreenFactorAccept(8)) {
                    splitting = true;
                    mouseMovingSaver = new Point(e.X, e.Y);
                    this.resizeType = ResizeType.XY;
                    return;
                }
                if (e.X > this.ren.Location.X + ren.Size.Width / 2 - GlobalParams.ScreenFactorAccept(4) && e.X < this.ren.Location.X + ren.Size.Width / 2 + GlobalParams.ScreenFactorAccept(4) && e.Y > this.ren.Location.Y + ren.Size.Height - GlobalParams.ScreenFactorAccept(8)) {
                    splitting = true;
                    mouseMovingSaver = new Point(e.X, e.Y);
                    this.resizeType = ResizeType.Y;
                    return;
                }
                if (e.X > this.ren.Location.X + ren.Size.Width - GlobalParams.ScreenFactorAccept(8) && e.Y > this.ren.Location.Y + ren.Size.Height / 2 - GlobalParams.ScreenFactorAccept(4) && e.Y < this.ren.Location.Y + ren.Size.Height / 2 + GlobalParams.ScreenFactorAccept(4)) {
                    splitting = true;
                    mouseMovingSaver = new Point(e.X, e.Y);
                    this.resizeType = ResizeType.X;
                    return;
                }
                spliter = new Point(e.X - this.ren.Location.X, e.Y - this.ren.Location.Y);
                this.ren.OnMouseDown(new MouseEventArgs(e.Button, 1, spliter.X, spliter.Y, 0));
            } else if (e.X > this.math.Location.X && e.X < this.math.Location.X + this.math.Size.Width && e.Y > this.math.Location.Y && e.Y < this.math.Location.Y + this.math.Size.Height) {
                spliter = new Point(e.X - this.math.Location.X, e.Y - this.math.Location.Y);
                this.math.OnMouseDown(new MouseEventArgs(e.Button, 1, spliter.X, spliter.Y, 0));
                this.math.Focused = true;
                onMath = true;

            }
        }

        /// <summary>
        /// During a resize, moves change the region size; otherwise they go to the child that got
        /// the mouse down. The editor receives coordinates relative to itself, while ren receives
        /// them as they arrive.
        /// </summary>
        public override void OnMouseMove(MouseEventArgs e) {
            if (e.X != spliter.X || e.Y != spliter.Y) {
                if (!onMath) {
                    if (splitting) {
                        Size adder = new Size();
                        if (resizeType == ResizeType.XY) {
                            // The size changes by the distance moved since the last event; at
                            // 300x250, a move from (290, 240) to (300, 245) on the corner gives
                            // 310x255.
                            adder = new Size(Size.Width + (e.X - mouseMovingSaver.X), Size.Height + (e.Y - mouseMovingSaver.Y));
                        } else if (resizeType == ResizeType.Y) {
                            adder = new Size(Size.Width, Size.Height + (e.Y - mouseMovingSaver.Y));
                        } else if (resizeType == ResizeType.X) {
                            adder = new Size(Size.Width + (e.X - mouseMovingSaver.X), Size.Height);

                        }
                        // Neither side may drop below 50 pixels.
                        this.Size = new Size(adder.Width < 50 ? 50 : adder.Width, adder.Height < 50 ? 50 : adder.Height);
                        mouseMovingSaver = new Point(e.X, e.Y);
                        // Re-centres the view for the new canvas size in the same way as Reset,
                        // without clearing the user's pan or rotation.
                        if (ren.PType == PlotType.Plot3D) {
                            ren.cnx = ren.Size.Width / 2;
                            ren.cny = ren.Size.Height / 2;
                        } else if (ren.PType == PlotType.Plot2D) {
                            ren.cnx = ren.Size.Width;
                            ren.cny = 0;
                        }
                        ren.Refresh();
                        RePainter();
                        return;
                    } else {
                        this.ren.OnMouseMove(new MouseEventArgs(e.Button, 1, e.X, e.Y, 0));
                        RePainter();
                    }
                }
                else {
                    this.math.OnMouseMove(new MouseEventArgs(e.Button, 1, e.X - this.math.Location.X, e.Y - this.math.Location.Y, 0));
                    RePainter();
                }
            }
        }

        /// <summary>
        /// Sends the release to the child that got the mouse down and ends any resize. For ren, the
        /// coordinates are shifted by both locations and a further 4 pixels.
        /// </summary>
        public override void OnMouseUp(MouseEventArgs e) {
            if (onMath == false)
                this.ren.OnMouseUp(new MouseEventArgs(e.Button, 1, e.X - this.ren.Location.X - this.Location.X - 4, e.Y - this.ren.Location.Y - this.Location.Y - 4, 0));
            else
                this.math.OnMouseUp(new MouseEventArgs(e.Button, 1, e.X - this.math.Location.X, e.Y - this.math.Location.Y, 0));
            splitting = false;
            resizeType = ResizeType.None;
        }

        /// <summary>
        /// Focus is passed to the editor, and it is repainted only when the value really changes.
        /// </summary>
        public override bool Focused {
            get { return base.Focused; }
            set {
                if (base.Focused != value) {
                    base.Focused = value;
                    math.Focused = value;
                    math.RePainter();
                }
            }
        }
        /// <summary>
        /// The clip rectangle's origin is where this region is drawn; each child is painted at that
        /// origin plus its own location.
        /// </summary>
        public override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            math.OnPaint(new PaintEventArgs(e.Graphics,new Rectangle(math.Location.X + e.ClipRectangle.X, math.Location.Y + e.ClipRectangle.Y, math.Size.Width, math.Size.Height)));
            Rectangle rectThis = new Rectangle(e.ClipRectangle.X + this.ren.Location.X, e.ClipRectangle.Y + this.ren.Location.Y, this.ren.Size.Width, this.ren.Size.Height);
            // The canvas is clipped to its own rectangle so plot lines cannot spill over the
            // editor; the previous clip is restored afterwards.
            Region regionSaver = e.Graphics.Clip;
            e.Graphics.Clip = new Region(rectThis);
            this.ren.OnPaint(new PaintEventArgs(e.Graphics, rectThis));
            e.Graphics.Clip = regionSaver;
            // The frame starts at the region origin and is two pixels larger than the canvas,
            // which sits at (1, 1).
            e.Graphics.DrawRectangle(drawPen, e.ClipRectangle.X, e.ClipRectangle.Y, ren.Size.Width + 1, ren.Size.Height + 1);
            // On platforms other than DesignedForWindows, a focused region shows three small
            // squares at the handle zones used by the mouse code.
            if (Focused && GlobalParams.Platform != PlatformType.DesignedForWindows) {
                e.Graphics.FillRectangle(brush[ColorScheme.TextMath],
                    e.ClipRectangle.X + ren.Location.X + ren.Size.Width - GlobalParams.ScreenFactorAccept(5),
                    e.ClipRectangle.Y + ren.Location.Y + ren.Size.Height - GlobalParams.ScreenFactorAccept(5),
                    GlobalParams.ScreenFactorAccept(6),
                    GlobalParams.ScreenFactorAccept(6));
                e.Graphics.FillRectangle(brush[ColorScheme.TextMath],
                    e.ClipRectangle.X + ren.Location.X + ren.Size.Width - GlobalParams.ScreenFactorAccept(5),
                    e.ClipRectangle.Y + ren.Location.Y + ren.Size.Height / 2 - GlobalParams.ScreenFactorAccept(3),
                    GlobalParams.ScreenFactorAccept(6),
                    GlobalParams.ScreenFactorAccept(6));
                e.Graphics.FillRectangle(brush[ColorScheme.TextMath],
                    e.ClipRectangle.X + ren.Location.X + ren.Size.Width / 2 - GlobalParams.ScreenFactorAccept(3),
                    e.ClipRectangle.Y + ren.Location.Y + ren.Size.Height - GlobalParams.ScreenFactorAccept(5),
                    GlobalParams.ScreenFactorAccept(6),
                    GlobalParams.ScreenFactorAccept(6));
            }

        }
        /// <summary>
        /// Records an undo step only when something changed. Changes to layout or appearance push a
        /// plain step with the given referer. When the last step is a math step, evaluation and
        /// term changes push a new math step, and an identical state pushes nothing.
        /// </summary>
        public override void HistoryManager(string referer) {
            if (this.UnReDoPoint >= 0) {
                if (UnReDO[this.UnReDoPoint].Location != Location ||
                    UnReDO[this.UnReDoPoint].TextColor != this.TextColor ||
                    UnReDO[this.UnReDoPoint].BackColor != this.BackColor ||
                    UnReDO[this.UnReDoPoint].FontHeight != this.FontHeight ||
                    UnReDO[this.UnReDoPoint].Border != this.Border) {
                    this.referer = referer;
                    base.PushHistoryStep(new HistoryStepBase());
                    return;
                }
                else if (UnReDO[this.UnReDoPoint] is MathRegion.MathHistoryStep) {
                    MathRegion.MathHistoryStep last = (MathRegion.MathHistoryStep)UnReDO[this.UnReDoPoint];
                    bool newStep = false;
                    if (base.Evaluable != last.evaluate) {
                        this.referer = "evaluate";
                        newStep = true;
                    }
                    else if (this.math.Terms.Length != last.value.Length) {
                        this.referer = "terms";
                        newStep = true;
                    }
                    else {
                        // Terms are compared by text, type and child count only.
                        for (int i = this.math.Terms.Length - 1; i >= 0; i--) {
                            if (this.math.Terms[i].Text != last.value[i].Text ||
                                this.math.Terms[i].Type != last.value[i].Type ||
                                this.math.Terms[i].ChildCount != last.value[i].ChildCount) {
                                this.referer = "terms";
                                newStep = true;
                                break;
                            }
                        }
                    }
                    if (newStep == false) {
                        return;
                    }
                }
            }

            // An editor holding only the placeholder is never recorded.
            if (this.math.Terms.Length == 1 && this.math.Terms[0].Text == DefaultTexts.Placeholder) {
                return;
            }

            // The first step is always labelled "terms".
            if (this.UnReDoPoint == -1) {
                this.referer = "terms";
            }
            // The step captures the editor's selection, watch and Optimize values.
            base.PushHistoryStep(new MathRegion.MathHistoryStep(this.math.sel, this.math.watch, this.math.Optimize));
        }
        /// <summary>
        /// For math steps, restores the terms as fresh copies so later edits cannot change the
        /// stored step, along with both selection and watch entries and the evaluation flag. The
        /// base then applies its own part.
        /// </summary>
        protected override void AcceptHistoryStep(HistoryStepBase unReDo_Common) {
            if (unReDo_Common is MathRegion.MathHistoryStep) {
                MathRegion.MathHistoryStep last = (MathRegion.MathHistoryStep)unReDo_Common;
                this.math.Terms = new Term[last.value.Length];
                for (int i = this.math.Terms.Length - 1; i >= 0; i--) {
                    this.math.Terms[i] = new Term(last.value[i]);
                }
                for (int i = 1; i >= 0; i--) {
                    this.math.sel[i] = last.sel[i];
                }
                for (int i = 1; i >= 0; i--) {
                    this.math.watch[i] = last.watch[i];
                }
                // Using the property rather than the base repaints only if the flag actually
                // changes.
                Evaluable = last.evaluate;
            }
            base.AcceptHistoryStep(unReDo_Common);
        }
        /// <summary>
        /// A clone gets its own renderer and editor through the copy constructor.
        /// </summary>
        public override RegionBase Clone() {
            return new PlotRegion(this);
        }

        /// <summary>
        /// Shows the expression in standard text form, or the base text when the editor is empty.
        /// </summary>
        public override string ToString() {
            if (this.math.Terms != null && this.math.Terms.Length > 0) {
                return TalviMex.Manager.Converter.ToStringStandard(this.math.Terms);
            }
            return base.ToString();
        }
    }
}
