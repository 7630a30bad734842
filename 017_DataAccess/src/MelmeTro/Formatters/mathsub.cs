/*
 * Derives from subtract and calls RegisterResourceResolver when the type is initialized. It adds
 * ConvertToLong, which converts a value to a long through Convert.ToInt64 only when the two check
 * characters match. It also declares two small holder types.
 */
using System;
using System.Runtime.InteropServices;

namespace MelmeTro.Formatters
{
    public class mathsub : subtract
    {
        public mathsub()
        {
        }

        static mathsub()
        {
            DataAccess.QueryNormalizer2.RegisterResourceResolver();
        }

        internal static long ConvertToLong<T0>(T0 value, char first, char second)
        {
            // Stays 0 until either the conversion runs or the mismatch path sets it to 10.
            long result = 0L;
            int passes = 0;
            char[] delimiters = DataAccess.QueryExecutor2.delimiters;
            byte[] byteTable = Community.CsharpSqlite.SQLiteClient.SqliteDataAdapter.ByteTable;
            char[] charTable = DataAccess.ComparisonFormula.charTable;
            int[] codes = MelmeTro.core.ConnectionStringPrps.Codes;
            int state = 3;
            while (true)
            {
                switch (state)
                {
                    case 0:
                        // On a mismatch the result is set to 10, and the next state is taken from
                        // a shared byte table.
                        result = 10L;
                        state = byteTable[75] - 80;
                        break;
                    case 1:
                    case 7:
                    case 10:
                        return result;
                    case 2:
                        state = 4;
                        break;
                    case 3:
                        passes = 0;
                        state = 4;
                        break;
                    case 4:
                        // passes is 0 here, so this matches only when (second ^ first) equals 60.
                        // For example, first 'A' (65) with second '}' (125) gives 65 ^ 125 = 60.
                        state = ((second ^ first) - 60 ^ passes) == 0 ? 5 : 0;
                        break;
                    case 5:
                        result = Convert.ToInt64(value);
                        state = 9;
                        break;
                    case 6:
                        state = byteTable[75] - 80;
                        break;
                    case 9:
                        passes++;
                        // second * (second + 1) is even. If the product wraps past int range, its
                        // parity is kept, so this always selects state 7 and returns the converted
                        // value.
                        state = (second * second + second) % 2 == 0 ? 7 : charTable[38] - 28240;
                        break;
                    case 11:
                        state = codes[6] - 17386;
                        break;
                    default:
                        state = delimiters[106] - 59972;
                        break;
                }
            }
        }

        internal sealed class WordBuffer
        {
            /// <summary>
            /// The constructor does not allocate this array, so it is null until a caller assigns
            /// it.
            /// </summary>
            internal uint[] Words;

            internal WordBuffer()
            {
            }
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct BoundaryState
        {
            internal execmodel.BoundaryStatus Boundary;
        }
    }
}
