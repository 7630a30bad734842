namespace App.Messaging;

using System;
using System.IO;
using System.Text;

/// <summary>Encoding and decoding of BER encoded ASN.1 data.</summary>
internal sealed class Asn1Writer
{
	/// <summary>
	/// Error codes carried by CodedException. HasMoreData treats NoMoreData (447) as "not yet
	/// complete" rather than as a failure.
	/// </summary>
	public const int ErrorEncoding = 445;
	public const int ErrorDecoding = 446;
	public const int NoMoreData = 447;
	public const int UnsupportedVersion = 305;
	/// <summary>
	/// Universal tag numbers. Tags written by this class are passed as full identifier octets, so
	/// class and constructed bits must already be OR-ed in.
	/// </summary>
	public const int TagBoolean = 1;
	public const int TagInteger = 2;
	public const int TagBitString = 3;
	public const int TagOctetString = 4;
	public const int TagNull = 5;
	public const int TagObjectIdentifier = 6;
	public const int TagEnumerated = 10;
	public const int TagUtf8String = 12;
	public const int TagSequence = 16;
	public const int TagSet = 17;
	public const int TagPrintableString = 19;
	public const int TagIa5String = 22;
	public const int TagUtcTime = 23;
	public const int TagGeneralizedTime = 24;
	public const int TagEndOfContents = 0;
	public const int ClassApplication = 64;
	public const int ClassContextSpecific = 128;
	public const int ClassPrivate = 192;
	public const int ClassUniversal = 0;
	/// <summary>
	/// Bit 6 of the identifier octet. ReadLength, IsWellFormed and FindEndOfContents mask it off
	/// with -33, so an end-of-contents pair is accepted with or without this bit.
	/// </summary>
	public const int ConstructedFlag = 32;
	public const int LongFormFlag = 128;
	public const int TagLongForm = 30;
	/// <summary>
	/// A tag number of 31 in the low five bits marks the high tag number form, which ReadHeader
	/// rejects with UnsupportedVersion.
	/// </summary>
	public const int TagNumberMask = 31;
	public const int HighBitMask = 128;
	internal const int Unset = -1;
	internal const int MaxByteValue = 255;
	private const int MaxLengthOctets = 4;
	private const int IpAddressLength = 4;
	private const int LongLength = 8;

	/// <summary>
	/// Decoding cursor into Buffer. Reads stop at Limit, not at Buffer.Length, so a slice can share
	/// its parent's array.
	/// </summary>
	protected internal int Position;

	/// <summary>
	/// Start offset and ordinal of the TLV last reached by SeekElement. A seek forward resumes from
	/// here instead of rescanning from zero.
	/// </summary>
	private int elementStart;

	private int elementIndex;

	protected internal int Limit;

	protected internal int Tag;

	protected internal int ContentLength;

	protected internal bool IsIndefinite;

	/// <summary>
	/// Copied from the parent when slicing. EnterConstructed then skips the two end-of-contents
	/// octets that close the parent's value.
	/// </summary>
	protected internal bool ParentIndefinite;

	protected internal bool IsEndOfContents;

	private int explicitTag;

	private MemoryOutputStream output;

	protected internal Asn1Writer Parent;

	/// <summary>
	/// Count of octets still owed to indefinite-length wrappers. When it is positive,
	/// EncodeToResult switches to indefinite form.
	/// </summary>
	internal int PendingPadding;

	private ObjectList children;

	protected internal byte[] Buffer = AuthenticatorSettings.EmptyBytes;

	internal bool DefiniteLength = true;

	/// <summary>
	/// Output offsets of headers opened by WriteIndefiniteHeader, used as a stack. Each End call
	/// pops the most recent one, so begin and end calls must nest.
	/// </summary>
	private ObjectList openPositions = new ObjectList();

	/// <summary>Checks whether no complete TLV is left in the buffer.</summary>
	/// <returns> true if there is no TLV left to read.</returns>
	/// <exception cref="CodedException">When the message length could not be extracted an error was detected.
	/// 	</exception>
	internal bool IsAtEnd()
	{
		return !HasMoreData();
	}

	/// <summary>Clears the decoding state and the encoding output.</summary>
	internal void Reset()
	{
		output = new MemoryOutputStream();
		this.Buffer = AuthenticatorSettings.EmptyBytes;
		explicitTag = 0;
		Parent = null;
		Position = 0;
		elementStart = 0;
		elementIndex = 0;
		Limit = 0;
		Tag = 0;
		ContentLength = 0;
		openPositions.Clear();
	}

	internal int GetExplicitTag()
	{
		return explicitTag;
	}

	internal Asn1Writer()
	{
		output = new MemoryOutputStream();
	}

	/// <param name="data">an array of bytes which represent an ASN.1 with its TLV structure
	/// 	and will be decoded.</param>
	internal Asn1Writer(byte[] data)
	{
		Buffer = data;
		Limit = data.Length;
	}

	/// <summary>Creates a decoder over the data of a parent decoder.</summary>
	internal Asn1Writer(byte[] data, int type, Asn1Writer parent)
	{
		Buffer = data;
		this.explicitTag = type;
		ParentIndefinite = parent.IsIndefinite;
		Limit = data.Length;
		Parent = parent;
	}

	internal Asn1Writer(byte[] data, int type)
	{
		Buffer = data;
		this.explicitTag = type;
		Limit = data.Length;
	}

	/// <summary>The tag of the TLV last read.</summary>
	internal int GetTagByte()
	{
		return Tag;
	}

	internal byte[] GetBuffer()
	{
		return Buffer;
	}

	/// <summary>Appends data to the end of the internal buffer which is where the decoding
	/// 	operation is being performed.</summary>
	/// <param name="data">byte array of data which will be appended to the current reading
	/// 	buffer.</param>
	internal void AppendBytes(byte[] data)
	{
		if (data == null)
		{
			data = new byte[0];
		}
		byte[] prev = Buffer;
		Limit += data.Length;
		Buffer = new byte[Limit];
		ArrayUtil.Copy(prev, 0, Buffer, 0, prev.Length);
		ArrayUtil.Copy(data, 0, Buffer, prev.Length, data.Length);
	}

	/// <summary>Checks whether a complete TLV can be read without moving the position.</summary>
	/// <returns> true if there is a received TLV.</returns>
	/// <exception cref="CodedException">When the message length could not be extracted an error was detected.
	/// 	</exception>
	protected internal bool HasMoreData()
	{
		bool ret;
		int storage = Position;
		int valueLength = ContentLength;
		int tagClass = Tag;
		try
		{
			if (Position < Limit)
			{
				ReadHeader();
				if (IsEndOfContents)
				{
					ret = false;
				}
				else if (ParentIndefinite)
				{
					ret = true;
				}
				else
				{
					//if all octets of this TLV can be read from it.
					ret = Position + ContentLength - 1 < Buffer.Length;
				}
			}
			else
			{
				ret = false;
			}
		}
		catch (CodedException e)
		{
			// Truncated input means "no TLV yet"; any other decoding error still propagates.
			if (e.GetCode() == 447)
			{
				ret = false;
			}
			else
			{
				throw;
			}
		}
		// Restore runs on every path except a rethrow.
		Position = storage;
		ContentLength = valueLength;
		Tag = tagClass;
		return ret;
	}

	/// <summary>Deletes the decoded part of the row data while moving the undecoded part to
	/// 	the start of the loaded data.</summary>
	internal void TrimConsumed()
	{
		Limit -= Position;
		byte[] prev = Buffer;
		Buffer = new byte[Limit];
		ArrayUtil.Copy(prev, Position, Buffer, 0, Limit);
		Position = 0;
	}

