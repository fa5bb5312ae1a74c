using System;
using System.Collections.Generic;
using TalviMex.Manager;
using TalviMex.Control;

namespace TalviMex.Math
{
    /// <summary>Definitions store consist of equations, "lazy" functions and terminators.</summary>
    public class Store : ActionContext, IDisposable
    {
        private TraceEvaluationData TraceEvent;

        private List<Definition> definitions;

        private OptimizationType optimization;

        /// <summary>Initializes a new instance of the Store class.</summary>
        public Store()
        {
            definitions = new List<Definition>();
            this.Optimization = GlobalParams.DefinitionOptimization;
        }

        /// <summary>Initializes a new instance of the Store class that contains elements copied from the specified Definitions array.</summary>
        public Store(IEnumerable<Definition> array) : this() 
        {
            foreach (Definition d in array)
                definitions.Add(new Definition(d));
        }

        /// <summary>Occurs when data are traced during evaluation process.</summary>
        internal void add_TracingData(TraceEvaluationData value)
        {
            // Lock-free subscribe: the combined delegate is stored only if no other thread changed
            // the field in the meantime, otherwise it retries.
            TraceEvaluationData data = this.TraceEvent;
            TraceEvaluationData data2;
            do
            {
                data2 = data;
                TraceEvaluationData data3 = (TraceEvaluationData)Delegate.Combine(data2, value);
                data = System.Threading.Interlocked.CompareExchange<TraceEvaluationData>(ref this.TraceEvent, data3, data2);
            }
            while (data != data2);
        }

        /// <summary>Occurs when data are traced during evaluation process.</summary>
        internal void remove_TracingData(TraceEvaluationData value)
        {
            // Same compare-and-retry loop as subscribing, so a concurrent add or remove is never
            // lost.
            TraceEvaluationData data = this.TraceEvent;
            TraceEvaluationData data2;
            do
            {
                data2 = data;
                TraceEvaluationData data3 = (TraceEvaluationData)Delegate.Remove(data2, value);
                data = System.Threading.Interlocked.CompareExchange<TraceEvaluationData>(ref this.TraceEvent, data3, data2);
            }
            while (data != data2);
        }

        /// <summary>Gets the definition stored in the Store.</summary>
        public Definition this[int index]
        {
            get { return definitions[index]; }
        }

        /// <summary>Gets the number of definitions that can contains this Store.</summary>
        public int Count
        {
            get { return definitions.Count; }
        }

        /// <summary>Gets a list of all definitions, stored in this Store instance.</summary>
        internal List<Definition> Defs
        {
            get { return definitions; }
            private set { definitions = value; }
        }

        /// <summary>Gets the list of all definitions; definitions added to it are seen by the lookups of this Store.</summary>
        public List<Definition> Shared
        {
            get { return definitions; }
        }

        /// <summary>Gets the definitions made by the evaluation that uses this Store (marked local when added).</summary>
        public List<Definition> Local
        {
            get { return definitions.FindAll(d => d.IsLocal); }
        }

        /// <summary>Gets the list new definitions are appended to (the innermost, latest ones come last).</summary>
        public List<Definition> Last()
        {
            return definitions;
        }

        /// <summary>Drops the definitions and the tracing subscribers.</summary>
        public void Dispose()
        {
            definitions.Clear();
            this.TraceEvent = null;
        }

        /// <summary>Gets or sets the optimizationtype.</summary>
        public OptimizationType Optimization
        {
            get { return optimization; }
            set { optimization = value; }
        }

        /// <summary>Fires events to trace version of data for evaluation.</summary>
        /// <param name="message">Message to signalize kind of data version ("[in] - In-version of data", "[out] - Out-version of data").</param>
        public void TraceData(string message)
        {
            // Read once into the check and call; with no subscribers tracing does nothing.
            if (this.TraceEvent != null)
                TraceEvent(message, this);
        }

        /// <summary>Creates a nearly shallow copy of current Store instance (definitions array is distinct but elements on it still the same).</summary>
        public Store CloneShare()
        {
            // The copy gets its own list but shares the tracing subscribers with this store.
            var store = new Store(this.Defs);
            store.TraceEvent = this.TraceEvent;
            return store;
        }

