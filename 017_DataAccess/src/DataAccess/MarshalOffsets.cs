/*
 * Byte layout computed once in the static constructor: a leading block of BufferOffsets.TotalSize
 * bytes, then fields of 4, 8, 32, 4, 4, 2 and 4 bytes packed back to back with no padding.
 */
using System.ComponentModel;

namespace DataAccess;

[EditorBrowsable(EditorBrowsableState.Never)]
internal sealed class MarshalOffsets : NativeStruct {
	internal static int StartOffset;

	internal static int FirstOffset;

	internal static int SecondOffset;

	internal static int ThirdOffset;

	internal static int FourthOffset;

	internal static int FifthOffset;

	internal static int SixthOffset;

	internal static int SeventhOffset;

	internal static int TotalSize;

	protected override int Size => TotalSize;

	public MarshalOffsets() {
	}

	static MarshalOffsets() {
		QueryNormalizer2.RegisterResourceResolver();
		StartOffset = 0;
		// With BufferOffsets.TotalSize at 28, the offsets come out as 28, 32, 40, 72, 76, 80 and
		// 82, and the total is 86.
		FirstOffset = StartOffset + BufferOffsets.TotalSize;
		SecondOffset = FirstOffset + 4;
		ThirdOffset = SecondOffset + 8;
		FourthOffset = ThirdOffset + 32;
		FifthOffset = FourthOffset + 4;
		SixthOffset = FifthOffset + 4;
		SeventhOffset = SixthOffset + 2;
		TotalSize = SeventhOffset + 4;
	}
}
