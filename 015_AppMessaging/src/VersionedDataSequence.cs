/*
 * Encodes and decodes a SEQUENCE (tag 48) of a NullElement followed by a BigIntegerField. Decode
 * returns the offset reached as soon as a field's ion is false after hq, and calls base.A only
 * when both fields succeed.
 */
using System;

namespace App.Messaging
{
	internal sealed class VersionedDataSequence : AsnElement
	{
		internal NullElement Version = new NullElement();
		internal BigIntegerField Payload = new BigIntegerField();
		public VersionedDataSequence()
		{
			this.iok = 48;
		}
		public override void Encode(Asn1Buffer buffer)
		{
			Asn1Buffer content = new Asn1Buffer();
			this.Version.Encode(content);
			this.Payload.Encode(content);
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
			offset = this.Payload.hq(data, offset);
			if (!this.Payload.ion)
			{
				return offset;
			}
			return base.A(data, offset);
		}
	}
}
