namespace DataAccess
{
	/// <summary>
	/// An elliptic curve public key block (ConnectionRecord.GetPayload): the curve's object id and the encoded
	/// point, encoded by 015's TypedStringValue (SubjectPublicKeyInfo).
	/// </summary>
	internal sealed class HeaderWriter
	{
		internal string Label;

		internal byte[] Payload;

		public byte[] GetBytes()
		{
			return new App.Messaging.TypedStringValue { Text = Label, Data = Payload }.GetEncodedBytes();
		}
	}
}
