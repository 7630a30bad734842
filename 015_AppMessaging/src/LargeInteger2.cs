/*
 * Multiple-precision integer arithmetic on fixed arrays of 768 32-bit words, least significant
 * word first, with WordCount giving how many low words are in use. The IsMontgomeryForm flag works
 * as the sign: true means non-negative and false means negative. Add and Subtract route mixed
 * signs to each other by flipping that flag for a moment. Shifts, add, subtract, multiply and
 * remainder write into result objects the caller supplies, and single-element arrays act as slots
 * that Swap can exchange. ModPow builds on Remainder, Multiply, ModInverse and MontgomeryMultiply
 * to compute base^exponent mod an odd modulus.
 */
namespace App.Messaging
{
	using System.Security.Cryptography;

	internal sealed class LargeInteger2
	{
		/// <summary>
		/// Capacity of every instance: 768 words of 32 bits, so 24576 bits. Every overflow check
		/// compares against this value.
		/// </summary>
		public static short MaxWordCount = 768;

		public static string OverflowMessage = "Number too large";

		public static string DivideByZeroMessage = "Division by zero";

		public int WordCount;

		/// <summary>
		/// Magnitude words, least significant first; words at or above WordCount are expected to be
		/// zero (CopyFrom, SetZero and FillRandom clear them) because shifts and MontgomeryMultiply
		/// read past WordCount.
		/// </summary>
		public uint[] Words;

		/// <summary>
		/// Used as the sign: true for non-negative, false for negative. Add, Subtract, Multiply and
		/// IsEqualTo all read it that way.
		/// </summary>
		public bool IsMontgomeryForm;

		public bool IsNegative;

		/// <summary>
		/// Shared instance holding the value 1; Increment adds it, so it must keep that value.
		/// </summary>
		public static LargeInteger2 One = new LargeInteger2();

		/// <summary>
		/// A new instance holds the value 1 with a non-negative sign. ModInverse relies on this
		/// when its fresh leftA slot starts at 1.
		/// </summary>
		public LargeInteger2()
		{
			this.Words = new uint[(int)MaxWordCount];
			this.Words[0] = 1u;
			this.WordCount = 1;
			this.IsMontgomeryForm = true;
			this.IsNegative = false;
		}

		public void Reset()
		{
			Reset(this);
		}

		/// <summary>
		/// Puts value back into the constructor's state: 1, non-negative, and all higher words
		/// zeroed.
		/// </summary>
		public static void Reset(LargeInteger2 value)
		{
			value.WordCount = 1;
			value.Words[0] = 1u;
			for (int index = 1; index < MaxWordCount; index++)
			{
				value.Words[index] = 0u;
			}
			value.IsMontgomeryForm = true;
			value.IsNegative = false;
		}

		/// <summary>
		/// Fills the low wordCount words with random data and zeroes the rest. wordCount must be
		/// below MaxWordCount. The count is not trimmed, so a random zero top word stays counted.
		/// </summary>
		public static void FillRandom(LargeInteger2 value, int wordCount)
		{
			if (wordCount >= (int)MaxWordCount)
			{
				throw new CipherException(OverflowMessage);
			}
			RandomNumberGenerator generator = CryptoHelper.CreateRandomGenerator("RNG");
			byte[] buffer = new byte[4];
			int index = 0;
			while (index < wordCount)
			{
				CryptoHelper.FillRandomBytesWith(generator, buffer);
				// Each word is built from 4 fresh random bytes.
				value.Words[index] = (uint)StringUtilities.ReadBigEndian(buffer);
				index++;
			}
			value.WordCount = wordCount;
			value.IsMontgomeryForm = true;
			int rest = value.WordCount;
			while (rest < (int)MaxWordCount)
			{
				value.Words[rest] = 0u;
				rest++;
			}
		}

		public static BigNumber ToBigInteger(LargeInteger2 value)
		{
			throw new CipherException("LintToBigInteger is not implement!");
		}

		public static void FromBigInteger(BigNumber source, LargeInteger2 target)
		{
			throw new CipherException("BigIntegerToLInt is not implement!");
		}

		/// <summary>
		/// Loads a big-endian byte array, most significant byte first, into target.
		/// </summary>
		public static void FromBytes(byte[] data, LargeInteger2 target)
		{
			FromBytes(data, 0, data.Length, target);
		}

		/// <summary>
		/// Reads whole 4-byte groups from the end of the range, since the last bytes are least
		/// significant, and puts any 1 to 3 leading bytes into one more top word. Example: 01 02 03
		/// 04 05 gives word 0 = 0x02030405 and word 1 = 0x01. Zero top words are trimmed at the
		/// end, keeping at least one word.
		/// </summary>
		public static void FromBytes(byte[] data, int offset, int length, LargeInteger2 target)
		{
			if (length >> 2 > MaxWordCount)
			{
				throw new CipherException(OverflowMessage);
			}
			target.WordCount = length >> 2;
			int remaining = length;
			int index = 0;
			while (index < target.WordCount)
			{
				// Bytes at remaining-4 through remaining-1 form one word, high byte first.
				target.Words[index] = (data[offset + remaining - 4] & 0xffu) << 24
					| (data[offset + remaining - 3] & 0xffu) << 16 | (data[offset + remaining - 2] & 0xffu) << 8
					| data[offset + remaining - 1] & 0xffu;
				remaining -= 4;
				index++;
			}
			if (remaining > 0)
			{
				target.WordCount++;
				target.Words[target.WordCount - 1] = 0u;
				index = 0;
				while (remaining > 0)
				{
					// Leftover leading bytes are OR-ed in from the top word's low byte upward, 8
					// bits per step.
					target.Words[target.WordCount - 1] |= (uint)((ulong)target.Words[target.WordCount - 1] | (ulong)((data[offset + remaining - 1] & 0xff) << index));
					remaining--;
					index += 8;
				}
			}
			while (target.Words[target.WordCount - 1] == 0u && target.WordCount > 1)
			{
				target.WordCount--;
			}
		}

