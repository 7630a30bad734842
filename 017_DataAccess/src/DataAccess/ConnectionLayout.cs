/*
 * Fills its own buffer from IpHelperNative.GetAdaptersInfo when constructed, using the same size,
 * resize and retry-once pattern as ChainLayout, and publishes offsets for reading it. The static
 * constructor lays offsets out back to back. It mixes 4-byte fields, pointer-sized fields, fixed
 * 256- and 128-byte blocks, an 8-byte field and inline NodeLayout entries, so widening one field
 * shifts every offset after it.
 */
namespace DataAccess;

using System.ComponentModel;
using System.Runtime.CompilerServices;

using nsoftware.Sys.Internal.Public;

[EditorBrowsable(EditorBrowsableState.Never)]
internal sealed class ConnectionLayout : NativeStruct
{
	internal static int HeaderOffset;

	internal static int StatusOffset;

	internal static int BufferOffset;

	internal static int CountOffset;

	internal static int LengthOffset;

	internal static int KeyOffset;

	internal static int ValueOffsetField;

	internal static int TypeOffset;

	internal static int NameOffset;

	internal static int ModeOffset;

	internal static int FlagOffset;

	internal static int TimeOffset;

	internal static int UserOffset;

	internal static int HostOffset;

	internal static int PortOffset;

	internal static int PathOffset;

	internal static int QueryOffset;

	internal static int SessionOffset;

	internal static int TotalSize;

	protected override int Size
	{
		get
		{
			int result= TotalSize;
			return result;
		}
	}

	internal ConnectionLayout()
	{
		int length = TotalSize;
		int num = IpHelperNative.GetAdaptersInfo(base.Pointer, ref length);
		// On 111 the buffer is resized to the length written back and the call is retried once;
		// any other nonzero result, or a repeated one, throws NativeErrorException.
		if (num == 111)
		{
			Resize(length);
			num = IpHelperNative.GetAdaptersInfo(base.Pointer, ref length);
		}
		if (num != 0)
		{
			throw new NativeErrorException(num);
		}
	}

	static ConnectionLayout()
	{
		QueryNormalizer2.RegisterResourceResolver();
		HeaderOffset = 0;
		StatusOffset = HeaderOffset + PTR_SIZE;
		BufferOffset = StatusOffset + 4;
		CountOffset = BufferOffset + 256 + 4;
		LengthOffset = CountOffset + 128 + 4;
		KeyOffset = LengthOffset + 4;
		ValueOffsetField = KeyOffset + 8;
		TypeOffset = ValueOffsetField + 4;
		NameOffset = TypeOffset + 4;
		ModeOffset = NameOffset + PTR_SIZE;
		FlagOffset = ModeOffset + PTR_SIZE;
		TimeOffset = FlagOffset + NodeLayout.EntrySize;
		UserOffset = TimeOffset + NodeLayout.EntrySize;
		HostOffset = UserOffset + NodeLayout.EntrySize;
		PortOffset = HostOffset + PTR_SIZE;
		PathOffset = PortOffset + NodeLayout.EntrySize;
		QueryOffset = PathOffset + NodeLayout.EntrySize;
		SessionOffset = QueryOffset + PTR_SIZE;
		// With PTR_SIZE 8 and EntrySize 48, CountOffset is 272, TimeOffset is 488 and TotalSize is
		// 704.
		TotalSize = SessionOffset + PTR_SIZE;
	}
}
