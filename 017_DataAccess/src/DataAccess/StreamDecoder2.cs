/*
 * Decodes byte chunks into characters with a stateful System.Text.Decoder and forwards each batch
 * of decoded characters to an IDecodedSink. Callers feed data through Write in any number of
 * pieces, and multi-byte sequences split across calls are carried over by the decoder between
 * calls. Decoded characters pass through one reused char array, and for one particular charset any
 * U+FFFD is rewritten to the first substitution character before delivery.
 */
using System;
using System.Text;
using MelmeTro.core;
namespace DataAccess
{
	/// <summary>
	/// Decodes arbitrary byte sequences into character streams.
	/// </summary>
	internal sealed class StreamDecoder2
	{
		private IDecodedSink listener;
		private System.Text.Decoder decoder;
		/// <summary>
		/// Holds the reused output char array, leftover input bytes between Write calls, and the
		/// delimiter character used in place of U+FFFD.
		/// </summary>
		private FileExportOperation.ParseBuffer buffers;
		public StreamDecoder2(System.String inputCharset, IDecodedSink listener) : this(4096, inputCharset, null, listener)
		{
		}
		/// <summary>
		/// Constructs a stateful decoder.
		/// </summary>
		public StreamDecoder2(int bufferSize, System.String inputCharset, System.String substitution, IDecodedSink listener)
		{
			this.listener = listener;
			// With no substitution, invalid input makes Write throw DecoderFallbackException;
			// otherwise each invalid sequence becomes the substitution string.
			if (object.ReferenceEquals(substitution, null))
			{
				this.decoder = System.Text.Encoding.GetEncoding(MelmeTro.core.Utilities.GetCharsetFromAlias(inputCharset), new System.Text.EncoderExceptionFallback(), new System.Text.DecoderExceptionFallback()).GetDecoder();
			}
			else
			{
				this.decoder = System.Text.Encoding.GetEncoding(MelmeTro.core.Utilities.GetCharsetFromAlias(inputCharset), new System.Text.EncoderExceptionFallback(), new System.Text.DecoderReplacementFallback(substitution)).GetDecoder();
			}
			this.buffers.Chars = new char[bufferSize];
			// Delimiter stays '\0' unless both conditions hold; an empty substitution would throw
			// here.
			if (MelmeTro.core.Utilities.EqualIgnoreCaseInvariant(inputCharset, ResponseParser.DecodeStringFromTable(3, 851957643, 'C')) && !object.ReferenceEquals(substitution, null))
			{
				this.buffers.Delimiter = substitution[0];
			}
		}
		/// <summary>
		/// Decodes bytes, converting them to characters and sending the decoded 
		/// results to the listener.
		/// </summary>
		public void Write(byte[] bytes, int offset, int length)
		{
			if (this.buffers.Bytes != null)
			{
				this.DecodePendingBytes();
			}
			var lengthIn = length;
			var completed = false;
			// Each Convert produces at most Chars.Length characters, so large input loops: 10000
			// ASCII bytes with a 4096 buffer deliver 4096, 4096, then 1808.
			while (!completed)
			{
				int bytesUsed, charsUsed;
				this.decoder.Convert(bytes, offset, lengthIn, this.buffers.Chars, 0, this.buffers.Chars.Length, false, out bytesUsed, out charsUsed, out completed);
				offset += bytesUsed;
				lengthIn -= bytesUsed;
				this.DeliverCharacters(charsUsed);
			}
			// Bytes that Convert left unconsumed are kept and decoded first on the next Write.
			if (lengthIn > 0)
			{
				this.buffers.Bytes = new byte[lengthIn];
				System.Array.Copy(bytes, offset, this.buffers.Bytes, 0, lengthIn);
			}
			else
			{
				this.buffers.Bytes = null;
			}
		}
		private bool IsSubstitutionInUse()
		{
			return this.buffers.Delimiter != '\0';
		}
		private void DecodePendingBytes()
		{
			int bytesUsed, charsUsed;
			bool completed;
			this.decoder.Convert(this.buffers.Bytes, 0, this.buffers.Bytes.Length, this.buffers.Chars, 0, this.buffers.Chars.Length, false, out bytesUsed, out charsUsed, out completed);
			this.DeliverCharacters(charsUsed);
		}
		private void DeliverCharacters(int charsOut)
		{
			if (this.listener == null || charsOut <= 0)
			{
				return;
			}
			if (this.IsSubstitutionInUse())
			{
				for (int i = 0; i < charsOut; i++)
				{
					if (this.buffers.Chars[i] == '\uFFFD')
					{
						this.buffers.Chars[i] = this.buffers.Delimiter;
					}
				}
			}
			// The same array is passed on every call and overwritten by the next batch, so the
			// listener must copy anything it keeps.
			this.listener.FireDecodedCharacters(this.buffers.Chars, 0, charsOut);
		}
		static StreamDecoder2()
		{
			// Runs once, before the first instance is created or a static member is used.
			QueryNormalizer2.RegisterResourceResolver();
		}
		/// <summary>
		/// Auto layout lets the runtime reorder these fields, so the struct has no fixed memory
		/// layout for unmanaged code.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct DecoderState
		{
			internal int charCount;
			internal int byteCount;
			internal bool isFlushed;
			internal int position;
			internal string pendingText;
			internal byte[] byteBuffer;
			internal bool charBuffer;
			internal ConnectionConfig4 byteSink;
			internal ByteBuffer7 decodedBytes;
			internal ByteBuffer7 decodedChars;
			internal int maxChars;
			internal bool hasError;
			internal bool isComplete;
			internal ByteStream fallbackInfo;
			internal bool isDisposed;
			internal object lockObject;
			internal ConnectionDescriptor encoderInfo;
			internal NodeWalker decoderInfo;
			internal object userState;
			internal string charsetName;
			internal ConnectionDescriptor encoderInfoCache;
			internal nsoftware.core.ISSLEvents eventSink;
			internal int bufferSize;
			internal ByteBuffer7 decoderSource;
		}
	}
}
