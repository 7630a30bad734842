/*
 * Keyed-hash class that passes a decoded algorithm name and the key to its base and builds its
 * hash by looking that name up. The as cast gives null if the lookup returns no HashAlgorithm.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
    internal sealed class HmacAlgorithm : SecureKeyedHashBase
    {
        public HmacAlgorithm(byte[] key)
            : base(ReturnValueCommand.DecodeTableEntry(1079458856, 11, 5, 1L), key)
        {
        }

        protected override HashAlgorithm CreateHashAlgorithm(string name)
        {
            return CryptoHelpers.CreateHashNamed(name) as HashAlgorithm;
        }

        /// <summary>
        /// The runtime type is returned only when code1 XOR code2 is 59; otherwise
        /// typeof(NativeMethods.OsVersionInfo) is returned.
        /// </summary>
        internal static Type GetObjectType<T0>(T0 value, short code1, int code2)
        {
            if ((code1 ^ code2) == 59)
            {
                return ((object)value).GetType();
            }
            return typeof(NativeMethods.OsVersionInfo);
        }
    }
}
