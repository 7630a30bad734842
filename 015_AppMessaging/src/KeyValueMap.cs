using System.Collections.Generic;

namespace App.Messaging
{
	/// <summary>
	/// A typed map in the manner of a hashtable. A, Put, Set and Add store (replacing an existing
	/// value); r, Get and get give the value or the type's default when the key is missing.
	/// The key walks (F, GetKeys, KeyReader and the like) go over a copy of the keys, so the map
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

		public void A(K key, V value)
		{
			this[key] = value;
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

		public V r(K key)
		{
			V value;
			TryGetValue(key, out value);
			return value;
		}

		public V Get(K key)
		{
			return r(key);
		}

		public V get(K key)
		{
			return r(key);
		}

		public bool Contains(K key)
		{
			return ContainsKey(key);
		}

		public void k(K key)
		{
			Remove(key);
		}

		public void RemoveKey(K key)
		{
			Remove(key);
		}

		public int x()
		{
			return Count;
		}

		public int GetCount()
		{
			return Count;
		}

		public int GetSize()
		{
			return Count;
		}

		public ICollection<K> c()
		{
			return base.Keys;
		}

		public ICollection<V> p()
		{
			return base.Values;
		}

		public IReadable F()
		{
			return new SnapshotReader(base.Keys);
		}

		public IReadable GetKeys()
		{
			return F();
		}

		public IReadable KeyReader()
		{
			return F();
		}

		public IReadable GetKeyEnumerator()
		{
			return F();
		}

		public IReadable EnumerateKeys()
		{
			return F();
		}

		public IReadable GetKeyIterator()
		{
			return F();
		}

		public IReadable AsReadable()
		{
			return F();
		}

		public new IReadable Keys()
		{
			return F();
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
