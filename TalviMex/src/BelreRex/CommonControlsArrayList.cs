/*
 * A collection of canvas controls that can be put in reading order, by Location.Y and then
 * Location.X, with an in-place recursive quicksort over the base collection's items and count.
 * IndexOf matches by reference and scans from the end. GetHash concatenates each control's hash
 * code from last to first.
 */
namespace BelreRex
{
    public class CommonControlsArrayList : torronex.Collection<CommonControl>
    {
        public CommonControlsArrayList()
        {
        }

        /// <summary>
        /// Lomuto partition with the last element as pivot. Controls strictly before it move to the
        /// front, and the pivot lands at i+1, which is returned. Example: (5,10),(0,20) and pivot
        /// (3,10) both stay behind, so the pivot goes to index 0.
        /// </summary>
        private int partition(int p, int r)
        {
            int x, y, i, j;
            CommonControl temp;

            x = items[r].Location.X;
            y = items[r].Location.Y;

            i = p - 1;

            for (j = p; j < r; j++)
            {
                if (items[j].Location.Y < y ||
                    items[j].Location.Y == y &&
                    items[j].Location.X < x)
                {
                    i++;
                    temp = items[i];
                    items[i] = items[j];
                    items[j] = temp;
                }
            }

            temp = items[r];
            items[r] = items[i + 1];
            items[i + 1] = temp;

            return i + 1;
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

        /// <summary>
        /// With count 0 the range is (0,-1) and nothing happens. Controls at equal locations keep
        /// no guaranteed order.
        /// </summary>
        public void Sort()
        {
            if (items != null)
            {
                quicksort(0, count - 1);
            }
        }

        /// <summary>
        /// find in backorder
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int IndexOf(CommonControl value)
        {
            for (int i = count - 1; i >= 0; i--)
            {
                // Casting to object compares references and bypasses any equality overloads. A
                // control held twice returns its last index.
                if ((object)items[i] == (object)value)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// gets a hashcode of all texts HASHCODE in REVERSE ORDER!
        /// </summary>
        /// <returns></returns>
        public string GetHash()
        {
            string str = "";
            for (int i = count - 1; i >= 0; i--)
            {
                // Codes are joined with no separator.
                str += items[i].GetHashCode().ToString();
            }
            return str;
        }
    }
}
