/*
 * A static constructor sets the fields F, K and X, inherited from aHP, to 0, 1 and 2.
 */
namespace sm190j {
	using System.Runtime.CompilerServices;

	internal sealed class afI : aHP {
		static afI() {
			F = 0;
			K = 1;
			X = 2;
		}
	}
}
