/*
 * Fills its own buffer from IpHelperNative.GetNetworkParams when constructed, and publishes
 * offsets for reading that buffer along with two node accessors. The static constructor derives
 * every offset from PTR_SIZE and NodeLayout.EntrySize. Reading EntrySize runs NodeLayout's static
 * constructor first, so its value is ready. Head follows a pointer stored in the buffer, while
 * Tail wraps the node held inline at DnsServerListOffset.
 */
namespace DataAccess;

using System.ComponentModel;
using System.Runtime.CompilerServices;
using nsoftware.Sys.Internal.Public;

[EditorBrowsable(EditorBrowsableState.Never)]
internal sealed class ChainLayout : NativeStruct
{
	internal static int HostNameOffset;

	internal static int DomainNameOffset;

	internal static int CurrentDnsServerOffset;

	internal static int DnsServerListOffset;

	internal static int NodeTypeOffset;

	internal static int ScopeIdOffset;

	internal static int EnableRoutingOffset;

	internal static int EnableProxyOffset;

	internal static int EnableDnsOffset;

	internal static int TotalSize;

	protected override int Size
	{
		get
		{
			int result=TotalSize;
			return result;
		}
	}

	internal ChainLayout()
	{
		int length = TotalSize;
		int num = IpHelperNative.GetNetworkParams(base.Pointer, ref length);
		// A return of 111 resizes the buffer to the length the first call wrote back and retries
		// once; any nonzero result after that, including a second 111, throws.
		if (num == 111)
		{
			Resize(length);
			num = IpHelperNative.GetNetworkParams(base.Pointer, ref length);
		}
		if (num != 0)
		{
			throw new NativeErrorException(num);
		}
	}

	[SpecialName]
	internal NodeLayout Head()
	{
		return ReadNodeAt(ReadIntPtr(CurrentDnsServerOffset));
	}

	[SpecialName]
	internal NodeLayout Tail()
	{
		NodeLayout result= ReadNode(DnsServerListOffset);
        return result;
	}
	static ChainLayout()
	{
		QueryNormalizer2.RegisterResourceResolver();
		HostNameOffset = 0;
		DomainNameOffset = HostNameOffset + 128 + 4;
		CurrentDnsServerOffset = DomainNameOffset + 128 + 4;
		DnsServerListOffset = CurrentDnsServerOffset + PTR_SIZE;
		NodeTypeOffset = DnsServerListOffset + NodeLayout.EntrySize;
		ScopeIdOffset = NodeTypeOffset + 4;
		EnableRoutingOffset = ScopeIdOffset + 64 * 4 + 4;
		EnableProxyOffset = EnableRoutingOffset + 4;
		EnableDnsOffset = EnableProxyOffset + 4;
		TotalSize = EnableDnsOffset + 4;
	}
}
