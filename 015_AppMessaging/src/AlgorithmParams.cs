namespace App.Messaging
{
	/// <summary>
	/// An ASN.1 element written through Asn1Writer. Decoding is Asn1Element's (resumable over a
	/// growing buffer); the names below are the ones the element classes built on it call. Write is
	/// the one encoding method to override, Encode calls it.
	/// </summary>
	internal class AlgorithmParams : Asn1Element
	{
		internal int Tag
		{
			get { return ExpectedTag; }
			set { ExpectedTag = value; }
		}

		internal byte[] RawContent
		{
			get { return Content; }
			set { Content = value; }
		}

		internal bool IsDecoded
		{
			get { return IsComplete; }
			set { IsComplete = value; }
		}

		internal bool Decoded
		{
			get { return IsComplete; }
			set { IsComplete = value; }
		}

		internal bool IsValid
		{
			get { return IsComplete; }
		}

		internal bool HeaderRead
		{
			get { return HeaderParsed; }
			set { HeaderParsed = value; }
		}

		public void SetTag(int tag)
		{
			ExpectedTag = tag;
		}

		/// <summary>With false any tag is accepted; CompleteDecode then keeps the tag read.</summary>
		public void SetCheckTag(bool value)
		{
			IncludeHeader = value;
		}

		/// <summary>Decodes a whole element from the bytes; throws when they end too soon.</summary>
		public void DecodeFrom(byte[] data)
		{
			ReadRequired(data);
		}

		/// <summary>The octet at the offset, or -1 past the end of the data.</summary>
		protected internal int PeekByte(byte[] data, int offset)
		{
			if (offset < data.Length)
			{
				return ReadByteAt(data, offset);
			}
			return -1;
		}

		protected internal int PeekTag(byte[] data, int offset)
		{
			return PeekByte(data, offset);
		}

		/// <summary>Ends the element: skips the end-of-contents pair of an indefinite length.</summary>
		protected internal int FinishDecode(byte[] data, int offset)
		{
			return SkipEndOfContents(data, offset);
		}

		protected internal int CompleteDecode(byte[] data, int offset)
		{
			return SkipEndOfContents(data, offset);
		}

		protected internal int SkipToEnd(byte[] data, int offset)
		{
			return SkipEndOfContents(data, offset);
		}

		/// <summary>Keeps the tag actually read, so an element read without tag check is written back the same.</summary>
		public void CompleteDecode()
		{
			AdoptActualTag();
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			return DecodeBody(data, offset);
		}

		protected internal virtual int DecodeBody(byte[] data, int offset)
		{
			return DecodeContents(data, offset);
		}

		/// <summary>By default the content is taken whole as raw octets.</summary>
		protected internal virtual int DecodeContents(byte[] data, int offset)
		{
			return base.DecodeContent(data, offset);
		}

		protected internal override void PostDecode()
		{
			Read();
		}

		/// <summary>Reads the value out of the raw content once the element is decoded.</summary>
		protected internal virtual void Read()
		{
		}

		/// <summary>Writes the raw content under the tag.</summary>
		public virtual void Write(Asn1Writer output)
		{
			output.WriteTaggedBytes(Content, ExpectedTag);
		}

		public void Encode(Asn1Writer output)
		{
			Write(output);
		}
	}

	/// <summary>An INTEGER kept as its content octets (big numbers: moduli, exponents, serials).</summary>
	internal class Asn1Primitive : AlgorithmParams
	{
		public Asn1Primitive()
		{
			Tag = 2;
		}
	}

	/// <summary>An INTEGER that fits an int.</summary>
	internal class Asn1Integer : AlgorithmParams
	{
		internal int Value;

		public Asn1Integer()
		{
			Tag = 2;
		}

		public override void Write(Asn1Writer output)
		{
			output.WriteMinimalInt(Value, Tag);
		}

		/// <summary>Content longer than 4 octets throws; the value is sign-extended from the first octet.</summary>
		protected internal override void Read()
		{
			if (ContentLength > 4)
			{
				throw new CodedException(446, "Error decoding.");
			}
			Value = (Content[0] & 0x80) != 0 ? -1 : 0;
			for (int i = 0; i < ContentLength; i++)
			{
				Value = (Value << 8) | (Content[i] & 0xff);
			}
		}
	}

	/// <summary>An optional field kept as raw content under its tag.</summary>
	internal class Asn1OptionalField : AlgorithmParams
	{
	}

	/// <summary>The content of an id-cct-PKIResponse, kept as the raw SEQUENCE.</summary>
	internal sealed class Asn1AuthenticatedContent : AlgorithmParams
	{
		public Asn1AuthenticatedContent()
		{
			Tag = 48;
		}
	}

	/// <summary>A CHOICE: the subclass picks the alternative from the tag it meets.</summary>
	internal abstract class Asn1ChoiceBase : AlgorithmParams
	{
	}

	/// <summary>Receives content octets as they are decoded, instead of keeping them.</summary>
	internal interface IDecryptSink
	{
		void Write(byte[] data, int offset, int count);
	}
}
