/*
 * Wraps an int counter that several threads can atomically advance or replace.
 */
using System.Threading;

namespace DataAccess
{
	internal sealed partial class PageCursor
	{
		private int value;

		public PageCursor(int a)
		{
			value=a;
		}

		public PageCursor() : this(0)
		{
		}

		public int GetValue()
		{
			return value;
		}

		public int Advance()
		{
			// Returns the value before the increment, so a new cursor yields 0 first.
			return Interlocked.Increment(ref value)-1;
		}

		public void SetValue(int a)
		{
			Interlocked.Exchange(ref value, a);
		}
	}
}
