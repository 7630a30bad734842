using System;
using System.Runtime.InteropServices;

namespace DataAccess
{
	internal sealed partial class NCryptKeyStore
	{
		/// <summary>
		/// One parameter buffer of NCryptDeriveKey (BCryptBuffer): Version bytes at Handle, of the
		/// parameter kind Size.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct ExportKeyInfo
		{
			internal int Version;

			internal int Size;

			internal IntPtr Handle;
		}

		/// <summary>
		/// The parameter list of NCryptDeriveKey (BCryptBufferDesc): version Kind (0), KeyLength
		/// buffers starting at ContextHandle.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct KeyDerivationParams
		{
			internal int Kind;

			internal int KeyLength;

			internal IntPtr ContextHandle;
		}
	}
}
