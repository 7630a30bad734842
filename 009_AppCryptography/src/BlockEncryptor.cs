/*
 * Sets up the cipher key state once in the constructor through BlockCipherCore.P, then hands cuh
 * and that state to BlockCipherCore.g whenever EncryptBlocks runs.
 */
using System.Security.Cryptography;

namespace App.Cryptography
{
	internal sealed class BlockEncryptor : BlockTransform2
	{
		private uint[] _keySchedule = new uint[16];

		private byte[] _keyBytes = new byte[16];

		private int _rounds = 16;

		internal BlockEncryptor(byte[] key, byte[] data, CipherMode c_mode, PaddingMode p_mode, int F_count)
			: base(data, 8, 8, c_mode, p_mode, F_count)
		{
			// P's return value replaces the default of 16, so the round count later passed to g
			// comes from the key.
			_rounds = BlockCipherCore.P(key, _keySchedule, _keyBytes);
			cue = true;
			cuf = true;
		}

		protected override void EncryptBlocks()
		{
			BlockCipherCore.g(cuh, _keySchedule, _keyBytes, _rounds);
		}
	}
}
