/*
 * Multiword arithmetic on little-endian arrays of 32-bit words: byte strings are packed into words
 * and back, a product is built word by word, and values are passed through NormalizeShift together
 * with a VersionedData modulus whose Version sets the expected word count. The wrappers
 * ProcessWords, LoadWordChecked and PackBytesAndReduce pass CipherState.Engine as that modulus,
 * calling EnsureEngine first while it is still null. Failures throw CryptographicException rather
 * than returning codes. The remaining methods select or clear state objects by index or flag, and
 * ExpandKeyBits combines CipherState.KeyWords entries into a target, one per set key bit.
 */
using System;

namespace DataAccess
{
	internal sealed partial class FieldArithmetic
	{
		/// <summary>
		/// Builds operand times multiplier in a scratch buffer Horner-style, from the most
		/// significant multiplier word down: each step moves the buffer up one word, adds operand
		/// times that word, and passes the buffer to NormalizeShift. With accumulate nonzero, the
		/// earlier contents of result are added in before the copy back.
		/// </summary>
		public static void ReduceWords(ref uint[] result, int resultLength, uint[] operand, int operandLength, uint[] multiplier, int multiplierLength, VersionedData modulus, int accumulate)
		{
			if (resultLength < modulus.Version)
			{
				throw new System.Security.Cryptography.CryptographicException(FieldArithmetic.errorMessage2);
			}
			int size;
			if (operandLength <= modulus.Version)
			{
				size = modulus.Version;
			}
			else
			{
				size = operandLength;
			}
			// One extra word holds the spill of each step; operandLength 3 with Version 4 gives
			// size 5, and with accumulate set and resultLength 8 size becomes 9.
			size++;
			if (size <= 0)
			{
				throw new System.Security.Cryptography.CryptographicException(FieldArithmetic.errorMessage2);
			}
			if (size < resultLength & accumulate != 0)
			{
				size = resultLength;
				size++;
				if (size <= 0)
				{
					throw new System.Security.Cryptography.CryptographicException(FieldArithmetic.errorMessage2);
				}
			}
			uint[] work = new uint[size];
			int index;
			for (index = 0; index < size; index++)
			{
				work[index] = 0u;
			}
			for (int word = multiplierLength - 1; word >= 0; word--)
			{
				// The top word must be empty before the move, otherwise shifting up one word would
				// drop significant bits.
				if (work[size - 1] != 0u)
				{
					throw new System.Security.Cryptography.CryptographicException(FieldArithmetic.errorMessage2);
				}
				for (int shift = size - 2; shift >= 0; shift--)
				{
					work[shift + 1] = work[shift];
				}
				work[0] = 0u;
				uint carry = MultiplyScalarAdd(ref work, 0, size, operand, operandLength, multiplier[word], 0u);
				if (carry != 0u)
				{
					throw new System.Security.Cryptography.CryptographicException(FieldArithmetic.errorMessage2);
				}
				NormalizeShift(ref work, size, carry, modulus);
			}
			if (accumulate != 0)
			{
				uint sum = AddVectors(ref work, result, resultLength);
				NormalizeShift(ref work, size, sum, modulus);
			}
			// As many words as fit are copied; any nonzero word above resultLength means the value
			// does not fit and throws, and unused result words are zeroed.
			for (index = 0; index < size && index < resultLength; index++)
			{
				result[index] = work[index];
			}
			for (; index < size; index++)
			{
				if (work[index] != 0u)
				{
					throw new System.Security.Cryptography.CryptographicException(FieldArithmetic.errorMessage2);
				}
			}
			for (; index < resultLength; index++)
			{
				result[index] = 0u;
			}
		}

		public static void ProcessWords(ref uint[] result, int resultLength, uint[] operand, int operandLength, uint[] multiplier, int multiplierLength, int accumulate)
		{
			if (CipherState.Engine == null)
			{
				CipherState.EnsureEngine();
			}
			FieldArithmetic.ReduceWords(ref result, resultLength, operand, operandLength, multiplier, multiplierLength, CipherState.Engine, accumulate);
		}

