using System.Collections;

namespace App.Messaging
{
	/// <summary>
	/// A Hashtable of named values. L, Put and Set store; c, Get and Lookup give null for a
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

		public void L(object key, object value)
		{
			this[key] = value;
		}

		public void Put(object key, object value)
		{
			this[key] = value;
		}

		public void Set(object key, object value)
		{
			this[key] = value;
		}

		public object c(object key)
		{
			return this[key];
		}

		public object Get(object key)
		{
			return this[key];
		}

		public object Lookup(object key)
		{
			return this[key];
		}

		public int u()
		{
			return base.Count;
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

		public IReadable y()
		{
			return new SnapshotReader(base.Keys);
		}

		public IReadable EnumerateKeys()
		{
			return y();
		}

		public IReadable KeyReader()
		{
			return y();
		}

		public IReadable GetKeys()
		{
			return y();
		}

		public IReadable KeyIterator()
		{
			return y();
		}

		public IReadable GetKeyEnumerator()
		{
			return y();
		}

		public IReadable GetKeyIterator()
		{
			return y();
		}

		public IReadable AsReadable()
		{
			return y();
		}

		public new IReadable Keys()
		{
			return y();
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
