using System.Security.Cryptography;

namespace DataAccess
{
    /// <summary>
    /// Key derivation and cipher suite helpers.
    /// </summary>
    internal sealed partial class CryptoContext2
    {
        #region Methods

        /// <summary>
        /// Derives key material as long as the output of the hash for the given algorithm.
        /// </summary>
        /// <param name="hashId">The algorithm identifier.</param>
        /// <param name="secret">The first byte array.</param>
        /// <param name="label">The second byte array.</param>
        /// <param name="seed">The third byte array.</param>
        /// <param name="extra">The fourth byte array.</param>
        /// <returns>The derived bytes.</returns>
        public static byte[] DeriveKey(int hashId, byte[] secret, byte[] label, byte[] seed, byte[] extra)
        {
            // GetHashSize reports bits, so dividing by 8 gives the byte count; a 256-bit hash
            // yields 32 bytes of key material.
            int length = CryptoHelpers.GetHashSize((HashAlgorithm)CreateHashAlgorithm(hashId)) / 8;
            // The output length follows the chosen hash, so changing hashId changes the derived
            // length as well as the bytes.
            return (byte[])ComputeDerivedKey(hashId, secret, label, seed, length, extra);
        }

        /// <summary>
        /// Determines whether the cipher suite uses elliptic-curve key exchange.
        /// </summary>
        /// <param name="cipherSuite">The cipher suite code.</param>
        /// <returns>True for an elliptic-curve cipher suite.</returns>
        public static bool IsEccCipherSuite(int cipherSuite)
        {
            // Elliptic-curve suites fill two closed ranges, 49153 to 49177 and 49187 to 49202;
            // anything below the first range is rejected.
            if (cipherSuite < 49153)
            {
                return false;
            }
            if (cipherSuite <= 49177)
            {
                return true;
            }
            // Codes between the two ranges, 49178 through 49186, are not elliptic-curve suites.
            if (cipherSuite < 49187)
            {
                return false;
            }
            return cipherSuite <= 49202;
        }

        /// <summary>
        /// Determines whether the list holds an elliptic-curve cipher suite.
        /// </summary>
        /// <param name="list">The cipher suites.</param>
        /// <returns>True if any suite uses elliptic-curve key exchange.</returns>
        public static bool HasEccCipherSuite(ItemList list)
        {
            // An empty list never enters the loop and returns false; the loop returns at the first
            // match.
            for (int index = 0; index < list.CountItems(); index++)
            {
                if (IsEccCipherSuite((int)list.GetValueAt(index)))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