		public static uint LoadWordFromBytes(ref uint[] result, byte[] data, VersionedData modulus)
		{
			int bytesPerWord = 4;
			int byteCount = modulus.Version * bytesPerWord;
			if (modulus.Checksum != 0u)
			{
				// A nonzero Checksum is treated as the bit width of the top word, so whole unused
				// bytes are dropped: Version 8 with Checksum 24 reads 32 - 1 = 31 bytes.
				byteCount -= (int)(32ul - (modulus.Checksum & 4294967295ul)) / 8;
			}
			ulong carry = 0ul;
			for (int word = 0; word <= (byteCount + bytesPerWord - 1) / bytesPerWord - 1; word++)
			{
				// Keeps only the overflow of the previous word's sum, so carry runs a word-by-word
				// addition of the loaded value and Payload.
				carry >>= 32;
				uint value = 0u;
				for (int part = 0; part < bytesPerWord && bytesPerWord * word + part < byteCount; part++)
				{
					value |= (data[bytesPerWord * word + part] & 255u) << 8 * part;
				}
				result[word] = value;
				carry += value & 4294967295ul;
				if (word < modulus.Length)
				{
					carry += modulus.Payload[word] & 4294967295ul;
				}
			}
			if (modulus.Checksum == 0u)
			{
				carry >>= 32;
			}
			else
			{
				carry >>= (int)modulus.Checksum;
			}
			// Branch-free mask: a zero carry gives ~0 = 0xFFFFFFFF, while any carry of 1 or more
			// negates to a negative number whose sign fills every bit, giving 0.
			long signed = (long)carry;
			signed = -signed;
			// Two shifts by 32 are needed because C# masks a long shift count to six bits, so one
			// shift by 64 would leave the value unchanged.
			signed >>= 32;
			signed >>= 32;
			return (uint)~signed;
		}

		public static uint LoadWordChecked(ref uint[] result, byte[] data)
		{
			if (CipherState.Engine == null)
			{
				CipherState.EnsureEngine();
			}
			return FieldArithmetic.LoadWordFromBytes(ref result, data, CipherState.Engine);
		}

		public static void PackBytesIntoWords(ref uint[] result, byte[] data, int length, VersionedData modulus)
		{
			int bytesPerWord = 4;
			// Rounds up to whole words and never falls below Version; 40 bytes with Version 8 give
			// 10 words, and the top two must be zero after NormalizeShift.
			int wordCount = (length + bytesPerWord - 1) / bytesPerWord;
			if (wordCount < modulus.Version)
			{
				wordCount = modulus.Version;
			}
			uint[] words = new uint[wordCount];
			int index;
			for (index = 0; index <= wordCount - 1; index++)
			{
				uint value = 0u;
				for (int part = 0; part < bytesPerWord && bytesPerWord * index + part < length; part++)
				{
					value |= (data[bytesPerWord * index + part] & 255u) << 8 * part;
				}
				words[index] = value;
			}
			NormalizeShift(ref words, wordCount, 0u, modulus);
			for (index = 0; index < modulus.Version; index++)
			{
				result[index] = words[index];
			}
			for (; index < wordCount; index++)
			{
				if (words[index] != 0u)
				{
					throw new System.Security.Cryptography.CryptographicException(FieldArithmetic.errorMessage2);
				}
			}
		}

		public static void PackBytesAndReduce(ref uint[] result, byte[] data, int length)
		{
			if (CipherState.Engine == null)
			{
				CipherState.EnsureEngine();
			}
			FieldArithmetic.PackBytesIntoWords(ref result, data, length, CipherState.Engine);
		}

