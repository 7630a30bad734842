/*
 * Turns progress counts into whole percentages of a stored total, and fetches a row's provider
 * factory after a key check.
 */
using System.Data;
using System.Data.Common;
namespace DataAccess
{
	internal sealed class ProgressTracker2
	{
		public ProgressTracker2()
		{
			this.Total = 0L;
			this.state.Value = -1;
		}

		/// <summary>
		/// If either value is not positive, the last result is returned (-1 at first); 50 of 200
		/// gives 25.
		/// </summary>
		internal int ComputePercent(long current)
		{
			bool flag = this.Total <= 0L || current <= 0L;
			if (!flag)
			{
				this.state.Value = (int)(100L * current / this.Total);
			}
			return this.state.Value;
		}

		internal static DbProviderFactory GetProviderFactory<T0>(T0 row, int keyA, short keyB) where T0 : DataRow
		{
			// Returns a factory only when keyA XOR keyB equals 71, else null.
			bool flag = (keyA ^ (int)keyB) - 71 == 0;
			return flag ? DbProviderFactories.GetFactory(row) : null;
		}

		internal long Total;

		private NetworkUtilities.ParseState state;
	}
}
