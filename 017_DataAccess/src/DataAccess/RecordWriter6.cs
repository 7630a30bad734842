/*
 * Static helpers that move bytes into and out of ByteBuffer6 and ByteWriter objects:
 * length-prefixed framing, random padding, trimming leading zero bytes, hashing, cipher and key
 * transforms, and block copies through ArchiveReader2. WriteRangePair writes a two-byte count
 * before the data, and WriteChecksumPair reads such a count back and takes that many bytes after
 * it. Every use of ArchiveReader2 follows the same order: store input (StoreSegment or
 * StoreOutput), then SetPosition, then run (PumpWorker or GetKeepAlive), and only then read the
 * result. CryptographicException from hashing or key creation is rethrown as AppException.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class RecordWriter6
	{
		/// <summary>
		/// Runs RegisterResourceResolver once, before any member of this class is first used.
		/// </summary>
		static RecordWriter6()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// The array is exactly size bytes wide, so size sets the field width; WriteRangePair
		/// passes 2.
		/// </summary>
		public static void ReadBytesAt(ByteBuffer6 buffer, long value, int size)
		{
			byte[] bytes = new byte[size];
			StringDecoder.WriteInt64Le(value, bytes, 0, size);
			buffer.AppendBytes(bytes);
		}

		/// <summary>
		/// Reads a count-byte integer at offset with ReadUInt32; WriteChecksumPair uses it with
		/// count 2 to read a length prefix.
		/// </summary>
		public static int HashBytes(byte[] data, int offset, int count)
		{
			return StringDecoder.ReadUInt32(data, offset, count);
		}

		/// <summary>
		/// Appends count bytes from CreateRandomBytes.
		/// </summary>
		public static void WriteIntValue(ByteBuffer6 buffer, int count)
		{
			buffer.AppendBytes(CryptoHelpers.CreateRandomBytes(count));
		}

		/// <summary>
		/// The length check comes first so GetByte(0) is never called on an empty buffer; an
		/// all-zero buffer ends up empty.
		/// </summary>
		public static void ProcessSegments(ByteBuffer6 buffer)
		{
			while (buffer.GetLength() > 0 && buffer.GetByte(0) == '\0')
			{
				buffer.Remove(1);
			}
		}

		/// <summary>
		/// isFinal false feeds the first length bytes as one block, writing output back into data
		/// at offset 0; isFinal true feeds the last block and appends the finished hash,
		/// GetHashSize bytes long.
		/// </summary>
		public static void ComputeHashInto(HashAlgorithm hash, byte[] data, int length, bool isFinal, ByteBuffer6 buffer)
		{
			try
			{
				if (isFinal)
				{
					execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(hash, data, 0, length, 464, 463);
					buffer.Append(CryptoHelpers.ComputeHashBytes(hash), CryptoHelpers.GetHashSize(hash));
				}
				else
				{
					PushPatternMocker.TransformHashBlock<HashAlgorithm>(hash, data, 0, length, data, 0, 'Ξ', 928);
				}
			}
			catch (CryptographicException ex)
			{
				// Wrapping lets callers catch AppException alone.
				throw new AppException(ex);
			}
		}

		/// <summary>
		/// Returns whether FileLocator finds a file at path.
		/// </summary>
		public static bool IsNumeric(string path)
		{
			return new FileLocator(path).HasFile();
		}

		/// <summary>
		/// Indexes 0 to 8 each pick their own lookup; any other index, negatives included, takes
		/// the default branch. The as cast yields null if a lookup does not return a string.
		/// </summary>
		public static string GetLabel(int index)
		{
			object label;
			switch (index)
			{
			case 0:
				label = ReturnValueCommand.DecodeTableEntry(1079448485, 27, 6, 7L);
				break;
			case 1:
				label = DaemonDataSourceFactory.ResolveName('w', 3, 1485170893, typeof(nsoftware.core.IKerberosEvents));
				break;
			case 2:
				label = ResponseParser.DecodeStringAlternate(0, 333546373, 'û');
				break;
			case 3:
				label = nsoftware.IPWorks.ECertMgr.DecodeString(13, 1, 675225983);
				break;
			case 4:
				label = MelmeTro.Formatters.toitalic.DecodeString(991511218, '\u009C', 8);
				break;
			case 5:
				label = StringResolver.DecodeString(15L, null, 994126765, 2);
				break;
			case 6:
				label = TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.lfind), 3, 1094129459);
				break;
			case 7:
				label = ReturnValueCommand.DecodeTableEntry(1079458861, 29, 0, 14L);
				break;
			case 8:
				label = ReturnValueCommand.DecodeTableEntry(1079442569, 21, 8, 6L);
				break;
			default:
				label = ResponseParser.DecodeStringAlternate(3, 333513041, '¥');
				break;
			}
			return label as string;
		}

		/// <summary>
		/// Example: a 5-byte source gives 2 prefix bytes and then 5 data bytes, 7 in all.
		/// </summary>
		public static void WriteRangePair(ByteBuffer6 target, ByteBuffer6 source)
		{
			ByteBuffer6 prefix = new ByteBuffer6();
			ReadBytesAt(prefix, source.GetLength(), 2);
			target.Append(prefix.GetBytes(), prefix.GetLength());
			target.Append(source.GetBytes(), source.GetLength());
		}

		/// <summary>
		/// Removing count + 2 bytes drops both prefix and payload, so the next pair starts at index
		/// 0; a count of 5 removes 7 bytes.
		/// </summary>
		public static void WriteChecksumPair(ByteBuffer6 source, ByteBuffer6 target)
		{
			int count = HashBytes(source.GetBytes(), 0, 2);
			target.Append(source.GetBytesFrom(2), count);
			source.Remove(count + 2);
		}

		/// <summary>
		/// The first count bytes go through ProcessCipherRange in mode 8, are turned into text by
		/// DecodeDefault, and are appended as text.
		/// </summary>
		public static void WriteEncodedBytes(byte[] data, int count, ByteBuffer6 buffer)
		{
			buffer.AppendText(StringDecoder.DecodeDefault(StringDecoder.ProcessCipherRange(8, data, 0, count, true)));
		}

		public static void WriteKeyedBytes(byte[] data, int count, string key, ByteBuffer6 buffer)
		{
			buffer.AppendBytes(StringDecoder.DecryptWithKey(data, key));
		}

		public static void WriteEncryptedString(string text, string key, ByteBuffer6 buffer)
		{
			buffer.AppendBytes(StringDecoder.DecodeSecured(StringDecoder.GetBytes(text), key));
		}

		/// <summary>
		/// Only ASCII letters and digits pass; accented or other Unicode letters return false.
		/// </summary>
		public static bool IsAlphaNumeric(char c)
		{
			if (c >= 'a' && c <= 'z')
			{
				return true;
			}
			if (c >= 'A' && c <= 'Z')
			{
				return true;
			}
			if (c >= '0' && c <= '9')
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Odd-length text leaves the buffer unchanged; for example, length 3 appends nothing.
		/// </summary>
		public static void WriteEncodedString(string text, ByteBuffer6 buffer)
		{
			if (execmodel.ExistsExecutor.GetLength<string>(text, 'Ə', 'ƻ') % 2 == 0)
			{
				buffer.AppendBytes(StringDecoder.ApplyCipherBytes(8, StringDecoder.GetBytes(text)));
			}
		}

		/// <summary>
		/// An empty string has even length and skips the loop, so it returns true; "3f" passes,
		/// while "3g" and "abc" fail.
		/// </summary>
		public static bool IsHexString(string text)
		{
			if (execmodel.ExistsExecutor.GetLength<string>(text, 'ð', 'Ä') % 2 != 0)
			{
				return false;
			}
			int length = execmodel.ExistsExecutor.GetLength<string>(text, 'ǥ', 'Ǒ');
			for (int i = 0; i < length; i++)
			{
				char c = EvdeFen.Sql.SqlMergeUpdateSpec.GetCharAt<string>(text, i, 'ʌ', 738);
				bool valid = (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F') || (c >= '0' && c <= '9');
				if (!valid)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns true when the Base64-decoded text does not contain the looked-up marker string.
		/// </summary>
		public static bool TryLoadRecord(string text)
		{
			ByteBuffer6 buffer = new ByteBuffer6();
			buffer.SetText(text);
			// Clear follows DecodeBase64 so that the entry lookup runs from the start of the buffer.
			buffer.DecodeBase64();
			buffer.Clear();
			return !buffer.Contains(MelmeTro.Formatters.toitalic.DecodeString(991509959, '=', 4));
		}

		/// <summary>
		/// A failed creation becomes AppException code 101 with a message taken from the exception;
		/// a result that is not an AsymmetricAlgorithm becomes null.
		/// </summary>
		public static AsymmetricAlgorithm LoadAsymmetricKey(string name)
		{
			object key;
			try
			{
				key = CryptoHelpers.CreateAsymmetric(name);
			}
			catch (CryptographicException ex)
			{
				throw new AppException(101, prirolor.FileMakerDataAccess.GetMessage<Exception>(ex, 'ż', 373));
			}
			return key as AsymmetricAlgorithm;
		}

		/// <summary>
		/// Applies the mode-8 cipher to count bytes from offset and appends the result.
		/// </summary>
		public static void WriteByteRange(byte[] data, int offset, int count, ByteBuffer6 buffer)
		{
			buffer.AppendBytes(StringDecoder.ApplyCipherRange(8, data, offset, count));
		}

		public static void WriteTextBytes(string text, ByteBuffer6 buffer)
		{
			byte[] bytes = StringDecoder.GetBytes(text);
			WriteBufferChunks(bytes, 0, bytes.Length, buffer);
		}

		/// <summary>
		/// Both flags are cleared before storing input, and position 14 is set before PumpWorker.
		/// An AppException from PumpWorker is swallowed, so GetStopRequested is still read and
		/// appended after a failure.
		/// </summary>
		public static void WriteBufferChunks(byte[] data, int offset, int count, ByteBuffer6 buffer)
		{
			ArchiveReader2 decoder = new ArchiveReader2(null, new object());
			decoder.SetFinalFlag(false);
			decoder.SetFinalBlock(false);
			decoder.StoreSegment(data, offset, count);
			decoder.SetPosition(14);
			try
			{
				decoder.PumpWorker();
			}
			catch (AppException)
			{
			}
			buffer.AppendBytes(decoder.GetStopRequested());
		}

		public static void WriteFileBytes(string text, ByteBuffer6 buffer)
		{
			byte[] bytes = StringDecoder.GetBytes(text);
			WriteStreamBytes(bytes, 0, bytes.Length, buffer);
		}

		/// <summary>
		/// Same order as WriteBufferChunks, but in the StoreOutput and GetKeepAlive direction;
		/// AppException is swallowed here too.
		/// </summary>
		public static void WriteStreamBytes(byte[] data, int offset, int count, ByteBuffer6 buffer)
		{
			ArchiveReader2 encoder = new ArchiveReader2(null, new object());
			encoder.StoreOutput(data, offset, count);
			encoder.SetPosition(14);
			try
			{
				encoder.GetKeepAlive();
			}
			catch (AppException)
			{
			}
			buffer.AppendBytes(encoder.GetActive());
		}

		/// <summary>
		/// Maps 1 to 1 and 2 to 8; any other value gives -1, which callers turn into an error.
		/// Callers handle encoding 0 before calling this.
		/// </summary>
		private static int GetEncodingMode(int encoding)
		{
			if (encoding == 1)
			{
				return 1;
			}
			if (encoding == 2)
			{
				return 8;
			}
			return -1;
		}

		/// <summary>
		/// 0 copies the data unchanged, 1 and 2 run it through ArchiveReader2 and write the result
		/// as a frame, and any other value, such as 3, throws AppException 500. Errors from
		/// GetKeepAlive propagate here, unlike in WriteStreamBytes.
		/// </summary>
		public static void CopyBlocks(ByteWriter source, int encoding, ByteWriter target)
		{
			if (encoding == 0)
			{
				target.WriteSegment(source.ReadBytes(), source.ReadCount());
				return;
			}
			int mode = GetEncodingMode(encoding);
			if (mode == -1)
			{
				throw new AppException(500, ReturnValueCommand.DecodeTableEntry(1079312614, 23, 6, 4L));
			}
			ArchiveReader2 encoder = new ArchiveReader2(null, new object());
			encoder.StoreOutput(source.ReadBytes(), 0, source.ReadCount());
			encoder.SetPosition(mode);
			encoder.GetKeepAlive();
			target.WriteFrame(encoder.GetActive());
		}

		/// <summary>
		/// Same dispatch as CopyBlocks, but through StoreSegment and PumpWorker, writing the
		/// GetStopRequested result.
		/// </summary>
		public static void CopyBlocksChecked(ByteWriter source, int encoding, ByteWriter target)
		{
			if (encoding == 0)
			{
				target.WriteSegment(source.ReadBytes(), source.ReadCount());
				return;
			}
			int mode = GetEncodingMode(encoding);
			if (mode == -1)
			{
				throw new AppException(500, ReturnValueCommand.DecodeTableEntry(1079312613, 7, 5, 11L));
			}
			ArchiveReader2 decoder = new ArchiveReader2(null, new object());
			decoder.StoreSegment(source.ReadBytes(), 0, source.ReadCount());
			decoder.SetPosition(mode);
			decoder.PumpWorker();
			target.WriteFrame(decoder.GetStopRequested());
		}

		public static long GetFileSize(string path)
		{
			FileLocator locator = new FileLocator(path);
			return locator.Size();
		}

		/// <summary>
		/// Holds mutable fields and has no behavior of its own.
		/// </summary>
		internal sealed class WriterState
		{
			internal bool traceEnabled;

			internal execmodel.CancelWatcher watcher;

			internal execmodel.ExecModelOptions options;

			internal EvdeFen.Sql.SqlTable table;

			internal int position;
		}

		internal sealed class ShortBuffer
		{
			internal short[] values;
		}
	}
}
