/*
 * Holds one page setup: paper id, orientation, page size, margins, header and footer titles, plus
 * three flags. The parameterless constructor fills in fixed defaults. The copy constructor takes
 * paper, orientation, size, margins and titles from another model, but it resets the flags to the
 * same defaults instead of copying them. CanvasSize is worked out on each read, so it follows any
 * later change to Size or Margins.
 */
using System.Drawing;

//====================================================================================
// Tip: In order to preserve project file compatibility, any property of this class
//      must be declared in the same sequence as in the last Window&Mac version!
//====================================================================================

namespace TalviMex.Manager
{
  public class PageModel
  {
    //==================================================================
    // Constructors
    //==================================================================

    public PageModel()
    {
      this.Active = false;
      this.PrintAreas = true;
      this.SimpleEqualsOnly = false;
      this.PaperId = 1;
      this.Orientation = PageOrientation.Portrait;
      this.Size = new Size(850, 1100);
      this.Margins = new PageMargins(39, 39, 39, 39);
      this.Header = new RunningTitle("", Color.DarkGray, TextAlignment.Center);
      this.Footer = new RunningTitle("", Color.DarkGray, TextAlignment.Center);
    }

    /// <summary>
    /// Margins and both titles are built as new objects from the source, so changing them on the
    /// copy leaves the source model untouched; a null pageModel throws on its first dereference.
    /// </summary>
    public PageModel(PageModel pageModel)
    {
      this.Active = false;
      this.PrintAreas = true;
      this.SimpleEqualsOnly = false;
      this.PaperId = pageModel.PaperId;
      this.Orientation = pageModel.Orientation;
      this.Size = new Size(pageModel.Size.Width, pageModel.Size.Height);
      this.Margins = new PageMargins(pageModel.Margins);
      this.Header = new RunningTitle(pageModel.Header);
      this.Footer = new RunningTitle(pageModel.Footer);
    }

    //==================================================================
    // Properties
    //==================================================================

    public bool Active {
      get {return active;} set {active = value;} } bool active;

    public bool PrintAreas {
      get { return printAreas; } set { printAreas = value; } } bool printAreas;

    public bool SimpleEqualsOnly {
      get { return simpleEqualsOnly; } set { simpleEqualsOnly = value; } } bool simpleEqualsOnly;

    public int PaperId {
      get { return paperId; } set { paperId = value; } } int paperId;

    public PageOrientation Orientation {
      get { return orientation; } set { orientation = value; } } PageOrientation orientation;

    public Size Size {
      get {return size;}
      set { size = value; } } Size size;

    /// <summary>
    /// Nothing clamps the result: margins whose sum exceeds Size give a zero or negative canvas
    /// width or height.
    /// </summary>
    public Size CanvasSize {
      get {
        // Computed on every read from Size and Margins, so a changed margin counts at once. For
        // the defaults: 850-39-39 by 1100-39-39 gives 772 by 1022.
        return new Size(Size.Width - Margins.Left - Margins.Right, Size.Height - Margins.Top - Margins.Bottom);
      }
    }

    /// <summary>
    /// CanvasSize reads Left, Right, Top and Bottom through this reference, so it must not be null
    /// when CanvasSize is read.
    /// </summary>
    public PageMargins Margins {
      get { return margins; } set { margins = value; } } PageMargins margins;

    public RunningTitle Header {
      get { return header; } set { header = value; } } RunningTitle header;

    public RunningTitle Footer {
      get { return footer; } set { footer = value; } } RunningTitle footer;
  }
}
