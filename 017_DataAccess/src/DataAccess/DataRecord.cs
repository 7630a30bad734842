using System;
using System.Globalization;
using System.IO;

namespace DataAccess
{
	internal sealed class DataRecord
	{
		private string name;

		private int mode;

		private int state;

		private int pageSize;

		private int retries;

		private long offset;

		private bool isFlagged;

		private bool isLoaded;

		private bool isDirty;

		private bool isClosed;

		private long timestamp;

		public long length;

		private int headerVersion;

		private string title;

		private int depth;

		private int revision;

		private long size;

		private long count;

		private int timestampBits;

		private int priority;

		private int capacity;

		private bool isHidden;

		private byte[] buffer;

		private byte[] checksum;

		private string alias;

		private int kind;

		private byte[] payload;

		private string label;

		static DataRecord()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public DataRecord()
		{
			this.name = ResponseParser.DecodeStringAlternate(2, 333513040, '\u0001');
			this.title = ResponseParser.DecodeStringAlternate(3, 333513041, 'F');
			mode = 0;
			this.depth = 0;
			state = 0;
			pageSize = 8;
			retries = 4;
			this.revision = 0;
			// -1 marks sizes, counts and offsets as not yet known.
			this.size = -1L;
			this.count = -1L;
			offset = -1L;
			isFlagged = false;
			isLoaded = false;
			isDirty = false;
			isClosed = false;
			timestamp = 0L;
			this.timestampBits = 0;
			this.priority = -1;
			this.capacity = 20;
			this.isHidden = false;
			this.buffer = new byte[0];
			this.checksum = null;
			this.alias = ResponseParser.DecodeStringAlternate(5, 333513047, 'Ï');
			length = -1L;
			this.kind = -1;
			headerVersion = 0;
			this.payload = ProtocolDefaults.EmptyBytes as byte[];
		}

		public DataRecord(string value)
		{
			this.name = ResponseParser.DecodeStringAlternate(6, 333513044, 'Ê');
			this.title = ResponseParser.DecodeStringAlternate(7, 333513045, 'ò');
			mode = 0;
			this.depth = 0;
			state = 0;
			pageSize = 8;
			retries = 4;
			this.revision = 0;
			this.size = -1L;
			this.count = -1L;
			offset = -1L;
			isFlagged = false;
			isLoaded = false;
			isDirty = false;
			isClosed = false;
			timestamp = 0L;
			this.timestampBits = 0;
			this.priority = -1;
			this.capacity = 20;
			this.isHidden = false;
			this.buffer = new byte[0];
			this.checksum = null;
			this.alias = ResponseParser.DecodeStringAlternate(8, 333513050, 'á');
			length = -1L;
			this.kind = -1;
			headerVersion = 0;
			this.payload = ProtocolDefaults.EmptyBytes as byte[];
			this.label = value;
		}

		public bool GetIsHidden()
		{
			return this.isHidden;
		}

		public void SetIsHidden(bool value)
		{
			this.isHidden = value;
		}

		public string GetLabel()
		{
			return this.label;
		}

		public int GetPageSize()
		{
			return pageSize;
		}

		public void SetPageSize(int value)
		{
			pageSize = value;
		}

		public int GetRetries()
		{
			return retries;
		}

		public void SetRetries(int value)
		{
			retries = value;
		}

		/// <summary>
		/// An active record always reports 99 regardless of page size.
		/// </summary>
		public int ComputeStatusCode()
		{
			if (IsActive())
			{
				return 99;
			}
			return pageSize;
		}

		public byte[] GetPayload()
		{
			return this.payload;
		}

		public void SetPayload(byte[] value)
		{
			this.payload = value;
		}

		public long GetSize()
		{
			return this.size;
		}

		public void SetSize(long value)
		{
			this.size = value;
		}

		public bool GetIsClosed()
		{
			return isClosed;
		}

		public void SetIsClosed(bool value)
		{
			isClosed = value;
		}

		public long GetCount()
		{
			return this.count;
		}

		public void SetCount(long value)
		{
			this.count = value;
		}

		public long GetOffset()
		{
			return offset;
		}

		public void SetOffset(long value)
		{
			offset = value;
		}

		public bool GetIsLoaded()
		{
			return isLoaded;
		}

		public void SetIsLoaded(bool value)
		{
			isLoaded = value;
		}

		public bool IsActive()
		{
			return state == 2;
		}

		/// <summary>
		/// Requires both the active state and a header version of 2 as read by ParseHeader.
		/// </summary>
		public bool CheckReady()
		{
			if (state != 2)
			{
				return false;
			}
			return headerVersion == 2;
		}

		public bool CheckPending()
		{
			if (!isLoaded)
			{
				return false;
			}
			return state == 0;
		}

		/// <summary>
		/// Passing false resets to state 0, also clearing state 1 set by ParseRecord.
		/// </summary>
		public void SetActive(bool value)
		{
			state = value ? 2 : 0;
		}

		public bool CanRead()
		{
			if (IsActive())
			{
				return true;
			}
			return ResolveMode();
		}

