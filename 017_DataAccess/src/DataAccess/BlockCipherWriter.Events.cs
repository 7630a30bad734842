/*
 * Forwards connection, error, result, search and trail notifications received by BlockCipherWriter
 * to resultSet.ႣႣ, passing the same arguments in the same order. Every relay method checks that
 * target for null first, so events raised while it is unset are dropped without error. A static
 * constructor registers a resource resolver and then fills three static byte arrays from encoded
 * strings before the type is first used.
 */
namespace DataAccess
{
	internal sealed partial class BlockCipherWriter : SocketTransfer
	{
		/// <summary>
		/// Shared by all instances and assigned, like CachedBytes and keyBytes, in the static
		/// constructor below.
		/// </summary>
		private static byte[] DefaultIv;

		private static byte[] CachedBytes;

		private static byte[] keyBytes;

		private int Position3;

		/// <summary>
		/// Holds the relay target; each override and Relay method reads ႣႣ from it on every call,
		/// so a target set or cleared later takes effect from the next event on.
		/// </summary>
		private MelmeTro.core.EmptyResultSet.ResultSetState resultSet;

		public override void OnConnected(int statusCode, string description)
		{
			if (resultSet.ႣႣ != null)
			{
				resultSet.ႣႣ.FireConnected(statusCode, description);
			}
		}

		public override void OnConnectionStatus(string connectionEvent, int statusCode, string description, string detail)
		{
			if (resultSet.ႣႣ != null)
			{
				resultSet.ႣႣ.FireConnectionStatus(connectionEvent, statusCode, description);
			}
		}

		public override void OnDisconnected(int statusCode, string description)
		{
			if (resultSet.ႣႣ != null)
			{
				resultSet.ႣႣ.FireDisconnected(statusCode, description);
			}
		}

		public override void FireError(int errorCode, string description)
		{
			if (resultSet.ႣႣ != null)
			{
				resultSet.ႣႣ.FireError(errorCode, description);
			}
		}

		public void RelayResult(int messageId, string distinguishedName, int resultCode, string description)
		{
			if (resultSet.ႣႣ != null)
			{
				resultSet.ႣႣ.FireResult(messageId, distinguishedName, resultCode, description);
			}
		}

		public void RelaySearchResult(int messageId, string distinguishedName)
		{
			if (resultSet.ႣႣ != null)
			{
				resultSet.ႣႣ.FireSearchResult(messageId, distinguishedName);
			}
		}

		public void RelaySearchResultReference(int messageId, string reference)
		{
			if (resultSet.ႣႣ != null)
			{
				resultSet.ႣႣ.FireSearchResultReference(messageId, reference);
			}
		}

		public void RelaySearchComplete(int messageId, string distinguishedName, int resultCode, string description)
		{
			if (resultSet.ႣႣ != null)
			{
				resultSet.ႣႣ.FireSearchComplete(messageId, distinguishedName, resultCode, description);
			}
		}

		/// <summary>
		/// Because cancel is an array, any element the handler writes is seen by the caller after
		/// this returns; with a null target the array is left as it was.
		/// </summary>
		public void RelaySearchPage(int messageId, string distinguishedName, int resultCode, string description, bool[] cancel)
		{
			if (resultSet.ႣႣ != null)
			{
				resultSet.ႣႣ.FireSearchPage(messageId, distinguishedName, resultCode, description, cancel);
			}
		}

		public void RelayExtendedResponse(int messageId, string distinguishedName, int resultCode, string description, string responseName, byte[] responseValue)
		{
			if (resultSet.ႣႣ != null)
			{
				resultSet.ႣႣ.FireExtendedResponse(messageId, distinguishedName, resultCode, description, responseName, responseValue);
			}
		}

		/// <summary>
		/// The direction value is passed through as an int with no range check here.
		/// </summary>
		public void RelayPITrail(int direction, string description, string message)
		{
			if (resultSet.ႣႣ != null)
			{
				resultSet.ႣႣ.FirePITrail(direction, description, message);
			}
		}

		public void OnMessageText(string first, string second, string third)
		{
		}

		public void OnMessageDetail(string first, string second, string third, string fourth, string fifth)
		{
		}

		public void OnMessageCode(string first, string second, string third, int code, string fifth)
		{
		}

		/// <summary>
		/// Runs once, before first use of the type; the resolver registration comes first, then
		/// keyBytes, CachedBytes and DefaultIv are filled in that order.
		/// </summary>
		static BlockCipherWriter()
		{
			QueryNormalizer2.RegisterResourceResolver();
			keyBytes = StringDecoder.EncodeDefault(MelmeTro.Formatters.toitalic.Ⴃ(991506330, 'ì', 1));
			CachedBytes = StringDecoder.EncodeDefault(MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'º', 278953627));
			DefaultIv = StringDecoder.EncodeDefault(MelmeTro.Formatters.toitalic.Ⴃ(991506342, 'ª', 4));
		}
	}
}
