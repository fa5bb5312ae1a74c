using TalviMex.Manager;
using TalviMex.Math.Numeric;
using Xunit;
using Functions = torronex.Function;

namespace TalviMex.Tests
{
    /// <summary>
    /// Numeric evaluation (006) through Expression.Calculate, called as Decision calls it: postfix
    /// terms and the evaluation's context (Decision passes its Store, an ActionContext). Only terms
    /// that do not rest on the hidden strings.
    /// </summary>
    public class NumericTests
    {
        public NumericTests()
        {
            Started.Ensure();
        }

        static Term N(string text) { return new Term(text, TermType.Number, 0); }

        static Term F(string name, int args) { return new Term(name, TermType.Function, args); }

        static TNumber Calculate(params Term[] terms)
        {
            ActionContext store = new ActionContext();
            return TalviMex.Math.Numeric.Expression.Calculate(terms, store);
        }

        // mat(2, 1, 1, 3, 2, 2): the elements row by row, then the row and column counts.
        static Term[] Matrix2x2(params Term[] then)
        {
            Term[] m = { N("2"), N("1"), N("1"), N("3"), N("2"), N("2"), F(Functions.Mat, 6) };
            Term[] res = new Term[m.Length + then.Length];
            m.CopyTo(res, 0);
            then.CopyTo(res, m.Length);
            return res;
        }

        [Fact]
        public void Number()
        {
            Assert.Equal(2.5, Calculate(N("2.5")).obj.ToDouble());
            // trunc of a number past the int range
            Assert.Equal(10000000000.0, Calculate(N("10000000000"), F(Functions.Trunc, 1)).obj.ToDouble());
            // acosh of a real value past one is the positive principal value
            Assert.Equal(1.3169578969248166, Calculate(N("2"), F(Functions.Arch, 1)).obj.ToDouble(), 12);
            // (−∞)² is +∞, (−∞)³ is −∞
            Assert.Equal(InfType.inf, ((TInfinity)new TNumber(InfType._inf).Power(2).obj).inf);
            Assert.Equal(InfType._inf, ((TInfinity)new TNumber(InfType._inf).Power(3).obj).inf);
        }

        [Fact]
        public void MatrixDeterminantInverse()
        {
            TMatrix m = (TMatrix)Calculate(Matrix2x2()).obj;
            Assert.Equal(2, m.unit.GetLength(0));
            Assert.Equal(2, m.unit.GetLength(1));
            Assert.Equal(1.0, m.unit[0, 1].obj.ToDouble());
            Assert.Equal(3.0, m.unit[1, 1].obj.ToDouble());

            Assert.Equal(5.0, Calculate(Matrix2x2(F(Functions.Det, 1))).obj.ToDouble(), 12);

            // inverse of [[2, 1], [1, 3]] is [[3, -1], [-1, 2]] / 5
            TMatrix inv = (TMatrix)Calculate(Matrix2x2(F(Functions.Invert, 1))).obj;
            Assert.Equal(0.6, inv.unit[0, 0].obj.ToDouble(), 12);
            Assert.Equal(-0.2, inv.unit[0, 1].obj.ToDouble(), 12);
            Assert.Equal(-0.2, inv.unit[1, 0].obj.ToDouble(), 12);
            Assert.Equal(0.4, inv.unit[1, 1].obj.ToDouble(), 12);
        }

        [Fact]
        public void SquareRootOfNegativeIsComplex()
        {
            TComplex c = Assert.IsType<TComplex>(Calculate(N("-4"), F(Functions.Sqrt, 1)).obj);
            Assert.Equal(0.0, c.Re.ToDouble(), 12);
            Assert.Equal(2.0, c.Im.ToDouble(), 12);
        }

        [Fact]
        public void UndefinedNameIsReported()
        {
            VariableNotDefinedException e = Assert.Throws<VariableNotDefinedException>(() => Calculate(N("1"), N("x"), F(Functions.Sin, 1)));
            Assert.Equal("x", e.Variable);
            Assert.Equal("1", e.InnerException.Message);
            Assert.Equal(Errors.UnresolvedVariable, EvaluationException.GetErrorId(e));
        }
    }
}
