/*
 * Turns expression text, or a term array whose children precede their parent, into an MItem tree,
 * and an MItem back into text. For text, MItemConversion supplies the node factories and stack
 * hooks used by the Conversion base class that bt drives. For term arrays, ToMItem builds the tree
 * bottom-up on a single stack.
 */
namespace TalviMex.Math.Symbolic
{
    using System.Collections;
    using TalviMex.Manager;

    /// <summary>
    /// Provides methods for converting text into symbolic terms.
    /// </summary>
    public class Converter
    {
        public Converter() { }

        /// <summary>
        /// Converts a string to a symbolic term.
        /// </summary>
        /// <param name="value">The input string.</param>
        /// <returns>The symbolic term.</returns>
        public static MItem ToMItem(string value) => new MItemConversion().bt(value);

        /// <summary>
        /// Converts a regular term array to a symbolic term.
        /// </summary>
        /// <param name="value">The regular term array.</param>
        /// <returns>The symbolic term.</returns>
        public static MItem ToMItem(Term[] value)
        {
            // Holds finished subtrees. Each term pops ChildCount of them and pushes one node, so
            // for a, b, + the stack gets a, then b, then + with items {a, b}.
            Stack result = new Stack();
            for (int i = 0; i < value.Length; i++)
            {
                MItem[] temp = new MItem[value[i].ChildCount];
                // Popping into the last slot first keeps the operands in left-to-right order.
                for (int j = temp.Length - 1; j >= 0; j--)
                    temp[j] = (MItem)result.Pop();
                switch (value[i].Type)
                {
                    case TermType.Operand:
                        result.Push(new MItem(MathMethods.SetSystemSeparator(value[i].Text))); break;
                    case TermType.Operator:
                        result.Push(MItem.Create(temp, value[i].Text, TermType.Operator, TermOrigin.Predefined, false, false)); break;
                    case TermType.Function:
                        result.Push(MItem.Create(temp, value[i].Text, TermType.Function, TermOrigin.UserDefined, false, false)); break;
                    case TermType.Bracket:
                        // A bracket is replaced by its only child; a term of any type not listed
                        // pops its children and pushes nothing.
                        result.Push(temp[0]); break; // the bracket are redundant
                }
            }
            // The item left on top is the root of the tree.
            return (MItem)result.Pop();
        }

        /// <summary>
        /// Converts a symbolic term to a string.
        /// </summary>
        /// <param name="value">The symbolic term.</param>
        /// <returns>The string.</returns>
        public static string ToString(MItem value) => value.ToString();

        sealed class MItemConversion : Conversion<MItem>
        {
            protected override MItem CreateOperand(ref string value) => new MItem(value);

            /// <summary>
            /// The operator starts with empty slots, one per operand; PushFromStack fills them
            /// later.
            /// </summary>
            protected override MItem CreateOperator(ref string value, int items) => new MItem(new MItem[items], value, TermType.Operator, TermOrigin.Predefined, false, false);

            protected override MItem CreateFunction(ref string value) => new MItem(new MItem[1], value, TermType.Function, TermOrigin.UserDefined, false, false);

            protected override MItem CreateBracket(ref string value) => new MItem(new MItem[1], value, TermType.Bracket, TermOrigin.Predefined, false, false);

            protected override void PushFromStack(MItem value)
            {
                switch (value.Type)
                {
                    // Pops one operand per slot, last slot first, and pushes a rebuilt node; other
                    // types leave the stack unchanged.
                    case TermType.Function: case TermType.Operator:
                        MItem[] operands = new MItem[value.Items.Length];
                        for (int i = operands.Length - 1; i >= 0; i--)
                            operands[i] = result.Pop();
                        result.Push(MItem.Create(operands, value.Text, value.Type, value.Origin, false, false));
                        break;
                }
            }

            protected override int PushFromStack(MItem subValue, MItem value)
            {
                // When a bracket closes onto a function, the function's slots grow with empty
                // entries up to the count popped from stk.
                if (subValue.Type == TermType.Bracket && value.Type == TermType.Function)
                    value.Items = MItem.ItemsAddRange(value.Items, new MItem[stk.Pop() - value.Items.Length]);

                return MathMethods.Priority(value.Text);
            }
        }
    }
}
