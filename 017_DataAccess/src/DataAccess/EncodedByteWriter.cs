/*
 * Converts text to bytes with a System.Text.Encoder, one fixed-size byte buffer at a time, and
 * hands each filled chunk to an IEncodedSink; the encoder keeps partial-character state between
 * calls until it is reset. A separate public class holds a key, value and operator for a URL
 * parameter, with a helper that parses an integer from a string.
 */
namespace DataAccess {
    internal sealed class EncodedByteWriter {
        private IEncodedSink sink;
        private System.Text.Encoder encoder;
        private char[] charBuffer;
        private byte[] byteBuffer;
        public EncodedByteWriter(string charset, IEncodedSink sink) : this (4096, charset, sink) {
        }
        public EncodedByteWriter(int bufferSize, string charset, IEncodedSink sink) : this(bufferSize, GetEncoding(charset), sink) {
        }
        public EncodedByteWriter(int bufferSize, System.Text.Encoding encoding, IEncodedSink sink) {
            byteBuffer = new byte[bufferSize];
            this.encoder = encoding.GetEncoder();
            this.sink = sink;
            charBuffer = new char[256];
        }
        public void Write(string text) {
            Encode(text.ToCharArray(), 0, text.Length);
        }
        /// <summary>
        /// Convert is called with flush false, so a character split across calls stays pending in
        /// the encoder instead of being dropped. For example, 10,000 ASCII chars in UTF-8 with a
        /// 4096-byte buffer take three passes of 4096, 4096 and 1808 bytes.
        /// </summary>
        public void Encode(char[] chars, int index, int count) {
            bool completed = false;
            while (!completed) {
                int charsUsed = 0;
                int bytesUsed = 0;
                encoder.Convert(chars, index, count, byteBuffer, 0, byteBuffer.Length, false, out charsUsed, out bytesUsed, out completed);
                index += charsUsed;
                count -= charsUsed;
                // byteBuffer is refilled on the next pass, so the sink must use or copy the bytes
                // during the call.
                WriteBytes(bytesUsed);
            }
        }
        /// <summary>
        /// Drops any pending partial character, so call it before reusing the writer for unrelated
        /// text.
        /// </summary>
        public void ResetEncoder() {
            encoder.Reset();
        }
        public void Reset() {
            ResetEncoder();
        }
        private void WriteBytes(int count) {
            // With a null sink the bytes are silently dropped, and empty passes are not forwarded.
            if (sink != null && count > 0) {
                sink.FireEncodedBytes(byteBuffer, 0, count);
            }
        }
        private static System.Text.Encoding GetEncoding(string charset) {
            // Encoding.GetEncoding throws if the resolved name is not a known encoding.
            return System.Text.Encoding.GetEncoding(MelmeTro.core.Utilities.GetCharsetFromAlias(charset));
        }
        static EncodedByteWriter() {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
namespace MelmeTro.core {
    public class UrlParams {
        public string Key;
        public string Value;
        public string OriginalColumnName;
        public string Op;
        public bool IsDictionary;
        /// <summary>
        /// Fields not set by a constructor stay null, or false for IsDictionary.
        /// </summary>
        public UrlParams(string Key, string Value) {
            this.Key = Key;
            this.Value = Value;
        }
        public UrlParams(string Key, string Value, string Op) {
            this.Key = Key;
            this.Value = Value;
            this.Op = Op;
        }
        public UrlParams(string Key, string Value, string OriginalColumnName, string Op) {
            this.Key = Key;
            this.Value = Value;
            this.OriginalColumnName = OriginalColumnName;
            this.Op = Op;
        }
        public UrlParams(string key, string value, string op, bool isDictionary) {
            Key = key;
            Value = value;
            Op = op;
            IsDictionary = isDictionary;
        }
        static UrlParams() {
            DataAccess.QueryNormalizer2.RegisterResourceResolver();
        }
        internal static bool TryParseNumber<T0, T1>(T1 value, System.Globalization.NumberStyles styles, T0 provider, ref int result, char e, char f) where T0 : System.IFormatProvider where T1 : class {
            // value must be a string or null; null makes TryParse return false, and any other type
            // throws InvalidCastException.
            return int.TryParse((string)(object)value, styles, provider, out result);
        }
        internal sealed class ExpressionHolder {
            internal EvdeFen.Sql.SqlValueExpression Expression;
            internal ExpressionHolder() {
            }
        }
    }
}
