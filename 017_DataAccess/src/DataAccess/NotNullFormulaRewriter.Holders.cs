namespace DataAccess
{
	partial class NotNullFormulaRewriter
	{
		/// <summary>
		/// ArchiveReader2's codec settings and progress.
		/// </summary>
		internal sealed class ReaderState
		{
			internal string Name;

			internal int Position;

			internal int Length;

			internal int Offset;

			internal bool IsComplete;

			internal string CommandText;

			internal byte[] Buffer;

			internal ByteStream Kind;

			internal bool IsOpen;

			internal int Depth;

			internal bool HasValue;

			internal long StartOffset;

			internal long EndOffset;
		}
	}
}
