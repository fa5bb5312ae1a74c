using TalviMex.Control;
using TalviMex.Manager;
using Xunit;

namespace TalviMex.Tests
{
    /// <summary>
    /// The worksheet through CanvasControl.Insert, its single command entry, fed as its keyboard
    /// handling feeds it: one Insert per key press, commands by name (UNDO, REDO).
    /// </summary>
    public class WorksheetTests : WorksheetTestBase
    {
        [Fact]
        public void DefinitionFeedsTheRegionBelow()
        {
            // x:=5, Enter (leaves the region), Down (one cell lower), x=
            Type("x", ":", "5", "\r", "DOWN", "x", "=");
            Assert.Equal(2, canvas.CanvasControls.Count);
            Assert.Equal("x 5 ←", Text(Region(0).Terms));
            Assert.True(Region(1).Location.Y >= Region(0).Bottom);
            Assert.Equal("5", Result(Region(1)));
            Assert.Equal("", Region(1).ErrorText);
        }

        [Fact]
        public void UndefinedVariableErrorReachesTheRegion()
        {
            Type("y", "=");
            MathControl region = Region(0);
            Assert.Equal(Errors.UnresolvedVariable, region.errorId);
            Assert.Equal(EvaluationException.GetErrorText(Errors.UnresolvedVariable), region.ErrorText);
            Assert.NotEqual("", region.ErrorText);
            // the term marked is y
            Assert.Equal(0, region.error);
            Assert.Equal("#", Result(region));
        }

        [Fact]
        public void UndoAndRedoAnInsertion()
        {
            Type("2", "+", "3", "\r");
            Assert.Equal("2 3 +", Text(Region(0).Terms));

            Type("UNDO");
            Assert.Equal("2 # +", Text(Region(0).Terms));
            Type("REDO");
            Assert.Equal("2 3 +", Text(Region(0).Terms));

            // Undone step by step, the region itself goes; redone, it comes back whole.
            for (int i = 0; i < 10 && canvas.CanvasControls.Count > 0; i++)
                Type("UNDO");
            Assert.Empty(canvas.CanvasControls);
            for (int i = 0; i < 10; i++)
                Type("REDO");
            Assert.Equal("2 3 +", Text(Region(0).Terms));
        }
    }
}
