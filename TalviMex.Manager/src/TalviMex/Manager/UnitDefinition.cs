using System.Collections.Generic;

namespace TalviMex.Manager
{
    /// <summary>
    /// A built-in unit, as GlobalParams.InitUnits reads it from units.xml.
    /// </summary>
    public class UnitDefinition
    {
        /// <summary>
        /// A linear unit: relation is the expression it equals, empty for a base unit.
        /// </summary>
        public UnitDefinition(string formula, string relation, string description, UnitSections type, bool noPlural)
            : this(formula, description, type)
        {
            if (!string.IsNullOrEmpty(relation))
                Relation = Converter.ToTermsStandard(relation);
        }

        /// <summary>
        /// A nonlinear unit: convertFrom and convertTo are the expressions that convert to and from it.
        /// </summary>
        public UnitDefinition(string formula, string convertFrom, string convertTo, string description, UnitSections type)
            : this(formula, description, type)
        {
            ConvertFrom = Converter.ToTermsStandard(convertFrom);
            ConvertTo = Converter.ToTermsStandard(convertTo);
        }

        UnitDefinition(string formula, string description, UnitSections type)
        {
            Text = Symbols.UnitChar + formula;
            Description = description;
            Type = type;
        }

        /// <summary> The unit as it stands in an expression: the unit flag and its formula </summary>
        public string Text { get; private set; }
        public string Description { get; private set; }
        public UnitSections Type { get; private set; }
        public Term[] Relation { get; private set; }
        public Term[] ConvertFrom { get; private set; }
        public Term[] ConvertTo { get; private set; }
        /// <summary> The formulas of the unit in every language, when the current one has its own </summary>
        public string[] DefaultNames { get; set; }

        /// <summary>
        /// Gives the current language's name of a unit named by its default formula ('_' or the unit flag and the formula).
        /// </summary>
        public static string GetCurrentUnitName(string name)
        {
            string formula = name.TrimStart('_', Symbols.UnitChar[0]);
            foreach (Dictionary<string, UnitDefinition> units in new[] { GlobalParams.BuiltInUnitsLinear, GlobalParams.BuiltInUnitsNonLinear })
                foreach (UnitDefinition unit in units.Values)
                    if (unit.DefaultNames != null && System.Array.IndexOf(unit.DefaultNames, formula) >= 0)
                        return unit.Text;
            return Symbols.UnitChar + formula;
        }

        /// <summary>
        /// The unit's default formula (its name in the first language), as files store it.
        /// </summary>
        public string GetDefaultName()
        {
            if (DefaultNames != null && DefaultNames.Length > 0)
                return DefaultNames[0];
            return Text;
        }

        /// <summary>
        /// Tells whether the term is a built-in unit, and gives that unit.
        /// </summary>
        public static bool IsUnitPreserved(Term term, ref UnitDefinition unit)
        {
            return GlobalParams.BuiltInUnitsLinear.TryGetValue(term.Text, out unit) || GlobalParams.BuiltInUnitsNonLinear.TryGetValue(term.Text, out unit);
        }
    }
}
