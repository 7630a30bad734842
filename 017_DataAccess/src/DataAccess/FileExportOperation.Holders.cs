namespace DataAccess
{
	/// <summary>
	/// Named as a decoder type key (OperationRegistry) and as the outer type of StreamDecoder2's
	/// holder; nothing else of it exists.
	/// </summary>
	internal partial class FileExportOperation
	{
		/// <summary>
		/// StreamDecoder2's decoded characters, the bytes left over from the last input and the
		/// character that stands for an undecodable byte.
		/// </summary>
		internal struct ParseBuffer
		{
			internal char[] Chars;
			internal byte[] Bytes;
			internal char Delimiter;
		}
	}
}
