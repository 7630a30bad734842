/*
 * Row-state codes Unchanged 0, Modified 1 and Deleted 2, set once in the static constructor.
 */
namespace Aggregates {

	internal sealed class RowState: StatusBase {
		internal static readonly int Unchanged;
		internal static readonly int Modified;
		internal static readonly int Deleted;

		static RowState() {
			Unchanged = 0;
			Modified = 1;
			Deleted = 2;
		}
	}
}
