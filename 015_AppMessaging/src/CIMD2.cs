/*
 * Builds and parses two packet layouts on the shared PacketBuffer base, and holds login
 * credentials. BinaryFrame starts every frame with four zero Int32 values, skips the same four
 * when wrapping received bytes, and reports lengths without them. CimdMessage writes or checks a
 * text header (byte 2, two-digit operation, colon, three-digit packet number, tab) and stores
 * fields as a three-digit code, colon, value and tab. WriteChecksum closes an outgoing message.
 * The parsing constructor scans the fields once to pick up error fields 900 and 901, then rewinds
 * to the first field. LoginCredentials keeps a name and access level and clones memberwise.
 */
using System.Text;
namespace App.Messaging
{
	internal sealed class BinaryFrame : PacketBuffer
	{
		public const int MaxFrameLength = 1060;

		public const int HeaderLength = 30;

		public const int ServiceCodeA = 524;

		public const int ServiceCodeB = 526;

		public const int ServiceCodeC = 527;

		/// <summary>
		/// Writes the four zero Int32 header values before any payload, so payload writes follow
		/// them.
		/// </summary>
		public BinaryFrame()
		{
			AppendInt32(0);
			AppendInt32(0);
			AppendInt32(0);
			AppendInt32(0);
		}

		public BinaryFrame(byte[] data)
			: base(data)
		{
			// Reading the four header values moves ReadOffset past them, so later reads start at
			// the payload.
			ReadInt32Next();
			ReadInt32Next();
			ReadInt32Next();
			ReadInt32Next();
		}

		/// <summary>
		/// Discounts the four header Int32 values; for example, a ValidLength of 40 gives 24.
		/// </summary>
		public override int GetValidLength()
		{
			return ValidLength - 16;
		}

		/// <summary>
		/// True while unread bytes remain, that is while ReadOffset is below ValidLength.
		/// </summary>
		public bool ReadNullTerminatedString()
		{
			return ReadOffset < ValidLength;
		}

		public override void WriteBlock(byte[] data)
		{
			// The length goes out as one byte masked with 0xFF, while all data bytes are still
			// written; a 300-byte array gets prefix 44 followed by 300 bytes.
			WriteByteValue(data.Length & 0xFF);
			WriteRange(data, 0, data.Length);
		}

		public override byte[] ReadPrefixedBytes()
		{
			// The prefix is read as an unsigned 0 to 255 count, then exactly that many bytes are
			// read.
			return ReadExactBytes(ReadByte() & 0xFF);
		}

		public void WriteTagged(int tag, byte[] data)
		{
			// Tag and length are each written as UInt16 ahead of the raw bytes.
			AppendUInt16(tag);
			AppendUInt16(data.Length);
			WriteRange(data, 0, data.Length);
		}

		public void SkipBytes(int count)
		{
			// EnsureReadable is called before ReadOffset moves by count.
			EnsureReadable(count);
			ReadOffset += count;
		}
	}
	internal sealed class CimdMessage : PacketBuffer
	{
		/// <summary>
		/// In ASCII, 2 and 3 are STX and ETX, 58 is ':' and 9 is a tab; the constructors and parser
		/// use these literal values.
		/// </summary>
		public const byte StxByte = 2;

		public const byte EtxByte = 3;

		public const byte ColonSeparator = 58;

		public const byte TerminatorByte = 9;

		private int operationCode;

		private int packetNumber;

		private string errorText;

		/// <summary>
		/// Stays -1 until a 900 field is read or written; HasError counts only values above 0, so
		/// -1 and 0 both mean no error.
		/// </summary>
		private int errorCode = -1;

		/// <summary>
		/// Writes the header; for operation 3 and number 7 it emits STX, "03", ":", "007", tab.
		/// </summary>
		public CimdMessage(int operation, int number)
		{
			operationCode = operation;
			packetNumber = number;
			AppendByte(2);
			WriteNumber(operation, 2);
			AppendByte(58);
			WriteNumber(number, 3);
			AppendByte(9);
		}

		public CimdMessage(byte[] data)
			: base(data)
		{
			// Each Expect throws CodedException 627 when a header delimiter is not the required
			// byte.
			Expect(ReadByte(), 2);
			operationCode = ParseNumber(ReadExactBytes(2));
			Expect(ReadByte(), 58);
			packetNumber = ParseNumber(ReadExactBytes(3));
			Expect(ReadByte(), 9);
			// Remembers the offset just after the header so the scan below can be undone.
			int num = ReadOffset;
			while (HasNextField())
			{
				int num2 = ReadCode();
				switch (num2)
				{
				case 900:
					// ResetOffset reads the field value and parses it as the error code.
					errorCode = ResetOffset();
					continue;
				case 901:
					errorText = ReadStringValue();
					continue;
				}
				// Fields other than 900 and 901 are consumed and discarded so the scan reaches the
				// next code.
				ReadValueBytes();
			}
			// Rewinds so callers read fields from the first one after the header.
			ReadOffset = num;
		}

