namespace App.Messaging
{
	/// <summary>
	/// The stack of elements an XML writer has open; index 0 is the outermost.
	/// </summary>
	internal sealed class XmlElementStack
	{
		private readonly ObjectList3 items = new ObjectList3();

		public int Size()
		{
			return items.Size();
		}

		public bool IsEmpty()
		{
			return items.Size() == 0;
		}

		public void Clear()
		{
			items.Clear();
		}

		public void Push(object item)
		{
			items.Add(item);
		}

		/// <summary>
		/// Removes the innermost element.
		/// </summary>
		public void Pop()
		{
			items.RemoveAt(items.Size() - 1);
		}

		public object Peek()
		{
			return items[items.Size() - 1];
		}

		public object Get(int index)
		{
			return items[index];
		}
	}
}
