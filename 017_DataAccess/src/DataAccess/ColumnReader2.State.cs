namespace DataAccess
{
	/// <summary>
	/// The IMAP engine's settings holder and listener, which its pieces use as state and
	/// eventSink, and the constructor every engine has (owner and context to the base; the owner
	/// is the listener when it implements the events).
	/// </summary>
	internal sealed partial class ColumnReader2 : SocketTransfer
	{
		private IdeaCryptoTransform.ConnectionOptions state;
		private nsoftware.core.IImapEvents eventSink;

		public ColumnReader2(object owner, object context) : base(owner, context)
		{
			state = new IdeaCryptoTransform.ConnectionOptions();
			eventSink = owner as nsoftware.core.IImapEvents;
		}
	}
}
