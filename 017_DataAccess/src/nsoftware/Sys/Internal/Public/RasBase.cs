using System;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public
{
	/// <summary>
	/// A remote access (RAS) structure in unmanaged memory: the sizes of its text fields and the
	/// leading size field, which the constructor writes at posStructSize as the RAS calls expect.
	/// </summary>
	internal abstract class RasBase : StructBase
	{
		protected const int TERM = 1;
		protected const int UNLEN = 256;
		protected const int PWLEN = 256;
		protected const int DNLEN = 15;
		protected const int RAS_MaxEntryName = 256;
		protected const int RAS_MaxDeviceType = 16;
		protected const int RAS_MaxDeviceName = 128;
		protected const int RAS_MaxPhoneNumber = 128;
		protected const int RAS_MaxCallbackNumber = 128;

		protected static readonly PlatformID osPlatform = Environment.OSVersion.Platform;

		protected RasBase()
			: base(false, false)
		{
			Marshal.WriteInt32(BufferPointer, posStructSize, dwSize);
		}

		protected virtual int posStructSize
		{
			get { return 0; }
		}

		public virtual int dwSize
		{
			get { return Size; }
		}
	}
}
