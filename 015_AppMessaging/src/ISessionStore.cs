/*
 * Caches TlsSession objects under the base64 text of their encoded bytes, with Add and Get both
 * guarded by one lock. Add stores a session and, once the count exceeds capacity, calls Evict,
 * which clears the earliest-created session along with every stale one. Get clears and withholds a
 * session that is no longer fresh.
 */
using App.Messaging;
using System.Collections;

namespace App.Messaging
{
	internal class ISessionStore
	{
		public const int DefaultCapacity = 200;

		private PropertyMap sessions = new PropertyMap();

		private object syncRoot = new object();

		private int capacity = 200;

		public int GetCapacity()
		{
			return capacity;
		}

		/// <summary>
		/// Takes effect only on the next Add; a zero or negative value makes every Add run Evict.
		/// </summary>
		public void SetCapacity(int value)
		{
			capacity = value;
		}

		public void Add(TlsSession session)
		{
			lock (syncRoot)
			{
				PlatformUtils.SetEntry((IDictionary)sessions, (object)session.ToText(), (object)session);
				if (PlatformUtils.GetCount(sessions) > capacity)
				{
					Evict();
				}
			}
		}

		public TlsSession Get(byte[] encoded)
		{
			lock (syncRoot)
			{
				string text = TlsSession.EncodeText(encoded);
				TlsSession session = (TlsSession)PlatformUtils.GetEntry((IDictionary)sessions, (object)text);
				if (session != null && !session.IsFresh())
				{
					PlatformUtils.SetEntry((IDictionary)sessions, (object)text, (object)null);
					session = null;
				}
				return session;
			}
		}

		/// <summary>
		/// Runs only from Add, so syncRoot is already held; IsOlderThan(null) is true, which makes
		/// the first session scanned the first oldest candidate.
		/// </summary>
		private void Evict()
		{
			TlsSession oldest = null;
			IEnumerator enumerator = PlatformUtils.GetDictionaryEnumerator(sessions);
			ObjectList3 expired = new ObjectList3();
			while (enumerator.MoveNext())
			{
				string text = (string)enumerator.Current;
				TlsSession session = (TlsSession)PlatformUtils.GetEntry((IDictionary)sessions, (object)text);
				if (!session.IsFresh())
				{
					expired.Add(text);
				}
				if (session.IsOlderThan(oldest))
				{
					oldest = session;
				}
			}
			if (oldest != null)
			{
				PlatformUtils.SetEntry((IDictionary)sessions, (object)oldest.ToText(), (object)null);
			}
			for (int i = 0; i < expired.Size(); i++)
			{
				PlatformUtils.SetEntry((IDictionary)sessions, expired.Get(i), (object)null);
			}
		}
	}
}
