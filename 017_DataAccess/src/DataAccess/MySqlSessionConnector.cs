using MySQL.Core;
using MelmeTro.core;
using System.IO;
using System.Text;

namespace DataAccess
{
	/// <summary>
	/// Connector for a MySQL session that reads its charset and encoding from the settings of the
	/// selector's fallback session.
	/// </summary>
	internal sealed class MySqlSessionConnector : SessionConnectorBase
	{
		private readonly MySqlSession session;

		private readonly ChunkProcessor chunkProcessor;

		private readonly IDaemonMetrics metrics;

		private EvdeFen.Sql.ReNameColumnAction.MySqlSessionState renameState = new EvdeFen.Sql.ReNameColumnAction.MySqlSessionState();

		public MySqlSessionConnector(MySqlSession a, DatabaseInfoHolder b, SessionSelector c, ChunkProcessor d, IDaemonMetrics e)
			: base(b.Cache.GetName(), a.GetText2(), a.GetCursor(), ((SocketSession)a).UpdateTimeout())
		{
			session = a;
			renameState.DatabaseInfo = b;
			renameState.SessionSelector = c;
			chunkProcessor = d;
			metrics = e;
		}

		static MySqlSessionConnector()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public override Encoding ResolveClientEncoding()
		{
			// Falls back to Latin-1 when the charset setting names no known charset, which
			// includes when it is absent.
			string text = (string)renameState.SessionSelector.FallbackSession.GetValue(ConnectionSettings7.CharsetKey);
			MySqlCharset charset = MySqlCharset.FromCharsetName(text);
			if (charset == null)
			{
				return (Encoding)MySqlCharset.E_LATIN_1;
			}
			return charset.GetCharset();
		}

		public override int GetCharsetId()
		{
			string text = (string)renameState.SessionSelector.FallbackSession.GetValue(ConnectionSettings7.CharsetKey);
			MySqlCharset charset = MySqlCharset.FromCharsetName(text);
			if (charset == null)
			{
				// Charset id used when the name is unknown, paired with the Latin-1 encoding
				// fallback in ResolveClientEncoding.
				return 8;
			}
			return charset.GetId();
		}

		public override Encoding ResolveServerEncoding()
		{
			// The encoding setting wins, and the collation setting is read only when the encoding
			// is null or empty; ResolveServerEncoding and GetServerCharsetId must keep this same
			// order so the encoding and the id agree.
			string text = (string)renameState.SessionSelector.FallbackSession.GetValue(ConnectionSettings7.EncodingKey);
			if (Utilities.IsNullOrEmpty(text))
			{
				text = (string)renameState.SessionSelector.FallbackSession.GetValue(ConnectionSettings7.CollationKey);
			}
			MySqlCharset charset = MySqlCharset.FromCharsetName(text);
			if (charset == null)
			{
				return (Encoding)MySqlCharset.E_LATIN_1;
			}
			return charset.GetCharset();
		}

		public override int GetServerCharsetId()
		{
			string text = (string)renameState.SessionSelector.FallbackSession.GetValue(ConnectionSettings7.EncodingKey);
			if (Utilities.IsNullOrEmpty(text))
			{
				text = (string)renameState.SessionSelector.FallbackSession.GetValue(ConnectionSettings7.CollationKey);
			}
			MySqlCharset charset = MySqlCharset.FromCharsetName(text);
			if (charset == null)
			{
				return 8;
			}
			return charset.GetId();
		}

		public override ChunkProcessor GetSession()
		{
			return chunkProcessor;
		}

		public override DatabaseInfoHolder GetRenameSource()
		{
			return (DatabaseInfoHolder)renameState.DatabaseInfo;
		}

		public override SessionSelector GetRenameTarget()
		{
			return (SessionSelector)renameState.SessionSelector;
		}

		public override IDaemonMetrics GetDaemonMetrics()
		{
			return metrics;
		}

		public override void Close()
		{
			// Disconnect is called only while the session is open, so calling Close a second time does
			// nothing.
			if (session.IsOpen())
			{
				session.Disconnect();
			}
		}

		public override bool GetConnected()
		{
			bool result = session.IsOpen();
			return result;
		}

		internal static string ReadTextContent<T>(T reader, short flag, char mode) where T : TextReader
		{
			// Only a combined value of 13 reads to end and 14 reads one line; every other value
			// returns null without reading.
			switch ((flag ^ mode) - 13)
			{
			case 0:
				return reader.ReadToEnd();
			case 1:
				return reader.ReadLine();
			default:
				return null;
			}
		}
	}
}
