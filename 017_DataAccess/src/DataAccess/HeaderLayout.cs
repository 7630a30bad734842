/*
 * Offset table for a native record made of two 4-byte fields, a pointer-sized slot, two more
 * pointer-sized slots, then seven 4-byte fields; Size simply reports TotalSize.
 */
namespace DataAccess;

using System.ComponentModel;

using nsoftware.Sys.Internal.Public;

[EditorBrowsable(EditorBrowsableState.Never)]
internal sealed class HeaderLayout : NativeStruct
{
	internal static int VersionOffset;

	internal static int CountOffset;

	internal static int IndexOffset;

	internal static int HandleOffset;

	internal static int AddressOffset;

	internal static int MaskOffset;

	internal static int TypeOffset;

	internal static int StateOffset;

	internal static int MetricOffset;

	internal static int FlagsOffset;

	internal static int ReservedOffset;

	internal static int TotalSize;

	protected override int Size => TotalSize;

	static HeaderLayout()
	{
		QueryNormalizer2.RegisterResourceResolver();
		VersionOffset = 0;
		CountOffset = VersionOffset + 4;
		IndexOffset = CountOffset + 4;
		HandleOffset = IndexOffset + PTR_SIZE;
		// HandleOffset spans two pointer-sized slots, so with PTR_SIZE 8 AddressOffset is 16 + 16
		// = 32 and TotalSize ends at 60.
		AddressOffset = HandleOffset + PTR_SIZE + PTR_SIZE;
		MaskOffset = AddressOffset + 4;
		TypeOffset = MaskOffset + 4;
		StateOffset = TypeOffset + 4;
		MetricOffset = StateOffset + 4;
		FlagsOffset = MetricOffset + 4;
		ReservedOffset = FlagsOffset + 4;
		TotalSize = ReservedOffset + 4;
	}
}
