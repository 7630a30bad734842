/*
 * Supplies a factory method whose result is always a null IProviderContext.
 */
namespace DataAccess {
    internal static class NullFactory {
        public static IProviderContext CreateNullValue() {
            return null;
        }
    }
}
