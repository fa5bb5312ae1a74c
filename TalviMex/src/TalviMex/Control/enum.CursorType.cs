/*
 * Mouse cursor kinds stored as a byte; Default is zero, so an unset CursorType field reads as
 * Default.
 */
namespace TalviMex.Control
{
    /// <summary>Kind of the mouse cursor.</summary>
    public enum CursorType : byte
    {
        Default,
        Arrow,
        Text,
        Move,
        Moving,
        MovingAdd,
        SizeH,
        SizeV,
        SizeNWSE,
        SizeNESW
    }
}
