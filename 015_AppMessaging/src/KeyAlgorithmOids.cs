/*
 * Dotted OID constants; both RSA key encoders write RsaEncryptionOid into their algorithm
 * identifier.
 */
namespace App.Messaging
{
internal sealed class KeyAlgorithmOids {
internal const string RsaEncryptionOid = "1.2.840.113549.1.1.1";
internal const string DsaOid = "1.2.840.10040.4.1";
internal const string EcOid = "1.2.840.10045.2.1";
public KeyAlgorithmOids() {
}
}
}
