namespace DataAccess
{
	partial class DsaParametersDecoder
	{
		/// <summary>
		/// The four state words and the 64-byte block buffer of an MD4 hash (Md4Hasher).
		/// </summary>
		internal struct KeyBuffers
		{
			internal uint[] Words;

			internal byte[] Bytes;
		}
	}
}
