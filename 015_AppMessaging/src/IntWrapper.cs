/*
 * Holds one int, set directly or parsed from text.
 */
using System;

namespace App.Messaging
{
    internal sealed class IntWrapper
    {
        internal int value;
        public IntWrapper(int number)
        {
            this.value = number;
        }
        public IntWrapper(string text)
        {
            this.value = ParseInt(text);
        }
        public int GetValue()
        {
            return this.value;
        }
        /// <summary>
        /// Int32.Parse uses the current culture and throws on null, malformed or out-of-range text.
        /// </summary>
        public static int ParseInt(string text)
        {
            return Int32.Parse(text);
        }
    }
}
