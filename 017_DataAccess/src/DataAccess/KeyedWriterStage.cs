namespace DataAccess
{
	/// <summary>
	/// An EdDSA private key block (SegmentedPayload.GetPayload): the curve's object id, the private key and,
	/// when present, the public key, encoded by 015's KeyIdentifierEntry (PKCS #8).
	/// </summary>
	internal sealed class KeyedWriterStage
	{
		internal string Label;

		internal byte[] Key;

		internal byte[] Data;

		public byte[] GetBytes()
		{
			return new App.Messaging.KeyIdentifierEntry { KeyName = Label, KeyBytes = Key, ExtraBytes = Data }.GetEncodedBytes();
		}
	}
}
