/*
 * Turns the key material held by a ConnectionDescriptor into platform key structures:
 * RSAParameters, DSAParameters, or CipherTransform2 objects for two further layouts. Each
 * descriptor-taking method reads a record-set part and a record part. It drops the record part
 * when GetStoreDataText yields a count of zero or less, and the record-set part when HasPrivateKey
 * is false, then passes both to a matching fill method. Every fill method returns null when both
 * parts are null; otherwise it copies fields from the record part first and the record-set part
 * second, so the record-set values win wherever both set a field. Two private helpers do a reverse
 * lookup in Cache and map a string to one of two format codes.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed partial class KeyExporter
	{
		/// <summary>
		/// Reverse lookup: walks the keys of Cache, compares each key's value with A_0 through
		/// KeysEqual, and returns the first key whose value matches. When nothing matches, it
		/// returns A_0 unchanged, so callers always get a string back and cannot tell a miss from a
		/// hit.
		/// </summary>
		private static string FindEntryValue(string A_0)
		{
			object obj = NetworkUtilities.GetDictionaryKeys((IDictionary)Cache);
			while ((obj as IEnumerator).MoveNext())
			{
				string text = (string)(obj as IEnumerator).Current;
				IConvertible convertible = (string)NetworkUtilities.GetDictionaryValue((IDictionary)Cache, text);
				if (SmpSessionTable.KeysEqual<string, string>(A_0, convertible as string, 'ȿ', 'ɑ'))
				{
					return text;
				}
			}
			return A_0;
		}

		/// <summary>
		/// Four fixed strings each map to 22, and any other input maps to 19. There is no error
		/// path, so an unknown string quietly takes the 19 branch.
		/// </summary>
		private static int ResolveKeyFormat(string A_0)
		{
			int result;
			if (SmpSessionTable.KeysEqual<string, string>(A_0, MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\u0005', 278923066), '̍', 'ͣ'))
			{
				result = 22;
			}
			else if (SmpSessionTable.KeysEqual<string, string>(A_0, ReturnValueCommand.DecodeTableEntry(1079439418, 9, 1, 1L), 'y', '\u0017'))
			{
				result = 22;
			}
			else if (SmpSessionTable.KeysEqual<string, string>(A_0, ResponseParser.DecodeStringFromTable(4, 851920393, '\u0013'), 'ȃ', 'ɭ'))
			{
				result = 22;
			}
			else if (SmpSessionTable.KeysEqual<string, string>(A_0, nsoftware.IPWorks.ECertMgr.Ⴍ(0, 2, 675233609), '\u00A0', 'Î'))
			{
				result = 22;
			}
			else
			{
				result = 19;
			}
			return result;
		}

		/// <summary>
		/// Builds two invariant-culture renderings of A_0, each with its own format string and
		/// appended suffix. It returns the second when DateDigitSum gives 2050 or more, and the
		/// first otherwise. Both strings are computed before the choice.
		/// </summary>
		public static string FormatTimestamp(DateTime A_0)
		{
			string text = (string)(object)QueryPreparationStatement.ConcatenateValues<string, string>(A_0.ToString(StringResolver.DecodeString(0L, null, 994137701, 4), (IFormatProvider)MelmeTro.core.BulkTransferResult.GetInvariantCulture('2', '\u0003')), ResponseParser.DecodeStringAlternate(8, 333518480, '1'), 349, 331);
			string text2 = (object)QueryPreparationStatement.ConcatenateValues<string, string>(A_0.ToString(MelmeTro.Formatters.toitalic.Ⴃ(991517538, 'ü', 6), (IFormatProvider)MelmeTro.core.BulkTransferResult.GetInvariantCulture('ō', 'ż')), ResponseParser.DecodeStringAlternate(3, 333518491, 'Ö'), 257, 279) as string;
			string result;
			if (ValueConverter3.DateDigitSum(ref A_0, 768, '̄') >= 2050)
			{
				result = text2;
			}
			else
			{
				result = text;
			}
			return result;
		}

		/// <summary>
		/// Same as BuildKey with A_1 false, so the record set is kept whenever the descriptor has a
		/// private key.
		/// </summary>
		public static object CreateKeyObject(ConnectionDescriptor A_0)
		{
			return KeyExporter.BuildKey(A_0, false);
		}

		public static object BuildKey(ConnectionDescriptor A_0, bool A_1)
		{
			IBlockStreamReader blockStreamReader;
			if (!A_1)
			{
				blockStreamReader = (IBlockStreamReader)(object)A_0.GetRecordSet();
			}
			else
			{
				blockStreamReader = null;
			}
			object obj = (IDataBlockReader)(object)A_0.GetRecord();
			if (execmodel.ExistsExecutor.ParseOrLength<string>(A_0.GetStoreDataText(), 'ɴ', 'ɀ') <= 0)
			{
				obj = null;
			}
			if (!A_0.HasPrivateKey())
			{
				blockStreamReader = null;
			}
			// Only the RSA layout is built here; the record set is dropped when A_1 is true or the
			// descriptor has no private key, and the record is dropped when GetStoreDataText yields a count
			// of zero or less.
			return KeyExporter.BuildRsaKey(blockStreamReader, obj as IDataBlockReader);
		}

		/// <summary>
		/// Returns a boxed RSAParameters, so callers must unbox it. When both parts are given, the
		/// record-set part overwrites Modulus. It overwrites Exponent only if it also implements
		/// IRecordSetSource; otherwise the record's Exponent survives.
		/// </summary>
		public static object BuildRsaKey(IBlockStreamReader A_0, IDataBlockReader A_1)
		{
			if (A_0 == null && A_1 == null)
			{
				return null;
			}
			// Fields never assigned stay null, so with only A_1 the result carries just Modulus
			// and Exponent, a public-only key.
			RSAParameters rsaparameters = default(RSAParameters);
			if (A_1 != null)
			{
				rsaparameters.Modulus = KeyExporter.ReadKeyBytes(A_1.GetHeaderSource());
				rsaparameters.Exponent = KeyExporter.ReadKeyBytes(A_1.GetBlockSource());
			}
			if (A_0 != null)
			{
				rsaparameters.Modulus = KeyExporter.ReadKeyBytes(A_0.GetHeaderSource());
				rsaparameters.D = KeyExporter.ReadKeyBytes(A_0.GetStreamSource());
				if ((object)A_0 is IRecordSetSource)
				{
					IRecordSetSource recordSetSource = (IRecordSetSource)(object)A_0;
					rsaparameters.Exponent = KeyExporter.ReadKeyBytes(recordSetSource.GetRecordSetA());
					rsaparameters.P = KeyExporter.ReadKeyBytes(recordSetSource.GetRecordSetB());
					rsaparameters.Q = KeyExporter.ReadKeyBytes(recordSetSource.GetRecordSetC());
					rsaparameters.DP = KeyExporter.ReadKeyBytes(recordSetSource.GetRecordSetD());
					rsaparameters.DQ = KeyExporter.ReadKeyBytes(recordSetSource.GetRecordSetE());
					rsaparameters.InverseQ = KeyExporter.ReadKeyBytes(recordSetSource.GetRecordSetF());
				}
			}
			return rsaparameters;
		}

		/// <summary>
		/// Follows the same drop rules as BuildKey but always keeps the record set when a private
		/// key exists, since there is no flag.
		/// </summary>
		public static object BuildDsaWrapper(ConnectionDescriptor A_0)
		{
			IRecordSetWriter recordSetWriter = (IRecordSetWriter)(object)A_0.GetRecordSet();
			IRecordSetReader recordSetReader = (IRecordSetReader)(object)A_0.GetRecord();
			if (execmodel.ExistsExecutor.ParseOrLength<string>(A_0.GetStoreDataText(), 'č', 'Ĺ') <= 0)
			{
				recordSetReader = null;
			}
			if (!A_0.HasPrivateKey())
			{
				recordSetWriter = null;
			}
			return KeyExporter.BuildDsaKey(recordSetWriter, recordSetReader);
		}

		/// <summary>
		/// Y comes from the reader and X from the writer. The domain values P, G and Q come from
		/// the cursor of the last non-null part, so the writer's cursor is preferred. If that
		/// cursor is not an IRecordSetCursor, P, G and Q stay null.
		/// </summary>
		public static object BuildDsaKey(IRecordSetWriter A_0, IRecordSetReader A_1)
		{
			if (A_0 == null && A_1 == null)
			{
				return null;
			}
			DSAParameters dsaparameters = default(DSAParameters);
			object obj = null;
			if (A_1 != null)
			{
				dsaparameters.Y = KeyExporter.ReadKeyBytes(A_1.GetReaderSet());
				obj = A_1.GetCursor();
			}
			if (A_0 != null)
			{
				dsaparameters.X = KeyExporter.ReadKeyBytes(A_0.GetWriterSet());
				obj = A_0.GetCursor();
			}
			if (obj as IRecordSetCursor != null)
			{
				dsaparameters.P = KeyExporter.ReadKeyBytes(((IRecordSetCursor)obj).GetFirstRecordSet());
				dsaparameters.G = KeyExporter.ReadKeyBytes((obj as IRecordSetCursor).GetPreviousRecordSet());
				dsaparameters.Q = KeyExporter.ReadKeyBytes((obj as IRecordSetCursor).GetNextRecordSet());
			}
			return dsaparameters;
		}

		public static object BuildCertificateData(ConnectionDescriptor A_0)
		{
			IIndexedWriter indexedWriter = (IIndexedWriter)(object)A_0.GetRecordSet();
			IIndexedReader indexedReader = (IIndexedReader)(object)A_0.GetRecord();
			if (execmodel.ExistsExecutor.ParseOrLength<string>(A_0.GetStoreDataText(), 'Ŕ', 'Š') <= 0)
			{
				indexedReader = null;
			}
			if (!A_0.HasPrivateKey())
			{
				indexedWriter = null;
			}
			return KeyExporter.FillCertificateData(indexedWriter, indexedReader);
		}

		/// <summary>
		/// num starts at -1, meaning not measured yet. The writer's index sets it, and the reader
		/// measures only when the writer gave no value. Every byte array is resized using
		/// GetSeparatorCode(num), so the writer and reader buffers share one size.
		/// </summary>
		public static object FillCertificateData(IIndexedWriter A_0, IIndexedReader A_1)
		{
			if (A_0 == null && A_1 == null)
			{
				return null;
			}
			CipherTransform2 cipherTransform = new CipherTransform2();
			object obj = null;
			int num = -1;
			if (A_0 != null)
			{
				obj = A_0.GetIndex();
				num = DbSessionWrapper.MeasureRecord((ReaderState)obj);
				cipherTransform.Header = CipherTransform2.ResizeBuffer(KeyExporter.ReadKeyBytes(A_0.GetIndexedWriter()), NCryptKeyStore.GetSeparatorCode(num));
			}
			if (A_1 != null)
			{
				obj = A_1.GetIndex();
				if (num == -1)
				{
					num = DbSessionWrapper.MeasureRecord(obj as ReaderState);
				}
				cipherTransform.Trailer = CipherTransform2.ResizeBuffer(KeyExporter.ReadKeyBytes(A_1.GetIndexedReader().GetFirst()), NCryptKeyStore.GetSeparatorCode(num));
				cipherTransform.Digest = CipherTransform2.ResizeBuffer(KeyExporter.ReadKeyBytes(A_1.GetIndexedReader().GetSecond()), NCryptKeyStore.GetSeparatorCode(num));
			}
			// obj holds the index of the last non-null part, here the reader's when present, while
			// num may have been measured from the writer's index.
			if ((ReaderState)obj != null)
			{
				if (num == -1)
				{
					// Reached only when the index exists but MeasureRecord returned -1, so
					// Position cannot be set.
					throw new AppException(280, MelmeTro.core.ConnectionOption.DecodeString(5, 1116050994, 5));
				}
				cipherTransform.Position = num;
			}
			return cipherTransform;
		}

		public static object BuildEcdsaKey(ConnectionDescriptor A_0)
		{
			SegmentedPayload segmentedPayload = (SegmentedPayload)(object)A_0.GetRecordSet();
			BinaryPayload binaryPayload = (BinaryPayload)(object)A_0.GetRecord();
			if (execmodel.ExistsExecutor.ParseOrLength<string>(A_0.GetStoreDataText(), '̖', '̢') <= 0)
			{
				binaryPayload = null;
			}
			if (!A_0.HasPrivateKey())
			{
				segmentedPayload = null;
			}
			return KeyExporter.FillEcdsaData(segmentedPayload, binaryPayload);
		}

		/// <summary>
		/// Mirrors FillCertificateData, but the position comes from ModeSelector.GetMode, and the
		/// bytes are stored as returned, without ReadKeyBytes or resizing.
		/// </summary>
		public static object FillEcdsaData(SegmentedPayload A_0, BinaryPayload A_1)
		{
			if (A_0 == null && A_1 == null)
			{
				return null;
			}
			CipherTransform2 cipherTransform = new CipherTransform2();
			object obj = null;
			int num = -1;
			if (A_0 != null)
			{
				obj = A_0.GetProvider();
				num = (obj as ModeSelector).GetMode();
				cipherTransform.Signature = A_0.GetPrimaryBytes();
			}
			if (A_1 != null)
			{
				obj = A_1.GetProvider();
				// Keeps the mode read from the segmented payload. For example, if A_0 gives mode
				// 3, A_1's provider is not consulted for num.
				if (num == -1)
				{
					num = ((ModeSelector)obj).GetMode();
				}
				cipherTransform.Checksum = A_1.GetData();
			}
			// When the last provider is not a ModeSelector, Position keeps its initial value and
			// no exception is thrown.
			if (obj as ModeSelector != null)
			{
				if (num == -1)
				{
					throw new AppException(280, ResponseParser.DecodeStringFromTable(6, 851907551, 'ñ'));
				}
				cipherTransform.Position = num;
			}
			return cipherTransform;
		}
	}
}
