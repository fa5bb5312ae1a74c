//====================================================================================
// Tip: In order to preserve project file compatibility, any property of this class
//      must be declared in the same sequence as in the last Window&Mac version!
//====================================================================================

namespace TalviMex.Manager 
{
  /// <summary>
  /// Page margins as four integer offsets, in the same units as PageModel.Size, since CanvasSize
  /// subtracts them from it.
  /// </summary>
  public class PageMargins
  {
    /// <summary>
    /// Copies the four values, so the new instance shares no state with its source; a null argument
    /// throws NullReferenceException.
    /// </summary>
    public PageMargins(PageMargins margins)         : this(margins.Left, margins.Right, margins.Top, margins.Bottom) { }
    public PageMargins(int Left, int Right, int Top, int Bottom) { this.Left = Left; this.Right = Right; this.Top = Top; this.Bottom = Bottom; }
    public int Left   { get {return left;} set { left = value; } } private int left;
    public int Right  { get {return right;} set { right = value; } } private int right;
    public int Top    { get {return top;} set { top = value; } } private int top;
    public int Bottom { get {return bottom;} set { bottom = value; } } private int bottom;
  }
}
