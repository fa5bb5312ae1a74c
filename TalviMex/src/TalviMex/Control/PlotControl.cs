/*
 * Combines a plot renderer (ren) and a formula editor (math) into one document control, with the
 * renderer at the top and the editor directly below. It lays the two out and hit-tests them,
 * forwards mouse and paint events to each in its own coordinates, and lets the user drag handles
 * to resize the plot. Recalculation requests from both children go to NeedToCalculate.
 * FunctionLoader2D and FunctionLoader3D turn the editor's terms into vertex arrays: they write
 * each sample value into the "x" (and "y") identifier terms and evaluate numerically. Plot
 * commands arrive as "PLOT…" strings through Action; every other command goes to the editor, and
 * undo snapshots pair the editor's terms with the Evaluate flag.
 */
namespace TalviMex.Control
{
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using TalviMex.Math;
using TalviMex.Manager;
using TalviMex.Math.Numeric;

    public class PlotControl : CommonControl
    {
        private Pen PEN;
        private Point LastMouseCoordinates;
        public Renderer ren;
        public MathControl math;
        /// <summary>
        /// Scale from plot units to renderer units in 3D: every 3D vertex, axis and unit vector is
        /// multiplied by it; Init sets it from ScreenFactorAccept(10).
        /// </summary>
        public int Large;
        /// <summary>
        /// Half-extent of the 3D sampling grid: x runs from -Accuracy.X to Accuracy.X and y
        /// likewise, and Reset makes the 3D axes Accuracy + 1 units long.
        /// </summary>
        public Point Accuracy;
        protected int selecter;
        private bool evaluate;
        public int rotate_x;
        public int rotate_y;
        public int rotate_z;
        public int transpose_x;
        public int transpose_y;
        public int transpose_z;
        public double scale_x;
        public double scale_y;
        public double scale_z;
        public bool prefs;
        /// <summary>
        /// Set on mouse down to record which child owns the gesture; OnMouseMove and OnMouseUp
        /// route to math when true and to the renderer (or the resize drag) otherwise. A press
        /// outside both children leaves it unchanged.
        /// </summary>
        private bool IsMathControlWasClicked;
        /// <summary>
        /// Resize-drag state: OnMouseDown sets it on one of the three handles and OnMouseUp clears
        /// it; sizeStart moves to the pointer after each step, so every move applies only its own
        /// delta.
        /// </summary>
        private bool sizeChanging;
        private Point sizeStart = new Point(0, 0);
        private SizeChangeDirection sizeDirection = SizeChangeDirection.Both;

