/*
 * Holds one pointer-sized native integer handle for interop.
 */
namespace DataAccess;

internal struct PointerWrapper {
	public nint Handle;

	static PointerWrapper() {
		QueryNormalizer2.RegisterResourceResolver();
	}
}
