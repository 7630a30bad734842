namespace DataAccess
{
	/// <summary>
	/// RC2 parameters (015's Rc2Parameters): the key size's parameter code and the IV in
	/// Formatter.
	/// </summary>
	internal sealed partial class ReportWriter2 : MessageBase
	{
		internal DataRowWriter KeyCode = new DataRowWriter();

		internal EncoderHolder Formatter = new EncoderHolder();

		public ReportWriter2()
		{
			Length = 48;
		}

		/// <summary>
		/// Key sizes of 40, 64 and 128 bits have the codes 160, 120 and 58; any other size is
		/// refused with error 223.
		/// </summary>
		public void SetMode(int keySize)
		{
			switch (keySize)
			{
				case 40:
					KeyCode.Value = 160;
					return;
				case 64:
					KeyCode.Value = 120;
					return;
				case 128:
					KeyCode.Value = 58;
					return;
				default:
					throw new AppException(223, keySize.ToString());
			}
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			KeyCode.WriteTo(content);
			Formatter.WriteTo(content);
			content.WrapAs(Length);
			buffer.Append(content.ToArray());
		}

		protected internal override int ParseBody(byte[] data, int offset)
		{
			offset = KeyCode.ParseFrame(data, offset);
			if (!KeyCode.IsDone)
			{
				return offset;
			}
			offset = Formatter.ParseFrame(data, offset);
			if (!Formatter.IsDone)
			{
				return offset;
			}
			return ReadEscapedValue(data, offset);
		}
	}
}
