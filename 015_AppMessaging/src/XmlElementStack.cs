namespace App.Messaging
{
	/// <summary>
	/// The stack of elements an XML writer has open; index 0 is the outermost.
	/// </summary>
	internal sealed class XmlElementStack
	{
		private readonly ObjectList3 items = new ObjectList3();

		public int Q()
		{
			return items.Size();
		}

		public bool t()
		{
			return items.Size() == 0;
		}

		public void u()
		{
			items.Clear();
		}

		public void y(object item)
		{
			items.Add(item);
		}

		/// <summary>
		/// Removes the innermost element.
		/// </summary>
		public void y()
		{
			items.RemoveAt(items.Size() - 1);
		}

		public object M()
		{
			return items[items.Size() - 1];
		}

		public object H(int index)
		{
			return items[index];
		}
	}
}