	/// <summary>Reads the header of the next TLV and sets the internal decoding buffer to
	/// 	only hold its value.
	/// 	</summary>
	/// <exception cref="CodedException">when the data to be read is not complete.</exception>
	internal void TruncateToElement()
	{
		ReadHeader();
		// Checked before copying, so a short buffer raises NoMoreData and the state keeps the
		// header already read.
		if (Position + ContentLength > Buffer.Length)
		{
			throw new CodedException(447, "No more data.");
		}
		byte[] next = new byte[ContentLength];
		ArrayUtil.Copy(Buffer, Position, next, 0, ContentLength);
		Buffer = next;
		Limit = ContentLength;
		// The decoder now covers only the element's value, so the seek cache must restart at zero.
		Position = (elementStart = (elementIndex = 0));
	}

	/// <param name="st">array of subidentifiers of an object id.</param>
	/// <returns> string representation of object identifier (dotted '.' notation)
	/// 	</returns>
	internal static string FormatObjectId(int[] st)
	{
		System.Text.StringBuilder strBuf = new System.Text.StringBuilder();
		int end = st.Length;
		for (int count = 0; count < end; count++)
		{
			strBuf.Append(4294967295L & st[count]);
			if (count < end - 1)
			{
				strBuf.Append('.');
			}
		}
		return strBuf.ToString();
	}

	/// <summary>Returns the whole first TLV and removes it from the buffer.</summary>
	/// <returns> An array of bytes representing the undecoded ASN.1, or null when there is
	/// 	no complete TLV.
	/// 	</returns>
	internal byte[] ReadPrimitiveBytes()
	{
		if (HasMoreData())
		{
			SeekElement(1);
			byte[] tlvBuf = new byte[elementStart];
			ArrayUtil.Copy(Buffer, 0, tlvBuf, 0, tlvBuf.Length);
			TrimConsumed();
			// After trimming, the buffer starts at the next TLV, so the seek cache and header
			// state are reset.
			elementStart = Position;
			elementIndex = 0;
			Tag = ContentLength = 0;
			explicitTag = 0;
			return tlvBuf;
		}
		return null;
	}

	/// <returns> A decoder for the value of the next TLV, or null when there is none.
	/// 	</returns>
	internal Asn1Writer TryReadChild()
	{
		if (!HasMoreData())
		{
			return null;
		}
		return new Asn1Writer(ReadContentBytes(), Tag);
	}

	/// <returns> A decoder for the value of the next TLV.
	/// 	</returns>
	/// <exception cref="CodedException">when the TLV can not be read from the message decoder
	/// 	buffer because of insufficient data.</exception>
	internal Asn1Writer ReadChild()
	{
		return new Asn1Writer(this.ReadContentBytes(), this.Tag);
	}

	/// <param name="seek">number of the TLV to read.</param>
	/// <returns> A decoder for the value of the requested TLV.
	/// 	</returns>
	internal Asn1Writer ReadChildAt(int seek)
	{
		return new Asn1Writer(this.ReadBytesAt(seek), this.Tag);
	}

	/// <summary>
	/// A CodedException whose code equals altseek is swallowed and reported as null, the same as a
	/// missing element.
	/// </summary>
	internal Asn1Writer TryReadChildOrTag(int seek, int altseek)
	{
		try
		{
			byte[] ret = this.TryReadBytesAt(seek, altseek);
			if (ret == null)
			{
				return null;
			}
			return new Asn1Writer(ret, this.Tag);
		}
		catch (CodedException e)
		{
			if (e.GetCode() != altseek)
			{
				throw;
			}
		}
		return null;
	}

	/// <param name="tlv">number of the TLV to read.</param>
	/// <returns> A decoder for the value of the requested TLV, or null when the buffer ends
	/// 	before it.
	/// 	</returns>
	internal Asn1Writer ReadOptionalChild(int tlv)
	{
		SeekElement(tlv);
		//if there is anything to read
		if (Position >= Limit)
		{
			return null;
		}
		return new Asn1Writer(ReadContentBytes(), Tag);
	}

	/// <param name="tlv">number of the TLV to read.</param>
	/// <returns> integer value of the requested TLV.
	/// 	</returns>
	internal int ReadIntegerAt(int tlv)
	{
		SeekElement(tlv);
		return ReadInteger();
	}

	/// <summary>A decodable function for integers.</summary>
	/// <returns> An integer value from the input ASN.1 data.
	/// 	</returns>
	internal int ReadInteger()
	{
		ReadHeader();
		//leading octets beyond four must be zero.
		for (int j = 0; j < ContentLength - 4; j++)
		{
			if (ReadByte() != 0)
			{
				throw new CodedException(ErrorDecoding, "Error decoding.");
			}
		}
		// Sign-extends: a first octet of 0x80 or above starts from -1. Example: FF 7F gives -129.
		int ret = (PeekByte() & 128) != 0 ? -1 : 0;
		for (int i = Math.Max(ContentLength - 4, 0); i < ContentLength; i++)
		{
			ret = ret << 8 | ReadByte();
		}
		return ret;
	}

	/// <summary>Decodes an unsigned 32-bit value.
	/// 	</summary>
	/// <param name="tlv">number of the TLV.</param>
	/// <returns> decoded value.
	/// 	</returns>
	internal long ReadUInt32(int tlv)
	{
		SeekElement(tlv);
		ReadHeader();
		//only a leading zero octet may exceed four octets.
		int check = PeekByte();
		// The peeked octet is the first value octet, since the header was just read.
		if (ContentLength > 5 || (ContentLength == 5 && check != 0))
		{
			throw new CodedException(ErrorDecoding, "Error decoding.");
		}
		int ret = (check & 128) != 0 ? -1 : 0;
		for (int i = 0; i < ContentLength; i++)
		{
			ret = ret << 8 | ReadByte();
		}
		// Masks the sign extension away so the result is in the range 0 to 4294967295.
		return ret & 4294967295L;
	}

	/// <summary>Decodes a 32-bit value without length check.
	/// 	</summary>
	/// <param name="tlv">number of the TLV.</param>
	/// <returns> decoded value.
	/// 	</returns>
	internal long ReadInt32(int tlv)
	{
		SeekElement(tlv);
		ReadHeader();
		int ret = (PeekByte() & 128) != 0 ? -1 : 0;
		for (int i = 0; i < ContentLength; i++)
		{
			ret = ret << 8 | ReadByte();
		}
		return ret & 4294967295L;
	}

	/// <summary>Special decoding function to get 64-bit counters.
	/// 	</summary>
	/// <param name="tlv">number of the TLV.</param>
	/// <returns> decoded 64-bit counter.
	/// 	</returns>
	internal long ReadInt64(int tlv)
	{
		SeekElement(tlv);
		ReadHeader();
		//only a leading zero octet may exceed eight octets.
		int check = PeekByte();
		if (ContentLength > 9 || (ContentLength == 9 && check != 0))
		{
			throw new CodedException(ErrorDecoding, "Error decoding.");
		}
		long ret = (check & 128) != 0 ? -1L : 0L;
		for (int i = 0; i < ContentLength; i++)
		{
			ret = ret << 8 | ReadByte();
		}
		return ret;
	}

	/// <param name="tlv">number of the TLV.</param>
	/// <returns> value octets of the requested TLV.
	/// 	</returns>
	internal byte[] ReadBytesAt(int tlv)
	{
		SeekElement(tlv);
		return ReadContentBytes();
	}

