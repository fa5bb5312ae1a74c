using System.Drawing;

//====================================================================================
// Tip: In order to preserve project file compatibility, any property of this class
//      must be declared in the same sequence as in the last Window&Mac version!
//====================================================================================

namespace TalviMex.Manager
{
  /// <summary>
  /// Header or footer text with its colour and alignment.
  /// </summary>
  public class RunningTitle
  {
    /// <summary>
    /// Copies all three values; a null argument throws NullReferenceException.
    /// </summary>
    public RunningTitle(RunningTitle runningTitle) : this(runningTitle.Text, runningTitle.Color, runningTitle.Alignment) { }
    public RunningTitle(string Text, Color Color, TextAlignment Alignment) {
      this.Text = Text; this.Color = Color; this.Alignment = Alignment; } 

    public string Text {
      get { return text; } set { text = value; } } private string text;

    public Color Color {
      get { return color; } set { color = value; } } private Color color;

    public TextAlignment Alignment {
      get { return alignment; } set { alignment = value; } } private TextAlignment alignment;
  }
}
