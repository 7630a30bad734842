/*
 * A static constructor sets the fields r, B and l, inherited from gIa, to 0, 1 and 2.
 */
namespace sm190j {
	using System.Runtime.CompilerServices;

	internal sealed class gHu : gIa {
		static gHu() {
			r = 0;
			B = 1;
			l = 2;
		}
	}
}
