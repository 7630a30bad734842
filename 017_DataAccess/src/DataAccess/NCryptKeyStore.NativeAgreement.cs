/*
 * Derives key material through Windows CNG secret agreement, and splits or rebuilds the byte
 * layout that holds this store's key parts. SplitCiphertext fills keyBlob, InputBuffer and, for
 * three-part input, OutputBuffer. CreateSecretAgreementHandle imports those parts as one key and
 * the transform's Trailer and Digest as the other. DeriveKeyMaterial then passes the agreement
 * handle to NCryptDeriveKey with three to five parameter buffers. ExportPayload rebuilds a blob
 * from the stored parts through BuildKeyBlob, and ClearBuffers drops those parts so a later export
 * returns EmptyBuffer.
 */
using System;
using System.Runtime.InteropServices;

namespace DataAccess
{
	internal sealed partial class NCryptKeyStore : CipherAlgorithmBase2
	{
		/// <summary>
		/// The three required inputs must be non-empty. The two optional ones are added only when
		/// non-empty, so count ends between 3 and 5.
		/// </summary>
		private byte[] DeriveKeyMaterial(CipherTransform2 transform, byte[] first, byte[] second, byte[] third, byte[] optionalFirst, byte[] optionalSecond)
		{
			// ValidateEnvelope runs before any native allocation, so a rejected transform leaves
			// nothing to release.
			this.ValidateEnvelope(transform);

			if (first == null || !(first.Length > 0))
			{
				throw new System.Security.Cryptography.CryptographicException(DaemonDataSourceFactory.ResolveName('Ö', 0, 1485167563, typeof(MelmeTro.Formatters.tobold)));
			}

			if (second == null || !(second.Length > 0))
			{
				throw new System.Security.Cryptography.CryptographicException(MelmeTro.core.MIMEPart.GetString(null, 5, 'P', 278950031));
			}

			if (third == null || !(third.Length > 0))
			{
				throw new System.Security.Cryptography.CryptographicException(nsoftware.IPWorks.ECertMgr.GetString(13, 6, 675249711));
			}

			// Every pointer starts at IntPtr.Zero. Marshal.FreeHGlobal does nothing for
			// IntPtr.Zero, so the unconditional frees in finally are harmless when an allocation
			// never happened.
			IntPtr agreementHandle = IntPtr.Zero;
			IntPtr firstBuffer = IntPtr.Zero;
			IntPtr secondBuffer = IntPtr.Zero;
			IntPtr thirdBuffer = IntPtr.Zero;
			IntPtr optionalFirstBuffer = IntPtr.Zero;
			IntPtr optionalSecondBuffer = IntPtr.Zero;
			object result = null;
			uint status = 0U;
			// Five slots hold the three required buffers plus the two optional ones.
			NCryptKeyStore.ExportKeyInfo[] buffers = new NCryptKeyStore.ExportKeyInfo[5];
			GCHandle gchandle = default(GCHandle);
			int count = 0;
			try
			{
				agreementHandle = this.CreateSecretAgreementHandle(transform);

				firstBuffer = ProxyFormula.AllocUnmanaged(first.Length, 604, 518);
				EmptyBufferedResultSet.CopyToNative(first, 0, firstBuffer, first.Length, 145, 149);
				// Each entry stores a type constant in Size, the byte length in Version and the
				// address of the native copy in Handle.
				buffers[count] = new NCryptKeyStore.ExportKeyInfo
				{
					Size = NCryptKeyStore.BoundEight,
					Version = first.Length
				};
				buffers[count].Handle = firstBuffer;
				count++;

				secondBuffer = ProxyFormula.AllocUnmanaged(second.Length, 785, 843);
				EmptyBufferedResultSet.CopyToNative(second, 0, secondBuffer, second.Length, 909, 905);
				buffers[count] = new NCryptKeyStore.ExportKeyInfo
				{
					Size = NCryptKeyStore.BoundNine,
					Version = second.Length
				};
				buffers[count].Handle = secondBuffer;
				count++;

				thirdBuffer = ProxyFormula.AllocUnmanaged(third.Length, 431, 501);
				EmptyBufferedResultSet.CopyToNative(third, 0, thirdBuffer, third.Length, 230, 226);
				buffers[count] = new NCryptKeyStore.ExportKeyInfo
				{
					Size = NCryptKeyStore.AssociatedDataBufferType,
					Version = third.Length
				};
				buffers[count].Handle = thirdBuffer;
				count++;

				if (optionalFirst != null && optionalFirst.Length > 0)
				{
					optionalFirstBuffer = ProxyFormula.AllocUnmanaged(optionalFirst.Length, 14, 84);
					EmptyBufferedResultSet.CopyToNative(optionalFirst, 0, optionalFirstBuffer, optionalFirst.Length, 316, 312);
					buffers[count] = new NCryptKeyStore.ExportKeyInfo
					{
						Size = NCryptKeyStore.BoundEleven,
						Version = optionalFirst.Length
					};
					buffers[count].Handle = optionalFirstBuffer;
					count++;
				}

				if (optionalSecond != null && optionalSecond.Length > 0)
				{
					optionalSecondBuffer = ProxyFormula.AllocUnmanaged(optionalSecond.Length, 782, 852);
					EmptyBufferedResultSet.CopyToNative(optionalSecond, 0, optionalSecondBuffer, optionalSecond.Length, 666, 670);
					buffers[count] = new NCryptKeyStore.ExportKeyInfo
					{
						Size = NCryptKeyStore.BoundTwelve,
						Version = optionalSecond.Length
					};
					buffers[count].Handle = optionalSecondBuffer;
					count++;
				}

				// Pinning keeps the array fixed, so the element address stored in ContextHandle
				// stays valid across both native calls.
				gchandle = PageCache.PinObject<object>(buffers, GCHandleType.Pinned, 384, 389);
				NCryptKeyStore.KeyDerivationParams parameters = default(NCryptKeyStore.KeyDerivationParams);
				// KeyLength carries the number of filled entries. For example, it is 4 when only
				// optionalFirst is supplied, so only filled slots are described.
				parameters.KeyLength = count;
				parameters.ContextHandle = BlockCipherTransform.GetElementAddress<Array>(buffers, 0, 673, 'ʜ');
				parameters.Kind = 0;
				int resultLength = 0;
				// The first call passes a null output buffer to learn the required size in
				// resultLength. The second call fills an array of exactly that size.
				status = NCryptKeyStore.NCryptDeriveKey(agreementHandle, NCryptKeyStore.ContainerName2, ref parameters, null, 0, out resultLength, 0);
				if (status != 0U)
				{
					this.CheckStatus(status);
				}

				result = new byte[resultLength];
				status = NCryptKeyStore.NCryptDeriveKey(agreementHandle, NCryptKeyStore.ContainerName2, ref parameters, (byte[])result, ((byte[])result).Length, out resultLength, 0);
				if (status != 0U)
				{
					this.CheckStatus(status);
				}
			}
			finally
			{
				Marshal.FreeHGlobal(firstBuffer);
				Marshal.FreeHGlobal(secondBuffer);
				Marshal.FreeHGlobal(thirdBuffer);
				if (ScriptBuilder.HandlesDiffer(optionalFirstBuffer, IntPtr.Zero, 133, 'ä'))
				{
					MelmeTro.Formatters.tobool.FreeBuffer(optionalFirstBuffer, 73, 40);
				}
				if (optionalSecondBuffer != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(optionalSecondBuffer);
				}
				if (gchandle.IsAllocated)
				{
					gchandle.Free();
				}
				// The agreement handle returned by CreateSecretAgreementHandle is owned by this
				// method and is released here.
				this.FreeHandle(ref agreementHandle);
			}
			return (byte[])result;
		}
		
