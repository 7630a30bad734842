/*
 * A RankedValue with format code -99 and a counter that starts at zero and rises by one per
 * Increment call.
 */
namespace App.Messaging
{
	internal class CountingValue : RankedValue
	{
		private long count;

		public CountingValue(object value)
			: base(value, -99)
		{
		}

		public void Increment()
		{
			count++;
		}

		public long GetCount()
		{
			return count;
		}
	}
}
