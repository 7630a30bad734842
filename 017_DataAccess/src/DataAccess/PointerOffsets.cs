/*
 * Fixed 16-byte layout with fields at offsets 0, 2, 4 and 8, sized 2, 2, 4 and 8 bytes.
 */
using System.ComponentModel;

namespace DataAccess;

[EditorBrowsable(EditorBrowsableState.Never)]
internal sealed class PointerOffsets : NativeStruct {
	internal static int StartOffset;

	internal static int FirstFieldOffset;

	internal static int SecondFieldOffset;

	internal static int ThirdFieldOffset;

	internal static int TotalSize;

	protected override int Size => TotalSize;

	static PointerOffsets() {
		QueryNormalizer2.RegisterResourceResolver();
		StartOffset = 0;
		FirstFieldOffset = StartOffset + 2;
		SecondFieldOffset = FirstFieldOffset + 2;
		ThirdFieldOffset = SecondFieldOffset + 4;
		// The last field is 8 bytes wide, so the total is 8 + 8 = 16.
		TotalSize = ThirdFieldOffset + 8;
	}
}
