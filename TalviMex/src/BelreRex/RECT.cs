/*
 * Holds four integer edges, left, top, right and bottom, each zero by default.
 */
namespace BelreRex
{
    public class RECT
    {
        public int Left, Top, Right, Bottom;
        public RECT()
        { }
    }
}
