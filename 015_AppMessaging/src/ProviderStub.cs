/*
 * Declares an empty internal class holding only a parameterless constructor.
 */
namespace App.Messaging {
    internal class ProviderStub {
        public ProviderStub() {
        }
    }
}
