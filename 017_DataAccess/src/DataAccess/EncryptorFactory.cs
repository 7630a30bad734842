namespace DataAccess
{
	/// <summary>
	/// An algorithm identifier (015's AlgorithmIdentifier): the object identifier and its optional
	/// parameters, a NULL unless a caller sets others or switches them off.
	/// </summary>
	internal partial class EncryptorFactory : MessageBase
	{
		internal TextBlock Identifier = new TextBlock();

		internal MessageBase Parameters = new MessageBase();

		private bool parametersChecked;

		public EncryptorFactory()
		{
			Length = 48;
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			Identifier.WriteTo(content);
			if (Parameters.IsEnabled())
			{
				Parameters.WriteTo(content);
			}
			content.WrapAs(Length);
			buffer.Append(content.ToArray());
		}

		protected internal override int ParseBody(byte[] data, int offset)
		{
			offset = Identifier.ParseFrame(data, offset);
			if (!Identifier.IsDone || IsFinal && offset + 1 >= data.Length)
			{
				return offset;
			}
			// Parameters are absent when the identifier fills the content, or when an open-ended
			// length ends right after it; the check runs once, so a resumed parse skips it.
			if (!parametersChecked)
			{
				if (IsFinal ? ReadByte(data, offset) == 0 && ReadByte(data, offset + 1) == 0 : Identifier.Position + Identifier.Count >= Count)
				{
					Parameters.SetActive(false);
				}
				else if (ReadByte(data, offset) == 6)
				{
					// A named curve's identifier is read as one, as the key readers cast it.
					Parameters = new TextBlock();
				}
				else
				{
					Parameters.SetReady(false);
				}
				parametersChecked = true;
			}
			if (Parameters.IsEnabled())
			{
				offset = Parameters.ParseFrame(data, offset);
				if (!Parameters.IsDone)
				{
					return offset;
				}
				Parameters.SyncLength();
			}
			return ReadEscapedValue(data, offset);
		}
	}
}
