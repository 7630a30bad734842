using System.Security.Cryptography;

namespace App.Aggregates
{
	internal sealed class RijndaelEncryptor : TransformBase
	{
		/// <summary>
		/// 64 words holds the largest expansion, 4 words per round key for 15 round keys (60
		/// words).
		/// </summary>
		private uint[] expandedKey = new uint[64];

		private int rounds = 10;

		/// <summary>Constructor.</summary>
		/// <param name="key">Encryption key.</param>
		/// <param name="iv">IV used to hide patterns in CBC, OFB and CFB modes.</param>
		/// <param name="mode">The AES cipher mode.</param>
		/// <param name="padding">The padding mode.</param>
		/// <param name="feedbackSize">The CFB feedback block size.</param>
		internal RijndaelEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, 16, 16, mode, padding, feedbackSize)
		{
			// The round count is taken from the key, so the default of 10 is replaced here.
			this.rounds = RijndaelCore.h(key, this.expandedKey, new uint[64]);
			this.cug = true;
			this.cuh = true;
		}

		/// <summary>Transform per block encryption function.</summary>
		protected override void EncryptBlock()
		{
			RijndaelCore.I(this.cul, this.expandedKey, this.rounds);
		}
	}
}
