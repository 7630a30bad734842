using System;
using System.Text;

namespace DataAccess
{
	/// <summary>
	/// DER reader and writer over one byte store. A reader walks the elements of its bytes, either
	/// in order or by index among the children of the element entered last; a writer appends
	/// encoded elements and can wrap everything written so far under one tag.
	/// </summary>
	internal sealed class ByteBuffer4
	{
		private byte[] data = new byte[64];
		private int limit;
		private int position;
		private int start;
		private int elementStart;
		private int elementIndex;
		private int currentTag;
		private int contentLength;
		private bool isIndefinite;
		private int encodingTag;
		private bool definite = true;
		private int prefixLength;

		/// <summary>
		/// Length of the identifier and length octets of the header read last.
		/// </summary>
		internal int HeaderLength;

		public ByteBuffer4()
		{
		}

		public ByteBuffer4(byte[] bytes) : this(bytes, 0)
		{
		}

		private ByteBuffer4(byte[] bytes, int tag)
		{
			data = bytes ?? new byte[0];
			limit = data.Length;
			currentTag = tag;
		}

		static ByteBuffer4()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		#region reading

		/// <summary>
		/// The content bytes of this buffer.
		/// </summary>
		internal byte[] Content
		{
			get { return Slice(start, limit - start); }
		}

		public int GetTag()
		{
			return currentTag;
		}

		public int GetContentLength()
		{
			return contentLength;
		}

		public int GetLength()
		{
			return limit - start;
		}

		public int PeekTag()
		{
			return PeekByte();
		}

		/// <summary>
		/// Reads the header of the next element and keeps its tag and lengths; the position is left
		/// at its content.
		/// </summary>
		public void ReadElementHeader()
		{
			int headerStart = position;
			currentTag = ReadByte();
			if ((currentTag & 31) == 31)
			{
				throw new AppException(446, MelmeTro.Formatters.toitalic.DecodeString(991511690, 'ü', 2));
			}
			int length = ReadByte();
			isIndefinite = length == 128;
			contentLength = 0;
			if (isIndefinite)
			{
			}
			else if ((length & 128) != 0)
			{
				int octets = length & 127;
				if (octets > 4)
				{
					throw new AppException(446, MelmeTro.Formatters.toitalic.DecodeString(991511690, 'ü', 2));
				}
				for (int i = 0; i < octets; i++)
				{
					contentLength = contentLength << 8 | ReadByte();
				}
				if (contentLength < 0)
				{
					throw new AppException(446, MelmeTro.Formatters.toitalic.DecodeString(991511690, 'ü', 2));
				}
			}
			else
			{
				contentLength = length;
			}
			HeaderLength = position - headerStart;
		}

		/// <summary>
		/// Enters the next element: its header is read and from then on the buffer covers only its
		/// content, so reads and child indexes start inside it.
		/// </summary>
		public void ReadHeader()
		{
			ReadElementHeader();
			if (!isIndefinite && position + contentLength < limit)
			{
				limit = position + contentLength;
			}
			start = elementStart = position;
			elementIndex = 0;
		}

		/// <summary>
		/// Reads the next element and returns its content; an indefinite-length element gives the
		/// joined contents of the elements inside it.
		/// </summary>
		public byte[] ReadBytes()
		{
			ReadElementHeader();
			if (!isIndefinite)
			{
				if (position + contentLength > limit)
				{
					throw new AppException(447, ReturnValueCommand.DecodeTableEntry(1079443075, 9, 7, 9L));
				}
				byte[] content = Slice(position, contentLength);
				position += contentLength;
				return content;
			}
			int tag = currentTag;
			ByteBuffer6 collected = new ByteBuffer6();
			while (!(PeekByte() == 0 && position + 1 < limit && data[position + 1] == 0))
			{
				collected.AppendBytes(ReadBytes());
			}
			position += 2;
			currentTag = tag;
			return collected.GetBytes();
		}

		public void SkipElement()
		{
			ReadBytes();
		}

		public void ReadNull()
		{
			ReadBytes();
			if (contentLength != 0)
			{
				throw new AppException(446, MelmeTro.Formatters.toitalic.DecodeString(991511690, 'ü', 2));
			}
		}

