namespace App.Messaging
{
	/// <summary>
	/// The HPACK state of one direction of an HTTP/2 connection: the header table, and the headers
	/// the next header block carries when it is written.
	/// </summary>
	internal sealed class HpackContext
	{
		public ObjectList3 Headers = new ObjectList3();

		public HeaderTable Table = new HeaderTable();
	}
}
