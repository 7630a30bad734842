/*
 * Arithmetic on 448-bit values held in a UIntBlock as sixteen 28-bit limbs, Word1 lowest through
 * Word16 highest. Square and both fixed-power routines are built only from Multiply and Copy, and
 * they chain intermediate powers through local temporaries. MultiplySmall scales by a short factor
 * with its own carry handling, folding anything past the top limb back as 2^448 = 2^224 + 1.
 * DecodeFieldElement unpacks 56 little-endian bytes into limbs and returns a flag from a limb
 * check, and WriteUInt56 writes one 7-byte group back.
 */
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using DataAccess;

namespace DataAccess
{
	internal sealed partial class FieldArithmetic
	{
		/// <summary>
		/// Squaring is a Multiply of element by itself, so it returns exactly what Multiply returns
		/// for two equal operands.
		/// </summary>
		public static void Square(ref UIntBlock result, UIntBlock element)
		{
			FieldArithmetic.Multiply(ref result, element, element);
		}

		/// <summary>
		/// Splits factor into a low 28-bit digit and the next digit (bits 28 up, cut to 32 bits by
		/// the cast), so output limb i gets factorLow times limb i plus factorHigh times limb i−1.
		/// Two accumulators run side by side, one over Word1–Word8 and one over Word9–Word16, and
		/// the step is written out eight times.
		/// </summary>
		public static void MultiplySmall(ref UIntBlock result, UIntBlock element, ulong factor)
		{
			ulong accumLow = 0UL;
			ulong accumHigh = 0UL;
			uint factorHigh = (uint)(factor >> 28);
			uint factorLow = (uint)factor & 268435455U;
			accumLow = (ulong)factorLow * (ulong)element.Word1;
			accumHigh = (ulong)factorLow * (ulong)element.Word9;
			// Limb 0 has no lower neighbour: factorHigh·Word16 sits at 2^448, which is folded into
			// limb 0 and, with Word8's ordinary term, into limb 8 (Word9), treating 2^448 as 2^224
			// + 1.
			accumLow += (ulong)factorHigh * (ulong)element.Word16;
			accumHigh += (ulong)factorHigh * (ulong)(element.Word16 + element.Word8);
			// Each limb keeps its low 28 bits (268435455 is 2^28 − 1), and the rest carries on
			// after the shifts below.
			result.Word1 = (uint)accumLow & 268435455U;
			result.Word9 = (uint)accumHigh & 268435455U;
			accumLow >>= 28;
			accumHigh >>= 28;
			accumLow += (ulong)factorLow * (ulong)element.Word2;
			accumHigh += (ulong)factorLow * (ulong)element.Word10;
			accumLow += (ulong)factorHigh * (ulong)element.Word1;
			accumHigh += (ulong)factorHigh * (ulong)element.Word9;
			result.Word2 = (uint)accumLow & 268435455U;
			result.Word10 = (uint)accumHigh & 268435455U;
			accumLow >>= 28;
			accumHigh >>= 28;
			accumLow += (ulong)factorLow * (ulong)element.Word3;
			accumHigh += (ulong)factorLow * (ulong)element.Word11;
			accumLow += (ulong)factorHigh * (ulong)element.Word2;
			accumHigh += (ulong)factorHigh * (ulong)element.Word10;
			result.Word3 = (uint)accumLow & 268435455U;
			result.Word11 = (uint)accumHigh & 268435455U;
			accumLow >>= 28;
			accumHigh >>= 28;
			accumLow += (ulong)factorLow * (ulong)element.Word4;
			accumHigh += (ulong)factorLow * (ulong)element.Word12;
			accumLow += (ulong)factorHigh * (ulong)element.Word3;
			accumHigh += (ulong)factorHigh * (ulong)element.Word11;
			result.Word4 = (uint)accumLow & 268435455U;
			result.Word12 = (uint)accumHigh & 268435455U;
			accumLow >>= 28;
			accumHigh >>= 28;
			accumLow += (ulong)factorLow * (ulong)element.Word5;
			accumHigh += (ulong)factorLow * (ulong)element.Word13;
			accumLow += (ulong)factorHigh * (ulong)element.Word4;
			accumHigh += (ulong)factorHigh * (ulong)element.Word12;
			result.Word5 = (uint)accumLow & 268435455U;
			result.Word13 = (uint)accumHigh & 268435455U;
			accumLow >>= 28;
			accumHigh >>= 28;
			accumLow += (ulong)factorLow * (ulong)element.Word6;
			accumHigh += (ulong)factorLow * (ulong)element.Word14;
			accumLow += (ulong)factorHigh * (ulong)element.Word5;
			accumHigh += (ulong)factorHigh * (ulong)element.Word13;
			result.Word6 = (uint)accumLow & 268435455U;
			result.Word14 = (uint)accumHigh & 268435455U;
			accumLow >>= 28;
			accumHigh >>= 28;
			accumLow += (ulong)factorLow * (ulong)element.Word7;
			accumHigh += (ulong)factorLow * (ulong)element.Word15;
			accumLow += (ulong)factorHigh * (ulong)element.Word6;
			accumHigh += (ulong)factorHigh * (ulong)element.Word14;
			result.Word7 = (uint)accumLow & 268435455U;
			result.Word15 = (uint)accumHigh & 268435455U;
			accumLow >>= 28;
			accumHigh >>= 28;
			accumLow += (ulong)factorLow * (ulong)element.Word8;
			accumHigh += (ulong)factorLow * (ulong)element.Word16;
			accumLow += (ulong)factorHigh * (ulong)element.Word7;
			accumHigh += (ulong)factorHigh * (ulong)element.Word15;
			result.Word8 = (uint)accumLow & 268435455U;
			result.Word16 = (uint)accumHigh & 268435455U;
			accumLow >>= 28;
			accumHigh >>= 28;
			// Carry out of Word16 is again at 2^448, so it is added both at limb 8, together with
			// the low chain's carry out of Word8, and at limb 0 below. The last carries go into
			// Word10 and Word2 without further propagation, so those two limbs may end slightly
			// above 28 bits.
			accumLow += accumHigh + result.Word9;
			result.Word9 = (uint)accumLow & 268435455U;
			result.Word10 += (uint)(accumLow >> 28);
			accumHigh += result.Word1;
			result.Word1 = (uint)accumHigh & 268435455U;
			result.Word2 += (uint)(accumHigh >> 28);
		}

