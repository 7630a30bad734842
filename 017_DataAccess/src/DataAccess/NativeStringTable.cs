/*
 * Fills a buffer through GetInterfaceInfo, then reads the leading 4-byte count and wraps each
 * 260-byte record that follows in a NativeString, in place. The first buffer holds room for one
 * record, 264 bytes.
 */
using System;
using System.ComponentModel;

namespace DataAccess;

[EditorBrowsable(EditorBrowsableState.Never)]
internal sealed class NativeStringTable : NativeStruct {
	internal static int HeaderOffset;

	internal static int CountOffset;

	internal static int TotalSize;

	protected override int Size => TotalSize;

	internal NativeStringTable()
		: base(true, 0) {
		Entries = new NativeString[0];
		int size = TotalSize;
		int result = IpHelperNative.GetInterfaceInfo(BufferPointer, ref size);
		// On result 122 the buffer grows to the size the call wrote back, and the call is repeated
		// once; any non-zero result after that throws.
		if (result == 122) {
			AllocateBuffer(size);
			result = IpHelperNative.GetInterfaceInfo(BufferPointer, ref size);
		}
		if (result != 0) {
			throw new NativeErrorException(result);
		}
		// Records start at offset 4, so entry 2 sits at base + 4 + 2 * 260 = base + 524.
		Entries = new NativeString[ReadInt32(HeaderOffset)];
		long start = ClientBase.PointerToLong(ref BufferPointer, 'ϐ', 'β') + CountOffset;
		int index = 0;
		IntPtr entryPointer;
		while (index < Entries.Length) {
			entryPointer = new IntPtr(start + index * NativeString.TotalSize);
			Entries[index] = new NativeString(false, entryPointer);
			_ = Entries[index].ReadText();
			index++;
		}
	}

	static NativeStringTable() {
		QueryNormalizer2.RegisterResourceResolver();
		HeaderOffset = 0;
		CountOffset = HeaderOffset + 4;
		TotalSize = CountOffset + NativeString.TotalSize;
	}
}
