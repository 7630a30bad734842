/*
 * Runs a 16-byte block transform; the mode in btk picks which Uj output becomes keySchedule and
 * whether blocks use Ul or UK.
 */
using System.Security.Cryptography;

namespace Aggregates
{
	internal sealed class FeedbackBlockTransform : FeedbackTransformBase
	{
		private uint[] keySchedule = new uint[64];

		private readonly int rounds = 10;

		internal FeedbackBlockTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
			: base(iv, 16, 16, mode, padding)
		{
			if (btk == CipherMode.CFB || btk == CipherMode.OFB)
			{
				rounds = CipherCore.Uj(key, keySchedule, new uint[64]);
			}
			else
			{
				rounds = CipherCore.Uj(key, new uint[64], keySchedule);
			}
			btf = true;
			btg = true;
		}

		protected override void ProcessFeedbackBlock()
		{
			// This test must match the constructor's so each call gets the schedule it was built
			// for.
			if (btk == CipherMode.CFB || btk == CipherMode.OFB)
			{
				CipherCore.Ul(btj, keySchedule, rounds);
			}
			else
			{
				CipherCore.UK(btj, keySchedule, rounds);
			}
		}
	}
}
