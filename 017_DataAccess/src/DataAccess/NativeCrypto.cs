/*
 * Wraps the Windows CNG bcrypt functions for encryption, decryption and property access, and holds
 * a set of static strings and byte arrays that are filled once when the type initializes.
 * CipherContext copies a key, IV and data into unmanaged memory and is passed by reference into
 * the encrypt and decrypt entry points, then freed through Dispose. EncryptData and DecryptData
 * size an output array from the input, call the native routine, turn a nonzero status into an
 * AppException and trim the result to the bytes written. GetPropertyValue and the SetProperty
 * helpers wrap property reads and writes in the same way.
 */
using System;
using System.Runtime.InteropServices;

namespace DataAccess
{
	internal sealed class NativeCrypto
	{
		/// <summary>
		/// The struct owns the unmanaged buffers its pointer fields hold. Because it is a value
		/// type, every copy carries the same pointers, so exactly one copy should be disposed and
		/// the others must not be used after that.
		/// </summary>
		public struct CipherContext : IDisposable
		{
			public int StructSize;

			public int Version;

			public nint KeyBuffer;

			public int KeyLength;

			public nint IvBuffer;

			public int IvLength;

			public nint DataBuffer;

			public int DataLength;

			public nint TempBuffer;

			public int TempLength;

			public int ReservedInt;

			public long ReservedLong;

			public int ReservedCount;

			/// <summary>
			/// Each non-null array is copied into its own AllocHGlobal block. A null argument
			/// leaves that pointer and length at zero, and Dispose skips zero pointers.
			/// </summary>
			public CipherContext(byte[] key, byte[] iv, byte[] data)
			{
				// Zeroing the whole struct first means any buffer that is not allocated below
				// stays IntPtr.Zero rather than holding garbage.
				this = default(CipherContext);
				Version = FormatVersion;
				// Marshal.SizeOf measures the marshalled layout, padding included, which is the
				// size the native side sees.
				StructSize = Marshal.SizeOf(typeof(CipherContext));
				if (key != null)
				{
					KeyLength = key.Length;
					KeyBuffer = Marshal.AllocHGlobal(KeyLength);
					Marshal.Copy(key, 0, KeyBuffer, KeyLength);
				}
				if (iv != null)
				{
					IvLength = iv.Length;
					IvBuffer = Marshal.AllocHGlobal(IvLength);
					Marshal.Copy(iv, 0, IvBuffer, IvLength);
				}
				if (data != null)
				{
					DataLength = data.Length;
					DataBuffer = Marshal.AllocHGlobal(DataLength);
					Marshal.Copy(data, 0, DataBuffer, DataLength);
					// TempBuffer matches the data length but is only allocated; its contents start
					// out undefined. It exists only when data is non-null.
					TempLength = data.Length;
					TempBuffer = Marshal.AllocHGlobal(TempLength);
				}
			}

			/// <summary>
			/// Frees the current data block and copies the new array into a fresh one. With null
			/// data, DataBuffer stays zero but DataLength keeps its old value. TempBuffer and
			/// TempLength are left unchanged.
			/// </summary>
			public void ReplaceBuffer(byte[] data)
			{
				if (DataBuffer != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(DataBuffer);
					DataBuffer = IntPtr.Zero;
				}
				if (data != null)
				{
					DataLength = data.Length;
					DataBuffer = Marshal.AllocHGlobal(DataLength);
					Marshal.Copy(data, 0, DataBuffer, DataLength);
				}
			}

			/// <summary>
			/// Each freed pointer is reset to zero, so a second Dispose on the same variable frees
			/// nothing twice.
			/// </summary>
			public void Dispose()
			{
				if (KeyBuffer != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(KeyBuffer);
					KeyBuffer = IntPtr.Zero;
				}
				if (DataBuffer != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(DataBuffer);
					DataBuffer = IntPtr.Zero;
				}
				if (IvBuffer != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(IvBuffer);
					IvBuffer = IntPtr.Zero;
				}
				if (TempBuffer != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(TempBuffer);
				}
				TempBuffer = IntPtr.Zero;
			}

			/// <summary>
			/// Runs the same registration call as the outer class's static constructor.
			/// </summary>
			static CipherContext()
			{
				QueryNormalizer2.RegisterResourceResolver();
			}
		}

		/// <summary>
		/// Set to 1 in the static constructor and copied into CipherContext.Version, so a new
		/// context reports Version 1.
		/// </summary>
		public static int FormatVersion;

		public static string ConstText01;

		public static string ConstText02;

		public static string ConstText03;

		public static string ConstText04;

		public static string ConstText05;

		public static string ConstText06;

		public static string ConstText07;

		public static string ConstText08;

		public static string ConstText09;

		public static string ConstText10;

		public static string ConstText11;

		public static string ConstText12;

