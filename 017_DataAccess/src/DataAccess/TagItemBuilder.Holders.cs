namespace DataAccess
{
	internal sealed partial class TagItemBuilder
	{
		/// <summary>
		/// QueryParser4's input bytes and the filter it decoded from them.
		/// </summary>
		internal sealed class PackedData
		{
			internal byte[] Data;

			internal ByteBuffer4 Info;
		}
	}
}
