/*
 * Abstract base extending AsymmetricAlgorithm that keeps cipher state as internal fields open to
 * subclasses and other code in the assembly: buffers, key material, nonce, tag and padding
 * settings. Subclasses must supply a way to create and take back CipherTransform2 instances.
 */
using System;
using System.Diagnostics.Contracts;
using System.Runtime.Versioning;
namespace DataAccess {
    using System;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;
    using System.Security;
    using System.Security.Permissions;

    internal abstract class CipherAlgorithmBase2 : AsymmetricAlgorithm{
        internal System.Byte[] OutputBuffer;
        internal System.Byte[] InputBuffer;
        internal System.Int32 BlockSize;
        internal System.Boolean IsPadded;
        internal System.Boolean IsEncrypting;
        internal System.Int32 RoundCount;
        internal System.Int32 FeedbackSize;
        internal System.Int32 BufferOffset;
        internal System.Byte[] Salt;
        internal System.Byte[] SessionKey;
        internal System.Int32 IterationCount;
        internal System.Security.Cryptography.ICryptoTransform CurrentTransform;
        internal SecureKeyedHashBase Padding;
        internal System.Byte[] MacData;
        internal System.Int32 TagLength;
        internal System.Byte[] Nonce;
        internal System.Byte[] AssociatedData;
        internal System.Boolean IsOpen;

        /// <summary>
        /// Implementations return a CipherTransform2 for the direction chosen by the flag.
        /// </summary>
        public abstract CipherTransform2 CreateTransform(bool encrypting);

        /// <summary>
        /// Counterpart to CreateTransform, taking back a transform the subclass handed out.
        /// </summary>
        public abstract void ReleaseTransform(CipherTransform2 transform);
        }
}
