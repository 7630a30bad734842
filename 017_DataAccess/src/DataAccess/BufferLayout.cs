/*
 * Fixed-size layout with a pointer-sized field at offset zero followed by 64 four-byte slots; when
 * PTR_SIZE is 8, TotalSize is 8 + 256 = 264 bytes.
 */
using System.ComponentModel;
using nsoftware.Sys.Internal.Public;

namespace DataAccess
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class BufferLayout : NativeStruct
	{
		internal static int CountOffset;

		internal static int DataOffset;

		internal static int TotalSize;

		protected override int Size
		{
			get
			{
				int result=TotalSize;
				return result;
			}
		}

		static BufferLayout()
		{
			QueryNormalizer2.RegisterResourceResolver();
			CountOffset = 0;
			DataOffset = CountOffset + PTR_SIZE;
			TotalSize = DataOffset + 64 * 4;
		}
	}
}