		/// <summary>
		/// Bit numbers here start at 1 for the least significant bit, unlike TestBit and SetBit,
		/// which start at 0. Example: bit 33 reads bit 0 of word 1. Remainder walks the dividend
		/// with this numbering.
		/// </summary>
		public static int GetBit(LargeInteger2 value, int bit)
		{
			return (int)value.Words[bit - 1 >> 5] >> (bit - 1 & 0x1f) & 1;
		}

		/// <summary>
		/// Sets or clears bit number bit, counting from 0. Touching a bit above the current top
		/// word raises WordCount to include it, even when the bit is cleared.
		/// </summary>
		public static void SetBit(LargeInteger2 value, int bit, bool set)
		{
			if (value.WordCount > MaxWordCount || bit >> 5 >= MaxWordCount)
			{
				throw new CipherException(OverflowMessage);
			}
			if (set)
			{
				value.Words[bit >> 5] = value.Words[bit >> 5] | 1u << (bit & 0x1f);
			}
			else
			{
				value.Words[bit >> 5] = value.Words[bit >> 5] & ~(1u << (bit & 0x1f));
			}
			if (bit >> 5 >= value.WordCount)
			{
				value.WordCount = (bit >> 5) + 1;
			}
		}

		/// <summary>
		/// Adds the shared One into value in place.
		/// </summary>
		public static void Increment(LargeInteger2 value)
		{
			Add(value, One, value);
		}

		/// <summary>
		/// Shifts left by one bit in place. Words[WordCount] is cleared first so the bit carried
		/// out of the top word lands there. The count grows only if that carry is 1.
		/// </summary>
		public static void ShiftLeft(LargeInteger2 value)
		{
			if (value.WordCount >= MaxWordCount)
			{
				throw new CipherException(OverflowMessage);
			}
			value.Words[value.WordCount] = 0u;
			int index = value.WordCount;
			while (index >= 1)
			{
				// Works from the top down so each word still reads its lower neighbour before that
				// neighbour is shifted.
				value.Words[index] = value.Words[index] << 1 | value.Words[index - 1] >> 31;
				index--;
			}
			value.Words[0] = value.Words[0] << 1;
			if (value.Words[value.WordCount] != 0u)
			{
				value.WordCount++;
			}
		}

		/// <summary>
		/// Shifts left by any number of bits in place: whole words by bits &gt;&gt; 5, then bits
		/// within a word by bits &amp; 31. Example: 40 bits moves one word and then 8 bits. Words
		/// are copied from the top down so the in-place move does not overwrite source words before
		/// they are read.
		/// </summary>
		public static void ShiftLeftBits(LargeInteger2 value, int bits)
		{
			if (bits == 0)
			{
				return;
			}
			int wordShift = bits >> 5;
			int bitShift = bits & 0x1f;
			if (value.WordCount + wordShift >= MaxWordCount)
			{
				throw new CipherException(OverflowMessage);
			}
			int index;
			// A shift by whole words only is handled apart because a shift by 32 - 0 bits would be
			// a shift by 32. C# masks a uint shift count to 5 bits, so that would not give zero.
			if (bitShift == 0)
			{
				index = value.WordCount - 1;
				while (index >= 0)
				{
					value.Words[index + wordShift] = value.Words[index];
					index--;
				}
				index = wordShift - 1;
				while (index >= 0)
				{
					value.Words[index] = 0u;
					index--;
				}
				value.WordCount += wordShift;
				return;
			}
			// The bits pushed out of the old top word go into one new word. It is counted only if
			// it is non-zero.
			value.Words[value.WordCount + wordShift] = value.Words[value.WordCount - 1] >> 32 - bitShift;
			index = value.WordCount - 1;
			while (index >= 1)
			{
				value.Words[index + wordShift] = value.Words[index] << bitShift | value.Words[index - 1] >> 32 - bitShift;
				index--;
			}
			value.Words[wordShift] = value.Words[0] << bitShift;
			index = wordShift - 1;
			while (index >= 0)
			{
				value.Words[index] = 0u;
				index--;
			}
			if (value.Words[value.WordCount + wordShift] > 0u)
			{
				value.WordCount = value.WordCount + wordShift + 1;
			}
			else
			{
				value.WordCount += wordShift;
			}
		}

		/// <summary>
		/// Writes source shifted left by bits into target, one bit at a time from a private copy,
		/// so source itself is not changed. Each set bit at position p goes to word (p &gt;&gt; 5)
		/// + (bits &gt;&gt; 5) at offset (p % 32) + (bits % 32). An offset of 32 or more moves up
		/// one word, and the result is normalized.
		/// </summary>
		public static void CopyBitsShifted(LargeInteger2 source, int bits, LargeInteger2 target)
		{
			int wordShift = bits >> 5;
			int bitShift = bits % 32;
			if (wordShift + source.WordCount + 1 > MaxWordCount)
			{
				throw new CipherException(OverflowMessage);
			}
			LargeInteger2 copy = new LargeInteger2();
			CopyFrom(ref copy, source);
			uint position = 0u;
			// Clears just the words the shifted value can reach before the bits are OR-ed in.
			while (position < wordShift + source.WordCount + 1)
			{
				target.Words[(int)position] = 0u;
				position++;
			}
			position = 0u;
			while (!IsZero(copy))
			{
				int bit = (int)copy.Words[0] & 0x1;
				uint wordIndex = (uint)((long)(position >> 5) + wordShift + 1L);
				int shift = (int)(position % 32u) + bitShift;
				if (shift >= 32)
				{
					shift -= 32;
					wordIndex++;
				}
				target.Words[(int)wordIndex - 1] = target.Words[(int)wordIndex - 1] | (uint)(bit << shift);
				ShiftRight(copy);
				position++;
			}
			target.WordCount = source.WordCount + wordShift + 1;
			Normalize(target);
		}