        public int AddDefinition(Definition definition)
        {
            return AddDefinition(definition.Name, definition.Answer, definition.Variables);
        }

        public int AddDefinition(string name, Term[] answer, Term[] variables)
        {
            for (int i = this.Count - 1; i >= 0; i--)
            {
                var d = this[i];
                // Definitions are searched from the end, so the latest definition of a name and
                // arity wins over earlier ones.
                if (name == d.Name && variables.Length == d.Variables.Length)
                {
                    // A terminator with the same name and arity ends the search, so a new
                    // definition is appended after it instead of changing the definition behind
                    // it.
                    if (d.IsTerminator)
                        break;

                    // Reusing the slot keeps the index stable; the caller gets back the position
                    // that was updated, not a new one.
                    this.UpdateAt(i, answer);
                    d.Variables = variables;
                    d.IsLocal = true;
                    
                    return i;
                }
            }

            return AppendDefinition(name, answer, variables);
        }

        public int AppendDefinition(string name, Term[] answer, Term[] variables)
        {
            definitions.Add(new Definition(name, answer, variables));
            this[this.Count - 1].IsLocal = true;
            return this.Count - 1;
        }

        public void AddTerminator(Term term)
        {
            // A terminator has a null answer and one empty variable slot per child, so its arity
            // matches calls to the terminated name.
            definitions.Add(new Definition(term.Text, null, new Term[term.ChildCount]));
        }

        public void RemoveAt(int index)
        {
            definitions.RemoveAt(index);
        }

        public void RemoveRange(int index, int count)
        {
            definitions.RemoveRange(index, count);
        }

        public void UpdateAt(int index, Term[] answer)
        {
            this[index].Answer = answer;
        }

        public bool Contains(Term value, out int index)
        {
            index = this.Count - 1;
            while (index >= 0)
            {
                var d = this[index];
                // Definitions marked in use are skipped; functions must match by argument count,
                // while non-functions only match a term of type Variable.
                if (!d.IsInUse && d.Name == value.Text &&
                    (d.IsFunction ? d.Variables.Length == value.ChildCount : value.Type == TermType.Variable))
                {
                    // A terminator hides every older definition of the same name and arity, so the
                    // term counts as undefined.
                    if (d.IsTerminator)
                        return false;

                    return true;
                }
                index--;
            }
            return false;
        }

        public bool Contains(Term[] value)
        {
            // True as soon as any one term is defined; an empty array gives false.
            for (int i = value.Length - 1; i >= 0; i--)
            {
                int index;
                if (this.Contains(value[i], out index))
                    return true;
            }
            return false;
        }

        /// <summary>Gets a value indicating whether the specified tree term is fully defined in this Store instance.</summary>
        public bool IsDefined(Term value)
        {
            // Names starting with "$user", or wrapped in "$read$" on both ends, count as defined
            // without a lookup.
            if (value.Type == TermType.Variable && !string.IsNullOrEmpty(value.Text) &&
                (value.Text.StartsWith("$user") || value.Text.StartsWith("$read$") && value.Text.EndsWith("$read$")))
            {
                return true;
            }

            // Only names need a lookup; text starting with a digit or the decimal symbol is a
            // literal and counts as defined.
            if ((value.Type == TermType.Number || value.Type == TermType.Variable) &&
                !string.IsNullOrEmpty(value.Text) && !char.IsDigit(value.Text[0]) && value.Text[0] != GlobalParams.DecimalSymbol)
            {
                int index;
                TermInfo info = default(TermInfo);
                return this.Contains(value, out index)
                       || TermInfo.IsPreserved(value, GlobalParams.NamingType, out info);
            }

            // Other term types, and terms with empty text, are treated as defined.
            return true;
        }

        public bool IsDefined(IEnumerable<Term> values)
        {
            // An empty sequence is defined.
            foreach (var term in values)
                if (!this.IsDefined(term))
                    return false;
            return true;
        }
    }
}
