/*
 * Chooses whether data are rendered as points or lines.
 */
namespace BelreRex
{
	using System.Windows.Forms;

    public enum RenderType
    {
        Points,
        Lines
    }
}