		/// <summary>
		/// Raises element to a fixed power through a chain of Square and Multiply calls that does
		/// not branch on the value. With x = element: t2 = x^2, t3 = x^3, t2 = x^6, t3 = x^7, three
		/// squarings and a multiply give t1 = x^63, and the next block gives t1 = x^511.
		/// </summary>
		public static void PowerForSquareRoot(ref UIntBlock result, UIntBlock element)
		{
			UIntBlock t1 = new UIntBlock();
			UIntBlock t2 = new UIntBlock();
			UIntBlock t3 = new UIntBlock();
			UIntBlock t4 = new UIntBlock();
			UIntBlock t5 = new UIntBlock();
			FieldArithmetic.Square(ref t2, element);
			FieldArithmetic.Multiply(ref t3, element, t2);
			FieldArithmetic.Square(ref t2, t3);
			FieldArithmetic.Multiply(ref t3, element, t2);
			FieldArithmetic.Square(ref t4, t3);
			FieldArithmetic.Square(ref t5, t4);
			FieldArithmetic.Square(ref t2, t5);
			FieldArithmetic.Multiply(ref t1, t3, t2);
			FieldArithmetic.Square(ref t4, t1);
			FieldArithmetic.Square(ref t5, t4);
			FieldArithmetic.Square(ref t2, t5);
			FieldArithmetic.Multiply(ref t1, t3, t2);
			FieldArithmetic.Square(ref t3, t1);
			// Each pass squares twice, alternating between t5 and t3 so the value is back in t3
			// after every pass; four passes are 8 squarings, so with the square before the loop t3
			// holds t1 raised to 2^9.
			for (int i = 0; i <= 3; i++)
			{
				FieldArithmetic.Square(ref t5, t3);
				FieldArithmetic.Square(ref t3, t5);
			}
			FieldArithmetic.Multiply(ref t2, t3, t1);
			FieldArithmetic.Square(ref t1, t2);
			FieldArithmetic.Multiply(ref t4, element, t1);
			// The later loops keep the same pattern: 9, 18, 18, 55 and 111 passes give 18, 36, 36,
			// 110 and 222 squarings, each preceded by one single Square.
			for (int i = 0; i <= 8; i++)
			{
				FieldArithmetic.Square(ref t5, t4);
				FieldArithmetic.Square(ref t4, t5);
			}
			FieldArithmetic.Multiply(ref t3, t2, t4);
			FieldArithmetic.Square(ref t1, t3);
			for (int i = 0; i <= 17; i++)
			{
				FieldArithmetic.Square(ref t5, t1);
				FieldArithmetic.Square(ref t1, t5);
			}
			FieldArithmetic.Multiply(ref t2, t3, t1);
			FieldArithmetic.Square(ref t1, t2);
			for (int i = 0; i <= 17; i++)
			{
				FieldArithmetic.Square(ref t5, t1);
				FieldArithmetic.Square(ref t1, t5);
			}
			FieldArithmetic.Multiply(ref t2, t3, t1);
			FieldArithmetic.Square(ref t1, t2);
			for (int i = 0; i <= 54; i++)
			{
				FieldArithmetic.Square(ref t5, t1);
				FieldArithmetic.Square(ref t1, t5);
			}
			FieldArithmetic.Multiply(ref t3, t2, t1);
			FieldArithmetic.Square(ref t1, t3);
			FieldArithmetic.Multiply(ref t2, t1, element);
			FieldArithmetic.Square(ref t1, t2);
			for (int i = 0; i <= 110; i++)
			{
				FieldArithmetic.Square(ref t5, t1);
				FieldArithmetic.Square(ref t1, t5);
			}
			FieldArithmetic.Multiply(ref result, t3, t1);
		}

