namespace DataAccess
{
	/// <summary>
	/// The HTTP engine's listener, which its pieces fire through as events, and the constructor
	/// its subclasses (OAuth, OData, web form, upload, feed readers) call with owner and context;
	/// the owner is the listener when it implements the HTTP events.
	/// </summary>
	internal partial class ChunkedStreamWriter : SocketTransfer
	{
		private nsoftware.core.IHttpEvents events;

		public ChunkedStreamWriter(object owner, object context) : base(owner, context)
		{
			events = owner as nsoftware.core.IHttpEvents;
		}
	}
}
