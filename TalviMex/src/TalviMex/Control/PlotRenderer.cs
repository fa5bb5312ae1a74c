/*
 * Provides a drawing control that plots data series either as 2D polylines or as 3D meshes and
 * point clouds, with axes and a labelled grid. Rotate, Scale and Transpose change the vertex
 * objects in v3d or v2d, the axes and the origin, and keep running totals. Refresh then recomputes
 * each vertex's projected screen position (rx, ry) from cnx, cny and dist. Actualize copies the
 * view fields into the underscore fields, and OnPaint draws axes and grid from those copies but
 * draws the series from the live arrays. In 2D, releasing the mouse after it has moved raises
 * CalculateThePlot so a subscriber can recompute the data.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalviMex.Control
{
	public partial class Renderer : CommonControl
	{
		/// <summary>
		/// Running product of every factor passed to Scale, starting at 1.
		/// </summary>
		public double scale_x,scale_y,scale_z;

		/// <summary>
		/// Screen centre passed to Perspective during Refresh.
		/// </summary>
		public int cnx, cny;
		/// <summary>
		/// Viewer distance for 3D projection; OnPaint also hides any 3D vertex whose Z is not
		/// greater than -dist.
		/// </summary>
		public int dist;
		/// <summary>
		/// Running totals, in degrees, of the angles passed to Rotate.
		/// </summary>
		public int rotate_x, rotate_y, rotate_z;
		public int transpose_x, transpose_y, transpose_z;
		public PlotType PType;
		public RenderType RType;
		public MouseEventType METype;

		/// <summary>
		/// One 2D grid of vertices per 3D series; the series index also selects its pen or brush
		/// colour.
		/// </summary>
		public Vertex3D[][,] v3d;
		/// <summary>
		/// One ordered point list per 2D series; in Lines mode, consecutive entries are joined.
		/// </summary>
		public Vertex2D[][] v2d;

		public Vertex3D axisX3D, axisY3D, axisZ3D;
		/// <summary>
		/// The ort vertices start at the axis limits, and GridPainting3D uses them to place the 3D
		/// tick marks.
		/// </summary>
		public Vertex3D ortX3D, ortY3D, ortZ3D, StartPoint3D;
		public Vertex2D axisX2D, axisY2D, StartPoint2D;
		public double limits_x, limits_y, limits_z;
		
		Pen pen_axis;
		Brush brush_axis,brush_canvas;
		public Font font;

		private bool IsClicked;
		private Point LastPosition;

		private Color color_axis;
		private Color color_plot;
		private Color color_canvas;

		private Pen pen_temp;
		private Brush brush_temp;
		private Font font_temp;

		private int gridSize;
		/// <summary>
		/// Scratch value shared by CountIncc and GridPainting3D; it holds the pixel spacing of grid
		/// steps.
		/// </summary>
		private long lim;
		/// <summary>
		/// Degrees-to-radians factor (pi/180) that Rotate applies to its angle arguments.
		/// </summary>
		public double rad;

		private Pen[] graphs;
		private Brush[] graphsB;
		public Renderer()
		{
			scale_x=scale_y=scale_z=1;
			cnx=cny=100;
			dist=500;
			rotate_x=rotate_y=rotate_z=0;
			transpose_x=transpose_y=transpose_z=0;
			PType=PlotType.Plot2D;
			RType=RenderType.Lines;
			METype=MouseEventType.Rotate;
			axisX3D=new Vertex3D(100,0,0);
			axisY3D=new Vertex3D(0,100,0);
			axisZ3D=new Vertex3D(0,0,100);
			limits_x=10;
			limits_y=10;
			limits_z=10;
			ortX3D=new Vertex3D(limits_x,0,0);
			ortY3D=new Vertex3D(0,limits_y,0);
			ortZ3D=new Vertex3D(0,0,limits_z);
			Size=new Size(230,150);
			Init();
		}
		/// <summary>
		/// Copies the view settings but not v3d, v2d, the colours or the origin; Init afterwards
		/// resets the colours, the fonts, gridSize to 30 and both origins to zero.
		/// </summary>
		public Renderer(Renderer value) : base(value)
		{
			scale_x=value.scale_x;
			scale_y=value.scale_y;
			scale_z=value.scale_z;
			cnx=value.cnx;
			cny=value.cny;
			dist=value.dist;
			rotate_x=value.rotate_x;
			rotate_y=value.rotate_y;
			rotate_z=value.rotate_z;
			transpose_x=value.transpose_x;
			transpose_y=value.transpose_y;
			transpose_z=value.transpose_z;
			PType=value.PType;
			RType=value.RType;
			METype=value.METype;
			axisX3D=value.axisX3D;
			axisY3D=value.axisY3D;
			axisZ3D=value.axisZ3D;
			limits_x=value.limits_x;
			limits_y=value.limits_y;
			limits_z=value.limits_z;
			ortX3D=value.ortX3D;
			ortY3D=value.ortY3D;
			ortZ3D=value.ortZ3D;		
			Init();
		}

		private CalculateActionEventHandler ac;
		public event CalculateActionEventHandler CalculateThePlot
		{
			// Synchronized locks on the instance, so concurrent subscribe and unsubscribe calls
			// are serialised.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add 
			{
				ac += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove 
			{
				ac -= value;
			}
		}
		
		public int GridSize
		{
			get{return gridSize;}
			set{gridSize=value;}
		}
		public Color Color_Axis
		{
			get{return color_axis;}
			set
			{
				color_axis=value;
				// Rebuilds the pen and brush so that later axis drawing uses the new colour.
				brush_axis = new SolidBrush (color_axis);
				pen_axis = new Pen (color_axis);
			}
		}
		public Color Color_Plot
		{
			get{return color_plot;}
			set{color_plot=value;}
		}
		public Color Color_Canvas
		{
			get{return color_canvas;}
			set{color_canvas=value;}
		}
		void Init()
		{
			// Six fixed series colours; GetPen and GetBrush wrap the series index over them.
			graphs=new Pen[]{new Pen(Color.Blue), new Pen(Color.Red), new Pen(Color.Green), 
								new Pen(Color.Violet), new Pen(Color.SandyBrown), new Pen(Color.Brown)};
			graphsB=new Brush[]{new SolidBrush(Color.Blue), new SolidBrush(Color.Red), new SolidBrush(Color.Green), 
								new SolidBrush(Color.Violet), new SolidBrush(Color.SandyBrown), new SolidBrush(Color.Brown)};
			Color_Axis=Color.Black;
			Color_Plot=Color.Black;
			Color_Canvas=Color.White;
			// The canvas brush is built here from the colour just set; OnPaint fills the
			// background with it.
			brush_canvas = new SolidBrush (color_canvas);
			font = new Font ("Courier New",10,System.Drawing.FontStyle.Regular);
			rad = 0.017453292519943295;
			StartPoint2D = new Vertex2D(0,0);
			StartPoint3D = new Vertex3D(0,0,0);
			LastPosition = new Point();
			gridSize=30;
			pen_temp=new Pen (Color.LightGray);
			brush_temp = new SolidBrush (Color.Gray);
			font_temp = new Font ("Courier New",8,System.Drawing.FontStyle.Regular);
			// Without this first snapshot, the underscore fields that OnPaint reads would still
			// hold their defaults.
			Actualize();
		}
		/// <summary>
		/// Copies every view parameter into its underscore twin. Axis and grid painting reads only
		/// the twins, so a change made to the live fields shows in the grid only after this method
		/// runs.
		/// </summary>
		public void Actualize()
		{
			_cnx=cnx;
			_cny=cny;
			_dist=dist;
			_rotate_x=rotate_x;
			_rotate_y=rotate_y;
			_rotate_z=rotate_z;
			_transpose_x=transpose_x;
			_transpose_y=transpose_y;
			_transpose_z=transpose_z;
			_scale_x=scale_x;
			_scale_y=scale_y;
			_scale_z=scale_z;
			_axisX3D=axisX3D;
			_axisY3D=axisY3D;
			_axisZ3D=axisZ3D;
			_ortX3D=ortX3D;
			_ortY3D=ortY3D;
			_ortZ3D=ortZ3D;		
			_StartPoint3D=StartPoint3D;
			_axisX2D=axisX2D;
			_axisY2D=axisY2D;
			_StartPoint2D=StartPoint2D;
			_limits_x=limits_x;
			_limits_y=limits_y;
			_limits_z=limits_z;
		}

		public int _cnx, _cny;
		public int _dist;
		public int _rotate_x, _rotate_y, _rotate_z;
		public int _transpose_x, _transpose_y, _transpose_z;
		public double _scale_x, _scale_y, _scale_z;

		public Vertex3D _axisX3D;
		public Vertex3D _axisY3D;
		public Vertex3D _axisZ3D;
		public Vertex3D _ortX3D;
		public Vertex3D _ortY3D;
		public Vertex3D _ortZ3D;
		public Vertex3D _StartPoint3D;
		public Vertex2D _axisX2D;
		public Vertex2D _axisY2D;
		public Vertex2D _StartPoint2D;
		public double _limits_x;
		public double _limits_y;
		public double _limits_z;


		/// <summary>
		/// Chooses the value step between grid lines so that one step is a power of two (or a
		/// power-of-two fraction) near gridSize pixels. Worked example with gridSize 30 and limits
		/// 10: 30/10 gives 3, lim becomes 30, 30/30 is not above 1, and 3 rounds up to the power of
		/// two 4. With limits 100, 0.3 rounds to 0, halving gives 0.5, and the method returns 0.5.
		/// </summary>
		double CountIncc(double limits)
		{
			// Convert.ToInt64 rounds to the nearest whole number (ties go to even), so a ratio
			// below 0.5 yields 0.
			double incc = Convert.ToInt64(gridSize/limits);
			if(incc<1)
			{
				double _incc=1;
				// Halves the step until gridSize/limits divided by the step rounds to at least 1.
				while(Convert.ToInt64(gridSize/limits / _incc)<1)
					_incc/=2;
				incc=_incc;
			}
			lim=(long)(limits*incc);
			// This is integer division, so the step is multiplied only when a whole step spans
			// less than half of gridSize pixels.
			if(gridSize/lim>1)
				incc*=gridSize/lim;
			if(incc>1)
			{
				double _incc=1;
				while(_incc < incc)
					_incc*=2;
				incc=_incc;
			}
			return incc;
		}

		bool IsPaintNumberOfScale(long ind)
		{
			// Only even indices get a label, so every second grid line is numbered, including the
			// origin line.
			return ind%2==0;
		}

		/// <summary>
		/// Draws vertical grid lines spaced incc*_limits_y pixels apart, running from the left edge
		/// to the right edge around the origin, with value labels along the bottom. Example: with
		/// spacing 40, origin at 100 and width 230, i runs from -2 to 3 and lines fall at 20, 60,
		/// 100, 140, 180 and 220.
		/// </summary>
		private void PaintHorizontalScale(PaintEventArgs e)
		{
			double incc = CountIncc(_limits_y);
			long x2 = (long)((Size.Width-_StartPoint2D.rx)/(incc*_limits_y));
			// The cast truncates toward zero, so the first line can sit slightly inside the left
			// edge.
			long x1 = (long)(-_StartPoint2D.rx/(incc*_limits_y));
			// The label height lifts the labels off the bottom border.
			long h = (long)e.Graphics.MeasureString("8",font_temp).Height;
			for(long i=x1; i<=x2; ++i)
			{
				int x=(int)(i*incc*_limits_y)+_StartPoint2D.rx;
				CustomLineDrawing (e, pen_temp, x, 0, x, Size.Height);
				if(IsPaintNumberOfScale(i))
				{
					double temp=i*incc;
					e.Graphics.DrawString(temp.ToString(),font_temp,brush_temp,e.ClipRectangle.X+x,e.ClipRectangle.Y+Size.Height-h);
				}
			}
		}
		/// <summary>
		/// Draws horizontal grid lines from _limits_x and labels each one at the left edge.
		/// </summary>
		private void PaintVerticalScale(PaintEventArgs e)
		{
			double incc = CountIncc(_limits_x);
			long y2 = (long)((Size.Width-_StartPoint2D.ry)/(incc*_limits_x));
			long y1 = (long)(-_StartPoint2D.ry/(incc*_limits_x));
			for(long j=y1; j<=y2; ++j)
			{
				int y=(int)(j*incc*_limits_x)+_StartPoint2D.ry;
				CustomLineDrawing (e, pen_temp, 0, y, Size.Width, y);
				// The sign is flipped because screen y grows downward while plot values grow
				// upward.
				double temp=-j*incc;
				e.Graphics.DrawString(temp.ToString(),font_temp,brush_temp,e.ClipRectangle.X,e.ClipRectangle.Y+y);
			}
		}
		void GridPainting2D(PaintEventArgs e)
		{
			PaintHorizontalScale(e);
			PaintVerticalScale(e);
		}
		/// <summary>
		/// Places tick dots and value labels along the three projected 3D axes. With gridSize 30,
		/// _limits_x 10 and an axis length of 100, incc is 3 and lim is 30, so temp takes the
		/// values 3, 6 and 9. All three axes use the x limits and the x axis length.
		/// </summary>
		void GridPainting3D(PaintEventArgs e)
		{
			double incc = Convert.ToInt32(gridSize / _limits_x);

			lim=(int) (_limits_x*incc);
			// A zero spacing would make the loop never advance, so the control height is used in
			// its place.
			if (lim==0)
				lim=Size.Height;

			// Perspective divisor for each ort vertex; it reaches zero or below once Z is -_dist
			// or less.
			double cx=(_ortX3D.Z/_dist)+1;
			double cy=(_ortY3D.Z/_dist)+1;
			double cz=(_ortZ3D.Z/_dist)+1;
			// Each step value is the screen offset from the origin for one unit of temp along that
			// axis.
			double stepXx=_cnx - _StartPoint3D.rx + (_ortX3D.X/cx);
			double stepYx=_cnx - _StartPoint3D.rx + (_ortY3D.X/cy);
			double stepZx=_cnx - _StartPoint3D.rx + (_ortZ3D.X/cz);
			double stepXy=_cny - _StartPoint3D.ry - (_ortX3D.Y/cx);
			double stepYy=_cny - _StartPoint3D.ry - (_ortY3D.Y/cy);
			double stepZy=_cny - _StartPoint3D.ry - (_ortZ3D.Y/cz);
			int length = (int)System.Math.Sqrt( (_axisX3D.X-_StartPoint3D.X)*(_axisX3D.X-_StartPoint3D.X)+
												(_axisX3D.Y-_StartPoint3D.Y)*(_axisX3D.Y-_StartPoint3D.Y)+	
												(_axisX3D.Z-_StartPoint3D.Z)*(_axisX3D.Z-_StartPoint3D.Z) );
			for (long i=lim; i<=length; i+=lim)
			{
				var temp = i*incc/lim;
				e.Graphics.FillEllipse(brush_axis, e.ClipRectangle.X + Convert.ToInt32(stepXx*temp + _StartPoint3D.rx), e.ClipRectangle.Y + Convert.ToInt32(stepXy*temp + _StartPoint3D.ry),2,2);
				e.Graphics.DrawString(temp.ToString(),font_temp,brush_temp,e.ClipRectangle.X + Convert.ToInt32(stepXx*temp + _StartPoint3D.rx),e.ClipRectangle.Y + Convert.ToInt32(stepXy*temp + _StartPoint3D.ry));
				e.Graphics.FillEllipse(brush_axis, e.ClipRectangle.X+Convert.ToInt32(stepYx*temp+_StartPoint3D.rx), e.ClipRectangle.Y+Convert.ToInt32(stepYy*temp+_StartPoint3D.ry),2,2);
				e.Graphics.DrawString(temp.ToString(),font_temp,brush_temp,e.ClipRectangle.X + Convert.ToInt32(stepYx*temp + _StartPoint3D.rx),e.ClipRectangle.Y + Convert.ToInt32(stepYy*temp + _StartPoint3D.ry));
				e.Graphics.FillEllipse(brush_axis, e.ClipRectangle.X+Convert.ToInt32(stepZx*temp+_StartPoint3D.rx), e.ClipRectangle.Y+Convert.ToInt32(stepZy*temp+_StartPoint3D.ry),2,2);
				e.Graphics.DrawString(temp.ToString(),font_temp,brush_temp,e.ClipRectangle.X + Convert.ToInt32(stepZx*temp + _StartPoint3D.rx),e.ClipRectangle.Y + Convert.ToInt32(stepZy*temp + _StartPoint3D.ry));
			}
		}
		Pen GetPen(int n)
		{
			// The modulo wraps series 6 and above back onto the same six colours.
			return graphs[n%6];
		}
		Brush GetBrush(int n)
		{
			return graphsB[n%6];
		}
		public override void OnPaint(PaintEventArgs e)
		{
			// Clears the whole control area before anything is drawn.
			e.Graphics.FillRectangle(brush_canvas,new Rectangle (e.ClipRectangle.X,e.ClipRectangle.Y,Size.Width,Size.Height));
			if(PType == PlotType.Plot3D)
			{
				// Axis lines run from the projected origin to each projected axis end point; then
				// the labels are drawn.
				CustomLineDrawing(e,pen_axis,_StartPoint3D.rx,_StartPoint3D.ry,_axisX3D.rx,_axisX3D.ry);
				e.Graphics.DrawString("x",font,brush_axis,e.ClipRectangle.X+_axisX3D.rx,e.ClipRectangle.Y+_axisX3D.ry);
				CustomLineDrawing(e,pen_axis,_StartPoint3D.rx,_StartPoint3D.ry,_axisY3D.rx,_axisY3D.ry);
				e.Graphics.DrawString("y",font,brush_axis,e.ClipRectangle.X+_axisY3D.rx,e.ClipRectangle.Y+_axisY3D.ry);
				CustomLineDrawing(e,pen_axis,_StartPoint3D.rx,_StartPoint3D.ry,_axisZ3D.rx,_axisZ3D.ry);
				e.Graphics.DrawString("z",font,brush_axis,e.ClipRectangle.X+_axisZ3D.rx,e.ClipRectangle.Y+_axisZ3D.ry);
				e.Graphics.DrawString("0",font,brush_axis,e.ClipRectangle.X+_StartPoint3D.rx,e.ClipRectangle.Y+_StartPoint3D.ry);

				GridPainting3D(e);
				
				if(v3d != null)
				{
					if(RType == RenderType.Lines)
					{
						// Each vertex is joined to its neighbour at the next row and at the next
						// column, which forms a wireframe mesh; a null or hidden vertex drops
						// every edge that touches it.
						for (int l=v3d.Length-1; l>=0; --l)  
							if (v3d[l] != null)
							{
								for (int p=v3d[l].GetLength(0)-1; p>=0; --p) 
								{ 
									for (int q =v3d[l].GetLength(1)-1; q>=0; --q) 
									{
										if ((v3d[l][p,q] != null)
											&& (v3d[l][p,q].Z > -dist))
										{
											if((p+1 < v3d[l].GetLength(0))
												&& (v3d[l][p+1,q] != null)
												&& (v3d[l][p+1,q].Z > -dist))
												CustomLineDrawing(e, GetPen(l), v3d[l][p,q].rx, v3d[l][p,q].ry, v3d[l][p+1,q].rx,v3d[l][p+1,q].ry);
											if((q+1 < v3d[l].GetLength(1))
												&& (v3d[l][p,q+1] != null)
												&& (v3d[l][p,q+1].Z > -dist))
												CustomLineDrawing(e, GetPen(l), v3d[l][p,q].rx, v3d[l][p,q].ry, v3d[l][p,q+1].rx,v3d[l][p,q+1].ry);
										}
									} 
								}
							}
					}
					else
						if(RType == RenderType.Points)
						{
							for (int l=v3d.Length-1; l>=0; --l)  
								if (v3d[l] != null)
								{
									for (int p=v3d[l].GetLength(0)-1; p >= 0; --p)
									{
										for (int q=v3d[l].GetLength(1)-1; q >= 0; --q)
											if ((v3d[l][p,q] != null) && (v3d[l][p,q].Z > -dist))
												e.Graphics.FillEllipse(GetBrush(l), e.ClipRectangle.X+v3d[l][p,q].rx-1, e.ClipRectangle.Y+v3d[l][p,q].ry-1, 2,2);
									}
								}
						}
				}
			}
			else if (PType == PlotType.Plot2D)
			{
				// The grid is painted first so that the axes and curves are drawn over it.
				GridPainting2D(e);
				
				CustomLineDrawing(e,pen_axis,0,_StartPoint2D.ry,Size.Width,_StartPoint2D.ry);
				e.Graphics.DrawString("x",font,brush_axis,Size.Width-12+e.ClipRectangle.X,_StartPoint2D.ry+e.ClipRectangle.Y);
				CustomLineDrawing(e,pen_axis,_StartPoint2D.rx,0,_StartPoint2D.rx,Size.Height);
				e.Graphics.DrawString("y",font,brush_axis,_StartPoint2D.rx+e.ClipRectangle.X,e.ClipRectangle.Y);
				if(v2d != null)
				{
					if(RType == RenderType.Lines)
					{
						for(int j=v2d.Length-1; j>=0; --j)
							if (v2d[j] != null)
							{
								// Starts at Length-2 because each step also reads i+1; a list with
								// zero or one point draws nothing.
								for (int i=v2d[j].Length-1-1; i>=0; --i) 
								{
									// A null entry breaks the curve into separate pieces.
									if((v2d[j][i] != null) && (v2d[j][i+1] != null))
									CustomLineDrawing(e, GetPen(j), v2d[j][i].rx, v2d[j][i].ry, v2d[j][i+1].rx, v2d[j][i+1].ry);
								} 
							}
					}
					else
						if( RType == RenderType.Points)
						{
							for (int j=v2d.Length-1; j>=0; --j)
								if (v2d[j] != null)
								{
									for(int i=v2d[j].Length-1; i>=0; --i)
									{
										if(v2d[j][i] != null)
											e.Graphics.FillEllipse(GetBrush(j), e.ClipRectangle.X+v2d[j][i].rx-1, e.ClipRectangle.Y+v2d[j][i].ry-1, 2,2);
									} 
								}
						}
				}
			}
		}


		public override void OnMouseUp(MouseEventArgs e)
		{
			// Raises the calculate event only in 2D and only when the release point differs from
			// LastPosition.
			if (PType == PlotType.Plot2D)
				if (LastPosition.X != e.X || LastPosition.Y != e.Y)
					ac( CalculateType.Numeric, null );

			IsClicked=false;
		}

		
		/// <summary>
		/// Applies an incremental rotation (in degrees) about StartPoint3D and adds it to the
		/// totals. Sine and cosine are computed once and reused for every vertex. Positions on
		/// screen change only after Refresh.
		/// </summary>
		public void Rotate(int _a, int _b, int _c)
		{
			rotate_x+=_a;
			rotate_y+=_b;
			rotate_z+=_c;

			double  sin_x = System.Math.Sin(_a*rad), 
					cos_x = System.Math.Cos(_a*rad),
					sin_y = System.Math.Sin(_b*rad), 
					cos_y = System.Math.Cos(_b*rad),
					sin_z = System.Math.Sin(_c*rad), 
					cos_z = System.Math.Cos(_c*rad);
			if(v3d != null)
			{
				for (int l=v3d.Length-1; l>=0; --l)  
					if (v3d[l] != null)
					{
						for (int p=v3d[l].GetLength(0)-1; p>=0; --p) 
							for (int q=v3d[l].GetLength(1)-1; q>=0; --q)
								if (v3d[l][p, q] != null)
									v3d[l][p,q].Rotate(sin_x,cos_x,sin_y,cos_y,sin_z,cos_z,StartPoint3D);
					}		
			}
		
			// Axes and ort markers rotate with the data so that the grid ticks stay aligned.
			axisX3D.Rotate(sin_x,cos_x,sin_y,cos_y,sin_z,cos_z,StartPoint3D);
			axisY3D.Rotate(sin_x,cos_x,sin_y,cos_y,sin_z,cos_z,StartPoint3D);
			axisZ3D.Rotate(sin_x,cos_x,sin_y,cos_y,sin_z,cos_z,StartPoint3D);
			ortX3D.Rotate(sin_x,cos_x,sin_y,cos_y,sin_z,cos_z,StartPoint3D);
			ortY3D.Rotate(sin_x,cos_x,sin_y,cos_y,sin_z,cos_z,StartPoint3D);
			ortZ3D.Rotate(sin_x,cos_x,sin_y,cos_y,sin_z,cos_z,StartPoint3D);	
		}

		/// <summary>
		/// Scales the vertices about the origin and multiplies the limits, which changes grid
		/// spacing through CountIncc. Totals and limits update in either plot type. In 3D, only the
		/// ort markers scale, so the axis lines keep their length while the tick positions move.
		/// </summary>
		public void Scale(double _a, double _b, double _c)
		{
			scale_x*=_a;
			scale_y*=_b;
			scale_z*=_c;
			limits_x*=_a;
			limits_y*=_b;
			limits_z*=_c;

			if(PType == PlotType.Plot3D)
			{
				if(v3d != null)
				{
					for (int l=v3d.Length-1; l>=0; --l)  
						if (v3d[l] != null)
						{
							for (int p=v3d[l].GetLength(0)-1; p>=0; --p) 
							{ 
								for (int q =v3d[l].GetLength(1)-1; q>=0; --q) 
								{
									if (v3d[l][p,q] != null)
										v3d[l][p,q].Scale(_a,_b,_c,StartPoint3D);
								} 
							}
						}
				}
					
				ortX3D.Scale(_a,_b,_c,StartPoint3D);
				ortY3D.Scale(_a,_b,_c,StartPoint3D);
				ortZ3D.Scale(_a,_b,_c,StartPoint3D);
			}
			else if (PType == PlotType.Plot2D)
			{
				if(v2d != null)
				{
					for (int l=v2d.Length-1; l>=0; --l)  
						if (v2d[l] != null)
						{
							for (int p=v2d[l].Length-1; p >= 0 ; --p) 
							{
								if (v2d[l][p] != null)
									v2d[l][p].Scale(_a,_b,StartPoint2D);
							} 
						}
				}
			}
		}

		/// <summary>
		/// Shifts the data, the axes and the origin together. Later Rotate and Scale calls pivot
		/// about the moved origin.
		/// </summary>
		public void Transpose(int _a, int _b, int _c)
		{
			transpose_x+=_a;
			transpose_y+=_b;
			transpose_z+=_c;
			if(PType == PlotType.Plot3D)
			{
				if(v3d != null)
				{
					for (int l=v3d.Length-1; l>=0; --l)  
						if (v3d[l] != null)
						{
							for (int p=v3d[l].GetLength(0)-1; p>=0; --p) 
							{ 
								for (int q =v3d[l].GetLength(1)-1; q>=0; --q) 
								{
									if (v3d[l][p,q] != null)
										v3d[l][p,q].Transpose(_a,_b,_c);
								} 
							}
						}
				}
				
				axisX3D.Transpose(_a,_b,_c);
				axisY3D.Transpose(_a,_b,_c);
				axisZ3D.Transpose(_a,_b,_c);
				ortX3D.Transpose(_a,_b,_c);
				ortY3D.Transpose(_a,_b,_c);
				ortZ3D.Transpose(_a,_b,_c);
				StartPoint3D.Transpose(_a,_b,_c);
			}
			else if (PType == PlotType.Plot2D)
			{
				if(v2d != null)
				{
					for (int l=v2d.Length-1; l>=0; --l)  
						if (v2d[l] != null)
						{
							for (int p=v2d[l].Length-1; p >= 0 ; --p) 
							{
								if (v2d[l][p] != null)
									v2d[l][p].Transpose(_a,_b);
							} 
						}
				}
				axisX2D.Transpose(_a,_b);
				axisY2D.Transpose(_a,_b);
				StartPoint2D.Transpose(_a,_b);
			}
		}

		/// <summary>
		/// Projects every vertex, axis end, ort marker and origin to screen coordinates from cnx,
		/// cny and dist; it must run after transforms and before painting.
		/// </summary>
		public void Refresh()
		{
			if(PType == PlotType.Plot3D)
			{
				if(v3d != null)
				{
					for (int l=v3d.Length-1; l>=0; --l)  
						if (v3d[l] != null)
						{
							for (int p=v3d[l].GetLength(0)-1; p>=0; --p) 
							{ 
								for (int q =v3d[l].GetLength(1)-1; q>=0; --q) 
								{
									if (v3d[l][p,q] != null)
										v3d[l][p,q].Perspective(cnx,cny,dist);
								} 
							}
						}
				}
				axisX3D.Perspective(cnx,cny,dist);
				axisY3D.Perspective(cnx,cny,dist);
				axisZ3D.Perspective(cnx,cny,dist);
				ortX3D.Perspective(cnx,cny,dist);
				ortY3D.Perspective(cnx,cny,dist);
				ortZ3D.Perspective(cnx,cny,dist);
				StartPoint3D.Perspective(cnx,cny,dist);
			}
			else if (PType == PlotType.Plot2D)
			{
				if(v2d != null)
				{
					for (int l=v2d.Length-1; l>=0; --l)  
						if (v2d[l] != null)
						{
							for (int p=v2d[l].Length-1; p >= 0 ; --p) 
							{
								if (v2d[l][p] != null)
									v2d[l][p].Perspective(cnx,cny);
							} 
						}
				}
				axisX2D.Perspective(cnx,cny);
				axisY2D.Perspective(cnx,cny);
				StartPoint2D.Perspective(cnx,cny);
			}
		}
	}
}
