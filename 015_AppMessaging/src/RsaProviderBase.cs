using System;
using System.Security.Cryptography;
using System.Resources;
namespace App.Messaging {
	//Base class for the RSA implementation.
	internal abstract class RsaProviderBase : AsymmetricCipher {
		//Encrypts data with the RSA key.
		public abstract byte[] EncryptBytes(byte[] data);
		//Decrypts data with the RSA key.
		public abstract byte[] DecryptBytes(byte[] data);
		//Exports the RSA key parameters.
		public abstract RSAParameters ExportKeyParameters(bool includePrivateParameters);
		//Imports the RSA key parameters.
		public abstract void ImportKeyParameters(RSAParameters parameters);
		//Factory to create an RSA encryption object and return the base class.
		public static AsymmetricCipher GetLegalKeySizes() {
			// The result is always the object for "RSA" produced by CreateByName and never a key
			// size list, despite the name.
			return CreateByName("RSA");
		}
		//Factory to create an encryption object and return the base class based on algorithm.
		public static AsymmetricCipher CreateByName(string algorithm) {
			//Make sure the parameters sent are valid.
			if (algorithm.Equals("RSA")) {
				return new RsaCipher2();
			}
			else {
				//The algorithm isn't supported.
				throw new CipherException("RSA implementation " + algorithm + " is not supported.");
			}
		}
		/// <summary>
		/// The hash algorithm argument is ignored by this class.
		/// </summary>
		public override void SetHashAlgorithm(string algorithm) {
			//Does nothing.
		}
		/// <summary>
		/// The flag is ignored, and the result is always empty.
		/// </summary>
		public override string ExportParameters(bool includePrivateParameters) {
			//Returns an empty string.
			return "";
		}
	}
}
