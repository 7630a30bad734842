/*
 * Derives an encryption key, an authentication key and a two-byte password verifier from a
 * password and salt with KeyDerivation at 1000 iterations. It keeps the inputs of the last
 * derivation so that repeating the same one is skipped. Callers run DeriveKeys or
 * DeriveKeysWithNewSalt first, then read the results through the getters.
 */
using System.Resources;

namespace App.Messaging
{
	sealed internal class AesParams
	{
		internal byte[] EncryptionKey, AuthenticationKey, PasswordVerifier;

		internal byte[] Salt=new byte[0];

		internal byte[] PasswordBytes=new byte[0];

		internal int KeySize;

		internal bool UseCachedSalt;
		
		public AesParams()
		{
		}
		
		public void SetUseCachedSalt(bool value)
		{
			UseCachedSalt = value;
		}
		
		public byte[] GetEncryptionKey()
		{
			return EncryptionKey;
		}
		public byte[] GetAuthenticationKey()
		{
			return AuthenticationKey;
		}
		public byte[] GetPasswordVerifier()
		{
			return PasswordVerifier;
		}
		public byte[] GetSalt()
		{
			return Salt;
		}
		
		public void DeriveKeys(byte[] password, byte[] salt, AesKeyStrength strength)
		{
			// Same password, salt and key size as the last call: the stored keys still hold, so
			// nothing is derived again.
			if(StringUtilities.AreEqual(password, PasswordBytes) && StringUtilities.AreEqual(salt, Salt) && KeySize==strength.GetKeyLength()) {
				return;
			}
			KeyDerivation derivation = new KeyDerivation(password, salt, 1000);
			int keyLength = strength.GetKeyLength();
			// One output is split three ways; for a 32-byte key, 66 bytes come out: bytes 0-31 are
			// the encryption key, 32-63 the authentication key and 64-65 the verifier.
			byte[] derived = derivation.DeriveKey(2 + 2*keyLength);
			EncryptionKey = new byte[keyLength];
			AuthenticationKey = new byte[keyLength];
			PasswordVerifier = new byte[2];
			ArrayUtil.Copy(derived, 0, EncryptionKey, 0, keyLength);
			ArrayUtil.Copy(derived, keyLength, AuthenticationKey, 0, keyLength);
			ArrayUtil.Copy(derived, keyLength*2, PasswordVerifier, 0, 2);
			 
			PasswordBytes = password;
			Salt = salt;
			KeySize = strength.GetKeyLength();
		}
		
		public void DeriveKeysWithNewSalt(byte[] password, AesKeyStrength strength)
		{
			byte[] salt = null;
			// The initial empty salt never fits, since every strength needs at least 8 bytes, so a
			// random salt is drawn until one has been stored.
			if(this.UseCachedSalt==true && Salt.Length==strength.GetSaltLength()) {
				salt = Salt;
			}
			else {
				salt = CryptoHelper.GenerateRandomBytes(strength.GetSaltLength());
			}
			DeriveKeys(password, salt, strength);
		}
	} /*AesParams*/
}
