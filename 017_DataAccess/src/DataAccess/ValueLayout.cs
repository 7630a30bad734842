/*
 * Offset table for two 4-byte fields, a pointer-sized NextOffset and two pointer-sized slots from
 * AddressOffset; it makes no native call of its own, and with PTR_SIZE 8 TotalSize is 32.
 */
namespace DataAccess;

using System.ComponentModel;
using nsoftware.Sys.Internal.Public;

[EditorBrowsable(EditorBrowsableState.Never)]
internal sealed class ValueLayout : NativeStruct
{
	internal static int LengthOffset;

	internal static int FlagsOffset;

	internal static int NextOffset;

	internal static int AddressOffset;

	internal static int TotalSize;

	protected override int Size
	{
		get
		{
			int result=TotalSize;
			return result;
		}
	}

	static ValueLayout()
	{
		QueryNormalizer2.RegisterResourceResolver();
		LengthOffset = 0;
		FlagsOffset = LengthOffset + 4;
		NextOffset = FlagsOffset + 4;
		AddressOffset = NextOffset + PTR_SIZE;
		TotalSize = AddressOffset + PTR_SIZE + PTR_SIZE;
	}
}
