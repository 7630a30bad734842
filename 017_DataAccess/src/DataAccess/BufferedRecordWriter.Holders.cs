namespace DataAccess
{
	partial class BufferedRecordWriter
	{
		/// <summary>
		/// The Adler-32 checksum the zlib writer Compressor and reader ZlibDecompressStream keep.
		/// </summary>
		internal sealed class SourceHolder
		{
			internal Adler32Checksum Source;
		}
	}
}
