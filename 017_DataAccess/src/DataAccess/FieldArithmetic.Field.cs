using System.Numerics;

namespace DataAccess
{
	internal sealed partial class FieldArithmetic
	{
		// Messages of the hidden string tables, which stay unfilled.
		internal static string errorMessage;
		internal static string errorMessage2;

		// The Ed448 base point (RFC 8032): x and y.
		private static UIntBlock leftDigits = FromInteger(BigInteger.Parse("224580040295924300187604334099896036246789641632564134246125461686950415467406032909029192869357953282578032075146446173674602635247710"));
		private static UIntBlock rightDigits = FromInteger(BigInteger.Parse("298819210078481492676017930443930673437544040154080242095928241372331506189835876003536878655418784733982303233503462500531545062832660"));

		// The two 14-word recoding constants of ProcessBlock's signed 5-bit windows: 2^450 - 1
		// modulo the group order, the even one of it and it plus the order first.
		private static uint[] recodingConstants = RecodingConstants(BigInteger.Pow(2, 450) - 1);

		/// <summary>
		/// result = left * right, with words below 2^29; the inputs are read before result is
		/// written, so result may be one of them.
		/// </summary>
		public static void Multiply(ref UIntBlock result, UIntBlock left, UIntBlock right)
		{
			uint[] a = ToWords(left);
			uint[] b = ToWords(right);
			ulong[] product = new ulong[32];
			ulong carry = 0UL;
			for (int k = 0; k < 31; k++)
			{
				ulong sum = carry;
				for (int i = k < 16 ? 0 : k - 15; i <= k && i < 16; i++)
				{
					sum += (ulong)a[i] * b[k - i];
				}
				product[k] = sum & 268435455UL;
				carry = sum >> 28;
			}
			product[31] = carry;
			// 2^448 = 2^224 + 1 modulo p: a word at 16 + j moves to words j and 8 + j, the top
			// ones first so that those landing above word 15 are folded again.
			for (int k = 31; k >= 16; k--)
			{
				product[k - 16] += product[k];
				product[k - 8] += product[k];
			}
			uint[] words = new uint[16];
			for (int i = 0; i < 16; i++)
			{
				words[i] = (uint)product[i];
			}
			FromWords(result, words);
			Reduce(ref result);
		}

		/// <summary>
		/// The inverse square root ComputeProduct takes: value^((p - 3) / 4), PowerForSquareRoot's.
		/// </summary>
		public static void DoubleValue(ref UIntBlock result, UIntBlock value)
		{
			PowerForSquareRoot(ref result, value);
		}

		private static uint[] ToWords(UIntBlock value)
		{
			return new uint[] { value.Word1, value.Word2, value.Word3, value.Word4, value.Word5, value.Word6, value.Word7, value.Word8,
				value.Word9, value.Word10, value.Word11, value.Word12, value.Word13, value.Word14, value.Word15, value.Word16 };
		}

		private static void FromWords(UIntBlock value, uint[] words)
		{
			value.Word1 = words[0]; value.Word2 = words[1]; value.Word3 = words[2]; value.Word4 = words[3];
			value.Word5 = words[4]; value.Word6 = words[5]; value.Word7 = words[6]; value.Word8 = words[7];
			value.Word9 = words[8]; value.Word10 = words[9]; value.Word11 = words[10]; value.Word12 = words[11];
			value.Word13 = words[12]; value.Word14 = words[13]; value.Word15 = words[14]; value.Word16 = words[15];
		}

		private static UIntBlock FromInteger(BigInteger value)
		{
			uint[] words = new uint[16];
			for (int i = 0; i < 16; i++)
			{
				words[i] = (uint)(value & 268435455);
				value >>= 28;
			}
			UIntBlock result = new UIntBlock();
			FromWords(result, words);
			return result;
		}

		private static uint[] RecodingConstants(BigInteger value)
		{
			BigInteger order = BigInteger.Pow(2, 446) - BigInteger.Parse("13818066809895115352007386748515426880336692474882178609894547503885");
			BigInteger first = value % order;
			BigInteger second = first + order;
			if (!first.IsEven)
			{
				BigInteger odd = first;
				first = second;
				second = odd;
			}
			uint[] words = new uint[28];
			for (int i = 0; i < 14; i++)
			{
				words[i] = (uint)(first >> (32 * i) & uint.MaxValue);
				words[14 + i] = (uint)(second >> (32 * i) & uint.MaxValue);
			}
			return words;
		}
	}
}
