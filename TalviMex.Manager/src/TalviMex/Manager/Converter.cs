using System.Collections.Generic;

namespace TalviMex.Manager
{
    /// <summary>
    /// Converts between the text of an expression and its postfix terms.
    /// </summary>
    public static class Converter
    {
        /// <summary>
        /// Converts an expression written with the current decimal symbol and arguments separator.
        /// </summary>
        public static Term[] ToTerms(string value)
        {
            return ToTerms(value, GlobalParams.DecimalSymbol, GlobalParams.ArgumentsSeparator);
        }

        /// <summary>
        /// Converts an expression written with the standard decimal symbol and arguments separator.
        /// </summary>
        public static Term[] ToTermsStandard(string value)
        {
            return ToTerms(value, GlobalParams.DecimalSymbolStandard, GlobalParams.ArgumentsSeparatorStandard);
        }

        static bool IsNamePart(char value, char decimalSymbol)
        {
            // Units start with the unit flag, relations name units with '_', and 176 is the degree sign.
            return char.IsLetterOrDigit(value) || value == decimalSymbol || value == '_' || value == Symbols.UnitChar[0]
                || value == 176 || value == Symbols.Infinity[0] || value == Symbols.EmptyOperand[0];
        }

        // Infix to postfix, as torronex.Conversion does it: a bracket that is not a function's stays as
        // a term of one child after its content; a function gets its argument count.
        static Term[] ToTerms(string value, char decimalSymbol, char separator)
        {
            List<Term> result = new List<Term>();
            Stack<Term> stack = new Stack<Term>();
            Stack<int> args = new Stack<int>();
            bool operandBefore = false;
            int i = 0;
            while (i < value.Length)
            {
                char ch = value[i];
                if (IsNamePart(ch, decimalSymbol))
                {
                    int start = i;
                    while (i < value.Length && IsNamePart(value[i], decimalSymbol)) i++;
                    string name = value.Substring(start, i - start);
                    if (i < value.Length && value[i] == '(')
                    {
                        stack.Push(new Term(name, TermType.Function, 1));
                        stack.Push(new Term("{", TermType.Bracket, 1));
                        args.Push(1);
                        operandBefore = false;
                        i++;
                    }
                    else
                    {
                        result.Add(new Term(name, TermType.Operand, 0));
                        operandBefore = true;
                    }
                    continue;
                }
                string text = ch.ToString();
                if (ch == '(' || ch == '{')
                {
                    stack.Push(new Term(text, TermType.Bracket, 1));
                    operandBefore = false;
                }
                else if (ch == ')' || ch == '}' || ch == separator)
                {
                    while (stack.Count > 0 && stack.Peek().Type != TermType.Bracket)
                        result.Add(stack.Pop());
                    if (ch == separator)
                    {
                        if (args.Count > 0) args.Push(args.Pop() + 1);
                        operandBefore = false;
                    }
                    else if (stack.Count > 0)
                    {
                        Term bracket = stack.Pop();
                        // A user's invisible bracket "{" never stands right on a function: the
                        // function's own bracket does.
                        if (bracket.Text == "{" && stack.Count > 0 && stack.Peek().Type == TermType.Function)
                        {
                            Term function = stack.Pop();
                            function.ChildCount = args.Pop();
                            result.Add(function);
                        }
                        else
                            result.Add(bracket);
                        operandBefore = true;
                    }
                }
                else if (!char.IsWhiteSpace(ch))
                {
                    // An operator is unary when no operand stands before it; the factorial always is.
                    bool unary = !operandBefore || text == torronex.Operator.Factorial;
                    int priority = torronex.Conversion.Priority(text);
                    if (operandBefore)
                        while (stack.Count > 0 && stack.Peek().Type == TermType.Operator && torronex.Conversion.Priority(stack.Peek().Text) >= priority)
                            result.Add(stack.Pop());
                    stack.Push(new Term(text, TermType.Operator, unary ? 1 : 2));
                    operandBefore = text == torronex.Operator.Factorial;
                }
                i++;
            }
            while (stack.Count > 0)
            {
                Term term = stack.Pop();
                if (term.Type != TermType.Bracket)
                    result.Add(term);
            }
            return result.ToArray();
        }
            /// <summary>
        /// Writes postfix terms as text with the standard decimal symbol and arguments separator.
        /// </summary>
        public static string ToStringStandard(Term[] value)
        {
            return ToString(value, GlobalParams.DecimalSymbolStandard, GlobalParams.ArgumentsSeparatorStandard);
        }

