/*
 * Wraps another Encoding and forwards every conversion to it, changing only the preamble.
 * GetPreamble returns the inner encoding's preamble when emitPreamble is set and EmptyArrays.Bytes
 * otherwise. Writers such as StreamWriter write the preamble bytes at the start of a stream, so
 * this switch decides whether a byte order mark is written.
 */
using System.Text;

namespace App.Messaging
{
    internal sealed class PreambleControlledEncoding : Encoding
    {
        private Encoding inner;
        /// <summary>
        /// Fixed at construction and read only by GetPreamble.
        /// </summary>
        private bool emitPreamble;

        public PreambleControlledEncoding(Encoding encoding, bool withPreamble) {
            inner = encoding;
            emitPreamble = withPreamble;
        }

        /// <summary>
        /// Without the flag the wrapper emits no inner preamble.
        /// </summary>
        internal PreambleControlledEncoding(Encoding encoding) : this(encoding, false) {}

        public override byte[] GetPreamble() {
            return emitPreamble ? inner.GetPreamble() : EmptyArrays.Bytes;
        }

        public override int GetByteCount(char[] chars, int index, int count) {
            return inner.GetByteCount(chars, index, count);
        }

        public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex) {
            return inner.GetBytes(chars, charIndex, charCount, bytes, byteIndex);
        }

        public override int GetCharCount(byte[] bytes, int index, int count) {
            return inner.GetCharCount(bytes, index, count);
        }

        public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex) {
            return inner.GetChars(bytes, byteIndex, byteCount, chars, charIndex);
        }

        public override int GetMaxByteCount(int charCount) {
            return inner.GetMaxByteCount(charCount);
        }

        public override int GetMaxCharCount(int byteCount) {
            return inner.GetMaxCharCount(byteCount);
        }
    }
}
