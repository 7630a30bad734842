/*
 * Keeps a capped pool of PooledHTTPS connections for one URI. Acquiring opens a new connection
 * when none is idle and the cap allows, and otherwise waits on a semaphore for a returned one.
 * Idle connections sit in a locked queue, with one semaphore permit per queued item. Idle and open
 * counts live in a shared state object and change only through Interlocked calls.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MelmeTro.core;
namespace DataAccess
{
	sealed internal class ConnectionPool2
	{
		private readonly Queue<PooledHTTPS> pool;
		private Semaphore semaphore;
		/// <summary>
		/// Text is the URI, Number the lifetime added on renewal, Position the cap, Start the idle
		/// count, DataCodec the open count, and Length the acquire wait in ms.
		/// </summary>
		private LongConverter.ConvertState state;

		public ConnectionPool2(string uri, long timeout, int poolSize)
		{
			state = new LongConverter.ConvertState();
			pool = new Queue<PooledHTTPS>();
			state.Text = uri;
			state.Number = timeout;
			state.Position = poolSize;
			state.Start = 0;
			state.DataCodec = 0;
			// Starts with no permits, so waiters block until a connection is queued.
			semaphore = new Semaphore(0, poolSize);
			state.Length = 1000;
		}

		public string GetUrl()
		{
			return (string)state.Text;
		}

		public PooledHTTPS AcquireConnection()
		{
			PooledHTTPS connection = null;
			if (state.Start == 0 && state.DataCodec < state.Position)
			{
				connection = OpenConnection();
			}
			if (connection == null)
			{
				// Waits up to 1000 ms, and a dead connection taken here is closed, which frees its
				// slot.
				connection = WaitForConnection(state.Length);
				if (connection != null && !connection.IsConnected())
				{
					CloseConnection(connection);
					connection = null;
				}
			}
			// This second attempt can use a slot freed while waiting.
			if (connection == null && state.DataCodec < state.Position)
			{
				connection = OpenConnection();
			}
			return connection;
		}

		public void ReleaseConnection(PooledHTTPS pooledHTTPS)
		{
			ReturnToPool(pooledHTTPS, true);
		}

		public void RemoveConnection(PooledHTTPS pooledHTTPS)
		{
			CloseConnection(pooledHTTPS);
		}

		public void PruneConnections()
		{
			// Takes a snapshot so each idle connection is checked at most once per call.
			int count = state.Start;
			for (int i = 0; i < count; i++)
			{
				if (state.Start <= 0)
				{
					continue;
				}
				try
				{
					PooledHTTPS connection = WaitForConnection(1);
					if (connection == null)
					{
						continue;
					}
					if (connection.GetExpiresOn() < TimeHelper.GetUnixTimeMilliseconds() || !connection.IsConnected())
					{
						CloseConnection(connection);
					}
					else
					{
						// Passes false, so the expiry is reset with -1 rather than extended.
						ReturnToPool(connection, false);
					}
				}
				catch (Exception)
				{
				}
			}
		}

		public int GetOpenCount()
		{
			return state.Start;
		}

		public int ConnectionPooling()
		{
			return state.DataCodec;
		}

		private void ReturnToPool(PooledHTTPS pooledHTTPS, bool renew)
		{
			string url = pooledHTTPS.GetUrl();
			long expires = renew ? TimeHelper.GetUnixTimeMilliseconds() + state.Number : -1L;
			if (!pooledHTTPS.IsConnected())
			{
				CloseConnection(pooledHTTPS);
				return;
			}
			pooledHTTPS.ClearBuffer();
			pooledHTTPS.Reset(expires);
			bool sameGroup = true;
			try
			{
				// The connection is closed, not queued, if the pool URI doesn't start with its
				// group key or the key can't be computed.
				string groupKey = HttpConnectionPool.GetGroupKey(url, null, null, null);
				if (!Utilities.StartsWith((string)state.Text, groupKey, true))
				{
					sameGroup = false;
				}
			}
			catch (Exception)
			{
				sameGroup = false;
			}
			if (!sameGroup)
			{
				CloseConnection(pooledHTTPS);
				return;
			}
			lock (pool)
			{
				pooledHTTPS.SetUrl(url);
				pool.Enqueue(pooledHTTPS);
				Interlocked.Increment(ref state.Start);
				semaphore.Release();
			}
		}

		private PooledHTTPS WaitForConnection(int timeout)
		{
			bool signaled = false;
			PooledHTTPS connection = null;
			long deadline = timeout + TimeHelper.GetUnixTimeMilliseconds();
			// With a timeout of 0 or less, the loop runs once with a 20 ms wait.
			bool tryAgain = timeout <= 0 || deadline > TimeHelper.GetUnixTimeMilliseconds();
			while (tryAgain)
			{
				try
				{
					if (timeout > 0)
					{
						signaled = semaphore.WaitOne(timeout);
					}
					else
					{
						signaled = semaphore.WaitOne(20);
					}
					if (signaled)
					{
						break;
					}
				}
				catch (ThreadInterruptedException)
				{
				}
				tryAgain = timeout > 0 && deadline > TimeHelper.GetUnixTimeMilliseconds();
			}
			if (!signaled)
			{
				return null;
			}
			lock (pool)
			{
				// A granted permit matches an earlier enqueue, so the queue holds an item.
				Interlocked.Decrement(ref state.Start);
				connection = pool.Dequeue();
			}
			return connection;
		}

		private void CloseConnection(PooledHTTPS pooledHTTPS)
		{
			Interlocked.Decrement(ref state.DataCodec);
			pooledHTTPS.Close();
		}

		private PooledHTTPS OpenConnection()
		{
			// Incrementing before the check reserves the slot atomically. With a cap of 4 and 4
			// open, the increment gives 5, so it is undone and null is returned.
			if (Interlocked.Increment(ref state.DataCodec) > state.Position)
			{
				Interlocked.Decrement(ref state.DataCodec);
				return null;
			}
			return new PooledHTTPS(GetUrl(), HttpConnectionPool.GetNewConnectionId());
		}

		static ConnectionPool2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

	}
}
