/*
 * Fixed 16-byte character block; ReadText passes offset zero and the full 16-byte length to
 * ReadCString, and NodeLayout sizes its two string blocks from TotalSize.
 */
namespace DataAccess;

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using nsoftware.Sys.Internal.Public;

[EditorBrowsable(EditorBrowsableState.Never)]
internal sealed class StringLayout : NativeStruct
{
	internal static int BaseOffset;

	internal static int TotalSize;

	protected override int Size => TotalSize;

	internal StringLayout(bool @public, nint ptr)
		: base(@public, ptr)
	{
	}

	[SpecialName]
	internal string ReadText()
	{
		return ReadCString(BaseOffset, TotalSize - BaseOffset);
	}
	static StringLayout()
	{
		QueryNormalizer2.RegisterResourceResolver();
		BaseOffset = 0;
		TotalSize = BaseOffset + 16;
	}
}
