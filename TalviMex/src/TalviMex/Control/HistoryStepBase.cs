/*
 * Plain data for a history step's location, colors, font height and border.
 */
using System.Drawing;

namespace TalviMex.Control {
	public class HistoryStepBase	{
		public Point Location;
		public Color TextColor;
		public Color BackColor;
		public int FontHeight;
		public bool Border;
	}
}
