using System;
using System.Collections;
using System.Collections.Generic;

namespace App.Messaging
{
	/// <summary>
	/// This is an object list whose Add returns the index of the new item.
	/// </summary>
	internal class DeviceList : List<object>
	{
		public DeviceList()
		{
		}

		public DeviceList(ICollection items)
		{
			foreach (object item in items)
			{
				base.Add(item);
			}
		}

		public DeviceList(int capacity)
			: base(capacity)
		{
		}

		public virtual new void Clear()
		{
			base.Clear();
		}

		/// <summary>
		/// This hides List.Add so that it returns the index of the new item, which is always Count
		/// - 1 after the append.
		/// </summary>
		public virtual new int Add(object item)
		{
			base.Add(item);
			return Count - 1;
		}

		/// <summary>
		/// Each item goes through the virtual Add one at a time, so overrides see every item.
		/// </summary>
		public virtual void AddRange(ICollection items)
		{
			foreach (object item in items)
			{
				Add(item);
			}
		}

		/// <summary>
		/// This is a shallow copy: the same item references end up in a new list.
		/// </summary>
		public virtual object Clone()
		{
			DeviceList copy = new DeviceList();
			foreach (object item in this)
			{
				copy.Add(item);
			}
			return copy;
		}

		public virtual Array ToTypedArray(Type elementType)
		{
			object[] array = new object[Count];
			for (int i = 0; i < Count; i++)
			{
				array[i] = base[i];
			}
			// Array.Copy throws if any item cannot be cast to elementType.
			Array result = Array.CreateInstance(elementType, Count);
			Array.Copy(array, result, array.Length);
			return result;
		}
	}
}