		/// <summary>
		/// Both ImportKey calls share providerHandle by ref. The provider and key handles are freed
		/// in finally, but the agreement handle is returned and must be freed by the caller.
		/// </summary>
		private IntPtr CreateSecretAgreementHandle(CipherTransform2 transform)
		{
			IntPtr privateKeyHandle = IntPtr.Zero;
			IntPtr agreementHandle = IntPtr.Zero;
			IntPtr publicKeyHandle = IntPtr.Zero;
			IntPtr providerHandle = IntPtr.Zero;
			IntPtr result;
			try
			{
				// Uses the parts stored by SplitCiphertext, which sets OutputBuffer only for
				// three-part input.
				this.ImportKey(this.keyBlob, base.InputBuffer, base.OutputBuffer, true, true, ref privateKeyHandle, ref providerHandle);
				this.ImportKey(transform.Trailer, transform.Digest, null, false, true, ref publicKeyHandle, ref providerHandle);
				uint status = NCryptKeyStore.NCryptSecretAgreement(privateKeyHandle, publicKeyHandle, out agreementHandle, 0);

				if (status != 0U)
				{
					this.CheckStatus(status);
				}

				result = agreementHandle;
			}
			finally
			{
				this.FreeHandle(ref providerHandle);
				this.FreeHandle(ref publicKeyHandle);
				this.FreeHandle(ref privateKeyHandle);
			}

			return result;
		}

		
		/// <summary>
		/// Skips an 8-byte header and cuts the rest into equal parts. For example, 104 bytes with
		/// an even data[3] give 3 parts of (104-8)/3 = 32 bytes. Any remainder from the integer
		/// division is ignored, so 105 bytes would also give 32-byte parts.
		/// </summary>
		public void SplitCiphertext(byte[] data)
		{
			int partCount;
			int partLength;

			// The parity of header byte 3 chooses the part count. Data shorter than 4 bytes fails
			// on this index.
			if (data[3] % 2 == 0)
			{
				partCount = 3;
			}
			else
			{
				partCount = 2;
			}
			
			partLength = (data.Length - 8) / partCount;
			
			// Parts under 32 bytes are rejected. For example, 60 bytes with an odd data[3] give
			// (60-8)/2 = 26, which throws.
			if (partLength < 32)
			{
				throw new AppException(ReturnValueCommand.DecodeTableEntry(1079442027, 9, 4, 1L));
			}

			this.keyBlob = new byte[partLength];
			base.InputBuffer = new byte[partLength];
			int sourceIndex = 8;
			
			ByteArrayBridge.CopyBlock<Array, Array>(data, sourceIndex, this.keyBlob, 0, this.keyBlob.Length, 744, 687);
			sourceIndex += partLength;
			
			ByteArrayBridge.CopyBlock<Array, Array>(data, sourceIndex, base.InputBuffer, 0, base.InputBuffer.Length, 62, 121);

			// With two parts, OutputBuffer keeps whatever value it had before.
			if (partCount > 2)
			{
				base.OutputBuffer = new byte[partLength];
				sourceIndex += partLength;
				Array.Copy(data, sourceIndex, base.OutputBuffer, 0, base.OutputBuffer.Length);
			}
		}
		
