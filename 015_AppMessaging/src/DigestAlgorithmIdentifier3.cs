/*
 * Specializes SignatureAlgorithmIdentifier without new behaviour, adding only a static byte array
 * that all instances share.
 */
using System;
using System.Security.Cryptography;

namespace App.Messaging
{
    /// <summary>Wrapper class for AlgorithmIdentifier object identifier.</summary>
    sealed class DigestAlgorithmIdentifier3 : SignatureAlgorithmIdentifier
    {
        public DigestAlgorithmIdentifier3()
        {
        }

        internal static Byte[] CachedEncoding;
    }
}
