namespace DataAccess
{
	/// <summary>
	/// An EdDSA public key block (BinaryPayload.GetPayload): the curve's object id and the key bytes, encoded
	/// by 015's StringWithBytes (SubjectPublicKeyInfo).
	/// </summary>
	internal partial class PayloadWriter
	{
		internal string Label;

		internal byte[] Data;

		public byte[] GetBytes()
		{
			return new App.Messaging.StringWithBytes { Text = Label, Data = Data }.GetEncodedBytes();
		}
	}
}