		/// <summary>
		/// Without a stored keyBlob, the shared EmptyBuffer is returned instead of building a blob.
		/// </summary>
		public byte[] ExportPayload(bool includePrivate, bool forKeyAgreement)
		{
			object result;

			if (this.keyBlob != null && this.keyBlob.Length > 0)
			{
				result = this.BuildKeyBlob(this.keyBlob, base.InputBuffer, base.OutputBuffer, includePrivate, forKeyAgreement);
			}
			else
			{
				result = NCryptKeyStore.EmptyBuffer;
			}
			return (byte[])result;
		}
		
		/// <summary>
		/// Only references are dropped. After this, ExportPayload returns EmptyBuffer until
		/// SplitCiphertext runs again.
		/// </summary>
		public void ClearBuffers()
		{
			this.keyBlob = null;
			base.InputBuffer = null;
			base.OutputBuffer = null;
			base.AssociatedData = null;
			base.Nonce = null;
		}
		
		/// <summary>
		/// Writes a prefix, then 'K' or 'S' for forKeyAgreement, then a BlockSize marker that
		/// differs for includePrivate. After that come a 4-byte length and each part resized to
		/// that length. The third part is written only when includePrivate is set.
		/// </summary>
		private byte[] BuildKeyBlob(byte[] first, byte[] second, byte[] third, bool includePrivate, bool forKeyAgreement)
		{
			TextBuffer builder = new TextBuffer();
			builder.Append(nsoftware.IPWorks.ECertMgr.GetString(6, 2, 675226097));
			if (forKeyAgreement)
			{
				builder.Append('K');
			}
			else
			{
				builder.Append('S');
			}
			// GetSeparatorCode runs before BlockSize is checked. Its result is both written as the
			// length field and used as the size for every resized part.
			int length = GetSeparatorCode(BlockSize);
			if (BlockSize == 0)
			{
				builder.Append(includePrivate ? MelmeTro.core.MIMEPart.GetString(null, 6, '\u0091', 278967180) : ResponseParser.DecodeStringFromTable(7, 851953110, '5'));
			}
			else if (BlockSize == 1)
			{
				builder.Append(includePrivate ? DaemonDataSourceFactory.ResolveName('\u0086', 6, 1485112605, typeof(MelmeTro.core.MIRORELMatches)) : nsoftware.IPWorks.ECertMgr.GetString(6, 2, 675276251));
			}
			else if (BlockSize == 2)
			{
				builder.Append(includePrivate ? MelmeTro.core.MIMEPart.GetString(null, 1, '»', 278925558) : StringResolver.DecodeString(10L, null, 994174042, 5));
			}
			else
			{
				// Any BlockSize other than 0, 1 or 2 throws with code 702.
				throw new AppException(702, nsoftware.IPWorks.ECertMgr.GetString(13, 6, 675226106));
			}
			builder.Append(StringDecoder.Int64ToBytesCopy(length, 4));
			builder.Append(CipherTransform2.ResizeBuffer(first, length));
			builder.Append(CipherTransform2.ResizeBuffer(second, length));
			if (includePrivate)
			{
				builder.Append(CipherTransform2.ResizeBuffer(third, length));
			}
			object result = builder.ToBytes();
			return (byte[])result;
		}
		
		/// <summary>
		/// Unlike BuildKeyBlob, an unknown BlockSize returns a fallback name instead of throwing.
		/// </summary>
		private string GetAlgorithmName()
		{
			string result;
			if (BlockSize == 0)
			{
				result = NCryptKeyStore.CachedValue;
			}
			else if (BlockSize == 1)
			{
				result = NCryptKeyStore.AltKeyAlgorithmName;
			}
			else if (BlockSize == 2)
			{
				result = NCryptKeyStore.ProviderHandleName;
			}
			else
			{
				result = ResponseParser.DecodeStringAlternate(3, 333513041, 'Á');
			}
			return result;
		}
		
		/// <summary>
		/// Opens the storage provider only while handle is still zero, so an already open handle is
		/// kept. A non-zero status is passed to CheckStatus.
		/// </summary>
		private void OpenProviderHandle(ref IntPtr handle)
		{
			uint status = 0U;
			if (handle.Equals(IntPtr.Zero))
			{
				status = NCryptKeyStore.NCryptOpenStorageProvider(out handle, NCryptKeyStore.ContainerName, 0);
				if (status != 0U)
				{
					this.CheckStatus(status);
				}
			}
		}
	}
}
