namespace TalviMex.Math.Symbolic
{
    using System;
    using System.Collections.Generic;
    using TalviMex.Manager;
    using static TalviMex.Math.Symbolic.MItem;

    /// <summary>
    /// Provides methods that break symbolic terms into basic terms or opposite.
    /// </summary>
    public class BasicRules
    {
        /// <summary>
        /// Rule table built once on first use by BasicsDefinition; reused by every later Decompose
        /// and Compose call.
        /// </summary>
        static List<Rule> trees;

        public BasicRules() { }

        /// <summary>
        /// Matches a term against a rule pattern; pattern operands that are not predefined, or
        /// whose text starts with the reserved prefix, act as variables and bind to the matching
        /// subterm.
        /// </summary>
        static bool Correlate(MItem @this, MItem other, ref Dictionary<string, MItem> variables)
        {
            // check the variables in the first term
            if (other.Type == TermType.Operand && (other.Origin != TermOrigin.Predefined || other.Text.StartsWith(TextResources.ai(801196456))))
                // the variable has been previously defined
                if (@this.Inverse == other.Inverse)
                {
                    // check for any inversion of the structure due the operator '/'
                    var local = @this.Inverse ? @this.GetItemWithOptions(false, true) : @this;
                    if (other.Negative) { local = new MItem(local); local.Negative = !local.Negative; }

                    // retrieve the variable for the correlation, return value is negate if the variable is negative
                    if (variables.TryGetValue(other.Text, out var vlocal)) return local == vlocal;

                    // adds the corresponding variable in the match dictionary
                    variables.Add(other.Text, local);
                    // First sight of a variable binds it; a later occurrence must equal the same
                    // bound term, so a pattern like x+x matches only equal halves.
                    return true;
                }

            // check the rest of the structure
            if (@this.Type != other.Type ||
                @this.Text != other.Text ||
                @this.Items.Length != other.Items.Length ||
                @this.Inverse != other.Inverse ||
                @this.Negative != other.Negative) return false;

            // check the items in a deep search
            for (int i = @this.Items.Length - 1; i >= 0; i--)
                if (!Correlate(@this.Items[i], other.Items[i], ref variables)) return false;

            return true; // the structures match
        }

        /// <summary>
        /// Replaces every variable operand in the template with a copy of its bound term, folding
        /// the operand's own sign and inversion flags onto the copy.
        /// </summary>
        static void ApplyVariables(Dictionary<string, MItem> variables, ref MItem value)
        {
            if (value.Type == TermType.Operand)
            {
                // if the actual item is a veriable replace with it
                foreach (var item in variables)
                    if (value.Text == item.Key)
                    {
                        // Flags are captured before value is replaced, because the new copy
                        // carries the bound term's flags, which are then toggled rather than
                        // overwritten.
                        var n = value.Negative; var i = value.Inverse;
                        value = new MItem(item.Value);
                        if (n) value.Negative = !value.Negative;
                        if (i) value.Inverse = !value.Inverse;
                        return;
                    }
            }
            else
                // deep search using the items of the item
                for (int i = value.Items.Length - 1; i >= 0; i--)
                    ApplyVariables(variables, ref value.Items[i]);
        }

        /// <summary>
        /// Rewrites every subterm matching find into sincronize, depth first, after the node itself
        /// has been checked.
        /// </summary>
        static MItem Apply(MItem item, MItem find, MItem sincronize)
        {
            MItem result = item;
            // check if the item has the find structure
            if (item.Type == find.Type && item.Text == find.Text && item.Items.Length == find.Items.Length)
            {
                // find the variables in the items correlation
                Dictionary<string, MItem> variables = new Dictionary<string, MItem>();
                // Any failed item correlation clears the bindings, so a partial match never
                // triggers a rewrite.
                for (int i = find.Items.Length - 1; i >= 0; i--)
                    if (!Correlate(item.Items[i], find.Items[i], ref variables)) { variables.Clear(); break; }
                // if the item has the structure, put the located variables in the synchronization item
                if (variables.Count > 0) // this check is for optimization purpose
                {
                    // The template is copied so the shared rule tree is not changed by flag
                    // toggles or variable substitution.
                    result = new MItem(sincronize);
                    if (item.Negative) result.Negative = !result.Negative;
                    if (item.Inverse) result.Inverse = !result.Inverse;
                    ApplyVariables(variables, ref result);
                }
            }
            // deep search using the items of the item or of the item resulted by the sinchronization
            for (int i = result.Items.Length - 1; i >= 0; i--)
                result[i] = Apply(result[i], find, sincronize);

            return result;
        }

