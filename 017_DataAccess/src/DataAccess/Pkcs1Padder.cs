/*
 * Implements RSA with PKCS#1 v1.5 style block padding over BigNumber arithmetic. PadAndEncrypt
 * builds a modulus-sized block, with 0xFF filler for signatures or random filler otherwise, raises
 * it to the exponent and returns exactly the modulus byte length in most cases. DecryptBlock
 * raises the input to the exponent, checks the block-type byte, filler length and zero separator,
 * and returns the bytes after the separator. The class also holds a small query-state record and a
 * stream position helper.
 */
namespace DataAccess
{
    internal sealed class Pkcs1Padder
    {
        /// <summary>
        /// Runs once, before the first use of any member of the class, so the registration precedes
        /// every padding call.
        /// </summary>
        static Pkcs1Padder()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public static byte[] DecryptBlock(byte[] data, byte[] modulus, byte[] exponent)
        {
            return DecryptAndUnpad(data, new BigNumber(1, modulus), new BigNumber(1, exponent));
        }

        private static byte[] DecryptAndUnpad(byte[] data, BigNumber modulus, BigNumber exponent)
        {
            // Modulus length in bytes, rounded up: a 1024-bit modulus gives 128.
            int num = (modulus.BitLength() + 7) / 8;
            BigNumber input = new BigNumber(1, data);
            // Input must be numerically below the modulus. Otherwise ModPow would reduce it and
            // lose information.
            if (input.CompareTo(modulus) != -1)
            {
                throw new AppException(220, StringResolver.DecodeString(6L, null, 994111568, 1));
            }
            BigNumber decrypted = input.ModPow(exponent, modulus);
            byte[] block = decrypted.ToByteArray();
            // The leading 0x00 of a padded block does not survive the BigNumber round trip here,
            // so a well-formed block is num - 1 bytes (127 for a 128-byte modulus). A block of num
            // - 11 bytes or fewer is returned unparsed.
            if (block.Length != num - 1)
            {
                if (block.Length <= num - 11)
                {
                    return block;
                }
                string message = DaemonDataSourceFactory.ResolveName('\u0006', 8, 1485157730, typeof(DefaultOptions));
                if (block[0] > 2)
                {
                    message = MelmeTro.core.ConnectionOption.DecodeString(9, 1116075991, 3);
                }
                throw new AppException(220, message);
            }
            if (block[0] > 2)
            {
                throw new AppException(220, MelmeTro.Formatters.toitalic.Ⴃ(991508212, '/', 7));
            }
            int i;
            // Scans from just past the type byte for the zero separator. The filler bytes lie
            // before it.
            for (i = 1; i < block.Length; i++)
            {
                if (block[i] == 0)
                {
                    break;
                }
            }
            // A separator before index 9 means fewer than 8 filler bytes, which is the PKCS#1
            // minimum.
            if (i < 9)
            {
                throw new AppException(220, DaemonDataSourceFactory.ResolveName('=', 8, 1485157730, typeof(nsoftware.IPWorksEncrypt.EEzCrypt)));
            }
            if (i == block.Length)
            {
                throw new AppException(220, MelmeTro.Formatters.toitalic.Ⴃ(991508005, '\u00C3', 2));
            }
            byte[] array = new byte[block.Length - i - 1];
            TimeHelper.CopyBlock(block, i + 1, array, 0, array.Length);
            return array;
        }

        public static byte[] PadAndEncrypt(byte[] data, byte[] modulus, byte[] exponent, bool forSignature)
        {
            return PadAndApply(data, new BigNumber(1, modulus), new BigNumber(1, exponent), forSignature);
        }

        private static byte[] PadAndApply(byte[] data, BigNumber modulus, BigNumber exponent, bool forSignature)
        {
            int num = (modulus.BitLength() + 7) / 8;
            // Filler length. For a 128-byte modulus and 20 bytes of data, 128 - 3 - 20 = 105.
            // Requiring at least 8 limits data to num - 11 bytes.
            int num2 = num - 3 - data.Length;
            if (num2 < 8)
            {
                throw new AppException(220, ReturnValueCommand.DecodeTableEntry(1079318850, 30, 4, 8L));
            }
            byte[] array = new byte[num];
            array[0] = 0;
            if (forSignature)
            {
                array[1] = 1;
                for (int i = 0; i < num2; i++)
                {
                    array[2 + i] = 255;
                }
            }
            else
            {
                array[1] = 2;
                RandomSource random = new RandomSource();
                for (int i = 0; i < num2; i++)
                {
                    // Adding 1 keeps filler bytes nonzero, as long as NextBounded(255) stays below
                    // 255. A zero byte would be taken as the separator when unpadding.
                    array[2 + i] = (byte)(random.NextBounded(255) + 1);
                }
            }
            array[2 + num2] = 0;
            TimeHelper.CopyBlock(data, 0, array, 3 + num2, data.Length);
            BigNumber padded = new BigNumber(1, array);
            BigNumber encrypted = padded.ModPow(exponent, modulus);
            byte[] result = encrypted.ToByteArray();
            // A result one byte longer than the modulus has its leading byte dropped only when
            // that byte is zero. With a nonzero leading byte, it is returned at num + 1 bytes.
            if (result.Length == num + 1)
            {
                if (result[0] != 0)
                {
                    return result;
                }
                byte[] trimmed = new byte[result.Length - 1];
                TimeHelper.CopyBlock(result, 1, trimmed, 0, trimmed.Length);
                result = trimmed;
            }
            if (result.Length >= num)
            {
                if (result.Length > num)
                {
                    throw new AppException(220, MelmeTro.Formatters.toitalic.Ⴃ(991508094, '%', 5));
                }
                return result;
            }
            // Shorter results are left-padded with zeros so the output is always num bytes long.
            byte[] array2 = new byte[num];
            for (int i = 0; i < num - result.Length; i++)
            {
                array2[i] = 0;
            }
            TimeHelper.CopyBlock(result, 0, array2, num - result.Length, result.Length);
            return array2;
        }

        /// <summary>
        /// Groups a connection, table, parser, result set and current row index, so they can be
        /// passed around as one object.
        /// </summary>
        internal sealed class QueryState
        {
            internal MelmeTro.core.EvdeFenConnection Connection;

            internal EvdeFen.Sql.SqlTable Table;

            internal EvdeFen.Sql.SqlParser Parser;

            internal EvdeFen.Sql.IResultSet ResultSet;

            internal int RowIndex;
        }

        /// <summary>
        /// Reads Position only, so the stream is not moved.
        /// </summary>
        internal static long GetStreamOffset<T0>(T0 stream, int key1, int key2) where T0 : System.IO.Stream
        {
            return stream.Position;
        }
    }
}
