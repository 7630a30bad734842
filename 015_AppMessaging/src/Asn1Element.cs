/*
 * Base element for decoding and encoding ASN.1 tag-length-value data. Decode can be called again
 * as more bytes arrive: it parses the header into ActualTag, ContentLength and IsIndefinite, then
 * hands the rest to DecodeContent and returns the offset reached, while HeaderParsed and
 * IsComplete record progress between calls. Once decoding completes, PostDecode lets subclasses
 * turn Content into typed values; Encode writes Content under ExpectedTag through an Asn1Buffer.
 */
using System.Resources;

namespace App.Messaging
{
	/// <exclude/>
	
	internal class Asn1Element
	{
		public const int ErrorTypeMismatch = 222;
		
		internal int ExpectedTag = 5;
		
		internal int HeaderLength;
		
		internal byte[] Content = new byte[0];
		
		internal int ActualTag;
		
		internal int ContentLength;
		
		internal bool IsIndefinite;
		
		internal bool HeaderParsed, IsComplete;
		
		internal bool IncludeHeader = true;
		
		internal bool IsPrimitive = true;
		
		private bool present = true;
		
		public void SetExpectedTag(int tag)
		{
			ExpectedTag = tag;
		}
		
		public void SetIncludeHeader(bool value)
		{
			this.IncludeHeader = value;
		}
		
		public void SetPrimitive(bool value)
		{
			this.IsPrimitive = value;
		}
		
		public bool GetPrimitive()
		{
			return IsPrimitive;
		}
		
		/// <summary>
		/// Marks an optional field as present or absent; the enclosing element writes and reads
		/// only the present ones.
		/// </summary>
		public void SetPresent(bool value)
		{
			present = value;
		}
		
		public bool IsPresent()
		{
			return present;
		}
		
		public virtual void Encode(Asn1Buffer buffer)
		{
			buffer.WriteBytes(Content, ExpectedTag);
		}
		
		/// <summary>
		/// Expects the whole element in data from offset 0; if the bytes run out before it
		/// completes, it throws 447.
		/// </summary>
		public void ReadRequired(byte[] data)
		{
			Decode(data, 0);
			if(!IsComplete) {
				throw new MailException(447, "No more data.");
			}
		}
		
		// Returns the offset following the data decoded so far.
		public virtual int Decode(byte[] data, int offset)
		{
			if(IsComplete) {
				return offset;
			}
			if(!HeaderParsed) {
				offset = this.ReadHeader(data, offset);
				// The header is not yet readable, so the offset is returned unchanged and a later
				// call with more data starts over.
				if(!HeaderParsed) {
					return offset;
				}
				// An empty definite-length element finishes here, before any tag check.
				if(!IsIndefinite && ContentLength==0) {
					IsComplete = true;
					return offset;
				}
				if(IncludeHeader) {
					CheckTag();
				}
			}
			offset = this.DecodeContent(data, offset);
			if(IsComplete) {
				this.PostDecode();
			}
			return offset;
		}
		
		protected internal virtual int DecodeContent(byte[] data, int offset)
		{
			if(IsIndefinite) {
				throw new MailException(702, "Not implemented.");
			}
			else {
				// Content is copied only when all of it is present; otherwise the offset stays put
				// and the element stays incomplete.
				if(HeaderParsed && ContentLength<=data.Length-offset) {
					Content = StringUtilities.CopyRange(data, offset, ContentLength);
					offset += ContentLength;
					IsComplete = true;
				}
				else {
					return offset;
				}
			}
			offset = this.SkipEndOfContents(data, offset);
			return offset;
		}
		
		protected internal virtual void PostDecode()
		{
			// do nothing
		}
		
		public int ReadHeader(byte[] data, int offset)
		{
			if(data.Length-offset < 2) {
				return offset;
			}
			this.ActualTag = ReadByteAt(data, offset++);
			int headerLength = 1;
			
			// All five low tag bits set marks a multi-byte tag, which is rejected.
			if((this.ActualTag & 0x1F) == 0x1F) {
				throw new MailException(305, "Unsupported version.");
			}
			int lengthByte = ReadByteAt(data, offset++);
			headerLength++;
			
			// Tag and length bytes that are each 0x00 or 0x20 end the element at once, as the 00
			// 00 end-of-contents pair does.
			IsComplete = ((this.ActualTag & ~32) == 0 && (lengthByte & ~32) == 0);
			
			if(IsComplete) {
				return offset;
			}
			// In the long form, the low seven bits count the big-endian length bytes that follow:
			// 0x82 0x01 0x00 gives 256, and a count of zero means indefinite length.
			if((lengthByte & 0x80) > 0) {
				lengthByte = (byte) (lengthByte & ~(0x80));
				IsIndefinite = (lengthByte == 0);
				if(IsIndefinite) {
					HeaderParsed = true;
					return offset;
				}
				if(lengthByte>4) {
					throw new MailException(446, "Error decoding.");
				}
				this.ContentLength = 0;
				if(offset+lengthByte > data.Length) {
					// Rewinds over the tag and count bytes so the next call rereads the whole
					// header.
					return offset-2;
				}
				for(int index = 0; index<lengthByte; index++) {
					this.ContentLength = (this.ContentLength<<8) | ReadByteAt(data, offset++);
					headerLength++;
				}
				// Four length bytes with the top bit set overflow into a negative int.
				if(this.ContentLength < 0) {
					throw new MailException(446, "Error decoding.");
				}
			}
			else {
				this.ContentLength = lengthByte;
			}
			HeaderParsed = true;
			HeaderLength = headerLength;
			return offset;
		}

		protected internal int ReadByteAt(byte[] data, int offset)
		{
			return data[offset] & 0xff;
		}
		
		public byte[] GetEncodedBytes()
		{
			return EncodeToValue().Data;
		}
		
		public EncodedBlock EncodeToValue()
		{
			Asn1Buffer buffer = new Asn1Buffer();
			Encode(buffer);
			return buffer.EncodeContent();
		}
		
		protected internal void CheckTag()
		{
			// Bit 0x20, the constructed flag, is ignored, so 0x11 and 0x31 are taken as the same
			// type.
			if((this.ActualTag & ~32) != (ExpectedTag & ~32)) {
				throw new MailException(ErrorTypeMismatch, "ASN type mismatch. Expected: "+ExpectedTag+" Found: "+ActualTag);
			}
		}
		
		public void AdoptActualTag()
		{
			ExpectedTag = this.ActualTag;
		}
		
		public int SkipEndOfContents(byte[] data, int offset)
		{
			if(IsIndefinite) {
				// With fewer than two bytes left, the element stays incomplete; otherwise an
				// indefinite element must end with two zero bytes.
				if(offset + 1 >= data.Length) {
					return offset;
				}
				if(ReadByteAt(data, offset)==0 && ReadByteAt(data, offset+1)==0) {
					offset += 2;
				}
				else {
					throw new MailException(446, "Error decoding.");
				}
			}
			IsComplete = true;
			return offset;
		}
	} /*Asn1Element*/
}
