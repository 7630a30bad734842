/*
 * Provides a common base for asymmetric algorithms. A factory picks DSA, RSA or ElGamal by exact
 * name. Key sizes are checked against legalKeySizes before they are stored. The properties forward
 * to overridable Get and Set methods. Both Dispose and the finalizer end in DisposeCore, with true
 * from Dispose and false from the finalizer.
 */
using System;

namespace App.Messaging
{
    internal abstract class AsymmetricCipher : IDisposable
    {
        protected int currentKeySize;

        protected KeySizeRange[] legalKeySizes;

        // Methods
        public static AsymmetricCipher CreateDefault()
        {
            // Defaults to RSA.
            return Create("RSA");
        }

        /// <summary>
        /// Names are matched case-sensitively, so "rsa" throws.
        /// </summary>
        public static AsymmetricCipher Create(string name)
        {
            if (name.Equals("DSA"))
            {
                return new DsaAlgorithm();
            }
            if (name.Equals("RSA"))
            {
                return new RsaCipher2();
            }
            if (name.Equals("ElGamal"))
            {
                return new ElGamalCipher();
            }
            throw new Exception("Cryptographic algorithm " + name + " is not supported.");
        }

        public abstract string GetName();

        public abstract string GetShortName();

        public abstract void SetHashAlgorithm(string hashAlgorithm);

        public abstract string ExportParameters(bool includePrivate);

        public virtual int GetKeySize()
        {
            return this.currentKeySize;
        }

        public virtual void SetKeySize(int keySize)
        {
            // The new size is assigned only after this check; rejecting it is left to
            // CryptoHelper.ThrowInvalidKeySize.
            if (!CryptoHelper.IsValidKeySize(this.legalKeySizes, keySize))
            {
                CryptoHelper.ThrowInvalidKeySize(this.legalKeySizes);
            }
            this.currentKeySize = keySize;
        }

        public virtual KeySizeRange[] GetLegalKeySizes()
        {
            // Callers get a new array, so reordering or replacing its entries does not affect this
            // instance.
            return (KeySizeRange[])this.legalKeySizes.Clone();
        }

        protected abstract void DisposeCore(bool disposing);

        // Properties
        public virtual string ShortName
        {
            // Each property goes through its virtual Get or Set method, so an override of that
            // method also changes the property.
            get
            {
                return this.GetShortName();
            }
        }

        public virtual string Name
        {
            get
            {
                return this.GetName();
            }
        }

        public virtual int KeySize
        {
            get
            {
                return this.GetKeySize();
            }
            set
            {
                this.SetKeySize(value);
            }
        }

        public virtual KeySizeRange[] LegalKeySizes
        {
            get
            {
                return this.GetLegalKeySizes();
            }
        }

        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        void IDisposable.Dispose()
        {
            // true tells DisposeCore the call came from Dispose rather than the finalizer.
            this.DisposeCore(true);
        }
        ~AsymmetricCipher()
        {
            this.DisposeCore(false);
        }
    }
}