        /// <summary>
        /// Writes postfix terms as text with the current decimal symbol and arguments separator.
        /// </summary>
        public static string ToString(Term[] value)
        {
            return ToString(value, GlobalParams.DecimalSymbol, GlobalParams.ArgumentsSeparator);
        }

        /// <summary>
        /// Replaces the decimal symbol and the arguments separator of an expression in one pass, so
        /// a symbol that is the other's replacement is not replaced twice.
        /// </summary>
        public static string CorrectExpressionString(string value, char fromDecimal, char toDecimal, char fromSeparator, char toSeparator)
        {
            char[] result = value.ToCharArray();
            for (int i = 0; i < result.Length; i++)
            {
                if (result[i] == fromDecimal) result[i] = toDecimal;
                else if (result[i] == fromSeparator) result[i] = toSeparator;
            }
            return new string(result);
        }

        // Postfix to infix, as NuLib's ArrayOfEquImage2String does it: the operands of a division
        // and the exponent of a power that are operators' results get the invisible brackets; the
        // operands of a product, the right side of a subtraction and a power's base coming from
        // a division get visible ones where the operator that built them binds more loosely.
        static string ToString(Term[] value, char decimalSymbol, char separator)
        {
            List<string> text = new List<string>();
            List<string> from = new List<string>(); // operator that built each entry, or null
            List<bool> loose = new List<bool>();    // the entry needs visible brackets inside a product
            foreach (Term term in value)
            {
                int n = term.ChildCount;
                if (term.Type == TermType.Operand)
                {
                    text.Add(term.Text.Replace(GlobalParams.DecimalSymbol, decimalSymbol));
                    from.Add(null);
                    loose.Add(false);
                    continue;
                }
                int first = text.Count - n;
                string result;
                bool isLoose = false;
                if (term.Type == TermType.Bracket)
                    result = term.Text + text[first] + (term.Text == Brackets.LeftInvisible ? Brackets.RightInvisible : Brackets.RightVisible);
                else if (term.Type == TermType.Function)
                {
                    result = term.Text + Brackets.LeftVisible;
                    for (int i = 0; i < n; i++)
                        result += (i > 0 ? separator.ToString() : string.Empty) + text[first + i];
                    result += Brackets.RightVisible;
                }
                else if (n == 1)
                {
                    string operand = loose[first] ? Brackets.LeftVisible + text[first] + Brackets.RightVisible : text[first];
                    result = term.Text == torronex.Operator.Factorial ? operand + term.Text : term.Text + operand;
                    isLoose = true;
                }
                else
                {
                    string left = text[first], right = text[first + 1];
                    switch (term.Text)
                    {
                        case "*": case "†": case "&": case "|": case "¤":
                            left = Visible(left, loose[first]); right = Visible(right, loose[first + 1]); break;
                        case "/":
                            left = Invisible(left, from[first]); right = Invisible(right, from[first + 1]); break;
                        case "^":
                            left = Visible(left, loose[first] || from[first] == "/"); right = Invisible(right, from[first + 1]); break;
                        case "-": case "±": case "%":
                            right = Visible(right, loose[first + 1]); isLoose = true; break;
                        default:
                            isLoose = true; break;
                    }
                    result = left + term.Text + right;
                }
                text.RemoveRange(first, n);
                from.RemoveRange(first, n);
                loose.RemoveRange(first, n);
                text.Add(result);
                from.Add(term.Type == TermType.Operator ? term.Text : null);
                loose.Add(isLoose);
            }
            return text.Count > 0 ? text[text.Count - 1] : string.Empty;
        }

        static string Visible(string text, bool needed)
        {
            return needed ? Brackets.LeftVisible + text + Brackets.RightVisible : text;
        }

        static string Invisible(string text, string from)
        {
            return from != null ? Brackets.LeftInvisible + text + Brackets.RightInvisible : text;
        }
    }
}