		/// <summary>
		/// Computes a fixed power of element with the same chain shape as PowerForSquareRoot but a
		/// different start and finish. It begins from t1 = x^2, so every intermediate power is even
		/// until the last Multiply by element. Trace: t5 = x^4, t4 = x^6, t5 = x^12, t4 = x^14,
		/// three squarings give x^112, and t3 = x^126.
		/// </summary>
		public static void Invert(ref UIntBlock result, UIntBlock element)
		{
			UIntBlock t1 = new UIntBlock();
			UIntBlock t2 = new UIntBlock();
			UIntBlock t3 = new UIntBlock();
			UIntBlock t4 = new UIntBlock();
			UIntBlock t5 = new UIntBlock();
			UIntBlock t6 = new UIntBlock();
			FieldArithmetic.Square(ref t1, element);
			FieldArithmetic.Square(ref t5, t1);
			FieldArithmetic.Multiply(ref t4, t1, t5);
			FieldArithmetic.Square(ref t5, t4);
			FieldArithmetic.Multiply(ref t4, t1, t5);
			FieldArithmetic.Square(ref t5, t4);
			FieldArithmetic.Square(ref t6, t5);
			FieldArithmetic.Square(ref t5, t6);
			FieldArithmetic.Multiply(ref t3, t4, t5);
			FieldArithmetic.Square(ref t5, t3);
			FieldArithmetic.Square(ref t6, t5);
			FieldArithmetic.Square(ref t5, t6);
			FieldArithmetic.Multiply(ref t3, t4, t5);
			FieldArithmetic.Square(ref t5, t3);
			// One counter is declared here and reused by every loop below.
			int i = 0;
			while (i <= 3)
			{
				FieldArithmetic.Square(ref t6, t5);
				FieldArithmetic.Square(ref t5, t6);
				i++;
			}
			FieldArithmetic.Multiply(ref t4, t3, t5);
			FieldArithmetic.Square(ref t5, t4);
			FieldArithmetic.Multiply(ref t3, t1, t5);
			// Copy takes the place of a squaring here, so the 18 squarings raise t3 to 2^18 rather
			// than 2^19.
			FieldArithmetic.Copy(ref t5, t3);
			for (i = 0; i <= 8; i++)
			{
				FieldArithmetic.Square(ref t6, t5);
				FieldArithmetic.Square(ref t5, t6);
			}
			FieldArithmetic.Multiply(ref t3, t4, t5);
			FieldArithmetic.Square(ref t5, t3);
			for (i = 0; i <= 17; i++)
			{
				FieldArithmetic.Square(ref t6, t5);
				FieldArithmetic.Square(ref t5, t6);
			}
			FieldArithmetic.Multiply(ref t4, t3, t5);
			FieldArithmetic.Square(ref t5, t4);
			for (i = 0; i <= 17; i++)
			{
				FieldArithmetic.Square(ref t6, t5);
				FieldArithmetic.Square(ref t5, t6);
			}
			FieldArithmetic.Multiply(ref t4, t3, t5);
			FieldArithmetic.Square(ref t5, t4);
			for (i = 0; i <= 54; i++)
			{
				FieldArithmetic.Square(ref t6, t5);
				FieldArithmetic.Square(ref t5, t6);
			}
			FieldArithmetic.Multiply(ref t3, t4, t5);
			FieldArithmetic.Square(ref t5, t3);
			FieldArithmetic.Multiply(ref t4, t1, t5);
			FieldArithmetic.Square(ref t5, t4);
			for (i = 0; i <= 110; i++)
			{
				FieldArithmetic.Square(ref t6, t5);
				FieldArithmetic.Square(ref t5, t6);
			}
			FieldArithmetic.Multiply(ref t2, t3, t5);
			FieldArithmetic.Square(ref t1, t2);
			// Only here is the odd factor element multiplied in. The result is then passed out
			// through Copy, not written into result by Multiply.
			FieldArithmetic.Multiply(ref t2, t1, element);
			FieldArithmetic.Copy(ref result, t2);
		}

