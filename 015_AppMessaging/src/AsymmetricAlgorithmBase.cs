using System;

namespace App.Messaging {
    /// <summary>
    /// Base class for asymmetric cryptographic algorithms.
    /// </summary>
    internal abstract class AsymmetricAlgorithmBase : IDisposable {
        /// <summary>
        /// The key size of the cryptographic algorithm.
        /// </summary>
        protected int keySize;

        /// <summary>
        /// The legal key sizes of the algorithm.
        /// </summary>
        protected KeySizes[] legalKeySizes;

        /// <summary>
        /// Creates an instance of the asymmetric cryptographic algorithm.
        /// </summary>
        /// <returns>An instance of an asymmetric cryptographic algorithm.</returns>
        public static AsymmetricAlgorithmBase CreateDefault() {
            return CreateByName("RSA");
        }

        /// <summary>
        /// Creates an instance of the specified cryptographic algorithm.
        /// </summary>
        /// <param name="name">
        /// The name of an asymmetric cryptographic algorithm.
        /// The acceptable values are DSA, RSA and ElGamal.
        /// </param>
        public static AsymmetricAlgorithmBase CreateByName(string name) {
            // Names are matched with case-sensitive Equals, so "rsa" is rejected, and a null name
            // throws before any branch is tried.
            if (name.Equals("DSA"))  {
                return new DsaAlgorithm2();
            }
            else if (name.Equals("RSA")) {
                return new RsaPkcs1Algorithm();
            }
            else if (name.Equals("ElGamal")) {
                return new ElGamalAlgorithm();
            }
            else {
                // Any unrecognised name ends here with a plain Exception rather than a
                // cryptography-specific type, so callers that catch only narrower exception types
                // will not see it.
                throw new Exception("Cryptographic algorithm " + name + " is not supported.");
            }
        }

        /// <summary>
        /// Gets the key size, in bits, of the current asymmetric cryptographic algorithm.
        /// </summary>
        /// <returns>The size of the key.</returns>
        public virtual int GetKeySize() {
            return keySize;
        }

        /// <summary>
        /// Sets the key size, in bits, of the current asymmetric cryptographic algorithm.
        /// </summary>
        /// <param name="size">The key size.</param>
        public virtual void SetKeySize(int size) {
            // The size is checked against the legalKeySizes array that the derived class sets up,
            // and the check runs before keySize is assigned.
            if (!CryptographyHelper.IsKeySizeValid(legalKeySizes, size)) {
                CryptographyHelper.ThrowInvalidKeySize(legalKeySizes);
            }
            keySize = size;
        }

        /// <summary>
        /// Gets a copy of the legal key sizes, in bits, supported by the current 
        /// asymmetric cryptographic algorithm instance.
        /// </summary>
        /// <returns>The supported key sizes of the current cryptographic algorithm instance.</returns>
        public virtual KeySizes[] CopyLegalKeySizes() {
            // We should return a copy of legalKeySizes just in case the caller modifies one of the values
            return (KeySizes[])legalKeySizes.Clone();
        }

        /// <summary>
        /// Gets the name of the signature algorithm.
        /// </summary>
        /// <returns>The name of the signature algorithm.</returns>
        public virtual string SignatureName {
            get { return GetSignatureName(); }
        }

        /// <summary>
        /// Gets the name of the key exchange algorithm.
        /// </summary>
        /// <returns>The name of the key exchange algorithm.</returns>
        public virtual string KeyExchangeName {
            get { return GetKeyExchangeName(); }
        }

        /// <summary>
        /// Gets or sets key size, in bits, of the current asymmetric cryptographic algorithm.
        /// </summary>
        /// <returns>The key size, in bits, of the current asymmetric cryptographic algorithm.</returns>
        public virtual int KeySize {
            // The property goes through the virtual Get and Set methods, so a derived class that
            // overrides them changes the property's behaviour as well.
            get { return GetKeySize(); }
            set { SetKeySize(value); }
        }

        /// <summary>
        /// Gets the legal key sizes, in bits, supported by the current 
        /// asymmetric cryptographic algorithm instance.
        /// </summary>
        /// <returns>An array of <see cref="KeySizes"/> indicating the supported key sizes of the current cryptographic algorithm instance.</returns>
        public virtual KeySizes[] LegalKeySizes {
            // Each read returns a new array, so replacing its elements does not affect this
            // instance. The KeySizes elements themselves are shared with the stored array.
            get { return CopyLegalKeySizes(); }
        }

        /// <summary>
        /// Releases all resources used by the current instance of the 
        /// <see cref="AsymmetricAlgorithmBase"/> class.
        /// </summary>
        public void Clear() {
            ((IDisposable) this).Dispose();
        }

        /// <summary>
        /// This is an explicit interface implementation, so Clear is the public way to release
        /// resources without casting.
        /// </summary>
        void IDisposable.Dispose() {
            ReleaseResources(true);
        }
        /// <summary>
        /// The finalizer passes false, so a derived ReleaseResources must not touch other managed
        /// objects on that path.
        /// </summary>
        ~AsymmetricAlgorithmBase() {
            ReleaseResources(false);
        }
        protected AsymmetricAlgorithmBase() {
        }

        /// <summary>
        /// Returns the name of the key exchange algorithm.
        /// </summary>
        /// <returns>The name of the key exchange algorithm.</returns>
        public abstract string GetKeyExchangeName();

        /// <summary>
        /// Returns the name of the signature algorithm.
        /// </summary>
        /// <returns>The name of the signature algorithm.</returns>
        public abstract string GetSignatureName();

        /// <summary>
        /// Sets the hash algorithm used by the asymmetric algorithm implementation.
        /// </summary>
        /// <param name="name">The name of the hash algorithm.</param>
        public abstract void SetHashAlgorithm(string name);

        /// <summary>
        /// Returns an XML representation of the key used by the asymmetric 
        /// algorithm implementation.
        /// </summary>
        /// <param name="includePrivateParameters">
        /// A <see cref="bool"/> value indicating whether the string will include the private key.
        /// </param>
        public abstract string ExportXml(bool includePrivateParameters);

        /// <summary>
        /// When overridden in a derived class, clears all resources used by the 
        /// current instance of the <see cref="AsymmetricAlgorithmBase"/> class.
        /// </summary>
        /// <param name="disposing"> Allows this class to determine whether it is being called 
        /// from the Dispose method or the finalizer.</param>
        protected abstract void ReleaseResources(bool disposing);
    }
}
