/*
 * Reduces a value of up to sixteen 32-bit digits to a number no larger than the given modulus,
 * writing the answer back into value. The low eight digits are copied into result. The shared
 * scratch term is then refilled eight times with digits taken from the high half of value. The
 * first two fillings are added twice each, the next two once each, and the last four are
 * subtracted. Before each subtraction, one modulus is added to result if term is larger than it. A
 * final loop subtracts the modulus while result exceeds it. result and term are overwritten.
 */
using BigNumber5 = DataAccess.BigNumber2;
namespace DataAccess {
   sealed partial class BinaryFieldOps {
      public static void Reduce( BigNumber5 value, BigNumber5 modulus, BigNumber5 result, BigNumber5 term ) {
         int index;
         // Clearing digits from Length up to 15 lets the fixed index reads below treat a shorter
         // value as having zero high digits. For example, a Length of 9 clears digits 9 through
         // 15. This writes into value's own array, so value needs at least sixteen digit slots.
         for (index = value.Length; index < 16; index++) {
            value.Digits[ index ] = 0u;
         }

         // Both scratch numbers start at eight digits for the additions; before each subtraction,
         // term's length is recomputed instead.
         result.Length = 8;
         term.Length = 8;
         result.Digits[ 0 ] = value.Digits[ 0 ];
         result.Digits[ 1 ] = value.Digits[ 1 ];
         result.Digits[ 2 ] = value.Digits[ 2 ];
         result.Digits[ 3 ] = value.Digits[ 3 ];
         result.Digits[ 4 ] = value.Digits[ 4 ];
         result.Digits[ 5 ] = value.Digits[ 5 ];
         result.Digits[ 6 ] = value.Digits[ 6 ];
         result.Digits[ 7 ] = value.Digits[ 7 ];

         term.Digits[ 0 ] = 0u;
         term.Digits[ 1 ] = 0u;
         term.Digits[ 2 ] = 0u;
         term.Digits[ 3 ] = value.Digits[ 11 ];
         term.Digits[ 4 ] = value.Digits[ 12 ];
         term.Digits[ 5 ] = value.Digits[ 13 ];
         term.Digits[ 6 ] = value.Digits[ 14 ];
         term.Digits[ 7 ] = value.Digits[ 15 ];
         // Adding the same term twice doubles its contribution without a separate shift or
         // multiply.
         BigNumber5.Add( result, term, result );
         BigNumber5.Add( result, term, result );

         term.Digits[ 0 ] = 0u;
         term.Digits[ 1 ] = 0u;
         term.Digits[ 2 ] = 0u;
         term.Digits[ 3 ] = value.Digits[ 12 ];
         term.Digits[ 4 ] = value.Digits[ 13 ];
         term.Digits[ 5 ] = value.Digits[ 14 ];
         term.Digits[ 6 ] = value.Digits[ 15 ];
         term.Digits[ 7 ] = 0u;
         BigNumber5.Add( result, term, result );
         BigNumber5.Add( result, term, result );

         term.Digits[ 0 ] = value.Digits[ 8 ];
         term.Digits[ 1 ] = value.Digits[ 9 ];
         term.Digits[ 2 ] = value.Digits[ 10 ];
         term.Digits[ 3 ] = 0u;
         term.Digits[ 4 ] = 0u;
         term.Digits[ 5 ] = 0u;
         term.Digits[ 6 ] = value.Digits[ 14 ];
         term.Digits[ 7 ] = value.Digits[ 15 ];
         BigNumber5.Add( result, term, result );

         term.Digits[ 0 ] = value.Digits[ 9 ];
         term.Digits[ 1 ] = value.Digits[ 10 ];
         term.Digits[ 2 ] = value.Digits[ 11 ];
         term.Digits[ 3 ] = value.Digits[ 13 ];
         term.Digits[ 4 ] = value.Digits[ 14 ];
         term.Digits[ 5 ] = value.Digits[ 15 ];
         term.Digits[ 6 ] = value.Digits[ 13 ];
         term.Digits[ 7 ] = value.Digits[ 8 ];
         BigNumber5.Add( result, term, result );

         term.Digits[ 0 ] = value.Digits[ 11 ];
         term.Digits[ 1 ] = value.Digits[ 12 ];
         term.Digits[ 2 ] = value.Digits[ 13 ];
         term.Digits[ 3 ] = 0u;
         term.Digits[ 4 ] = 0u;
         term.Digits[ 5 ] = 0u;
         term.Digits[ 6 ] = value.Digits[ 8 ];
         term.Digits[ 7 ] = value.Digits[ 10 ];
         // Trims zero top digits so IsGreaterThan compares actual sizes. The loop stops at index
         // 0, so an all-zero term keeps a length of one.
         index = 7;
         while (index > 0 && term.Digits[ index ] == 0u) {
            index--;
         }
         term.Length = index + 1;
         // When term is larger than result, one modulus is added before term is subtracted;
         // otherwise the subtraction runs directly. This step adds at most one modulus.
         if (BigNumber5.IsGreaterThan( term, result )) {
            BigNumber5.Add( result, modulus, result );
         }
         BigNumber5.Subtract( result, term, result );

         term.Digits[ 0 ] = value.Digits[ 12 ];
         term.Digits[ 1 ] = value.Digits[ 13 ];
         term.Digits[ 2 ] = value.Digits[ 14 ];
         term.Digits[ 3 ] = value.Digits[ 15 ];
         term.Digits[ 4 ] = 0u;
         term.Digits[ 5 ] = 0u;
         term.Digits[ 6 ] = value.Digits[ 9 ];
         term.Digits[ 7 ] = value.Digits[ 11 ];
         index = 7;
         while (index > 0 && term.Digits[ index ] == 0u) {
            index--;
         }
         term.Length = index + 1;
         if (BigNumber5.IsGreaterThan( term, result )) {
            BigNumber5.Add( result, modulus, result );
         }
         BigNumber5.Subtract( result, term, result );

         term.Digits[ 0 ] = value.Digits[ 13 ];
         term.Digits[ 1 ] = value.Digits[ 14 ];
         term.Digits[ 2 ] = value.Digits[ 15 ];
         term.Digits[ 3 ] = value.Digits[ 8 ];
         term.Digits[ 4 ] = value.Digits[ 9 ];
         term.Digits[ 5 ] = value.Digits[ 10 ];
         term.Digits[ 6 ] = 0u;
         term.Digits[ 7 ] = value.Digits[ 12 ];
         index = 7;
         while (index > 0 && term.Digits[ index ] == 0u) {
            index--;
         }
         term.Length = index + 1;
         if (BigNumber5.IsGreaterThan( term, result )) {
            BigNumber5.Add( result, modulus, result );
         }
         BigNumber5.Subtract( result, term, result );

         term.Digits[ 0 ] = value.Digits[ 14 ];
         term.Digits[ 1 ] = value.Digits[ 15 ];
         term.Digits[ 2 ] = 0u;
         term.Digits[ 3 ] = value.Digits[ 9 ];
         term.Digits[ 4 ] = value.Digits[ 10 ];
         term.Digits[ 5 ] = value.Digits[ 11 ];
         term.Digits[ 6 ] = 0u;
         term.Digits[ 7 ] = value.Digits[ 13 ];
         index = 7;
         while (index > 0 && term.Digits[ index ] == 0u) {
            index--;
         }
         term.Length = index + 1;
         if (BigNumber5.IsGreaterThan( term, result )) {
            BigNumber5.Add( result, modulus, result );
         }
         BigNumber5.Subtract( result, term, result );

         // The additions and subtractions can leave zero top digits in result, so it is trimmed
         // before the final comparison with the modulus.
         index = result.Length - 1;
         while (index > 0 && result.Digits[ index ] == 0u) {
            index--;
         }
         result.Length = index + 1;
         // The loop uses a strict greater-than test, so it stops once result is at most the
         // modulus; a result equal to the modulus is left as it is.
         while (BigNumber5.IsGreaterThan( result, modulus )) {
            BigNumber5.Subtract( result, modulus, result );
         }
         // value is passed by ref and receives the reduced digits, so the caller sees the result
         // in the number it passed in.
         BigNumber5.CopyFrom( ref value, result );
      }
   }
}
