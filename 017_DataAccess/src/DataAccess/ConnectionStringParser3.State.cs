namespace DataAccess
{
	/// <summary>
	/// The store's state, as 015's PemKeyStore keeps it: the loaded key (CurrentRow), the load
	/// format (Status), the certificate entries (SqlSettings), the alias of the certificate last
	/// found (TableName), the store bytes or file name (Payload6), the store password (Label), a
	/// loaded public key's data (Body) and the payload of the last record built (Buffer).
	/// </summary>
	internal partial class ConnectionStringParser3
	{
		protected internal SessionBase2 CurrentRow;

		protected internal int Status = 0;

		protected internal ItemList Entries = new ItemList();

		protected internal string TableName = "";

		protected internal byte[] Payload6 = DataChannelBase.EmptyBytes;

		protected internal string Label = "";

		protected internal byte[] Body = DataChannelBase.EmptyBytes;

		protected internal byte[] Buffer = DataChannelBase.EmptyBytes;

		protected internal ConnectionStringParser3() : base(new object())
		{
		}
	}
}