		/// <summary>
		/// Shifts right by one bit in place. Words[WordCount] is cleared first because each word
		/// takes its new top bit from the word above it, including the top word.
		/// </summary>
		public static void ShiftRight(LargeInteger2 value)
		{
			if (value.WordCount > MaxWordCount)
			{
				throw new CipherException(OverflowMessage);
			}
			value.Words[value.WordCount] = 0u;
			int index = 0;
			while (index < value.WordCount)
			{
				value.Words[index] = value.Words[index] >> 1 | value.Words[index + 1] << 31;
				index++;
			}
			// At most one word can empty after a one-bit shift, so one trim step is enough.
			if (value.Words[value.WordCount - 1] == 0u && value.WordCount > 1)
			{
				value.WordCount--;
			}
		}

		/// <summary>
		/// Shifts right by any number of bits in place. If the whole-word part removes every word,
		/// the result is 0. Words are copied from the bottom up, so reads stay ahead of writes in
		/// the same array.
		/// </summary>
		public static void ShiftRightBits(LargeInteger2 value, int bits)
		{
			if (bits == 0)
			{
				return;
			}
			if (value.WordCount > MaxWordCount)
			{
				throw new CipherException(OverflowMessage);
			}
			int wordShift = bits >> 5;
			int bitShift = bits & 0x1f;
			if (wordShift >= value.WordCount)
			{
				value.WordCount = 1;
				value.Words[0] = 0u;
				return;
			}
			int index;
			// The whole-word case is handled apart for the same shift-by-32 reason as in
			// ShiftLeftBits.
			if (bitShift == 0)
			{
				index = 0;
				while (index < value.WordCount - wordShift)
				{
					value.Words[index] = value.Words[index + wordShift];
					index++;
				}
				value.WordCount = value.WordCount - wordShift;
				return;
			}
			index = 0;
			while (index < value.WordCount - wordShift - 1)
			{
				value.Words[index] = value.Words[index + wordShift + 1] << 32 - bitShift | value.Words[index + wordShift] >> bitShift;
				index++;
			}
			// The top surviving word takes only the high bits of the old top word; if that leaves
			// it zero, it is dropped from the count.
			value.Words[value.WordCount - wordShift - 1] = value.Words[value.WordCount - 1] >> bitShift;
			if (value.Words[value.WordCount - wordShift - 1] == 0u && value.WordCount - wordShift > 1)
			{
				value.WordCount = value.WordCount - wordShift - 1;
			}
			else
			{
				value.WordCount -= wordShift;
			}
		}

		/// <summary>
		/// Adds a 32-bit addend to value and writes the sum to result. The sign flag is not
		/// touched. When the low word overflows, the carry runs through words equal to 0xFFFFFFFF,
		/// setting them to 0. If it passes the top word, a new word 1 is added. Example:
		/// [0xFFFFFFFF, 0xFFFFFFFF] + 1 gives [0, 0, 1] with count 3.
		/// </summary>
		public static void AddSmall(LargeInteger2 value, uint addend, LargeInteger2 result)
		{
			if (value.WordCount > MaxWordCount)
			{
				throw new CipherException(OverflowMessage);
			}
			result.WordCount = value.WordCount;
			if (value.WordCount == 0)
			{
				return;
			}
			// Tests whether word 0 + addend exceeds 32 bits, done in 64-bit arithmetic so the test
			// itself cannot wrap.
			if ((value.Words[0] & 0xffffffffL) > (long)(0xffffffffL - (addend & 0xffffffffL)))
			{
				// The uint addition wraps, which leaves the correct low word of the sum.
				result.Words[0] = value.Words[0] + addend;
				int index = 1;
				while (index < value.WordCount && value.Words[index] == uint.MaxValue)
				{
					result.Words[index] = 0u;
					index++;
				}
				if (index < value.WordCount)
				{
					result.Words[index] = value.Words[index] + 1u;
					index++;
					while (index < value.WordCount)
					{
						result.Words[index] = value.Words[index];
						index++;
					}
				}
				else
				{
					if (result.WordCount >= MaxWordCount)
					{
						throw new CipherException(OverflowMessage);
					}
					result.Words[index] = 1u;
					result.WordCount++;
				}
			}
			else
			{
				result.Words[0] = value.Words[0] + addend;
				int index = 1;
				while (index < value.WordCount)
				{
					result.Words[index] = value.Words[index];
					index++;
				}
			}
		}

