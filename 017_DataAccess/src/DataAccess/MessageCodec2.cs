namespace DataAccess
{
	/// <summary>
	/// A subject public key info (015's PublicKeyInfo): the algorithm in Prefix, the key bits in
	/// PublicKey (a bit string whose first octet counts the unused bits) and, after a parse, the
	/// key read from them in Fallback.
	/// </summary>
	internal sealed class MessageCodec2 : MessageBase
	{
		internal EncryptorFactory Prefix = new EncryptorFactory();

		internal ByteBlock PublicKey = new ByteBlock();

		internal MessageBase Fallback;

		public MessageCodec2()
		{
			Length = 48;
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			Prefix.WriteTo(content);
			PublicKey.WriteTo(content);
			content.WrapAs(Length);
			buffer.Append(content.ToArray());
		}

		protected internal override int ParseBody(byte[] data, int offset)
		{
			offset = Prefix.ParseFrame(data, offset);
			if (!Prefix.IsDone)
			{
				return offset;
			}
			offset = PublicKey.ParseFrame(data, offset);
			if (!PublicKey.IsDone)
			{
				return offset;
			}
			byte[] key = StringDecoder.SliceBytes(PublicKey.Buffer, 1, PublicKey.Buffer.Length - 1);
			// The key takes the three forms KeyExporter.BuildComparison tells apart: curve keys
			// (a named curve, or no parameters as for EdDSA) stay raw bytes, RSA keys are a
			// sequence of two integers and DSA keys one integer.
			if (!Prefix.Parameters.IsEnabled() || Prefix.Parameters is TextBlock)
			{
				Fallback = new ByteBlock(key);
			}
			else
			{
				Fallback = key.Length > 0 && key[0] == 48 ? (MessageBase)new RelayStage() : new ShortMessage();
				Fallback.Parse(key);
			}
			return ReadEscapedValue(data, offset);
		}
	}
}
