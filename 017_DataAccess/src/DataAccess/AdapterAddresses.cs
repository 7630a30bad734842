/*
 * Sequential value type for interop whose string fields cross into native code as pointers to wide
 * (UTF-16) strings, between plain integer and GUID fields; its static constructor calls the shared
 * resolver registration before first use.
 */
using System;
using System.Runtime.InteropServices;

namespace DataAccess;

internal struct AdapterAddresses {
	[MarshalAs(UnmanagedType.LPWStr)]
	public string AdapterName;

	[MarshalAs(UnmanagedType.LPWStr)]
	public string Description;

	public uint Length;

	public Guid NetworkGuid;

	[MarshalAs(UnmanagedType.LPWStr)]
	public string FriendlyName;

	[MarshalAs(UnmanagedType.LPWStr)]
	public string DnsSuffix;

	public uint Flags;

	[MarshalAs(UnmanagedType.LPWStr)]
	public string Address;

	[MarshalAs(UnmanagedType.LPWStr)]
	public string PhysicalAddress;

	static AdapterAddresses() {
		QueryNormalizer2.RegisterResourceResolver();
	}
}
