using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	/// <summary>
	/// Query results cached by key, each with the watcher that tells when it has expired.
	/// </summary>
	public class SimpleQueryCache
	{
		private readonly JavaHashtable<string, object[]> entries = new JavaHashtable<string, object[]>();

		public object[] Keys()
		{
			lock (entries)
			{
				object[] keys = new object[entries.Count];
				((System.Collections.Hashtable)entries).Keys.CopyTo(keys, 0);
				return keys;
			}
		}

		public object GetWatcher(string key)
		{
			lock (entries)
			{
				object[] entry = entries.Get(key);
				return entry == null ? null : entry[1];
			}
		}

		public void Invalidate(string key)
		{
			lock (entries)
			{
				entries.Remove(key);
			}
		}
	}
}
