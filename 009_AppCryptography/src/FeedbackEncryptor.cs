/*
 * Does the same key setup as BlockEncryptor but over FeedbackTransformBase, and at run time the
 * cipher mode picks which BlockCipherCore routine receives cuh and the stored key state.
 */
using System.Security.Cryptography;

namespace App.Cryptography
{
	internal sealed class FeedbackEncryptor : FeedbackTransformBase
	{
		private uint[] _keySchedule = new uint[16];

		private byte[] _keyBytes = new byte[16];

		private int _rounds = 16;

		internal FeedbackEncryptor(byte[] key, byte[] data, CipherMode c_mode, PaddingMode p_mode, int F_count)
			: base(data, 8, 8, c_mode, p_mode, F_count)
		{
			_rounds = BlockCipherCore.P(key, _keySchedule, _keyBytes);
			cue = true;
			cuf = true;
		}

		protected override void EncryptFeedbackBlocks()
		{
			// CFB and OFB take the g branch, the same call BlockEncryptor makes, and every other
			// mode goes to S, so adding a mode means deciding which side of this test it belongs
			// on.
			bool flag = p != CipherMode.CFB && p != CipherMode.OFB;
			if (!flag)
			{
				BlockCipherCore.g(cuh, _keySchedule, _keyBytes, _rounds);
			}
			else
			{
				BlockCipherCore.S(cuh, _keySchedule, _keyBytes, _rounds);
			}
		}
	}
}
