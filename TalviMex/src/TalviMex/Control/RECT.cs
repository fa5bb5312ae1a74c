/*
 * Plain holder for four integer edges of a rectangle, all 0 at creation.
 */
namespace TalviMex.Control
{
    internal class RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public RECT()
        {
        }
    }
}
