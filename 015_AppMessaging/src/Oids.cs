/*
 * Maps between dotted object-identifier strings, short digest names and RSA padding labels,
 * keeping the identifiers as named string constants. Every mapping method walks an if-else chain
 * of whole-string comparisons, so an identifier matches only when its text is identical, with no
 * prefix or numeric matching. The hash-name pair translates six digest identifiers in both
 * directions and throws on anything else. The two padding methods fall back to PKCS #1 v1.5 labels
 * for any unmatched input, and GetSymmetricKeySize signals an unknown cipher with -1 instead of
 * throwing.
 */
using System;
namespace App.Messaging {
    internal sealed class Oids {
        /// <summary>
        /// The methods below match these values as exact text, so two spellings of the same
        /// identifier, such as one with a trailing space, are treated as different.
        /// </summary>
        public const string DsaAlgorithm = "1.2.840.10040.4.1";

        public const string DsaWithSha1 = "1.2.840.10040.4.3";

        public const string RsaEncryption = "1.2.840.113549.1.1.1";

        public const string RsaWithMd2 = "1.2.840.113549.1.1.2";

        public const string RsaWithMd5 = "1.2.840.113549.1.1.4";

        public const string RsaWithSha1 = "1.2.840.113549.1.1.5";

        public const string RsaMgf1 = "1.2.840.113549.1.1.8";

        public const string RsaPSpecified = "1.2.840.113549.1.1.9";

        public const string RsaPss = "1.2.840.113549.1.1.10";

        public const string RsaWithSha256 = "1.2.840.113549.1.1.11";

        public const string RsaWithSha384 = "1.2.840.113549.1.1.12";

        public const string RsaWithSha512 = "1.2.840.113549.1.1.13";

        public const string RsaWithSha224 = "1.2.840.113549.1.1.14";

        public const string RsaOaep = "1.2.840.113549.1.1.7";

        public const string EcPublicKey = "1.2.840.10045.2.1";

        public const string EcSignatureSha1 = "1.2.840.10045.4.1";

        public const string EcdsaWithSha224 = "1.2.840.10045.4.3.1";

        public const string EcdsaWithSha256 = "1.2.840.10045.4.3.2";

        public const string EcdsaWithSha384 = "1.2.840.10045.4.3.3";

        public const string EcdsaWithSha512 = "1.2.840.10045.4.3.4";

        public const string Ed25519 = "1.3.101.112";

        public const string Ed448 = "1.3.101.113";

        public const string PkcsData = "1.2.840.113549.1.7.1";

        public const string PkcsEnvelopedData = "1.2.840.113549.1.7.3";

        public const string PkcsSignedData = "1.2.840.113549.1.7.2";

        public const string PkcsEncryptedData = "1.2.840.113549.1.7.6";

        public const string UnstructuredName = "1.2.840.113549.1.9.2";

        public const string ContentTypeAttr = "1.2.840.113549.1.9.3";

        public const string MessageDigestAttr = "1.2.840.113549.1.9.4";

        public const string SigningTimeAttr = "1.2.840.113549.1.9.5";

        public const string PkcsAttrEight = "1.2.840.113549.1.9.8";

        public const string SmimeCapabilitiesAttr = "1.2.840.113549.1.9.15";

        public const string SmimeSigningCertAttr = "1.2.840.113549.1.9.16.2.12";

        public const string SmimeCompressionAttr = "1.2.840.113549.1.9.16.3.8";

        public const string FriendlyNameAttr = "1.2.840.113549.1.9.20";

        public const string LocalKeyIdAttr = "1.2.840.113549.1.9.21";

        public const string X509CertBagOid = "1.2.840.113549.1.9.22.1";

        public const string PbeWithSha1And128Rc4 = "1.2.840.113549.1.12.1.1";

        public const string PbeWithSha1And40Rc4 = "1.2.840.113549.1.12.1.2";

        public const string PbeWithSha1And3KeyTripleDes = "1.2.840.113549.1.12.1.3";

        public const string PbeWithSha1And2KeyTripleDes = "1.2.840.113549.1.12.1.4";

        public const string PbeWithSha1And128Rc2 = "1.2.840.113549.1.12.1.5";

        public const string PbeWithSha1And40Rc2 = "1.2.840.113549.1.12.1.6";

        public const string KeyBagOid = "1.2.840.113549.1.12.10.1.1";

        public const string ShroudedKeyBagOid = "1.2.840.113549.1.12.10.1.2";

