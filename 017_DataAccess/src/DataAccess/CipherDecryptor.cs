/*
 * Decrypts by XORing each input buffer with output of a single Rc4RandomGenerator, keyed once with
 * A_0 in the constructor.
 */
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class CipherDecryptor : ModeTransformBase
	{
		private Rc4RandomGenerator generator = new Rc4RandomGenerator();

		internal CipherDecryptor(byte[] A_0, byte[] A_1, CipherMode A_2, PaddingMode A_3)
			: base(A_1, 8, 8, A_2, A_3, 8)
		{
			generator.ScheduleKey(A_0);
			FinalBlockPending = true;
			ReuseEnabled = true;
			MultiBlockEnabled = true;
		}

		protected override void ProcessBlock()
		{
			RandomMasker.MaskWithRandomBytes(InputBuffer, generator);
		}

		/// <summary>
		/// Assigns A_1 through the Key setter, which rejects lengths outside the algorithm's legal
		/// key sizes.
		/// </summary>
		internal static void SetKey<T>(T A_0, byte[] A_1, short A_2, char A_3) where T : SymmetricAlgorithm
		{
			A_0.Key = A_1;
		}
	}
}
