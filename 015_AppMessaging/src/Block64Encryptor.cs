/*
 * Produces keystream for StreamTransformBase by running the forward block function on each work
 * block, with the key words and round count fixed at construction.
 */
using App.Messaging;

namespace App.Messaging
{
	internal sealed class Block64Encryptor : StreamTransformBase
	{
		private uint[] keyWords = new uint[4];

		private int rounds = 32;

		internal Block64Encryptor(byte[] key, byte[] iv, ReportKind mode, ResultState padding, int rounds) : base(iv, 8, 8, mode, padding)
		{
			Xtea.ReadKeyWords(key, this.keyWords);
			this.rounds = rounds;
			this.ReuseAllowed = true;
			this.MultiBlockAllowed = true;
		}

		protected override void ProcessKeystream()
		{
			Xtea.EncryptBlock(this.WorkBlock, this.keyWords, this.rounds);
		}
	}
}
