/*
 * Gives each key-manager event of IEKeyMgrEvents an empty virtual handler, so a subclass of this
 * abstract base overrides only the events it needs and ignores the rest.
 */
using System;

namespace nsoftware.IPWorksEncrypt
{
	public abstract class DefaultEKeyMgrEvents : IEKeyMgrEvents
	{

		public virtual void FireError(int errorCode, String description)
		{
		}
	
		public virtual void FireKeyList(String userId, String keyId, String fingerprint, bool hasSecretKey, String publicKeyAlgorithm, int publicKeyLength)
		{
		}
	
		/// <summary>
		/// An override can set an element of passphrase, and the caller sees that value because the
		/// array is shared by reference.
		/// </summary>
		public virtual void FireKeyPassphrase(String userId, String keyId, String[] passphrase)
		{
		}
	
		public virtual void FireSignatureList(String userId, String issuerKeyId, String issuerUserId, String publicKeyAlgorithm, String hashAlgorithm, String effectiveDate, int signatureClass, int validityStatus)
		{
		}
	
		public virtual void FireStatus(String message)
		{
		}
	
		public virtual void FireSubkeyList(String keyId, String fingerprint, String publicKeyAlgorithm, int publicKeyLength, int usageFlags, String usage, String effectiveDate, String expirationDate, bool revoked)
		{
		}
	
	}

}
