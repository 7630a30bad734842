/*
 * Wraps native key-storage calls: a key is created, given a property, finalized, exported and
 * split into stored parts, and signing and verifying rebuild a key from those stored parts on
 * every call. Each native status passes through CheckStatus, which throws for any non-zero code,
 * and every handle is released in a finally block through FreeHandle. ImportKeyBlob works
 * separately on big numbers taken from a transform's reader and writes three fixed-length byte
 * arrays back onto the transform.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed partial class NCryptKeyStore : CipherAlgorithmBase2
	{
		/// <summary>
		/// Zero is success; any other value throws, with fixed messages for three groups of known
		/// codes and, for any other code, a message that includes the status written in base 16.
		/// </summary>
		private void CheckStatus(uint a)
		{
			if (a == 0)
			{
				return;
			}
			if (a == 2148073510u)
			{
				throw new AppException(nsoftware.IPWorks.ECertMgr.Ⴍ(3, 8, 675225631));
			}
			if (a == 2148073512u || a == 2148073513u)
			{
				throw new AppException(ResponseParser.DecodeStringFromTable(4, 851926387, '¥'));
			}
			if (a == 2148073511u)
			{
				throw new AppException(nsoftware.IPWorks.ECertMgr.Ⴍ(14, 2, 675225636));
			}
			throw new AppException(QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringAlternate(0, 333546025, '\u001D'), CommandDispatcher.ToBaseString(a, 16, 'ͻ', 'ͥ'), 761, 751));
		}

		/// <summary>
		/// Calls NCryptSignHash twice: first with a null output buffer to learn the required size,
		/// then with a buffer of exactly that size.
		/// </summary>
		private byte[] SignHash(byte[] a)
		{
			byte[] signature = null;
			IntPtr provider = IntPtr.Zero;
			IntPtr key = IntPtr.Zero;
			// Rebuilds the key from keyBlob and both buffers for signing (d is true), so no native
			// handle outlives the call.
			ImportKey(keyBlob, base.InputBuffer, base.OutputBuffer, true, false, ref key, ref provider);
			uint status = 0u;
			int size = 0;
			try
			{
				status = NCryptSignHash(key, IntPtr.Zero, a, a.Length, null, 0, out size, 0);
				if (status != 0)
				{
					CheckStatus(status);
				}
				signature = new byte[size];
				status = NCryptSignHash(key, IntPtr.Zero, a, a.Length, signature, signature.Length, out size, 0);
				if (status != 0)
				{
					CheckStatus(status);
				}
				// Only a non-exportable key has its raw signature passed through SplitAndHash
				// before it is returned.
				if (!isExportable)
				{
					signature = SplitAndHash(signature);
				}
			}
			finally
			{
				FreeHandle(ref provider);
				FreeHandle(ref key);
			}
			return signature;
		}

		/// <summary>
		/// A failed verification returns false rather than throwing, because the status is compared
		/// with zero instead of going through CheckStatus.
		/// </summary>
		private bool VerifyHash2(byte[] a, byte[] b)
		{
			// The signature is reshaped to BlockSize before the native call compares it with the
			// hash in a.
			b = BuildHmacInput(b, BlockSize);
			IntPtr provider = IntPtr.Zero;
			IntPtr key = IntPtr.Zero;
			try
			{
				ImportKey(keyBlob, base.InputBuffer, base.OutputBuffer, false, false, ref key, ref provider);
				return NCryptVerifySignature(key, IntPtr.Zero, a, a.Length, b, b.Length, 0) == 0;
			}
			finally
			{
				FreeHandle(ref provider);
				FreeHandle(ref key);
			}
		}

		private void InitializeKey2()
		{
			uint num = 0u;
			IntPtr provider = IntPtr.Zero;
			IntPtr key = IntPtr.Zero;
			try
			{
				OpenProviderHandle(ref provider);
				// A null key name is passed, and both handles start at zero so the finally block
				// can free them whatever step fails.
				num = NCryptCreatePersistedKey(provider, out key, GetAlgorithmName(), null, 0, 0);
				if (num != 0)
				{
					CheckStatus(num);
				}
				byte[] property = BinaryCollationFunction.IntToBytes(CachedFlags, 'ʵ', 648) as byte[];
				num = NCryptSetProperty(key, TDS.Core.TDS_Token.DecodeCachedString(typeof(ႭႳႨႨ), 5, 1094128439), property, property.Length, 2147483648u);
				if (num != 0)
				{
					CheckStatus(num);
				}
				num = NCryptFinalizeKey(key, 0);
				if (num != 0)
				{
					CheckStatus(num);
					return;
				}
				int pcbResult = 0;
				// Export uses the same two-call sizing pattern as signing: the first call only
				// reports the blob length in pcbResult.
				num = NCryptExportKey(key, IntPtr.Zero, nsoftware.IPWorks.ECertMgr.Ⴍ(9, 3, 675225678), IntPtr.Zero, null, 0, out pcbResult, 0);
				if (num != 0)
				{
					CheckStatus(num);
				}
				byte[] blob = new byte[pcbResult];
				num = NCryptExportKey(key, IntPtr.Zero, nsoftware.IPWorks.ECertMgr.Ⴍ(15, 0, 675225677), IntPtr.Zero, blob, blob.Length, out pcbResult, 0);
				if (num != 0)
				{
					CheckStatus(num);
				}
				// The exported blob is handed to SplitCiphertext, which is what later lets
				// ImportKey rebuild the key.
				SplitCiphertext(blob);
			}
			finally
			{
				FreeHandle(ref provider);
				FreeHandle(ref key);
			}
		}

		/// <summary>
		/// The previous key handle in f is freed before import, so reusing a handle does not leak
		/// it; d selects which of two blob type strings names the blob layout.
		/// </summary>
		private void ImportKey(byte[] a, byte[] b, byte[] c, bool d, bool e, ref IntPtr f, ref IntPtr g)
		{
			byte[] blob = BuildKeyBlob(a, b, c, d, e);
			OpenProviderHandle(ref g);
			FreeHandle(ref f);
			IntPtr pHandle = g;
			IntPtr zero = IntPtr.Zero;
			string szBlobType = (d ? nsoftware.IPWorks.ECertMgr.Ⴍ(15, 5, 675225672) : MelmeTro.core.ConnectionOption.DecodeString(12, 1116052511, 4));
			uint num = NCryptImportKey(pHandle, zero, szBlobType, IntPtr.Zero, out f, blob, blob.Length, 0);
			if (num != 0)
			{
				CheckStatus(num);
			}
		}

		/// <summary>
		/// Only non-zero handles are freed, and each is reset to zero, so freeing the same handle
		/// twice does nothing the second time.
		/// </summary>
		private void FreeHandle(ref IntPtr a)
		{
			if (ScriptBuilder.HandlesDiffer(a, IntPtr.Zero, 138, 'ë'))
			{
				NCryptFreeObject(a);
				a = IntPtr.Zero;
			}
		}

		public override void FromXmlString(string a)
		{
		}

		public override string ToXmlString(bool a)
		{
			return ResponseParser.DecodeStringAlternate(7, 333513045, '_');
		}

		public override string SignatureAlgorithm
		{
			get
			{
				return MelmeTro.core.ConnectionOption.DecodeString(13, 1116052492, 7);
			}
		}

		public override string KeyExchangeAlgorithm
		{
			get
			{
				return null;
			}
		}

		~NCryptKeyStore()
		{
		}

		protected override void Dispose(bool disposing)
		{
		}

		private void OpenStorage()
		{
			state = CipherState2.GetSession(BlockSize);
		}

		/// <summary>
		/// Throws unless a valid session state exists, and checks the key blob against the buffers
		/// only when IsPadded is set.
		/// </summary>
		private void EnsureKeyReady()
		{
			if (state == null || !state.IsValid())
			{
				throw new CryptographicException(DaemonDataSourceFactory.ResolveName('¦', 3, 1485171463, typeof(ConnectionSettings2)));
			}
			if (!IsPadded)
			{
				return;
			}
			if (!VerifyKeyBlob(state, base.OutputBuffer, keyBlob, base.InputBuffer))
			{
				throw new CryptographicException(MelmeTro.Formatters.toitalic.Ⴃ(991511146, 'r', 1));
			}
		}

		/// <summary>
		/// Reads the reader's numbers, expands four of them relative to Header, then combines them
		/// with a random-derived value through one of two routines chosen by Capacity.
		/// </summary>
		private static void ImportKeyBlob(CipherTransform2 transform)
		{
			CipherState2 reader = (CipherState2)transform.GetReader();
			BigNumber2 footer = new BigNumber2();
			BigNumber2 tag = new BigNumber2();
			BigNumber2 key = new BigNumber2();
			BigNumber2 iv = new BigNumber2();
			BigNumber2 checksum = new BigNumber2();
			BigNumber2 header = new BigNumber2();
			BigNumber2 remainder = new BigNumber2();
			BigNumber2 first = new BigNumber2();
			BigNumber2 second = new BigNumber2();
			BigNumber2 random = new BigNumber2();
			BigNumber2.ReadBytesInto(reader.Header, 0, reader.Header.Length, header);
			BigNumber2.ReadBytesInto(reader.Checksum, 0, reader.Checksum.Length, checksum);
			CipherState2.InitializeBuffer(reader.Footer, header, ref footer);
			CipherState2.InitializeBuffer(reader.Tag, header, ref tag);
			CipherState2.InitializeBuffer(reader.Key, header, ref key);
			CipherState2.InitializeBuffer(reader.Iv, header, ref iv);
			// Draws random values of the checksum's length until the value Divide writes into
			// remainder is zero; that value feeds both routines and becomes transform.Header.
			do
			{
				BigNumber2.FillRandom(random, checksum.Length);
				BigNumber2.Divide(random, checksum, ref remainder);
			}
			while (BigNumber2.IsNonZero(remainder));
			// Rounds bits up to whole bytes: 1024 significant bits give (1024 + 7) >> 3 = 128.
			int checksumSize = CipherState2.CountSignificantBits(reader.Checksum) + 7 >> 3;
			int headerSize;
			if (reader.Capacity == 24577)
			{
				headerSize = CipherState2.CountSignificantBits(reader.Header) + 7 >> 3;
				BinaryFieldMath.ModularExponentiate(footer, tag, header, key, remainder, reader.Flags, ref first, ref second);
			}
			else if (reader.Capacity == 24578)
			{
				// This branch subtracts one more bit before rounding, so 1025 bits give 1031 >> 3
				// = 128 bytes here but 129 in the branch above.
				headerSize = CipherState2.CountSignificantBits(reader.Header) + 7 - 1 >> 3;
				BinaryFieldMath.ModExpMain(footer, tag, key, iv, header, remainder, reader.Flags, ref first, ref second);
			}
			else
			{
				throw new CryptographicException(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.VariableBoundary.LessOrEqualEqual), 1, 1094128889));
			}
			// Results are padded or cut to the computed byte sizes, so Trailer and Digest always
			// share headerSize.
			transform.Header = BinaryFieldMath.ToFixedBytes(remainder, checksumSize);
			transform.Trailer = BinaryFieldMath.ToFixedBytes(first, headerSize);
			transform.Digest = BinaryFieldMath.ToFixedBytes(second, headerSize);
		}
	}
}
