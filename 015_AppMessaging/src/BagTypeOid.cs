/*
 * Object identifier element holding a SafeBag's type.
 */
namespace App.Messaging {
    internal sealed class BagTypeOid : ObjectIdentifierElement {
        public BagTypeOid() {
        }
    }
}
