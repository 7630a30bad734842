using System.Text;

namespace DataAccess
{
	/// <summary>
	/// Base for a session connector: subclasses supply the client and server encodings and charset
	/// ids, and this class holds a byte counter and a state text.
	/// </summary>
	internal abstract class SessionConnectorBase : MelmeTro.core.SessionBase
	{
		internal static char[] CharTable;

		public abstract Encoding ResolveClientEncoding();

		public abstract int GetCharsetId();

		public abstract Encoding ResolveServerEncoding();

		public abstract int GetServerCharsetId();

		public abstract ChunkProcessor GetSession();

		public abstract DatabaseInfoHolder GetRenameSource();

		public abstract SessionSelector GetRenameTarget();

		public abstract MelmeTro.core.IDaemonMetrics GetDaemonMetrics();

		private MelmeTro.Formatters.left.SessionConnectorState sessionState = new MelmeTro.Formatters.left.SessionConnectorState();

		protected SessionConnectorBase(string name, string host, int port, string stateText)
			: base(name, host, port)
		{
			sessionState.StateText = stateText;
		}

		public byte ReadStatusCode()
		{
			// Pre-increments and returns the new value; the byte cast wraps 255 around to 0.
			byte b = (byte)(sessionState.StatusCode + 1);
			sessionState.StatusCode = b;
			return sessionState.StatusCode;
		}

		public void WriteStatusCode(byte value)
		{
			sessionState.StatusCode = value;
		}

		public string ReadStateText()
		{
			return sessionState.StateText as string;
		}
	}
}
