using System;
using System.Linq;
using TalviMex.Manager;
using TalviMex.Math;
using TalviMex.Math.Numeric;
using Xunit;
using Functions = torronex.Function;

namespace TalviMex.Tests
{
    /// <summary>
    /// The special functions plugin (003), loaded from Plugins/ by the start, through Decision as the
    /// worksheet calls it for "=": Decision.NumericCalculation on the expression's postfix terms
    /// with a fresh Store. Only inputs that rest on no operator.
    /// </summary>
    public class SpecialFunctionsTests
    {
        public SpecialFunctionsTests()
        {
            Started.Ensure();
        }

        static Term V(string text) { return new Term(text, TermType.Variable, 0); }

        static Term F(string name, int args) { return new Term(name, TermType.Function, args); }

        static TNumber Evaluate(params Term[] terms)
        {
            Store store = new Store();
            return Decision.NumericCalculation(terms, ref store);
        }

        static double[] Column(TNumber n)
        {
            TMatrix m = Assert.IsType<TMatrix>(n.obj);
            Assert.Equal(1, m.unit.GetLength(1));
            return Enumerable.Range(0, m.unit.GetLength(0)).Select(i => m.unit[i, 0].obj.ToDouble()).ToArray();
        }

        static void AssertWrongArguments(params Term[] terms)
        {
            Exception e = Assert.ThrowsAny<Exception>(() => Evaluate(terms));
            Assert.Equal(Errors.WrongArguments, EvaluationException.GetErrorId(e));
        }

        [Fact]
        public void PluginIsLoadedFromTheStart()
        {
            Assert.Contains(GlobalParams.Plugins, p => p.Plugin is IPluginLowLevelEvaluation
                && p.Location.EndsWith("SpecialFunctions.dll", StringComparison.OrdinalIgnoreCase));
        }

        [Fact]
        public void NamesMatchTheFunctionTable()
        {
            Assert.Equal("gamma", Functions.Gamma);
            Assert.Equal("int", Functions.Int);
            Assert.Equal("solve", Functions.Solve);
        }

        [Fact]
        public void Gamma()
        {
            // gamma(5)=
            Assert.Equal(24.0, Evaluate(V("5"), F(Functions.Gamma, 1)).obj.ToDouble(), 4);
            // the name GlobalParams.BuiltInFunctions lists
            Assert.Equal(24.0, Evaluate(V("5"), F("Gamma", 1)).obj.ToDouble(), 4);
            AssertWrongArguments(V("5"), V("2"), F(Functions.Gamma, 2));
        }

        [Fact]
        public void Integral()
        {
            // int(sin(x), x, 0, 1)= is 1 - cos(1)
            Assert.Equal(0.4597, Evaluate(V("x"), F(Functions.Sin, 1), V("x"), V("0"), V("1"), F(Functions.Int, 4)).obj.ToDouble(), 4);
            AssertWrongArguments(V("x"), F(Functions.Sin, 1), V("x"), V("0"), F(Functions.Int, 3));
        }

        [Fact]
        public void SolveOneEquationInDefaultRange()
        {
            // solve(cos(x), x)= gives every root in [-20, 20]: the odd multiples of pi/2.
            double[] roots = Column(Evaluate(V("x"), F(Functions.Cos, 1), V("x"), F(Functions.Solve, 2)));
            Assert.Equal(12, roots.Length);
            Assert.Contains(roots, r => System.Math.Abs(r - System.Math.PI / 2) < 1e-4);
            Assert.All(roots, r => Assert.Equal(0.0, System.Math.Cos(r), 4));
            AssertWrongArguments(V("x"), F(Functions.Cos, 1), F(Functions.Solve, 1));
            // solve(sin(x), x, 2, 3.142)=: pi lies in the last of the sampled steps
            Assert.Equal(System.Math.PI, Evaluate(V("x"), F(Functions.Sin, 1), V("x"), V("2"), V("3.142"), F(Functions.Solve, 4)).obj.ToDouble(), 4);
        }

        [Fact]
        public void SolveSystemOfTwoEquations()
        {
            // solve(mat(y, x), mat(x, y))= by Newton's method. The iterates must stay whole numbers:
            // the solver's Subs writes a decimal as a fraction, whose "/" is an operator.
            Term[] equations = { V("y"), V("x"), V("2"), V("1"), F(Functions.Mat, 4) };
            Term[] unknowns = { V("x"), V("y"), V("2"), V("1"), F(Functions.Mat, 4) };
            Assert.Equal(new[] { 0.0, 0.0 }, Column(Evaluate(equations.Concat(unknowns).Concat(new[] { F(Functions.Solve, 2) }).ToArray())));
            AssertWrongArguments(equations.Concat(unknowns).Concat(new[] { V("0"), F(Functions.Solve, 3) }).ToArray());
        }
    }
}
