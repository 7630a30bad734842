/*
 * Runs a 16-byte block cipher over ChainBlock for the mode loops in BlockModeTransform. The
 * constructor expands the key once into a 64-word schedule. ProcessBlock then calls
 * RijndaelCipher's encrypt routine for CFB and OFB and its decrypt routine for every other mode.
 */
using System;
using System.Security.Cryptography;

using HashBuffer = DataAccess.ConditionRewriter.HashBuffer;

namespace DataAccess
{
	sealed class AesTransform : BlockModeTransform
	{
		static AesTransform ()
		{
			QueryNormalizer2.RegisterResourceResolver ();
		}

		private HashBuffer keySchedule = new HashBuffer ();

		internal AesTransform (byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base (iv, 16, 16, mode, padding)
		{
			bool useDecryption;
			this.keySchedule.Words = new UInt32 [0x00000040];
			this.Rounds = 0x0000000A;
			// Modes other than CFB and OFB keep the schedule that ExpandKey writes into its third
			// array. CFB and OFB keep the second, which matches the EncryptBlock call ProcessBlock
			// makes for them.
			useDecryption = Mode != CipherMode.CFB && !(Mode == CipherMode.OFB);
			if (!useDecryption) {
				this.Rounds = RijndaelCipher.ExpandKey (key, this.keySchedule.Words, new UInt32 [0x00000040]);
			}
			else {
				this.Rounds = RijndaelCipher.ExpandKey (key, new UInt32 [0x00000040], this.keySchedule.Words);
			}

			this.IsReusable = true;
			this.AllowsMultipleBlocks = true;
		}

		protected override void ProcessBlock ()
		{
			bool useDecryption;
			useDecryption = Mode != CipherMode.CFB && !(Mode == CipherMode.OFB);
			if (useDecryption) {
				RijndaelCipher.DecryptBlock (ChainBlock, this.keySchedule.Words, this.Rounds);
			}
			else {
				RijndaelCipher.EncryptBlock (ChainBlock, this.keySchedule.Words, this.Rounds);
			}
		}
	}
}
