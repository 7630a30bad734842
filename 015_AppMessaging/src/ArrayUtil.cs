using System;

namespace App.Messaging
{
    /// <summary>
    /// Array copies and the current time in milliseconds since 1970 (UTC).
    /// </summary>
    internal static class ArrayUtil
    {
        public static void Copy(Array source, int sourceIndex, Array target, int targetIndex, int length)
        {
            Array.Copy(source, sourceIndex, target, targetIndex, length);
        }

        public static long CurrentTimeMillis()
        {
            return Clock.CurrentTimeMillis();
        }

        public static long Now()
        {
            return Clock.CurrentTimeMillis();
        }

        public static long y()
        {
            return Clock.CurrentTimeMillis();
        }
    }
}