		public int ReadNullTerminatedString()
		{
			return operationCode;
		}

		public string ToArray()
		{
			// Codes above 50 are responses; 53 yields "Submit message Response".
			if (operationCode > 50)
			{
				return OperationName(operationCode - 50) + " Response";
			}
			return OperationName(operationCode);
		}

		public int ReadBoolean()
		{
			return packetNumber;
		}

		public int Reset()
		{
			return errorCode;
		}

		public string ErrorMessage()
		{
			// Text from field 901 wins; otherwise the code is looked up, and -1 or an unlisted
			// code gives an empty string.
			if (errorText != null && errorText.Length > 0)
			{
				return errorText;
			}
			return ErrorDescription(errorCode);
		}

		public static string ErrorDescription(int code)
		{
			switch (code)
			{
			case 0:
				return "No error";
			case 1:
				return "Unexpected operation";
			case 2:
				return "Syntax error";
			case 3:
				return "Unsupported parameter error";
			case 4:
				return "Connection to SMS Center lost";
			case 5:
				return "No response from SMS Center";
			case 6:
				return "General system error";
			case 7:
				return "Cannot find information";
			case 8:
				return "Parameter formatting error";
			case 9:
				return "Requested operation failed";
			case 10:
				return "Temporary congestion error";
			case 100:
				return "Invalid login";
			case 101:
				return "Incorrect access type";
			case 102:
				return "Too many users with this login ID";
			case 103:
				return "Login refused by SMS Center";
			case 104:
				return "Invalid window size";
			case 105:
				return "Windowing disabled";
			case 106:
				return "Virtual SMS Center-based barring";
			case 107:
				return "Invalid subaddr";
			case 108:
				return "Alias account, login refused";
			case 300:
				return "Incorrect destination address";
			case 301:
				return "Incorrect number of destination addresses";
			case 302:
				return "Syntax error in user data parameter";
			case 303:
				return "Incorrect bin/head/normal user data parameter combination";
			case 304:
				return "Incorrect dcs parameter usage";
			case 305:
				return "Incorrect validity period parameters usage";
			case 306:
				return "Incorrect originator address usage";
			case 307:
				return "Incorrect PID parameter usage";
			case 308:
				return "Incorrect first delivery parameter usage";
			case 309:
				return "Incorrect reply path usage";
			case 310:
				return "Incorrect status report request parameter usage";
			case 311:
				return "Incorrect cancel enabled parameter usage";
			case 312:
				return "Incorrect priority parameter usage";
			case 313:
				return "Incorrect tariff class parameter usage";
			case 314:
				return "Incorrect service description parameter usage";
			case 315:
				return "Incorrect transport type parameter usage";
			case 316:
				return "Incorrect message type parameter usage";
			case 318:
				return "Incorrect MMs parameter usage";
			case 319:
				return "Incorrect operation timer parameter usage";
			case 320:
				return "Incorrect dialogue ID parameter usage";
			case 321:
				return "Incorrect alpha originator address usage";
			case 322:
				return "Invalid data for alpha numeric originator";
			case 400:
				return "Incorrect address parameter usage";
			case 401:
				return "Incorrect scts parameter usage";
			case 500:
				return "Incorrect scts parameter usage";
			case 501:
				return "Incorrect mode parameter usage";
			case 502:
				return "Incorrect parameter combination";
			case 600:
				return "Incorrect scts parameter usage";
			case 601:
				return "Incorrect address parameter usage";
			case 602:
				return "Incorrect mode parameter usage";
			case 603:
				return "Incorrect parameter combination";
			case 800:
				return "Changing password failed";
			case 801:
				return "Changing password not allowed";
			case 900:
				return "Unsupported item requested";
			default:
				return "";
			}
		}

		public bool HasError()
		{
			return errorCode > 0;
		}

		public bool MatchesResponse(CimdMessage response)
		{
			// A response matches when its operation is this operation plus 50 and its packet
			// number is the same.
			return response != null && response.ReadNullTerminatedString() == ReadNullTerminatedString() + 50 && response.ReadBoolean() == ReadBoolean();
		}

		public CimdMessage CreateResponse()
		{
			// Builds the reply header with operation plus 50 and the same packet number, for
			// example 3 becomes 53.
			return new CimdMessage(ReadNullTerminatedString() + 50, ReadBoolean());
		}

		public bool HasNextField()
		{
			// Field scanning stops at ETX.
			if (ReadByteAt(GetReadOffset()) == 3)
			{
				return false;
			}
			// It also stops when three bytes remain before the valid length and the third is ETX,
			// i.e. two checksum characters followed by ETX.
			if (GetReadOffset() == GetValidLength() - 3 && ReadByteAt(GetReadOffset() + 2) == 3)
			{
				return false;
			}
			return true;
		}

		public int ReadCode()
		{
			return ParseNumber(ReadExactBytes(3));
		}

