/*
 * Produces random bytes and bounded random integers from a cryptographic generator created per
 * instance, and also nests a plain holder for result set fields.
 */
using System;
using System.Collections.Generic;using System.Linq;

namespace DataAccess {
    internal sealed class RandomSource {
        private System.Security.Cryptography.RNGCryptoServiceProvider random;

        /// <summary>
        /// Runs once, before the first instance is created or a static member is used.
        /// </summary>
        static RandomSource() {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public RandomSource() {
            random = new System.Security.Cryptography.RNGCryptoServiceProvider();
        }

		public void FillRandomBytes(byte[] buffer)
		{
			NestedTableNameNormalizer.FillRandomBytes<System.Security.Cryptography.RandomNumberGenerator>(random, buffer, 968, 952);
		}

		public int NextBounded(int bound)
		{
			byte[] buffer = new byte[4];
			FillRandomBytes(buffer);
			int high = buffer[0] << 24 | buffer[1] << 16;
			byte third = buffer[2];
			int shift = 8;
			// Packs the four bytes big-endian and keeps the low 28 bits, so the value is never
			// negative: bytes 12 34 56 78 (hex) give 0x02345678, which is 36984440.
			long value = (high | third << shift | buffer[3]) & 268435455;
			// 36984440 % 10 gives 0; a bound of zero throws DivideByZeroException.
			int result = (int)(value % bound);
			return result;
		}

        internal sealed class ResultSetState {
            internal MelmeTro.core.j2cs.JavaArrayList<MelmeTro.core.j2cs.JavaVector> Rows;
            internal int ColumnCount;
            internal EvdeFen.Sql.ColumnInfo[] Columns;
            internal MelmeTro.core.CoreTypeConverter Converter;

            internal ResultSetState() {
            }
        }
    }
}
