namespace DataAccess
{
	/// <summary>
	/// A PKCS #12 file: version, the authenticated safe's content info in Body and the optional
	/// MAC data, kept as read.
	/// </summary>
	internal partial class KeyEnvelope : MessageBase
	{
		internal DataRowWriter Version = new DataRowWriter();

		internal PipelineStage Body = new PipelineStage();

		internal MessageBase MacData = new MessageBase();

		private bool macChecked;

		public KeyEnvelope()
		{
			Length = 48;
			Version.Value = 3;
			MacData.SetLength(48);
			MacData.SetActive(false);
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			ByteBuffer4 content = new ByteBuffer4();
			Version.WriteTo(content);
			Body.WriteTo(content);
			if (MacData.IsEnabled())
			{
				MacData.WriteTo(content);
			}
			content.WrapAs(Length);
			buffer.Append(content.ToArray());
		}

		protected internal override int ParseBody(byte[] data, int offset)
		{
			offset = Version.ParseFrame(data, offset);
			if (!Version.IsDone)
			{
				return offset;
			}
			offset = Body.ParseFrame(data, offset);
			if (!Body.IsDone)
			{
				return offset;
			}
			if (!macChecked)
			{
				// The MAC data is there when a sequence follows the content before the end.
				MacData.SetActive(offset < data.Length && ReadByte(data, offset) == 48);
				macChecked = true;
			}
			if (MacData.IsEnabled())
			{
				offset = MacData.ParseFrame(data, offset);
				if (!MacData.IsDone)
				{
					return offset;
				}
			}
			return ReadEscapedValue(data, offset);
		}
	}
}
