/*
 * Compares two JavaArrayList values by size and element membership, and formats a decimal with a
 * format string passed as a generic object.
 */
namespace DataAccess
{
    using MelmeTro.core.j2cs;
    using System;

    internal sealed class ListComparer
    {
        /// <summary>
        /// Runs once, before the first use of either method, so the resolver registration comes
        /// before any comparison or formatting.
        /// </summary>
        static ListComparer()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public static bool SequenceEquals<T>(JavaArrayList<T> first, JavaArrayList<T> second)
        {
            if (first == null)
            {
                return second == null;
            }
            if (second == null)
            {
                return false;
            }
            if (first.Size() != second.Size())
            {
                return false;
            }
            // Each element of first only needs a match somewhere in second, so with equal sizes
            // [a, a, b] against [a, b, b] returns true.
            for (int index = 0; index < first.Size(); index++)
            {
                bool found = false;
                T item = first.Get(index);
                for (int other = 0; other < second.Size(); other++)
                {
                    T candidate = second.Get(other);
                    if (item.Equals((object)candidate))
                    {
                        found = true;
                    }
                }
                if (!found)
                {
                    return false;
                }
            }
            return true;
        }

        internal static string FormatValue<T0>(ref decimal value, T0 format, short seed, char marker) where T0 : class
        {
            // The format argument must be a string or null, and null gives the general decimal
            // format.
            IComparable result = value.ToString((string)(object)format);
            return (object)result as string;
        }
    }
}