	/// <summary>Reads the value octets of a TLV, ignoring an error with the given code.
	/// 	</summary>
	/// <param name="tlv">number of the embedded data.</param>
	/// <param name="othervalue">error code which is ignored.</param>
	/// <returns> value octets, or null when there is no data or the error was ignored.
	/// 	</returns>
	/// <exception cref="CodedException">when the data can not be read from the message buffer.</exception>
	internal byte[] TryReadBytesAt(int tlv, int othervalue)
	{
		try
		{
			SeekElement(tlv);
			if (Position >= Limit)
			{
				//if there is no more data to read return.
				return null;
			}
			return ReadContentBytes();
		}
		catch (CodedException e)
		{
			if (e.GetCode() != othervalue)
			{
				throw;
			}
		}
		return null;
	}

	/// <summary>Reads the next header and returns a decoder limited to its value.</summary>
	protected internal Asn1Writer Slice()
	{
		this.ReadHeader();
		Asn1Writer md = null;
		md = new Asn1Writer(Buffer, Tag, this);
		md.Position = Position;
		//set sequence length
		if (!IsIndefinite)
		{
			md.Limit = Position + ContentLength;
		}
		return md;
	}

	/// <summary>Checks that the whole content was read and moves the parent position past it.
	/// 	</summary>
	/// <exception cref="CodedException">when data is left in the content.</exception>
	protected internal void EnterConstructed()
	{
		if (!IsAtEnd())
		{
			throw new CodedException(ErrorDecoding, "Error decoding.");
		}
		//if EndOf_Content is found skip it
		if (ParentIndefinite)
		{
			//the two end-of-contents octets
			Position += 2;
		}
		if (Parent != null)
		{
			Parent.Position = Position;
		}
	}

	/// <returns> The value octets of the next TLV; for indefinite length the concatenation
	/// 	of all of the substrings.
	/// 	</returns>
	/// <exception cref="CodedException">when the value can not be read.</exception>
	internal byte[] ReadContentBytes()
	{
		ReadHeader();
		if (!IsIndefinite)
		{
			if (Position + ContentLength > Buffer.Length)
			{
				throw new CodedException(447, "No more data.");
			}
			byte[] ret = new byte[ContentLength];
			ArrayUtil.Copy(Buffer, Position, ret, 0, ContentLength);
			Position += ContentLength;
			return ret;
		}
		else
		{
			// Only a constructed encoding may use indefinite length; a primitive one has nothing
			// to delimit its value.
			if ((Tag & ConstructedFlag) == 0)
			{
				throw new CodedException(ErrorDecoding, "Error decoding.");
			}
			// Rewinds over the identifier octet and the single 0x80 length octet, so Slice reads
			// the same header again and builds a decoder over the substrings.
			Position -= 2;
			// Return the concatenation of all of the substrings.
			Asn1Writer substr = Slice();
			ByteBuffer4 baos = new ByteBuffer4();
			while (!substr.IsAtEnd())
			{
				baos.Append(substr.ReadContentBytes());
			}
			// Moves this decoder past the substrings and their end-of-contents pair.
			substr.EnterConstructed();
			return baos.ToArray();
		}
	}

	/// <param name="tlv">number of the embedded TLV.</param>
	/// <returns> the IP address in dotted notation.
	/// 	</returns>
	/// <exception cref="CodedException">when the value is not 4 octets long.
	/// 	</exception>
	internal string ReadIpAddressAt(int tlv)
	{
		// value must be a 4-byte IP
		byte[] temp = ReadBytesAt(tlv);
		if (temp.Length != 4)
		{
			throw new CodedException(ErrorDecoding, "Error decoding.");
		}
		// Masking with 255 prints each octet unsigned, for example 192 rather than -64.
		return System.Convert.ToString(temp[0] & MaxByteValue) + "." + System.Convert.ToString(temp[1] & MaxByteValue) + "." + System.Convert.ToString(temp[2] & MaxByteValue) + "." + System.Convert.ToString(temp[3] & MaxByteValue);
	}

	/// <summary>Reads a bit string whose first octet holds the number of unused bits.
	/// 	</summary>
	/// <returns> the octets of the value including the first octet.
	/// 	</returns>
	/// <exception cref="CodedException">is thrown when the value is empty or the first
	/// 	octet is greater than 7.</exception>
	internal byte[] ReadBitString()
	{
		byte[] octets = ReadContentBytes();
		//the first octet counts the unused bits and can not be greater than 7.
		if (ContentLength == 0 || octets[0] > 7)
		{
			throw new CodedException(ErrorDecoding, "Error decoding.");
		}
		return octets;
	}

	/// <param name="tlv">number of the embedded TLV.</param>
	/// <returns> subidentifiers of the object id.
	/// 	</returns>
	internal int[] ReadOidAt(int tlv)
	{
		SeekElement(tlv);
		return ReadOid();
	}

	/// <returns> The object identifier of the next TLV in dotted form.
	/// 	</returns>
	internal string ReadOidString()
	{
		return FormatObjectId(ReadOid());
	}

	/// <returns> An array of integers decoded from the object identifier tlv encoded
	/// 	using ASN.1 - BER.
	/// 	</returns>
	/// <exception cref="CodedException">when the object identifier value is too long.</exception>
	internal int[] ReadOid()
	{
		int cur;
		//one spot for the first two subidentifiers
		int count = 1;
		int[] temp = new int[MaxByteValue];
		ReadHeader();
		if (ContentLength == 0)
		{
			// An empty value decodes as the single arc 0.
			return new int[1];
		}
		//get every byte of the object identifier
		int value;
		for (value = ContentLength; value > 0;)
		{
			cur = 0;
			int b;
			do
			{
				b = ReadByte();
				// Rejects a subidentifier once its top seven bits are in use, since another shift
				// by 7 would overflow.
				if ((cur & 4261412864L) != 0L)
				{
					throw new CodedException(ErrorDecoding, "Error decoding: subidentifier too long.");
				}
				//shift by 7 and add the low 7 bits of the octet
				cur = (cur << 7) + (b & -129);
				value--;
			}
			while ((b & 128) != 0);
			// At most 254 arcs fit, because the temporary array holds 255 entries and slot 0 is
			// reserved.
			if (count == MaxByteValue)
			{
				throw new CodedException(ErrorDecoding, "Error decoding: MaxObjID value (" + MaxByteValue + ") has been reached.");
			}
			temp[count++] = cur;
		}
		//form the final buffer and fill in the first two values
		int[] octets = new int[count];
		ArrayUtil.Copy(temp, 0, octets, 0, count);
		// Example: a first octet of 43 (0x2B) gives arcs 1 and 3.
		cur = octets[1];
		octets[0] = cur < 80 ? cur / 40 : 2;
		octets[1] = cur < 80 ? cur % 40 : cur - 80;
		return octets;
	}

	/// <param name="tlv">number of the embedded TLV.</param>
	/// <returns> the object id in dotted form.
	/// 	</returns>
	internal string ReadOidStringAt(int tlv)
	{
		return FormatObjectId(this.ReadOidAt(tlv));
	}

	/// <exception cref="CodedException">If the value length is not zero.
	/// 	</exception>
	internal void ReadNull()
	{
		ReadHeader();
		if (ContentLength != 0)
		{
			throw new CodedException(ErrorDecoding, "Error decoding: malformed NULL.");
		}
	}

	/// <param name="tlv">number of the TLV.</param>
	/// <returns> the tag octet of the requested TLV.
	/// 	</returns>
	internal int ReadTagAt(int tlv)
	{
		SeekElement(tlv);
		return PeekByte();
	}

	/// <returns> the next octet, or -1 if there is none.</returns>
	internal int TryReadTag()
	{
		try
		{
			return PeekByte();
		}
		catch (CodedException)
		{
			return -1;
		}
	}

