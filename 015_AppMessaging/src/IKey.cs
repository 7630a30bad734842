namespace App.Messaging
{
	/// <summary>
	/// A key: the name of its algorithm, the name of its encoding and its encoded bytes.
	/// </summary>
	internal interface IKey
	{
		string GetAlgorithmName();

		string GetFormatName();

		byte[] GetEncoded();
	}
}