		public bool ResolveMode()
		{
			if (state != 1)
			{
				return false;
			}
			return mode == 1 || mode == 2 || mode == 3;
		}

		/// <summary>
		/// State becomes 2 even when value is not 1, 2 or 3; mode then keeps its old value.
		/// </summary>
		public void ApplyMode(int value)
		{
			state = 2;
			if (value == 1)
			{
				mode = 1;
			}
			else if (value == 2)
			{
				mode = 2;
			}
			else if (value == 3)
			{
				mode = 3;
			}
		}

		public int GetMode()
		{
			return mode;
		}

		public bool GetIsFlagged()
		{
			return isFlagged;
		}

		public void SetIsFlagged(bool value)
		{
			isFlagged = value;
		}

		public byte[] GetChecksum()
		{
			return this.checksum;
		}

		public void SetChecksum(byte[] value)
		{
			this.checksum = value;
		}

		public void SetName(string value)
		{
			this.name = value;
		}

		public void SetTitle(string value)
		{
			this.title = value;
		}

		/// <summary>
		/// Returns an empty array when the title equals the compared string; otherwise the key is
		/// derived from title and name, or from the title alone.
		/// </summary>
		public byte[] LoadPage()
		{
			bool flag = !SmpSessionTable.KeysEqual<string, string>(this.title, ResponseParser.DecodeStringAlternate(0, 333513042, '¶'), 'ɇ', 'ȩ');
			if (!flag)
			{
				return new byte[0];
			}
			flag = !SmpSessionTable.KeysEqual<string, string>(this.name, ResponseParser.DecodeStringAlternate(0, 333513042, 'I'), 'ö', '\u0098');
			if (flag)
			{
				return ByteConverter.ComputeKeyBytes(this.title, this.name);
			}
			return ByteConverter.EncodeUtf8Bytes(this.title);
		}

		public void SetPriority(int value)
		{
			this.priority = value;
		}

		public int GetPriority()
		{
			return this.priority;
		}

		public byte[] GetBuffer()
		{
			return this.buffer;
		}

		public void SetBuffer(byte[] value)
		{
			this.buffer = value;
		}

		public void SetKind(int value)
		{
			this.kind = value;
		}

		public long GetStamp()
		{
			return length;
		}

		/// <summary>
		/// A value above Limits.MaxLength sets the hidden flag, which makes GetCapacity report 45.
		/// A later smaller value does not clear the flag.
		/// </summary>
		public void SetStamp(long value)
		{
			length = value;
			if (length > Limits.MaxLength)
			{
				this.SetIsHidden(true);
			}
		}

		public int GetDepth()
		{
			return this.depth;
		}

		public void SetDepth(int value)
		{
			this.depth = value;
		}

		public bool GetIsDirty()
		{
			return isDirty;
		}

		public void SetIsDirty(bool value)
		{
			isDirty = value;
		}

		public string GetAlias()
		{
			return this.alias;
		}

		public void SetAlias(string value)
		{
			this.alias = value;
		}

		public int GetCapacity()
		{
			if (this.isHidden)
			{
				return 45;
			}
			return this.capacity;
		}

		public void SetCapacity(int value)
		{
			this.capacity = value;
		}

		public void SetRevision(int value)
		{
			this.revision = value;
		}

		/// <summary>
		/// Expects exactly 7 bytes: a 16-bit version at offset 0 that must be 1 or 2, the mode byte
		/// at offset 4 and a 16-bit value at offset 5 that becomes the page size. Bytes 2 and 3 are
		/// not read.
		/// </summary>
		public void ParseHeader(byte[] value)
		{
			if (value.Length != 7)
			{
				throw new IOException(ReturnValueCommand.DecodeTableEntry(1079435018, 22, 3, 7L));
			}
			headerVersion = Remote.Common.CoreReader._2Bytes2Int_LE(value, 0);
			if (headerVersion != 1 && headerVersion != 2)
			{
				throw new IOException(SqlExpression2.JoinStrings<object, object, object>(ResponseParser.DecodeStringFromTable(5, 851932186, '\u008C'), headerVersion, StringResolver.DecodeString(2L, null, 994157578, 7), 252, 235));
			}
			mode = value[4];
			this.SetPageSize(Remote.Common.CoreReader._2Bytes2Int_LE(value, 5));
		}

		/// <summary>
		/// Only a format value of 2 changes anything; other formats return with state and mode
		/// untouched.
		/// </summary>
		public void ParseRecord(byte[] value)
		{
			int format = Remote.Common.CoreReader._2Bytes2Int_LE(value, 0);
			int algorithm = Remote.Common.CoreReader._2Bytes2Int_LE(value, 2);
			if (format != 2)
			{
				return;
			}
			// State 1 is the only state ResolveMode accepts, so CanRead becomes true only if the
			// algorithm id below maps to a mode.
			state = 1;
			// Algorithm ids 0x660E, 0x660F and 0x6610 map to modes 1, 2 and 3. Any other id leaves
			// the previous mode in place.
			if (algorithm == 0x660E)
			{
				mode = 1;
			}
			else if (algorithm == 0x660F)
			{
				mode = 2;
			}
			else if (algorithm == 0x6610)
			{
				mode = 3;
			}
		}

