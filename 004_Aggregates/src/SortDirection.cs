/*
 * The static constructor sets three static members of SortStateBase to 0, 1 and 2.
 */
namespace Aggregates {
	using System.Windows.Forms;

	internal sealed class SortDirection : SortStateBase {
		static SortDirection() {
			V = 0;
			d = 1;
			G = 2;
		}
	}
}
