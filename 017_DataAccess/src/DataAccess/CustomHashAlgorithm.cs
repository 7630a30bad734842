using System.Security.Cryptography;

namespace DataAccess
{
	/// <summary>
	/// The MD5 digest followed by the SHA-1 digest (36 bytes), the digest TLS 1.0 and 1.1 sign with RSA and
	/// hash their finished messages with (CryptoHelpers.CreateHashNamed): 015's CombinedDigest as a HashAlgorithm.
	/// </summary>
	internal sealed class CustomHashAlgorithm : HashAlgorithm
	{
		private readonly App.Messaging.CombinedDigest digest = new App.Messaging.CombinedDigest();

		public CustomHashAlgorithm()
		{
			HashSizeValue = 288;
		}

		public override void Initialize()
		{
			digest.Reset();
		}

		protected override void HashCore(byte[] data, int offset, int count)
		{
			digest.Transform(data, offset, count, data, offset);
		}

		protected override byte[] HashFinal()
		{
			digest.ProcessBlock(new byte[0], 0, 0);
			byte[] value = (byte[])digest.GetHashValue().Clone();
			digest.Reset();
			return value;
		}
	}
}
