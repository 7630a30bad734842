/*
 * Holds one signer's verification outcome, with empty defaults for every field except Certificate.
 */
namespace App.Messaging
{
	internal sealed class VerificationResult
	{
		public CertificateHolder Certificate;
		
		public byte[] ContentDigest = AuthenticatorSettings.EmptyBytes;

		public string DigestAlgorithm = "";
		
		public string SmimeCapabilities = "";
		
		public string SignatureAlgorithm = "";
		
		public string SigningTime = "";
	}
}
