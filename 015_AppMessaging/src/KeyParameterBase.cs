using System;

namespace App.Messaging
{
	// Base class of public key.
	internal abstract class KeyParameterBase
	{
		// These should only be assigned once.
        protected internal IPrivateKey PrivateKey;
        protected internal CertificateObject PublicKey;

		// This is the X.509 alg type I.E. RSA=1 DSA=2.
		// Not the alg OID object!
		protected internal int KeyType;

		// Derived classes return the bit length of the key.
		public abstract int GetKeySize();

		public IPrivateKey GetPrivateKey()
		{
			return PrivateKey;
		}

        public CertificateObject GetPublicKey()
		{
			return this.PublicKey;
		}

        public int GetKeyType() {
			return this.KeyType;
		}

        /// <summary>
        /// An empty provider string counts the same as null, and the default engine is used.
        /// </summary>
        protected internal static KeyFactory CreateEngine(string algorithm, string provider)
		{
			if (provider != null && provider.Length > 0)
			{
                return KeyFactory.GetInstance(algorithm, provider);
			}

            return KeyFactory.GetInstance(algorithm);
		}

		/// <summary>
		/// Reverses the array in place and returns the same instance, so the caller's array is
		/// changed.
		/// </summary>
		protected static byte[] ReverseBytes(byte[] input)
		{
			Array.Reverse(input, 0, input.Length);
			return input;
		}	
	}
}
