/*
 * Distinguishes two-dimensional from three-dimensional plots with two members.
 */
namespace BelreRex
{
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;
	using NuLib;
	using torronex;
	using SyLib;

	public enum PlotType
	{
		Plot2D,
		Plot3D
	}
}
