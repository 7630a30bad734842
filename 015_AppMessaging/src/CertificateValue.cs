/*
 * Octet string element into which CertificateBag decodes an X.509 certificate value.
 */
namespace App.Messaging {
    internal sealed class CertificateValue : OctetStringElement {
        public CertificateValue(){
        }
    }
}
