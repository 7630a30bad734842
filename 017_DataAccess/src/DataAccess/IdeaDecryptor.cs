/*
 * Decrypts with IDEA. It keeps a 52-word subkey schedule, and each ProcessBlock call transforms
 * InputBuffer in place through IdeaKeyMath.ProcessBlock with those subkeys.
 */
using System.Net.Sockets;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class IdeaDecryptor : ModeTransformBase
	{
		private ushort[] subKeys = new ushort[52];

		internal IdeaDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize)
		{
			// CFB and OFB run the block cipher only forward, even when decrypting, so they need
			// the encryption schedule. The other modes need the inverted one.
			bool flag = this.Mode != CipherMode.CFB && this.Mode != CipherMode.OFB;
			if (!flag)
			{
				IdeaKeyMath.ExpandEncryptionKey(key, this.subKeys);
			}
			else
			{
				IdeaKeyMath.ExpandDecryptionKey(key, this.subKeys);
			}
			this.ReuseEnabled = true;
			this.MultiBlockEnabled = true;
		}

		protected override void ProcessBlock()
		{
			IdeaKeyMath.ProcessBlock(this.InputBuffer, this.subKeys);
		}

		static IdeaDecryptor()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal static void CloseSocket<T0>(T0 socket, int _, int __) where T0 : Socket
		{
			socket.Close();
		}
	}
}
