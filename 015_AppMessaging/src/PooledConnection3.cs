/*
 * Wraps one HttpConnection so it can be kept under a key and reused across requests. A caller
 * attaches an event sink with AttachRequest, and ResetTransfer detaches it and clears headers and
 * reply before the next request. CloseConnection resets the connection, marks it disconnected and
 * disposes it.
 */
using System;

namespace App.Messaging
{
	internal class PooledConnection3
	{
		private String connectionKey;
		private long transferredBytes;
		private int poolTimeout;
		private HttpConnection connection;

		public PooledConnection3(String key, int timeout)
		{
			connectionKey = key;
			connection = new HttpConnection(null);
			poolTimeout = timeout;
			// Keep-alive and connection preservation are configured only for a non-empty key.
			if (connectionKey != null && connectionKey.Length > 0)
			{
				connection.Config("KeepAlive=True");
				connection.Config("PreserveConnection=true");
			}
		}

		public String GetConnectionKey()
		{
			return connectionKey;
		}

		public int GetPoolTimeout()
		{
			return poolTimeout;
		}

		public long GetTransferredBytes()
		{
			return transferredBytes;
		}

		public bool IsAlive()
		{
			return connection.KeepsConnection() && connection.IsConnected();
		}

		public String GetConnectionInfo()
		{
			return connection.GetUrl();
		}

		/// <summary>
		/// The URL is parsed with System.Uri first, so a malformed URL throws before the
		/// connection's URL is changed.
		/// </summary>
		public void SetConnectionKey(String url)
		{
			ConfigureHost(url);
			connection.SetUrl(url);
		}

		public HttpConnection AttachRequest(IHttpEventSink sink)
		{
			connection.SetEventSink(sink);
			return connection;
		}

		public void ResetTransfer(long bytes)
		{
			// A negative count leaves transferredBytes unchanged.
			if (bytes >= 0)
			{
				transferredBytes = bytes;
			}
			connection.SetEventSink(null);
			connection.Config("ResetTransferredData");
			connection.ResetHeaders();
			connection.ResetReply();
		}

		public String SendCommand(String command)
		{
			return connection.Config(command);
		}

		internal void ResetConnection()
		{
			ResetTransfer(0L);
		}

		internal void CloseConnection()
		{
			Cleanup();
			connection.SetConnected(false);
			connection.Dispose();
		}

		private void Cleanup()
		{
			ResetTransfer(0L);
			connection.Reset();
			connection.ResetReply();
			connection.ResetHeaders();
		}

		private void ConfigureHost(String url)
		{
			Uri uri = new Uri(url);
			connection.SetUrlServer(uri.Host);
			connection.SetUrlScheme(uri.Scheme);
		}
	}
}
