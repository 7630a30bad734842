using System.Collections.Generic;

namespace App.Messaging
{
	/// <summary>
	/// A stack that can also be read by position: index 0 is the bottom, the value pushed first.
	/// </summary>
	internal class ValueStack
	{
		private readonly List<object> items = new List<object>();

		public void Push(object value)
		{
			items.Add(value);
		}

		/// <summary>The top value, null when empty.</summary>
		public object Peek()
		{
			return items.Count == 0 ? null : items[items.Count - 1];
		}

		/// <summary>Removes and returns the top value, null when empty.</summary>
		public object Pop()
		{
			if (items.Count == 0)
				return null;
			object value = items[items.Count - 1];
			items.RemoveAt(items.Count - 1);
			return value;
		}

		/// <summary>The directory of the script running now (the top of a path stack).</summary>
		public object GetDirectory()
		{
			return Peek();
		}

		/// <summary>The first directory pushed (the bottom of a path stack).</summary>
		public object GetRootPath()
		{
			return items.Count == 0 ? null : items[0];
		}

		public int Count()
		{
			return items.Count;
		}

		public int GetCount()
		{
			return items.Count;
		}

		public int Depth()
		{
			return items.Count;
		}

		public object Get(int index)
		{
			return items[index];
		}

		public void Set(object value, int index)
		{
			items[index] = value;
		}
	}
}
