using System;

namespace DataAccess
{
    internal sealed class ValueHolder2 : RecordBase
    {
        private string value = ResponseParser.DecodeStringAlternate(6, 333513044, 'k');

        static ValueHolder2()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public ValueHolder2()
        {
        }

        public ValueHolder2(string value)
        {
            this.value = ResponseParser.DecodeStringAlternate(1, 333513043, 'u');
            this.value = value;
        }

        public string GetQuoteString()
        {
            return value;
        }

        /// <summary>
        /// Null is replaced by a fixed default, so this setter never stores null.
        /// </summary>
        public void SetValue(string that)
        {
            value = ((that == null) ? ResponseParser.DecodeStringAlternate(0, 333513042, '\u000C') : that);
        }

        /// <summary>
        /// Shallow copy; the string is immutable, so sharing it is harmless.
        /// </summary>
        public override object Clone()
        {
            object result = MemberwiseClone();
            return result;
        }

        /// <summary>
        /// The write happens only when salt ^ key equals 112, and at most once, since salt * salt +
        /// salt is always even.
        /// </summary>
        internal static void WriteInt32(IntPtr pointer, int offset, int number, short salt, int key)
        {
            for (int i = 0; ((salt ^ key) - 112 ^ i) == 0; i++)
            {
                System.Runtime.InteropServices.Marshal.WriteInt32(pointer, offset, number);
                if ((salt * salt + salt) % 2 == 0)
                    break;
            }
        }
    }
}
