/*
 * Collects the definitions made by worksheet regions and re-evaluates a range of regions in order.
 * GetPreviouslyDefinedParams walks the regions before a given index and merges their stored
 * definitions into a Store's shared list. ReEvaluateRegions starts from the definitions before
 * StartIndex and evaluates each evaluable region from StartIndex through EndIndex. After each
 * region it folds that region's new local definitions into the running list, so later regions see
 * them. Subscribers to onEvaluation are told when the pass ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TalviMex.Manager;
using TalviMex.Control;

namespace TalviMex.Math
{
    internal sealed partial class Evaluation
    {
        public event EvaluationEventHandler onEvaluation;

        public List<RegionBase> Regions { get; set; }

        public int StartIndex { get; set; }

        public int EndIndex { get; set; }

        public Store GetPreviouslyDefinedParams(int index)
        {
            return GetPreviouslyDefinedParams(index, false);
        }

        internal Store GetPreviouslyDefinedParams(int index, bool protect)
        {
            Store params1 = new Store();
            params1.FractionsTypeNumeric = GlobalParams.FractionsTypeNumeric;
            RegionsEnumerator enumerator = new RegionsEnumerator(Regions);
            // Limits the walk to regions before index, so the region at index itself contributes
            // nothing.
            enumerator.FilterAllAfter = index - 1;
            while (enumerator.MoveNext())
            {
                // Math controls keep the definitions they made in values.
                if (enumerator.Current is MathControl)
                {
                    MathControl control = (MathControl)enumerator.Current;
                    // Math controls are read from their values list, and only when their Evaluate
                    // flag is set; they skip the RegionEvaluable checks below.
                    if (control.values != null && control.Evaluate)
                    {
                        AddDefinitions(control.values, params1.Shared);
                    }
                    continue;
                }
                if (!(enumerator.Current is RegionEvaluable) || !enumerator.Evaluable)
                {
                    continue;
                }
                RegionEvaluable region = (RegionEvaluable)enumerator.Current;
                if (region.Values != null && region.Evaluable)
                {
                    for (int i = 0; i < region.Values.Count; i++)
                    {
                        // With protect set, a region that is protected and not visible is left
                        // out; without protect, every value is added.
                        if (!protect || !enumerator.Protected || enumerator.Visible)
                        {
                            AddDefinition(region.Values[i], params1.Shared);
                        }
                    }
                }
            }
            return params1;
        }

        /// <summary>
        /// Only function definitions are matched: a function with the same name and the same
        /// variables in the same order has its answer replaced. Everything else, including any
        /// variable, is appended, so a variable defined twice appears twice. Example: f(x) followed
        /// by f(x) updates one entry, while f(x, y) adds a second entry.
        /// </summary>
        private void AddDefinition(Definition value, List<Definition> definitions)
        {
            bool exists = false;
            foreach (Definition item in definitions)
            {
                if (!item.IsFunction || !value.IsFunction)
                {
                    continue;
                }
                if (item.Name == value.Name && item.Variables.Length == value.Variables.Length)
                {
                    exists = true;
                    for (int i = 0; i < item.Variables.Length; i++)
                    {
                        if (item.Variables[i] != value.Variables[i])
                        {
                            exists = false;
                            break;
                        }
                    }
                    if (exists)
                    {
                        item.Answer = value.Answer;
                        break;
                    }
                }
            }
            if (!exists)
            {
                definitions.Add(new Definition(value.Name, value.Answer, value.Variables));
            }
        }

        private void AddDefinitions(IEnumerable<Definition> values, List<Definition> definitions)
        {
            foreach (Definition value in values)
            {
                AddDefinition(value, definitions);
            }
        }

        private void ReEvaluateRegions()
        {
            List<Definition> previousDefinitions = GetPreviouslyDefinedParams(StartIndex).Shared;
            RegionsEnumerator enumerator = new RegionsEnumerator(Regions);
            enumerator.FilterNonEvaluable = true;
            enumerator.FilterAllBefore = StartIndex;
            enumerator.FilterAllAfter = EndIndex;
            while (enumerator.MoveNext())
            {
                if (GlobalParams.Debug)
                {
                    GlobalParams.AppendToLog("Region value: " + enumerator.Current, "{10DA95DA-060A-4d35-813C-D0B1A3EFA057}");
                }
                RegionEvaluable region = (RegionEvaluable)enumerator.Current;
                if (!region.CheckEvaluability())
                {
                    continue;
                }
                region.SetEvaluationState(true);
                // Each region gets a Store seeded with the definitions gathered so far, and
                // whatever the region defines ends up in store.Local.
                using (Store store = new Store(previousDefinitions))
                {
                    store.FractionsTypeNumeric = GlobalParams.FractionsTypeNumeric;
                    region.OnEvaluation(store);
                    // Merging here, before the next iteration, is what lets later regions use this
                    // region's definitions.
                    AddDefinitions(store.Local, previousDefinitions);
                    region.SetValues(store.Local);
                    region.InDate = true;
                }
                region.SetEvaluationState(false);
            }
            if (onEvaluation != null)
            {
                // Raised once, after the whole range, and only when there is a subscriber.
                onEvaluation("finished");
            }
        }
    }
}