        public const string CertBagOid = "1.2.840.113549.1.12.10.1.3";

        /// <summary>
        /// Md5Hash, Sha1Hash and the Sha256Hash to Sha224Hash constants further down are the six
        /// identifiers GetHashNameFromOid and GetHashOidFromName translate; adding a digest means
        /// adding a branch to both methods so the two stay inverse.
        /// </summary>
        public const string Md5Hash = "1.2.840.113549.2.5";

        public const string Rc2Cbc = "1.2.840.113549.3.2";

        public const string Rc4Cipher = "1.2.840.113549.3.4";

        public const string TripleDesCbc = "1.2.840.113549.3.7";

        public const string MicrosoftLocalKeySet = "1.3.6.1.4.1.311.17.1";

        public const string MicrosoftUserPrincipal = "1.3.6.1.4.1.311.20.2.3";

        public const string MicrosoftSidExtension = "1.3.6.1.4.1.311.25.1";

        public const string PkixCertificateExt = "1.3.6.1.5.5.7.12.3";

        public const string DesCbc = "1.3.14.3.2.7";

        public const string Sha1Hash = "1.3.14.3.2.26";

        public const string Sha1WithRsa = "1.3.14.3.2.29";

        public const string Sha256Hash = "2.16.840.1.101.3.4.2.1";

        public const string Sha384Hash = "2.16.840.1.101.3.4.2.2";

        public const string Sha512Hash = "2.16.840.1.101.3.4.2.3";

        public const string Sha224Hash = "2.16.840.1.101.3.4.2.4";

        /// <summary>
        /// AesAlgorithm is textually the prefix of the three Aes*Cbc values, but because matching
        /// is on whole strings GetSymmetricKeySize returns -1 for it.
        /// </summary>
        public const string AesAlgorithm = "2.16.840.1.101.3.4.1";

        public const string Aes128Cbc = "2.16.840.1.101.3.4.1.2";

        public const string Aes192Cbc = "2.16.840.1.101.3.4.1.22";

        public const string Aes256Cbc = "2.16.840.1.101.3.4.1.42";

        public const string CommonNameAttr = "2.5.4.3";

        public const string SurnameAttr = "2.5.4.4";

        public const string SerialNumberAttr = "2.5.4.5";

        public const string CountryAttr = "2.5.4.6";

        public const string LocalityAttr = "2.5.4.7";

        public const string StateAttr = "2.5.4.8";

        public const string StreetAttr = "2.5.4.9";

        public const string OrganizationAttr = "2.5.4.10";

        public const string OrgUnitAttr = "2.5.4.11";

        public const string TitleAttr = "2.5.4.12";

        public const string PostalCodeAttr = "2.5.4.17";

        public const string GivenNameAttr = "2.5.4.42";

        public const string InitialsAttr = "2.5.4.43";

        public const string OrgIdAttr = "2.5.4.97";

        public const string UidAttr = "0.9.2342.19200300.100.1.1";

        public const string MailAttr = "0.9.2342.19200300.100.1.3";

        public const string EmailAddressAttr = "1.2.840.113549.1.9.1";

        public const string DomainComponentAttr = "0.9.2342.19200300.100.1.25";

        public const string SubjectKeyIdExt = "2.5.29.14";

        public const string KeyUsageExt = "2.5.29.15";

        public const string SubjectAltNameExt = "2.5.29.17";

        public const string BasicConstraintsExt = "2.5.29.19";

        public const string CrlDistributionExt = "2.5.29.31";

        public const string CertificatePoliciesExt = "2.5.29.32";

        public const string AuthorityKeyIdExt = "2.5.29.35";

        public const string ExtendedKeyUsageExt = "2.5.29.37";

        public const string ExtensionRequestAttr = "1.2.840.113549.1.9.14";

        /// <summary>
        /// The last four constants are scheme labels rather than dotted identifiers; they are what
        /// GetKeyEncryptionPadding and GetSignaturePadding return.
        /// </summary>
        public const string RsaesOaepPadding = "RSAES-OAEP";

        public const string RsaesPkcs1Padding = "RSAES-PKCS1-v1_5";

        public const string RsaPssPadding = "RSASSA-PSS";