	/// <summary>Reads the tag and the length of the next TLV.</summary>
	/// <exception cref="CodedException">
	/// 	<para>when the tag uses the high tag number form.
	/// 	</para>
	/// 	<para>or when the length of the TLV is not enough for the remaining decoding.
	/// 	</para>
	/// 	</exception>
	internal void ReadHeader()
	{
		//get the next tag identify class, PC and TAG mask
		Tag = ReadByte();
		//high tag number form is not supported
		if ((Tag & TagNumberMask) == TagNumberMask)
		{
			throw new CodedException(UnsupportedVersion, "Unsupported version.");
		}
		//get next length
		ReadLength();
	}

	/// <summary>Reads the length octets of the current TLV.</summary>
	/// <exception cref="CodedException">when the length takes more than 4 octets, is negative,
	/// 	or there are no data to be decoded.</exception>
	internal void ReadLength()
	{
		int first = ReadByte();
		IsEndOfContents = (Tag & -33) == 0 && (first & -33) == 0;
		if (IsEndOfContents)
		{
			return;
		}
		//if the first bit is set, the next octets hold the length value.
		if ((first & 128) > 0)
		{
			// The low seven bits are the number of length octets that follow. Zero means
			// indefinite length.
			first = (byte)(first & -129);
			//indefinite length is marked by two zero bytes at the end of the contents.
			IsIndefinite = first == 0;
			if (IsIndefinite)
			{
				return;
			}
			//4 bytes is the maximum in a length form
			if (first > 4)
			{
				throw new CodedException(ErrorDecoding, "Error decoding.");
			}
			ContentLength = 0;
			for (int i = 0; i < first; i++)
			{
				ContentLength = ContentLength << 8 | ReadByte();
			}
		}
		else
		{
			//short form
			IsIndefinite = false;
			ContentLength = first;
		}
		if (ContentLength < 0)
		{
			throw new CodedException(ErrorDecoding, "Error decoding.");
		}
	}

	/// <returns> the octet at the current position without moving it.
	/// 	</returns>
	/// <exception cref="CodedException">when the position is at the limit.</exception>
	protected internal int PeekByte()
	{
		if (Position < Limit)
		{
			return Buffer[Position] & MaxByteValue;
		}
		throw new CodedException(447, "No more data.");
	}

	/// <returns> Current octet index in the TLV array.
	/// 	</returns>
	internal int GetPosition()
	{
		return Position;
	}

	/// <summary>Gets the next octet and moves the position by one.</summary>
	/// <returns> The next byte in the array.
	/// 	</returns>
	/// <exception cref="CodedException">when the position is at the limit.</exception>
	internal int ReadByte()
	{
		if (Position < Limit)
		{
			return Buffer[Position++] & MaxByteValue;
		}
		throw new CodedException(447, "No more data.");
	}

	/// <param name="tlv">number of TLV to move to.</param>
	/// <exception cref="CodedException">when the data can not be read from the actual location (TLV).
	/// 	</exception>
	internal void SeekElement(int tlv)
	{
		if (tlv < elementIndex)
		{
			elementIndex = (elementStart = 0);
		}
		Position = elementStart;
		while (elementIndex < tlv)
		{
			ReadHeader();
			// Skips the value using its definite length only.
			Position += ContentLength;
			elementIndex++;
		}
		elementStart = Position;
	}

	/// <summary>Converts a dotted notation to its numeric values.
	/// 	</summary>
	/// <param name="netaddr">value in dotted notation.</param>
	/// <returns> the numbers found in the string.
	/// 	</returns>
	internal static int[] ParseObjectId(string netaddr)
	{
		int[] temp = new int[MaxByteValue];
		int currentValue = 0;
		int firstChar = 0;
		int lastChar = 0;
		int endChar = netaddr.Length;
		while (lastChar < endChar)
		{
			firstChar = lastChar;
			//get char that is a number
			for (; firstChar < endChar && !char.IsDigit(netaddr[firstChar]); firstChar++)
			{
			}
			//set last char to first char
			lastChar = firstChar;
			//get last character of a number
			for (; lastChar < endChar && char.IsDigit(netaddr[lastChar]); lastChar++)
			{
			}
			if (firstChar != lastChar)
			{
				// Parsed as long, then cut to int. Values above int.MaxValue wrap to negative and
				// are later encoded as unsigned 32-bit by EncodeObjectId.
				temp[currentValue++] = (int)long.Parse(StringUtil2.Substring(netaddr, firstChar, lastChar));
			}
		}
		int[] addr = new int[currentValue];
		ArrayUtil.Copy(temp, 0, addr, 0, currentValue);
		return addr;
	}

	// The names the element classes use for the writes above.

	internal void SetPrimitive(byte[] data, int type)
	{
		WriteTaggedBytes(data, type);
	}

	internal void WritePrimitive(byte[] data, int type)
	{
		WriteTaggedBytes(data, type);
	}

	internal void WriteTagged(byte[] data, int type)
	{
		WriteTaggedBytes(data, type);
	}

	internal void SetIdentifier(string oid, int type)
	{
		WriteObjectIdWithTag(oid, type);
	}

	internal void WriteOid(string oid)
	{
		WriteObjectId(oid);
	}

	internal void SetBitString(byte[] data, int type)
	{
		WriteValidBitString(data, type);
	}

	internal void WrapWithTag(int type)
	{
		SetExplicitTag(type);
	}

	internal void MarkSequence()
	{
		BeginSequence();
	}

	internal void Append(EncodedBytes encoded)
	{
		WriteEncoded(encoded);
	}

	internal void AppendRaw(byte[] data)
	{
		WriteRaw(data);
	}

	internal EncodedBytes GetBytes()
	{
		return EncodeToResult();
	}

	/// <summary>Sets the tag written around the encoded content.</summary>
	/// <param name="length">tag of the constructed encoding.</param>
	internal void SetExplicitTag(int length)
	{
		explicitTag = length;
	}

	/// <summary>Writes an encoded result into the output.</summary>
	/// <param name="byteEncoder">encoded bytes to be written.</param>
	/// <exception cref="CodedException">when an input/output error occurs.</exception>
	internal void WriteEncoded(EncodedBytes byteEncoder)
	{
		if (byteEncoder.ExtraBytes > 0)
		{
			PendingPadding = byteEncoder.ExtraBytes + (int)output.GetWrittenLength();
		}
		try
		{
			output.WriteBytes(byteEncoder.Data);
		}
		catch (System.IO.IOException e)
		{
			throw new CodedException(e);
		}
	}

	/// <summary>Writes bytes as they are.</summary>
	/// <param name="data">array of octets which are to be written.</param>
	/// <exception cref="CodedException">when an input/output exception occurs.</exception>
	internal void WriteRaw(byte[] data)
	{
		try
		{
			output.WriteBytes(data);
		}
		catch (System.IO.IOException e)
		{
			throw new CodedException(e);
		}
	}

	/// <summary>Encodes bytes as an octet string.</summary>
	/// <param name="netaddr">octets to be encoded.</param>
	/// <exception cref="CodedException">if an input/output error occurs.</exception>
	internal void WriteOctetString(byte[] netaddr)
	{
		WriteTaggedBytes(netaddr, 4);
	}

	/// <summary>Encodes an integer value.</summary>
	/// <param name="value">integer data value to be encoded.</param>
	internal void WriteInteger(int value)
	{
		this.WriteMinimalInt(value, 2);
	}

