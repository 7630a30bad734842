namespace DataAccess
{
	partial class ProtocolHandler
	{
		/// <summary>
		/// The input and output buffers and the offset byte of a hashed stream writer
		/// (HashedStreamWriter).
		/// </summary>
		internal struct ReadState
		{
			internal ByteBuffer6 Input;

			internal ByteBuffer6 Output;

			internal int Offset;
		}
	}
}
