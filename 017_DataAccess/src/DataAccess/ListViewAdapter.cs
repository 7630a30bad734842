namespace DataAccess
{
	/// <summary>
	/// An algorithm identifier as the digest and key-wrap fields hold it (the digest of digested
	/// data, a digest info's algorithm, the OAEP parameters' hash and label source), as 015's
	/// DigestAlgorithmIdentifier is its AlgorithmIdentifier.
	/// </summary>
	internal class ListViewAdapter : EncryptorFactory
	{
		/// <summary>
		/// The time DateValue keeps.
		/// </summary>
		internal struct Timestamp
		{
			internal System.DateTime Time;
		}
	}
}