	/// <summary>Encodes an integer value as unsigned.</summary>
	/// <param name="ivalue">the integer value to be encoded.</param>
	internal void WriteSignedInteger(int ivalue)
	{
		WriteSignedMinimalInt(ivalue, 2);
	}

	/// <summary>Encodes a 64-bit value as an integer.</summary>
	/// <param name="value">value to be encoded.</param>
	internal void WriteLong(long value)
	{
		this.WriteLongWithTag(value, 2);
	}

	internal void WriteBooleanWithTag(bool value, int type)
	{
		try
		{
			WriteHeader(output, type, 1);
			// True is written as 0xFF, false as 0x00.
			output.WriteByte(value ? MaxByteValue : 0);
		}
		catch (System.IO.IOException e)
		{
			throw new CodedException(e);
		}
	}

	/// <summary>Encodes a boolean value.</summary>
	/// <param name="value">boolean data value to be encoded.</param>
	internal void WriteBoolean(bool value)
	{
		WriteBooleanWithTag(value, 1);
	}

	internal void WriteIntegerWithTag(int value, int type)
	{
		this.WriteMinimalInt(value, type);
	}

	/// <summary>Encodes an enumerated value.</summary>
	/// <param name="value">value to be encoded.</param>
	internal void WriteEnumerated(int value)
	{
		WriteSignedMinimalInt(value, 10);
	}

	/// <summary>Encodes a string of octets with the given tag.</summary>
	/// <param name="data">array of octets to be encoded.</param>
	internal void WriteTaggedCopy(byte[] data, int type)
	{
		WriteTaggedBytes(data, type);
	}

	/// <summary>Encodes octets as an octet string.</summary>
	/// <param name="netaddr">octets to be encoded.</param>
	internal void WriteOctets(byte[] netaddr)
	{
		WriteTaggedBytes(netaddr, 4);
	}

	/// <summary>Encodes an IP address given in dotted notation.</summary>
	/// <param name="netaddr">an IP address string.</param>
	/// <exception cref="CodedException">if the address is not known.</exception>
	internal void WriteIpAddress(string netaddr)
	{
		WriteIpAddressWithTag(netaddr, 4);
	}

	/// <summary>Encodes a null value.</summary>
	internal void WriteNull()
	{
		WriteTagOnly(5);
	}

	/// <summary>Encodes an object identifier given in dotted notation.</summary>
	/// <param name="enumeration">the object identifier which is to be encoded.</param>
	/// <param name="variableBindingType">tag of the encoded TLV.</param>
	internal void WriteObjectIdWithTag(string enumeration, int variableBindingType)
	{
		EncodeObjectId(ParseObjectId(enumeration), variableBindingType);
	}

	/// <summary>Encodes an object identifier given in dotted notation.</summary>
	/// <param name="enumeration">object identifier to be encoded.</param>
	internal void WriteObjectId(string enumeration)
	{
		EncodeObjectId(ParseObjectId(enumeration), unchecked((int)(0x06)));
	}

	/// <summary>Sets the output to be wrapped in a sequence.</summary>
	internal void BeginSequence()
	{
		explicitTag = unchecked((int)(0x30));
	}

	/// <summary>Sets the output to be wrapped in a set.</summary>
	internal void BeginSet()
	{
		explicitTag = 49;
	}

	/// <summary>Encodes an integer with the least number of octets.</summary>
	/// <param name="value">integer value to be encoded.</param>
	/// <param name="type">tag of the encoded TLV.</param>
	/// <exception cref="CodedException">if the output could not be written.</exception>
	internal void WriteMinimalInt(int value, int type)
	{
		const uint MASK = unchecked((uint)(0xff800000));
		int length = 4;
		// Each pass shifts the next octet into the top byte, so the write loop below always emits
		// from bit 31.
		for (; ((((value & unchecked((long)(MASK)))) == 0) || (((value & unchecked((long)(MASK)))) == (unchecked((long)(MASK))))) && length > 1; length--, value <<= 8)
		{
		}
		//Encode the identifier octet
		try
		{
			WriteHeader(output, type, length);
		}
		catch (System.IO.IOException e)
		{
			throw new CodedException(e);
		}
		const uint MASK24 = unchecked((uint)(0xff000000));
		for (; length > 0; length--)
		{
			output.WriteByte((int)(byte)((value & unchecked((int)(MASK24))) >> 24));
			value <<= 8;
		}
	}

	/// <summary>Encodes an integer as an unsigned value with the least number of octets.</summary>
	/// <param name="value">value to be encoded.</param>
	/// <exception cref="CodedException">if the output could not be written.</exception>
	internal void WriteSignedMinimalInt(int value, int type)
	{
		var padded = false;
		const uint MASK = unchecked((uint)(0xff800000));
		const uint MASK24 = unchecked((uint)(0xff000000));
		int length = 4;
		// Tests bit 31 before trimming. The extra octet is written before the value and counted in
		// the length.
		if (((int)(((MASK24 & value)) >> 24) & 128) != 0)
		{
			padded = true;
			length++;
		}

		// Only zero octets are trimmed; 0xFF octets are kept because the value is treated as
		// unsigned.
		for (; ((value & unchecked((long)(MASK)))) == 0 && length > 1; length--, value <<= 8)
		{
		}

		try
		{
			WriteHeader(output, type, length);
		}
		catch (System.IO.IOException e)
		{
			throw new CodedException(e);
		}

		if (padded)
		{
			output.WriteLowByte(0);
			length--;
		}

		for (; length > 0; length--)
		{
			output.WriteByte((int)(byte)((value & unchecked((int)(MASK24))) >> 24));
			value <<= 8;
		}
	}

	/// <summary>Function for encoding 64bit values</summary>
	/// <param name="value">value</param>
	/// <exception cref="CodedException">if some of the output error occurs</exception>
	internal void WriteLongWithTag(long value, int type)
	{
		var padded = false;

		int length = 8;
		uint lo = (uint)value & 4294967295u;
		uint hi = (uint)(value >> 32);
		const uint MASK1 = unchecked((uint)(0xff000000));
		var highBitSet = (((hi & MASK1) >> 24 & 128) > 0);

		if (highBitSet)
		{
			padded = true;
			++length;
		}

		try
		{
			WriteHeader(output, type, length);
		}
		catch (System.IO.IOException e)
		{
			throw new CodedException(e);
		}

		if (padded)
		{
			output.WriteLowByte(0);
			--length;
		}

		for (; length > 0; length--)
		{
			output.WriteByte((int)(byte)((hi & MASK1) >> 24));
			// Shifts the 64-bit value left by one octet across the two halves.
			hi = (hi << 8) | ((lo & MASK1) >> 24);
			lo <<= 8;
		}
	}

	/// <summary>Encodes bytes with the given tag.</summary>
	/// <param name="data">array of octets which are to be encoded.</param>
	/// <exception cref="CodedException">when data is null or an input/output error appears.</exception>
	internal void WriteTaggedBytes(byte[] data, int type)
	{
		if (data is null)
		{
			throw new CodedException(445, "Error encoding.");
		}

		try
		{
			WriteHeader(output, type, data.Length);
			output.WriteBytes(data);
		}
		catch (System.IO.IOException e)
		{
			throw new CodedException(e);
		}
	}

	internal void WriteBitString(byte[] data)
	{
		WriteBitStringWithTag(data, 2);
	}