		/// <summary>
		/// Reads a value after its code: a leading colon or tab is dropped, and bytes are collected
		/// until the closing tab, which is consumed but not returned; "900:12\t" yields "12".
		/// </summary>
		private byte[] ReadValueBytes()
		{
			ByteBuffer4 buffer = new ByteBuffer4();
			byte b = ReadByte();
			if (b != 58 && b != 9)
			{
				buffer.AppendByte(b);
			}
			while ((b = ReadByte()) != 9)
			{
				buffer.AppendByte(b);
			}
			return buffer.ToArray();
		}

		public int ResetOffset()
		{
			byte[] array = ReadValueBytes();
			// ParseNumber turns an empty value into 0.
			return ParseNumber(array);
		}

		public string ReadStringValue()
		{
			return StringUtil2.ToLatin1String(ReadValueBytes());
		}

		public byte[] ReadBinaryValue()
		{
			return StringUtil2.Decode(8, ReadValueBytes());
		}

		public void SkipValue()
		{
			ReadValueBytes();
		}

		/// <summary>
		/// Writes value as fixed-width digits: 7 at width 3 is rebuilt as "00" plus "7"; a longer
		/// result has the excess count removed by Remove.
		/// </summary>
		private void WriteNumber(int value, int width)
		{
			ByteBuffer2 buffer = new ByteBuffer2();
			buffer.AppendNumber(value);
			int num = width - buffer.GetLength();
			if (num > 0)
			{
				buffer.Clear();
				buffer.AppendRepeated(num, '0');
				buffer.AppendNumber(value);
			}
			else if (num < 0)
			{
				buffer.Remove(-num);
			}
			WriteBytes(buffer.ToBytes());
		}

		public void WriteRaw(byte[] data)
		{
			WriteBytes(data);
		}

		public void WriteField(int code, byte[] value)
		{
			// Layout is three-digit code, colon, value bytes, tab.
			WriteNumber(code, 3);
			AppendByte(58);
			WriteBytes(value);
			AppendByte(9);
		}

		public void SetField(int code, string value)
		{
			// Recording 901 text lets ErrorMessage return it on outgoing messages too.
			if (code == 901)
			{
				errorText = value;
			}
			WriteField(code, StringUtil2.GetLatin1Bytes(value));
		}

		public void ReadBytesAt(int code, int value)
		{
			// Records 900 before writing the value as decimal text.
			if (code == 900)
			{
				errorCode = value;
			}
			SetField(code, value.ToString());
		}

		public void WriteChecksum()
		{
			// Sums every byte written so far modulo 256, so this must come after all fields.
			byte[] array = ((PacketBuffer)this).ToArray();
			byte b = 0;
			for (int i = 0; i < array.Length; i++)
			{
				b = (byte)((b + array[i]) & 0xFF);
			}
			// Sums below 16 get a leading "0" so the checksum is always two characters, e.g. 10
			// becomes "0" plus ToHex(10).
			string o = (b >= 16) ? "" : "0";
			o += StringUtil2.ToHex(b);
			WriteBytes(StringUtil2.GetLatin1Bytes(o));
			// ETX terminates the message after the checksum.
			AppendByte(3);
		}

		internal static string OperationName(int operation)
		{
			switch (operation)
			{
			case 1:
				return "Login";
			case 2:
				return "Logout";
			case 3:
				return "Submit message";
			case 4:
				return "Enquire message status";
			case 5:
				return "Delivery request";
			case 6:
				return "Cancel message";
			case 20:
				return "Deliver message";
			case 23:
				return "Deliver status report";
			case 8:
				return "Set";
			case 9:
				return "Get";
			case 40:
				return "Alive";
			case 98:
				return "General error response";
			case 99:
				return "Nack";
			default:
				return "Unknown";
			}
		}

		private void Expect(byte actual, byte expected)
		{
			if (actual != expected)
			{
				throw new CodedException(627, "Invalid CIMD message.");
			}
		}

		private int ParseNumber(byte[] data)
		{
			// Null or empty input parses as 0 instead of reaching ParseInt.
			if (data == null || data.Length == 0)
			{
				return 0;
			}
			return StringUtil2.ParseInt(StringUtil2.ToLatin1String(data));
		}
	}
	internal sealed class LoginCredentials : CloneableBase
	{
		private string name;

		private int accessLevel;

		internal const int DefaultLevel = 0;

		internal const int ElevatedLevel = 1;

		/// <summary>
		/// Defaults to an empty name and DefaultLevel 0.
		/// </summary>
		public LoginCredentials()
			: this("", 0)
		{
		}

		public LoginCredentials(string userName)
			: this(userName, 0)
		{
		}

		public LoginCredentials(string userName, int level)
		{
			name = userName;
			accessLevel = level;
		}

		public string GetName()
		{
			return name;
		}

		public int GetAccessLevel()
		{
			return accessLevel;
		}

		public void SetName(string userName)
		{
			name = userName;
		}

		public void SetAccessLevel(int level)
		{
			accessLevel = level;
		}

		public override object Clone()
		{
			// MemberwiseClone copies the name reference and the level into a new instance.
			return MemberwiseClone();
		}
	}
}
