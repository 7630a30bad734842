/*
 * Reduces a number held as 16 limbs of 28 bits (Word1 lowest) to its unique residue modulo p =
 * 2^448 − 2^224 − 1, and tests that residue for zero. Normalize first folds any bits above
 * Word16's 28 back into the low limbs. It then subtracts p with a running borrow and adds p back
 * only when that borrow shows the value was below p, leaving a result in [0, p). Sign normalizes a
 * copy, so the caller's value is not changed.
 */
using System.Security.Cryptography;

namespace DataAccess
{
  internal sealed partial class FieldArithmetic
  {
    /// <summary>Reduces the value to its canonical form modulo the field prime.</summary>
    /// <param name="a">Value to normalize in place</param>
    public static void Normalize(ref UIntBlock a)
    {
      // Bits above Word16's 28 stand for multiples of 2^448, and 2^448 ≡ 2^224 + 1 mod p, so they
      // are added at bit 224 (Word9) and bit 0 (Word1). For example, Word16 = 0x10000001 adds 1 to
      // Word9 and to Word1 and leaves Word16 = 1.
      a.Word9 = a.Word9 + (a.Word16 >> 28);
      a.Word1 = a.Word1 + (a.Word16 >> 28);
      a.Word16 = a.Word16 & 268435455u;

      // Subtracts p limb by limb. Every limb of p is 2^28 − 1 except limb 9, which is 2^28 − 2,
      // hence the +1 on Word9. Because carry is signed, the shift by 28 carries a borrow forward
      // as −1.
      long carry = 0L;
      carry = carry + a.Word1 - 268435455L;
      a.Word1 = (uint) (carry & 268435455L);
      carry >>= 28;
      carry = carry + a.Word2 - 268435455L;
      a.Word2 = (uint) (carry & 268435455L);
      carry >>= 28;
      carry = carry + a.Word3 - 268435455L;
      a.Word3 = (uint) (carry & 268435455L);
      carry >>= 28;
      carry = carry + a.Word4 - 268435455L;
      a.Word4 = (uint) (carry & 268435455L);
      carry >>= 28;
      carry = carry + a.Word5 - 268435455L;
      a.Word5 = (uint) (carry & 268435455L);
      carry >>= 28;
      carry = carry + a.Word6 - 268435455L;
      a.Word6 = (uint) (carry & 268435455L);
      carry >>= 28;
      carry = carry + a.Word7 - 268435455L;
      a.Word7 = (uint) (carry & 268435455L);
      carry >>= 28;
      carry = carry + a.Word8 - 268435455L;
      a.Word8 = (uint) (carry & 268435455L);
      carry >>= 28;
      carry = carry + a.Word9 - 268435455L + 1L;
      a.Word9 = (uint) (carry & 268435455L);
      carry >>= 28;
      carry = carry + a.Word10 - 268435455L;
      a.Word10 = (uint) (carry & 268435455L);
      carry >>= 28;
      carry = carry + a.Word11 - 268435455L;
      a.Word11 = (uint) (carry & 268435455L);
      carry >>= 28;
      carry = carry + a.Word12 - 268435455L;
      a.Word12 = (uint) (carry & 268435455L);
      carry >>= 28;
      carry = carry + a.Word13 - 268435455L;
      a.Word13 = (uint) (carry & 268435455L);
      carry >>= 28;
      carry = carry + a.Word14 - 268435455L;
      a.Word14 = (uint) (carry & 268435455L);
      carry >>= 28;
      carry = carry + a.Word15 - 268435455L;
      a.Word15 = (uint) (carry & 268435455L);
      carry >>= 28;
      carry = carry + a.Word16 - 268435455L;
      a.Word16 = (uint) (carry & 268435455L);
      carry >>= 28;

      // A carry of 0 means the value was at least p; −1 means it was below p. Any other carry
      // means the input lay outside the range one subtraction can reduce.
      if (carry != 0L && carry != -1L)
        throw new CryptographicException(errorMessage2);

      // With carry −1 these masks equal p's limbs, so the next pass adds p back; with carry 0 both
      // are zero and the subtracted value stays. addMaskMiddle matches p's limb 9.
      uint addMask = (uint) (carry & 268435455L);
      uint addMaskMiddle = (uint) (carry & 268435454L);

      ulong sum = 0UL;
      sum = sum + a.Word1 + addMask;
      a.Word1 = (uint) (sum & 268435455UL);
      sum = (sum >> 28) + a.Word2 + addMask;
      a.Word2 = (uint) (sum & 268435455UL);
      sum = (sum >> 28) + a.Word3 + addMask;
      a.Word3 = (uint) (sum & 268435455UL);
      sum = (sum >> 28) + a.Word4 + addMask;
      a.Word4 = (uint) (sum & 268435455UL);
      sum = (sum >> 28) + a.Word5 + addMask;
      a.Word5 = (uint) (sum & 268435455UL);
      sum = (sum >> 28) + a.Word6 + addMask;
      a.Word6 = (uint) (sum & 268435455UL);
      sum = (sum >> 28) + a.Word7 + addMask;
      a.Word7 = (uint) (sum & 268435455UL);
      sum = (sum >> 28) + a.Word8 + addMask;
      a.Word8 = (uint) (sum & 268435455UL);
      sum = (sum >> 28) + a.Word9 + addMaskMiddle;
      a.Word9 = (uint) (sum & 268435455UL);
      sum = (sum >> 28) + a.Word10 + addMask;
      a.Word10 = (uint) (sum & 268435455UL);
      sum = (sum >> 28) + a.Word11 + addMask;
      a.Word11 = (uint) (sum & 268435455UL);
      sum = (sum >> 28) + a.Word12 + addMask;
      a.Word12 = (uint) (sum & 268435455UL);
      sum = (sum >> 28) + a.Word13 + addMask;
      a.Word13 = (uint) (sum & 268435455UL);
      sum = (sum >> 28) + a.Word14 + addMask;
      a.Word14 = (uint) (sum & 268435455UL);
      sum = (sum >> 28) + a.Word15 + addMask;
      a.Word15 = (uint) (sum & 268435455UL);
      sum = (sum >> 28) + a.Word16 + addMask;
      a.Word16 = (uint) (sum & 268435455UL);
      sum >>= 28;

      // When p is added back, the final carry of 1 cancels the earlier borrow of −1; otherwise
      // both are 0.
      if ((long) sum + carry != 0L)
        throw new CryptographicException(errorMessage2);
    }

    /// <summary>Returns -1 when the normalized value is zero, otherwise 0.</summary>
    public static int Sign(UIntBlock a)
    {
      UIntBlock normalized = new UIntBlock();
      Copy(ref normalized, a);
      Normalize(ref normalized);
      // The canonical form is all zero limbs only for a value congruent to 0 mod p, so any
      // multiple of p also returns −1.
      uint bits = normalized.Word1 | normalized.Word2 | normalized.Word3 | normalized.Word4 | normalized.Word5 | normalized.Word6 | normalized.Word7 | normalized.Word8 | normalized.Word9 | normalized.Word10 | normalized.Word11 | normalized.Word12 | normalized.Word13 | normalized.Word14 | normalized.Word15 | normalized.Word16;
      if (bits == 0U)
        return -1;
      return 0;
    }
  }
}
