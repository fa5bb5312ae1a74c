/*
 * Orders the held controls by screen position, top row first and then left to right within a row,
 * using an in-place quicksort over the inherited items array and count. It also finds a control by
 * reference and builds a string from every element's hash code.
 */
using TalviMex.Manager;
using torronex;

namespace TalviMex.Control
{
    public class CommonControlsArrayList : Collection<CommonControl>
    {
        public CommonControlsArrayList()
        {
        }

        #region private methods
        /// <summary>
        /// Uses the last element as pivot. For Y values 5, 1, 3, the 1 moves to index 0, the pivot
        /// swaps into index 1, and 1 is returned.
        /// </summary>
        private int partition(int p, int r)
        {
            int i, j, l;
            CommonControl temp;

            i = items[r].Location.X;
            j = items[r].Location.Y;
            l = p - 1;

            for (int k = p; k < r; k++)
            {
                if ((items[k].Location.Y < j) || ((items[k].Location.Y == j) && (items[k].Location.X < i)))
                {                    
                    l++;
                    temp = items[l];
                    items[l] = items[k];
                    items[k] = temp;
                }
            }

            temp = items[r];
            items[r] = items[l+1];
            items[l+1] = temp;

            return l + 1;
        }

        private void quicksort(int p, int r)
        {
            if (p < r)
            {
                int q = partition(p, r);
                quicksort(p, q - 1);
                quicksort(q + 1, r);
            }
        }
        #endregion

        #region methods

        public void Sort()
        {
            if (items != null)
            {
                // An empty list passes r = -1, so the p < r guard stops at once.
                quicksort(0, count - 1);
            }
        }

        public int IndexOf(CommonControl value)
        {
            // Scanning from the end returns the last index of a duplicated control.
            for (int i = count-1; i>=0; i--)
            {
                // Casting to object forces a reference comparison, which bypasses any overloaded
                // == operator.
                if ((object)items[i] == (object)value) return i;
            }
            return -1;
        }

        public string GetHash()
        {
            string result = "";
            for (int i = count - 1; i >= 0; i--)
            {
                // The hash codes are joined with no separator, in order from the last element to
                // the first.
                result = result + items[i].GetHashCode().ToString();
            }
            return result;
        }
        #endregion
    }
}
