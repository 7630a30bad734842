namespace DataAccess
{
	internal sealed partial class ChunkWriter
	{
		/// <summary>
		/// BufferedStreamWrapper's wrapped stream and the count of valid bytes in its buffer.
		/// </summary>
		internal sealed class ChunkState
		{
			internal int Position;
			internal System.IO.Stream Stream;
		}
	}
}
