/*
 * Translates between algorithm names and dotted object identifiers using one static table of
 * name/OID pairs. GetOid and GetName each scan the table linearly with exact, case-sensitive
 * string equality and return their input unchanged when it is null, empty or unmatched. Several
 * names share one OID, so GetName yields whichever of those names comes first in the table, and a
 * name-to-OID-to-name round trip need not return the original name.
 */
using System;

namespace App.Messaging {
    internal sealed class AlgorithmMapper {
        /// <summary>
        /// These public constants are not read by the lookup table, and some of them, such as the
        /// GCM, MGF1 and bare AES identifiers, have no table entry, so GetName returns those
        /// strings unchanged.
        /// </summary>
        public const string RsaEncryption = "1.2.840.113549.1.1.1";
        public const string Md2WithRsa = "1.2.840.113549.1.1.2";
        public const string Md4WithRsa = "1.2.840.113549.1.1.3";
        public const string Md5WithRsa = "1.2.840.113549.1.1.4";
        public const string Sha1WithRsa = "1.2.840.113549.1.1.5";
        public const string RsaOaepEncryptionSet = "1.2.840.113549.1.1.6";
        public const string Mgf1 = "1.2.840.113549.1.1.8";
        public const string Md2 = "1.2.840.113549.2.2";
        public const string Md4 = "1.2.840.113549.2.4";
        public const string Md5 = "1.2.840.113549.2.5";
        public const string Rc2Cbc = "1.2.840.113549.3.2";
        public const string Rc4 = "1.2.840.113549.3.4";
        public const string DesEde3Cbc = "1.2.840.113549.3.7";
        public const string Rc5CbcPad = "1.2.840.113549.3.9";
        public const string Sha1 = "1.3.14.3.2.26";
        public const string DesCbc = "1.3.14.3.2.7";
        public const string Aes = "2.16.840.1.101.3.4.1";
        public const string Aes128Gcm = "2.16.840.1.101.3.4.1.6";
        public const string Aes192Gcm = "2.16.840.1.101.3.4.1.26";
        public const string Aes256Gcm = "2.16.840.1.101.3.4.1.46";
        public const string Aes128Cbc = "2.16.840.1.101.3.4.1.2";
        public const string Aes192Cbc = "2.16.840.1.101.3.4.1.22";
        public const string Aes256Cbc = "2.16.840.1.101.3.4.1.42";
        public const string Sha256 = "2.16.840.1.101.3.4.2.1";
        public const string Sha384 = "2.16.840.1.101.3.4.2.2";
        public const string Sha512 = "2.16.840.1.101.3.4.2.3";
        public const string Sha224 = "2.16.840.1.101.3.4.2.4";
        public string Name = "";
        public string Oid = "";
        public AlgorithmMapper(string name, string oid) {
            this.Name = name;
            Oid = oid;
        }

        internal static string GetOid(string name) {
            // Null or empty input is handed back rather than looked up, so a null name yields null
            // instead of an exception.
            if (name == null || name.Length <= 0) {
                return name;
            }
            for (int index = 0; index < entries.Length; index++) {
                // String.Equals here is ordinal and case-sensitive: "SHA-256" maps to
                // 2.16.840.1.101.3.4.2.1, but "sha-256" matches nothing and comes back as given.
                if (name.Equals(entries[index].Name)) {
                    return entries[index].Oid;
                }
            }
            // An unmatched name passes through, so the caller cannot tell a missing entry from
            // input that was already an OID.
            return name;
        }

        internal static string GetName(string oid) {
            if (oid == null || oid.Length <= 0) {
                return oid;
            }
            for (int index = 0; index < entries.Length; index++) {
                // The first matching entry wins: the RC2 OID, shared by five entries, yields
                // "RC2", and the OID stored for "AESCBC128" yields "AES".
                if (oid.Equals(entries[index].Oid)) {
                    return entries[index].Name;
                }
            }
            return oid;
        }

        /// <summary>
        /// Entry order decides which name GetName returns for a shared OID, so reordering or
        /// inserting entries can change returned names; GetOid is unaffected because no name
        /// appears twice.
        /// </summary>
        private static AlgorithmMapper[] entries = new AlgorithmMapper[] {
            new AlgorithmMapper("RC2","1.2.840.113549.3.2"),
            new AlgorithmMapper("RC2CBC40","1.2.840.113549.3.2"),
            new AlgorithmMapper("RC2CBC64","1.2.840.113549.3.2"),
            new AlgorithmMapper("RC2CBC128","1.2.840.113549.3.2"),
            new AlgorithmMapper("SHA1","1.3.14.3.2.26"),
            new AlgorithmMapper("MD2","1.2.840.113549.2.2"),
            new AlgorithmMapper("MD5","1.2.840.113549.2.5"),
            new AlgorithmMapper("MD2RSA","1.2.840.113549.1.1.2"),
            new AlgorithmMapper("MD4RSA","1.2.840.113549.1.1.3"),
            new AlgorithmMapper("MD5RSA","1.2.840.113549.1.1.4"),
            new AlgorithmMapper("SHA1RSA","1.2.840.113549.1.1.5"),
            new AlgorithmMapper("RC2CBC","1.2.840.113549.3.2"),
            new AlgorithmMapper("RC4","1.2.840.113549.3.4"),
            new AlgorithmMapper("DES","1.3.14.3.2.7"),
            new AlgorithmMapper("3DES","1.2.840.113549.3.7"),
            new AlgorithmMapper("DESCBC","1.3.14.3.2.7"),
            new AlgorithmMapper("3DESCBC","1.2.840.113549.3.7"),
            new AlgorithmMapper("DES_EDE3_CBC","1.2.840.113549.3.7"),
            new AlgorithmMapper("AES","2.16.840.1.101.3.4.1.2"),
            new AlgorithmMapper("AESCBC128","2.16.840.1.101.3.4.1.2"),
            new AlgorithmMapper("AESCBC192","2.16.840.1.101.3.4.1.22"),
            new AlgorithmMapper("AESCBC256","2.16.840.1.101.3.4.1.42"),
            new AlgorithmMapper("SHA256","2.16.840.1.101.3.4.2.1"),
            new AlgorithmMapper("SHA-256","2.16.840.1.101.3.4.2.1"),
            new AlgorithmMapper("SHA384","2.16.840.1.101.3.4.2.2"),
            new AlgorithmMapper("SHA-384","2.16.840.1.101.3.4.2.2"),
            new AlgorithmMapper("SHA512","2.16.840.1.101.3.4.2.3"),
            new AlgorithmMapper("SHA-512","2.16.840.1.101.3.4.2.3"),
            new AlgorithmMapper("SHA224","2.16.840.1.101.3.4.2.4"),
            new AlgorithmMapper("SHA-224","2.16.840.1.101.3.4.2.4")
        };
    }
}
