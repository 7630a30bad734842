/*
 * Keeps a total and the last percent computed from it; ComputePercent keeps the previous value, -1
 * after Reset, unless total and done are positive.
 */
namespace App.Messaging
{
	internal sealed class ProgressTracker2
	{
		public void SetTotal(long total)
		{
			this.Total = total;
		}

		public void Reset()
		{
			this.Total = 0L;
			this.percent = -1;
		}

		internal int ComputePercent(long done)
		{
			if (this.Total > 0L && done > 0L)
			{
				this.percent = (int)(100L * done / this.Total);
			}
			return this.percent;
		}

		internal long Total;

		private int percent = -1;
	}
}
