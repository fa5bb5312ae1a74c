using System.Collections.Generic;

namespace TalviMex.Manager
{
    /// <summary>
    /// A definition made with ":=": a variable (no variables) or a function of its variables, with
    /// the expression it stands for. A definition without an answer is a terminator: it hides the
    /// older definitions of the same name and arity.
    /// </summary>
    public class Definition
    {
        private string name;
        private Term[] answer;
        private Term[] variables;
        private bool isLocal;
        private bool isInUse;

        public Definition(string name, Term[] answer, Term[] variables)
        {
            this.name = name;
            this.answer = answer;
            this.variables = variables ?? new Term[0];
        }

        /// <summary>Copies the name, answer and variables; the copy is neither local nor in use.</summary>
        public Definition(Definition value)
            : this(value.Name, value.Answer, value.Variables)
        {
        }

        public string Name
        {
            get { return name; }
        }

        /// <summary>Gets or sets the expression (postfix terms) the definition stands for.</summary>
        public Term[] Answer
        {
            get { return answer; }
            set { answer = value; }
        }

        /// <summary>Gets or sets the variables of a function; empty for a variable.</summary>
        public Term[] Variables
        {
            get { return variables; }
            set { variables = value ?? new Term[0]; }
        }

        public bool IsFunction
        {
            get { return variables.Length > 0; }
        }

        /// <summary>Gets or sets whether the definition was made by the expression being evaluated.</summary>
        public bool IsLocal
        {
            get { return isLocal; }
            set { isLocal = value; }
        }

        /// <summary>Gets or sets whether the definition is being expanded, so that it is not found again inside itself.</summary>
        public bool IsInUse
        {
            get { return isInUse; }
            set { isInUse = value; }
        }

        public bool IsTerminator
        {
            get { return answer == null; }
        }

        /// <summary>
        /// Gets the names (variables and functions) the answer still uses, the definition's own
        /// variables included; when a Store defines one of them the answer has to be worked out
        /// again where it is used.
        /// </summary>
        public Term[] Undefined
        {
            get
            {
                List<Term> result = new List<Term>();
                if (answer == null)
                    return result.ToArray();
                foreach (Term term in answer)
                {
                    if (term.Type != TermType.Operand && term.Type != TermType.Function)
                        continue;
                    if (term.Type == TermType.Operand && (term.Text.Length == 0 || char.IsDigit(term.Text[0]) || term.Text[0] == GlobalParams.DecimalSymbol))
                        continue;
                    result.Add(term);
                }
                return result.ToArray();
            }
        }

        public override string ToString()
        {
            return name;
        }
    }
}
