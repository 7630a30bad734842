namespace DataAccess
{
	partial class RemoteFileStream
	{
		/// <summary>
		/// The AES encrypting transform's (AesEncryptTransform) 1024-word lookup table.
		/// </summary>
		internal sealed class WordBuffer
		{
			internal uint[] Table;
		}
	}
}
