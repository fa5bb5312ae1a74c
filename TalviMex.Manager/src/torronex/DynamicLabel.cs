/*
 * Draws one line of text and, when it is wider than the control, slides it left and back one pixel
 * per timer tick, pausing at each end. OnTextChanged, also run on resize, measures the text, sets
 * delta to the leftmost offset and starts the timer only when delta is negative. OnPaint draws the
 * text at offset inc into an offscreen bitmap cleared with BackColor, and the empty
 * OnPaintBackground leaves all drawing to it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
namespace torronex
{
    public class DynamicLabel : Control
    {
		private		Bitmap					_bmp;
		private		Graphics				_graphics;
		private		Timer					marqueue;
		private		int						delta;
		private		int						inc;
		private		int						stopTime;
		private		bool					toLeft;
	    public DynamicLabel()
		{
			marqueue = new Timer();
			marqueue.Interval = 50/LangSelection.ScreenFactor( 1 );
			marqueue.Tick += new System.EventHandler(this.marqueue_Tick);
			Text = string.Empty;
			Size = new Size( 50, 20 );
			stopTime = LangSelection.ScreenFactor( 10 );
			toLeft = false;
			inc = 0;
			TabStop = false;
		}
		public override string Text
		{
			get { return base.Text; }
			set { base.Text = value; }
		}
		/// <summary>
		/// Example with delta -5: at inc 0 the tick counts stopTime down, then turns left and moves
		/// through -1 to -5, pauses there, then returns to 0; stopTime is reset after every move.
		/// </summary>
		private void marqueue_Tick( object sender, System.EventArgs e )
		{
			if ( marqueue.Enabled )
			{
				if (
					( toLeft && inc <= delta ) || 
					( !toLeft && inc >= 0 ) 
					)
				{
					stopTime--;
					if ( stopTime >= 0 ) return;
				}
				if ( toLeft && inc <= delta )
					toLeft = false;
				else
				if ( !toLeft && inc >= 0 )
					toLeft = true;
				if ( toLeft )
				{
					inc--;
				}
				else
				{
					inc++;
				}
				stopTime = LangSelection.ScreenFactor( 10 );
			}
			Invalidate();
		}
		/// <summary>
		/// Width 50 and text 70 wide give delta -22 and a running timer; text that fits leaves the
		/// timer stopped at offset 0.
		/// </summary>
		protected override void OnTextChanged( System.EventArgs e )
		{
			Bitmap b = new Bitmap( 1, 1 );
			Graphics g = Graphics.FromImage( b );
			int len = (int)g.MeasureString( Text, Font ).Width;
			delta = Width-2-len;
			marqueue.Enabled = ( delta < 0 );
			inc = 0;
			toLeft = false;
			Invalidate();	
			base.OnTextChanged( e );
		}
		protected override void OnResize( System.EventArgs e )
		{
			OnTextChanged( null );
			base.OnResize (e);
		}
		protected override void OnPaintBackground( PaintEventArgs e )
		{
		}
		protected override void OnPaint( PaintEventArgs e )
		{
			if 
			(
				null == _graphics					
				||
				(
					(
						null == _bmp					
						||
						_bmp.Width != Width
						|| _bmp.Height != Height
					)
					// check that we don't create invalid Bitmap..
					&& e.ClipRectangle.Width > 0 && e.ClipRectangle.Height > 0
				)
			)
			{
				_bmp = new Bitmap( Width, Height );
				_graphics = Graphics.FromImage( _bmp );
			}
			_graphics.Clear( BackColor );
			_graphics.DrawString( Text, Font, new SolidBrush( ForeColor ), inc, 0);  
			e.Graphics.DrawImage( _bmp, 0, 0 );
		}
		protected override void OnHandleDestroyed( EventArgs e )
		{
			if ( null != marqueue )
				marqueue.Enabled = false;
			base.OnHandleDestroyed (e);
		}
		protected override void Dispose( bool disposing )
		{
			if ( null != marqueue )
				marqueue.Enabled = false;
			base.Dispose (disposing);
		}
	}
}
