/*
 * Arithmetic on field elements held as sixteen 28-bit words in a UIntBlock, with Word1 the lowest
 * and Word16 the highest. The carry rule in Reduce treats 2^448 as 2^224 + 1, which is arithmetic
 * modulo 2^448 − 2^224 − 1. Add, Subtract and Negate work word by word and then call Reduce once
 * to push each word back near 28 bits. Subtract and Negate first add a per-word constant so that
 * unsigned words cannot wrap. ConditionalSwap and ConditionalAssign choose between values with bit
 * masks instead of branches.
 */
namespace DataAccess
{
	internal sealed partial class FieldArithmetic
	{
		#region Methods

		/// <summary>
		/// Runs a single carry pass, not a full propagation: each word keeps its low 28 bits and
		/// gains the top bits of the word below as they were before this pass, so a result word can
		/// still slightly exceed 28 bits. The carry out of Word16 goes into both Word1 and Word9.
		/// Example: Word16 = 0x10000005 gives carry 1, Word16 becomes 5 plus Word15's carry, and 1
		/// is added at the 2^0 and 2^224 positions.
		/// </summary>
		public static void Reduce( ref UIntBlock value )
		{
			uint carry = value.Word16 >> 28;
			// The carry is added to Word9 before Word9's own top bits are taken below, so any
			// overflow it causes moves on to Word10 in this same pass.
			value.Word9 += carry;
			value.Word16 = ( value.Word16 & 268435455 ) + ( value.Word15 >> 28 );
			value.Word15 = ( value.Word15 & 268435455 ) + ( value.Word14 >> 28 );
			value.Word14 = ( value.Word14 & 268435455 ) + ( value.Word13 >> 28 );
			value.Word13 = ( value.Word13 & 268435455 ) + ( value.Word12 >> 28 );
			value.Word12 = ( value.Word12 & 268435455 ) + ( value.Word11 >> 28 );
			value.Word11 = ( value.Word11 & 268435455 ) + ( value.Word10 >> 28 );
			value.Word10 = ( value.Word10 & 268435455 ) + ( value.Word9 >> 28 );
			value.Word9 = ( value.Word9 & 268435455 ) + ( value.Word8 >> 28 );
			value.Word8 = ( value.Word8 & 268435455 ) + ( value.Word7 >> 28 );
			value.Word7 = ( value.Word7 & 268435455 ) + ( value.Word6 >> 28 );
			value.Word6 = ( value.Word6 & 268435455 ) + ( value.Word5 >> 28 );
			value.Word5 = ( value.Word5 & 268435455 ) + ( value.Word4 >> 28 );
			value.Word4 = ( value.Word4 & 268435455 ) + ( value.Word3 >> 28 );
			value.Word3 = ( value.Word3 & 268435455 ) + ( value.Word2 >> 28 );
			value.Word2 = ( value.Word2 & 268435455 ) + ( value.Word1 >> 28 );
			// Word1's own top bits were already passed to Word2, so only the carry from Word16 is
			// added here.
			value.Word1 = ( value.Word1 & 268435455 ) + carry;
		}
		/// <summary>
		/// Each word gets 536870910 = 2·(2^28 − 1) before right is taken away, and Word9 gets 2
		/// less. Together these form 2·(2^448 − 2^224 − 1), so the sum is left − right plus twice
		/// the modulus. Each word of right must not exceed 536870910 plus the matching word of
		/// left, or the word wraps. Example: left.Word1 = 5 and right.Word1 = 7 give 536870908.
		/// </summary>
		public static void Subtract( ref UIntBlock result, UIntBlock left, UIntBlock right )
		{
			result.Word1 = 536870910 + left.Word1 - right.Word1;
			result.Word2 = 536870910 + left.Word2 - right.Word2;
			result.Word3 = 536870910 + left.Word3 - right.Word3;
			result.Word4 = 536870910 + left.Word4 - right.Word4;
			result.Word5 = 536870910 + left.Word5 - right.Word5;
			result.Word6 = 536870910 + left.Word6 - right.Word6;
			result.Word7 = 536870910 + left.Word7 - right.Word7;
			result.Word8 = 536870910 + left.Word8 - right.Word8;
			result.Word9 = 536870910 + left.Word9 - right.Word9;
			result.Word10 = 536870910 + left.Word10 - right.Word10;
			result.Word11 = 536870910 + left.Word11 - right.Word11;
			result.Word12 = 536870910 + left.Word12 - right.Word12;
			result.Word13 = 536870910 + left.Word13 - right.Word13;
			result.Word14 = 536870910 + left.Word14 - right.Word14;
			result.Word15 = 536870910 + left.Word15 - right.Word15;
			result.Word16 = 536870910 + left.Word16 - right.Word16;
			// Word9 is the 2^224 word, where the modulus has 2^28 − 2 instead of 2^28 − 1, so the
			// doubled constant there is 2 lower.
			result.Word9 -= 2;
			FieldArithmetic.Reduce( ref result );
		}
		/// <summary>
		/// Adds word by word without carrying and then runs one Reduce pass, so each input word
		/// should stay under 2^31 for the sums to fit in 32 bits.
		/// </summary>
		public static void Add( ref UIntBlock result, UIntBlock left, UIntBlock right )
		{
			result.Word1 = left.Word1 + right.Word1;
			result.Word2 = left.Word2 + right.Word2;
			result.Word3 = left.Word3 + right.Word3;
			result.Word4 = left.Word4 + right.Word4;
			result.Word5 = left.Word5 + right.Word5;
			result.Word6 = left.Word6 + right.Word6;
			result.Word7 = left.Word7 + right.Word7;
			result.Word8 = left.Word8 + right.Word8;
			result.Word9 = left.Word9 + right.Word9;
			result.Word10 = left.Word10 + right.Word10;
			result.Word11 = left.Word11 + right.Word11;
			result.Word12 = left.Word12 + right.Word12;
			result.Word13 = left.Word13 + right.Word13;
			result.Word14 = left.Word14 + right.Word14;
			result.Word15 = left.Word15 + right.Word15;
			result.Word16 = left.Word16 + right.Word16;
			FieldArithmetic.Reduce( ref result );
		}
		/// <summary>
		/// Adds only to Word1 and moves one carry into Word2 without calling Reduce, so Word2 may
		/// end above 28 bits. amount must keep Word1 within 32 bits.
		/// </summary>
		public static void AddSmall( ref UIntBlock value, uint amount )
		{
			value.Word1 += amount;
			value.Word2 += value.Word1 >> 28;
			value.Word1 = value.Word1 & 268435455;
		}
		public static void SubtractSmall( ref UIntBlock value, uint amount )
		{
			// Word1 can wrap below zero here; Bias is applied before Reduce so that Reduce works
			// on the adjusted words.
			value.Word1 -= amount;
			FieldArithmetic.Bias( ref value, 1 );
			FieldArithmetic.Reduce( ref value );
		}
		/// <summary>
		/// Same constants as Subtract with left set to zero, so the result is twice the modulus
		/// minus value; each word of value must be at most 536870910.
		/// </summary>
		public static void Negate( ref UIntBlock result, UIntBlock value )
		{
			result.Word1 = 536870910 - value.Word1;
			result.Word2 = 536870910 - value.Word2;
			result.Word3 = 536870910 - value.Word3;
			result.Word4 = 536870910 - value.Word4;
			result.Word5 = 536870910 - value.Word5;
			result.Word6 = 536870910 - value.Word6;
			result.Word7 = 536870910 - value.Word7;
			result.Word8 = 536870910 - value.Word8;
			result.Word9 = 536870910 - value.Word9;
			result.Word10 = 536870910 - value.Word10;
			result.Word11 = 536870910 - value.Word11;
			result.Word12 = 536870910 - value.Word12;
			result.Word13 = 536870910 - value.Word13;
			result.Word14 = 536870910 - value.Word14;
			result.Word15 = 536870910 - value.Word15;
			result.Word16 = 536870910 - value.Word16;
			result.Word9 -= 2;
			FieldArithmetic.Reduce( ref result );
		}
		public static void ConditionalSwap( ref UIntBlock first, ref UIntBlock second, int condition )
		{
			// condition 1 gives an all-ones mask and condition 0 gives zero. Any other value gives
			// a partial mask that swaps only some bits.
			uint mask = ( uint )( -condition );
			// The same XOR steps run whatever the condition; a zero mask makes difference zero and
			// leaves both words unchanged.
			uint difference = ( first.Word1 ^ second.Word1 ) & mask;
			first.Word1 = first.Word1 ^ difference;
			second.Word1 = second.Word1 ^ difference;
			difference = ( first.Word2 ^ second.Word2 ) & mask;
			first.Word2 = first.Word2 ^ difference;
			second.Word2 = second.Word2 ^ difference;
			difference = ( first.Word3 ^ second.Word3 ) & mask;
			first.Word3 = first.Word3 ^ difference;
			second.Word3 = second.Word3 ^ difference;
			difference = ( first.Word4 ^ second.Word4 ) & mask;
			first.Word4 = first.Word4 ^ difference;
			second.Word4 = second.Word4 ^ difference;
			difference = ( first.Word5 ^ second.Word5 ) & mask;
			first.Word5 = first.Word5 ^ difference;
			second.Word5 = second.Word5 ^ difference;
			difference = ( first.Word6 ^ second.Word6 ) & mask;
			first.Word6 = first.Word6 ^ difference;
			second.Word6 = second.Word6 ^ difference;
			difference = ( first.Word7 ^ second.Word7 ) & mask;
			first.Word7 = first.Word7 ^ difference;
			second.Word7 = second.Word7 ^ difference;
			difference = ( first.Word8 ^ second.Word8 ) & mask;
			first.Word8 = first.Word8 ^ difference;
			second.Word8 = second.Word8 ^ difference;
			difference = ( first.Word9 ^ second.Word9 ) & mask;
			first.Word9 = first.Word9 ^ difference;
			second.Word9 = second.Word9 ^ difference;
			difference = ( first.Word10 ^ second.Word10 ) & mask;
			first.Word10 = first.Word10 ^ difference;
			second.Word10 = second.Word10 ^ difference;
			difference = ( first.Word11 ^ second.Word11 ) & mask;
			first.Word11 = first.Word11 ^ difference;
			second.Word11 = second.Word11 ^ difference;
			difference = ( first.Word12 ^ second.Word12 ) & mask;
			first.Word12 = first.Word12 ^ difference;
			second.Word12 = second.Word12 ^ difference;
			difference = ( first.Word13 ^ second.Word13 ) & mask;
			first.Word13 = first.Word13 ^ difference;
			second.Word13 = second.Word13 ^ difference;
			difference = ( first.Word14 ^ second.Word14 ) & mask;
			first.Word14 = first.Word14 ^ difference;
			second.Word14 = second.Word14 ^ difference;
			difference = ( first.Word15 ^ second.Word15 ) & mask;
			first.Word15 = first.Word15 ^ difference;
			second.Word15 = second.Word15 ^ difference;
			difference = ( first.Word16 ^ second.Word16 ) & mask;
			first.Word16 = first.Word16 ^ difference;
			second.Word16 = second.Word16 ^ difference;
		}
		/// <summary>
		/// Computes the negation and applies Bias whatever the mask. Then each word takes the
		/// negated word where mask bits are set and keeps its own bits elsewhere, so mask should be
		/// all ones or zero.
		/// </summary>
		public static void ConditionalAssign( ref UIntBlock value, uint mask )
		{
			UIntBlock negated = new UIntBlock();
			FieldArithmetic.Negate( ref negated, value );
			FieldArithmetic.Bias( ref negated, 2 );
			value.Word1 = value.Word1 & ~mask | negated.Word1 & mask;
			value.Word2 = value.Word2 & ~mask | negated.Word2 & mask;
			value.Word3 = value.Word3 & ~mask | negated.Word3 & mask;
			value.Word4 = value.Word4 & ~mask | negated.Word4 & mask;
			value.Word5 = value.Word5 & ~mask | negated.Word5 & mask;
			value.Word6 = value.Word6 & ~mask | negated.Word6 & mask;
			value.Word7 = value.Word7 & ~mask | negated.Word7 & mask;
			value.Word8 = value.Word8 & ~mask | negated.Word8 & mask;
			value.Word9 = value.Word9 & ~mask | negated.Word9 & mask;
			value.Word10 = value.Word10 & ~mask | negated.Word10 & mask;
			value.Word11 = value.Word11 & ~mask | negated.Word11 & mask;
			value.Word12 = value.Word12 & ~mask | negated.Word12 & mask;
			value.Word13 = value.Word13 & ~mask | negated.Word13 & mask;
			value.Word14 = value.Word14 & ~mask | negated.Word14 & mask;
			value.Word15 = value.Word15 & ~mask | negated.Word15 & mask;
			value.Word16 = value.Word16 & ~mask | negated.Word16 & mask;
		}

		#endregion Methods

	}
}
