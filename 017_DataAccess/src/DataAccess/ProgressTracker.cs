/*
 * Computes a percentage of a total set through SetTotal, caching the last result in state, and
 * also trims ArrayList items in a static helper.
 */
using System;
using System.Collections;

namespace DataAccess
{
	internal class ProgressTracker
	{
		internal long Total;

		private NetworkUtilities.ParseState state;

		public void SetTotal(long a)
		{
			this.Total = a;
		}

		/// <summary>
		/// Keeps the previous value when Total or a is not positive, so it returns -1 before any
		/// valid call; e.g. Total 200, a 50 gives 5000 / 200 = 25.
		/// </summary>
		internal int ComputePercent(long a)
		{
			bool flag = this.Total <= 0L || a <= 0L;
			if (!flag)
			{
				long num = 100L * a;
				long x = this.Total;
				this.state.Value = (int)(num / x);
			}
			return this.state.Value;
		}

		public ProgressTracker()
		{
			this.Total = 0L;
			this.state.Value = -1;
		}

		internal static void PurgeItem<T0>(T0 a, int b, short c, char d) where T0 : ArrayList
		{
			int count = (c ^ d) - 90;
			for (int i = 0; i != count; i++)
			{
				// Each removal at b shifts later items down, so consecutive items go.
				a.RemoveAt(b);
			}
		}

		internal sealed class Range
		{
			internal nint Low;

			internal nint High;
		}

		internal sealed class StateFlags
		{
			internal bool IsReady;

			internal bool IsClosed;

			internal int Attempts;
		}
	}
}
