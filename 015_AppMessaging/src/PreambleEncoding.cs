/*
 * Lets writers that emit Encoding.GetPreamble() output, such as StreamWriter, use an encoding with
 * or without its byte order mark, while byte and char conversion stay exactly those of the wrapped
 * encoding.
 */
namespace App.Messaging
{
    #region
    /// <summary>
    /// Wraps an encoding and passes every conversion through to it; only the preamble is controlled
    /// here. It returns the inner preamble when emitPreamble is set, and ByteConstants.Empty otherwise.
    /// </summary>
    sealed class PreambleEncoding : System.Text.Encoding
    {
        public PreambleEncoding(System.Text.Encoding inner, bool emitPreamble)
        {
            this.inner = inner;
            this.emitPreamble = emitPreamble;
        }

        /// <summary>
        /// Defaults to writing no preamble.
        /// </summary>
        internal PreambleEncoding(System.Text.Encoding inner) : this(inner, false)
        {
        }
        #region Declarations

        /// <summary>
        /// Only the conversion and size members are forwarded to this encoding. Name and code page
        /// members are not overridden here.
        /// </summary>
        private System.Text.Encoding inner;
        private bool emitPreamble;

        #endregion
        #region Methods
        public override byte[] GetPreamble()
        {
            if (emitPreamble)
            {
                return inner.GetPreamble();
            }

            return ByteConstants.Empty;
        }

        public override int GetByteCount(char[] chars, int index, int count)
        {
            return inner.GetByteCount(chars, index, count);
        }

        public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
        {
            return inner.GetBytes(chars, charIndex, charCount, bytes, byteIndex);
        }

        public override int GetCharCount(byte[] bytes, int index, int count)
        {
            return inner.GetCharCount(bytes, index, count);
        }

        public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
        {
            return inner.GetChars(bytes, byteIndex, byteCount, chars, charIndex);
        }

        /// <summary>
        /// Forwarded so that buffer sizes computed by callers match what the inner GetBytes and
        /// GetChars can produce.
        /// </summary>
        public override int GetMaxByteCount(int charCount)
        {
            return inner.GetMaxByteCount(charCount);
        }

        public override int GetMaxCharCount(int byteCount)
        {
            return inner.GetMaxCharCount(byteCount);
        }
        #endregion
    }
    #endregion
}