        public PlotType PType
        {
	        get 
	        { 
		        return ren.PType;
	        }
	        set 
	        { 
		        ren.PType = value;
	        }
        }
        public RenderType RType
        {
	        get 
	        { 
		        return ren.RType;
	        }
	        set 
	        { 
		        ren.RType = value;
	        }
        }
        public MouseEventType METype
        {
	        get 
	        { 
		        return ren.METype;
	        }
	        set 
	        { 
		        ren.METype = value;
	        }
        }
        /// <summary>
        /// Reads true only when this control and both children are current; writing pushes the same
        /// value into math, ren and the base, in that order.
        /// </summary>
        public override bool InDate
        {
            get
            {
                return (base.InDate && math.InDate && ren.InDate);
            }
            set
            {
                math.InDate = value;
                ren.InDate = value;
                base.InDate = value;
            }
        }
        public override string ErrorText
        {
            get
            {
                return base.ErrorText;
            }
            // Forwarded to math only once math exists; clearing the text (null or empty) also
            // resets math.error to -1.
            set
            {
                if (math != null)
                {
                    math.ErrorText = value;
                    if(value == "" || value == null)
                        math.error = -1;
                }
                base.ErrorText = value;
            }
        }
        public override System.Drawing.Color TextColor
        {
            get
            {
                return base.TextColor;
            }
            set
            {
                if (math != null) math.TextColor = value;
                base.TextColor = value;
            }
        }
        public override System.Drawing.Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                if (math != null) math.BackColor = value;
                base.BackColor = value;
            }
        }
        public bool Evaluate
        {
            get
            {
                return evaluate;
            }

            // Acts only on a real change: it repaints and records an undo step tagged "evaluate".
            // While false, OnPaint draws a small black marker near the top-right corner.
            set
            {
                if (evaluate != value)
                {
                    evaluate = value;
                    RePainter();
                    UndoRedoManager("evaluate");
                }
            }
        }

        /// <summary>
        /// Default view: no rotation or translation, unit scale and evaluation on; Init then wires
        /// the fresh children.
        /// </summary>
        public PlotControl()
        {
            rotate_x = 0;
            rotate_y = 0;
            rotate_z = 0;

            transpose_x = 0;
            transpose_y = 0;
            transpose_z = 0;

            scale_x = 1;
            scale_y = 1;
            scale_z = 1;

            evaluate = true;

            ren = new Renderer();
            math = new MathControl();

            Init();
        }

        /// <summary>
        /// Deep-copies through the children's copy constructors, then Init subscribes this
        /// instance's handlers to the new children. Init also calls Reset, so the clone's renderer
        /// starts from the default view transforms whatever the source showed.
        /// </summary>
        public PlotControl(PlotControl value)
            : base(value)
        {
            rotate_x = value.rotate_x;
            rotate_y = value.rotate_y;
            rotate_z = value.rotate_z;

            transpose_x = value.transpose_x;
            transpose_y = value.transpose_y;
            transpose_z = value.transpose_z;

            scale_x = value.scale_x;
            scale_y = value.scale_y;
            scale_z = value.scale_z;

            evaluate = value.Evaluate;

            ren = new Renderer(value.ren);
            math = new MathControl(value.math);

            Init();
        }

        /// <summary>
        /// Must run after ren and math are assigned. It places math 2 px below the renderer and
        /// subscribes to both children's events. It then calls Reset, which reads ren.PType and
        /// ren.Size, before the first ren.Refresh.
        /// </summary>
        void Init()
        {
	        PEN = new Pen(Color.Black);
            LastMouseCoordinates = new Point(0, 0);
            
            Large = GlobalParams.ScreenFactorAccept(10);
            
            Accuracy = new Point(7, 7);
            
            ren.Location = new Point(1, 1);
            ren.GridSize = GlobalParams.ScreenFactorAccept(25);
            ren.METype = MouseEventType.Rotate;
            ren.RType = RenderType.Lines;
            ren.Color_Plot = Color.Blue;
            ren.repainting += new RePaintMe(this_repainting);
            // The renderer and the editor ask for recalculation through the same handler.
            ren.CalculateThePlot += new CalculateActionEventHandler(math_CalculateMe);
            ren.drawCustomLine += new NeedToDrawCustomLineEventHandler(ren_drawCustomLine);
            
            math.IsChildControl = true;
            
            math.Location = new Point(0, ren.Location.Y + ren.Size.Height + 2);
            math.repainting += new RePaintMe(this_repainting);
            math.CalculateMe += new CalculateActionEventHandler(math_CalculateMe);
            math.OnResize += new CommonActionEventHandler(math_OnResize);
            math.setControlEvaluationState += new ControlEvaluationStateEventHandler(math_SetEvaluationState);
            math.historyChanged += new HistoryChangedEventHandler(math_historyChanged);
            math.drawCustomLine += new NeedToDrawCustomLineEventHandler(math_drawCustomLine);

            Reset();

            ren.Refresh();
        }

        private void ren_drawCustomLine(PaintEventArgs e, Pen pen, int x1, int y1, int x2, int y2)
        {
            e.Graphics.DrawLine(pen, x1, y1, x2, y2);
        }

        /// <summary>
        /// Removes the clip rectangle's origin from each endpoint before passing the line to
        /// CustomLineDrawing; OnPaint gives math a clip rectangle shifted by math's own location.
        /// </summary>
        private void math_drawCustomLine(PaintEventArgs e, Pen pen, int x1, int y1, int x2, int y2)
        {
            this.CustomLineDrawing(e, pen, x1 - e.ClipRectangle.X, y1 - e.ClipRectangle.Y, x2 - e.ClipRectangle.X, y2 - e.ClipRectangle.Y);
        }
    /// <summary>
    /// Any change in the editor's history re-runs the snapshot comparison in UndoRedoManager, which
    /// decides whether a new step is needed.
    /// </summary>
    private void math_historyChanged(CommonControl sender)
    {
        UndoRedoManager("");
    }
    private void math_SetEvaluationState(CommonControl sender, bool state)
    {
            this.SetEvaluationState(state);
    }

    /// <summary>
    /// Lays out the children from this control's Size: the renderer is 10 px narrower and takes the
    /// height left after math's height plus 3, and math moves to 2 px below it. Example: Size
    /// 300x250 with math 40 high gives a 290x207 renderer and math at y = 1 + 207 + 2 = 210.
    /// </summary>
    protected override void Resize()
    {
            ren.Size = new Size(Size.Width - 10, Size.Height - (math.Size.Height + 3));
            math.Location = new Point(0, ren.Location.Y + ren.Size.Height + 2);
        base.Resize();
    }
    /// <summary>
    /// Runs when the editor changes size. It grows or shrinks this control to enclose both children
    /// and keeps the renderer's size. It calls base.Resize directly, so the renderer isn't laid out
    /// again from the new Size. Example: renderer 290 wide, math 320 wide at y = 210 and 40 high
    /// gives Size 320x250.
    /// </summary>
    private void math_OnResize(CommonControl sender)
    {
            Size = new Size(System.Math.Max(ren.Size.Width + 10, math.Size.Width), math.Location.Y + math.Size.Height);
        base.Resize();
    }

    /// <summary>
    /// Any child repaint request copies math's InDate through the InDate setter, which also writes
    /// it to the renderer and the base, then repaints the whole control.
    /// </summary>
    private void this_repainting(CommonControl sender, Rectangle e)
    {
        InDate = math.InDate;
        RePainter();
    }
    public void math_CalculateMe(CalculateType e, CommonControl sender)
    {
        NeedToCalculate(e, sender);
    }
        
    /// <summary>
    /// Handles commands of the form "PLOTn|value" and passes other strings to math. The exact
    /// "PLOT3|0" and "PLOT3|1" cases must stay ahead of the general PLOT3 branch: they switch to 2D
    /// or 3D with a reset view, and 3D also gets an initial Rotate(-100, 10, -2). Any other PLOT3
    /// value only sets the plot type and forces a numeric recalculation. The part after '|' goes
    /// through Convert.ToInt32 and is cast straight to the enum, and every path ends with Resize
    /// and RePainter.
    /// </summary>
    public override void Action(string value)
    {
	if (value.StartsWith("PLOT"))
	{
		if(value == "PLOT3|0")
		{
			this.ren.PType = PlotType.Plot2D;
			Reset();
			ren.Refresh();
			math.Focused = true;
			
		}
		else if(value == "PLOT3|1")
		{
			ren.PType = PlotType.Plot3D;
			Reset();
			ren.Rotate(-100, 10 , -2);
			ren.Refresh();
			math.Focused = true;
		}
		else if(value.StartsWith("PLOT1"))
		{
			// PLOT1 picks the render type and PLOT2 the mouse mode by enum number; only a renderer
			// refresh follows, with no recalculation.
			ren.RType = (RenderType)System.Convert.ToInt32(value.Split('|')[1]);
			ren.Refresh();
		}
		else if(value.StartsWith("PLOT2"))
		{
			ren.METype = (MouseEventType)System.Convert.ToInt32(value.Split('|')[1]);
			ren.Refresh();
		}
		else if(value.StartsWith("PLOT3"))
		{
			ren.PType = (PlotType)System.Convert.ToInt32(value.Split('|')[1]);
			math.InDate = false;
			math_CalculateMe(CalculateType.Numeric, this);
		}
        else if (value.StartsWith("PLOT5"))
        {
            // PLOT5 forces the same recalculation without changing the plot type.
            math.InDate = false;
            math_CalculateMe(CalculateType.Numeric, this);
        }
	}
	else
	{
		math.Action(value);
	}

	Resize();
	RePainter();
}