		/// <summary>
		/// Appends an 11-byte block to the existing buffer rather than replacing it, so each call
		/// adds another copy. Layout: 16-bit id, a 16-bit length of 7 (the payload size ParseHeader
		/// checks), 16-bit version 2, bytes 65 and 69, the mode byte, then pageSize little-endian.
		/// </summary>
		public void BuildHeader()
		{
			byte[] header = new byte[11];
			header[0] = 1;
			header[1] = 153;
			header[2] = 7;
			header[3] = 0;
			header[4] = 2;
			header[5] = 0;
			header[6] = 65;
			header[7] = 69;
			header[8] = (byte)mode;
			// Only the low 16 bits of pageSize are kept, split low byte first to match ReadUInt16
			// in ParseHeader.
			header[9] = (byte)(pageSize & 255);
			header[10] = (byte)((pageSize >> 8) & 255);
			byte[] combined = new byte[this.buffer.Length + 11];
			TimeHelper.CopyBlock(this.buffer, 0, combined, 0, this.buffer.Length);
			TimeHelper.CopyBlock(header, 0, combined, this.buffer.Length, 11);
			this.buffer = combined;
		}

		/// <summary>
		/// Packs the timestamp into 32 bits: year minus 1980 in bits 25-31, month in 21-24, day in
		/// 16-20, hour in 11-15, minute in 5-10 and seconds halved in 0-4. A cached non-zero value
		/// is returned as is.
		/// </summary>
		public int GetTimestampBits()
		{
			if (this.timestampBits != 0)
			{
				return this.timestampBits;
			}
			DateTime date = new DateTime(TimeConversions.FromUnixMilliseconds(timestamp));
			// Years before 1980 cannot be stored in the 7-bit year offset, so they yield 0, which
			// the getters treat as "no packed value".
			if (ValueConverter3.DateDigitSum(ref date, 539, 'ȟ') < 1980)
			{
				return 0;
			}
			return (((ValueConverter3.DateDigitSum(ref date, 73, 'M') - 1980) & 127) << 25)
				| (MessageCodec.MonthCode(ref date, 35, '\r') << 21)
				| (ValueConverter3.DateDigitSum(ref date, 470, 'Ǔ') << 16)
				| (ByteStreamBase.HourOf(ref date, 'ƹ', 436) << 11)
				| (date.Minute << 5)
				| (date.Second >> 1);
		}

		public void ResetTimestamp()
		{
			this.timestampBits = 0;
			DateTime now = DateParameterHelper.GetCurrentDate(759, 763);
			timestamp = TimeConversions.ToUnixMilliseconds(MelmeTro.Formatters.urldecode.GetTicks(ref now, 946, 934));
		}

		/// <summary>
		/// Clearing the packed bits makes GetTimestampValue return this value instead of a stale
		/// packed one.
		/// </summary>
		public void SetTimestamp(long value)
		{
			this.timestampBits = 0;
			timestamp = value;
		}

		public void SetTimestampBits(int value)
		{
			this.timestampBits = value;
		}

		/// <summary>
		/// A non-zero packed value takes priority over the stored timestamp.
		/// </summary>
		public long GetTimestampValue()
		{
			if (this.timestampBits == 0)
			{
				return timestamp;
			}
			return this.DecodeTimestamp(this.timestampBits);
		}

		/// <summary>
		/// Reverses GetTimestampBits. Example:
		/// (44&lt;&lt;25)|(3&lt;&lt;21)|(15&lt;&lt;16)|(10&lt;&lt;11)|(30&lt;&lt;5)|7 decodes to
		/// 2024-03-15 10:30:14.
		/// </summary>
		public long DecodeTimestamp(int value)
		{
			int second = 2 * (value & 31);
			int minute = (value >> 5) & 63;
			int hour = (value >> 11) & 31;
			int day = (value >> 16) & 31;
			int month = (value >> 21) & 15;
			int year = ((value >> 25) & 127) + 1980;
			long result;
			// Bit patterns such as month 0 or day 31 in a short month make the DateTime
			// constructor throw; the unpacked timestamp is then returned instead.
			try
			{
				DateTime date = new DateTime(year, month, day, hour, minute, second);
				result = TimeConversions.ToUnixMilliseconds(MelmeTro.Formatters.urldecode.GetTicks(ref date, 283, 271));
			}
			catch
			{
				result = timestamp;
			}
			return result;
		}

		/// <summary>
		/// Returns 10 without comparing unless key XOR salt equals 104.
		/// </summary>
		internal static int CompareText<T0, T1, T2>(T0 info, T1 left, T2 right, CompareOptions options, char key, int salt) where T0 : CompareInfo where T1 : class where T2 : class
		{
			if ((key ^ salt) == 104)
			{
				return info.Compare(left as string, right as string, options);
			}
			return 10;
		}
	}
}
