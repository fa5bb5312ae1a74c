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
                if (ch == '(')
                {
                    stack.Push(new Term(text, TermType.Bracket, 1));
                    operandBefore = false;
                }
                else if (ch == ')' || ch == separator)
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
                        if (bracket.Text == "{")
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
    }
}
