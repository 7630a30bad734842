using MelmeTro.core.j2cs;

namespace DataAccess
{
	/// <summary>
	/// The settings and script directories of a script request (the rest of FeedContext waits in
	/// FeedContext.cs): what the file services and ConfigParser's path rules read of it.
	/// </summary>
	internal sealed partial class FeedContext
	{
		public ConnectionSettings3 ResultState = new ConnectionSettings3();
		/// <summary>The script directories; the top is the one running now, the bottom the root.</summary>
		public PathStack Options = new PathStack();

		private static object Peek(JavaArrayList stack)
		{
			return stack.Count == 0 ? null : stack[stack.Count - 1];
		}

		private static object Pop(JavaArrayList stack)
		{
			if (stack.Count == 0)
				return null;
			object value = stack[stack.Count - 1];
			stack.RemoveAt(stack.Count - 1);
			return value;
		}

		/// <summary>A stack of script directories.</summary>
		internal sealed class PathStack
		{
			private JavaArrayList items = new JavaArrayList();

			public void Push(object value)
			{
				this.items.Add(value);
			}

			public object Pop()
			{
				return FeedContext.Pop(this.items);
			}

			/// <summary>The directory of the script running now.</summary>
			public object GetValue()
			{
				return FeedContext.Peek(this.items);
			}

			public object ႠႠ()
			{
				return FeedContext.Peek(this.items);
			}

			/// <summary>The first directory pushed.</summary>
			public object GetRootPath()
			{
				return this.items.Count == 0 ? null : this.items[0];
			}
		}
	}
}
