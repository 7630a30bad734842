using MelmeTro.core;

namespace DataAccess
{
	/// <summary>
	/// Receives the plain bytes a TLS handler decrypts and appends them to a buffer that a parser
	/// reads from.
	/// </summary>
	internal sealed class DecryptReceiverAdapter : ITlsDecryptReceiver
	{
		private readonly TruncatingStream buffer;

		public DecryptReceiverAdapter(TruncatingStream buffer)
		{
			this.buffer = buffer;
		}

		public void Write(byte[] buf, int offset, int len)
		{
			buffer.Write(buf, offset, len);
		}
	}
}
