using System.Drawing;
using System.Globalization;
using System.Linq;
using TalviMex.Control;
using TalviMex.Manager;
using Xunit;

namespace TalviMex.Tests
{
    /// <summary>
    /// Math regions, numeric and symbolic evaluation, the commands on the current formula and the
    /// built-in functions, through CanvasControl.Insert as its keyboard handling feeds it.
    /// </summary>
    public class MathJobTests : WorksheetTestBase
    {
        /// <summary>Leaves the region and starts the next one lower down.</summary>
        void Next()
        {
            Type("\r", "DOWN", "DOWN");
        }

        static double Number(MathControl region)
        {
            Assert.Equal("", region.ErrorText);
            string result = Result(region, "=");
            return double.Parse(result.Split(' ')[0], CultureInfo.InvariantCulture);
        }

        [Fact]
        public void EditAFormula()
        {
            // a+b, Space takes the sum, "/" makes it a numerator, Right goes to the denominator:
            // c^2, Backspace, 3
            Type("a", "+", "b", " ", "/", "RIGHT", "c", "^", "2", "\b", "3");
            Assert.Equal("a b + { c 3 ^ { /", Text(Region(0).Terms));
            int fraction = Region(0).Size.Height;
            Next();
            // a Ctrl+G
            Type("a", "TOGREEK");
            Assert.Equal("α", Text(Region(1).Terms));
            Next();
            // mat( gives a 3×3 matrix whose cells Right walks
            Type("m", "a", "t", "(", "1", "RIGHT", "2", "RIGHT", "3", "RIGHT", "4");
            Assert.Equal("1 2 3 4 # # # # # 3 3 mat", Text(Region(2).Terms));
            // drawn in three rows: taller than the fraction's two
            Assert.True(Region(2).Size.Height > fraction);
        }

        [Fact]
        public void ChangedDefinitionRecalculatesItsDependants()
        {
            // a:=4, b:=sqrt(a, b=
            Type("a", ":", "4");
            Next();
            Type("b", ":", "s", "q", "r", "t", "(", "a");
            Next();
            Type("b", "=");
            Assert.Equal(2.0, Number(Region(2)), 6);
            Type("\r");

            // a click after the 4 of a:=4, Backspace, 9, Enter
            Rectangle a = new Rectangle(Region(0).Location, Region(0).Size);
            Type("mouse|" + (a.Right - 5) + "|" + (a.Top + a.Height / 2), "\b", "9", "\r");
            Assert.Equal("a 9 ←", Text(Region(0).Terms));
            Assert.Equal(3.0, Number(Region(2)), 6);
        }

        [Fact]
        public void SymbolicResultAndCommandsOnTheFormula()
        {
            // 2*(x^2) Ctrl+. : the result keeps the bracket the symbolic part puts round x^2
            Type("2", "*", "x", "^", "2", "—");
            Assert.Equal("2 x 2 ^ { *", Result(Region(0), "—").Replace(" # @", ""));
            Next();

            // x^3+5*x, Shift+Left selects x, DIFF puts the derivative below
            Type("x", "^", "3", " ", " ", "+", "5", "*", "x", "SLEFT", "DIFF");
            Assert.Equal("3 x 2 ^ { * 5 +", Text(Region(2).Terms));

            // a click on an empty place, a 3×3 diagonal matrix, Ctrl+A selects it, DET puts
            // 2*3*4 below
            Type("mouse|300|200", "m", "a", "t", "(", "2");
            for (int i = 0; i < 8; i++)
                Type("RIGHT", i == 3 ? "3" : i == 7 ? "4" : "0");
            Type("SELECTALL", "DET");
            Assert.Contains(canvas.CanvasControls.OfType<MathControl>(), m => Text(m.Terms) == "24");
        }

        [Fact]
        public void FunctionsUnderTheNamesTheAssistanceOffers()
        {
            // tan(1)=, asin(1)=, cosh(0)=: names GlobalParams.BuiltInFunctions lists
            Assert.Contains(GlobalParams.BuiltInFunctions, f => f.Text == "tan");
            Type("t", "a", "n", "(", "1", "=");
            Assert.Equal(System.Math.Tan(1), Number(Region(0)), 3);
            Next();
            Type("a", "s", "i", "n", "(", "1", "=");
            Assert.Equal(System.Math.PI / 2, Number(Region(1)), 3);
            Next();
            Type("c", "o", "s", "h", "(", "0", "=");
            Assert.Equal(1.0, Number(Region(2)), 6);
            Next();
            // a wrong argument count: Gamma(5,2)= (003)
            Type("G", "a", "m", "m", "a", "(", "5", ",", "2", "=");
            Assert.Equal(Errors.WrongArguments, Region(3).errorId);
            Assert.NotEqual("", Region(3).ErrorText);
        }
    }
}
