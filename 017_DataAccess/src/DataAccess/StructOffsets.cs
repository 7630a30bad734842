/*
 * Fixed 28-byte layout with fields at 0, 2, 4, 8 and 24, sized 2, 2, 4, 16 and 4 bytes.
 * BufferOffsets takes its size from this TotalSize, and MarshalOffsets does so through
 * BufferOffsets.
 */
using System.ComponentModel;

namespace DataAccess;

[EditorBrowsable(EditorBrowsableState.Never)]
internal sealed class StructOffsets : NativeStruct {
	internal static int StartOffset;

	internal static int FirstOffset;

	internal static int SecondOffset;

	internal static int ThirdOffset;

	internal static int FourthOffset;

	internal static int TotalSize;

	protected override int Size => TotalSize;

	static StructOffsets() {
		QueryNormalizer2.RegisterResourceResolver();
		StartOffset = 0;
		FirstOffset = StartOffset + 2;
		SecondOffset = FirstOffset + 2;
		ThirdOffset = SecondOffset + 4;
		FourthOffset = ThirdOffset + 16;
		TotalSize = FourthOffset + 4;
	}
}
