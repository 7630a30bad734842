/*
 * Declares P/Invoke entry points into IPHlpAPI.dll, each filling a caller-supplied buffer whose
 * size is passed by reference. GetAdapterName builds a ChainLayout and reads text from the target
 * of its head, or of its tail when the head is null. The static constructor calls
 * QueryNormalizer2.RegisterResourceResolver before any member of the class runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace DataAccess;

[EditorBrowsable(EditorBrowsableState.Never)]
internal sealed class IpHelperNative {
	[DllImport("IPHlpAPI.dll", EntryPoint = "GetNetworkParams", CharSet = CharSet.Auto)]
	internal static extern int GetNetworkParams(IntPtr buffer, ref int size);

	[DllImport("IPHlpAPI.dll", EntryPoint = "GetAdaptersInfo", CharSet = CharSet.Auto)]
	internal static extern int GetAdaptersInfo(IntPtr buffer, ref int size);

	[DllImport("IPHlpAPI.dll", EntryPoint = "GetAdaptersAddresses", CharSet = CharSet.Auto)]
	internal static extern uint GetAdaptersAddresses(uint family, uint flags, IntPtr reserved, IntPtr buffer, ref uint size);

	[DllImport("IPHlpAPI.dll", EntryPoint = "GetInterfaceInfo", CharSet = CharSet.Auto)]
	internal static extern int GetInterfaceInfo(IntPtr buffer, ref int size);

	internal static string GetAdapterName() {
		IEnumerable<char> name;
		object layout = new ChainLayout();
		// The head is checked before the tail, and the result is null when both are null.
		if ((layout as ChainLayout).Head() != null) {
			name = (layout as ChainLayout).Head().Target()
				.ReadText();
		}
		else if (((ChainLayout)layout).Tail() != null) {
			name = ((ChainLayout)layout).Tail().Target()
				.ReadText();
		}
		else {
			name = null;
		}
		// The cast yields null when ReadText returns a character sequence that is not a string.
		return name as string;
	}

	public IpHelperNative() {
	}

	static IpHelperNative() {
		QueryNormalizer2.RegisterResourceResolver();
	}
}
