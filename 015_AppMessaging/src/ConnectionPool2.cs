using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;

namespace App.Messaging
{
	/// <summary>
	/// The sessions of one connection string. GetConnection hands out an idle session or opens a
	/// new one while fewer than MaxSize are open, else waits up to WaitTime for one to come back.
	/// Sessions older than the lifetime are closed instead of handed out or kept; idle ones past
	/// the idle timeout are closed by PruneIdleConnections down to MinSize.
	/// </summary>
	internal sealed class ConnectionPool2
	{
		private readonly string name;
		private readonly string key;
		private readonly string connectionString;
		private readonly PropertyMap settings;
		private readonly PoolOptions options;
		private readonly List<PooledConnection> idle = new List<PooledConnection>();
		private readonly object sync = new object();
		private int openCount;
		private bool shutdown;
		private ProviderTypePair providerTypes;
		private Func<string, string[], DataTable> schemaSource;

		/// <summary>
		/// The connection string builder of the pooled connections, when one has been kept.
		/// </summary>
		internal DbConnectionStringBuilder connectionStringBuilder;

		public ConnectionPool2(string name, string key, string connectionString, PropertyMap settings, PoolOptions options)
		{
			this.name = name;
			this.key = key;
			this.connectionString = connectionString;
			this.settings = settings;
			this.options = options;
		}

		/// <summary>
		/// The provider types given to each session the pool opens.
		/// </summary>
		public void SetConnectionEvents(ProviderTypePair types)
		{
			providerTypes = types;
		}

		/// <summary>
		/// Keeps the schema source of the connection using the pool.
		/// </summary>
		public void SetSchemaSource(Func<string, string[], DataTable> source)
		{
			schemaSource = source;
		}

		public bool IsShutdown()
		{
			return shutdown;
		}

		/// <summary>
		/// A busy session, or null once the pool is shut down.
		/// </summary>
		public PooledConnection GetConnection()
		{
			long deadline = Clock.CurrentTimeMillis() + options.WaitTime;
			lock (sync)
			{
				while (true)
				{
					if (shutdown)
					{
						return null;
					}
					while (idle.Count > 0)
					{
						PooledConnection connection = idle[idle.Count - 1];
						idle.RemoveAt(idle.Count - 1);
						if (IsExpired(connection) || connection.GetState() == PooledConnection.StateClosed)
						{
							Discard(connection);
							continue;
						}
						connection.SetState(PooledConnection.StateBusy);
						return connection;
					}
					if (openCount < options.MaxSize)
					{
						openCount++;
						break;
					}
					long wait = deadline - Clock.CurrentTimeMillis();
					if (wait <= 0)
					{
						throw new MirorelException("ConnectionPool", "No pooled connection became free within the pool wait time.");
					}
					Monitor.Wait(sync, (int)Math.Min(wait, int.MaxValue));
				}
			}
			try
			{
				return OpenConnection();
			}
			catch
			{
				lock (sync)
				{
					openCount--;
					Monitor.Pulse(sync);
				}
				throw;
			}
		}

		/// <summary>
		/// Takes a session back: it is kept idle, or closed when the pool is shut down or the
		/// session is closed or past its lifetime.
		/// </summary>
		public void ReturnConnection(PooledConnection connection)
		{
			lock (sync)
			{
				if (shutdown || IsExpired(connection) || connection.GetState() == PooledConnection.StateClosed)
				{
					Discard(connection);
				}
				else
				{
					connection.SetState(PooledConnection.StateIdle);
					connection.SetIdleSince(Clock.CurrentTimeMillis());
					idle.Add(connection);
				}
				Monitor.Pulse(sync);
			}
		}

		/// <summary>
		/// Stops handing out sessions; the ones in use are closed when they come back.
		/// </summary>
		public void Shutdown()
		{
			lock (sync)
			{
				shutdown = true;
				Monitor.PulseAll(sync);
			}
		}

		public void DrainIdleConnections()
		{
			lock (sync)
			{
				foreach (PooledConnection connection in idle)
				{
					Discard(connection);
				}
				idle.Clear();
			}
		}

		public void PruneIdleConnections()
		{
			lock (sync)
			{
				long now = Clock.CurrentTimeMillis();
				for (int index = idle.Count - 1; index >= 0; index--)
				{
					PooledConnection connection = idle[index];
					bool idleTooLong = options.IdleTimeout > 0 && now - connection.GetIdleSince() > options.IdleTimeout && openCount > options.MinSize;
					if (idleTooLong || IsExpired(connection))
					{
						idle.RemoveAt(index);
						Discard(connection);
					}
				}
			}
		}

		private PooledConnection OpenConnection()
		{
			PooledConnection connection = new PooledConnection(name);
			connection.SetDefaultCatalog(connectionString);
			connection.SetDefaultSchema(key);
			IReadable names = settings.GetKeys();
			while (names.HasValue())
			{
				string property = (string)names.GetValueObject();
				connection.SetProperty(property, settings.Get(property));
			}
			if (providerTypes != null)
			{
				connection.GetConnectionStringBuilder().SetSourceType(providerTypes.Source);
				connection.GetConnectionStringBuilder().SetTargetType(providerTypes.Target);
			}
			connection.Open();
			connection.SetPool(this);
			connection.SetState(PooledConnection.StateBusy);
			return connection;
		}

		private bool IsExpired(PooledConnection connection)
		{
			return options.Lifetime > 0 && Clock.CurrentTimeMillis() - connection.GetCreatedAt() > options.Lifetime;
		}

		// Called under the lock.
		private void Discard(PooledConnection connection)
		{
			openCount--;
			if (connection.GetState() != PooledConnection.StateClosed)
			{
				connection.CloseAndReset();
			}
		}
	}
}
