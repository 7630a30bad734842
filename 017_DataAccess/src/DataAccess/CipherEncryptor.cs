/*
 * Encrypts by keying an Rc4RandomGenerator with A_0 and XORing each input buffer with its output,
 * the same masking step the decryptor applies.
 */
using System.Security.Cryptography;
using EvdeFen.Sql;
using nsoftware.IPWorks;

namespace DataAccess
{
	internal sealed class CipherEncryptor : BlockCipherTransform
	{
		private PatternFilter2.ValueHolder generator;

		internal CipherEncryptor(byte[] A_0, byte[] A_1, CipherMode A_2, PaddingMode A_3)
			: base(A_1, 8, 8, A_2, A_3, 8)
		{
			RandomNumberGenerator result = new Rc4RandomGenerator();
			// The cast always succeeds because result was just created as an Rc4RandomGenerator,
			// and EncryptBlock reads it back from generator.State.
			generator.State = result as Rc4RandomGenerator;
			generator.State.ScheduleKey(A_0);
			FinalBlockPending = true;
			ReuseEnabled = true;
			MultiBlockEnabled = true;
		}

		protected override void EncryptBlock()
		{
			RandomMasker.MaskWithRandom(InputBuffer, generator.State);
		}

		internal sealed class EncryptorState
		{
			internal IResultSet resultSet;
			internal int count;
			internal SqlCrossApply crossApply;
			internal EXML writer;
			internal bool flagOne;
			internal int index;
			internal bool flagTwo;

			internal EncryptorState()
			{
			}
		}
	}
}
