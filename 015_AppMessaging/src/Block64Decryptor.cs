/*
 * Decrypts each 64-bit work block with the inverse block function, except in two modes where it
 * must run the forward function instead.
 */
using App.Messaging;

namespace App.Messaging
{
	internal sealed class Block64Decryptor : BlockTransformBase
	{
		/// <summary>
		/// Four 32-bit key words, filled once from the key by Xtea.ReadKeyWords and reused for
		/// every block.
		/// </summary>
		private uint[] keyWords = new uint[4];

		private int rounds = 32;

		internal Block64Decryptor(byte[] key, byte[] iv, ReportKind mode, ResultState padding, int rounds) : base(iv, 8, 8, mode, padding)
		{
			Xtea.ReadKeyWords(key, this.keyWords);
			this.rounds = rounds;
			this.ReuseAllowed = true;
			this.MultiBlockAllowed = true;
		}

		protected override void ProcessBlockCipher()
		{
			// In the Errors and Totals modes the forward function is applied even when decrypting;
			// every other mode runs the inverse.
			if (this.Mode == ReportKind.Errors || this.Mode == ReportKind.Totals)
			{
				Xtea.EncryptBlock(this.WorkBlock, this.keyWords, this.rounds);
				return;
			}
			Xtea.DecryptBlock(this.WorkBlock, this.keyWords, this.rounds);
		}
	}
}
