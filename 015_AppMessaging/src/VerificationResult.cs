namespace App.Messaging
{
	internal sealed class VerificationResult
	{
		public CertificateHolder Certificate;
		
		public byte[] ContentDigest = AuthenticatorSettings.Empty;

		public string DigestAlgorithm = "";
		
		public string SmimeCapabilities = "";
		
		public string SignatureAlgorithm = "";
		
		public string SigningTime = "";
	}
}
