namespace DataAccess
{
	/// <summary>
	/// A signer info of signed data (015's SignerInfo): version, the signer's issuer and serial
	/// number, digest algorithm, the optional signed attributes ([0]), signature algorithm,
	/// signature and the optional unsigned attributes ([1]).
	/// </summary>
	internal sealed class StreamNode : MessageBase
	{
		internal DataRowWriter headerWriter = new DataRowWriter();

		internal RecordWriter3 bodyWriter = new RecordWriter3();

		internal EncryptorFactory encryptorFactory = new EncryptorFactory();

		internal AttributeList dataWriter = new AttributeList();

		internal EncryptorFactory cryptoWriter = new EncryptorFactory();

		internal EncoderHolder addressSizer = new EncoderHolder();

		internal MessageBase unsignedWriter = new MessageBase();

		private int optionalChecked;

		private int contentEnd = -1;

		public StreamNode()
		{
			Length = 48;
			dataWriter.SetActive(false);
			unsignedWriter.SetLength(161);
			unsignedWriter.SetActive(false);
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			headerWriter.WriteTo(content);
			bodyWriter.WriteTo(content);
			encryptorFactory.WriteTo(content);
			if (dataWriter.IsEnabled())
			{
				dataWriter.WriteTo(content);
			}
			cryptoWriter.WriteTo(content);
			addressSizer.WriteTo(content);
			if (unsignedWriter.IsEnabled())
			{
				unsignedWriter.WriteTo(content);
			}
			content.WrapAs(Length);
			buffer.Append(content.ToArray());
		}

		protected internal override int ParseBody(byte[] data, int offset)
		{
			if (contentEnd < 0)
			{
				contentEnd = offset + Count;
			}
			MessageBase[] parts = { headerWriter, bodyWriter, encryptorFactory, dataWriter, cryptoWriter, addressSizer, unsignedWriter };
			for (int i = 0; i < parts.Length; i++)
			{
				// The two optional parts are looked for once each, when their place comes: present
				// when their tag is next, absent when the content has ended.
				if (i == 3 && optionalChecked == 0 || i == 6 && optionalChecked == 1)
				{
					if (IsFinal ? offset + 1 >= data.Length : offset < contentEnd && offset >= data.Length)
					{
						return offset;
					}
					bool ended = IsFinal ? ReadByte(data, offset) == 0 && ReadByte(data, offset + 1) == 0 : offset >= contentEnd;
					parts[i].SetActive(!ended && ReadByte(data, offset) == (i == 3 ? 160 : 161));
					optionalChecked++;
				}
				if (parts[i].IsEnabled())
				{
					offset = parts[i].ParseFrame(data, offset);
					if (!parts[i].IsDone)
					{
						return offset;
					}
				}
			}
			return ReadEscapedValue(data, offset);
		}

		/// <summary>
		/// The signed attributes, under their [0] tag (the SET OF form is what is signed).
		/// </summary>
		internal sealed class AttributeList : ContainerBase
		{
			public AttributeList()
			{
				Length = 160;
			}

			public override void WriteTo(ByteBuffer4 buffer)
			{
				ByteBuffer4 content = new ByteBuffer4();
				for (int i = 0; i < Items.CountItems(); i++)
				{
					((PairBuilder)Items.GetValueAt(i)).WriteTo(content);
				}
				content.WrapAs(Length);
				buffer.Append(content.ToArray());
			}

			protected internal override MessageBase CreateChild()
			{
				return new PairBuilder();
			}
		}
	}
}
