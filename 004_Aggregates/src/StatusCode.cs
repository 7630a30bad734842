/*
 * The static constructor sets three static members of StatusCodeBase to 0, 1 and 2.
 */
namespace Aggregates {
	using System.Windows.Forms;

	internal sealed class StatusCode : StatusCodeBase {
		static StatusCode() {
			p = 0;
			E = 1;
			N = 2;
		}

	}
}
