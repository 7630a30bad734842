/*
 * Fills its own buffer from IpHelperNative.GetAdaptersAddresses when constructed and publishes
 * offsets for reading the result. The static constructor lays fields out in strict sequence from
 * PTR_SIZE and fixed byte counts, so changing any width shifts every offset after it. The
 * constructor follows the same resize-and-retry-once pattern as ChainLayout and ConnectionLayout.
 * Here the length is unsigned, and the native result is cast to int before it is tested.
 */
namespace DataAccess;

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using nsoftware.Sys.Internal.Public;

[EditorBrowsable(EditorBrowsableState.Never)]
internal sealed class SessionLayout : NativeStruct
{
	internal static int LengthOffset;

	internal static int IfIndexOffset;

	internal static int NextOffset;

	internal static int AdapterNameOffset;

	internal static int FirstUnicastOffset;

	internal static int FirstAnycastOffset;

	internal static int FirstMulticastOffset;

	internal static int FirstDnsServerOffset;

	internal static int DnsSuffixOffset;

	internal static int DescriptionOffset;

	internal static int FriendlyNameOffset;

	internal static int PhysicalAddressOffset;

	internal static int PhysicalAddressLengthOffset;

	internal static int FlagsOffset;

	internal static int MtuOffset;

	internal static int IfTypeOffset;

	internal static int OperStatusOffset;

	internal static int Ipv6IfIndexOffset;

	internal static int ZoneIndicesOffset;

	internal static int FirstPrefixOffset;

	internal static int TransmitSpeedOffset;

	internal static int ReceiveSpeedOffset;

	internal static int FirstWinsServerOffset;

	internal static int FirstGatewayOffset;

	internal static int Ipv4MetricOffset;

	internal static int Ipv6MetricOffset;

	internal static int LuidOffset;

	internal static int Dhcpv4ServerOffset;

	internal static int CompartmentIdOffset;

	internal static int NetworkGuidOffset;

	internal static int ConnectionTypeOffset;

	internal static int TunnelTypeOffset;

	internal static int Dhcpv6ServerOffset;

	internal static int Dhcpv6ServerLengthOffset;

	internal static int Dhcpv6ClientDuidOffset;

	internal static int Dhcpv6ClientDuidLengthOffset;

	internal static int Dhcpv6IaidOffset;

	internal static int FirstDnsSuffixOffset;

	internal static int TotalSize;

	protected override int Size => TotalSize;

	internal SessionLayout()
	{
		// The first call gets only TotalSize bytes; the buffer grows only when the call reports
		// 111 and writes a larger length back.
		uint length = (uint)TotalSize;
		int num = (int)IpHelperNative.GetAdaptersAddresses(0u, 208u, IntPtr.Zero, base.Pointer, ref length);
		if (num == 111)
		{
			Resize((int)length);
			num = (int)IpHelperNative.GetAdaptersAddresses(0u, 208u, IntPtr.Zero, base.Pointer, ref length);
		}
		// Any nonzero result, including a repeated 111 after resizing, becomes a
		// NativeErrorException.
		if (num != 0)
		{
			throw new NativeErrorException(num);
		}
	}

	static SessionLayout()
	{
		QueryNormalizer2.RegisterResourceResolver();
		LengthOffset = 0;
		IfIndexOffset = LengthOffset + 4;
		NextOffset = IfIndexOffset + 4;
		AdapterNameOffset = NextOffset + PTR_SIZE;
		FirstUnicastOffset = AdapterNameOffset + PTR_SIZE;
		FirstAnycastOffset = FirstUnicastOffset + PTR_SIZE;
		FirstMulticastOffset = FirstAnycastOffset + PTR_SIZE;
		FirstDnsServerOffset = FirstMulticastOffset + PTR_SIZE;
		DnsSuffixOffset = FirstDnsServerOffset + PTR_SIZE;
		DescriptionOffset = DnsSuffixOffset + PTR_SIZE;
		FriendlyNameOffset = DescriptionOffset + PTR_SIZE;
		PhysicalAddressOffset = FriendlyNameOffset + PTR_SIZE;
		// PhysicalAddressOffset holds an 8-byte block; with PTR_SIZE 8 it starts at 80, after two
		// 4-byte fields and nine pointer-sized slots.
		PhysicalAddressLengthOffset = PhysicalAddressOffset + 8;
		FlagsOffset = PhysicalAddressLengthOffset + 4;
		MtuOffset = FlagsOffset + 4;
		IfTypeOffset = MtuOffset + 4;
		OperStatusOffset = IfTypeOffset + 4;
		Ipv6IfIndexOffset = OperStatusOffset + 4;
		ZoneIndicesOffset = Ipv6IfIndexOffset + 4;
		// ZoneIndicesOffset reserves 64 bytes; with PTR_SIZE 8 it sits at 112, which puts
		// FirstPrefixOffset at 176.
		FirstPrefixOffset = ZoneIndicesOffset + 64;
		TransmitSpeedOffset = FirstPrefixOffset + PTR_SIZE;
		ReceiveSpeedOffset = TransmitSpeedOffset + 8;
		FirstWinsServerOffset = ReceiveSpeedOffset + 8;
		FirstGatewayOffset = FirstWinsServerOffset + PTR_SIZE;
		Ipv4MetricOffset = FirstGatewayOffset + PTR_SIZE;
		Ipv6MetricOffset = Ipv4MetricOffset + 4;
		LuidOffset = Ipv6MetricOffset + 4;
		Dhcpv4ServerOffset = LuidOffset + 8;
		// Dhcpv4ServerOffset reserves two pointer-sized slots, so with PTR_SIZE 8 it spans bytes
		// 232 to 248.
		CompartmentIdOffset = Dhcpv4ServerOffset + PTR_SIZE + PTR_SIZE;
		NetworkGuidOffset = CompartmentIdOffset + PTR_SIZE;
		ConnectionTypeOffset = NetworkGuidOffset + PTR_SIZE;
		TunnelTypeOffset = ConnectionTypeOffset + 4;
		Dhcpv6ServerOffset = TunnelTypeOffset + PTR_SIZE;
		Dhcpv6ServerLengthOffset = Dhcpv6ServerOffset + 4;
		// Dhcpv6ServerLengthOffset is followed by PTR_SIZE plus 4 bytes, and the client DUID block
		// then takes 128 + 2 bytes.
		Dhcpv6ClientDuidOffset = Dhcpv6ServerLengthOffset + PTR_SIZE + 4;
		Dhcpv6ClientDuidLengthOffset = Dhcpv6ClientDuidOffset + 128 + 2;
		Dhcpv6IaidOffset = Dhcpv6ClientDuidLengthOffset + 4;
		FirstDnsSuffixOffset = Dhcpv6IaidOffset + 4;
		// With PTR_SIZE 8 the sequence ends with FirstDnsSuffixOffset at 430 and TotalSize at 438.
		TotalSize = FirstDnsSuffixOffset + PTR_SIZE;
	}
}
