/*
 * Checks that the program's start, run once through Started.Ensure, leaves the English language
 * strings and the shipped unit tables loaded in GlobalParams.
 */
using System.Linq;
using TalviMex.Manager;
using Xunit;

namespace TalviMex.Tests
{
    /// <summary>
    /// What the start rests on: the language file and the units, loaded as Main loads them.
    /// </summary>
    public class StartTests
    {
        public StartTests()
        {
            // Ensure only triggers Started's static constructor, so Program.Start runs once,
            // however many test instances are built.
            Started.Ensure();
        }

        [Fact]
        public void EnglishLanguageLoads()
        {
            // AvailableLanguages is two-dimensional; its first column holds the three-letter codes
            // searched here.
            Assert.Contains("ENG", Enumerable.Range(0, GlobalParams.AvailableLanguages.GetLength(0)).Select(i => GlobalParams.AvailableLanguages[i, 0]));
            Assert.Equal("ENG", GlobalParams.CurLang3Letter);
            Assert.Equal(GlobalParams.namingWorld, GlobalParams.CurrentNamingType);
            Assert.Equal("Decimal places", GlobalParams.StringsGUI[44]);
            Assert.Equal("Critical error", EvaluationException.GetErrorText(Errors.CriticalError));
        }

        [Fact]
        public void ShippedUnitsLoad()
        {
            UnitDefinition km = GlobalParams.BuiltInUnitsLinear["'km"];
            // The relation is held in postfix order: "1000 'm *" reads as 1000 times 'm.
            Assert.Equal(new[] { "1000", "'m", "*" }, km.Relation.Select(t => t.Text));
            // 'm has no relation of its own, while 'km is defined through it.
            Assert.Null(GlobalParams.BuiltInUnitsLinear["'m"].Relation);
            Assert.Equal(UnitSections.Length, km.Type);
            Assert.True(GlobalParams.BuiltInUnitsNonLinear.ContainsKey("'°C"));
        }
    }
}
