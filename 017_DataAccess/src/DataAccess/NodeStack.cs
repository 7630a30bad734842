#region using directives

using System;
#endregion

namespace DataAccess
{
	/// <summary>
	/// Last-in-first-out stack over an ItemList whose final index is the top.
	/// </summary>
	internal sealed class NodeStack
	{
		public void Append(object item)
		{
			stack.Add(item);
		}

		// Detach the top-most object on the Stack from it, returning the object being removed
		public object Pop()
		{
			object result;

			if (this.IsEmpty())
			{
				throw new AppException(3501, ReturnValueCommand.DecodeTableEntry(1079326221, 8, 6, 10L));
			}
			else
			{
				// Read the top before removing it, because Count() drops by one after RemoveIndex.
				result = stack.GetValueAt(this.Count() - 1);
				stack.RemoveIndex(this.Count() - 1);
			}

			return result;
		}

		// Return an object without detacthing it from the Stack
		public object Peek()
		{
			object result;
			// An empty stack throws the same error code as Pop rather than returning null.
			if (this.IsEmpty())
				throw new AppException(3501, ReturnValueCommand.DecodeTableEntry(1079326221, 25, 6, 8L));
			else
				result = stack.GetValueAt(this.Count() - 1);
			return result;
		}

		// Return a count the number of entries on the Stack
		public int Count()
		{
			return stack.CountItems();
		}

		// Return True if the Stack is empty
		public bool IsEmpty()
		{
			return (this.Count() == 0);
		}

		// Clear the Stack
		public void Clear()
		{
			stack.Clear();
		}

		/// <summary>
		/// Index counts down from the top: 0 is the top, and with 5 items index 1 reads position 3.
		/// </summary>
		public object PeekAt(int index)
		{
			/*reverse*/
			return stack.GetValueAt(this.Count() - index - 1);
		}

		private ItemList stack = new ItemList();
	}
}
