namespace App.Messaging
{
	/// <summary>
	/// A stream cipher for compressed output: each byte is XORed with w(), the next key byte, and
	/// then the plain byte is fed back with H.
	/// </summary>
	internal interface IEncryptor
	{
		byte w();

		void H(byte plain);
	}
}
