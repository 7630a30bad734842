/*
 * Relays socket callbacks for a transfer (connection, status, progress, data, end, error and log)
 * to the attached events object, and drops them when none is attached. Incoming headers and
 * cookies are first stored in capped collections and then relayed, unless PendingError is set. Two
 * nested holder classes group per-request and per-transfer fields.
 */
using System;
namespace DataAccess
{
	internal partial class ChunkedStreamWriter : SocketTransfer
	{
		public override void OnConnected(int code, string description)
		{
			if (events != null)
			{
				events.FireConnected(code, description);
			}
		}

		public override void OnConnectionStatus(string connectionEvent, int statusCode, string description, string extra)
		{
			if (events != null)
			{
				events.FireConnectionStatus(connectionEvent, statusCode, description);
			}
		}

		public override void OnDisconnected(int code, string description)
		{
			if (events != null)
			{
				events.FireDisconnected(code, description);
			}
		}

		public override void OnProgress(int direction)
		{
			if (events != null)
			{
				events.FireStartTransfer(direction);
			}
		}

		public override void OnData(int direction, long bytesTransferred, byte[] text)
		{
			// The percentage is computed by the slot for this direction from the byte count, so
			// Slots must hold an entry at index direction.
			ForwardTransfer(direction, bytesTransferred, Slots[direction].ႠႥ(bytesTransferred), text);
		}

		public virtual void ForwardTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
		{
			if (events != null)
			{
				events.FireTransfer(direction, bytesTransferred, percentDone, text);
			}
		}

		public override void OnCertificateReceived(int direction, byte[] data)
		{
			if (Header2 != null)
			{
				// The certificate bytes are written from offset 0 of Header2 before the base
				// handling runs.
				Header2.WriteAt(data, 0, data.Length);
			}
			base.OnCertificateReceived(direction, data);
		}

		public override void OnEnd(int direction)
		{
			if (events != null)
			{
				events.FireEndTransfer(direction);
			}
		}

		public override void FireError(int code, string description)
		{
			if (events != null)
			{
				events.FireError(code, description);
			}
		}

		public void QueueHeader(string field, string value)
		{
			// A nonzero result starts a new entry. Otherwise the value is added to the last stored
			// entry, which must be a KeyValueEntry. A limit of -1 means no cap. The new-entry
			// check uses < but the append check uses <=. For example, with a limit of 2 and two
			// entries stored, a new field is not stored, yet a value is still added to the last
			// entry.
			if (execmodel.ExistsExecutor.ParseOrLength<string>(field, '\\', 'h') != 0)
			{
				if (limit == -1 || Connection.CountItems() < limit)
				{
					Connection.AppendItem(new KeyValueEntry(field, value));
				}
			}
			else if (limit == -1 || Connection.CountItems() <= limit)
			{
				((KeyValueEntry)Connection.PeekLast()).AppendValue(value);
			}
			// The header is forwarded even when the limit kept it out of storage.
			ForwardHeader(field, value);
		}

		public virtual void ForwardHeader(string field, string value)
		{
			// Header and cookie events are suppressed while PendingError is non-null, unlike the
			// other events.
			if (events != null && PendingError == null)
			{
				events.FireHeader(field, value);
			}
		}

		public virtual void ForwardStatus(string httpVersion, int statusCode, string description)
		{
			if (events != null)
			{
				events.FireStatus(httpVersion, statusCode, description);
			}
		}

		public override void OnSslStatus(int logLevel, string message, string logType)
		{
			if (events != null)
			{
				events.FireLog(logLevel, message, logType);
			}
		}

		public void DispatchEvent(ConnectionSettings9 cookie)
		{
			// An index other than -1 replaces the stored cookie at that position. Otherwise the
			// cookie is appended while under reader.Limit, where -1 means no cap.
			int index = ႠႰ(cookie);
			if (index != -1)
			{
				Request.SetItem(cookie, index);
			}
			else if (reader.Limit == -1 || Request.CountItems() < reader.Limit)
			{
				Request.AppendItem(cookie);
			}
			// The six getters are passed in this order as name, value, expires, domain, path and
			// secure.
			ForwardCookie(cookie.GetHeaderSeparator(), cookie.GetQuoteString(), cookie.GetCrLf(), cookie.GetPassword(), cookie.GetOsMajorVersion(), cookie.GetFlag());
		}

		public virtual void ForwardCookie(string name, string value, string expires, string domain, string path, bool secure)
		{
			if (events != null && PendingError == null)
			{
				events.FireSetCookie(name, value, expires, domain, path, secure);
			}
		}

		public virtual void ForwardRedirect(string location, bool[] accept)
		{
			if (events != null)
			{
				events.FireRedirect(location, accept);
			}
		}

		/// <summary>
		/// The registration runs once, before the type is first used.
		/// </summary>
		static ChunkedStreamWriter()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Holds an operation, value lists keyed by operation, a result and metadata, all set by
		/// other code.
		/// </summary>
		internal sealed class RequestState
		{
			internal EvdeFen.Sql.OperationRank Operation;

			internal MelmeTro.core.j2cs.JavaHashtable<EvdeFen.Sql.OperationRank, MelmeTro.core.j2cs.JavaArrayList<object>> OperationValues;

			internal EvdeFen.Sql.ResultInfo Result;

			internal execmodel.MetaDataHandler MetaData;

			internal RequestState()
			{
			}
		}

		/// <summary>
		/// Holds the host, path, method, version and protocol buffers of one transfer, along with
		/// its request list and response formatter.
		/// </summary>
		internal sealed class TransferState
		{
			internal ByteBuffer6 Host;

			internal ByteBuffer6 Path;

			internal ByteBuffer6 Method;

			internal ByteBuffer6 Version;

			internal ByteBuffer6 Protocol;

			internal ItemList Request;

			internal ObjectFormatter Response;

			internal TransferState()
			{
			}
		}
	}
}
