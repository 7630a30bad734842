/*
 * Passes secure-session events on to an optional event sink, and fills two static name tables once
 * per type. The static constructor registers the resolver before it fills either table. Each
 * forwarding method checks the sink for null first, so an event is dropped when no sink is
 * attached.
 */
using nsoftware.core;

namespace DataAccess
{
	internal partial class ProtocolSession2 : ConnectionHandler2, IParameterSet, ISSLEvents
	{
		static ProtocolSession2()
		{
			// This runs before both tables are filled, so every entry below is resolved after
			// registration.
			QueryNormalizer2.RegisterResourceResolver();
			// This table has nine entries, kept in the order written.
			ProtocolNames = new string[]
			{
				ResponseParser.DecodeStringAlternate(7, 333513045, '$'),
				DaemonDataSourceFactory.ResolveName('\u0091', 1, 1485169547, typeof(IChainedSink)),
				TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.ShortBoolComparison), 7, 1094135279),
				DaemonDataSourceFactory.ResolveName('\u0019', 8, 1485169634, typeof(EvdeFen.Functions.CHARINDEX)),
				TDS.Core.TDS_Token.DecodeCachedString(typeof(DateFunctions), 2, 1094135169),
				DaemonDataSourceFactory.ResolveName('\u00EE', 8, 1485169625, typeof(MelmeTro.Formatters.count)),
				TDS.Core.TDS_Token.DecodeCachedString(typeof(ConversionFunctions), 3, 1094135204),
				DaemonDataSourceFactory.ResolveName('\u00D1', 0, 1485169215, typeof(SqlCommandWriter)),
				TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.WhereOrInfo), 5, 1094135125)
			};
			// This table has four entries and is filled after the nine protocol names.
			fallbackNames = new string[]
			{
				ResponseParser.DecodeStringAlternate(1, 333513043, '\u00C9'),
				ReturnValueCommand.DecodeTableEntry(1079440601, 29, 2, 6L),
				MelmeTro.core.ConnectionOption.DecodeString(1, 1116050028, 3),
				ReturnValueCommand.DecodeTableEntry(1079440637, 24, 4, 12L)
			};
		}
		/// <summary>
		/// Fires when a portion of secure data is received.
		/// </summary>
		public virtual void OnDataIn(byte[] data, bool endOfMessage)
		{
			// With no sink attached, the received block and its end-of-message flag are discarded.
			if (eventSink != null)
			{
				eventSink.FireDataIn(data, endOfMessage);
			}
		}
		/// <summary>
		/// This does nothing here; it is virtual, so a derived class can act on the certificate and
		/// its status.
		/// </summary>
		public virtual void OnCertificateReceived(int status, byte[] certificate)
		{
		}
		/// <summary>
		/// Information about errors during data delivery.
		/// </summary>
		public override void FireError(int errorCode, string description)
		{
			// This override hands errors to the sink instead of the base handler, and does nothing
			// when no sink is set.
			if (eventSink != null)
			{
				eventSink.FireError(errorCode, description);
			}
		}
		/// <summary>
		/// Fired when outgoing buffer becomes empty.
		/// </summary>
		public virtual void OnReadyToSend()
		{
			if (eventSink != null)
			{
				eventSink.FireReadyToSend();
			}
		}
		/// <summary>
		/// Fires when secure session is closed.
		/// </summary>
		public virtual void OnDisconnected(int statusCode, string description)
		{
			if (eventSink != null)
			{
				eventSink.FireDisconnected(statusCode, description);
			}
		}
		/// <summary>
		/// Status messages are ignored unless a derived class overrides this.
		/// </summary>
		public virtual void OnSslStatus(int level, string message, string detail)
		{
		}
	}
}
