/*
 * Encodes and decodes a DER SEQUENCE (tag 48) holding a VersionInteger, a TaggedContentInfo and an
 * optional EnvelopedContent. Decode reads the fields in order and returns the offset reached as
 * soon as a field's ion is false after hq. Encryption is written and read only when its k() holds.
 */
using System;

namespace App.Messaging
{
	internal sealed class AuthenticatedSafe2 : AsnElement
	{
		private bool encryptionChecked;
		internal VersionInteger Version = new VersionInteger();
		internal TaggedContentInfo Content = new TaggedContentInfo();
		internal EnvelopedContent Encryption = new EnvelopedContent();
		public AuthenticatedSafe2()
		{
			this.iok = 48;
		}
		public override void Encode(Asn1Buffer buffer)
		{
			Asn1Buffer content = new Asn1Buffer();
			this.Version.Encode(content);
			this.Content.Encode(content);
			if (this.Encryption.k())
			{
				this.Encryption.Encode(content);
			}
			content.SetEncodingTag(this.iok);
			buffer.WriteBlock(content.EncodeContent());
		}
		protected internal override int Decode(byte[] data, int offset)
		{
			offset = this.Version.hq(data, offset);
			if (!this.Version.ion)
			{
				return offset;
			}
			offset = this.Content.hq(data, offset);
			if (!this.Content.ion)
			{
				return offset;
			}
			// The presence check runs once per instance, so a reused object keeps its first
			// decision. If the data ends right after Content, the method returns without calling
			// base.A.
			if (!this.encryptionChecked)
			{
				if (offset >= data.Length)
				{
					return offset;
				}
				this.CheckEncryption(data, offset);
			}
			if (this.Encryption.k())
			{
				offset = this.Encryption.hq(data, offset);
			}
			return base.A(data, offset);
		}
		private void CheckEncryption(byte[] data, int offset)
		{
			// 48 is the SEQUENCE tag that an EnvelopedContent begins with. Any other value leaves
			// Encryption unmarked.
			if (base.y(data, offset) == 48)
			{
				this.Encryption.y(true);
			}
			this.encryptionChecked = true;
		}
	}
}
