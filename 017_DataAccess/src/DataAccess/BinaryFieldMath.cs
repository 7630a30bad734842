/*
 * Reduces a number of up to sixteen 32-bit words to eight words no greater than modulus. It sets
 * the low eight words as the starting result. It then builds fixed eight-word rearrangements of
 * the high words 8 to 15 in the scratch number term. Some are added to the result, two of them
 * twice, and others are subtracted. Finally it subtracts modulus until the result no longer
 * exceeds it and copies the answer back into value.
 */
namespace DataAccess
{
	internal sealed partial class BinaryFieldMath
	{
		/// <summary>
		/// result and term are scratch numbers whose earlier contents are overwritten, and
		/// value.Words must have room for 16 entries.
		/// </summary>
		public static void ExpandWords(BigNumber2 value, BigNumber2 modulus, BigNumber2 result, BigNumber2 term)
		{
			int i;
			// Zero-fills from value.Length through word 15, so a shorter input reads as a 16-word
			// number with zero high words.
			for (i = value.Length; i < 16; i++)
			{
				value.Words[i] = 0u;
			}

			// Additions here do no reduction, so result can exceed modulus until the final loop.
			result.Length = 8;
			term.Length = 8;
			result.Words[0] = value.Words[0];
			result.Words[1] = value.Words[1];
			result.Words[2] = value.Words[2];
			result.Words[3] = value.Words[3];
			result.Words[4] = value.Words[4];
			result.Words[5] = value.Words[5];
			result.Words[6] = value.Words[6];
			result.Words[7] = value.Words[7];

			term.Words[0] = 0u;
			term.Words[1] = 0u;
			term.Words[2] = 0u;
			term.Words[3] = value.Words[11];
			term.Words[4] = value.Words[12];
			term.Words[5] = value.Words[13];
			term.Words[6] = value.Words[14];
			term.Words[7] = value.Words[15];
			// This rearrangement and the next one each count twice, hence the repeated Add.
			BigNumber2.Add(result, term, result);
			BigNumber2.Add(result, term, result);

			term.Words[0] = 0u;
			term.Words[1] = 0u;
			term.Words[2] = 0u;
			term.Words[3] = value.Words[12];
			term.Words[4] = value.Words[13];
			term.Words[5] = value.Words[14];
			term.Words[6] = value.Words[15];
			term.Words[7] = 0u;
			BigNumber2.Add(result, term, result);
			BigNumber2.Add(result, term, result);

			term.Words[0] = value.Words[8];
			term.Words[1] = value.Words[9];
			term.Words[2] = value.Words[10];
			term.Words[3] = 0u;
			term.Words[4] = 0u;
			term.Words[5] = 0u;
			term.Words[6] = value.Words[14];
			term.Words[7] = value.Words[15];
			BigNumber2.Add(result, term, result);

			term.Words[0] = value.Words[9];
			term.Words[1] = value.Words[10];
			term.Words[2] = value.Words[11];
			term.Words[3] = value.Words[13];
			term.Words[4] = value.Words[14];
			term.Words[5] = value.Words[15];
			term.Words[6] = value.Words[13];
			term.Words[7] = value.Words[8];
			BigNumber2.Add(result, term, result);

			term.Words[0] = value.Words[11];
			term.Words[1] = value.Words[12];
			term.Words[2] = value.Words[13];
			term.Words[3] = 0u;
			term.Words[4] = 0u;
			term.Words[5] = 0u;
			term.Words[6] = value.Words[8];
			term.Words[7] = value.Words[10];
			// Trims leading zero words from term before the comparison. For example, if only
			// Words[0] is nonzero, i stops at 0 and Length becomes 1, and an all-zero term also
			// gets Length 1.
			i = 7;
			while (i > 0 && term.Words[i] == 0u)
			{
				i--;
			}
			term.Length = i + 1;
			// Adding modulus first keeps result at least term's size for the subtraction without
			// changing its value modulo modulus.
			if (BigNumber2.IsGreaterThan(term, result))
			{
				BigNumber2.Add(result, modulus, result);
			}
			BigNumber2.Subtract(result, term, result);

			term.Words[0] = value.Words[12];
			term.Words[1] = value.Words[13];
			term.Words[2] = value.Words[14];
			term.Words[3] = value.Words[15];
			term.Words[4] = 0u;
			term.Words[5] = 0u;
			term.Words[6] = value.Words[9];
			term.Words[7] = value.Words[11];
			i = 7;
			while (i > 0 && term.Words[i] == 0u)
			{
				i--;
			}
			term.Length = i + 1;
			if (BigNumber2.IsGreaterThan(term, result))
			{
				BigNumber2.Add(result, modulus, result);
			}
			BigNumber2.Subtract(result, term, result);

			term.Words[0] = value.Words[13];
			term.Words[1] = value.Words[14];
			term.Words[2] = value.Words[15];
			term.Words[3] = value.Words[8];
			term.Words[4] = value.Words[9];
			term.Words[5] = value.Words[10];
			term.Words[6] = 0u;
			term.Words[7] = value.Words[12];
			i = 7;
			while (i > 0 && term.Words[i] == 0u)
			{
				i--;
			}
			term.Length = i + 1;
			if (BigNumber2.IsGreaterThan(term, result))
			{
				BigNumber2.Add(result, modulus, result);
			}
			BigNumber2.Subtract(result, term, result);

			term.Words[0] = value.Words[14];
			term.Words[1] = value.Words[15];
			term.Words[2] = 0u;
			term.Words[3] = value.Words[9];
			term.Words[4] = value.Words[10];
			term.Words[5] = value.Words[11];
			term.Words[6] = 0u;
			term.Words[7] = value.Words[13];
			i = 7;
			while (i > 0 && term.Words[i] == 0u)
			{
				i--;
			}
			term.Length = i + 1;
			if (BigNumber2.IsGreaterThan(term, result))
			{
				BigNumber2.Add(result, modulus, result);
			}
			BigNumber2.Subtract(result, term, result);

			// Length may be stale after the additions and subtractions, so it is trimmed before
			// comparing with modulus.
			i = result.Length - 1;
			while (i > 0 && result.Words[i] == 0u)
			{
				i--;
			}
			result.Length = i + 1;
			// IsGreaterThan is strict, so a result exactly equal to modulus stays unchanged.
			while (BigNumber2.IsGreaterThan(result, modulus))
			{
				BigNumber2.Subtract(result, modulus, result);
			}
			// Writes the reduced result back through value.
			BigNumber2.CopyFrom(ref value, result);
		}
	}
}
