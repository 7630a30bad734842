namespace App.Messaging
{
	/// <summary>
	/// Receives what a CertificateProvider lists: certificates with their flags, chain entries, the
	/// depth of a chain, progress and output lines.
	/// </summary>
	internal interface ExportLogger
	{
		void CheckChainElement(byte[] data, string subject, string issuer, string keyParams, int keyFlags, int usageFlags);

		void AddRootIfMissing(byte[] data, string subject, string issuer, string keyParams, bool flag);

		void OnChainDepth(string name, int code, string text, int value);

		void OnChainStart(int code, string message);

		void OnChainEnd(string line);
	}
}