        public const string RsaPkcs1Padding = "RSASSA-PKCS1-v1_5";
        /// <summary>
        /// Translates a digest identifier to a lowercase name by exact, case-sensitive comparison,
        /// since string.Equals(string) compares ordinally. A null oid throws NullReferenceException
        /// at the first Equals call rather than reaching the CodedException. Example:
        /// Oids.Sha256Hash gives "sha256", and passing that result to GetHashOidFromName gives
        /// Oids.Sha256Hash back.
        /// </summary>
        public static string GetHashNameFromOid(string oid){
            if (oid.Equals(Oids.Md5Hash)) {
                return "md5";
            }
            else if (oid.Equals(Oids.Sha1Hash)) {
                return "sha1";
            }
            else if (oid.Equals(Oids.Sha256Hash)) {
                return "sha256";
            }
            else if (oid.Equals(Oids.Sha384Hash)) {
                return "sha384";
            }
            else if (oid.Equals(Oids.Sha512Hash)) {
                return "sha512";
            }
            else if (oid.Equals(Oids.Sha224Hash)) {
                return "sha224";
            }
            // Reached for every other string, including signature identifiers such as
            // RsaWithSha256 or EcdsaWithSha256, because only bare digest identifiers are listed
            // above.
            throw new CodedException("Unknown hash oid:"+oid);
        }
        /// <summary>
        /// Inverse of GetHashNameFromOid: the name is compared through StringUtil2.EqualsIgnoreCase
        /// against the same six lowercase literals that method returns, so its results can be
        /// passed straight back in. Any name outside those six falls to the else branch and throws.
        /// </summary>
        public static string GetHashOidFromName(string name){
            if (StringUtil2.EqualsIgnoreCase(name, "md5")) {
                return Oids.Md5Hash;
            }
            else if (StringUtil2.EqualsIgnoreCase(name, "sha1")) {
                return Oids.Sha1Hash;
            }
            else if (StringUtil2.EqualsIgnoreCase(name, "sha256")) {
                return Oids.Sha256Hash;
            }
            else if (StringUtil2.EqualsIgnoreCase(name, "sha384")) {
                return Oids.Sha384Hash;
            }
            else if (StringUtil2.EqualsIgnoreCase(name, "sha512")) {
                return Oids.Sha512Hash;
            }
            else if (StringUtil2.EqualsIgnoreCase(name, "sha224")) {
                return Oids.Sha224Hash;
            }
            else {
                throw new CodedException("Unknown hash oid:" + name);
            }
        }
        /// <summary>
        /// Only an exact match on RsaOaep selects the OAEP label; every other input, including
        /// RsaEncryption, an unrelated identifier or an unknown string, gets the PKCS #1 v1.5
        /// encryption label, so this method never reports an unknown identifier. A null oid throws
        /// NullReferenceException.
        /// </summary>
        public static string GetKeyEncryptionPadding(string oid) {
            if (oid.Equals(Oids.RsaOaep)) {
                return Oids.RsaesOaepPadding;
            }
            else {
                return Oids.RsaesPkcs1Padding;
            }
        }
        /// <summary>
        /// Same shape as GetKeyEncryptionPadding: RsaPss yields the PSS label and everything else,
        /// such as RsaWithSha256, yields the PKCS #1 v1.5 signature label.
        /// </summary>
        public static string GetSignaturePadding(string oid) {
            if (oid.Equals(Oids.RsaPss)) {
                return Oids.RsaPssPadding;
            }
            else {
                return Oids.RsaPkcs1Padding;
            }
        }
        /// <summary>
        /// Gives a fixed key size per cipher identifier by exact match; the AES values follow the
        /// sizes in the constant names, e.g. Aes192Cbc gives 192, while Rc2Cbc and Rc4Cipher each
        /// give 128 and DesCbc gives 64.
        /// </summary>
        public static int GetSymmetricKeySize(string oid){
            if (oid.Equals(Oids.Rc2Cbc)) {
                return 128;
            }
            else if (oid.Equals(Oids.TripleDesCbc)) {
                return 192;
            }
            else if (oid.Equals(Oids.DesCbc)) {
                return 64;
            }
            else if (oid.Equals(Oids.Rc4Cipher)) {
                return 128;
            }
            else if (oid.Equals(Oids.Aes128Cbc)) {
                return 128;
            }
            else if (oid.Equals(Oids.Aes192Cbc)) {
                return 192;
            }
            else if (oid.Equals(Oids.Aes256Cbc)) {
                return 256;
            }
            // Unmatched identifiers, including AesAlgorithm and every non-cipher constant, return
            // -1 rather than throwing, so callers must test for it before using the value as a
            // size.
            return -1;
        }
        public Oids(){
        }
    }
}
