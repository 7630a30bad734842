using System.Collections;

namespace App.Messaging
{
	/// <summary>
	/// A Hashtable of named values. Put and Set store; Get and Lookup give null for a
	/// missing key. The key walks go over a copy of the keys, so the map may be changed during
	/// the walk.
	/// </summary>
	public class PropertyMap : Hashtable
	{
		public PropertyMap()
		{
		}

		public PropertyMap(int capacity) : base(capacity)
		{
		}

		public PropertyMap(IDictionary source) : base(source)
		{
		}

		public void Put(object key, object value)
		{
			this[key] = value;
		}

		public void Set(object key, object value)
		{
			this[key] = value;
		}

		public object Get(object key)
		{
			return this[key];
		}

		public object Lookup(object key)
		{
			return this[key];
		}

		public int Size()
		{
			return base.Count;
		}

		public int GetCount()
		{
			return base.Count;
		}

		public new int Count()
		{
			return base.Count;
		}

		public IReadable GetKeys()
		{
			return new SnapshotReader(base.Keys);
		}

		public IReadable EnumerateKeys()
		{
			return GetKeys();
		}

		public IReadable KeyReader()
		{
			return GetKeys();
		}

		public IReadable KeyIterator()
		{
			return GetKeys();
		}

		public IReadable GetKeyEnumerator()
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
		public override object Clone()
		{
			return new PropertyMap(this);
		}
	}
}
