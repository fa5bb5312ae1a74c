/*
 * Shows a board of randomly dark green or black cells that is redrawn one horizontal band at a
 * time, with ActionText bouncing diagonally over it. Each timer tick invalidates the band at sur_y
 * and moves sur_y down one cell, wrapping to the top once it passes Height. OnPaint refills the
 * clip area of an offscreen bitmap, draws a border and the text, then copies the bitmap to the
 * screen. A mouse press pauses or resumes the sweep.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
namespace torronex
{
	public class ActiveGrid:Control
	{
		private Bitmap			_bmp;
		private Graphics		_graphics;
		private Brush			sur_brush;
		private Brush			sur_brushG;
		private Brush			sur_brushB;
		private Brush			sur_brushR;
		private Brush			sur_brushY;
		private Random			sur_random;
		private int				sur_y;
		/// <summary>
		/// Cell side in pixels; also the height of each repainted band and the distance the text
		/// moves per step.
		/// </summary>
		private int				gridSize = LangSelection.ScreenFactor( 10 );
		private	System.Windows.Forms.Timer	sur_timer;
		private	string			actionText = " ";
		private int				fontSize = LangSelection.ScreenFactor( 30 );
		private bool			bottom = true;
		private bool			left = true;
		private Point			pnt = new Point( 5,5 );
		public int TimerCounter
		{
			get {return sur_timer.Interval;}
			set {sur_timer.Interval = value;}
		}
		public int FontSize
		{
			get {return fontSize;}
			set {fontSize = value;}
		}
		public bool StopOnStart
		{
			get {return !sur_timer.Enabled;}
			set {sur_timer.Enabled = !value;}
		}
		public string ActionText
		{
			get {return actionText;}
			set {actionText = value;}
		}
		/// <summary>
		/// Example with gridSize 10 and Height 100: bands start at 0, 10, ... 100, then sur_y is
		/// 110, which is over Height, so the next tick starts again at 0.
		/// </summary>
		private void sur_timer_Tick( object sender, System.EventArgs e )
		{
			if ( sur_y > Height )
				{sur_y = 0;}
			Rectangle r = new Rectangle( 0, sur_y, Width, gridSize );
			Invalidate( r );
			sur_y += gridSize;
		}
		/// <summary>
		/// OnPaint calls this with the offscreen Graphics and the screen's clip rectangle, so only
		/// the invalidated band gets new random cells, laid out from the clip's corner; a null
		/// sur_random marks the first call, which makes the brushes.
		/// </summary>
		private void sur_paint( PaintEventArgs e )
		{
			if ( null == sur_random )
			{
				sur_brush = null;
				sur_brushG = new SolidBrush( Color.DarkGreen );
				sur_brushB = new SolidBrush( Color.Black );
				sur_brushR = new SolidBrush( Color.Red );
				sur_brushY = new SolidBrush( Color.Yellow );
				sur_random = new Random();
			}
			// fill every grid cell of the clip area
			// with a randomly chosen dark green or black rectangle
			for ( int y=e.ClipRectangle.Top; y < e.ClipRectangle.Bottom; y += gridSize )
			{
				for ( int x=e.ClipRectangle.Left; x < e.ClipRectangle.Right; x += gridSize )
				{
					if (sur_random.Next(2) == 0)
					{
						sur_brush = sur_brushG;
					}
					else
					{
						sur_brush = sur_brushB;
					}
					e.Graphics.FillRectangle( sur_brush, new Rectangle( x, y, x+gridSize, y+gridSize ) );
				}
			}
		}
		protected override void OnMouseDown( MouseEventArgs e )
		{
			sur_timer.Enabled = !sur_timer.Enabled;
			base.OnMouseDown (e);
		}
		protected override void OnPaint( PaintEventArgs e )
		{
			if 
			(
				null == _bmp					
				||
				_bmp.Width != Width
				|| _bmp.Height != Height
			)
			{
				if ( e.ClipRectangle.Width > 0 && e.ClipRectangle.Height > 0 )
				{
					// create new offscreen bitmap since we resized the window
					_bmp = new Bitmap( Width, Height );
					_graphics = Graphics.FromImage( _bmp );				
				}
			}
			// draw board into offscreen bitmap
			sur_paint( new PaintEventArgs( _graphics, e.ClipRectangle ) );
			_graphics.DrawRectangle(new Pen(Color.White), 1,1,Width-3,Height-3);
			_graphics.DrawRectangle(new Pen(Color.Black), 0,0,Width-1,Height-1);
			Font fnt = new Font( FontFamily.GenericSansSerif, fontSize, FontStyle.Bold );
			// sur_y equals gridSize only between the tick that invalidated the top band and the
			// next tick, so the text moves about once per sweep.
			if ( sur_y == gridSize ) 
			{
				SizeF st = _graphics.MeasureString( actionText, fnt );
				// Turn back when one more step would push the text past an edge; e.g. Width 200,
				// gridSize 10, text 60 wide, X at 135: 135+10+60 > 200, so it heads left to 125.
				if ( pnt.X+gridSize+st.Width > Width )
				left = false;
				else if ( pnt.X < gridSize )
				left = true;
				if ( pnt.Y+gridSize+st.Height > Height )
				bottom = false;
				else if ( pnt.Y < gridSize )
				bottom = true;
				if ( left )
				pnt.X += gridSize;
				else
				pnt.X -= gridSize;
				if ( bottom )
				pnt.Y += gridSize;
				else
				pnt.Y -= gridSize;
			}
			// Four white copies offset one pixel diagonally, then the black copy on top, give the
			// text a white outline.
			for ( int i=-1; i<=1; i+=2)
			{
				for ( int j=-1; j<=1; j+=2)
				{
					_graphics.DrawString( actionText, fnt, new SolidBrush( Color.White ), pnt.X+i+3, pnt.Y+j );
				}
			}
			_graphics.DrawString( actionText, fnt, new 
				SolidBrush( Color.Black ), pnt.X+3, pnt.Y );
			// copy offscreen bitmap to UI
			e.Graphics.DrawImage( _bmp, 0, 0 );
		}
	}
}