	internal void WriteBitStringWithTag(byte[] data, int type)
	{
		var padded = false;
		if (data is null)
		{
			throw new CodedException(445, "Error encoding.");
		}

		// Adds a zero octet in front when the value has more than one octet and its first octet is
		// 0x80 or above.
		padded = data.Length > 1 && !((data[0] & MaxByteValue) < 128);

		try
		{
			WriteHeader(output, type, data.Length + (padded ? 1 : 0));

			if (padded)
			{
				output.WriteLowByte(0);
			}
			output.WriteBytes(data);
		}
		catch (System.IO.IOException e)
		{
			throw new CodedException(e);
		}
	}

	/// <param name="netaddr">octets of the bit string, written after a zero octet.</param>
	/// <exception cref="CodedException">In case of errors.</exception>
	internal void WriteBitStringPadded(byte[] netaddr, int type)
	{
		if (netaddr is null || netaddr.Length == 0)
		{
			throw new CodedException(445, "Error encoding.");
		}

		byte[] bitStringOctets = new byte[netaddr.Length + 1];
		//first octet holds the number of unused bits.
		bitStringOctets[0] = 0;
		ArrayUtil.Copy(netaddr, 0, bitStringOctets, 1, netaddr.Length);
		WriteTaggedBytes(bitStringOctets, type);
	}

	/// <summary>Encodes a bit string whose first octet holds the number of unused bits.
	/// 	</summary>
	/// <param name="netaddr">octets of the bit string.</param>
	/// <param name="type">type of the tlv to be encoded.</param>
	/// <exception cref="CodedException">when the data is empty or the first octet is greater than 7.</exception>
	internal void WriteValidBitString(byte[] netaddr, int type)
	{
		if (netaddr is null || netaddr.Length == 0 || netaddr[0] > 7)
		{
			throw new CodedException(445, "Error encoding.");
		}
		else
		{
			WriteTaggedBytes(netaddr, type);
		}
	}

	/// <summary>Encodes an IP address given in dotted notation with the given tag.</summary>
	/// <param name="netaddr">the address to be encoded.</param>
	/// <exception cref="CodedException">In case of errors.</exception>
	internal void WriteIpAddressWithTag(string netaddr, int type)
	{
		try
		{
			WriteTaggedBytes(IpAddressConverter.GetByName(netaddr).GetAddressBytes(), type);
		}
		catch (IpAddressException)
		{
			throw new CodedException(445, "Error encoding: IPAddress not known.");
		}
	}

	/// <summary>Encodes a TLV of zero length.</summary>
	/// <param name="type">tlv type to be encoded.</param>
	/// <exception cref="CodedException">if an IOException has occured.
	/// 	</exception>
	internal void WriteTagOnly(int type)
	{
		try
		{
			WriteHeader(output, type, 0);
		}
		catch (System.IO.IOException e)
		{
			throw new CodedException(e);
		}
	}

	/// <summary>Encodes an object identifier and writes it into the output.</summary>
	/// <param name="integers">object identifier array.</param>
	/// <param name="type">type of the tlv to be encoded.</param>
	/// <exception cref="CodedException">If an input/output error occurs.</exception>
	private void EncodeObjectId(int[] integers, int type)
	{
		int end = integers.Length;
		int count = 0;

		uint firstInteger;
		uint mask;
		// temporary encoder to determine the length of the object identifier
		MemoryOutputStream baos = new MemoryOutputStream();
		//the first octet holds 40 * x + y of the first two subidentifiers, the others are
		//written in base 128 with the high bit set on all but the last octet.
		if (end < 2)
		{
			baos.WriteLowByte(0);
			++count;
		}
		else
		{
			int valF = integers[0];
			// Example: arcs 1 and 3 give 43.
			int vl = 40 * valF + integers[1];
			baos.WriteByte(vl);
			count += 2;
		}
		while (count < end)
		{
			firstInteger = (uint)integers[count++];
			// Values below 127 fit one octet. 127 itself goes through the multi-octet branch,
			// which still yields the single octet 0x7F.
			if (0 <= firstInteger && firstInteger < 127)
			{
				baos.WriteByte((int)firstInteger);
			}
			else
			{
				//find the highest group of 7 bits which is set
				mask = 127;
				int shift = 0;
				uint probe = 127;
				int probeShift = 0;
				// Scans every seven-bit group and keeps the highest non-zero one, so leading empty
				// groups are never written.
				while (probe != 0)
				{
					if ((firstInteger & probe) != 0)
					{
						mask = probe;
						shift = probeShift;
					}
					probe <<= 7;
					probeShift += 7;
				}

				while (mask != 127)
				{
					// The group at shift 21 has one bit cut off, so it is widened to eight bits
					// here. The topmost group above it holds only four bits of the 32.
					if (mask == 31457280)
					{
						mask = 266338304;
					}
					//write the group with the high bit set
					baos.WriteByte((int)((firstInteger & mask) >> shift | HighBitMask));
					mask >>= 7;
					shift -= 7;
				}
				baos.WriteByte((int)(firstInteger & mask));
			}
		}

		byte[] objectIdentifierValue = baos.ToArray();
		try
		{
			WriteHeader(output, type, objectIdentifierValue.Length);
			output.WriteBytes(objectIdentifierValue);
		}
		catch (System.IO.IOException e)
		{
			throw new CodedException(e);
		}
	}

	internal void WriteElement(Asn1Writer message)
	{
		try
		{
			int type = message.explicitTag;
			if (type != 0)
			{
				WriteHeader(output, type, (int)message.output.GetWrittenLength());
			}

			output.WriteBytes(message.output.ToArray());
		}
		catch (System.IO.IOException e)
		{
			throw new CodedException(e);
		}
	}

	/// <summary>Writes a tag and a definite length.</summary>
	/// <param name="message">output buffer.</param>
	/// <param name="value">length to be written.</param>
	private static void WriteHeader(ByteStream message, int type, int value)
	{
		message.WriteByte(type);
		WriteLength(message, value);
	}

	/// <summary>
	/// Length octet 0x80 marks indefinite length; the caller must append the 00 00 end-of-contents
	/// pair.
	/// </summary>
	private static void WriteIndefiniteTag(ByteStream message, int type)
	{
		message.WriteByte(type);
		message.WriteByte(unchecked((int)(0x80)));
	}

	/// <summary>Encodes a length value.</summary>
	/// <remarks>
	/// 	- ShortForm: If the value is less than 128 a single octet is used.
	/// 
	/// 	- LongForm: Otherwise the first octet holds the number of the following
	/// 	length octets, with the high bit set.
	/// 	</remarks>
	/// <param name="message">output buffer.</param>
	/// <param name="length">actual length of the data to be sent.</param>
	private static void WriteLength(ByteStream message, int length)
	{
		//short
		if (length < 128)
		{
			message.WriteByte(length);
			return;
		}

		int cnt = 0;
		// Finds the highest non-zero octet of the length, giving from one to four octets.
		for (int counter = 0; counter < 4; counter++)
		{
			if ((length >> 8 * counter) != 0)
			{
				cnt = counter + 1;
			}
		}

		//first is the byte where the number of subsequent octets is
		message.WriteByte(cnt | HighBitMask);

		for (int i = cnt; i > 0; i--)
		{
			message.WriteByte((length >> 8 * i - 8) & MaxByteValue);
		}
	}

	/// <returns> true if the output is wrapped with a definite length.
	/// 	</returns>
	internal bool GetDefiniteLength()
	{
		return DefiniteLength;
	}

	internal void SetDefiniteLength(bool value)
	{
		DefiniteLength = value;
	}

	/// <returns> all bytes of the encoded object.
	/// 	</returns>
	internal byte[] GetEncodedBytes()
	{
		return this.EncodeToResult().Data;
	}