        /// <summary>
        /// Parses both sides with the same pipeline as user input (separator correction, naming
        /// type, Prepare, cp) so rule trees have the same shape as the terms they are matched
        /// against.
        /// </summary>
        static void Build(List<Rule> trees, string left, string right, RuleKind decompose)
        {
            left = Manager.Converter.CorrectExpressionString(left, GlobalParams.DecimalSymbolStandard, GlobalParams.DecimalSymbol,
                GlobalParams.ArgumentsSeparatorStandard, GlobalParams.ArgumentsSeparator);
            Term[] terms = Manager.Converter.ToTerms(left);
            // A rule whose text is a hidden string the stand-in TextResources does not give is left out.
            if (terms.Length == 0) return;
            for (int i = 0; i < terms.Length; i++)
                TermInfo.ChangeTermNamingType(terms[i], Guid.Empty, GlobalParams.NamingType);
            var parsed = Converter.ToMItem(terms);
            parsed = Expansion.Prepare(ref parsed);
            parsed = Expression.cp(parsed, new ActionContext());

            right = Manager.Converter.CorrectExpressionString(right, GlobalParams.DecimalSymbolStandard, GlobalParams.DecimalSymbol,
                GlobalParams.ArgumentsSeparatorStandard, GlobalParams.ArgumentsSeparator);
            terms = Manager.Converter.ToTerms(right);
            if (terms.Length == 0) return;
            for (int i = 0; i < terms.Length; i++)
                TermInfo.ChangeTermNamingType(terms[i], Guid.Empty, GlobalParams.NamingType);
            var elaborated = Converter.ToMItem(terms);
            elaborated = Expansion.Prepare(ref elaborated);
            elaborated = Expression.cp(elaborated, new ActionContext());

            trees.Add(new Rule(parsed, elaborated, decompose));
        }

        static IEnumerable<Rule> BasicsDefinition()
        {
            // Not locked; concurrent first calls may each build a list, but only a finished list
            // is ever assigned to trees.
            if (trees == null)
            {
                var temp = new List<Rule>();
                Build(temp, TextResources.ai(801196379), TextResources.ai(801196393), RuleKind.DONT_TOUCH);
                Build(temp, TextResources.ai(801196407), TextResources.ai(801196293), RuleKind.DONT_TOUCH);
                Build(temp, TextResources.ai(801196310), TextResources.ai(801196335), RuleKind.DECOMPOSE);
                Build(temp, TextResources.ai(801196345), TextResources.ai(801196238), RuleKind.DECOMPOSE);
                Build(temp, TextResources.ai(801196248), TextResources.ai(801196268), RuleKind.DONT_USE);
                Build(temp, TextResources.ai(801196283), TextResources.ai(801196175), RuleKind.DONT_USE);
                Build(temp, TextResources.ai(801196186), TextResources.ai(801196206), RuleKind.DONT_USE);
                Build(temp, TextResources.ai(801196221), TextResources.ai(801196113), RuleKind.DONT_USE);
                Build(temp, TextResources.ai(801196124), TextResources.ai(801197005), RuleKind.DONT_USE);
                Build(temp, TextResources.ai(801196144), TextResources.ai(801197005), RuleKind.DONT_USE);
                trees = temp;
            }
            return trees;
        }

        /// <summary>
        /// Rewrites Target patterns into Source forms in table order, skipping rules marked
        /// DONT_USE, so later rules see the output of earlier ones.
        /// </summary>
        public static MItem Decompose(MItem item)
        {
            var result = item;
            foreach (var rule in BasicsDefinition())
                if (rule.Kind != RuleKind.DONT_USE) result = Apply(result, rule.Target, rule.Source);
            return result;
        }

        /// <summary>
        /// Reverse direction of Decompose: rewrites Source patterns into Target forms and skips
        /// DECOMPOSE rules, so DONT_TOUCH rules run both ways.
        /// </summary>
        public static MItem Compose(MItem item)
        {
            var result = item;
            foreach (var rule in BasicsDefinition())
                if (rule.Kind != RuleKind.DECOMPOSE) result = Apply(result, rule.Source, rule.Target);
            return result;
        }

        sealed class Rule
        {
            public MItem Source, Target; public RuleKind Kind;
            public Rule(MItem value1, MItem value2, RuleKind value3) { Source = value1; Target = value2; Kind = value3; }
        }

        /// <summary>
        /// Selects the direction a rule applies in: DONT_USE only Compose, DECOMPOSE only
        /// Decompose, DONT_TOUCH both.
        /// </summary>
        enum RuleKind { DONT_USE, DECOMPOSE, DONT_TOUCH }
    }
}
