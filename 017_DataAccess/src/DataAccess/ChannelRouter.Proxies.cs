using System;

namespace DataAccess
{
    partial class ChannelRouter
    {
        /// <summary>
        /// Returns the current UTC time only when b XOR a equals 76, otherwise default(DateTime).
        /// Example: a = 0, b = 'L' (76) gives 76.
        /// </summary>
        internal static DateTime GetUtcStamp(short a, char b)
        {
            if ((b ^ a) == 76)
                return DateTime.UtcNow;
            return default(DateTime);
        }
    }
}