		/// <summary>
		/// Signed addition. If exactly one operand is negative, the negative one's flag is flipped
		/// to positive for a moment and the magnitudes are subtracted. The flag is restored
		/// afterwards unless that operand is also the result. Otherwise the longer operand's
		/// magnitude is added to the shorter one word by word with a carry, and a negative flag is
		/// kept when both inputs are negative.
		/// </summary>
		public static void Add(LargeInteger2 left, LargeInteger2 right, LargeInteger2 result)
		{
			if (left.WordCount > MaxWordCount || right.WordCount > MaxWordCount)
			{
				throw new CipherException(OverflowMessage);
			}
			if (left.IsMontgomeryForm && !right.IsMontgomeryForm)
			{
				right.IsMontgomeryForm = true;
				Subtract(left, right, result);
				if (right != result)
				{
					right.IsMontgomeryForm = false;
				}
			}
			else
			{
				if (!left.IsMontgomeryForm && right.IsMontgomeryForm)
				{
					left.IsMontgomeryForm = true;
					Subtract(right, left, result);
					if (left != result)
					{
						left.IsMontgomeryForm = false;
					}
					return;
				}
				LargeInteger2 target = result;
				// The adding loops assume left has at least as many words as right, so the
				// operands are swapped here if needed.
				if (left.WordCount < right.WordCount)
				{
					Add(right, left, target);
					return;
				}
				int carry = 0;
				bool bothNegative = !left.IsMontgomeryForm && !right.IsMontgomeryForm;
				target.IsMontgomeryForm = true;
				int index = 0;
				while (index < right.WordCount)
				{
					// Each word sum is done in 64 bits. Example: 0xFFFFFFFF + 1 + 0 = 0x100000000,
					// which stores 0 with carry 1.
					long sum = (left.Words[index] & 0xffffffffL) + (right.Words[index] & 0xffffffffL) + (carry & 0xffffffffL);
					if (sum > 4294967295L)
					{
						sum -= 0x100000000L;
						carry = 1;
					}
					else
					{
						carry = 0;
					}
					target.Words[index] = (uint)sum;
					index++;
				}
				index = right.WordCount;
				while (index < left.WordCount)
				{
					long sum = (left.Words[index] & 0xffffffffL) + (carry & 0xffffffffL);
					if (sum > 4294967295L)
					{
						sum -= 0x100000000L;
						carry = 1;
					}
					else
					{
						carry = 0;
					}
					target.Words[index] = (uint)sum;
					index++;
				}
				// A carry out of the top word becomes one more word holding 1.
				if (carry > 0)
				{
					if (left.WordCount >= MaxWordCount)
					{
						throw new CipherException(OverflowMessage);
					}
					target.Words[left.WordCount] = 1u;
					target.WordCount = left.WordCount + 1;
				}
				else
				{
					target.WordCount = left.WordCount;
				}
				if (bothNegative)
				{
					target.IsMontgomeryForm = false;
				}
			}
		}

		/// <summary>
		/// Signed subtraction, reduced to non-negative cases: for opposite signs the magnitudes are
		/// added, and the result takes left's sign. For two negatives, -a - (-b) is worked out as b
		/// - a. For two non-negatives, the smaller magnitude is taken from the larger one word by
		/// word with a borrow, and the result is marked negative when right was larger. The result
		/// may be the same object as left, since each word is read before it is written.
		/// </summary>
		public static void Subtract(LargeInteger2 left, LargeInteger2 right, LargeInteger2 result)
		{
			if (left.WordCount > MaxWordCount || right.WordCount > MaxWordCount)
			{
				throw new CipherException(OverflowMessage);
			}
			if (!left.IsMontgomeryForm && right.IsMontgomeryForm)
			{
				left.IsMontgomeryForm = true;
				Add(left, right, result);
				left.IsMontgomeryForm = false;
				result.IsMontgomeryForm = false;
				return;
			}
			if (left.IsMontgomeryForm && !right.IsMontgomeryForm)
			{
				right.IsMontgomeryForm = true;
				Add(left, right, result);
				right.IsMontgomeryForm = false;
				result.IsMontgomeryForm = true;
				return;
			}
			if (!left.IsMontgomeryForm && !right.IsMontgomeryForm)
			{
				left.IsMontgomeryForm = true;
				right.IsMontgomeryForm = true;
				Subtract(right, left, result);
				if (right != result)
				{
					right.IsMontgomeryForm = false;
				}
				if (left != result)
				{
					left.IsMontgomeryForm = false;
				}
				return;
			}
			LargeInteger2 target;
			// IsGreater compares magnitudes only, so here right > left and the answer is -(right -
			// left).
			if (IsGreater(right, left) && !IsEqualTo(right, left))
			{
				target = result;
				Subtract(right, left, target);
				target.IsMontgomeryForm = false;
			}
			else
			{
				int borrow = 0;
				target = result;
				int index = 0;
				while (index < left.WordCount)
				{
					uint subtrahend;
					if (index + 1 > right.WordCount)
					{
						subtrahend = 0u;
					}
					else
					{
						subtrahend = right.Words[index];
					}
					// A missing subtrahend word counts as 0. When the left word is too small, 2^32
					// is added back and the borrow carries into the next word.
					long difference = (left.Words[index] & 0xffffffffL) - (subtrahend & 0xffffffffL) - (borrow & 0xffffffffL);
					if ((left.Words[index] & 0xffffffffL) < (long)(subtrahend & 0xffffffffL) + (borrow & 0xffffffffL))
					{
						target.Words[index] = (uint)(difference + 0x100000000L);
						borrow = 1;
					}
					else
					{
						target.Words[index] = (uint)difference;
						borrow = 0;
					}
					index++;
				}
				target.WordCount = left.WordCount;
				// Trims top words the subtraction emptied, keeping at least one.
				while (target.Words[target.WordCount - 1] == 0u && target.WordCount > 1)
				{
					target.WordCount--;
				}
				target.IsMontgomeryForm = true;
			}
			if (!left.IsMontgomeryForm && !right.IsMontgomeryForm)
			{
				target.IsMontgomeryForm = !target.IsMontgomeryForm;
			}
		}