		public static byte[] BlobMagic1;

		public static byte[] BlobMagic2;

		public static byte[] BlobMagic3;

		public static string QueryResultSetToken;

		public static string ReaderTypeToken;

		public static string ValueTypeToken;

		public static string PatIndexToken;

		/// <summary>
		/// Each bcrypt entry point returns an NTSTATUS, where 0 means success. The helpers below
		/// treat any other value as failure.
		/// </summary>
		[DllImport("bcrypt.dll", EntryPoint = "BCryptOpenAlgorithmProvider", CharSet = CharSet.Unicode)]
		public static extern int OpenAlgorithmProvider(out IntPtr algorithmHandle, string algorithmId, string implementation, int flags);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptSetProperty")]
		public static extern int SetProperty(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string propertyName, [In][MarshalAs(UnmanagedType.LPArray)] byte[] value, int valueLength, int flags);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptEncrypt")]
		public static extern int Encrypt(IntPtr keyHandle, [In][MarshalAs(UnmanagedType.LPArray)] byte[] input, int inputLength, ref CipherContext paddingInfo, [In][Out][MarshalAs(UnmanagedType.LPArray)] byte[] iv, int ivLength, [Out][MarshalAs(UnmanagedType.LPArray)] byte[] output, int outputLength, out int resultLength, int flags);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptDecrypt")]
		public static extern int Decrypt(IntPtr keyHandle, [In][MarshalAs(UnmanagedType.LPArray)] byte[] input, int inputLength, ref CipherContext paddingInfo, [In][Out][MarshalAs(UnmanagedType.LPArray)] byte[] iv, int ivLength, [Out][MarshalAs(UnmanagedType.LPArray)] byte[] output, int outputLength, out int resultLength, int flags);

		/// <summary>
		/// These overloads take the padding argument as an IntPtr, so callers can pass IntPtr.Zero
		/// when there is no CipherContext to send.
		/// </summary>
		[DllImport("bcrypt.dll", EntryPoint = "BCryptEncrypt")]
		public static extern int Encrypt(IntPtr keyHandle, [In][MarshalAs(UnmanagedType.LPArray)] byte[] input, int inputLength, IntPtr paddingInfo, [In][Out][MarshalAs(UnmanagedType.LPArray)] byte[] iv, int ivLength, [Out][MarshalAs(UnmanagedType.LPArray)] byte[] output, int outputLength, out int resultLength, int flags);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptDecrypt")]
		public static extern int Decrypt(IntPtr keyHandle, [In][MarshalAs(UnmanagedType.LPArray)] byte[] input, int inputLength, IntPtr paddingInfo, [In][Out][MarshalAs(UnmanagedType.LPArray)] byte[] iv, int ivLength, [Out][MarshalAs(UnmanagedType.LPArray)] byte[] output, int outputLength, out int resultLength, int flags);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptCloseAlgorithmProvider")]
		public static extern int CloseAlgorithmProvider(IntPtr algorithmHandle, int flags);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptDestroyKey")]
		public static extern int DestroyKey(IntPtr keyHandle);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptImportKey")]
		public static extern uint ImportKey(IntPtr algorithmHandle, IntPtr importKeyHandle, [MarshalAs(UnmanagedType.LPWStr)] string blobType, out IntPtr keyHandle, IntPtr keyObject, int keyObjectLength, byte[] input, int inputLength, uint flags);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptGetProperty")]
		public static extern uint GetProperty(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string propertyName, byte[] output, int outputLength, ref int resultLength, uint flags);

		/// <summary>
		/// The output array is sized to the input length and trimmed afterward. For example, 32
		/// input bytes with 20 written return a 20-byte array. If the routine needs more room than
		/// the input length, it returns a nonzero status and this method throws. A null input or IV
		/// is passed with length 0.
		/// </summary>
		internal static byte[] EncryptData(IntPtr keyHandle, byte[] input, byte[] iv, ref CipherContext context)
		{
			byte[] output = new byte[(input == null) ? 0 : input.Length];
			int written = 0;
			// The IV is marshalled in and out, so the native call can write back to the caller's
			// IV array.
			int status = Encrypt(keyHandle, input, (input == null) ? 0 : input.Length, ref context, iv, (iv == null) ? 0 : iv.Length, output, output.Length, out written, 0);
			if (status != 0)
			{
				throw new AppException(ResponseParser.DecodeStringFromTable(1, 851929180, '6') + status);
			}
			if (written != output.Length)
			{
				byte[] trimmed = new byte[written];
				Array.Copy(output, 0, trimmed, 0, trimmed.Length);
				output = trimmed;
			}
			return output;
		}