/// <summary>
/// Plots a matrix literal as one point set. The expression must evaluate to a two-column matrix of
/// (x, y) rows, and each row is mapped to renderer coordinates with the same formula as
/// Calculate2DPoints. Another column count, a failed evaluation or a non-TMatrix result leaves the
/// single set null, since exceptions are swallowed. Example: startX = -10, dx = 0.05 and Width =
/// 400 map x = 0 to (0 + 10) / 0.05 - 400 = -200.
/// </summary>
internal Vertex2D[][] Calculate2DPointsMat(Term[] newIMG, TalviMex.Math.Store store, int Width, int Height, double dx, double dy, double startX, double startY)
{
	Vertex2D[][] arrV = new Vertex2D[1][];
	try
	{	
		TMatrix matrix = (TMatrix)Decision.NumericCalculation(newIMG, ref store);
		arrV[0] = new Vertex2D[matrix.unit.GetLength(0)];
		if (matrix.unit.GetLength(1) == 2)
		{
			for (int i = matrix.unit.GetLength(0) - 1; i >= 0; i--)
			{
				arrV[0][i] = new Vertex2D((matrix.unit[i, 0].obj.ToDouble() - startX) / dx - Width, (matrix.unit[i, 1].obj.ToDouble() - startY) / dy - Height);
			}
		}
		else
		{
			arrV[0] = null;
		}
	}
	catch { }

	return arrV;
}
/// <summary>
/// Samples the expression at Width + 1 columns. x starts at startX and grows by dx, and its value
/// is written as text into every "x" identifier term of newIMG, changing those terms in place,
/// before the terms are evaluated. Returns one vertex array per curve, with null entries for
/// missing, unplottable or post-jump samples. Returns null when evaluation fails on a term other
/// than x.
/// </summary>
internal Vertex2D[][] Calculate2DPoints(Term[] newIMG, TalviMex.Math.Store store, int Width, int Height, double dx, double dy, double startX, double startY)
{
	Vertex2D[][] ret;
	
	double x = startX;
	double y;
	
	// Collects the indices of every "x" identifier term so each sample can overwrite them; the
	// stack and pop loop leave arr in descending index order, which the substitution loop doesn't
	// depend on.
	Stack stc = new Stack();
	int i = newIMG.Length - 1;
	for (; i >= 0; i--)
	{
		if (newIMG[i].Type == TermType.Identifier && newIMG[i].Text == "x")
		{
			stc.Push(i);
		}
	}
	int[] arr = new int[stc.Count];
	for (i = stc.Count - 1; i >= 0; i--)
		arr[i] = (int)stc.Pop();

	TNumber num;
	int k = 1;
	// A trial evaluation with x still unbound decides how many curves (k) there are, and a TSystem
	// result gives one per component. If it throws, PlotEsception aborts on errors caused by other
	// terms. Otherwise k comes from the expression's shape: a trailing Sys function gives
	// ChildCount - 2, a trailing "±" or "%" operator gives 2, and anything else keeps 1.
	try
	{	
		num = TalviMex.Math.Numeric.Expression.Calculate(newIMG, store);
		if (num.obj is TSystem)
		{
			k = ((TSystem)num.obj).matrix.Length;
		}
	}
	catch (Exception e)
	{
		if (PlotEsception(e, newIMG, false))
		{
			return null;
		}
		else if (
            newIMG[newIMG.Length - 1].Type == TermType.Function && 
            (newIMG[newIMG.Length - 1].Text == Function.Sys)
            )
        {
			k = newIMG[newIMG.Length - 1].ChildCount - 2;
		}
        else if(
            newIMG[newIMG.Length - 1].Type == TermType.Operator &&
            (newIMG[newIMG.Length - 1].Text == "±" || newIMG[newIMG.Length - 1].Text == "%")
            )
        {
            k = 2;
        }
	}
	
	// iold and jold hold the current sample's renderer coordinates per curve, and jnew holds the
	// previous sample's vertical coordinate for the jump check.
	double[] iold = new double[k];
	double[] jold = new double[k];
	double[] jnew = new double[k];
	
	ret = new Vertex2D[k][];
	for (i = k - 1; i >= 0; i--)
	{
		ret[i] = new Vertex2D[Width + 1];
	}
	
	// A column whose evaluation throws without PlotEsception aborting keeps null entries in every
	// curve and leaves jnew unchanged, so the next column is compared against the last good
	// sample.
	for (i = 0; i <= Width; i++)
	{
		y = double.NaN;
		for (int j = arr.Length - 1; j >= 0; j--)
		{
			newIMG[arr[j]].Text = MathMethods.LongNumber(x);
		}
		try
		{
			num = Decision.NumericCalculation(newIMG, ref store);
			for (int kk = k - 1; kk >= 0; kk--)
			{
				if (k == 1)
				{
					y = num.obj.ToDouble();
				}
				else
				{
					y = ((TSystem)num.obj).matrix[kk].obj.ToDouble();
				}
				
				// Maps plot values to renderer coordinates offset by -Width and -Height. Example:
				// Height = 300, startY = -7.5, dy = 0.05 and y = 1 give (1 + 7.5) / 0.05 - 300 =
				// -130.
				iold[kk] = (x - startX) / dx - Width;
				jold[kk] = (y - startY) / dy - Height;
				
				// A vertical jump between neighbouring columns larger than the whole plot height
				// is treated as a break, so the point is dropped rather than joined by a
				// near-vertical line. Example: Height 300, previous j = -150 and new j = 400 give
				// |550| > 300, so the point becomes null. The first column is exempt, and after a
				// dropped point the comparison with NaN is false, so the following point is kept.
				if(i != 0)
				{
					if(System.Math.Abs(jold[kk] - jnew[kk]) > Height)
					{
						jold[kk] = double.NaN;	
					}
				}
				
				// Dropped points become null so the renderer sees a gap; besides NaN and infinity
				// this removes values outside the 16-bit signed range.
				if (double.IsNaN(jold[kk]) || double.IsInfinity(jold[kk]) || jold[kk] > 32767 || jold[kk] < -32768) // 16 bit signed integer
				{
					ret[kk][i] = null;
				}
				else
				{
					ret[kk][i] = new Vertex2D(iold[kk], jold[kk]);
				}
				
				jnew[kk] = jold[kk];
			}
		}
		catch (Exception e)
		{
			if (PlotEsception(e, newIMG, false))
			{
				return null;
			}
		}
		x += dx;
	}
	return ret;
}
/// <summary>
/// Builds the 2D curves for the current view. The visible x range comes from the renderer width and
/// limits_y (pixels per unit), and the y range from the height and limits_x, both centred on zero.
/// The pan offsets ren.transpose_x/y, in pixels, then shift both ends. Example: Width 400, limits_y
/// 20 and transpose_x 40 give startX = -10, endX = 10 and dx = 0.05. Both ends then shift by 2 to
/// -12..8, leaving dx at 0.05.
/// </summary>
internal Vertex2D[][] FunctionLoader2D(TalviMex.Math.Store store)
{
	int Width = ren.Size.Width;
	int Height = ren.Size.Height;
	double startX = -(double)Width / ren.limits_y / 2;
	double endX = Width / ren.limits_y / 2;
	double startY = -(double)Height / ren.limits_x / 2;
	double endY = Height / ren.limits_x / 2;
	
	double dx_old = (double)(endX - startX) / Width;
	double dy_old = (double)(endY - startY) / Height;
	
	startX -= ren.transpose_x * dx_old;
	endX -= ren.transpose_x * dx_old;
	startY -= ren.transpose_y * dy_old;
	endY -= ren.transpose_y * dy_old;
	
	double dx = (endX - startX) / Width;
	double dy = (endY - startY) / Height;
	
	// Both ends moved by the same amount, so these assignments give back the scale already in use,
	// up to rounding.
	ren.limits_x = Height / (endY - startY);
	ren.limits_y = Width / (endX - startX);
	

	ErrorText = "";
	
	// The terms are rebuilt as new Term objects, so the x substitutions done while sampling land
	// on these rather than on math.Terms.
	Term[] IMG = new Term[math.Terms.Length];
	for (int i = math.Terms.Length - 1; i >= 0; i--)
	{
		IMG[i] = new Term(math.Terms[i]);
	}
	
	// A failed symbolic simplification is ignored and the unsimplified terms are plotted.
	try
	{
		IMG = Decision.SymbolicCalculation(IMG, ref store);
	}
	catch
	{
	}
	
	if (IMG.Length < 1)
	{
		return null;
	}
	
	int j = 0;
	Term[][] arrIMG = null;
	
	// Localizer splits a trailing Sys or Line function into pieces, and each of the first Length -
	// 2 pieces is plotted as its own expression; anything else is one expression.
	if (
        (IMG[IMG.Length - 1].Text == Function.Sys || IMG[IMG.Length - 1].Text == Function.Line) && 
        IMG[IMG.Length - 1].Type == TermType.Function
        )
    {
		arrIMG = TalviMex.Manager.Expression.Localizer(IMG, IMG.Length - 1);
		j = arrIMG.Length - 2;
	}
	else
	{
		arrIMG = new Term[][] { IMG };
		j = arrIMG.Length;
	}
	
	List<Vertex2D[]> retVert = new List<Vertex2D[]>();
	
	for (int ii = 0; ii < j; ii++) 
	{
		// Each piece is first reduced numerically to terms; if that throws, the piece is sampled
		// as it stands.
		try
		{
			arrIMG[ii] = TalviMex.Math.Numeric.Expression.Calculate(arrIMG[ii], store).obj.ToTerms();
		}
		catch { }

        // A trailing Mat function is plotted as literal points, anything else by sampling x.
        if (arrIMG[ii][arrIMG[ii].Length - 1].Text == Function.Mat && arrIMG[ii][arrIMG[ii].Length - 1].Type == TermType.Function)
        {
            retVert.AddRange(Calculate2DPointsMat(arrIMG[ii], store, Width, Height, dx, dy, startX, startY));
		}
		else
		{
			retVert.AddRange(Calculate2DPoints(arrIMG[ii], store, Width, Height, dx, dy, startX, startY));
		}
	}
	
	return retVert.ToArray();
}


