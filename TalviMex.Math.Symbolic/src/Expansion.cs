namespace TalviMex.Math.Symbolic
{
    public sealed class Expansion
    {
        public Expansion() { }

        /// <summary>
        /// Flattens a nested operator of the same kind into its parent, pushing the child's
        /// Negative and Inverse flags onto the lifted items.
        /// </summary>
        static MItem Cicle(MItem value)
        {
            if (value.Type != Manager.TermType.Operator) return value;

            // if its an addition and some item is an addition...
            if (value.Text == TextResources.ai(801196942) || value.Text == TextResources.ai(801197044))
                for (int i1 = 0; i1 < value.Items.Length; i1++)
                    if (value[i1].Type == value.Type && value[i1].Text == value.Text &&
                        (value.Text != TextResources.ai(801196942) || !value[i1].Inverse))
                    {
                        // ...replace it with its items (DISTRIBUTION PROPERTY)
                        for (int i2 = 0, ci2 = value[i1].Items.Length; i2 < ci2; i2++)
                        {
                            // The lifted item is inserted before the child, which moves the child
                            // one place right; i1++ keeps pointing at it.
                            value.Items = MItem.ItemsInsertInto(value.Items, i1, value[i1][i2]);
                            int i3 = i1++;
                            // For a product only the first lifted factor takes the child's sign,
                            // since one sign flip is enough for the whole product.
                            if (value.Text == TextResources.ai(801196942) || i2 == 0)
                                value[i3].Negative = value[i1].Negative ? !value[i3].Negative : value[i3].Negative;
                            value[i3].Inverse = value[i1].Inverse ? !value[i3].Inverse : value[i3].Inverse;
                        }
                        // Removes the now-empty child; i1-- makes the loop look again at the first
                        // lifted item, which may itself need flattening.
                        value.Items = MItem.ItemsRemoveAt(value.Items, i1--);
                    }
            return value;
        }

        static MItem Standardize(MItem value)
        {
            if (value.Type != Manager.TermType.Operator) return value;

            // turn substractions into additions (removal of the sign)
            if (value.Text == TextResources.ai(801196950))
            {
                value.Text = TextResources.ai(801197044);
                // a-b becomes a+(b with Inverse toggled); Inverse on an item of this operator
                // marks a subtracted term.
                value[1].Inverse = !value[1].Inverse;
            }
            // remove minus (-) variable without bracket (-arguments)
            else if (value.Text == TextResources.ai(801196433))
            {
                if (value.Items.Length == 1)
                {
                    // Unary minus is dropped and its operand keeps the sign as the Negative flag.
                    value = value[0];
                    value.Negative = !value.Negative;
                }
                else if (value.Items.Length == 2)
                {
                    value.Text = TextResources.ai(801196942);
                    value[1].Negative = !value[1].Negative;
                }
            }
            return value;
        }

        /// <summary>
        /// Children go first so Cicle sees already standardized and flattened subterms.
        /// </summary>
        static MItem ExpandSimplify(MItem value)
        {
            for (int i = value.Items.Length - 1; i >= 0; i--)
                value[i] = ExpandSimplify(value[i]);
            // turn substractions into additions and negative variables into removal (inverse addition)
            value = Standardize(value);
            // avoid unnecessary nested operators
            value = Cicle(value);
            return value;
        }

        /// <summary>
        /// Transform a symbolic term so additions and substractions are represented as elements inside an addition arguments
        /// </summary>
        public static MItem Prepare(ref MItem value) => ExpandSimplify(value);

        /// <summary>
        /// A plain sum contributes its items as separate factors to cross-multiply; its Negative
        /// flag is moved onto every item, which changes the shared item array in place.
        /// </summary>
        static void SingleMultiply(MItem value, out MItem[] result)
        {
            // avoid multiplication with only one item in substractions and divisions
            if (value.Type == Manager.TermType.Operator && value.Text == TextResources.ai(801196942) && !value.Inverse)
            {
                result = value.Items;
                if (value.Negative)
                    for (int i = 0; i < result.Length; i++)
                        result[i].Negative = !result[i].Negative;
            }
            else
                result = new MItem[] { value };
        }

        // turnes multiplication expression ino addition expression elements
        static MItem Multiply(MItem value)
        {
            if (value.Text == TextResources.ai(801197044)) // elements outside the bracket
            {
                SingleMultiply(value[0], out MItem[] result1);
                for (int i1 = 1, ci1 = value.Items.Length; i1 < ci1; i1++)// elements outside the bracket
                {
                    SingleMultiply(value[i1], out MItem[] result2);
                    int i2;
                    // Each pass forms the Cartesian product, e.g. (a+b)(c+d+e) gives 2*3=6
                    // products; w counts down so products keep their input order.
                    int w = result1.Length * result2.Length;
                    var result3 = new MItem[w]; 
                    for (int i3 = result1.Length - 1; i3 >= 0; i3--)
                        for (i2 = result2.Length - 1; i2 >= 0; i2--)
                        {
                            w--;
                            result3[w] = new MItem(new MItem[] { }, TextResources.ai(801197044), Manager.TermType.Operator, Manager.TermOrigin.Predefined, false, false);
                            // expand bracket with multiplication; each product takes its own copies,
                            // since Cicle changes the flags of the factors it lifts
                            result3[w].Items = new MItem[] { MItem.Create(result1[i3]), MItem.Create(result2[i2]) };
                            // remove nested multiplications
                            result3[w] = Cicle(result3[w]);
                            result3[w] = ItemHelper.ShortenProduct(result3[w]);
                        }
                    result1 = result3;
                }
                // if it has more multiplication elements, transform in addition elements
                if (result1.Length > 1)
                {
                    // Several products make a sum that takes the original product's sign and
                    // inversion flags.
                    value = new MItem(new MItem[] { }, TextResources.ai(801196942), Manager.TermType.Operator, Manager.TermOrigin.Predefined, value.Negative, value.Inverse);
                    value.Items = result1;
                }
                else
                {
                    // A single product absorbs the outer flags by toggling them directly.
                    if (value.Negative) result1[0].Negative = !result1[0].Negative;
                    if (value.Inverse) result1[0].Inverse = !result1[0].Inverse;
                    value = result1[0];
                }
            }
            return value;
        }

        /// <summary>
        /// Children are expanded first, so a product sees factors that are already sums of
        /// products.
        /// </summary>
        static MItem Expand(MItem value)
        {
            // analize each element
            for (int i = value.Items.Length - 1; i >= 0; i--)
                value[i] = Expand(value[i]);
            // turn multiplications inside a bracket into addition arguments
            value = Multiply(value);
            return value;
        }

        /// <summary>
        /// Transform addition and substraction elements with multiplication term into multiplication elements with addition and substraction terms
        /// </summary>
        public static MItem Expand(ref MItem value) => Expand(value);
    }
}