		/// <summary>
		/// Reads the next element as a bit string and returns its bits without the unused-bits
		/// octet.
		/// </summary>
		public byte[] ReadOctets()
		{
			byte[] content = ReadBytes();
			if (content.Length == 0 || content[0] > 7)
			{
				throw new AppException(446, MelmeTro.Formatters.toitalic.DecodeString(991511690, 'ü', 2));
			}
			return Slice(content, 1, content.Length - 1);
		}

		public ByteBuffer4 ReadSequence()
		{
			byte[] content = ReadBytes();
			return new ByteBuffer4(content, currentTag);
		}

		/// <summary>
		/// Reads the next element as a two's complement integer of at most 32 bits.
		/// </summary>
		public int ReadInteger()
		{
			byte[] content = ReadBytes();
			int index = 0;
			while (content.Length - index > 4)
			{
				if (content[index++] != 0)
				{
					throw new AppException(446, MelmeTro.Formatters.toitalic.DecodeString(991511690, 'ü', 2));
				}
			}
			int value = index < content.Length && (content[index] & 128) != 0 ? -1 : 0;
			for (; index < content.Length; index++)
			{
				value = value << 8 | content[index];
			}
			return value;
		}

		/// <summary>
		/// Reads the next element as text: an object identifier in dotted form, anything else as
		/// UTF-8.
		/// </summary>
		public string ReadString()
		{
			byte[] content = ReadBytes();
			return currentTag == 6 ? FormatObjectId(content) : Encoding.UTF8.GetString(content);
		}

		public string GetText()
		{
			byte[] content = Content;
			return currentTag == 6 ? FormatObjectId(content) : Encoding.UTF8.GetString(content);
		}

		public string GetText(int index)
		{
			return GetChild(index).GetText();
		}

		public bool IsAtEnd()
		{
			return !HasNext();
		}

		/// <summary>
		/// True while another element follows the position.
		/// </summary>
		public bool HasNext()
		{
			return position < limit && !(data[position] == 0 && position + 1 < limit && data[position + 1] == 0);
		}

		/// <summary>
		/// The element at index among the children, counted from the start of the element entered
		/// last; past the last child it throws.
		/// </summary>
		public ByteBuffer4 GetChild(int index)
		{
			if (index < elementIndex)
			{
				elementIndex = 0;
				elementStart = start;
			}
			position = elementStart;
			while (elementIndex < index)
			{
				ReadBytes();
				elementIndex++;
			}
			elementStart = position;
			return ReadSequence();
		}

		public byte[] GetChildContent(int index)
		{
			return GetChild(index).Content;
		}

		public ByteBuffer4 GetLastChild()
		{
			ByteBuffer4 last = GetChild(0);
			for (int index = 1; HasNext(); index++)
			{
				last = GetChild(index);
			}
			return last;
		}