		/// <summary>
		/// Schoolbook multiplication: each word of right multiplies all of left, the partial
		/// product is shifted up by that word's index and added into an accumulator. The
		/// accumulator and a scratch value swap roles each step. The smaller value goes on the
		/// right, so the loop runs over fewer words. The sign is negative exactly when the two
		/// signs differ.
		/// </summary>
		public static void Multiply(LargeInteger2 left, LargeInteger2 right, ref LargeInteger2 result)
		{
			if (left.WordCount > MaxWordCount || right.WordCount > MaxWordCount)
			{
				throw new CipherException(OverflowMessage);
			}
			// A zero operand gives 0 straight away. The result flag is still set from the inputs
			// after the early return is skipped, so a zero result exits here with its flag
			// unchanged.
			if (IsZero(left) || IsZero(right))
			{
				SetZero(result);
				return;
			}
			// The one-element arrays act as swappable slots, so Add can write into the scratch
			// slot while the running total sits in the other.
			LargeInteger2[] product = new LargeInteger2[]
			{
				result
			};
			if (IsGreater(right, left) && !IsEqualTo(left, right))
			{
				Multiply(right, left, ref product[0]);
				result = product[0];
			}
			else
			{
				LargeInteger2 partial = new LargeInteger2();
				LargeInteger2[] next = new LargeInteger2[]
				{
					new LargeInteger2()
				};
				product[0] = result;
				LargeInteger2 originalNext = next[0];
				SetZero(product[0]);
				SetZero(partial);
				SetZero(next[0]);
				int index = 0;
				while (index < right.WordCount)
				{
					MultiplyByWord(left, right.Words[index], partial);
					ShiftWords(partial, index);
					Add(product[0], partial, next[0]);
					Swap(product, next);
					index++;
				}
				result = product[0];
				// After an odd number of swaps, product holds the scratch object. The total is
				// then copied into the caller's original result object, and the slots are swapped
				// back, so the ref returns the object the caller passed in.
				if (originalNext != next[0])
				{
					CopyFrom(ref next[0], product[0]);
					Swap(next, product);
					result = product[0];
				}
			}
			if (left.IsMontgomeryForm ^ right.IsMontgomeryForm)
			{
				result.IsMontgomeryForm = false;
			}
			else
			{
				result.IsMontgomeryForm = true;
			}
			Normalize(result);
		}

		/// <summary>
		/// Drops zero words from the top, always keeping at least one, so that word-count
		/// comparisons reflect the value.
		/// </summary>
		public static void Normalize(LargeInteger2 value)
		{
			if (value.WordCount > MaxWordCount)
			{
				throw new CipherException(OverflowMessage);
			}
			int index = value.WordCount - 1;
			while (index > 0 && value.Words[index] == 0u)
			{
				index--;
			}
			value.WordCount = index + 1;
		}

		/// <summary>
		/// Exchanges the objects held in two one-element arrays. It is used to swap a result slot
		/// with a scratch slot without copying words.
		/// </summary>
		public static void Swap(LargeInteger2[] first, LargeInteger2[] second)
		{
			LargeInteger2 temp = first[0];
			first[0] = second[0];
			second[0] = temp;
		}

		/// <summary>
		/// A count below 1, a single zero word, or any run of all-zero words counts as zero,
		/// whatever the sign flag.
		/// </summary>
		public static bool IsZero(LargeInteger2 value)
		{
			if (value.WordCount < 1 || (value.WordCount == 1 && value.Words[0] == 0u))
			{
				return true;
			}
			if (value.WordCount > MaxWordCount)
			{
				throw new CipherException(OverflowMessage);
			}
			int index = 0;
			while (index < value.WordCount)
			{
				if (value.Words[index] != 0u)
				{
					return false;
				}
				index++;
			}
			return true;
		}

		/// <summary>
		/// Reads bit number bit, counting from 0. A negative bit number reads as 0.
		/// </summary>
		public static bool TestBit(LargeInteger2 value, int bit)
		{
			if (bit < 0)
			{
				return false;
			}
			return ((long)value.Words[bit >> 5] & (1L << (bit & 0x1f))) != 0L;
		}

		/// <summary>
		/// Compares magnitudes only, ignoring the sign flag. Word counts are compared first, so
		/// both values must be normalized for the result to follow their numeric order. Equal
		/// values return false.
		/// </summary>
		public static bool IsGreater(LargeInteger2 left, LargeInteger2 right)
		{
			if (left.WordCount > MaxWordCount || right.WordCount > MaxWordCount)
			{
				throw new CipherException(OverflowMessage);
			}
			int leftCount = left.WordCount;
			int rightCount = right.WordCount;
			if (leftCount == rightCount)
			{
				int index = leftCount - 1;
				while (index > 0 && left.Words[index] == right.Words[index])
				{
					index--;
				}
				return left.Words[index] > right.Words[index];
			}
			return leftCount > rightCount;
		}

		/// <summary>
		/// Equal only when counts and every word match and the sign flags agree. The exception is
		/// zero, where a differing flag is ignored.
		/// </summary>
		public static bool IsEqualTo(LargeInteger2 left, LargeInteger2 right)
		{
			if (left.WordCount > MaxWordCount || right.WordCount > MaxWordCount)
			{
				throw new CipherException(OverflowMessage);
			}
			if (left.WordCount != right.WordCount)
			{
				return false;
			}
			if ((left.IsMontgomeryForm ^ right.IsMontgomeryForm) && (!IsZero(left) || !IsZero(right)))
			{
				return false;
			}
			int index = 0;
			while (index < left.WordCount)
			{
				if (left.Words[index] != right.Words[index])
				{
					return false;
				}
				index++;
			}
			return true;
		}

