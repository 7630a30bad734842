using System.Collections;

namespace App.Messaging
{
	/// <summary>A list of objects (paths, names, counts) read by position and searched by value.</summary>
	internal class ObjectList2 : ArrayList
	{
		public object Get(int index)
		{
			return this[index];
		}

		public int GetCount()
		{
			return Count;
		}
	}
}
