/*
 * View over a fixed 260-byte native record: a 4-byte header, then a 256-byte area read as a C
 * string.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DataAccess;

[EditorBrowsable(EditorBrowsableState.Never)]
internal sealed class NativeString : NativeStruct {
	internal static int HeaderOffset;

	internal static int DataOffset;

	internal static int TotalSize;

	protected override int Size => TotalSize;

	/// <summary>
	/// NativeStringTable creates these with owned set to false, each pointing into its own buffer.
	/// </summary>
	internal NativeString(bool owned, nint pointer)
		: base(owned, pointer) {
	}

	[SpecialName]
	internal string ReadText() {
		// Starts at offset 4 with a length of 256 bytes; gives null when ReadCString's result is
		// not a string.
		IEnumerable<char> text = ReadCString(DataOffset, TotalSize - DataOffset, false);
		return text as string;
	}

	static NativeString() {
		QueryNormalizer2.RegisterResourceResolver();
		HeaderOffset = 0;
		DataOffset = HeaderOffset + 4;
		TotalSize = DataOffset + 256;
	}
}
