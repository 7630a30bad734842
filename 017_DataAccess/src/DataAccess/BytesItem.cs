namespace DataAccess
{
	/// <summary>
	/// An octet string element (tag 4): its content is the Payload as read or to be written.
	/// </summary>
	internal class BytesItem : BufferReader
	{
		public BytesItem()
		{
			this.Level = 4;
		}
	}
}
