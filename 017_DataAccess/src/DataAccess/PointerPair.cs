/*
 * Two pointer-sized native integers, laid out in sequence for interop.
 */
namespace DataAccess;

internal struct PointerPair {
	public nint First;

	public nint Second;

	static PointerPair() {
		QueryNormalizer2.RegisterResourceResolver();
	}
}