		public static void UnpackWordsToBytes(ref byte[] result, uint[] words, int length)
		{
			int bytesPerWord = 4;
			// The last partial word is written too; with length 6, all 6 bytes are filled.
			for (int word = 0; word <= (length + bytesPerWord - 1) / bytesPerWord - 1; word++)
			{
				for (int part = 0; part <= bytesPerWord - 1 && bytesPerWord * word + part < length; part++)
				{
					result[bytesPerWord * word + part] = (byte)(words[word] >> 8 * part);
				}
			}
		}

		public static void ShiftAccumulator(DecimalHolder target, int flag)
		{
			// Negating flag turns 1 into -1, with every bit set, and 0 into 0.
			ConditionalSwap(ref target.Primary, ref target.Secondary, -flag);
			ConditionalAssign(ref target.Tertiary, (uint)flag);
		}

		public static void ShiftRegister(TransformPool target, int flag)
		{
			FieldArithmetic.ShiftAccumulator(target.Decimals, flag);
		}

		public static void ShiftRegisters(TransformPool target, TransformPool[] pool, int count, int index)
		{
			// An index at or past count clears target instead of copying; a negative index still
			// reaches the array.
			if (index >= count)
			{
				ClearScalarState(target);
			}
			else
			{
				CopyScalarState(ref target, pool[index]);
			}
		}

		public static void ProcessAccumulators(DecimalHolder target, DecimalHolder[] accumulators, int offset, int count, int index)
		{
			if (index >= count)
			{
				ClearDifferentialState(target);
			}
			else
			{
				// The slot read is offset + index, so offset must keep that within accumulators.
				CopyDifferentialState(ref target, accumulators[offset + index]);
			}
		}

		public static void ExpandKeyBits(DescriptorHolder target, uint[] key)
		{
			// Fourteen words give 448 key bits, one for each KeyWords entry read below.
			if (key.Length != 14)
			{
				throw new System.Security.Cryptography.CryptographicException(FieldArithmetic.errorMessage);
			}
			CipherState.InitializeStateOnce();
			CipherState.EnsureBlocks();
			// Clearing first makes the result depend only on the entries combined in for this key.
			ClearExtendedState(target);
			int bit = 0;
			for (int word = 0; word <= key.Length - 1; word++)
			{
				uint value = key[word];
				for (int position = 0; position <= 31; position++)
				{
					if ((value & 1u) != 0u)
					{
						// Bits are taken lowest first within each word and words in ascending
						// order, so bit 3 of key[1] selects KeyWords[35].
						LadderCombine(ref target, CipherState.KeyWords[bit]);
					}
					value >>= 1;
					bit++;
				}
			}
		}

		public static void ShiftWordsLeft(ref uint[] result, uint[] operand, int length, uint[] modulus, int modulusLength)
		{
			if (modulusLength > length)
			{
				throw new System.Security.Cryptography.CryptographicException(FieldArithmetic.errorMessage2);
			}
			// mask has every bit set when operand is odd and is zero when even; the two
			// MultiplyRowAdd calls receive complementary masks.
			int mask = -((int)operand[0] & 1);
			uint carry = (uint)MultiplyRowAdd(ref result, operand, length, modulus, 0, modulusLength, ~mask);
			carry += (uint)MultiplyRowAdd(ref result, result, length, modulus, modulusLength, modulusLength, mask);
			if ((int)~(result[0] & 1u) > 0)
			{
				throw new System.Security.Cryptography.CryptographicException(FieldArithmetic.errorMessage2);
			}
			// Shifts the whole vector right one bit, filling each word's top bit from the next
			// word's low bit and the last from carry: [0x3, 0x1] with carry 0 becomes [0x80000001,
			// 0x0]. Working upward matters because result[index + 1] must still be unshifted when
			// it is read.
			for (int index = 0; index <= length - 1; index++)
			{
				result[index] = result[index] >> 1;
				if (index >= length - 1)
				{
					result[index] = result[index] | carry << 31;
				}
				else
				{
					result[index] = result[index] | result[index + 1] << 31;
				}
			}
		}
	}
}
