using System.Collections.Generic;

namespace UtilityClassLibrary
{
    /// <summary>
    /// An inclusive range [lower, upper], compared with Comparer&lt;T&gt;.Default.
    /// </summary>
    public class Limits<T>
    {
        private T lower;
        private T upper;

        public Limits(T lower, T upper)
        {
            this.lower = lower;
            this.upper = upper;
        }

        /// <summary>
        /// Returns 0 when lower &lt;= value &lt;= upper, -1 when below and +1 when above.
        /// </summary>
        public int IsWithinRange(T value)
        {
            Comparer<T> comparer = Comparer<T>.Default;
            if (comparer.Compare(value, lower) < 0)
            {
                return -1;
            }
            if (comparer.Compare(value, upper) > 0)
            {
                return 1;
            }
            return 0;
        }
    }
}
