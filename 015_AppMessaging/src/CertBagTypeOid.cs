/*
 * Object identifier element holding a CertificateBag's certificate type.
 */
namespace App.Messaging {
    internal sealed class CertBagTypeOid : ObjectIdentifierElement {
        public CertBagTypeOid(){
        }
    }
}
