/*
 * View over a native node made of a pointer-sized link, two 16-byte StringLayout blocks and a
 * pointer-sized trailer, so EntrySize is 2 × PTR_SIZE + 32, which is 48 when PTR_SIZE is 8.
 */
namespace DataAccess;

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using nsoftware.Sys.Internal.Public;

[EditorBrowsable(EditorBrowsableState.Never)]
internal sealed class NodeLayout : NativeStruct
{
	internal static int LinkOffset;

	internal static int DataOffset;

	internal static int ValueOffset;

	internal static int FlagsOffset;

	internal static int EntrySize;

	protected override int Size => EntrySize;

	internal NodeLayout(bool @public, nint ptr)
		: base(@public, ptr)
	{
	}

	[SpecialName]
	internal StringLayout Target()
	{
		// Wraps the first string block as a non-owned StringLayout, or returns null when
		// ReadStruct yields a zero pointer.
		return ReadStringField(DataOffset);
	}
	static NodeLayout()
	{
		QueryNormalizer2.RegisterResourceResolver();
		LinkOffset = 0;
		DataOffset = LinkOffset + PTR_SIZE;
		ValueOffset = DataOffset + StringLayout.TotalSize;
		FlagsOffset = ValueOffset + StringLayout.TotalSize;
		EntrySize = FlagsOffset + PTR_SIZE;
	}
}
