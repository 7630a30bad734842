namespace MelmeTro.core
{
	/// <summary>
	/// The master-key encryption of stored passwords and tokens: 015's AesEnvelope (a fresh AES-256 content key
	/// wrapped under the master key) under 017's name.
	/// </summary>
	internal sealed class AES256MasterKeyEncryption : App.Messaging.AesEnvelope
	{
	}
}
