using System.Collections.Generic;

namespace TalviMex.Manager
{
    /// <summary>
    /// Operations on an expression held as postfix terms: each function or operator follows the
    /// ChildCount arguments it takes, so the subtree of the term at index i ends at i.
    /// </summary>
    public static class Expression
    {
        /// <summary>
        /// Returns the index of the first term equal (text, type and arity) to any of the given
        /// terms, or -1 when none is there.
        /// </summary>
        public static int IndexOf(Term[] value, Term[] search)
        {
            int which = -1;
            return IndexOf(value, search, ref which);
        }

        /// <summary>
        /// Same as IndexOf(value, search); which receives the index in search of the term found.
        /// </summary>
        public static int IndexOf(Term[] value, Term[] search, ref int which)
        {
            for (int i = 0; i < value.Length; i++)
            {
                for (int j = 0; j < search.Length; j++)
                {
                    if (value[i] == search[j])
                    {
                        which = j;
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Splits the terms before index into the ChildCount arguments of value[index], first
        /// argument first; each argument is a copy of its subtree.
        /// </summary>
        public static Term[][] Localizer(Term[] value, int index)
        {
            int count = 0;
            return Localizer(value, index, ref count, 0);
        }

        /// <summary>
        /// Same as Localizer(value, index), but returns the arguments from the one numbered from
        /// on; count receives the number of terms in all the arguments of value[index].
        /// </summary>
        public static Term[][] Localizer(Term[] value, int index, ref int count, int from)
        {
            Term[][] args = Split(value, index, out count);
            if (from <= 0)
                return args;
            Term[][] result = new Term[args.Length - from][];
            System.Array.Copy(args, from, result, 0, result.Length);
            return result;
        }

        /// <summary>
        /// Splits the terms before index into the ChildCount arguments of value[index], first
        /// argument first.
        /// </summary>
        public static Term[][] Split(Term[] value, int index)
        {
            int count;
            return Split(value, index, out count);
        }

        /// <summary>
        /// Same as Split(value, index); count receives the number of terms in all the arguments,
        /// so the subtree of value[index] runs from index - count to index.
        /// </summary>
        public static Term[][] Split(Term[] value, int index, out int count)
        {
            count = 0;
            int open = value[index].ChildCount;
            Term[][] result = new Term[open][];
            int arg = open - 1;
            int end = index - 1;
            // Walking left, each term adds ChildCount - 1 to the number of arguments still open:
            // an operand closes one, a binary operator opens one more. Whenever the number drops,
            // the terms from here to end form one whole argument.
            for (int j = index - 1; j >= 0 && arg >= 0; j--)
            {
                open += value[j].ChildCount - 1;
                if (open == arg)
                {
                    result[arg] = new Term[end - j + 1];
                    for (int k = j; k <= end; k++)
                        result[arg][k - j] = new Term(value[k]);
                    count += end - j + 1;
                    arg--;
                    end = j - 1;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a copy of value in which the term at index is replaced by insert.
        /// </summary>
        public static Term[] Merge(Term[] value, Term[] insert, int index)
        {
            return Merge(value, insert, index, 0);
        }

        /// <summary>
        /// Returns a copy of value in which the terms from index - count to index (the subtree of
        /// value[index] when count comes from Split) are replaced by insert.
        /// </summary>
        public static Term[] Merge(Term[] value, Term[] insert, int index, int count)
        {
            int start = index - count;
            Term[] result = new Term[value.Length - count - 1 + insert.Length];
            System.Array.Copy(value, 0, result, 0, start);
            System.Array.Copy(insert, 0, result, start, insert.Length);
            System.Array.Copy(value, index + 1, result, start + insert.Length, value.Length - index - 1);
            return result;
        }

        /// <summary>
        /// Checks the left side of a definition: a variable, a function of variables (a variable
        /// may stand for a function of variables), or an element of a matrix. argsDef receives the
        /// arguments of the last term and argsTerm the variables the definition has (none for a
        /// variable or an element). Returns the index of the first argument that is not a
        /// variable, or is one already named before it, or -1 when all are right.
        /// </summary>
        public static int CheckDefinition(Term[] left, out Term[][] argsDef, out Term[] argsTerm)
        {
            Term head = left[left.Length - 1];
            argsDef = Split(left, left.Length - 1);
            if (head.Type == TermType.Function && head.Text == torronex.Function.El)
            {
                argsTerm = new Term[0];
                return -1;
            }
            int result = -1;
            argsTerm = new Term[argsDef.Length];
            List<string> names = new List<string>();
            for (int i = 0; i < argsDef.Length; i++)
            {
                Term[] arg = argsDef[i];
                Term last = arg[arg.Length - 1];
                argsTerm[i] = new Term(last);
                bool valid = IsName(last) && arg.Length == last.ChildCount + 1 && !names.Contains(last.Text);
                for (int j = 0; j < arg.Length - 1 && valid; j++)
                    valid = arg[j].Type == TermType.Operand && IsName(arg[j]);
                if (!valid && result == -1)
                    result = i;
                names.Add(last.Text);
            }
            return result;
        }

        private static bool IsName(Term value)
        {
            return (value.Type == TermType.Operand || value.Type == TermType.Function) && value.Text.Length > 0
                && !char.IsDigit(value.Text[0]) && value.Text[0] != GlobalParams.DecimalSymbol && value.Text != Symbols.EmptyOperand;
        }
    }
}