	/// <returns> array of data which has been encoded to the output buffer.
	/// 	</returns>
	internal EncodedBytes EncodeToResult()
	{
		EncodedBytes ret = new EncodedBytes();
		if (explicitTag != 0)
		{
			MemoryOutputStream message = new MemoryOutputStream();
			try
			{
				//indefinite length when padding is pending or definite length is off
				if (PendingPadding > 0 || !DefiniteLength)
				{
					WriteIndefiniteTag(message, explicitTag);
					//set returned value for the length of outer tlv
					ret.ExtraBytes = PendingPadding + 2;
				}
				else
				{
					WriteHeader(message, explicitTag, (int)output.GetWrittenLength());
				}
				message.WriteBytes(output.ToArray());
				//indefinite length = add 2 more 0x00 at the end of message
				if (ret.ExtraBytes != 0)
				{
					message.WriteBytes(new byte[2]);
				}
				ret.Data = message.ToArray();
			}
			catch (System.IO.IOException e)
			{
				throw new CodedException(e);
			}
		}
		else
		{
			ret.Data = output.ToArray();
			// Without a wrapper, any debt is passed on unchanged to the enclosing writer.
			ret.ExtraBytes = PendingPadding;
		}
		return ret;
	}

	/// <summary>Checks whether the buffer holds complete, well nested TLVs.
	/// 	</summary>
	/// <param name="content">buffer which is examined.
	/// 	</param>
	/// <returns> true if the buffer can be decoded.
	/// 	</returns>
	public static bool IsWellFormed(byte[] content)
	{
		ObjectList buffs = new ObjectList();
		buffs.Add(content);
		if (buffs.Size() > 0)
		{
			do
			{
				byte[] buffer = (byte[])buffs.Get(0);
				buffs.RemoveAt(0);
				try
				{
					Asn1Writer message = new Asn1Writer(buffer);
					message.ReadHeader();
					int valueLength = message.ContentLength;
					byte[] left = null;
					byte[] center = null;
					if (message.IsIndefinite)
					{
						//if the message has indefinite length
						//check if the end has been found
						bool end = false;
						// Takes the first 00 00 pair (ignoring bit 6) after the header as the end,
						// without tracking nesting depth.
						for (int i = message.Position; i < message.Limit - 1 && !end; i++)
						{
							int b1 = message.Buffer[i];
							int b2 = message.Buffer[i + 1];
							end = (b1 & -33) == 0 && (b2 & -33) == 0;
							if (end)
							{
								//if this is constructed then cut content
								if ((message.Tag & 32) == 32 && i > message.Position)
								{
									left = StringUtil2.CopyRange(message.Buffer, message.Position, i - message.Position);
								}
								//if content after that, it's the beginning of content
								if (i + 2 >= message.Limit)
								{
									break;
								}
								center = StringUtil2.CopyRange(message.Buffer, i + 2, message.Limit - i - 2);
								break;
							}
						}
						if (!end)
						{
							return false;
						}
					}
					else if (message.Position + valueLength <= message.Limit)
					{
						//if this is constructed, cut content to its length
						if ((message.Tag & 32) == 32 && valueLength > 0)
						{
							left = StringUtil2.CopyRange(message.Buffer, message.Position, valueLength);
						}
						//if content after that, it's the beginning of content
						if (message.Position + valueLength < message.Limit)
						{
							center = StringUtil2.CopyRange(message.Buffer, message.Position + valueLength, message.Limit - message.Position - valueLength);
						}
					}
					else
					{
						return false;
					}
					if (left != null)
					{
						buffs.Add(left);
					}
					if (center != null)
					{
						buffs.Add(center);
					}
				}
				catch (System.Exception)
				{
					//not a valid message
					return false;
				}
			}
			while (buffs.Size() > 0);
		}
		return true;
	}

	/// <summary>Parses the whole buffer as one TLV and collects its direct children.</summary>
	/// <exception cref="CodedException">If the buffer does not hold exactly one complete TLV.
	/// 	</exception>
	public void ParseConstructed()
	{
		int[] type = new int[1];
		int[] valueoffset = new int[1];
		int[] valueend = new int[1];
		int[] elementstart = new int[1];
		int[] nextoffset = new int[1];
		bool hasdata = TryLocateElement(Position, Limit, type, valueoffset, valueend, elementstart, nextoffset);
		if (!hasdata)
		{
			throw new CodedException(ErrorDecoding, "No more data.");
		}
		if (nextoffset[0] != Limit)
		{
			throw new CodedException(ErrorDecoding, "Too many data.");
		}
		Tag = type[0];
		if ((Tag & 32) == 32)
		{
			this.children = new ObjectList();
			int offset = valueoffset[0];
			int count = valueend[0];
			while (offset < count)
			{
				bool dec = TryLocateElement(offset, count, type, valueoffset, valueend, elementstart, nextoffset);
				if (!dec)
				{
					throw new CodedException(ErrorDecoding, "No more data.");
				}
				Asn1Writer next = new Asn1Writer(StringUtil2.CopyRange(Buffer, elementstart[0], nextoffset[0] - elementstart[0]));
				next.Tag = type[0];
				this.children.Add(next);
				offset = nextoffset[0];
			}
		}
	}

	/// <summary>Parses the buffer and all nested children.</summary>
	public void ParseRecursive()
	{
		ObjectList pending = new ObjectList();
		pending.Add(this);
		while (pending.Size() > 0)
		{
			Asn1Writer next = (Asn1Writer)pending.Get(pending.Size() - 1);
			pending.RemoveAt(pending.Size() - 1);
			next.ParseConstructed();
			for (int count = next.GetChildCount() - 1; count >= 0; count--)
			{
				pending.Add(next.GetChild(count));
			}
		}
	}

	public int GetChildCount()
	{
		if (this.children != null)
		{
			return this.children.Size();
		}
		return 0;
	}

	/// <summary>Get a parsed child element.</summary>
	public Asn1Writer GetChild(int index)
	{
		return (Asn1Writer)this.children.Get(index);
	}

	/// <summary>Finds a parsed child with the given tag.</summary>
	/// <param name="type">tag of the desired element.
	/// 	</param>
	/// <returns> The child with the tag, or null.
	/// 	</returns>
	public Asn1Writer FindChildByTag(int type)
	{
		for (int count = 0; count < GetChildCount(); count++)
		{
			//if the tag type ids are equal
			if (GetChild(count).GetTagByte() == type)
			{
				return GetChild(count);
			}
		}
		return null;
	}

	/// <returns> true if a complete TLV starts at the offset and ends before the end.
	/// 	</returns>
	private bool TryLocateElement(int offset, int end, int[] type, int[] valueOffset, int[] valueEnd, int[] elementStartOffset, int[] nextOffset)
	{
		elementStartOffset[0] = offset;
		if (!ReadElementHeader(offset, end, out int tag, out int storage, out int len, out bool indefinite))
		{
			return false;
		}
		type[0] = tag;
		valueOffset[0] = storage;
		// A bare 00 00 pair is reported as an element of its own with an empty value.
		if (tag == 0 && !indefinite && len == 0 && storage == offset + 2)
		{
			//individual end_of_content
			valueEnd[0] = storage;
			nextOffset[0] = storage;
			return true;
		}
		if (indefinite)
		{
			if ((tag & 32) == 32)
			{
				// Counts nested indefinite constructed elements, so an inner end-of-contents pair
				// does not close the outer one.
				int depth = 1;
				int xstorage = storage;
				while (xstorage < end)
				{
					if (!ReadElementHeader(xstorage, end, out int xtag, out int xvalue, out int xlen, out bool xindefinite))
					{
						return false;
					}
					if (xtag == 0 && !xindefinite && xlen == 0 && xvalue == xstorage + 2)
					{
						depth--;
						if (depth == 0)
						{
							valueEnd[0] = xstorage;
							nextOffset[0] = xvalue;
							return true;
						}
						xstorage = xvalue;
					}
					else if (xindefinite)
					{
						if ((xtag & 32) == 32)
						{
							depth++;
							xstorage = xvalue;
						}
						else
						{
							// A primitive indefinite element has no nested headers, so its end is
							// found by scanning for 00 00.
							int xeoc = FindEndOfContents(xvalue, end);
							if (xeoc < 0)
							{
								return false;
							}
							xstorage = xeoc + 2;
						}
					}
					else
					{
						if (xlen > end - xvalue)
						{
							return false;
						}
						xstorage = xvalue + xlen;
					}
				}
				// Running out of input before depth returns to zero means the element is
				// incomplete.
				return false;
			}
			int eoc = FindEndOfContents(storage, end);
			if (eoc >= 0)
			{
				valueEnd[0] = eoc;
				nextOffset[0] = eoc + 2;
				return true;
			}
			return false;
		}
		if (len <= end - storage)
		{
			valueEnd[0] = storage + len;
			nextOffset[0] = storage + len;
			return true;
		}
		return false;
	}

