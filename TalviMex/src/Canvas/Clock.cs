/*
 * Draws an analog clock face and hands onto a supplied Graphics surface, centred at (230, 230)
 * with a 200-pixel radius. runClock loops forever: it clears the surface to white, then draws the
 * tick marks (paintClock) and then the hands (paintHands), and waits one second before repeating.
 * Every position comes from getCoordinates, which turns an angle measured clockwise from twelve
 * o'clock into an offset from the centre.
 */
using System;
using System.Threading.Tasks;
using System.Drawing;

namespace Canvas
{
    class Clock
    {
      private Graphics gBox;
      private Point center;
      private Pen blackPen;
      private Pen blackPenBold;
      private Pen redPen;
      private int size = 200;
        public Clock(Graphics gBox)
        {
            this.gBox = gBox;
            center = new Point(230, 230);
            blackPenBold = new Pen(Color.Black, 3);
            blackPen = new Pen(Color.Black, 2);
            redPen = new Pen(Color.Red, 2);
        }

        public void paintClock() {
            for (int degree = 0; degree < 360; degree += 6) {
                Point h1 = getCoordinates(degree);
                // Minute ticks run from 1/1.2 of the radius (about 167 px) out to the rim.
                int dist = (int) (h1.X /1.2);
                int disty = (int) (h1.Y / 1.2);
                gBox.DrawLine(blackPen, center.X+dist, center.Y+disty, center.X+h1.X, center.Y+h1.Y);
            }

            for (int degree = 0; degree < 360; degree += 30)
            {
                Point h1 = getCoordinates(degree);
                // Hour ticks start nearer the centre, at 1/1.5 of the radius (about 133 px), so
                // they come out longer and bold.
                int dist = (int)(h1.X / 1.5);
                int disty = (int)(h1.Y / 1.5);
                gBox.DrawLine(blackPenBold, center.X + dist, center.Y + disty, center.X + h1.X, center.Y + h1.Y);
            }

        }
        public void paintHands()
        {
            // Converts hours 13–23 to 1–11; 0 and 12 stay as they are, and 12 * 30 = 360 still
            // maps to the top.
            int hour = (DateTime.Now.Hour > 12) ? DateTime.Now.Hour - 12 : DateTime.Now.Hour;
            int minutes = DateTime.Now.Minute;
            int seconds = DateTime.Now.Second;

            Point hTime = getCoordinates(hour * 30);
            // The hour hand is half the radius and points at the whole hour only; the minute hand
            // is 2/3 of the radius.
            gBox.DrawLine(blackPenBold, center.X, center.Y, center.X + hTime.X-(hTime.X/2), center.Y + hTime.Y-(hTime.Y/2));

            hTime = getCoordinates(minutes * 6);
            gBox.DrawLine(blackPenBold, center.X, center.Y, center.X + hTime.X-(hTime.X/3), center.Y + hTime.Y-(hTime.Y/3));

            hTime = getCoordinates(seconds * 6);
           
            gBox.DrawLine(redPen, center.X, center.Y, center.X + hTime.X, center.Y + hTime.Y);
        }

        private double getRadians(double degrees) {
            return (degrees * 2 * Math.PI) / 360;
        }

        /// <summary>
        /// Y is negated because screen Y grows downward. For example, degree 0 gives (0, -200),
        /// which is twelve o'clock, and degree 90 gives (200, 0), which is three o'clock.
        /// </summary>
        public Point getCoordinates(int degree) {
            int h = (int)(size * Math.Cos(getRadians(degree)));
            h = -h;
            int v = (int)Math.Sqrt(size*size - h*h);
            // The square root loses the sign, so angles of 180 or more are placed on the left
            // side.
            v = (degree < 180) ? v : -v;
            return new Point(v, h);
        }

        public async void runClock() {
                while (true)
                {
                try
                {
                    gBox.Clear(Color.White);
                }
                catch (Exception e) {
                    Console.WriteLine(e);
                }
                
                paintClock();
                    paintHands();
                    // Clearing must come before painting, or each frame would overdraw the last.
                    await Task.Delay(1000);
                }
        }
    }
}
