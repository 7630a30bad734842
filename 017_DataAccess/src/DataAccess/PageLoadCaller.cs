/*
 * Limits how many page-load runs a user may have open at once for each query id, and collects the
 * items a batch worker produces. Two static tables are shared by every instance: one holds a
 * semaphore for each "user.queryId" key, the other holds an ItemList2 of slot numbers for each
 * user. Invoke takes a permit and a slot, writes the slot number into the inputs under
 * "QueryIdentifier" and sets up the worker. EndInvoke drains the worker and frees the slot in a
 * finally block, so each Invoke must be followed by one EndInvoke. The static helpers list, reset
 * or drop a user's entries.
 */
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using System;
using System.Collections.Generic;
using System.Threading;

namespace DataAccess
{
	internal sealed class PageLoadCaller : MIRORELCaller
	{
		/// <summary>
		/// Keyed by the bare "user" connection property; every read or write locks this table.
		/// AcquireSlot gets its returned slot number from the list stored here.
		/// </summary>
		private static JavaHashtable<string, ItemList2> userPages;
		/// <summary>
		/// Keyed by user plus "." plus query id, for example "alice.Q1". Each semaphore is created
		/// on first use with MaxConnections permits.
		/// </summary>
		private static JavaHashtable<string, System.Threading.Semaphore> querySemaphores;
		private BatchWorker worker;
		private string queryId;
		/// <summary>
		/// A null query leaves queryId empty, so the key becomes "alice." and all such callers for
		/// that user share one limit.
		/// </summary>
		public PageLoadCaller(CoreEngineContext a, MIRORELContext b, object c, JavaHashtable d, SQLQuery e, IEventSink f)
			: base(a, b, c, d)
		{
			Ⴍ = f;
			bool flag = e == null;
			if (flag)
			{
				queryId = "";
			}
			else
			{
				queryId = e.GetQueryId();
			}
		}
		public override void Invoke()
		{
			// The permit and slot are taken before the code checks whether a worker will exist.
			// EndInvoke still releases them when worker stays null.
			aon = AcquireSlot(dataConnection, queryId);
			object obj = null;
			object obj2 = null;
			// Only a string feed is looked up as a script; an operation feed is used as it is.
			bool flag = !(feed is string);
			if (!flag)
			{
				obj = engineContext.FindScript((string)feed);
			}
			bool flag2 = obj is MIRORELScript || feed is MIRORELOperation;
			if (flag2)
			{
				obj2 = inputs;
				bool flag4 = obj2 == null;
				if (flag4)
				{
					obj2 = new JavaHashtable();
				}
				((JavaHashtable)obj2).Put("QueryIdentifier", aon.ToString());
				bool flag5 = !(feed is MIRORELOperation);
				if (flag5)
				{
					worker = engineContext.Ⴃ(context, (MIRORELScript)obj, (JavaHashtable)obj2, Ⴍ);
				}
				else
				{
					worker = engineContext.Ⴄ(context, (MIRORELOperation)feed, (JavaHashtable)obj2, Ⴍ);
				}
			}
			if (worker == null)
			{
				return;
			}
			// Queue capacity comes from ParallelPageProviderQueueSize and defaults to 5000;
			// concurrency is fixed at 1.
			worker.SetCapacity(GetDataConnection().GetDbOptionAsInteger(DbOptions.ParallelPageProviderQueueSize, 5000));
			worker.SetConcurrency(1);
			worker.SetTimeoutSeconds(-1);
			bool flag6 = (object)Ⴍ is IPositionSetter;
			if (flag6)
			{
				worker.SetObserver((IPositionSetter)(object)Ⴍ);
			}
		}
		public override JavaArrayList<MIRORELItem> EndInvoke()
		{
			JavaArrayList<MIRORELItem> result;
			try
			{
				JavaArrayList<MIRORELItem> javaArrayList = new JavaArrayList<MIRORELItem>();
				if (worker != null)
				{
					// Items are wrapped one at a time until the queue is empty or HasPending(-1)
					// returns false.
					while (!worker.IsQueueEmpty() && worker.HasPending(-1))
					{
						javaArrayList.Add(worker.CreateWrapper());
					}
				}
				result = javaArrayList;
			}
			finally
			{
				// The release runs even if draining throws, so the permit and slot are never kept.
				ReleaseSlot(dataConnection, queryId, aon);
			}
			return result;
		}
		public static JavaArrayList<string> GetCachedKeys(IDataConnection a)
		{
			object connectionProperty = a.GetConnectionProperty("user");
			bool flag = Utilities.IsNullOrEmpty((string)connectionProperty);
			if (flag)
			{
				throw CoreProviderExceptions.Exception("SqlNoDataSpecified", "Action", new object[0]);
			}
			JavaHashtable<string, ItemList2> javaHashtable = userPages;
			JavaHashtable<string, ItemList2> obj = javaHashtable;
			lock (obj)
			{
				object result;
				// An unknown user gets a new empty list, never null.
				if (userPages.ContainsKey(connectionProperty as string))
				{
					result = userPages.Get(connectionProperty as string).ToStringList();
				}
				else
				{
					result = new JavaArrayList<string>();
				}
				return result as JavaArrayList<string>;
			}
		}
		private static int GetMaxConnections(IDataConnection a)
		{
			// 5 is used when MaxConnections is missing, unreadable, or throws MIRORELException.
			int result = 5;
			object connectionProperty = a.GetConnectionProperty("MaxConnections");
			try
			{
				result = Utilities.GetValueAsInt(connectionProperty as string, 5);
			}
			catch (MIRORELException)
			{
				result = 5;
			}
			return result;
		}
		/// <summary>
		/// Both table locks are released before the blocking wait. With the default of 5 permits,
		/// the sixth concurrent caller for "alice.Q1" waits up to 120000 ms. A timeout throws
		/// SqlTooManyConnections, and the catch wraps that and any other wait failure in a new
		/// SqlTooManyConnections exception. A page slot is reserved with FindOrAppend only after a
		/// permit is gained.
		/// </summary>
		private static int AcquireSlot(IDataConnection a, string b)
		{
			object obj = null;
			object user = a.GetConnectionProperty("user");
			bool flag = Utilities.IsNullOrEmpty(user as string);
			if (flag)
			{
				throw CoreProviderExceptions.Exception("SqlNoDataSpecified", "Action", new object[0]);
			}
			string text = (user as string) + "." + b;
			JavaHashtable<string, System.Threading.Semaphore> obj2 = querySemaphores;
			lock (obj2)
			{
				bool flag2 = !querySemaphores.ContainsKey(text);
				if (flag2)
				{
					int maxConnections = GetMaxConnections(a);
					obj = new System.Threading.Semaphore(maxConnections, maxConnections);
					querySemaphores.Put(text, (System.Threading.Semaphore)obj);
				}
				else
				{
					obj = querySemaphores.Get(text);
				}
			}
			ItemList2 pages;
			JavaHashtable<string, ItemList2> obj3 = userPages;
			lock (obj3)
			{
				bool flag4 = !userPages.ContainsKey((string)user);
				if (flag4)
				{
					pages = new ItemList2();
					userPages.Put((string)user, pages);
				}
				else
				{
					pages = userPages.Get((string)user);
				}
			}
			try
			{
				bool flag6 = !((System.Threading.Semaphore)obj).WaitOne(120000);
				if (flag6)
				{
					throw CoreProviderExceptions.Exception("SqlTooManyConnections", "Action", new object[0]);
				}
			}
			catch (Exception e2)
			{
				throw CoreProviderExceptions.Exception("SqlTooManyConnections", "", e2, new object[0]);
			}
			int result = pages.FindOrAppend();
			return result;
		}
		/// <summary>
		/// Reverses AcquireSlot by clearing slot c in the user's list, then releasing one permit.
		/// The permit is released only if the semaphore is still registered; after InvalidateEntry
		/// or PurgeStaleEntries has removed it, no permit is released.
		/// </summary>
		private static void ReleaseSlot(IDataConnection a, string b, int c)
		{
			System.Threading.Semaphore semaphore = null;
			object user = a.GetConnectionProperty("user");
			string value = (string)user + "." + b;
			JavaHashtable<string, System.Threading.Semaphore> javaHashtable = querySemaphores;
			lock (javaHashtable)
			{
				bool flag = !querySemaphores.ContainsKey(value);
				if (!flag)
				{
					semaphore = querySemaphores.Get(value);
				}
			}
			JavaHashtable<string, ItemList2> javaHashtable2 = userPages;
			lock (javaHashtable2)
			{
				bool flag3 = userPages.ContainsKey((string)user);
				if (flag3)
				{
					userPages.Get((string)user).ClearAt(c);
				}
			}
			bool flag4 = semaphore != null;
			if (flag4)
			{
				semaphore.Release(1);
			}
		}
		/// <summary>
		/// Removes every semaphore whose key starts with the user name plus ".". It also calls
		/// Reset on each userPages list whose key starts with that same prefix.
		/// </summary>
		public static void PurgeStaleEntries(IDataConnection a)
		{
			object connectionProperty = a.GetConnectionProperty("user");
			JavaHashtable<string, System.Threading.Semaphore> javaHashtable = querySemaphores;
			lock (javaHashtable)
			{
				JavaEnumeration enumeration = (JavaEnumeration)querySemaphores.Keys();
				while (enumeration.HasMoreElements())
				{
					string key = (string)enumeration.NextElement();
					bool flag = !key.StartsWith((string)connectionProperty + ".");
					if (!flag)
					{
						querySemaphores.Remove(key);
					}
				}
			}
			JavaHashtable<string, ItemList2> javaHashtable2 = userPages;
			JavaHashtable<string, ItemList2> obj = javaHashtable2;
			lock (obj)
			{
				JavaEnumeration enumeration2 = (JavaEnumeration)userPages.Keys();
				while (enumeration2.HasMoreElements())
				{
					string text = (string)enumeration2.NextElement();
					bool flag6 = !text.StartsWith((string)connectionProperty + ".");
					if (!flag6)
					{
						userPages.Get(text).Reset();
					}
				}
			}
		}
		/// <summary>
		/// Drops the semaphore for one query id and clears every slot in the user's list. A caller
		/// still holding a permit from the removed semaphore finds no entry later in ReleaseSlot.
		/// </summary>
		public static void InvalidateEntry(IDataConnection a, string b)
		{
			object user = a.GetConnectionProperty("user");
			string text = (string)user + "." + b;
			JavaHashtable<string, System.Threading.Semaphore> javaHashtable = querySemaphores;
			lock (javaHashtable)
			{
				bool flag = querySemaphores.ContainsKey(text);
				if (flag)
				{
					querySemaphores.Remove(text);
				}
			}
			JavaHashtable<string, ItemList2> javaHashtable2 = userPages;
			JavaHashtable<string, ItemList2> obj = javaHashtable2;
			lock (obj)
			{
				bool flag2 = userPages.ContainsKey((string)user);
				if (flag2)
				{
					userPages.Get((string)user).ClearAll();
				}
			}
		}
		/// <summary>
		/// Runs once, before the class is first used. It calls RegisterResourceResolver and then
		/// creates both shared tables.
		/// </summary>
		static PageLoadCaller()
		{
			QueryNormalizer2.RegisterResourceResolver();
			userPages = new JavaHashtable<string, ItemList2>();
			querySemaphores = new JavaHashtable<string, System.Threading.Semaphore>();
		}
	}
}
