/*
 * A SecureKeyedHashBase subclass, built like its siblings, that also offers a helper reading the
 * current State of any DbConnection subtype.
 */
using System.Data;
using System.Data.Common;

namespace DataAccess
{
	internal sealed class ConnectionStateProbe : SecureKeyedHashBase
	{
		public ConnectionStateProbe() : this(null)
		{
		}

		public ConnectionStateProbe(byte[] key) : base(ResponseParser.DecodeStringAlternate(0, 333546373, '\u00c6'), key)
		{
		}

		static ConnectionStateProbe()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Only reads the property; nothing is opened or changed.
		/// </summary>
		internal static ConnectionState GetConnectionState<T0>(T0 connection, char _, int __) where T0 : DbConnection
		{
			return connection.State;
		}
	}
}
