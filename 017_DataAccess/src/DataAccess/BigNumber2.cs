/*
 * Implements fixed-capacity, sign-and-magnitude integer arithmetic over arrays of 32-bit words,
 * with Words[0] the least significant word and Length the count of words in use. The arithmetic is
 * done by static methods that read their operands and write into a caller-supplied instance, so
 * callers allocate and reuse buffers, and some methods are called with the same object as input
 * and output. Comparisons rely on Length being trimmed of high zero words, which ReadBytesInto,
 * Subtract, MultiplyWord and TrimLength maintain. ExtendedGcd ties the pieces together, driving
 * shifts, Add, Subtract, the comparisons and the word-by-word product in ModPow. Out-of-range
 * lengths raise CryptographicException with the messages set up in the static constructor.
 */
namespace DataAccess
{
	using System;
	using System.Security.Cryptography;

	internal sealed class BigNumber2
	{
		/// <summary>
		/// Capacity in words of every Words array (768 words, 24,576 bits); the bounds checks
		/// compare Length or a word index against it.
		/// </summary>
		public static short MaxLength;

		public static string ErrorMessage;

		public static string OverflowMessage;

		public static BigNumber2 Zero;

		/// <summary>
		/// Count of words in use, starting from Words[0]; ShiftLeftOne and ShiftRightOne also write
		/// Words[Length] as scratch before reading it.
		/// </summary>
		public int Length;

		/// <summary>
		/// Magnitude in little-endian word order: Words[i] holds bits 32*i through 32*i+31.
		/// </summary>
		public uint[] Words;

		/// <summary>
		/// Sign flag kept apart from the magnitude; Add and Subtract branch on it and on magnitude
		/// comparisons.
		/// </summary>
		public bool IsPositive;

		public bool Overflowed;

		/// <summary>The words under the name the binary-field code reads them by.</summary>
		public uint[] Digits
		{
			get { return Words; }
		}