		/// <summary>
		/// Reads the first 56 bytes as eight little-endian 7-byte groups. Each 56-bit group splits
		/// into two 28-bit limbs, so the upper half needs no mask. Bytes past index 55 are ignored,
		/// and fewer than 56 bytes throw.
		/// </summary>
		public static bool DecodeFieldElement(ref UIntBlock result, byte[] bytes)
		{
			if (bytes.Length < 56)
			{
				throw new CryptographicException(FieldArithmetic.errorMessage);
			}
			ulong value = (ulong)bytes[0] | (ulong)bytes[1] << 8 | (ulong)bytes[2] << 16 | (ulong)bytes[3] << 24 | (ulong)bytes[4] << 32 | (ulong)bytes[5] << 40 | (ulong)bytes[6] << 48;
			result.Word1 = (uint)(value & 268435455UL);
			result.Word2 = (uint)(value >> 28);
			value = (ulong)bytes[7] | (ulong)bytes[8] << 8 | (ulong)bytes[9] << 16 | (ulong)bytes[10] << 24 | (ulong)bytes[11] << 32 | (ulong)bytes[12] << 40 | (ulong)bytes[13] << 48;
			result.Word3 = (uint)(value & 268435455UL);
			result.Word4 = (uint)(value >> 28);
			value = (ulong)bytes[14] | (ulong)bytes[15] << 8 | (ulong)bytes[16] << 16 | (ulong)bytes[17] << 24 | (ulong)bytes[18] << 32 | (ulong)bytes[19] << 40 | (ulong)bytes[20] << 48;
			result.Word5 = (uint)(value & 268435455UL);
			result.Word6 = (uint)(value >> 28);
			value = (ulong)bytes[21] | (ulong)bytes[22] << 8 | (ulong)bytes[23] << 16 | (ulong)bytes[24] << 24 | (ulong)bytes[25] << 32 | (ulong)bytes[26] << 40 | (ulong)bytes[27] << 48;
			result.Word7 = (uint)(value & 268435455UL);
			result.Word8 = (uint)(value >> 28);
			value = (ulong)bytes[28] | (ulong)bytes[29] << 8 | (ulong)bytes[30] << 16 | (ulong)bytes[31] << 24 | (ulong)bytes[32] << 32 | (ulong)bytes[33] << 40 | (ulong)bytes[34] << 48;
			result.Word9 = (uint)(value & 268435455UL);
			result.Word10 = (uint)(value >> 28);
			value = (ulong)bytes[35] | (ulong)bytes[36] << 8 | (ulong)bytes[37] << 16 | (ulong)bytes[38] << 24 | (ulong)bytes[39] << 32 | (ulong)bytes[40] << 40 | (ulong)bytes[41] << 48;
			result.Word11 = (uint)(value & 268435455UL);
			result.Word12 = (uint)(value >> 28);
			value = (ulong)bytes[42] | (ulong)bytes[43] << 8 | (ulong)bytes[44] << 16 | (ulong)bytes[45] << 24 | (ulong)bytes[46] << 32 | (ulong)bytes[47] << 40 | (ulong)bytes[48] << 48;
			result.Word13 = (uint)(value & 268435455UL);
			result.Word14 = (uint)(value >> 28);
			value = (ulong)bytes[49] | (ulong)bytes[50] << 8 | (ulong)bytes[51] << 16 | (ulong)bytes[52] << 24 | (ulong)bytes[53] << 32 | (ulong)bytes[54] << 40 | (ulong)bytes[55] << 48;
			result.Word15 = (uint)(value & 268435455UL);
			result.Word16 = (uint)(value >> 28);
			// num starts with all bits set and is ANDed with limbs. It ends equal to 2^28 − 1 only
			// when every limb ANDed in has all 28 bits set, and then the method returns false.
			// When Word9 is all ones, Word1–Word9 are left out. Otherwise Word9 enters as Word9 +
			// 1, so a Word9 of 2^28 − 2 counts as all ones.
			int num = -1;
			bool flag = (result.Word9 ^ 268435455U) == 0U;
			if (!flag)
			{
				num = num & (int)result.Word1 & (int)result.Word2 & (int)result.Word3 & (int)result.Word4 & (int)result.Word5 & (int)result.Word6 & (int)result.Word7 & (int)result.Word8;
				num &= (int)result.Word9 + 1;
			}
			num = num & (int)result.Word10 & (int)result.Word11 & (int)result.Word12 & (int)result.Word13 & (int)result.Word14 & (int)result.Word15 & (int)result.Word16;
			// Example: 56 bytes of 0xFF make every limb 2^28 − 1. Word9 takes the skip branch,
			// Word10–Word16 keep num at 2^28 − 1, and the result is false. Any limb in
			// Word10–Word16 with a clear bit makes it true.
			return (num ^ 268435455) != 0;
		}

		/// <summary>
		/// Writes the low 56 bits of value as 7 little-endian bytes at offset, the reverse of one
		/// group read by DecodeFieldElement. Any bits above those 56 make it throw, after all 7
		/// bytes have already been written.
		/// </summary>
		public static void WriteUInt56(byte[] buffer, ulong value, int offset)
		{
			for (int i = 0; i < 7; i++)
			{
				buffer[offset + i] = (byte)(value & 255UL);
				value >>= 8;
			}
			if (value != 0UL)
			{
				throw new CryptographicException(FieldArithmetic.errorMessage2);
			}
		}
	}
}
