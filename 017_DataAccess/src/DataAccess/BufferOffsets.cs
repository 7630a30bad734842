/*
 * Layout descriptor that reuses StructOffsets.TotalSize as its own size, leaving all three field
 * offsets at zero.
 */
using System.ComponentModel;

namespace DataAccess;

[EditorBrowsable(EditorBrowsableState.Never)]
internal sealed class BufferOffsets : NativeStruct {
	internal static int StartOffset;

	internal static int FirstOffset;

	internal static int SecondOffset;

	internal static int TotalSize;

	protected override int Size => TotalSize;

	static BufferOffsets() {
		QueryNormalizer2.RegisterResourceResolver();
		StartOffset = 0;
		FirstOffset = 0;
		SecondOffset = 0;
		// Reading this field runs the StructOffsets static constructor first, so TotalSize becomes
		// 28.
		TotalSize = StructOffsets.TotalSize;
	}
}
