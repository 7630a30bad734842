/*
 * Runs a 16-byte block transform: the constructor builds keySchedule and the round count from the
 * key, and each block passes btj with both to Ul.
 */
using System.Security.Cryptography;

namespace Aggregates
{
	internal sealed class DirectBlockTransform : BlockTransformBase
	{
		private uint[] keySchedule = new uint[64];

		private readonly int rounds = 10;

		internal DirectBlockTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
			: base(iv, 16, 16, mode, padding)
		{
			rounds = CipherCore.Uj(key, keySchedule, new uint[64]);
			btf = true;
			btg = true;
		}

		protected override void ProcessBlock()
		{
			CipherCore.Ul(btj, keySchedule, rounds);
		}
	}
}
