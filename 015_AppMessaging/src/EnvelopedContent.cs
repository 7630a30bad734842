/*
 * Encodes and decodes a SEQUENCE of a DigestAlgorithmWithParameters, a NullElement body and an
 * optional BigIntegerField. Decode returns the offset reached as soon as a field's ion is false
 * after hq. Extension is encoded and decoded only when its k() holds.
 */
namespace App.Messaging
{
	internal sealed class EnvelopedContent : AsnElement
	{
		private bool extensionChecked;
		internal DigestAlgorithmWithParameters Identifier = new DigestAlgorithmWithParameters();
		internal NullElement Body = new NullElement();
		internal BigIntegerField Extension = new BigIntegerField();
		public EnvelopedContent()
		{
			this.iok = 48;
		}
		public override void Encode(Asn1Buffer buffer)
		{
			Asn1Buffer content = new Asn1Buffer();
			this.Identifier.Encode(content);
			this.Body.Encode(content);
			if (this.Extension.k())
			{
				this.Extension.Encode(content);
			}
			content.SetEncodingTag(this.iok);
			buffer.WriteBlock(content.EncodeContent());
		}
		protected internal override int Decode(byte[] data, int offset)
		{
			offset = this.Identifier.hq(data, offset);
			if (!this.Identifier.ion)
			{
				return offset;
			}
			offset = this.Body.hq(data, offset);
			if (!this.Body.ion)
			{
				return offset;
			}
			// The optional field is checked once per instance: a value of 2 (the INTEGER tag) from
			// base.y at offset marks it present. If the data ends right after Body, the method
			// returns without calling base.A.
			if (!this.extensionChecked)
			{
				if (offset >= data.Length)
				{
					return offset;
				}
				this.CheckExtension(data, offset);
			}
			if (this.Extension.k())
			{
				offset = this.Extension.hq(data, offset);
			}
			return base.A(data, offset);
		}
		private void CheckExtension(byte[] data, int offset)
		{
			this.Extension.y(base.y(data, offset) == 2);
			this.extensionChecked = true;
		}
	}
}
