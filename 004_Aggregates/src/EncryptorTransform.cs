/*
 * Encrypts blocks with a key schedule that is expanded once at construction and reused for every
 * block.
 */
using System.Security.Cryptography;

namespace Aggregates
{
	internal sealed class EncryptorTransform : CipherTransformBase
	{
		private uint[] kljuc = new uint[64];

		private int rundi = 10;

		internal EncryptorTransform(byte[] kljuc, byte[] iv, CipherMode sastav, PaddingMode popuna, int povratna) : base(iv, 16, 16, sastav, popuna, povratna)
		{
			// ExpandKey fills the schedule and returns the round count that EncryptBlock uses.
			this.rundi = KeyScheduleHelper.ExpandKey(kljuc, this.kljuc, new uint[64]);
			this.sifriranje = true;
			this.ponovnaUporaba = true;
		}

		protected override void EncryptBlock()
		{
			KeyScheduleHelper.EncryptBlock(this.fasada, this.kljuc, this.rundi);
		}
	}
}
