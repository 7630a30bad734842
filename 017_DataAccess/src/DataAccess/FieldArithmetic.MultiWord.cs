/*
 * Unsigned multi-word arithmetic on little-endian uint arrays, plus routines that chain the
 * class's field helpers over five-slot and two-slot holders. The array routines keep a 64-bit
 * accumulator per word, store its low 32 bits and shift the rest down as the carry (or, in
 * SubtractRows, as a signed borrow) into the next word. NormalizeShift builds on three of them: it
 * folds the bits above a boundary back in with MultiplyScalarAdd, then uses MultiplyRowAdd and
 * SubtractRows to choose between two results by a mask instead of a branch. Any violated
 * precondition raises CryptographicException.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed partial class FieldArithmetic
	{
		public static void ModularMultiply(ref TransformPool target, MethodHolder source)
		{
			Subtract(ref target.Decimals.Primary, source.Second, source.First);
			Add(ref target.Decimals.Secondary, source.First, source.Second);
			Multiply(ref target.Decimals.Tertiary, source.Fifth, source.Fourth);
			MultiplySmall(ref target.Descriptions, target.Decimals.Tertiary, 78164);
			Negate(ref target.Decimals.Tertiary, target.Descriptions);
			Add(ref target.Descriptions, source.Third, source.Third);
		}


		public static void CopyFromContext(ref MethodHolder target, TransformPool source)
		{
			// Fourth and Fifth are written first because the two multiplications that follow read
			// them; reordering would multiply by stale values.
			Add(ref target.Fifth, source.Decimals.Secondary, source.Decimals.Primary);
			Subtract(ref target.Fourth, source.Decimals.Secondary, source.Decimals.Primary);
			Multiply(ref target.First, source.Descriptions, target.Fourth);
			Multiply(ref target.Second, source.Descriptions, target.Fifth);
			Square(ref target.Third, source.Descriptions);
		}


		public static void InitializeOperand(ref MethodHolder target, DecimalHolder source)
		{
			Add(ref target.Second, source.Secondary, source.Primary);
			Subtract(ref target.First, source.Secondary, source.Primary);
			// Third is set to one, and Fourth and Fifth repeat First and Second; ComputeProduct
			// ends by putting its result in this same shape.
			SetOne(target.Third);
			Copy(ref target.Fourth, target.First);
			Copy(ref target.Fifth, target.Second);
		}


		public static void ComputeProduct(ref MethodHolder target, DescriptorHolder source)
		{
			// Second, Third and Fifth are reused as scratch many times, so each step depends on
			// the exact order of the lines before it.
			Square(ref target.Second, source.Third);
			Square(ref target.Third, source.First);
			Subtract(ref target.Fifth, target.Second, target.Third);
			Subtract(ref target.Third, source.Third, source.First);
			Multiply(ref target.Second, target.Third, source.Second);
			Subtract(ref target.Third, source.Third, source.Second);
			Multiply(ref target.First, target.Third, target.Second);
			Multiply(ref target.Fourth, target.First, target.Fifth);
			Multiply(ref target.Second, target.First, target.Fourth);
			DoubleValue(ref target.Fourth, target.Second);
			Multiply(ref target.Fifth, target.First, target.Fourth);
			Square(ref target.First, target.Fourth);
			Multiply(ref target.Fourth, target.Second, target.First);
			Multiply(ref target.First, source.First, target.Fifth);
			Multiply(ref target.Second, source.Second, target.Fifth);
			int correction = -Sign(target.Third);
			AddSmall(ref target.Second, (uint)correction);
			SetOne(target.Third);
			Copy(ref target.Fourth, target.First);
			Copy(ref target.Fifth, target.Second);
		}


		/// <summary>
		/// Cross-multiplies each operand's First and Second by the other's Third and takes the Sign
		/// of each difference; true only when the bitwise AND of the two signs is nonzero, so a
		/// zero from either Sign gives false.
		/// </summary>
		public static bool HasCommonBits(MethodHolder left, MethodHolder right)
		{
			UIntBlock difference = new UIntBlock();
			UIntBlock leftProduct = new UIntBlock();
			UIntBlock rightProduct = new UIntBlock();
			Multiply(ref rightProduct, right.Third, left.First);
			Multiply(ref leftProduct, left.Third, right.First);
			Subtract(ref difference, rightProduct, leftProduct);
			int firstMatch = Sign(difference);
			Multiply(ref rightProduct, right.Third, left.Second);
			Multiply(ref leftProduct, left.Third, right.Second);
			Subtract(ref difference, rightProduct, leftProduct);
			int secondMatch = Sign(difference);
			return (firstMatch & secondMatch) != 0;
		}


		public static int GetBitLength(SegmentHolder segment)
		{
			UIntBlock payloadSquare = new UIntBlock();
			UIntBlock product = new UIntBlock();
			UIntBlock headerSquare = new UIntBlock();
			UIntBlock sum = new UIntBlock();
			Square(ref payloadSquare, segment.Payload);
			Square(ref headerSquare, segment.Header);
			Add(ref sum, headerSquare, payloadSquare);
			// The result is the Sign of headerSquare plus payloadSquare minus one, minus
			// payloadSquare times the negated small multiple of headerSquare.
			SubtractSmall(ref sum, 1);
			MultiplySmall(ref product, headerSquare, 39081);
			Negate(ref headerSquare, product);
			Multiply(ref product, payloadSquare, headerSquare);
			Subtract(ref payloadSquare, sum, product);
			return Sign(payloadSquare);
		}


		public static void ValidateWorkspace(SegmentHolder segment)
		{
			// Overwrites both fields of the segment passed in before checking it; a zero result
			// from GetBitLength throws.
			Copy(ref segment.Header, leftDigits);
			Copy(ref segment.Payload, rightDigits);
			if (GetBitLength(segment) == 0)
				throw new CryptographicException(errorMessage2);
		}


		public static int MultiplyRowAdd(ref uint[] target, uint[] source, int count, uint[] values, int offset, int valueCount, int mask)
		{
			// Adds the masked values to source, then carries through the remaining words; mask -1
			// adds them fully, mask 0 adds nothing. Each word is read before it is written, so
			// target may be the same array as source. Example: 0xFFFFFFFF plus 1 stores 0 and
			// carries 1.
			ulong result = 0;
			int i = 0;
			for (; i < valueCount; ++i)
			{
				result += (ulong)source[i] + (uint)((int)values[(i + offset)] & mask);
				target[i] = (uint)result;
				result >>= 32;
			}
			for (; i < count; ++i)
			{
				result += source[i];
				target[i] = (uint)result;
				result >>= 32;
			}
			return ((int)result);
		}


		public static uint AddVectors(ref uint[] target, uint[] addend, int count)
		{
			ulong result = 0;
			for (int i = 0; i < count; i++)
			{
				result += (ulong)target[i] + addend[i];
				target[i] = (uint)result;
				result >>= 32;
			}
			return (uint)result;
		}


		public static uint SubtractRows(ref uint[] target, int targetOffset, uint[] source, int count, uint[] values, int valueCount, int mask)
		{
			// The long accumulator keeps a borrow: 0 minus 1 stores 0xFFFFFFFF, and the arithmetic
			// shift leaves -1 to subtract from the next word.
			long result = 0;
			int i = 0;
			for (; i < valueCount; ++i)
			{
				result += source[i] - (values[i] & mask);
				target[targetOffset + i] = (uint)result;
				result >>= 32;
			}
			for (; i < count; ++i)
			{
				result += source[i];
				target[targetOffset + i] = (uint)result;
				result >>= 32;
			}
			return (uint)result;
		}


		public static uint MultiplyScalarAdd(ref uint[] target, int offset, int count, uint[] values, int valueCount, uint factor, uint carry)
		{
			ulong result;
			if (valueCount > count)
				throw new CryptographicException(errorMessage2);
			int i = 0;
			for (; i < valueCount; i++)
			{
				result = (factor & 4294967295UL) * values[i] + target[(i + offset)] + carry;
				target[(i + offset)] = (uint)result;
				carry = (uint)(result >> 32);
			}
			for (; i < count; i++)
			{
				result = (carry & 4294967295UL) + target[(i + offset)];
				target[(i + offset)] = (uint)result;
				carry = (uint)(result >> 32);
			}
			return carry;
		}


		public static void NormalizeShift(ref uint[] words, int length, uint topWord, VersionedData context)
		{
			int num = length;
			// topWord must fit below bit Checksum; with Checksum 0 only zero passes.
			if (topWord >= (uint)(1 << (int)context.Checksum))
				throw new CryptographicException(errorMessage2);
			if (length < context.Version)
				throw new CryptographicException(errorMessage2);
			if (context.Version <= 0)
				throw new CryptographicException(errorMessage2);
			int passes = 0;
			// The first two passes stay at num == length, the second merging topWord; after that
			// each pass merges and clears words[num], then moves num down one word.
			do
			{
				uint high = words[num - 1] >> (int)context.Checksum;
				words[num - 1] = words[num - 1] & ((1u << (int)context.Checksum) - 1u);
				// Skipped when Checksum is 0, since C# would mask a shift of 32 to 0.
				if ((context.Checksum != 0) && (passes > 0))
				{
					if (num >= length)
					{
						high |= topWord << 32 - (int)context.Checksum;
					}
					else
					{
						high |= words[num] << 32 - (int)context.Checksum;
						words[num] = 0;
					}
				}
				uint overflow = MultiplyScalarAdd(ref words, num - context.Version, context.Version, context.Payload, context.Length, high, 0);
				if (overflow != 0)
					throw new CryptographicException(errorMessage2);
				passes++;
				if (passes > 1)
					num--;
			}
			while (num >= context.Version);
			// The loop must stop exactly at num == Version - 1.
			if (num + 1 != context.Version)
				throw new CryptographicException(errorMessage2);
			int carry = MultiplyRowAdd(ref words, words, context.Version, context.Payload, 0, context.Length, -1);
			if (context.Checksum != 0)
			{
				carry = (carry << 32 - (int)context.Checksum) + (int)(words[context.Version - 1] >> (int)context.Checksum);
				words[context.Version - 1] = words[context.Version - 1] & ((1u << (int)context.Checksum) - 1u);
			}
			SubtractRows(ref words, 0, words, context.Version, context.Payload, context.Length, carry - 1);
		}
	}
}