		/// <summary>
		/// True when the bytes are one or more complete elements, nested contents included.
		/// </summary>
		public static bool IsWellFormed(byte[] bytes)
		{
			try
			{
				ByteBuffer4 reader = new ByteBuffer4(bytes);
				while (reader.position < reader.limit)
				{
					int elementAt = reader.position;
					reader.ReadElementHeader();
					bool constructed = (reader.currentTag & 32) == 32;
					if (reader.isIndefinite && !constructed)
					{
						return false;
					}
					reader.position = elementAt;
					byte[] content = reader.ReadBytes();
					if (constructed && !reader.isIndefinite && content.Length > 0 && !IsWellFormed(content))
					{
						return false;
					}
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		#endregion

		#region writing

		public void StartSequence()
		{
			encodingTag = 48;
		}

		/// <summary>
		/// With false, later wraps write an indefinite-length header and leave the content open
		/// for bytes that follow.
		/// </summary>
		public void SetFinal(bool value)
		{
			definite = value;
		}

		/// <summary>
		/// The bytes written, under the tag set by StartSequence when there is one.
		/// </summary>
		public byte[] ToArray()
		{
			if (encodingTag == 0)
			{
				return Slice(0, limit);
			}
			ByteBuffer4 encoded = new ByteBuffer4();
			encoded.WriteHeader(encodingTag, limit);
			encoded.Append(data, 0, limit);
			return encoded.Slice(0, encoded.limit);
		}

		/// <summary>
		/// The encoding and the offset where the content of an open indefinite-length element
		/// continues; without one the offset is the end.
		/// </summary>
		public DatabaseHelper GetResult()
		{
			DatabaseHelper result = new DatabaseHelper();
			result.Buffer = ToArray();
			result.Position = prefixLength > 0 ? prefixLength + (result.Buffer.Length - limit) : result.Buffer.Length;
			return result;
		}

		public void Append(byte[] bytes)
		{
			if (bytes != null)
			{
				Append(bytes, 0, bytes.Length);
			}
		}

		public void Append(ByteBuffer4 other)
		{
			Append(other.ToArray());
		}

		/// <summary>
		/// Puts everything written so far under one header with the given tag.
		/// </summary>
		public void WrapAs(int tag)
		{
			byte[] content = Slice(0, limit);
			limit = 0;
			if (definite)
			{
				WriteHeader(tag, content.Length);
			}
			else
			{
				Append(new byte[] { (byte)tag, 128 });
				prefixLength = limit + content.Length;
			}
			Append(content);
		}

		public void WrapSequence()
		{
			WrapAs(48);
		}

		public void WriteTagged(byte[] bytes, int tag)
		{
			if (bytes == null)
			{
				throw new AppException(445, MelmeTro.Formatters.toitalic.DecodeString(991511690, 'ü', 2));
			}
			WriteHeader(tag, bytes.Length);
			Append(bytes);
		}

		public void WriteOctetString(byte[] bytes)
		{
			WriteTagged(bytes, 4);
		}

		/// <summary>
		/// The bytes already start with the unused-bits octet.
		/// </summary>
		public void WriteBitString(byte[] bytes, int tag)
		{
			if (bytes == null || bytes.Length == 0 || bytes[0] > 7)
			{
				throw new AppException(445, MelmeTro.Formatters.toitalic.DecodeString(991511690, 'ü', 2));
			}
			WriteTagged(bytes, tag);
		}

		/// <summary>
		/// Whole bytes: a zero unused-bits octet goes in front.
		/// </summary>
		public void WriteTaggedBitString(byte[] bytes, int tag)
		{
			byte[] content = new byte[bytes.Length + 1];
			Array.Copy(bytes, 0, content, 1, bytes.Length);
			WriteTagged(content, tag);
		}

		public void WriteInteger(int value)
		{
			WriteInteger(value, 2);
		}

		/// <summary>
		/// Two's complement in the fewest octets.
		/// </summary>
		public void WriteInteger(int value, int tag)
		{
			int length = 4;
			while (length > 1 && ((value >> 23 & 511) == 0 || (value >> 23 & 511) == 511))
			{
				length--;
				value <<= 8;
			}
			byte[] content = new byte[length];
			for (int i = 0; i < length; i++)
			{
				content[i] = (byte)(value >> 24);
				value <<= 8;
			}
			WriteTagged(content, tag);
		}

		/// <summary>
		/// An unsigned big-endian magnitude as a positive integer: leading zeros go, and a zero
		/// octet is put in front when the top bit is set.
		/// </summary>
		public void WriteElement(byte[] magnitude, int tag)
		{
			int first = 0;
			while (first < magnitude.Length - 1 && magnitude[first] == 0)
			{
				first++;
			}
			byte[] trimmed = Slice(magnitude, first, magnitude.Length - first);
			WriteIntegerBytes(trimmed, tag);
		}

		public void WriteBigInteger(byte[] magnitude)
		{
			WriteElement(magnitude, 2);
		}

		public void WriteIntegerBytes(byte[] bytes, int tag)
		{
			if (bytes == null)
			{
				throw new AppException(445, MelmeTro.Formatters.toitalic.DecodeString(991511690, 'ü', 2));
			}
			if (bytes.Length > 0 && (bytes[0] & 128) != 0)
			{
				byte[] padded = new byte[bytes.Length + 1];
				Array.Copy(bytes, 0, padded, 1, bytes.Length);
				bytes = padded;
			}
			WriteTagged(bytes, tag);
		}

		public void WriteBoolean(bool value, int tag)
		{
			WriteTagged(new byte[] { value ? (byte)255 : (byte)0 }, tag);
		}

		public void WriteBoolean(bool value)
		{
			WriteBoolean(value, 1);
		}

		public void WriteNull()
		{
			WriteNull(5);
		}

		public void WriteNull(int tag)
		{
			WriteHeader(tag, 0);
		}

		public void WriteObjectIdentifier(string text)
		{
			WriteIdentifier(text, 6);
		}

		/// <summary>
		/// An object identifier in dotted form, written under the given tag.
		/// </summary>
		public void WriteIdentifier(string text, int tag)
		{
			string[] parts = text.Split('.');
			ByteBuffer4 content = new ByteBuffer4();
			long first = parts.Length > 1 ? long.Parse(parts[0]) * 40 + long.Parse(parts[1]) : long.Parse(parts[0]);
			content.AppendBase128(first);
			for (int i = 2; i < parts.Length; i++)
			{
				content.AppendBase128(long.Parse(parts[i]));
			}
			WriteTagged(content.ToArray(), tag);
		}

		#endregion

		#region names of the record writers (BufferReader and its kinds)

		/// <summary>
		/// Like StartSequence, with any tag: the bytes written, before or after, go under it.
		/// </summary>
		public void SetTag(int tag)
		{
			encodingTag = tag;
		}
		#endregion


		#region helpers

		private void AppendBase128(long value)
		{
			int groups = 1;
			while (value >> 7 * groups != 0)
			{
				groups++;
			}
			for (int i = groups - 1; i >= 0; i--)
			{
				int octet = (int)(value >> 7 * i & 127);
				Append(new byte[] { (byte)(i > 0 ? octet | 128 : octet) });
			}
		}

		private static string FormatObjectId(byte[] content)
		{
			StringBuilder text = new StringBuilder();
			long value = 0;
			bool first = true;
			foreach (byte octet in content)
			{
				value = value << 7 | (long)(octet & 127);
				if ((octet & 128) != 0)
				{
					continue;
				}
				if (first)
				{
					long top = value < 80 ? value / 40 : 2;
					text.Append(top).Append('.').Append(value - top * 40);
					first = false;
				}
				else
				{
					text.Append('.').Append(value);
				}
				value = 0;
			}
			return text.ToString();
		}

		private void WriteHeader(int tag, int length)
		{
			Append(new byte[] { (byte)tag });
			if (length < 128)
			{
				Append(new byte[] { (byte)length });
				return;
			}
			int octets = 0;
			for (int i = 0; i < 4; i++)
			{
				if (length >> 8 * i != 0)
				{
					octets = i + 1;
				}
			}
			byte[] header = new byte[octets + 1];
			header[0] = (byte)(octets | 128);
			for (int i = 0; i < octets; i++)
			{
				header[octets - i] = (byte)(length >> 8 * i);
			}
			Append(header);
		}

		private void Append(byte[] bytes, int offset, int count)
		{
			if (limit + count > data.Length)
			{
				byte[] grown = new byte[Math.Max(data.Length * 2, limit + count)];
				Array.Copy(data, 0, grown, 0, limit);
				data = grown;
			}
			Array.Copy(bytes, offset, data, limit, count);
			limit += count;
		}

		private int PeekByte()
		{
			if (position >= limit)
			{
				throw new AppException(447, ReturnValueCommand.DecodeTableEntry(1079443075, 9, 7, 9L));
			}
			return data[position];
		}

		private int ReadByte()
		{
			int value = PeekByte();
			position++;
			return value;
		}

		private byte[] Slice(int offset, int count)
		{
			return Slice(data, offset, count);
		}

		private static byte[] Slice(byte[] bytes, int offset, int count)
		{
			byte[] result = new byte[count];
			Array.Copy(bytes, offset, result, 0, count);
			return result;
		}

		#endregion
	}
}
