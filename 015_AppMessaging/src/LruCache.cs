using System.Collections.Generic;

namespace App.Messaging
{
	/// <summary>
	/// A cache of bounded size: when full, the entry used longest ago gives way. Safe for use from
	/// several threads.
	/// </summary>
	internal sealed class LruCache<TKey, TValue>
	{
		private const int DefaultCapacity = 256;
		private readonly int capacity;
		private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> entries = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>();
		private readonly LinkedList<KeyValuePair<TKey, TValue>> order = new LinkedList<KeyValuePair<TKey, TValue>>();

		public LruCache() : this(DefaultCapacity)
		{
		}

		public LruCache(int capacity)
		{
			this.capacity = capacity;
		}

		public bool Contains(TKey key)
		{
			lock (entries)
			{
				return entries.ContainsKey(key);
			}
		}

		/// <summary>
		/// The value under the key (the default value when there is none); the entry counts as
		/// used.
		/// </summary>
		public TValue Get(TKey key)
		{
			lock (entries)
			{
				LinkedListNode<KeyValuePair<TKey, TValue>> node;
				if (!entries.TryGetValue(key, out node))
				{
					return default(TValue);
				}
				order.Remove(node);
				order.AddFirst(node);
				return node.Value.Value;
			}
		}

		public void Put(TKey key, TValue value)
		{
			lock (entries)
			{
				LinkedListNode<KeyValuePair<TKey, TValue>> node;
				if (entries.TryGetValue(key, out node))
				{
					order.Remove(node);
				}
				else if (entries.Count >= capacity)
				{
					entries.Remove(order.Last.Value.Key);
					order.RemoveLast();
				}
				node = order.AddFirst(new KeyValuePair<TKey, TValue>(key, value));
				entries[key] = node;
			}
		}
	}
}
