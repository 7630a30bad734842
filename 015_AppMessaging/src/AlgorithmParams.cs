namespace App.Messaging
{
	/// <summary>
	/// A BER/DER element that decodes as its bytes arrive: the base of the PKCS and X.509 element
	/// classes, the twin of Asn1Element over Asn1Writer. Its callers use two sets of names for the
	/// same members: tagNumber or Tag (the expected tag), binPayLoadArray (the content), tagPos or
	/// HeaderLength, lengthPos or Length, currentTag (the tag read), encodingCompleted or Decoded;
	/// UpdateContent or Decode decodes, DecodeBody or DecodeContents decodes the content (a
	/// subclass overrides either), Read runs after a complete decode, FillContent tells whether the
	/// header is checked against the tag, ConfigureEncoding takes the tag read as the tag, and
	/// CompleteDecode ends the content (and an indefinite length). An optional element is present
	/// unless SetPresent(false).
	/// </summary>
	internal class AlgorithmParams
	{
		internal int tagNumber = 5;

		internal int tagPos;

		internal byte[] binPayLoadArray = new byte[0];

		internal int currentTag;

		internal int lengthPos;

		internal bool isIndefiniteLength;

		internal bool headerParsed;

		internal bool encodingCompleted;

		internal bool checkHeader = true;

		internal bool present = true;

		public int Tag
		{
			get { return tagNumber; }
			set { tagNumber = value; }
		}

		public bool Decoded
		{
			get { return encodingCompleted; }
			set { encodingCompleted = value; }
		}

		public bool IsDecoded
		{
			get { return encodingCompleted; }
			set { encodingCompleted = value; }
		}

		public int HeaderLength
		{
			get { return tagPos; }
			set { tagPos = value; }
		}

		public int Length
		{
			get { return lengthPos; }
			set { lengthPos = value; }
		}

		public int ContentLength
		{
			get { return lengthPos; }
			set { lengthPos = value; }
		}

		public byte[] Content
		{
			get { return binPayLoadArray; }
			set { binPayLoadArray = value; }
		}

		public byte[] RawContent
		{
			get { return binPayLoadArray; }
			set { binPayLoadArray = value; }
		}

		public bool HeaderRead
		{
			get { return headerParsed; }
			set { headerParsed = value; }
		}

		public bool IsIndefinite
		{
			get { return isIndefiniteLength; }
			set { isIndefiniteLength = value; }
		}

		public int ActualTag
		{
			get { return currentTag; }
			set { currentTag = value; }
		}

		public void SetTag(int tag)
		{
			tagNumber = tag;
		}

		public void SetPresent(bool value)
		{
			present = value;
		}

		public bool IsPresent()
		{
			return present;
		}

		public bool HasValue
		{
			get { return present; }
		}

		public void FillContent(bool value)
		{
			checkHeader = value;
		}

		public void SetCheckTag(bool value)
		{
			checkHeader = value;
		}

		private bool writing;

		/// <summary>
		/// Writes the element; a subclass overrides Write or Encode, and either name reaches the
		/// override. Without one the content is written under the tag.
		/// </summary>
		public virtual void Write(Asn1Writer output)
		{
			if (writing)
			{
				output.WriteTaggedBytes(binPayLoadArray, tagNumber);
				return;
			}
			writing = true;
			try
			{
				Encode(output);
			}
			finally
			{
				writing = false;
			}
		}

		public virtual void Encode(Asn1Writer output)
		{
			if (writing)
			{
				output.WriteTaggedBytes(binPayLoadArray, tagNumber);
				return;
			}
			writing = true;
			try
			{
				Write(output);
			}
			finally
			{
				writing = false;
			}
		}

		public int UpdateContent(byte[] data, int offset)
		{
			return Decode(data, offset);
		}

		/// <summary>
		/// Decodes the whole element from data; throws when the data ends first.
		/// </summary>
		public void DecodeFrom(byte[] data)
		{
			Decode(data, 0);
			if (!encodingCompleted)
			{
				throw new CodedException(447, "No more data.");
			}
		}

		/// <summary>
		/// Decodes from offset and returns the offset after what was used; Decoded tells whether the
		/// element is complete or waits for more data. UpdateContent is the same.
		/// </summary>
		public virtual int Decode(byte[] data, int offset)
		{
			if (encodingCompleted)
			{
				return offset;
			}
			if (!headerParsed)
			{
				offset = ReadHeader(data, offset);
				if (!headerParsed)
				{
					return offset;
				}
				if (!isIndefiniteLength && lengthPos == 0)
				{
					encodingCompleted = true;
					Read();
					return offset;
				}
				if (checkHeader)
				{
					CheckTag();
				}
			}
			offset = DecodeBody(data, offset);
			if (encodingCompleted)
			{
				Read();
			}
			return offset;
		}

		protected internal virtual int DecodeBody(byte[] data, int offset)
		{
			return DecodeContents(data, offset);
		}

		/// <summary>
		/// A primitive element takes its whole content once it has arrived.
		/// </summary>
		protected internal virtual int DecodeContents(byte[] data, int offset)
		{
			if (isIndefiniteLength)
			{
				throw new CodedException(702, "Not implemented.");
			}
			if (lengthPos > data.Length - offset)
			{
				return offset;
			}
			binPayLoadArray = new byte[lengthPos];
			System.Array.Copy(data, offset, binPayLoadArray, 0, lengthPos);
			offset += lengthPos;
			return CompleteDecode(data, offset);
		}

		protected internal virtual void Read()
		{
		}

		/// <summary>
		/// Reads the tag and length. With too few bytes it returns without a header (a cut-off
		/// long-form length moves the offset back to the tag).
		/// </summary>
		public int ReadHeader(byte[] data, int offset)
		{
			if (data.Length - offset < 2)
			{
				return offset;
			}
			currentTag = ByteAt(data, offset++);
			int headerLength = 1;
			if ((currentTag & 0x1F) == 0x1F)
			{
				throw new CodedException(305, "Unsupported version.");
			}
			int lengthByte = ByteAt(data, offset++);
			headerLength++;
			encodingCompleted = (currentTag & ~32) == 0 && (lengthByte & ~32) == 0;
			if (encodingCompleted)
			{
				return offset;
			}
			if ((lengthByte & 0x80) != 0)
			{
				lengthByte &= 0x7F;
				isIndefiniteLength = lengthByte == 0;
				if (isIndefiniteLength)
				{
					headerParsed = true;
					tagPos = headerLength;
					return offset;
				}
				if (lengthByte > 4)
				{
					throw new CodedException(446, "Error decoding.");
				}
				if (offset + lengthByte > data.Length)
				{
					return offset - 2;
				}
				lengthPos = 0;
				for (int index = 0; index < lengthByte; index++)
				{
					lengthPos = (lengthPos << 8) | ByteAt(data, offset++);
					headerLength++;
				}
				if (lengthPos < 0)
				{
					throw new CodedException(446, "Error decoding.");
				}
			}
			else
			{
				lengthPos = lengthByte;
			}
			headerParsed = true;
			tagPos = headerLength;
			return offset;
		}

		protected internal int ByteAt(byte[] data, int offset)
		{
			return data[offset] & 0xFF;
		}

		/// <summary>
		/// The tag byte at offset, without using it up.
		/// </summary>
		protected internal int PeekTag(byte[] data, int offset)
		{
			return ByteAt(data, offset);
		}

		protected internal int PeekByte(byte[] data, int offset)
		{
			return ByteAt(data, offset);
		}

		protected internal void CheckTag()
		{
			// The constructed bit is ignored, so either form of a type matches.
			if ((currentTag & ~32) != (tagNumber & ~32))
			{
				throw new CodedException(222, "ASN type mismatch. Expected: " + tagNumber + " Found: " + currentTag);
			}
		}

		public void ConfigureEncoding()
		{
			tagNumber = currentTag;
		}

		/// <summary>
		/// Takes the tag read as the tag, so the element is written back as it came.
		/// </summary>
		public void CompleteDecode()
		{
			tagNumber = currentTag;
		}

		/// <summary>
		/// Completes the element; an indefinite length must be followed by 00 00, and with fewer than
		/// two bytes left it waits for more data.
		/// </summary>
		protected internal int FinishDecode(byte[] data, int offset)
		{
			return CompleteDecode(data, offset);
		}

		protected internal int CompleteDecode(byte[] data, int offset)
		{
			if (isIndefiniteLength)
			{
				if (offset + 1 >= data.Length)
				{
					return offset;
				}
				if (ByteAt(data, offset) == 0 && ByteAt(data, offset + 1) == 0)
				{
					offset += 2;
				}
				else
				{
					throw new CodedException(446, "Error decoding.");
				}
			}
			encodingCompleted = true;
			return offset;
		}

		public byte[] GetEncodedBytes()
		{
			Asn1Writer writer = new Asn1Writer();
			Write(writer);
			return writer.GetEncodedBytes();
		}
	}
}
