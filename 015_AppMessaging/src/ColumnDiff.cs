/*
 * Pairs a source column with its matched target column and a bit mask of their differences, which
 * HasFlag tests against a given mask.
 */
using EvdeFen.Sql;

namespace App.Messaging {

	///
	 /// <summary>
	 /// The result set structure change information class.
	 /// </summary>
	 ///
	internal sealed class ColumnDiff {
		public const int FlagNone = 0;
		public const int FlagSize = 1;
		public const int FlagType = 2;
		public const int FlagName = 4;
		public ColumnInfo Source;
		public ColumnInfo Target;
		public int Flags;

		public ColumnDiff(ColumnInfo source, ColumnInfo target, int flags) {
			Source = source;
			Target = target;
			Flags = flags;
		}

		public bool HasFlag(int flag) {
			// True when any bit is shared: Flags 6 with flag 2 gives 6 & 2 = 2.
			return (Flags & flag) > 0;
		}
	}
}