/// <summary>
/// 3D counterpart of Calculate2DPointsMat: a three-column matrix gives (x, y, z) vertices and a
/// two-column matrix gives z = 0, all scaled by Large. The vertices are stored as a rows × 1 grid
/// in a single set, and a swallowed exception leaves that set null.
/// </summary>
internal Vertex3D[][,] Calculate3DPointsMat(Term[] newIMG, TalviMex.Math.Store store)
{
	Vertex3D[][,] arrV = new Vertex3D[1][,];
	
	try
	{	
		TMatrix matrix = (TMatrix)Decision.NumericCalculation(newIMG, ref store);
		arrV[0] = new Vertex3D[matrix.unit.GetLength(0), 1];
		if (matrix.unit.GetLength(1) == 3)
		{
			for (int i = matrix.unit.GetLength(0) - 1; i >= 0; i--)
			{
				arrV[0][i, 0] = new Vertex3D(matrix.unit[i, 0].obj.ToDouble() * Large, matrix.unit[i, 1].obj.ToDouble() * Large, matrix.unit[i, 2].obj.ToDouble() * Large);
			}
		}
		else if (matrix.unit.GetLength(1) == 2)
		{
			for (int i = matrix.unit.GetLength(0) - 1; i >= 0; i--)
			{
				arrV[0][i, 0] = new Vertex3D(matrix.unit[i, 0].obj.ToDouble() * Large, matrix.unit[i, 1].obj.ToDouble() * Large, 0);
			}
		}
		else
		{
			// As in the 2D version, a bad column count leaves the set null and nothing is
			// drawn.
			arrV[0] = null;
		}
	}
	catch { }
	
	return arrV;
}
/// <summary>
/// Samples z over a square grid. x and y each run from -Accuracy to +Accuracy in steps of koef and
/// are written as text into every "x" and "y" identifier term before the terms are evaluated. Each
/// curve gets a grid of Vertex3D scaled by Large, null where z is NaN or infinite or the sample
/// throws. Returns null if evaluation fails on a term other than x or y.
/// </summary>
internal Vertex3D[][,] Calculate3DPoints(Term[] newIMG, TalviMex.Math.Store store)
{
	Vertex3D[][,] ret;
	
    // The grid step is 0.5 on the PC platform and 1 elsewhere. Example: Accuracy 7 gives 7 * 2 /
    // 0.5 + 1 = 29 samples per axis on PC and 15 otherwise. 0.5 is exact in binary, so the loops
    // reach +7 and fill every slot.
    double koef = GlobalParams.Platform == PlatformType.PC ? 0.5 : 1;

    Stack xs = new Stack();
	Stack ys = new Stack();
	for (int i = newIMG.Length - 1; i >= 0; i--)
	{
		if (newIMG[i].Type == TermType.Identifier)
		{
			if (newIMG[i].Text == "x")
			{
				xs.Push(i);
			}
			else if (newIMG[i].Text == "y")
			{
				ys.Push(i);
			}
		}
	}
	int[] arrx = new int[xs.Count];
	int[] arry = new int[ys.Count];
	for (int i = xs.Count - 1; i >= 0; i--)
		arrx[i] = (int)xs.Pop();
	for (int i = ys.Count - 1; i >= 0; i--)
		arry[i] = (int)ys.Pop();

	TNumber num;
	int k = 1;
	// Same curve-count probe as in Calculate2DPoints, with y also accepted as an unbound variable.
	try
	{	
		num = TalviMex.Math.Numeric.Expression.Calculate(newIMG, store);
		if (num.obj is TSystem)
		{
            k = ((TSystem)num.obj).matrix.Length;
		}
	}
	catch (Exception e)
	{
		if (PlotEsception(e, newIMG, true))
		{
			return null;
		}
		else if (
            newIMG[newIMG.Length - 1].Type == TermType.Function && 
            (newIMG[newIMG.Length - 1].Text == Function.Sys)
            )
        {
            k = newIMG[newIMG.Length - 1].ChildCount - 2;
		}
        else if (
            newIMG[newIMG.Length - 1].Type == TermType.Operator &&
            (newIMG[newIMG.Length - 1].Text == "±" || newIMG[newIMG.Length - 1].Text == "%")
            )
        {
            k = 2;
        }
    }


    ret = new Vertex3D[k][,];
    for (int i = k - 1; i >= 0; i--)
	{
        ret[i] = new Vertex3D[(int)(Accuracy.X * 2 / koef) + 1, (int)(Accuracy.Y * 2 / koef) + 1];
    }

    double x, y, z = double.NaN;
	x = -Accuracy.X;
	int ii = 0;
	while (x <= Accuracy.X)
	{
        y = -Accuracy.Y;
        int jj = 0;
		while (y <= Accuracy.Y)
		{
			z = double.NaN;
			for (int i = arrx.Length - 1; i >= 0; i--)
			{
				newIMG[arrx[i]].Text = MathMethods.LongNumber(x); 
			}
			for (int i = arry.Length - 1; i >= 0; i--)
			{
				newIMG[arry[i]].Text = MathMethods.LongNumber(y); 
			}
			try
			{
                num = Decision.NumericCalculation(newIMG, ref store);
                
                for (int kk = k - 1; kk >= 0; kk--)
                {
                    if (k == 1)
                    {
                        z = num.obj.ToDouble();
                    }
                    else
                    {
                        z = ((TSystem)num.obj).matrix[kk].obj.ToDouble();
                    }
                    // Unlike the 2D sampler there is no jump check here; only NaN and infinite z
                    // values are dropped.
                    if (double.IsNaN(z) || double.IsInfinity(z))
                    {
                        ret[kk][ii, jj] = null;
                    }
                    else
                    {
                        ret[kk][ii, jj] = new Vertex3D(x * Large, y * Large, z * Large);
                    }
                }		
			}
			catch (Exception e)
			{
				if (PlotEsception(e, newIMG, true))
				{
					return null;
				}
			}
			y += koef;
            jj++;
        }
		x += koef;
		ii++;
	}
	return ret;
}
/// <summary>
/// Uses the same term preparation and Sys/Line splitting as FunctionLoader2D, but skips the
/// view-range setup and the per-piece numeric reduction; the sampling grid comes from Accuracy
/// rather than the renderer size.
/// </summary>
internal Vertex3D[][,] FunctionLoader3D(TalviMex.Math.Store store)
{
	ErrorText = "";

	
	Term[] IMG = new Term[math.Terms.Length];
	for (int i = math.Terms.Length - 1; i >= 0; i--)
	{
		IMG[i] = new Term(math.Terms[i]);
	}
	
	try
	{
		IMG = Decision.SymbolicCalculation(IMG, ref store);
	}
	catch
	{
	}
	
	if (IMG.Length < 1)
	{
		return null;
	}
	
	int j = 0;
	Term[][] arrIMG = null;
	
	if (
        (IMG[IMG.Length - 1].Text == Function.Sys || IMG[IMG.Length - 1].Text == Function.Line) &&
        IMG[IMG.Length - 1].Type == TermType.Function
        )
    {
		arrIMG = TalviMex.Manager.Expression.Localizer(IMG, IMG.Length - 1);
		j = arrIMG.Length - 2;
	}
	else
	{
		arrIMG = new Term[][] { IMG };
		j = arrIMG.Length;
	}
	
	List<Vertex3D[,]> retVert = new List<Vertex3D[,]>();
	
	for (int i = 0; i < j; i++) 
	{
        if (arrIMG[i][arrIMG[i].Length - 1].Text == Function.Mat && arrIMG[i][arrIMG[i].Length - 1].Type == TermType.Function)
        {
			retVert.AddRange(Calculate3DPointsMat(arrIMG[i], store));
		}
		else
		{
			retVert.AddRange(Calculate3DPoints(arrIMG[i], store));
		}
	}
	
	return retVert.ToArray();
}

