namespace App.Messaging
{
	/// <summary>
	/// Padding of the last block of a block cipher, in the order of
	/// System.Security.Cryptography.PaddingMode: Pending none, Ready PKCS #7, Active zeros,
	/// Done ANSI X.923, Failed ISO 10126.
	/// </summary>
	internal enum ResultState
	{
		Pending = 1,
		Ready = 2,
		Active = 3,
		Done = 4,
		Failed = 5
	}
}
