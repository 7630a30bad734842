using System.Collections.Generic;

namespace App.Messaging
{
	/// <summary>
	/// A typed map in the manner of a hashtable. Put, Set and Add store (replacing an existing
	/// value); Get and get give the value or the type's default when the key is missing.
	/// The key walks (GetKeys, KeyReader and the like) go over a copy of the keys, so the map
	/// may be changed during the walk.
	/// </summary>
	public class KeyValueMap<K, V> : Dictionary<K, V>
	{
		public KeyValueMap()
		{
		}

		public KeyValueMap(IDictionary<K, V> source) : base(source)
		{
		}

		public new void Add(K key, V value)
		{
			this[key] = value;
		}

		public void Put(K key, V value)
		{
			this[key] = value;
		}

		public void Set(K key, V value)
		{
			this[key] = value;
		}

		public V Get(K key)
		{
			V value;
			TryGetValue(key, out value);
			return value;
		}

		public V get(K key)
		{
			return Get(key);
		}

		public bool Contains(K key)
		{
			return ContainsKey(key);
		}

		public void RemoveKey(K key)
		{
			Remove(key);
		}

		public int GetCount()
		{
			return Count;
		}

		public int GetSize()
		{
			return Count;
		}

		public ICollection<K> GetKeyCollection()
		{
			return base.Keys;
		}

		public IReadable GetKeys()
		{
			return new SnapshotReader(base.Keys);
		}

		public IReadable KeyReader()
		{
			return GetKeys();
		}

		public IReadable GetKeyEnumerator()
		{
			return GetKeys();
		}

		public IReadable EnumerateKeys()
		{
			return GetKeys();
		}

		public IReadable GetKeyIterator()
		{
			return GetKeys();
		}

		public IReadable AsReadable()
		{
			return GetKeys();
		}

		public new IReadable Keys()
		{
			return GetKeys();
		}

		/// <summary>
		/// A shallow copy: keys and values are shared with this map.
		/// </summary>
		public object Clone()
		{
			return new KeyValueMap<K, V>(this);
		}
	}
}
