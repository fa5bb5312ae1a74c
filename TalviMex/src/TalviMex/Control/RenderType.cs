/*
 * Lists the two ways of rendering: as points or as lines.
 */
namespace TalviMex.Control
{
    public enum RenderType
    {
        Points,
        Lines
    }
}