/// <summary>
/// Decides whether an evaluation error stops plotting. The inner exception's message is read as the
/// index of the offending term. If that term isn't an "x" identifier (or, in 3D, an "x" or "y"
/// identifier), dec_errorprovider_nu reports the error and true is returned. An error with no inner
/// exception, or one naming a plot variable, returns false.
/// </summary>
private bool PlotEsception(Exception e, Term[] newIMG, bool is3D)
{
	if (e.InnerException != null)
	{
		int arg = Convert.ToInt32(e.InnerException.Message);
		if (
            (newIMG[arg].Text != "x" && (!is3D || newIMG[arg].Text != "y"))
            || newIMG[arg].Type != TermType.Identifier
            )
		{
			dec_errorprovider_nu(e, arg, newIMG[arg]);
			return true;
		}
	}
	return false;
}
/// <summary>
/// Restores the renderer's default view for the current plot type; other types only get their
/// transforms cleared. In 3D this means 10 screen-scaled pixels per unit on each axis, the
/// projection centre mid-renderer and a viewer distance of 50 * Large. The axes reach one unit past
/// the sampling grid (z uses Accuracy.X), and the unit vectors have length Large.
/// </summary>
public void Reset()
{
	ren.transpose_x = 0;
	ren.transpose_y = 0;
	ren.transpose_z = 0;
	
	ren.scale_x = 1;
	ren.scale_y = 1;
	ren.scale_z = 1;
	
	ren.rotate_x = 0;
	ren.rotate_y = 0;
	ren.rotate_z = 0;
	
	if (ren.PType == PlotType.Plot3D)
	{
		ren.limits_x = GlobalParams.ScreenFactorAccept(10);
		ren.limits_y = GlobalParams.ScreenFactorAccept(10);
		ren.limits_z = GlobalParams.ScreenFactorAccept(10);
		ren.cnx = ren.Size.Width / 2;
		ren.cny = ren.Size.Height / 2;
		ren.dist = 50 * Large;
		
		ren.axisX3D = new Vertex3D((Accuracy.X + 1) * Large, 0, 0);
		ren.axisY3D = new Vertex3D( 0, (Accuracy.Y + 1) * Large, 0);
		ren.axisZ3D = new Vertex3D( 0, 0, (Accuracy.X + 1) * Large);
		
		ren.ortX3D = new Vertex3D(Large, 0, 0);
		ren.ortY3D = new Vertex3D(0, Large, 0);
		ren.ortZ3D = new Vertex3D(0, 0, Large);
		
		ren.StartPoint3D = new Vertex3D(0, 0, 0);
	}
	else if(ren.PType == PlotType.Plot2D)
	{
		// The 2D scale follows the aspect ratio: koef = width / height / 1.66 is used for both
		// axes. Example: a 400x300 renderer gives koef ≈ 0.803 and about 8.03 pixels per unit, so
		// FunctionLoader2D shows x from about -24.9 to 24.9.
		double koef = (double)ren.Size.Width / (double)ren.Size.Height / 1.66;

		ren.limits_x = 10 * koef;
		ren.limits_y = 10 * koef;

		// In 2D cnx is the full renderer width and cny is zero; OnMouseMove sets the same pair
		// again after a resize.
		ren.cnx = ren.Size.Width;
		ren.cny = 0;
		
		ren.axisX2D = new Vertex2D(0, 0);
		ren.axisY2D = new Vertex2D(0, 0);
		
		ren.StartPoint2D = new Vertex2D(-ren.Size.Width / 2, -ren.Size.Height / 2);
	}
}

        /// <summary>
        /// Hit test in this control's coordinates with strict bounds, so a point on a child's edge
        /// counts as "plot"; the renderer is checked first.
        /// </summary>
        public string GetControlType(Point e)
        {
	        if(e.X > ren.Location.X && e.X < ren.Location.X + ren.Size.Width && e.Y > ren.Location.Y && e.Y < ren.Location.Y + ren.Size.Height)
	        {
		        return "render";
	        }
	        else if(e.X > math.Location.X && e.X < math.Location.X + math.Size.Width &&e.Y > math.Location.Y && e.Y< math.Location.Y + math.Size.Height)
	        {
		        return "math";
	        }
	        else
	        {
		        return "plot";
	        }
        }

        /// <summary>
        /// The resize handles lie in the renderer's bottom-right, screen-scaled. An 8 px square in
        /// the corner gives diagonal sizing, an 8 px wide strip at the bottom centre vertical, and
        /// one at the right-edge middle horizontal. OnMouseDown tests the same zones in the same
        /// order, so change both together. Over math, the position is translated to math's
        /// coordinates and stored in LastMouseCoordinates.
        /// </summary>
        public override CursorType GetCursorType(MouseEventArgs e)
        {
	        if(e.X > ren.Location.X && e.X < ren.Location.X + ren.Size.Width && e.Y > ren.Location.Y && e.Y < ren.Location.Y + ren.Size.Height)
	        {
		        if(e.X > ren.Location.X + ren.Size.Width - GlobalParams.ScreenFactorAccept(8) && e.Y > ren.Location.Y + ren.Size.Height - GlobalParams.ScreenFactorAccept(8))
                {
                    return CursorType.SizeNWSE;
                }
		        else if(e.X > ren.Location.X + ren.Size.Width / 2 - GlobalParams.ScreenFactorAccept(4) && e.X < ren.Location.X + ren.Size.Width / 2 + GlobalParams.ScreenFactorAccept(4) &&  e.Y > ren.Location.Y + ren.Size.Height - GlobalParams.ScreenFactorAccept(8))
                {
                    return CursorType.SizeV;
                }
		        else if(e.X > ren.Location.X + ren.Size.Width - GlobalParams.ScreenFactorAccept(8) && e.Y > ren.Location.Y + ren.Size.Height / 2 - GlobalParams.ScreenFactorAccept(4) && e.Y < ren.Location.Y + ren.Size.Height / 2 + GlobalParams.ScreenFactorAccept(4))
                {
                    return CursorType.SizeH;
                }
	        }
	        else if(e.X > math.Location.X && e.X < math.Location.X + math.Size.Width &&e.Y > math.Location.Y && e.Y< math.Location.Y + math.Size.Height)
	        {
		        LastMouseCoordinates = new Point(e.X - math.Location.X, e.Y - math.Location.Y);
		        return math.GetCursorType(new MouseEventArgs(e.Button, 1, LastMouseCoordinates.X, LastMouseCoordinates.Y, 0));
	        }
	        return base.GetCursorType(e);
        }

        /// <summary>
        /// Focuses this control, then does one of three things: starts a resize drag on a handle,
        /// forwards the press to the renderer in its local coordinates, or forwards it to math and
        /// focuses the editor. A press in neither child only focuses.
        /// </summary>
        public override void OnMouseDown(MouseEventArgs e)
        {
	        Focused = true;

	        if(e.X > ren.Location.X && e.X < ren.Location.X + ren.Size.Width && e.Y > ren.Location.Y && e.Y < ren.Location.Y + ren.Size.Height)
	        {
		        IsMathControlWasClicked = false;

		        if(e.X > ren.Location.X + ren.Size.Width - GlobalParams.ScreenFactorAccept(8) && e.Y > ren.Location.Y + ren.Size.Height - GlobalParams.ScreenFactorAccept(8))
		        {
                    sizeChanging = true;
                    sizeStart = new Point(e.X, e.Y);
                    sizeDirection = SizeChangeDirection.Both;
			        return;
		        }
		        else if(e.X > ren.Location.X + ren.Size.Width / 2 - GlobalParams.ScreenFactorAccept(4) && e.X < ren.Location.X + ren.Size.Width / 2 + GlobalParams.ScreenFactorAccept(4) &&  e.Y > ren.Location.Y + ren.Size.Height - GlobalParams.ScreenFactorAccept(8))
                {
                    sizeChanging = true;
                    sizeStart = new Point(e.X, e.Y);
                    sizeDirection = SizeChangeDirection.Vertical;
                    return;
		        }
		        else if(e.X > ren.Location.X + ren.Size.Width - GlobalParams.ScreenFactorAccept(8) && e.Y > ren.Location.Y + ren.Size.Height / 2 - GlobalParams.ScreenFactorAccept(4) && e.Y < ren.Location.Y + ren.Size.Height / 2 + GlobalParams.ScreenFactorAccept(4))
		        {
                    sizeChanging = true;
                    sizeStart = new Point(e.X, e.Y);
                    sizeDirection = SizeChangeDirection.Horizontal;
			        return;
		        }
		        else
		        {
			        LastMouseCoordinates = new Point(e.X - ren.Location.X, e.Y - ren.Location.Y);
			        ren.OnMouseDown(new MouseEventArgs(e.Button, 1, LastMouseCoordinates.X, LastMouseCoordinates.Y, 0));
			        return;
		        }
	        }
	        else if(e.X > math.Location.X && e.X < math.Location.X + math.Size.Width &&e.Y > math.Location.Y && e.Y< math.Location.Y + math.Size.Height)
	        {
		        LastMouseCoordinates = new Point(e.X - math.Location.X, e.Y - math.Location.Y);
		        math.OnMouseDown(new MouseEventArgs(e.Button, 1, LastMouseCoordinates.X, LastMouseCoordinates.Y, 0));
		        math.Focused = true;
		        IsMathControlWasClicked = true;
	        }
	        return;
        }
        public override void OnMouseMove(MouseEventArgs e)
        {
	        // A move reported at the last stored coordinates is ignored.
	        if((e.X != LastMouseCoordinates.X || e.Y != LastMouseCoordinates.Y))
	        {
		        if (!IsMathControlWasClicked)
                { 
                    // Resize drag: applies the pointer delta since sizeStart in the chosen
                    // direction, with a 50 px minimum per side, then recentres the renderer's
                    // projection for the new size. Example: Size 300x200 with Both and the pointer
                    // moving from (290, 190) to (300, 195) gives 310x205.
                    if (sizeChanging)
                    {
                        Size size = new Size();
                        if (sizeDirection == SizeChangeDirection.Both)
                        {
                            size = new Size(Size.Width + (e.X - sizeStart.X), Size.Height + (e.Y - sizeStart.Y));   
                        }
                        else if (sizeDirection == SizeChangeDirection.Vertical)
                        {
                            size = new Size(Size.Width, Size.Height + (e.Y - sizeStart.Y));
                        }
                        else if(sizeDirection == SizeChangeDirection.Horizontal)
                        {
                            size = new Size(Size.Width + (e.X - sizeStart.X), Size.Height);
                        }
                        
                        Size = new Size(size.Width >= 50 ? size.Width : 50, size.Height >= 50 ? size.Height : 50);
                        sizeStart = new Point(e.X, e.Y);

		                if (ren.PType == PlotType.Plot3D)
		                {
                            ren.cnx = ren.Size.Width / 2;
                            ren.cny = ren.Size.Height / 2;
		                }
		                else if (ren.PType == PlotType.Plot2D)
		                {
        			        ren.cnx = ren.Size.Width;
        			        ren.cny = 0;
		                }

			            ren.Refresh();
                        RePainter();

			            return;
			        }
			        
			        // Without a resize, the move reaches the renderer in this control's
			        // coordinates, whereas the press and release are translated.
			        ren.OnMouseMove(new MouseEventArgs(e.Button, 1, e.X, e.Y, 0));
			        RePainter();
		        }
		        else
		        {
			        math.OnMouseMove(new MouseEventArgs(e.Button, 1, e.X-math.Location.X, e.Y-math.Location.Y, 0));
			        RePainter();
				}
	        }
	        
	        return;
        }
        /// <summary>
        /// A release goes to whichever child got the press; for the renderer the coordinates lose
        /// its location, this control's Location and 4 more px. Any resize drag ends here and the
        /// direction returns to None.
        /// </summary>
        public override void OnMouseUp(MouseEventArgs e)
        {
	        if(!IsMathControlWasClicked)
	        {
		        ren.OnMouseUp(new MouseEventArgs(e.Button, 1, e.X-ren.Location.X - Location.X - 4, e.Y-ren.Location.Y - Location.Y - 4, 0));
	        }
	        else
	        {
		        math.OnMouseUp(new MouseEventArgs(e.Button, 1, e.X-math.Location.X, e.Y-math.Location.Y, 0));
	        }

	        sizeChanging = false;
	        sizeDirection = SizeChangeDirection.None;
        }

        /// <summary>
        /// Only a real change reaches math and repaints it, which keeps both focus states equal.
        /// </summary>
        public override bool Focused
        {
	        get
	        {
		        return base.Focused;
	        }
	        set
	        {
		        if(base.Focused != value)
		        {
			        base.Focused = value;
			        math.Focused = value;

			        math.RePainter();
		        }
	        }
        }

        /// <summary>
        /// Paints the background, then the editor, renderer, frame and handles. The background is
        /// skipped only when unfocused on a white background, and math gets a clip rectangle
        /// shifted by its location. The renderer paints with the Graphics clip narrowed to its own
        /// rectangle, and the previous clip is restored before the frame so the frame isn't clipped
        /// away.
        /// </summary>
        public override void OnPaint(PaintEventArgs e)
        {
	        if(!Focused)
	        {
		        if(BackColor.ToArgb() != Color.White.ToArgb())
		        {
			        e.Graphics.FillRectangle(brush[1], e.ClipRectangle.X - 1 , e.ClipRectangle.Y - 1, Size.Width - 6, Size.Height - 6);
		        }
	        }
            else
            {
                e.Graphics.FillRectangle(brush[1], e.ClipRectangle.X - 1, e.ClipRectangle.Y - 1, Size.Width - 6, Size.Height - 6);
            }

	        math.OnPaint(new PaintEventArgs(e.Graphics, new Rectangle(math.Location.X + e.ClipRectangle.X, math.Location.Y + e.ClipRectangle.Y, math.Size.Width, math.Size.Height)));

	        Rectangle rectClip = new Rectangle(e.ClipRectangle.X + ren.Location.X, e.ClipRectangle.Y + ren.Location.Y, ren.Size.Width, ren.Size.Height);


	        Region saveRegion = e.Graphics.Clip;
	        e.Graphics.Clip = new Region(rectClip);
	        ren.OnPaint(new PaintEventArgs(e.Graphics, rectClip));
	        e.Graphics.Clip = saveRegion;
	        e.Graphics.DrawRectangle(PEN , e.ClipRectangle.X , e.ClipRectangle.Y , ren.Size.Width + 1, ren.Size.Height + 1);

	        // The three handle squares match the hit zones in GetCursorType and OnMouseDown and
	        // are not drawn on the PPC platform.
	        if(Focused && GlobalParams.Platform != PlatformType.PPC)
	        {
	            e.Graphics.FillRectangle(brush[0], e.ClipRectangle.X + ren.Location.X + ren.Size.Width - GlobalParams.ScreenFactorAccept(5), e.ClipRectangle.Y + ren.Location.Y + ren.Size.Height - GlobalParams.ScreenFactorAccept(5),
		            GlobalParams.ScreenFactorAccept(6), GlobalParams.ScreenFactorAccept(6));
	            e.Graphics.FillRectangle(brush[0], e.ClipRectangle.X + ren.Location.X + ren.Size.Width - GlobalParams.ScreenFactorAccept(5), e.ClipRectangle.Y + ren.Location.Y + ren.Size.Height / 2 - GlobalParams.ScreenFactorAccept(3),
		            GlobalParams.ScreenFactorAccept(6), GlobalParams.ScreenFactorAccept(6));
	            e.Graphics.FillRectangle(brush[0], e.ClipRectangle.X + ren.Location.X + ren.Size.Width / 2 - GlobalParams.ScreenFactorAccept(3), e.ClipRectangle.Y + ren.Location.Y + ren.Size.Height - GlobalParams.ScreenFactorAccept(5),
		            GlobalParams.ScreenFactorAccept(6), GlobalParams.ScreenFactorAccept(6));
	        }
	        
	        if(!Evaluate)
	        {
		        e.Graphics.FillRectangle(blackBrush, e.ClipRectangle.X + Size.Width - 5 - 7, e.ClipRectangle.Y - 2, 
			        6, 6);
	        }
        }

        /// <summary>
        /// Pushes an undo step only when something changed since the latest entry. If the location,
        /// colours, font height or border differ, a plain common entry is pushed with the given
        /// referer. If the latest entry is an editor snapshot, the Evaluate flag and the terms
        /// (length, then each Text, Type and ChildCount) are compared, and nothing is pushed when
        /// all match. Otherwise a new editor snapshot is pushed, unless the editor holds just a
        /// single "#" term.
        /// </summary>
        public override void UndoRedoManager(string referer)
        {
            if (UnReDoPoint >= 0)
            {
                if (UnReDO[UnReDoPoint].Location != Location ||
                    UnReDO[UnReDoPoint].TextColor != this.TextColor ||
                    UnReDO[UnReDoPoint].BackColor != this.BackColor ||
                    UnReDO[UnReDoPoint].FontHeight != FontHeight ||
                    UnReDO[UnReDoPoint].Border != this.Border
                    )
                {
                    this.referer = referer;
                    UnReDoPush(new UnReDO_Common());
                    return;
                }
                else if (UnReDO[UnReDoPoint] is MathControl.UnReDO_MathMemory)
                {
                    MathControl.UnReDO_MathMemory unReDo_MathControl = (MathControl.UnReDO_MathMemory)UnReDO[UnReDoPoint];

                    bool flag = false;
                    if (this.Evaluate != unReDo_MathControl.evaluate)
                    {
                        this.referer = "evaluate";
                        flag = true;
                    }
                    else if (math.Terms.Length != unReDo_MathControl.value.Length)
                    {
                        this.referer = "terms";
                        flag = true;
                    }
                    else
                    {
                        for (int i = math.Terms.Length - 1; i >= 0; i--)
                        {
                            if (math.Terms[i].Text != unReDo_MathControl.value[i].Text ||
                                math.Terms[i].Type != unReDo_MathControl.value[i].Type ||
                                math.Terms[i].ChildCount != unReDo_MathControl.value[i].ChildCount)
                            {
                                this.referer = "terms";
                                flag = true;
                                break;
                            }
                        }
                    }
                    if (!flag)
                    {
                        return;
                    }
                }
            }
            if (math.Terms.Length == 1 && math.Terms[0].Text == "#")
            {
                return;
            }
            // The first snapshot is always tagged "terms"; later snapshots keep the tag set by the
            // comparison above.
            if (UnReDoPoint == -1) { this.referer = "terms"; }
            UnReDoPush(new MathControl.UnReDO_MathMemory(math.Terms, math.sel, math.watch, Evaluate, math.Optimize));
        }
        /// <summary>
        /// Restores an editor snapshot: the terms as new Term objects, the first two entries of sel
        /// and watch, and Evaluate. Evaluate goes through its property, so a change repaints and
        /// calls UndoRedoManager. Every entry is then passed to the base for the common properties.
        /// </summary>
        protected override void UnReDoAccept(UnReDO_Common unReDo_Common)
        {
            if (unReDo_Common is MathControl.UnReDO_MathMemory)
            {
                MathControl.UnReDO_MathMemory unReDo_MathControl = (MathControl.UnReDO_MathMemory)unReDo_Common;
                
                math.Terms = new Term[unReDo_MathControl.value.Length];
                for (int i = math.Terms.Length - 1; i >= 0; i--)
                {
                    math.Terms[i] = new Term(unReDo_MathControl.value[i]);
                }
                for (int i = 1; i >= 0; i--)
                {
                    math.sel[i] = unReDo_MathControl.sel[i];
                }
                for (int i = 1; i >= 0; i--)
                {
                    math.watch[i] = unReDo_MathControl.watch[i];
                }
                this.Evaluate = unReDo_MathControl.evaluate;
            }
            base.UnReDoAccept(unReDo_Common);
        }
        
        public override CommonControl Clone()
        {
            return new PlotControl(this);
        }

        /// <summary>
        /// Formula text in standard form when there are terms; otherwise the base text.
        /// </summary>
        public override string ToString()
        {
            if (math.Terms != null && math.Terms.Length > 0) {
                return Converter.ToStringStandard(math.Terms); 
            }
            return base.ToString();
        }

        /// <summary>
        /// None after a release; Horizontal changes only the width, Vertical only the height, and
        /// Both changes each.
        /// </summary>
        private enum SizeChangeDirection
        {
            None,
            Horizontal, 
            Vertical,
            Both
        }
    }
}
