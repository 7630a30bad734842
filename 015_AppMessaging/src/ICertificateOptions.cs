namespace App.Messaging
{
	/// <summary>
	/// What a certificate-bearing object tells about its settings: J the names of the settings
	/// that select the certificate, O whether they are in use.
	/// </summary>
	internal interface ICertificateOptions
	{
		string[] J();

		bool O();
	}
}
