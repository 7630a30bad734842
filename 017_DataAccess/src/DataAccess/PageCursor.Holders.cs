namespace DataAccess
{
	internal sealed partial class PageCursor
	{
		/// <summary>
		/// BufferHolder's range start and end buffers.
		/// </summary>
		internal struct CursorRange
		{
			internal ByteBuffer6 Start;

			internal ByteBuffer6 End;
		}
	}
}
