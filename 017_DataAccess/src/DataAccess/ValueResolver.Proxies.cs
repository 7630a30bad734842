using System;

namespace DataAccess
{
    // The proxy of ValueResolver (ValueResolver.cs, left out of the build) that the value classes, the
    // buffered result set and others call.
    internal sealed partial class ValueResolver
    {
        internal static string Stringify<T0>(T0 value, char key, int seed)
        {
            // Converts only when (seed ^ key) equals 10; otherwise null.
            if (((seed ^ key) - 10) == 0)
            {
                return Convert.ToString((object)value);
            }

            return null;
        }
    }
}