		/// <summary>
		/// Mirrors EncryptData: the output is sized to the input, a nonzero status throws
		/// AppException with code 2001, and the array is trimmed to the count written.
		/// </summary>
		internal static byte[] DecryptData(IntPtr keyHandle, byte[] input, byte[] iv, ref CipherContext context)
		{
			byte[] output = new byte[(input == null) ? 0 : input.Length];
			int written = 0;
			int status = Decrypt(keyHandle, input, (input == null) ? 0 : input.Length, ref context, iv, (iv == null) ? 0 : iv.Length, output, output.Length, out written, 0);
			if (status != 0)
			{
				throw new AppException(2001, MelmeTro.core.MIMEPart.Ⴃ(null, 4, '8', 278950300) + status);
			}
			if (written != output.Length)
			{
				byte[] trimmed = new byte[written];
				Array.Copy(output, 0, trimmed, 0, trimmed.Length);
				output = trimmed;
			}
			return output;
		}

		/// <summary>
		/// Uses a two-call pattern. The first call passes a null buffer so the native side reports
		/// the required byte count in size. The second call fills an array of exactly that length.
		/// </summary>
		public static byte[] GetPropertyValue(IntPtr handle, string propertyName)
		{
			int size = 0;
			uint status = GetProperty(handle, propertyName, null, 0, ref size, 0u);
			if (status != 0)
			{
				throw new AppException(ResponseParser.DecodeStringAlternate(6, 333557054, '\u0016') + status);
			}
			byte[] value = new byte[size];
			status = GetProperty(handle, propertyName, value, value.Length, ref size, 0u);
			if (status != 0)
			{
				// This failure message is formatted with both the property name and the status,
				// while the first failure appends only the status.
				throw new AppException(VariancePopFunction.FormatMessage<object, object, string>(ResponseParser.DecodeStringFromTable(3, 851929199, 'Q'), propertyName, status, 'Ǳ', 470));
			}
			return value;
		}

		/// <summary>
		/// Returns the raw status without checking it. Since value.Length is read directly, value
		/// must not be null.
		/// </summary>
		public static int SetPropertyValue(IntPtr handle, string propertyName, byte[] value, int flags)
		{
			return SetProperty(handle, propertyName, value, value.Length, flags);
		}

		/// <summary>
		/// Passes flags 0 and throws on any nonzero status. The message carries the property name,
		/// not the status.
		/// </summary>
		public static void SetPropertyOrThrow(IntPtr handle, string propertyName, byte[] value)
		{
			int status = SetPropertyValue(handle, propertyName, value, 0);
			if (status != 0)
			{
				throw new AppException(ResponseParser.DecodeStringFromTable(2, 851929088, 'Ã') + propertyName);
			}
		}

		/// <summary>
		/// Runs once per AppDomain, before first use of any static member. The registration call
		/// comes before all the string decoding calls, and each decoded value is cached in its
		/// field.
		/// </summary>
		static NativeCrypto()
		{
			QueryNormalizer2.RegisterResourceResolver();
			FormatVersion = 1;
			ConstText01 = StringResolver.DecodeString(2L, null, 994084276, 6);
			ConstText02 = StringResolver.DecodeString(8L, null, 994084312, 4);
			ConstText03 = StringResolver.DecodeString(0L, null, 994084302, 0);
			ConstText04 = StringResolver.DecodeString(6L, null, 994084347, 3);
			ConstText05 = StringResolver.DecodeString(3L, null, 994084334, 4);
			ConstText06 = StringResolver.DecodeString(3L, null, 994084369, 5);
			ConstText07 = StringResolver.DecodeString(7L, null, 994084352, 4);
			ConstText08 = StringResolver.DecodeString(2L, null, 994084412, 6);
			ConstText09 = StringResolver.DecodeString(6L, null, 994084394, 3);
			ConstText10 = StringResolver.DecodeString(15L, null, 994084389, 3);
			ConstText11 = StringResolver.DecodeString(1L, null, 994084440, 2);
			ConstText12 = StringResolver.DecodeString(12L, null, 994084427, 2);
			BlobMagic1 = new byte[4]
			{
				82,
				83,
				65,
				49
			};
			BlobMagic2 = new byte[4]
			{
				82,
				83,
				65,
				50
			};
			BlobMagic3 = new byte[4]
			{
				75,
				68,
				66,
				77
			};
			// These four tokens are derived from the given types together with the numeric
			// arguments, and they are computed only once here.
			QueryResultSetToken = TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.QueryResultSet), 6, 1094143728);
			ReaderTypeToken = TDS.Core.TDS_Token.DecodeCachedString(typeof(ProfileSettings2), 5, 1094143717);
			ValueTypeToken = TDS.Core.TDS_Token.DecodeCachedString(typeof(CertificateBuilder.ႳႥႷ), 0, 1094143627);
			PatIndexToken = TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.PATINDEX), 4, 1094143678);
		}
	}
}
