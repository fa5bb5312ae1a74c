namespace TalviMex.Math.Symbolic
{
    using System.Collections.Generic;
    using TalviMex.Manager;

    /// <summary>
    /// Infix text to a tree of T, the generic successor of torronex.Conversion: operands go to
    /// result at once, operators, functions and brackets wait on a stack until an operator of
    /// lower or equal priority or a closing bracket moves them to result through PushFromStack.
    /// </summary>
    public abstract class Conversion<T> where T : class
    {
        /// <summary> Operands and the items built so far. </summary>
        protected Stack<T> result;
        /// <summary> Argument count of each open function, innermost on top. </summary>
        protected Stack<int> stk;
        /// <summary> Operators, functions and brackets waiting for their operands. </summary>
        protected Stack<T> stack;
        // Priority of each waiting entry; brackets have none (-1) and stop the popping.
        Stack<int> priorities;
        // Whether each waiting bracket opens a function's arguments.
        Stack<bool> functionBrackets;

        protected abstract T CreateOperand(ref string value);
        protected abstract T CreateOperator(ref string value, int items);
        protected abstract T CreateFunction(ref string value);
        protected abstract T CreateBracket(ref string value);
        /// <summary> Moves a waiting entry to result, taking its operands from there. </summary>
        protected abstract void PushFromStack(T value);
        /// <summary> Told that subValue has left the stack and value is on top now; returns value's priority. </summary>
        protected abstract int PushFromStack(T subValue, T value);

        static bool IsNamePart(char value)
        {
            // As Manager.Converter reads names: units start with the unit flag, 176 is the degree sign.
            return char.IsLetterOrDigit(value) || value == GlobalParams.DecimalSymbol || value == GlobalParams.DecimalSymbolSystem
                || value == '_' || value == Symbols.UnitChar[0] || value == 176 || value == Symbols.Infinity[0] || value == Symbols.EmptyOperand[0];
        }

        void Pop()
        {
            priorities.Pop();
            functionBrackets.Pop();
            PushFromStack(stack.Pop());
        }

        void Push(T value, int priority, bool functionBracket)
        {
            stack.Push(value);
            priorities.Push(priority);
            functionBrackets.Push(functionBracket);
        }

        /// <summary>
        /// Builds the tree of an expression written with the current arguments separator.
        /// </summary>
        public T bt(string value)
        {
            result = new Stack<T>();
            stk = new Stack<int>();
            stack = new Stack<T>();
            priorities = new Stack<int>();
            functionBrackets = new Stack<bool>();
            bool operandBefore = false;
            int i = 0;
            while (i < value.Length)
            {
                char ch = value[i];
                if (IsNamePart(ch))
                {
                    int start = i;
                    while (i < value.Length && IsNamePart(value[i])) i++;
                    string name = value.Substring(start, i - start);
                    if (i < value.Length && value[i] == '(')
                    {
                        // A name before "(" is a function; its bracket counts its arguments.
                        stk.Push(1);
                        Push(CreateFunction(ref name), 12, false);
                        string bracket = Brackets.LeftVisible;
                        Push(CreateBracket(ref bracket), -1, true);
                        operandBefore = false;
                        i++;
                    }
                    else
                    {
                        result.Push(CreateOperand(ref name));
                        operandBefore = true;
                    }
                    continue;
                }
                string text = ch.ToString();
                if (ch == '(' || ch == '{')
                {
                    Push(CreateBracket(ref text), -1, false);
                    operandBefore = false;
                }
                else if (ch == ')' || ch == '}' || ch == GlobalParams.ArgumentsSeparator)
                {
                    while (stack.Count > 0 && priorities.Peek() >= 0)
                        Pop();
                    if (ch == GlobalParams.ArgumentsSeparator)
                    {
                        if (stk.Count > 0) stk.Push(stk.Pop() + 1);
                        operandBefore = false;
                    }
                    else if (stack.Count > 0)
                    {
                        bool ofFunction = functionBrackets.Peek();
                        T bracket = stack.Peek();
                        Pop();
                        if (stack.Count > 0)
                            PushFromStack(bracket, stack.Peek());
                        // A function takes its arguments as soon as its bracket closes.
                        if (ofFunction && stack.Count > 0)
                            Pop();
                        operandBefore = true;
                    }
                }
                else if (ch == torronex.Operator.Factorial[0])
                {
                    // The factorial follows its operand, which is already in result.
                    PushFromStack(CreateOperator(ref text, 1));
                    operandBefore = true;
                }
                else if (!char.IsWhiteSpace(ch))
                {
                    int priority = MathMethods.Priority(text);
                    // An operator is unary when no operand stands before it.
                    if (operandBefore)
                        while (stack.Count > 0 && priorities.Peek() >= priority)
                            Pop();
                    Push(CreateOperator(ref text, operandBefore ? 2 : 1), priority, false);
                    operandBefore = false;
                }
                i++;
            }
            while (stack.Count > 0)
                Pop();
            // A well-formed expression leaves exactly one item.
            return result.Pop();
        }
    }
}
