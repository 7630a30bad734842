/*
 * Offset table shaped like CursorLayout, plus one more 4-byte field after the two pointer-sized
 * slots at AddressOffset; with PTR_SIZE 8, PrefixLengthOffset is 32 and TotalSize is 36.
 */
using System.ComponentModel;
using nsoftware.Sys.Internal.Public;

namespace DataAccess
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class ParameterLayout : NativeStruct
	{
		internal static int LengthOffset;

		internal static int FlagsOffset;

		internal static int NextOffset;

		internal static int AddressOffset;

		internal static int PrefixLengthOffset;

		internal static int TotalSize;

		protected override int Size
		{
			get
			{
				int result=TotalSize;
				return result;
			}
		}

		static ParameterLayout()
		{
			QueryNormalizer2.RegisterResourceResolver();
			LengthOffset = 0;
			FlagsOffset = LengthOffset + 4;
			NextOffset = FlagsOffset + 4;
			AddressOffset = NextOffset + PTR_SIZE;
			PrefixLengthOffset = AddressOffset + PTR_SIZE + PTR_SIZE;
			TotalSize = PrefixLengthOffset + 4;
		}
	}
}