	/// <returns> true if the tag and length octets starting at the offset lie before the end.
	/// 	</returns>
	private bool ReadElementHeader(int offset, int end, out int tag, out int valueOffset, out int length, out bool indefinite)
	{
		int storage = offset;
		tag = 0;
		valueOffset = offset;
		length = 0;
		indefinite = false;
		// At least the tag and first length octet must lie before the end. The end may not exceed
		// the buffer.
		if (storage < 0 || storage >= end - 1 || end > Buffer.Length)
		{
			return false;
		}
		tag = Buffer[storage++] & MaxByteValue;
		int first = Buffer[storage++] & MaxByteValue;
		if ((first & 128) > 0)
		{
			// Unlike ReadLength, the tag is not checked here for the high tag number form.
			first = (byte)(first & -129);
			if (first > 4)
			{
				//4 bytes is the maximum for length
				throw new CodedException(ErrorDecoding, "Error decoding.");
			}
			if (first == 0)
			{
				indefinite = true;
			}
			else
			{
				// Returns false for length octets cut off by the end, rather than reading past it.
				if (first > end - storage)
				{
					return false;
				}
				for (int i = 0; i < first; i++)
				{
					length = (length << 8) | (Buffer[storage++] & MaxByteValue);
				}
			}
		}
		else
		{
			length = first;
		}
		if (length < 0)
		{
			throw new CodedException(ErrorDecoding, "Error decoding.");
		}
		valueOffset = storage;
		return true;
	}

	/// <returns> index of the first end-of-contents octet pair before the end, or -1.
	/// 	</returns>
	private int FindEndOfContents(int start, int end)
	{
		for (int xstorage = start; xstorage < end - 1; xstorage++)
		{
			byte b1 = Buffer[xstorage];
			byte b2 = Buffer[xstorage + 1];
			if (((b1 & -33) == 0) && ((b2 & -33) == 0))
			{
				return xstorage;
			}
		}
		return -1;
	}

	/// <summary>Writes a tag with indefinite length and remembers its position.</summary>
	/// <exception cref="CodedException">
	/// 	<para>when the output buffer can not be appended with this tlv.
	/// 	</para>
	/// 	</exception>
	public void WriteIndefiniteHeader(int type)
	{
		PushPosition((int)output.GetWrittenLength());
		try
		{
			output.WriteBytes(new byte[] { (byte)type, unchecked((byte)(-128)) });
		}
		catch (System.Exception e)
		{
			throw new CodedException(e);
		}
	}

	public void EndSequence()
	{
		EndConstructed(false);
	}

	public void EndConstructed(bool indefinite)
	{
		int ind = PopPosition();
		if (indefinite)
		{
			try
			{
				output.WriteBytes(new byte[2]);
			}
			catch (System.Exception e)
			{
				throw new CodedException(e);
			}
		}
		else
		{
			//tag and length octet
			int rx = ind + 2;
			int length = (int)output.GetWrittenLength() - rx;
			byte[] prev = output.ToArray();
			if (length < 128)
			{
				prev[ind + 1] = (byte)length;
			}
			else
			{
				// Big-endian length octets, right-aligned in four bytes. Example: 300 fills the
				// last two as 01 2C with count 2, so the header octet becomes 0x82.
				byte[] add = new byte[4];
				int count = 0;
				int fullen = length;
				while (fullen > 0)
				{
					add[3 - count] = (byte)(fullen & MaxByteValue);
					fullen >>= 8;
					count++;
				}
				//long form length
				prev[ind + 1] = (byte)(count | unchecked((int)(0x80)));
				//copy that to a new array
				byte[] newbuff = new byte[prev.Length + count];
				ArrayUtil.Copy(prev, 0, newbuff, 0, ind + 2);
				ArrayUtil.Copy(add, 4 - count, newbuff, ind + 2, count);
				// Inserts the extra length octets, moving everything after the header right by
				// count.
				ArrayUtil.Copy(prev, ind + 2, newbuff, ind + 2 + count, prev.Length - ind - 2);
				prev = newbuff;
			}
			// The output is cleared and rewritten with the patched copy, because the length may
			// need more octets than the placeholder.
			output.Reset();
			try
			{
				output.WriteBytes(prev);
			}
			catch (System.Exception e)
			{
				throw new CodedException(e);
			}
		}
	}

	public void BeginIndefiniteSequence()
	{
		WriteIndefiniteHeader(unchecked((int)(0x30)));
	}

	public void EndSet()
	{
		EndSetChecked(false);
	}

	public void EndSetChecked(bool indefinite)
	{
		EndConstructed(indefinite);
	}

	public void BeginIndefiniteOctetString()
	{
		WriteIndefiniteHeader(unchecked((int)(0x24)));
	}

	public void EndOctetString()
	{
		EndOctetStringChecked(false);
	}

	public void EndOctetStringChecked(bool indefinite)
	{
		EndConstructed(indefinite);
	}

	public void BeginIndefiniteSet()
	{
		WriteIndefiniteHeader(unchecked((int)(0x31)));
	}

	public void EndExplicit()
	{
		EndExplicitChecked(false);
	}

	public void EndExplicitChecked(bool indefinite)
	{
		EndConstructed(indefinite);
	}

	private void PushPosition(int value)
	{
		this.openPositions.Add(value);
	}

	/// <summary>
	/// Throws when an End call has no matching begin.
	/// </summary>
	private int PopPosition()
	{
		if (this.openPositions.Size() <= 0)
		{
			throw new CodedException(445, "Asn encoding error.");
		}
		int value = (int)this.openPositions.GetLast();
		this.openPositions.RemoveAt(this.openPositions.Size() - 1);
		return (value);
	}

	// Further names the callers use for the methods above.

	internal void MarkConstructed(int tag)
	{
		SetExplicitTag(tag);
	}

	/// <summary>Wraps the output in a SEQUENCE when it is taken.</summary>
	internal void Complete()
	{
		BeginSequence();
	}

	internal byte[] ToByteArray()
	{
		return GetEncodedBytes();
	}

	internal byte[] AsBytes()
	{
		return GetEncodedBytes();
	}

	internal void Append(Asn1Writer element)
	{
		WriteElement(element);
	}

	internal void AppendString(byte[] data, int tag)
	{
		WriteTaggedBytes(data, tag);
	}

	internal void BuildOID(string oid, int tag)
	{
		WriteObjectIdWithTag(oid, tag);
	}
}
