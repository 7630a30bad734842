namespace DataAccess
{
	using System.Runtime.InteropServices;
	using System.Security.Permissions;
	using System;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;
	using System.ComponentModel;

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class NativeMethods2
	{
	#region PInvoked methods

		[DllImport("Kernel32.dll", EntryPoint = "GetLastError")]
		extern static private int GetLastErrorNt();
		[DllImport("Kernel32.dll", EntryPoint = "SetLastError")]
		extern static private void SetLastErrorNt(int errorCode);
		[DllImport("Kernel32.dll", EntryPoint = "FormatMessage"
			, CharSet = CharSet.Auto)]
		extern static private int FormatMessageNt(int flags, IntPtr source, int messageId, int languageId, ref string buffer, int size, IntPtr arguments);
		[DllImport("Kernel32.dll", EntryPoint = "LocalAlloc")]
		extern static private IntPtr LocalAllocNt(int flags, int bytes);
		[DllImport("Kernel32.dll", EntryPoint = "LocalFree")]
		extern static private IntPtr LocalFreeNt(IntPtr memory);
	#endregion
	#region PInvoked methods

		[DllImport("coredll.dll", EntryPoint = "GetLastError")]
		extern static private int GetLastErrorCe();
		[DllImport("coredll.dll", EntryPoint = "SetLastError")]
		extern static private void SetLastErrorCe(int errorCode);
		[DllImport("coredll.dll", EntryPoint = "FormatMessage"
			, CharSet = CharSet.Auto)]
		extern static private int FormatMessageCe(int flags, IntPtr source, int messageId, int languageId, ref string buffer, int size, IntPtr arguments);
		[DllImport("coredll.dll", EntryPoint = "LocalAlloc")]
		extern static private IntPtr LocalAllocCe(int flags, int bytes);
		[DllImport("coredll.dll", EntryPoint = "LocalFree")]
		extern static private IntPtr LocalFreeCe(IntPtr memory);
	#endregion

		#region Dynamically imported methods

		/// <summary>
		/// Two 16-bit fields in sequence give the four-byte version structure that QOSCreateHandle
		/// reads.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=0)]
		internal struct QosVersion
		{
			public ushort MajorVersion;
			public ushort MinorVersion;
		}

		[DllImport("qwave.dll", EntryPoint = "QOSCreateHandle", CharSet = CharSet.Auto)]
		extern static private bool QOSCreateHandle(ref NativeMethods2.QosVersion version, ref IntPtr qosHandle);

		[DllImport("qwave.dll", EntryPoint = "QOSCloseHandle", CharSet = CharSet.Auto)]
		extern static private bool QOSCloseHandle(IntPtr qosHandle);

		[DllImport("qwave.dll", EntryPoint = "QOSSetFlow", CharSet = CharSet.Auto)]
		extern static private bool QOSSetFlow(IntPtr qosHandle, int flowId, int operation, int size, byte[] buffer, int flags, IntPtr overlapped);

		[DllImport("qwave.dll", EntryPoint = "QOSAddSocketToFlow", CharSet = CharSet.Auto)]
		extern static private bool QOSAddSocketToFlow(IntPtr qosHandle, IntPtr socket, byte[] destination, Int16 trafficType, int flags, ref int flowId);

		[DllImport("qwave.dll", EntryPoint = "QOSRemoveSocketFromFlow", CharSet = CharSet.Auto)]
		extern static private bool QOSRemoveSocketFromFlow(IntPtr qosHandle, IntPtr socket, int flowId, int flags);
		#endregion

		#region Memory allocation flags

		/// <summary>
		/// Zero-initializes the block so callers never see leftover data.
		/// </summary>
		const int LocalMemoryZeroInit = 0x00000040;

		#endregion

		//---------------------------------------------------------------------
		// COSIntro: Allocate a block of local memory
		//---------------------------------------------------------------------
		//     Calls process-specific API to allocate a zero-initialized block
		// of local memory of the given size.
		//---------------------------------------------------------------------
		// COSParameters:
		//   size: The number of bytes to allocate
		//---------------------------------------------------------------------
		// COSOutput: The pointer to the allocated memory
		//---------------------------------------------------------------------
		internal static IntPtr AllocateLocalMemory(int size)
		{
			// Platform is checked on each call, so the same assembly picks the desktop or CE
			// library at run time; only the matching import is ever bound.
			IntPtr memory = IntPtr.Zero;
			switch (System.Environment.OSVersion.Platform)
			{
			case System.PlatformID.Win32NT:
				// Ensure that we are running in Windows NT/XP/2000
				memory = LocalAllocNt(LocalMemoryZeroInit, size);
				break;

			case System.PlatformID.WinCE:
				// Ensure that we are running in Windows CE (mobile devices)
				memory = LocalAllocCe(LocalMemoryZeroInit, size);
				break;

			default:
				string errorText = "Failed to allocate memory : Incompatible platform : "
					+ System.Environment.OSVersion.ToString();
				throw new System.SystemException(errorText);
			}
			// A zero pointer means the allocation failed; the error code is read at once so it
			// belongs to the LocalAlloc call.
			if (memory == IntPtr.Zero)
				throw new NativeErrorException(GetLastErrorCode());
			return memory;
		}

		//---------------------------------------------------------------------
		// COSIntro: Free a block of local memory
		//---------------------------------------------------------------------
		//     Calls process-specific API to free a block of local memory and
		// resets the given pointer.
		//---------------------------------------------------------------------
		// COSParameters:
		//   memory: The pointer to the memory to free
		//---------------------------------------------------------------------
		internal static void FreeLocalMemory(ref IntPtr memory)
		{
			// A zero pointer is taken as already freed, so calling twice with the same variable is
			// harmless.
			if (memory == IntPtr.Zero)
				return;
			switch (System.Environment.OSVersion.Platform)
			{
			case System.PlatformID.Win32NT:
				// Ensure that we are running in Windows NT/XP/2000
				memory = LocalFreeNt(memory);
				break;

			case System.PlatformID.WinCE:
				// Ensure that we are running in Windows CE (mobile devices)
				memory = LocalFreeCe(memory);
				break;

			default:
				string errorText = "Failed to free memory : Incompatible platform : "
					+ System.Environment.OSVersion.ToString();
				throw new System.SystemException(errorText);
			}
			// On failure the pointer stays set, letting the caller see which block remains.
			if (memory != IntPtr.Zero)
				throw new NativeErrorException(GetLastErrorCode());
		}

		//---------------------------------------------------------------------
		// COSIntro: Get the last system error code
		//---------------------------------------------------------------------
		//     Calls process-specific API to get the last system error code
		// of the calling thread.
		//---------------------------------------------------------------------
		// COSOutput: The last system error code
		//---------------------------------------------------------------------
		internal static int GetLastErrorCode()
		{
			switch (System.Environment.OSVersion.Platform)
			{
			case System.PlatformID.Win32NT:
				// Ensure that we are running in Windows NT/XP/2000
				int errorCode = GetLastErrorNt();
				return errorCode;

			case System.PlatformID.WinCE:
				// Ensure that we are running in Windows CE (mobile devices)
				int errorCodeCe = GetLastErrorCe();
				return errorCodeCe;

			default:
				string errorText = "Failed to get System Error : Incompatible platform : "
					+ System.Environment.OSVersion.ToString();
				throw new System.SystemException(errorText);
			}
		}

		//---------------------------------------------------------------------
		// COSIntro: Set the last system error code
		//---------------------------------------------------------------------
		//     Calls process-specific API to set the last system error code
		// of the calling thread.
		//---------------------------------------------------------------------
		// COSParameters:
		//   nCode: The given error code [system error code]
		//---------------------------------------------------------------------
		internal static void SetLastErrorCode(int nCode)
		{
			switch (System.Environment.OSVersion.Platform)
			{
			case System.PlatformID.Win32NT:
				// Ensure that we are running in Windows NT/XP/2000
				SetLastErrorNt(nCode);
				break;

			case System.PlatformID.WinCE:
				// Ensure that we are running in Windows CE (mobile devices)
				SetLastErrorCe(nCode);
				break;

			default:
				string errorText = "Failed to set System Error : Incompatible platform : "
					+ System.Environment.OSVersion.ToString();
				throw new System.SystemException(errorText);
			}
		}

		//---------------------------------------------------------------------
		// COSIntro: Reset the last system error code
		//---------------------------------------------------------------------
		//     Sets the last system error code to zero if it is not zero yet.
		//---------------------------------------------------------------------
		internal static void ResetLastError()
		{
			// Reads before writing so an already zero code is not rewritten.
			if (GetLastErrorCode() != 0)
				SetLastErrorCode(0);
		}

		//---------------------------------------------------------------------
		// COSIntro: Get the System Error string for the last error code
		//---------------------------------------------------------------------
		//     Gets the last system error code and returns the error string
		// corresponding to it.
		//---------------------------------------------------------------------
		// COSOutput: The corresponding system error string
		//---------------------------------------------------------------------
		internal static string GetLastErrorText()
		{
			// Must run right after the failing call, since any native call in between may
			// overwrite the thread's last error.
			int errorCode = GetLastErrorCode();
			string errorText = GetErrorMessage(errorCode);

			return errorText;
		}

		#region Formatting engine flags

		const int FormatMessageAllocateBuffer = 0x00000100;
        const int FormatMessageIgnoreInserts = 0x00000200;
		const int FormatMessageFromSystem = 0x00001000;

		#endregion

		//---------------------------------------------------------------------
		// COSIntro: Get the System Error string from a system error code
		//---------------------------------------------------------------------
		//     Calls process-specific API to get an error string corresponding
		// to the given system error code.
		//     These error codes are among those returned by functions like 
		// GetLastError or Marshal.GetLastWin32Error and exceptions thrown by 
		// runtime functions like those of System.Error and 
		// System.SystemException classes.
		//---------------------------------------------------------------------
		// COSOutput: The corresponding system error string
		//---------------------------------------------------------------------
		internal static string GetErrorMessage(int nCode)
		{
			// With AllocateBuffer the system allocates the text and the size argument is a
			// minimum, which is why zero is passed; IgnoreInserts keeps placeholders in system
			// messages from reading the null argument array.
			int flags = FormatMessageFromSystem | FormatMessageIgnoreInserts | FormatMessageAllocateBuffer;

			// Receive the string version of the system error code
			string message = null;
			int length = FormatSystemMessage(
				flags,					// Directives
				IntPtr.Zero,			// Location of the message definition
				nCode,					// Error code
				0,						// Language ID to use
				ref message,			// Buffer to accept the string
				0,						// Maximum size of the buffer
				IntPtr.Zero				// Array of insert values
			);
			// Check if any error occurred
			if ((message == null) || (length <= 0))
				message = "Unknown system error";
			else
			{
				// Remove the trailing line breaks from the error string
				while ((message[length - 1] == '\r') || (message[length - 1] == '\n'))
					length--;
				message = message.Substring(0, length);
			}

			// The code is always appended, so even unknown codes keep their number, e.g. "Unknown
			// system error (Error code: 87)".
			return string.Format("{0} (Error code: {1})", message, nCode);
		}

		/// <summary>
		/// Dispatches to the same FormatMessage on the library for the current platform; arguments
		/// are passed through unchanged.
		/// </summary>
		internal static int FormatSystemMessage(int a, IntPtr b, int c, int d, ref string e, int f, IntPtr g)
		{
			switch (System.Environment.OSVersion.Platform)
			{
			case System.PlatformID.Win32NT:
				return FormatMessageNt(a, b, c, d, ref e, f, g);

			case System.PlatformID.WinCE:
				return FormatMessageCe(a, b, c, d, ref e, f, g);

			default:
				string errorText = "Failed to format message : Incompatible platform : "
					+ System.Environment.OSVersion.ToString();
				throw new System.SystemException(errorText);
			}
		}

		//---------------------------------------------------------------------
		// COSIntro: Create a QOS handle
		//---------------------------------------------------------------------
		//     Calls internal API to create a QOS handle. Only WINDOWS VISTA
		// and later versions are supported.
		//     Right now, 'qwave.dll' is not available for WINDOWS CE so it is  
		// not supported there.
		//---------------------------------------------------------------------
		// COSOutput: YES if the handle was created, NO otherwise
		//---------------------------------------------------------------------
		internal static bool OpenQosHandle(ref NativeMethods2.QosVersion version, ref IntPtr qosHandle)
		{
			// The implementation is for Windows Vista and later versions
			if ((System.Environment.OSVersion.Version.Major >= 6) && (System.Environment.OSVersion.Platform == System.PlatformID.Win32NT))
				return QOSCreateHandle(ref version, ref qosHandle);

			string errorText = "QOS is not supported : Incompatible platform : "
				+ System.Environment.OSVersion.ToString();
			throw new System.SystemException(errorText);
		}

		//---------------------------------------------------------------------
		// COSIntro: Close a QOS handle
		//---------------------------------------------------------------------
		//     Calls internal API to close the given QOS handle. Only WINDOWS
		// VISTA and later versions are supported.
		//     Right now, 'qwave.dll' is not available for WINDOWS CE so it is  
		// not supported there.
		//---------------------------------------------------------------------
		// COSOutput: YES if the handle was closed, NO otherwise
		//---------------------------------------------------------------------
		internal static bool CloseQosHandle(IntPtr qosHandle)
		{
			bool result;
			// The implementation is for Windows Vista and later versions
			if ((System.Environment.OSVersion.Version.Major >= 6) && (System.Environment.OSVersion.Platform == System.PlatformID.Win32NT))
				result = QOSCloseHandle(qosHandle);
			else
			{
				string errorText = "QOS is not supported : Incompatible platform : "
					+ System.Environment.OSVersion.ToString();
				throw new System.SystemException(errorText);
			}

			return result;
		}

        internal static bool AddSocketToQosFlow(IntPtr qosHandle, Socket socket, SocketAddress destination, System.Int16 trafficType, int flags, ref int flowId)
		{
			bool result;
			// The implementation is for Windows Vista and later versions
			if ((System.Environment.OSVersion.Version.Major >= 6) && (System.Environment.OSVersion.Platform == System.PlatformID.Win32NT))
			{
	            // The SocketAddress bytes are copied to a plain array because the native call
	            // takes a raw sockaddr buffer; Size covers the whole structure, family field
	            // included.
	            byte [] address = new byte[destination.Size];
	            for (int index = 0; index < address.Length; index++)
		            address[index] = destination[index];

				// socket.Handle passes the native socket handle; the Socket must stay open while
				// it is in the flow.
				result = QOSAddSocketToFlow(qosHandle, socket.Handle, address, trafficType, flags, ref flowId);
			}
            else
			{
				string errorText = "QOS is not supported : Incompatible platform : "
					+ System.Environment.OSVersion.ToString();
				throw new System.SystemException(errorText);
			}

			return result;
		}

        internal static bool RemoveSocketFromQosFlow(IntPtr qosHandle, Socket socket, int flowId, int flags)
		{
			bool result;
			// The implementation is for Windows Vista and later versions
			if ((System.Environment.OSVersion.Version.Major >= 6) && (System.Environment.OSVersion.Platform == System.PlatformID.Win32NT))
				result = QOSRemoveSocketFromFlow(qosHandle, socket.Handle, flowId, flags);
			else
			{
				string errorText = "QOS is not supported : Incompatible platform : "
					+ System.Environment.OSVersion.ToString();
				throw new System.SystemException(errorText);
			}

			return result;
		}

        internal static bool SetQosFlow(IntPtr qosHandle, int flowId, int operation, byte [] buffer)
		{
			bool result;
			// The implementation is for Windows Vista and later versions
			if ((System.Environment.OSVersion.Version.Major >= 6) && (System.Environment.OSVersion.Platform == System.PlatformID.Win32NT))
				result = QOSSetFlow(qosHandle, flowId, operation, buffer.Length, buffer, 0, IntPtr.Zero);
			else
			{
				string errorText = "QOS is not supported : Incompatible platform : "
					+ System.Environment.OSVersion.ToString();
				throw new System.SystemException(errorText);
			}

			return result;
		}

		#region QOS flow flags

		/// <summary>
		/// Non-adaptive keeps the flow from probing the network to tune its own settings.
		/// </summary>
		const int QosNonAdaptiveFlow = 0x00000002;
		const int QosSetOutgoingDscpValue = 2;

		#endregion

		//---------------------------------------------------------------------
		// COSIntro: Apply QOS settings to a socket
		//---------------------------------------------------------------------
		//     Creates the QOS handle if needed, removes the previous socket
		// from its flow, adds the new socket to a flow with the given traffic
		// type and sets the outgoing DSCP value if one is given.
		//---------------------------------------------------------------------
		internal static void ApplySocketQos(Socket previousSocket, Socket socket, EndPoint destination, ref IntPtr qosHandle, System.Int16 trafficType, ref int flowId, int dscpValue)
		{
			// Nothing to do without a traffic type or a DSCP value
			if ((trafficType == 0) && (dscpValue == 0))
				return;

			// The handle is created once and kept by the caller through the ref parameter; later
			// calls reuse it and only open a new one while it is still zero.
			if (qosHandle == IntPtr.Zero)
			{
				NativeMethods2.QosVersion version = new NativeMethods2.QosVersion();
				// The minor version stays zero, so the requested QOS version is 1.0.
				version.MajorVersion = 1;
				if (!OpenQosHandle(ref version, ref qosHandle))
					throw new System.Exception("Failed to create QOS handle : Error code " + GetLastErrorCode() + ".");
			}

			// The previous socket leaves its flow before the new one joins, and flowId is cleared
			// even if removal fails, so a stale id never reaches QOSAddSocketToFlow, which takes a
			// zero flowId to mean a new flow.
			if ((previousSocket != null) && (flowId != 0))
			{
				RemoveSocketFromQosFlow(qosHandle, previousSocket, flowId, 0);
				flowId = 0;
			}

			// A null socket only detaches the previous one; the handle stays open for the next
			// call.
			if (socket == null)
				return;

			// An explicit destination wins; otherwise the socket must already be connected, since
			// RemoteEndPoint would be null and Serialize would throw.
			SocketAddress address = destination != null ? destination.Serialize() : socket.RemoteEndPoint.Serialize();
			if (!AddSocketToQosFlow(qosHandle, socket, address, trafficType, QosNonAdaptiveFlow, ref flowId))
			{
				// Clearing flowId on failure keeps the next call from trying to remove the socket
				// from a flow it never joined.
				flowId = 0;
				throw new System.Exception("Failed to add socket to QOS flow : Error code " + GetLastErrorCode() + ".");
			}

			// The flow is already set up here; zero or negative DSCP values leave the traffic
			// type's default marking.
			if (dscpValue <= 0)
				return;

			// BitConverter yields the four bytes of the int in machine order, so dscpValue is sent
			// as a 32-bit value, e.g. 46 becomes 2E 00 00 00 on little-endian hosts.
			if (!SetQosFlow(qosHandle, flowId, QosSetOutgoingDscpValue, BitConverter.GetBytes(dscpValue)))
				throw new System.Exception("Failed to set QOS DSCP value : Error code " + GetLastErrorCode() + ".");
		}
	}
}