		public static bool IsEven(LargeInteger2 value)
		{
			if ((value.Words[0] & 0x1u) == 0u)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Sets the value to 0 and clears all words. The sign flag is left as it was.
		/// </summary>
		public static void SetZero(LargeInteger2 value)
		{
			value.Words[0] = 0u;
			value.WordCount = 1;
			for (int index = 1; index < MaxWordCount; index++)
			{
				value.Words[index] = 0u;
			}
		}

		/// <summary>
		/// Copies words, count and sign flag into the existing target object and zeroes the words
		/// above the count. The target object itself is not replaced.
		/// </summary>
		public static void CopyFrom(ref LargeInteger2 target, LargeInteger2 source)
		{
			if (source.WordCount > MaxWordCount)
			{
				throw new CipherException(OverflowMessage);
			}
			ArrayUtil.Copy(source.Words, 0, target.Words, 0, source.WordCount);
			target.WordCount = source.WordCount;
			target.IsMontgomeryForm = source.IsMontgomeryForm;
			int index = target.WordCount;
			while (index < MaxWordCount)
			{
				target.Words[index] = 0u;
				index++;
			}
		}

		/// <summary>
		/// Finds the top non-zero word, then counts its significant bits. Example: words [x, 1]
		/// give 32 + 1 = 33, and a single word 5 gives 3.
		/// </summary>
		public static int BitLength(LargeInteger2 value)
		{
			if (value.WordCount > MaxWordCount)
			{
				throw new CipherException(OverflowMessage);
			}
			int index = value.WordCount - 1;
			while (index > 1 && value.Words[index] == 0u)
			{
				index--;
			}
			uint top = value.Words[index];
			index <<= 5;
			while (top > 0u)
			{
				top >>= 1;
				index++;
			}
			return index;
		}

		/// <summary>
		/// Multiplies by 2^(32 * words) in place. Words are moved from the top down and the vacated
		/// low words are cleared.
		/// </summary>
		public static void ShiftWords(LargeInteger2 value, int words)
		{
			if (value.WordCount + words > MaxWordCount)
			{
				throw new CipherException(OverflowMessage);
			}
			if (words == 0)
			{
				return;
			}
			int index = value.WordCount - 1;
			while (index >= 0)
			{
				value.Words[words + index] = value.Words[index];
				index--;
			}
			index = 0;
			while (index < words)
			{
				value.Words[index] = 0u;
				index++;
			}
			value.WordCount += words;
		}

		/// <summary>
		/// Restoring binary long division: dividend bits are fed in from the top, each into the low
		/// end of the running remainder, and the divisor is taken away whenever the remainder
		/// reaches it. Example: 13 mod 5 goes through 1, 3, 6 to 1, then 3, giving 3.
		/// </summary>
		public static void Remainder(LargeInteger2 dividend, LargeInteger2 divisor, ref LargeInteger2 remainder)
		{
			if (dividend.WordCount > MaxWordCount || divisor.WordCount > MaxWordCount || divisor.WordCount > MaxWordCount)
			{
				throw new CipherException(OverflowMessage);
			}
			if (IsZero(divisor))
			{
				throw new CipherException(DivideByZeroMessage);
			}
			LargeInteger2 difference = new LargeInteger2();
			// The remainder is built in place inside the caller's object, so it must not be the
			// same object as dividend or divisor.
			SetZero(remainder);
			int bit = BitLength(dividend);
			while (bit >= 1)
			{
				ShiftLeft(remainder);
				remainder.Words[0] = remainder.Words[0] | (uint)GetBit(dividend, bit);
				if (IsGreater(remainder, divisor))
				{
					Subtract(remainder, divisor, difference);
					CopyFrom(ref remainder, difference);
				}
				else if (IsEqualTo(remainder, divisor))
				{
					SetZero(remainder);
				}
				bit--;
			}
		}

		/// <summary>
		/// Multiplies value by one 32-bit word and writes the product to result, with one extra
		/// word for a final carry, then trims zero top words.
		/// </summary>
		public static void MultiplyByWord(LargeInteger2 value, uint multiplier, LargeInteger2 result)
		{
			if (value.WordCount > MaxWordCount)
			{
				throw new CipherException(OverflowMessage);
			}
			uint carry = 0u;
			int index = 0;
			while (index < value.WordCount)
			{
				// A 32-by-32-bit product plus the carry can reach 2^64 - 2^32, which is past
				// long.MaxValue and wraps negative. Shifting right by 32 and casting to uint still
				// yields the correct high word, which is why a negative product is handled here
				// too.
				long product = (value.Words[index] & 0xffffffffL) * (multiplier & 0xffffffffL) + (carry & 0xffffffffL);
				if (product > 4294967295L || product < 0L)
				{
					carry = (uint)(product >> 32);
					product &= 4294967295L;
				}
				else
				{
					carry = 0u;
				}
				result.Words[index] = (uint)product;
				index++;
			}
			if (carry != 0u)
			{
				if (value.WordCount >= MaxWordCount)
				{
					throw new CipherException(OverflowMessage);
				}
				result.Words[value.WordCount] = carry;
				result.WordCount = value.WordCount + 1;
			}
			else
			{
				result.WordCount = value.WordCount;
			}
			index = result.WordCount - 1;
			while (index > 0 && result.Words[index] == 0u)
			{
				index--;
			}
			result.WordCount = index + 1;
		}

		/// <summary>
		/// Computes baseValue^exponent mod modulus in Montgomery form with R = 2^(32 * size), where
		/// size is the modulus word count. The modulus must be odd. For an even modulus, the method
		/// returns without writing result. The words of baseValue above its count, up to size, are
		/// zeroed in place.
		/// </summary>
		public static void ModPow(LargeInteger2 baseValue, LargeInteger2 exponent, LargeInteger2 modulus, ref LargeInteger2 result)
		{
			if (baseValue.WordCount > MaxWordCount || exponent.WordCount > MaxWordCount || modulus.WordCount > MaxWordCount)
			{
				throw new CipherException(OverflowMessage);
			}
			if (IsZero(modulus))
			{
				throw new CipherException(DivideByZeroMessage);
			}
			if (IsEven(modulus))
			{
				return;
			}
			LargeInteger2[] current = new LargeInteger2[1];
			LargeInteger2[] scratch = new LargeInteger2[1];
			LargeInteger2 radix = new LargeInteger2();
			current[0] = new LargeInteger2();
			scratch[0] = new LargeInteger2();
			LargeInteger2 montgomeryBase = new LargeInteger2();
			// radix is set to 2^32, so that ModInverse works modulo one word on the low word of
			// the modulus.
			radix.WordCount = 2;
			radix.Words[0] = 0u;
			radix.Words[1] = 1u;
			current[0].Words[0] = modulus.Words[0];
			ModInverse(current[0], radix, ref montgomeryBase, ref scratch[0]);
			// The inverse's low word is negated modulo 2^32. MontgomeryMultiply needs exactly the
			// negated inverse of the modulus low word, so that each added multiple of the modulus
			// clears the lowest word.
			uint factor = uint.MaxValue - scratch[0].Words[0] + 1u;
			int index;
			int size = modulus.WordCount;
			// radix now becomes R = 2^(32 * size).
			radix.WordCount = size + 1;
			radix.Words[radix.WordCount - 1] = 1u;
			index = 0;
			while (index < size)
			{
				radix.Words[index] = 0u;
				index++;
			}
			index = baseValue.WordCount;
			while (index < size)
			{
				baseValue.Words[index] = 0u;
				index++;
			}
			// R mod modulus is formed and multiplied by the base, and the product is reduced mod
			// modulus. This gives the base in Montgomery form: base * R mod modulus.
			Remainder(radix, modulus, ref current[0]);
			Multiply(current[0], baseValue, ref scratch[0]);
			Remainder(scratch[0], modulus, ref montgomeryBase);
			index = montgomeryBase.WordCount;
			while (index < size)
			{
				montgomeryBase.Words[index] = 0u;
				index++;
			}
			montgomeryBase.WordCount = size;
			CopyFrom(ref current[0], montgomeryBase);
			// Square-and-multiply from the top: current already stands for the highest exponent
			// bit, so the loop starts one bit lower, using GetBit's 1-based numbering. Each step
			// squares, then multiplies by the base when the bit is 1. When the bit is 0, the
			// squared value is swapped into current.
			index = BitLength(exponent) - 1;
			while (index >= 1)
			{
				MontgomeryMultiply(current[0], current[0], modulus, factor, size, ref scratch[0]);
				if (GetBit(exponent, index) == 1)
				{
					MontgomeryMultiply(scratch[0], montgomeryBase, modulus, factor, size, ref current[0]);
				}
				else
				{
					Swap(current, scratch);
				}
				index--;
			}
			// Multiplying by plain 1 in Montgomery form divides by R once, which turns the result
			// back into an ordinary residue.
			scratch[0].WordCount = 1;
			scratch[0].Words[0] = 1u;
			index = 1;
			while (index < size)
			{
				scratch[0].Words[index] = 0u;
				index++;
			}
			MontgomeryMultiply(current[0], scratch[0], modulus, factor, size, ref result);
			Normalize(result);
		}

		/// <summary>
		/// Binary extended gcd of first and second. Common factors of 2 are removed into scale
		/// first. The loop keeps left = leftA * second + leftB * first and right = rightA * second
		/// + rightB * first, halving and subtracting until left is 0. Then right holds the odd part
		/// of the gcd. gcdResult gets scale * right. coefficientResult gets rightB, raised by
		/// adding second until non-negative. For an odd first and second = 2^32, the gcd is 1 and
		/// the coefficient is first's inverse mod 2^32.
		/// </summary>
		public static void ModInverse(LargeInteger2 first, LargeInteger2 second, ref LargeInteger2 gcdResult, ref LargeInteger2 coefficientResult)
		{
			if (second.WordCount > MaxWordCount || first.WordCount > MaxWordCount)
			{
				throw new CipherException(OverflowMessage);
			}
			if (IsZero(second) || IsZero(first))
			{
				throw new CipherException(DivideByZeroMessage);
			}
			LargeInteger2 secondCopy = new LargeInteger2();
			LargeInteger2 firstCopy = new LargeInteger2();
			LargeInteger2 left = new LargeInteger2();
			LargeInteger2 right = new LargeInteger2();
			LargeInteger2 factor = new LargeInteger2();
			LargeInteger2 coefficient = new LargeInteger2();
			LargeInteger2[] temp = new LargeInteger2[]
			{
				new LargeInteger2()
			};
			LargeInteger2[] leftA = new LargeInteger2[]
			{
				new LargeInteger2()
			};
			LargeInteger2[] leftB = new LargeInteger2[]
			{
				new LargeInteger2()
			};
			LargeInteger2[] rightA = new LargeInteger2[]
			{
				new LargeInteger2()
			};
			LargeInteger2[] rightB = new LargeInteger2[]
			{
				coefficient
			};
			LargeInteger2[] scale = new LargeInteger2[1];
			CopyFrom(ref secondCopy, second);
			CopyFrom(ref firstCopy, first);
			scale[0] = factor;
			scale[0].WordCount = 1;
			scale[0].Words[0] = 1u;
			while (IsEven(secondCopy) && IsEven(firstCopy))
			{
				ShiftRight(secondCopy);
				ShiftRight(firstCopy);
				ShiftLeft(scale[0]);
			}
			CopyFrom(ref left, secondCopy);
			CopyFrom(ref right, firstCopy);
			SetZero(leftB[0]);
			SetZero(rightA[0]);
			rightB[0].WordCount = 1;
			rightB[0].Words[0] = 1u;
			do
			{
				while (IsEven(left))
				{
					ShiftRight(left);
					// Halving left must also halve its coefficients. If either is odd, first is
					// added to A and second taken from B, which keeps the invariant and makes both
					// even.
					if (IsEven(leftA[0]) && IsEven(leftB[0]))
					{
						ShiftRight(leftA[0]);
						ShiftRight(leftB[0]);
					}
					else
					{
						Add(leftA[0], firstCopy, temp[0]);
						Swap(leftA, temp);
						ShiftRight(leftA[0]);
						Subtract(leftB[0], secondCopy, temp[0]);
						Swap(leftB, temp);
						ShiftRight(leftB[0]);
					}
				}
				while (IsEven(right))
				{
					ShiftRight(right);
					if (IsEven(rightA[0]) && IsEven(rightB[0]))
					{
						ShiftRight(rightA[0]);
						ShiftRight(rightB[0]);
					}
					else
					{
						Add(rightA[0], firstCopy, temp[0]);
						Swap(rightA, temp);
						ShiftRight(rightA[0]);
						Subtract(rightB[0], secondCopy, temp[0]);
						Swap(rightB, temp);
						ShiftRight(rightB[0]);
					}
				}
				// The bitwise | runs both comparisons, which together mean left >= right. The
				// smaller value is then taken from the larger, along with its coefficients, so
				// both equations still hold.
				if (IsGreater(left, right) | IsEqualTo(left, right))
				{
					Subtract(left, right, left);
					Subtract(leftA[0], rightA[0], temp[0]);
					Swap(leftA, temp);
					Subtract(leftB[0], rightB[0], temp[0]);
					Swap(leftB, temp);
				}
				else
				{
					Subtract(right, left, right);
					Subtract(rightA[0], leftA[0], temp[0]);
					Swap(rightA, temp);
					Subtract(rightB[0], leftB[0], temp[0]);
					Swap(rightB, temp);
				}
			}
			while (!IsZero(left));
			// scale still holds the common power of two; multiplying it back gives the full gcd.
			Multiply(scale[0], right, ref temp[0]);
			Swap(scale, temp);
			// After the swaps, the names factor and coefficient are pointed at the objects that
			// now hold the results, which are then copied out.
			if (scale[0] != factor)
			{
				factor = scale[0];
			}
			while (!rightB[0].IsMontgomeryForm)
			{
				Add(rightB[0], second, temp[0]);
				Swap(temp, rightB);
			}
			if (coefficient != rightB[0])
			{
				coefficient = rightB[0];
			}
			CopyFrom(ref gcdResult, factor);
			CopyFrom(ref coefficientResult, coefficient);
		}

		/// <summary>
		/// Multiplies left by right and divides by 2^(32 * size) modulo modulus, word by word. For
		/// each word of left, it adds leftWord * right plus quotient * modulus into result. The
		/// quotient is chosen so the low word becomes zero, and result moves down one word. result
		/// holds size + 1 words while working and must not be the same object as left or right. It
		/// ends with at most one subtraction of modulus.
		/// </summary>
		public static void MontgomeryMultiply(LargeInteger2 left, LargeInteger2 right, LargeInteger2 modulus, uint factor, int size, ref LargeInteger2 result)
		{
			if (left.WordCount > MaxWordCount || right.WordCount > MaxWordCount || modulus.WordCount > MaxWordCount || size >= (int)MaxWordCount)
			{
				throw new CipherException(OverflowMessage);
			}
			if (IsZero(modulus))
			{
				throw new CipherException(DivideByZeroMessage);
			}
			int index = 0;
			while (index < size + 1)
			{
				result.Words[index] = 0u;
				index++;
			}
			uint rightLow = right.Words[0];
			index = 0;
			while (index < size)
			{
				uint leftWord = left.Words[index];
				// uint arithmetic wraps mod 2^32, which gives exactly the low-word quotient.
				uint quotient = (result.Words[0] + leftWord * rightLow) * factor;
				uint carryHigh = 0u;
				uint carryLow = 0u;
				ulong leftProduct = (ulong)leftWord * (right.Words[0] & 0xffffffffUL);
				ulong modulusProduct = (ulong)quotient * (modulus.Words[0] & 0xffffffffUL);
				// Four 32-bit terms cannot overflow a 64-bit sum. The low 32 bits of this first
				// column are zero by the choice of quotient, so they are dropped, which is the
				// one-word shift. The high part becomes carryLow and carryHigh.
				ulong sum = (leftProduct & 0xffffffffUL) + (modulusProduct & 0xffffffffUL) + (result.Words[0] & 0xffffffffUL) + (carryLow & 0xffffffffUL);
				sum = (sum >> 32) + (leftProduct >> 32) + (modulusProduct >> 32) + (carryHigh & 0xffffffffUL);
				carryLow = (uint)sum;
				carryHigh = (uint)(sum >> 32);
				int inner = 1;
				while (inner < size)
				{
					leftProduct = (ulong)leftWord * (right.Words[inner] & 0xffffffffUL);
					modulusProduct = (ulong)quotient * (modulus.Words[inner] & 0xffffffffUL);
					sum = (leftProduct & 0xffffffffUL) + (modulusProduct & 0xffffffffUL) + (result.Words[inner] & 0xffffffffUL) + (carryLow & 0xffffffffUL);
					// Column inner is stored one word lower, finishing the division by 2^32 for
					// this step.
					result.Words[inner - 1] = (uint)sum;
					sum = (sum >> 32) + (leftProduct >> 32) + (modulusProduct >> 32) + (carryHigh & 0xffffffffUL);
					carryLow = (uint)sum;
					carryHigh = (uint)(sum >> 32);
					inner++;
				}
				// The carries are folded into the top two words, so the running value stays within
				// size + 1 words.
				sum = (result.Words[size] & 0xffffffffUL) + (carryLow & 0xffffffffUL);
				result.Words[size - 1] = (uint)sum;
				sum = (sum >> 32) + (carryHigh & 0xffffffffUL);
				result.Words[size] = (uint)sum;
				index++;
			}
			result.WordCount = size + 1;
			Normalize(result);
			// Subtracting modulus once brings a result above modulus back into range.
			if (IsGreater(result, modulus))
			{
				Subtract(result, modulus, result);
			}
			// The count is fixed at size, as ModPow expects, and may include zero top words.
			result.WordCount = size;
		}
	}
}