		/// <summary>
		/// Zero is built last, after MaxLength is set, because the instance constructor sizes its
		/// array from MaxLength.
		/// </summary>
		static BigNumber2()
		{
			QueryNormalizer2.RegisterResourceResolver();
			MaxLength = (short)768;
			ErrorMessage = TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.TokenKind), 7, 1094129399);
			OverflowMessage = TDS.Core.TDS_Token.DecodeCachedString(typeof(ColumnNullCheckRewriter), 3, 1094129382);
			Zero = new BigNumber2();
		}

		/// <summary>
		/// Allocates a full MaxLength-word buffer and starts it at the value one (Words[0] = 1,
		/// Length 1, positive); callers that need zero call SetZero.
		/// </summary>
		public BigNumber2()
		{
			Words = new uint[(int)MaxLength];
			Words[0] = 1u;
			Length = 1;
			IsPositive = true;
			Overflowed = false;
		}

		/// <summary>
		/// Fills the low length words with values from the random generator, four bytes per word,
		/// and clears every word above them; length must be below MaxLength.
		/// </summary>
		public static void FillRandom(BigNumber2 number, int length)
		{
			if (length >= MaxLength)
			{
				throw new CryptographicException(ErrorMessage);
			}
			object generator = CryptoHelpers.CreateRng(ResponseParser.DecodeStringFromTable(5, 851925185, 'à'));
			byte[] buffer = new byte[4];
			for (int index = 0; index < length; index++)
			{
				CryptoHelpers.FillRandomBuffer(generator as RandomNumberGenerator, buffer);
				number.Words[index] = (uint)StringDecoder.BytesToInt32(buffer);
			}
			number.Length = length;
			number.IsPositive = true;
			for (int index = number.Length; index < MaxLength; index++)
			{
				number.Words[index] = 0u;
			}
		}

		public static void FromByteRange(byte[] data, int offset, int count, BigNumber2 number)
		{
			ReadBytesInto(data, offset, count, number);
		}

		public static void ShiftLeft(BigNumber2 number)
		{
			ShiftLeftOne(number);
		}

		public static void FromBytes(byte[] data, BigNumber2 number)
		{
			ReadBytesInto(data, 0, data.Length, number);
		}

		/// <summary>
		/// Reads count bytes as a big-endian integer: the last four bytes become Words[0], the four
		/// before them Words[1], and any leading one to three bytes form a final partial word.
		/// Example: six bytes 01 02 03 04 05 06 give Words[0] = 0x03040506 and Words[1] = 0x0102,
		/// Length 2. The sign flag is left unchanged.
		/// </summary>
		public static void ReadBytesInto(byte[] data, int offset, int count, BigNumber2 number)
		{
			if (count >> 2 > MaxLength)
			{
				throw new CryptographicException(ErrorMessage);
			}
			number.Length = count >> 2;
			int remaining = count;
			for (int index = 0; index < number.Length; index++)
			{
				number.Words[index] = (uint)((data[offset + remaining - 4] & 255) << 24 | (data[offset + remaining - 3] & 255) << 16)
					| ((data[offset + remaining - 2] & 255u) << 8)
					| (data[offset + remaining - 1] & 255u);
				remaining -= 4;
			}
			if (remaining > 0)
			{
				number.Length++;
				number.Words[number.Length - 1] = 0u;
				for (int shift = 0; remaining > 0; remaining--, shift += 8)
				{
					number.Words[number.Length - 1] |= (uint)((data[offset + remaining - 1] & 255) << shift);
				}
			}
			// Trims high zero words, keeping at least one, so the length comparisons in
			// IsGreaterThan and IsEqual see the true size.
			while (number.Words[number.Length - 1] == 0u && number.Length > 1)
			{
				number.Length--;
			}
		}

		/// <summary>
		/// Reads a bit numbered from one: bit 1 is the lowest bit of Words[0] and bit 33 the lowest
		/// of Words[1], matching the count from BitLength that Divide walks down from.
		/// </summary>
		public static int GetBit(BigNumber2 number, int bit)
		{
			return (int)((number.Words[(bit - 1) >> 5] >> ((bit - 1) & 31)) & 1u);
		}

		/// <summary>
		/// Sets or clears a bit numbered from zero and grows Length when the bit lies above the
		/// current top word; clearing does not shrink Length.
		/// </summary>
		public static void SetBit(BigNumber2 number, int bit, bool value)
		{
			if (number.Length > MaxLength || bit >> 5 >= MaxLength)
			{
				throw new CryptographicException(ErrorMessage);
			}
			if (value)
			{
				number.Words[bit >> 5] = number.Words[bit >> 5] | (1u << (bit & 31));
			}
			else
			{
				number.Words[bit >> 5] = number.Words[bit >> 5] & ~(1u << (bit & 31));
			}
			if (bit >> 5 >= number.Length)
			{
				number.Length = (bit >> 5) + 1;
			}
		}

		/// <summary>
		/// Doubles the value in place, shifting each word left one bit and pulling in the top bit
		/// of the word below, starting at Words[Length] so the outgoing top bit lands in a fresh
		/// word.
		/// </summary>
		public static void ShiftLeftOne(BigNumber2 number)
		{
			if (number.Length >= MaxLength)
			{
				throw new CryptographicException(ErrorMessage);
			}
			// Clearing the word above the top first makes the carry-out word start at zero, so
			// Length grows only if that bit was set.
			number.Words[number.Length] = 0u;
			for (int index = number.Length; index >= 1; index--)
			{
				number.Words[index] = number.Words[index] << 1 | number.Words[index - 1] >> 31;
			}
			number.Words[0] = number.Words[0] << 1;
			if (number.Words[number.Length] != 0u)
			{
				number.Length++;
			}
		}

		/// <summary>
		/// Writes source shifted left by bits into result one bit at a time: a copy of source is
		/// halved until it is zero, and its lowest bit each round is ORed into result at its
		/// original position plus bits. Example: bits = 40 gives wordShift 1 and bitShift 8; source
		/// bit 30 gets position 38, wraps to 6 with target 3, and lands in Words[2] bit 6, which is
		/// bit 70. Result is cleared over the reachable words first and trimmed at the end.
		/// </summary>
		public static void ShiftLeftBits(BigNumber2 source, int bits, BigNumber2 result)
		{
			int wordShift = bits >> 5;
			int bitShift = bits % 32;
			if (wordShift + source.Length + 1 > MaxLength)
			{
				throw new CryptographicException(ErrorMessage);
			}
			BigNumber2 remaining = new BigNumber2();
			CopyFrom(ref remaining, source);
			for (uint index = 0u; index < wordShift + source.Length + 1; index++)
			{
				result.Words[index] = 0u;
			}
			// IsNonZero returns true for zero, so the loop runs while the copy still has set bits.
			for (uint index = 0u; !IsNonZero(remaining); index++)
			{
				int lowBit = (int)remaining.Words[0] & 1;
				// target is one more than the word index, so the decrement below addresses the
				// word; a position of 32 or more spills into the next word.
				uint target = (uint)((index >> 5) + wordShift + 1L);
				int position = (int)(index % 32u) + bitShift;
				if (position >= 32)
				{
					position -= 32;
					target++;
				}
				result.Words[target - 1u] = result.Words[target - 1u] | (uint)(lowBit << position);
				ShiftRightOne(remaining);
			}
			result.Length = source.Length + wordShift + 1;
			TrimLength(result);
		}

		/// <summary>
		/// Halves the value in place, moving the low bit of each higher word into the top of the
		/// word below; Words[Length] is cleared first so the top word receives a zero bit, and
		/// Length drops by one when the top word empties.
		/// </summary>
		public static void ShiftRightOne(BigNumber2 number)
		{
			if (number.Length > MaxLength)
			{
				throw new CryptographicException(ErrorMessage);
			}
			number.Words[number.Length] = 0u;
			for (int index = 0; index < number.Length; index++)
			{
				number.Words[index] = number.Words[index] >> 1 | number.Words[index + 1] << 31;
			}
			if (number.Words[number.Length - 1] == 0u && number.Length > 1)
			{
				number.Length--;
			}
		}

		/// <summary>
		/// Example: bits = 40 gives wordShift 1 and bitShift 8. Any wordShift of Length or more
		/// yields zero.
		/// </summary>
		public static void ShiftRightBits(BigNumber2 number, int bits)
		{
			if (bits == 0)
			{
				return;
			}
			if (number.Length > MaxLength)
			{
				throw new CryptographicException(ErrorMessage);
			}
			int wordShift = bits >> 5;
			int bitShift = bits & 31;
			if (wordShift >= number.Length)
			{
				number.Length = 1;
				number.Words[0] = 0u;
				return;
			}
			// A whole-word shift is a plain move; the general path below would shift a uint by 32,
			// which C# masks to a shift of zero.
			if (bitShift == 0)
			{
				for (int index = 0; index < number.Length - wordShift; index++)
				{
					number.Words[index] = number.Words[index + wordShift];
				}
				number.Length = number.Length - wordShift;
				return;
			}
			for (int index = 0; index < number.Length - wordShift - 1; index++)
			{
				// Each new word takes the low bits of the next source word up and the high bits of
				// its own source word.
				number.Words[index] = number.Words[index + wordShift + 1] << 32 - bitShift | number.Words[index + wordShift] >> bitShift;
			}
			// The top source word has nothing above it, so it only shifts down.
			number.Words[number.Length - wordShift - 1] = number.Words[number.Length - 1] >> bitShift;
			// The new top word is kept unless it became zero while other words remain.
			if (number.Words[number.Length - wordShift - 1] != 0u || number.Length - wordShift == 1)
			{
				number.Length -= wordShift;
			}
			else
			{
				number.Length = number.Length - wordShift - 1;
			}
		}

		/// <summary>
		/// Adds one 32-bit value to the magnitude and writes the sum into result, copying the
		/// untouched higher words; the sign flag of result is not set here.
		/// </summary>
		public static void AddWord(BigNumber2 number, uint value, BigNumber2 result)
		{
			if (number.Length > MaxLength)
			{
				throw new CryptographicException(ErrorMessage);
			}
			result.Length = number.Length;
			if (number.Length == 0)
			{
				return;
			}
			// No carry out of the low word, e.g. 0xFFFFFFF0 + 0x0F gives 0xFFFFFFFF.
			if (number.Words[0] <= uint.MaxValue - value)
			{
				result.Words[0] = number.Words[0] + value;
				for (int index = 1; index < number.Length; index++)
				{
					result.Words[index] = number.Words[index];
				}
				return;
			}
			// The low word wraps here; the carry then turns each all-ones word above into zero
			// until a word can absorb it.
			result.Words[0] = number.Words[0] + value;
			int position = 1;
			while (position < number.Length && number.Words[position] == uint.MaxValue)
			{
				result.Words[position] = 0u;
				position++;
			}
			// When the carry stops inside the number, the higher words are copied unchanged.
			if (position < number.Length)
			{
				result.Words[position] = number.Words[position] + 1u;
				for (position++; position < number.Length; position++)
				{
					result.Words[position] = number.Words[position];
				}
				return;
			}
			// The carry passed every word, so a new top word of one is appended, e.g. 0xFFFFFFFF +
			// 1 gives Words {0, 1} with Length 2.
			if (result.Length >= MaxLength)
			{
				throw new CryptographicException(ErrorMessage);
			}
			result.Words[position] = 1u;
			result.Length++;
		}

		/// <summary>
		/// Adds signed values. Mixed signs go to Subtract with the negative operand's flag set
		/// positive for the call and restored afterward, unless that operand is also the result,
		/// whose sign Subtract just set. With like signs, the longer operand is put first and
		/// magnitudes are added word by word with a carry; the result is negative only when both
		/// inputs are.
		/// </summary>
		public static void Add(BigNumber2 left, BigNumber2 right, BigNumber2 result)
		{
			if (left.Length > MaxLength || right.Length > MaxLength)
			{
				throw new CryptographicException(ErrorMessage);
			}
			if (left.IsPositive && !right.IsPositive)
			{
				right.IsPositive = true;
				Subtract(left, right, result);
				if ((object)right != (object)result)
				{
					right.IsPositive = false;
				}
				return;
			}
			if (!left.IsPositive && right.IsPositive)
			{
				left.IsPositive = true;
				Subtract(right, left, result);
				if ((object)left != (object)result)
				{
					left.IsPositive = false;
				}
				return;
			}
			if (left.Length < right.Length)
			{
				Add(right, left, result);
				return;
			}
			int carry = 0;
			long sum = 0L;
			bool bothNegative = !left.IsPositive && !right.IsPositive;
			result.IsPositive = true;
			int index;
			for (index = 0; index < right.Length; index++)
			{
				// Words are widened to long so two words plus carry, at most 2^33 - 1, fit;
				// subtracting 2^32 keeps the low word and records the carry.
				sum = (left.Words[index] & 4294967295L) + (right.Words[index] & 4294967295L) + (carry & 4294967295L);
				if (sum > 4294967295L)
				{
					sum -= 4294967296L;
					carry = 1;
				}
				else
				{
					carry = 0;
				}
				result.Words[index] = (uint)sum;
			}
			// Words of the longer operand above the shorter one only absorb the carry.
			for (index = right.Length; index < left.Length; index++)
			{
				sum = (left.Words[index] & 4294967295L) + (carry & 4294967295L);
				if (sum > 4294967295L)
				{
					sum -= 4294967296L;
					carry = 1;
				}
				else
				{
					carry = 0;
				}
				result.Words[index] = (uint)sum;
			}
			if (carry > 0)
			{
				if (left.Length >= MaxLength)
				{
					throw new CryptographicException(ErrorMessage);
				}
				result.Words[left.Length] = 1u;
				result.Length = left.Length + 1;
			}
			else
			{
				result.Length = left.Length;
			}
			if (bothNegative)
			{
				result.IsPositive = false;
			}
		}

		/// <summary>
		/// Subtracts signed values. Mixed signs become an addition of magnitudes carrying the sign
		/// of left, and two negatives become right minus left on their magnitudes, with flags
		/// restored as in Add. For two positives, a larger right is handled by swapping and
		/// negating; otherwise words are subtracted with a borrow and the result trimmed.
		/// </summary>
		public static void Subtract(BigNumber2 left, BigNumber2 right, BigNumber2 result)
		{
			if (left.Length > MaxLength || right.Length > MaxLength)
			{
				throw new CryptographicException(ErrorMessage);
			}
			if (!left.IsPositive && right.IsPositive)
			{
				left.IsPositive = true;
				Add(left, right, result);
				left.IsPositive = false;
				result.IsPositive = false;
				return;
			}
			if (left.IsPositive && !right.IsPositive)
			{
				right.IsPositive = true;
				Add(left, right, result);
				right.IsPositive = false;
				result.IsPositive = true;
				return;
			}
			if (!left.IsPositive && !right.IsPositive)
			{
				left.IsPositive = true;
				right.IsPositive = true;
				Subtract(right, left, result);
				if ((object)right != (object)result)
				{
					right.IsPositive = false;
				}
				if ((object)left != (object)result)
				{
					left.IsPositive = false;
				}
				return;
			}
			// IsGreaterThan compares magnitudes only, so this makes the larger one the minuend;
			// e.g. 3 - 5 computes 5 - 3 = 2 and marks it negative.
			if (IsGreaterThan(right, left) && !IsEqual(right, left))
			{
				Subtract(right, left, result);
				result.IsPositive = false;
				return;
			}
			int borrow = 0;
			for (int index = 0; index < left.Length; index++)
			{
				uint subtrahend = index + 1 <= right.Length ? right.Words[index] : 0u;
				long difference = (left.Words[index] & 4294967295L) - (subtrahend & 4294967295L) - (borrow & 4294967295L);
				// The test is done in long so subtrahend plus borrow cannot wrap when the
				// subtrahend is 0xFFFFFFFF; on a borrow, 2^32 is added back to the negative
				// difference.
				if (left.Words[index] >= (long)subtrahend + borrow)
				{
					result.Words[index] = (uint)difference;
					borrow = 0;
				}
				else
				{
					result.Words[index] = (uint)(difference + 4294967296L);
					borrow = 1;
				}
			}
			result.Length = left.Length;
			while (result.Words[result.Length - 1] == 0u && result.Length > 1)
			{
				result.Length--;
			}
			result.IsPositive = true;
			if (!left.IsPositive && !right.IsPositive)
			{
				result.IsPositive = !result.IsPositive;
			}
		}

		/// <summary>
		/// Computes the signed product of left and right into result by schoolbook multiplication:
		/// each word of right multiplies all of left, is shifted up by that word's index and added
		/// to the running sum. A zero operand gives zero, since IsNonZero returns true for zero
		/// values.
		/// </summary>
		public static void ModPow(BigNumber2 left, BigNumber2 right, ref BigNumber2 result)
		{
			if (left.Length > MaxLength || right.Length > MaxLength)
			{
				throw new CryptographicException(ErrorMessage);
			}
			if (IsNonZero(left) || IsNonZero(right))
			{
				SetZero(result);
				return;
			}
			BigNumber2[] current = new BigNumber2[1];
			current[0] = result;
			// The operand with the larger magnitude is made left, so the loop runs over the
			// shorter operand's words.
			if (IsGreaterThan(right, left) && !IsEqual(left, right))
			{
				ModPow(right, left, ref current[0]);
				result = current[0];
			}
			else
			{
				BigNumber2 partial = new BigNumber2();
				BigNumber2[] next = new BigNumber2[1];
				next[0] = new BigNumber2();
				current[0] = result;
				BigNumber2 scratch = next[0];
				SetZero(current[0]);
				SetZero(partial);
				SetZero(next[0]);
				for (int index = 0; index < right.Length; index++)
				{
					MultiplyWord(left, right.Words[index], partial);
					ShiftWordsLeft(partial, index);
					Add(current[0], partial, next[0]);
					// SwapFirst exchanges the running-sum and scratch buffers instead of copying,
					// so after the loop the sum may sit in either the caller's object or the
					// scratch one.
					SwapFirst(current, next);
				}
				result = current[0];
				// After an odd number of swaps the sum sits in the scratch object and next[0]
				// holds the caller's object; the sum is copied back so the caller's own instance
				// carries the product.
				if ((object)scratch != (object)next[0])
				{
					CopyFrom(ref next[0], current[0]);
					SwapFirst(next, current);
					result = current[0];
				}
			}
			// Positive when both signs match, e.g. -2 times -3 is positive.
			result.IsPositive = !(left.IsPositive ^ right.IsPositive);
			TrimLength(result);
		}

		/// <summary>
		/// Lowers Length past high zero words but never below one, so zero is stored as a single
		/// zero word.
		/// </summary>
		public static void TrimLength(BigNumber2 number)
		{
			if (number.Length > MaxLength)
			{
				throw new CryptographicException(ErrorMessage);
			}
			int index = number.Length - 1;
			while (index > 0 && number.Words[index] == 0u)
			{
				index--;
			}
			number.Length = index + 1;
		}

		/// <summary>
		/// The one-element arrays act as swappable references, letting callers rotate buffers
		/// without copying words.
		/// </summary>
		public static void SwapFirst(BigNumber2[] first, BigNumber2[] second)
		{
			BigNumber2 temp = first[0];
			first[0] = second[0];
			second[0] = temp;
		}

		/// <summary>
		/// Returns true when the value is zero, that is when Length is below one or every used word
		/// is zero, and false at the first non-zero word; the loops in ShiftLeftBits and
		/// ExtendedGcd read it this way.
		/// </summary>
		public static bool IsNonZero(BigNumber2 number)
		{
			if (number.Length < 1 || (number.Length == 1 && number.Words[0] == 0u))
			{
				return true;
			}
			if (number.Length > MaxLength)
			{
				throw new CryptographicException(ErrorMessage);
			}
			for (int index = 0; index < number.Length; index++)
			{
				if (number.Words[index] != 0u)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Tests a bit numbered from zero, unlike GetBit; a negative bit number returns false.
		/// </summary>
		public static bool TestBit(BigNumber2 number, int bit)
		{
			if (bit < 0)
			{
				return false;
			}
			return (number.Words[bit >> 5] & (1u << (bit & 31))) != 0u;
		}

		/// <summary>
		/// Compares magnitudes only, ignoring signs: a longer Length wins outright, so both
		/// operands must be trimmed; equal lengths compare from the top word down, and equal values
		/// return false.
		/// </summary>
		public static bool IsGreaterThan(BigNumber2 left, BigNumber2 right)
		{
			if (left.Length > MaxLength || right.Length > MaxLength)
			{
				throw new CryptographicException(ErrorMessage);
			}
			int leftLength = left.Length;
			int rightLength = right.Length;
			if (leftLength != rightLength)
			{
				return leftLength > rightLength;
			}
			int index = leftLength - 1;
			while (index > 0 && left.Words[index] == right.Words[index])
			{
				index--;
			}
			return left.Words[index] > right.Words[index];
		}

		/// <summary>
		/// Lengths must match, signs must match unless both values are zero, and then every used
		/// word must match.
		/// </summary>
		public static bool IsEqual(BigNumber2 left, BigNumber2 right)
		{
			if (left.Length > MaxLength || right.Length > MaxLength)
			{
				throw new CryptographicException(ErrorMessage);
			}
			if (left.Length != right.Length)
			{
				return false;
			}
			if ((left.IsPositive ^ right.IsPositive) && !(IsNonZero(left) && IsNonZero(right)))
			{
				return false;
			}
			int index = 0;
			do
			{
				if (left.Words[index] != right.Words[index])
				{
					return false;
				}
				index++;
			}
			while (index < left.Length);
			return true;
		}

		/// <summary>
		/// Returns true when the lowest bit is clear, that is for even values; the halving loops in
		/// ExtendedGcd run while this holds.
		/// </summary>
		public static bool IsOdd(BigNumber2 number)
		{
			return (number.Words[0] & 1u) == 0u;
		}

		/// <summary>
		/// Clears the whole buffer and sets Length to one; the sign flag is left as it was.
		/// </summary>
		public static void SetZero(BigNumber2 number)
		{
			number.Words[0] = 0u;
			number.Length = 1;
			for (int index = 1; index < MaxLength; index++)
			{
				number.Words[index] = 0u;
			}
		}

		/// <summary>
		/// Copies Length, sign and used words, then clears the rest of target so words above Length
		/// read as zero.
		/// </summary>
		public static void CopyFrom(ref BigNumber2 target, BigNumber2 source)
		{
			if (source.Length > MaxLength)
			{
				throw new CryptographicException(ErrorMessage);
			}
			Array.Copy(source.Words, 0, target.Words, 0, source.Length);
			target.Length = source.Length;
			target.IsPositive = source.IsPositive;
			for (int index = target.Length; index < MaxLength; index++)
			{
				target.Words[index] = 0u;
			}
		}

		/// <summary>
		/// Counts 32 bits per word below the top word plus the position of the top word's highest
		/// set bit. Example: Length 2 with Words[1] = 5 gives 32 + 3 = 35; zero gives 0.
		/// </summary>
		public static int BitLength(BigNumber2 number)
		{
			if (number.Length > MaxLength)
			{
				throw new CryptographicException(ErrorMessage);
			}
			int index = number.Length - 1;
			while (index > 1 && number.Words[index] == 0u)
			{
				index--;
			}
			uint word = number.Words[index];
			index <<= 5;
			while (word != 0u)
			{
				word >>= 1;
				index++;
			}
			return index;
		}

		/// <summary>
		/// Multiplies by 2^(32*words) in place: words move from the top down so none is overwritten
		/// before it is moved, and the vacated low words are cleared.
		/// </summary>
		public static void ShiftWordsLeft(BigNumber2 number, int words)
		{
			if (number.Length + words > MaxLength)
			{
				throw new CryptographicException(ErrorMessage);
			}
			if (words == 0)
			{
				return;
			}
			for (int index = number.Length - 1; index >= 0; index--)
			{
				number.Words[words + index] = number.Words[index];
			}
			for (int index = 0; index < words; index++)
			{
				number.Words[index] = 0u;
			}
			number.Length += words;
		}

		/// <summary>
		/// Leaves dividend modulo divisor in remainder by binary long division; no quotient is
		/// produced. Dividend bits are fed in from the highest, and a partial remainder that
		/// reaches divisor is reduced once, which suffices because it is below twice divisor after
		/// each shift. A zero divisor raises OverflowMessage.
		/// </summary>
		public static void Divide(BigNumber2 dividend, BigNumber2 divisor, ref BigNumber2 remainder)
		{
			if (dividend.Length > MaxLength || divisor.Length > MaxLength)
			{
				throw new CryptographicException(ErrorMessage);
			}
			if (IsNonZero(divisor))
			{
				throw new CryptographicException(OverflowMessage);
			}
			BigNumber2 difference = new BigNumber2();
			SetZero(remainder);
			int bitCount = BitLength(dividend);
			for (int bit = bitCount; bit >= 1; bit--)
			{
				ShiftLeftOne(remainder);
				remainder.Words[0] = remainder.Words[0] | (uint)GetBit(dividend, bit);
				if (IsGreaterThan(remainder, divisor))
				{
					Subtract(remainder, divisor, difference);
					CopyFrom(ref remainder, difference);
				}
				else if (IsEqual(remainder, divisor))
				{
					SetZero(remainder);
				}
			}
		}

		/// <summary>
		/// Multiplies the magnitude by one word into result, carrying the high half of each product
		/// into the next word, then trims high zero words; the result sign is not set.
		/// </summary>
		public static void MultiplyWord(BigNumber2 number, uint factor, BigNumber2 result)
		{
			if (number.Length > MaxLength)
			{
				throw new CryptographicException(ErrorMessage);
			}
			long product;
			uint carry = 0u;
			for (int index = 0; index < number.Length; index++)
			{
				// A word product plus carry can reach 2^64 - 2^32, beyond long's range, so it
				// wraps negative; a negative product is therefore treated as carrying, and the
				// ulong cast recovers the exact high word.
				product = (number.Words[index] & 4294967295L) * (factor & 4294967295L) + (carry & 4294967295L);
				if (product > 4294967295L || product < 0L)
				{
					carry = (uint)((ulong)product >> 32);
					product &= 4294967295L;
				}
				else
				{
					carry = 0u;
				}
				result.Words[index] = (uint)product;
			}
			if (carry != 0u)
			{
				if (number.Length >= MaxLength)
				{
					throw new CryptographicException(ErrorMessage);
				}
				result.Words[number.Length] = carry;
				result.Length = number.Length + 1;
			}
			else
			{
				result.Length = number.Length;
			}
			int top = result.Length - 1;
			while (top > 0 && result.Words[top] == 0u)
			{
				top--;
			}
			result.Length = top + 1;
		}

		/// <summary>
		/// Binary extended Euclid on b and a. Factors of two shared by both are removed and
		/// collected in factor; the odd parts are reduced by halving and subtraction while
		/// coefficient pairs coeffA, coeffB for u and coeffC, coeffD for v are updated alongside.
		/// When u reaches zero, the greatest common divisor, v times factor, goes to c, and coeffD,
		/// adjusted by adding b, goes to d. Either input being zero raises OverflowMessage.
		/// </summary>
		public static void ExtendedGcd(BigNumber2 a, BigNumber2 b, ref BigNumber2 c, ref BigNumber2 d)
		{
			if (b.Length > MaxLength || a.Length > MaxLength)
			{
				throw new CryptographicException(ErrorMessage);
			}
			if (IsNonZero(b) || IsNonZero(a))
			{
				throw new CryptographicException(OverflowMessage);
			}
			BigNumber2 x = new BigNumber2();
			BigNumber2 y = new BigNumber2();
			BigNumber2 u = new BigNumber2();
			BigNumber2 v = new BigNumber2();
			BigNumber2 gcd = new BigNumber2();
			BigNumber2 coefficient = new BigNumber2();
			BigNumber2[] temp = new BigNumber2[1];
			BigNumber2[] coeffA = new BigNumber2[1];
			BigNumber2[] coeffB = new BigNumber2[1];
			BigNumber2[] coeffC = new BigNumber2[1];
			BigNumber2[] coeffD = new BigNumber2[1];
			BigNumber2[] factor = new BigNumber2[1];
			temp[0] = new BigNumber2();
			coeffA[0] = new BigNumber2();
			coeffB[0] = new BigNumber2();
			coeffC[0] = new BigNumber2();
			coeffD[0] = coefficient;
			CopyFrom(ref x, b);
			CopyFrom(ref y, a);
			factor[0] = gcd;
			factor[0].Length = 1;
			factor[0].Words[0] = 1u;
			// IsOdd is true for even values, so this strips factors of two shared by both inputs
			// and doubles factor once for each.
			while (IsOdd(x) && IsOdd(y))
			{
				ShiftRightOne(x);
				ShiftRightOne(y);
				ShiftLeftOne(factor[0]);
			}
			CopyFrom(ref u, x);
			CopyFrom(ref v, y);
			SetZero(coeffB[0]);
			SetZero(coeffC[0]);
			// coeffA starts at one from the constructor and coeffD is set to one, while coeffB and
			// coeffC are zero.
			coeffD[0].Length = 1;
			coeffD[0].Words[0] = 1u;
			do
			{
				// Halves u while even; its coefficients are halved directly when both are even,
				// otherwise y is added to coeffA and x subtracted from coeffB to make them even
				// before halving.
				while (IsOdd(u))
				{
					ShiftRightOne(u);
					if (IsOdd(coeffA[0]) && IsOdd(coeffB[0]))
					{
						ShiftRightOne(coeffA[0]);
						ShiftRightOne(coeffB[0]);
					}
					else
					{
						Add(coeffA[0], y, temp[0]);
						SwapFirst(coeffA, temp);
						ShiftRightOne(coeffA[0]);
						Subtract(coeffB[0], x, temp[0]);
						SwapFirst(coeffB, temp);
						ShiftRightOne(coeffB[0]);
					}
				}
				// The same adjustment with y and x applies to the coefficients of v.
				while (IsOdd(v))
				{
					ShiftRightOne(v);
					if (IsOdd(coeffC[0]) && IsOdd(coeffD[0]))
					{
						ShiftRightOne(coeffC[0]);
						ShiftRightOne(coeffD[0]);
					}
					else
					{
						Add(coeffC[0], y, temp[0]);
						SwapFirst(coeffC, temp);
						ShiftRightOne(coeffC[0]);
						Subtract(coeffD[0], x, temp[0]);
						SwapFirst(coeffD, temp);
						ShiftRightOne(coeffD[0]);
					}
				}
				// Subtracts the smaller of u and v from the larger and updates that value's
				// coefficients the same way; a tie reduces u to zero and ends the loop.
				if (IsGreaterThan(u, v) | IsEqual(u, v))
				{
					Subtract(u, v, u);
					Subtract(coeffA[0], coeffC[0], temp[0]);
					SwapFirst(coeffA, temp);
					Subtract(coeffB[0], coeffD[0], temp[0]);
					SwapFirst(coeffB, temp);
				}
				else
				{
					Subtract(v, u, v);
					Subtract(coeffC[0], coeffA[0], temp[0]);
					SwapFirst(coeffC, temp);
					Subtract(coeffD[0], coeffB[0], temp[0]);
					SwapFirst(coeffD, temp);
				}
			}
			while (!IsNonZero(u));
			// ModPow multiplies, so this scales v by the removed power of two; after the swap the
			// product is in factor[0], and gcd is pointed at whichever instance now holds it.
			ModPow(factor[0], v, ref temp[0]);
			SwapFirst(factor, temp);
			if ((object)factor[0] != (object)gcd)
			{
				gcd = factor[0];
			}
			// Adds b to coeffD, repeating while its sign flag is negative.
			do
			{
				Add(coeffD[0], b, temp[0]);
				SwapFirst(temp, coeffD);
			}
			while (!coeffD[0].IsPositive);
			if ((object)coefficient != (object)coeffD[0])
			{
				coefficient = coeffD[0];
			}
			// The values are copied into the caller's c and d instances rather than replacing
			// them.
			CopyFrom(ref c, gcd);
			CopyFrom(ref d, coefficient);
		}
	}
}
