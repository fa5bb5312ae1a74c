using TalviMex.Manager;
using TalviMex.Math.Symbolic;
using Xunit;
using Converter = TalviMex.Math.Symbolic.Converter;

namespace TalviMex.Tests
{
    /// <summary>
    /// The symbolic part (009) through the entry points the program calls, on expressions whose
    /// rules do not rest on the hidden strings.
    /// </summary>
    public class SymbolicTests
    {
        static MItem Parse(string text)
        {
            return Converter.ToMItem(Manager.Converter.ToTerms(text));
        }

        [Fact]
        public void TextToMItemAndBack()
        {
            MItem item = Parse("a+b*c");
            Assert.Equal("+", item.Text);
            Assert.Equal("*", item[1].Text);
            Assert.Equal("a+b*c", Manager.Converter.ToString(item.ToTerms()));
            Assert.Equal(item, Converter.ToMItem("a+b*c"));
        }

        [Fact]
        public void ExpansionKeepsProductOfSums()
        {
            // Expansion's rules name their operators by hidden strings, so the product stays as it is.
            MItem item = Parse("(a+b)*(c+d)");
            MItem expanded = Expansion.Prepare(ref item);
            expanded = Expansion.Expand(ref expanded);
            Assert.Equal(Parse("(a+b)*(c+d)"), expanded);
            Assert.Equal("{a+b}*{c+d}", expanded.ToString());
        }

        [Fact]
        public void SimplifiesSumOfLikeTerms()
        {
            MItem item = Math.Symbolic.Expression.SimplifyEx(Parse("x+2*x+y+3"), new ActionContext());
            Assert.Equal("3*x+y+3", item.ToString());
        }

        [Fact]
        public void DifferentiatesPolynomial()
        {
            MItem item = Math.Symbolic.Expression.DifferentiateEx(Parse("x^3+5*x+7"), Parse("x"), new ActionContext());
            Assert.Equal("3*{x^2}+5", item.ToString());

            // The atan rule squares its argument, which leaves the argument's own sign as it was.
            item = Math.Symbolic.Expression.DifferentiateEx(Parse("atan(-(a*x))*x"), Parse("x"), new ActionContext());
            Assert.Equal("{-a*x+atan(-a*x)*{1+{a^2}*{x^2}}}/{1+{a^2}*{x^2}}", item.ToString());
        }
    }
}
