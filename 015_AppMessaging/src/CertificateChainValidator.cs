/*
 * Runs certificate chain checks through CertificateProvider and builds a list of root-store
 * subject names as DER-encoded names. Validate passes this instance to the provider and returns
 * only what the chain callbacks leave in the validationResult and trusted fields while
 * ListCertificates runs. GetCertificates fills the roots dictionary once by exporting the "Root"
 * store under two store types. AddRootIfMissing stores one encoded name per subject in that
 * dictionary, and BuildDistinguishedName uses the key-to-OID table from InitOidMap to turn the
 * subject text into ASN.1. The trusted list and the TLS option flags stay in fields between calls.
 */
using System;
using System.Collections;

namespace App.Messaging
{
    internal sealed class CertificateChainValidator : ExportLogger
    {
        public const int MaxDepth = 279;

        /// <summary>
        /// Validate returns this field without clearing it first, so it holds whatever the most
        /// recent CheckChainElement call stored.
        /// </summary>
        private int validationResult;
        /// <summary>
        /// Null until the first GetCertificates call, and AddRootIfMissing writes into it, so that
        /// call has to come first.
        /// </summary>
        private CloneableDictionary roots;
        private CloneableDictionary oidMap;
        /// <summary>
        /// Flag value 16 lets a self-signed element whose only chain error is 32 pass.
        /// </summary>
        private int options;
        private ObjectList trustedCertificates;
        /// <summary>
        /// Once true, CheckChainElement ignores further elements; Validate clears it at the start
        /// of each run.
        /// </summary>
        private bool trusted;

        public const int DefaultSubtreeDepth = 22;

        public const string CommonNameOid = "2.5.4.3";
        public const string SerialNumberOid = "2.5.4.5";
        public const string CountryOid = "2.5.4.6";
        public const string LocalityOid = "2.5.4.7";
        public const string StateOid = "2.5.4.8";
        public const string StreetOid = "2.5.4.9";
        public const string OrganizationOid = "2.5.4.10";
        public const string OrganizationalUnitOid = "2.5.4.11";
        public const string TitleOid = "2.5.4.12";
        public const string PostalCodeOid = "2.5.4.17";
        public const string UserIdOid = "0.9.2342.19200300.100.1.1";
        public const string RfcMailboxOid = "0.9.2342.19200300.100.1.3";
        public const string EmailAddressOid = "1.2.840.113549.1.9.1";
        public const string DomainComponentOid = "0.9.2342.19200300.100.1.25";
        public const string UnstructuredNameOid = "1.2.840.113549.1.9.2";
        public const string UnstructuredAddressOid = "1.2.840.113549.1.9.8";

        public const int BlockSize = 16;

        public int GetSystemCaBundle(CertificateHolder pCertificate)
        {
            // Uses a fixed semicolon-separated list of four CA bundle file paths as the store.
            return Validate(pCertificate, "/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem");
        }

        public int ValidateWithDepth(CertificateHolder pCertificate, string pStore, int pTLSOptions)
        {
            // Validate does not reset options, so these flags also apply to later plain Validate
            // calls.
            options = pTLSOptions;
            return Validate(pCertificate, pStore);
        }

        public int Validate(CertificateHolder pCertificate, string pStore)
        {
            // Cleared on every call so a trust decision from an earlier validation doesn't cut
            // this chain short.
            trusted = false;
            CertificateProvider processor = new CertificateProvider(this, this, true);
            processor.SetCaBundlePaths(pStore);
            processor.SetCertificate(pCertificate);
            processor.ListCertificates();
            return validationResult;
        }

        public void SetTrustedCertificates(ObjectList pCertificates)
        {
            trustedCertificates = pCertificates;
        }

        public ObjectList GetCertificates()
        {
            // Roots are loaded only once and later calls return the cached entries. The OID table
            // is built first because BuildDistinguishedName needs it.
            if (roots == null)
            {
                InitOidMap();
                CertificateProvider processor = new CertificateProvider(this, this);
                roots = new CloneableDictionary();
                processor.useInternalApi = true;
                processor.SetStoreBytes(StringUtil2.GetAsciiBytes("Root"));
                processor.SetStoreType(1);
                processor.ExportStoreAsText();
                // Clears provider state between two exports of the same "Root" store, first with
                // store type 1 and then with type 0. Both exports feed the same dictionary keyed
                // by subject, so a subject seen in both appears once.
                processor.ResetState();
                processor.SetStoreBytes(StringUtil2.GetAsciiBytes("Root"));
                processor.SetStoreType(0);
                processor.ExportStoreAsText();
            }
            // Returns a new list of the dictionary's values, which are encoded name byte arrays.
            var certs = new ObjectList();
            IEnumerator e = Platform.GetKeysEnumerator(roots);
            while (e.MoveNext())
            {
                certs.Add(Platform.GetValue(roots, e.Current));
            }
            return certs;
        }

        public void CheckChainElement(byte[] pCertRaw, string pSubject, string pIssuer, string pKeyParams, int pChainErrors, int pDepth)
        {
            if (trusted)
            {
                return;
            }
            // Each element overwrites the result, so the value returned is the one from the last
            // element reported, unless a trusted match set trusted.
            validationResult = pChainErrors;
            // Example: with options 16, an element whose subject equals its issuer and whose error
            // code is exactly 32 ends with result 0; any other code is kept.
            if ((options & 16) == 16 && pSubject.Equals(pIssuer) && pChainErrors == 32)
            {
                validationResult = 0;
            }
            if (trustedCertificates != null && !trusted)
            {
                for (int i = 0; i < trustedCertificates.Size(); i++)
                {
                    CertificateHolder cert = (CertificateHolder)trustedCertificates.ElementAt(i);
                    // An exception while checking one trusted entry is swallowed, so that entry
                    // counts as no match and the loop goes on.
                    try
                    {
                        // First test: this element is the same certificate as a trusted one,
                        // compared by subject, issuer, serial and MD5 fingerprint.
                        if (MatchesCertificate(pCertRaw, pSubject, pIssuer, pKeyParams, cert))
                        {
                            trusted = true;
                            validationResult = 0;
                            break;
                        }
                        // Second test: the element is issued by a trusted certificate, meaning its
                        // issuer equals the trusted subject and its signature verifies with that
                        // certificate.
                        if (cert.GetSubjectName().Equals(pIssuer) && KeyCodec.VerifySignature(new CertificateHolder(pCertRaw).GetRawCertBytes(), cert.GetRawCertBytes()))
                        {
                            trusted = true;
                            validationResult = 0;
                            break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public void AddRootIfMissing(byte[] pCertRaw, string pSubject, string pIssuer, string pKeyParams, bool pIsSelfSigned)
        {
            // The first name stored for a subject is kept and later reports of the same subject
            // are ignored.
            if (!roots.ContainsKey(pSubject))
            {
                Platform.SetValue(roots, pSubject, BuildDistinguishedName(pSubject));
            }
        }

        public void OnChainStart(int c, string s)
        {
        }

        public void OnChainDepth(string pExtInfo, int pAlert, string pSendProtoMsg, int pDepth)
        {
        }

        public void OnChainEnd(string pIssuer)
        {
        }

        /// <summary>
        /// Parses text such as CN=a, O="b, c" into a DER SEQUENCE of SETs, one attribute per
        /// key=value pair, in the order written. Example: "CN=a,O=b" emits CN/a when the comma is
        /// read and O/b at the last character.
        /// </summary>
        private byte[] BuildDistinguishedName(string name)
        {
            Asn1Writer result = new Asn1Writer();

            var key = new TextBuffer2();
            var val = new TextBuffer2();

            var isKeyState = true;
            var isQuoted = false;
            var isSearching = false;

            // Three states: key (spaces dropped), value, and quoted value, where commas and spaces
            // are kept and the quote marks themselves are dropped.
            for (int i = 0; i < name.Length; ++i)
            {
                char c = name[i];
                if (isKeyState)
                {
                    if (c == '=')
                    {
                        isKeyState = false;
                    }
                    else if (c != ' ')
                    {
                        key.Append(c);
                    }
                }
                else
                {
                    if (isQuoted)
                    {
                        if (c == '"')
                        {
                            isQuoted = false;
                        }
                        else
                        {
                            val.Append(c);
                        }
                    }
                    else if (c == '"')
                    {
                        isQuoted = true;
                    }
                    else if (c == ',')
                    {
                        // A comma outside quotes ends the pair, and the pair is emitted in this
                        // same iteration below.
                        isKeyState = true;
                        isSearching = true;
                    }
                    else
                    {
                        val.Append(c);
                    }

                    // The last character also ends the pair, so no trailing comma is needed. A
                    // name that ends while still reading a key emits nothing for that key.
                    if (i == name.Length - 1)
                    {
                        isSearching = true;
                    }

                    if (isSearching)
                    {
                        Asn1Writer entry = BuildAttribute(key.Get(), val.Get());
                        Asn1Writer item = KeyValueItem(entry);
                        result.Append(item);
                        // Both buffers are emptied for the next pair. Spaces after a comma are
                        // dropped because they are read in key state.
                        val.SetLength(0);
                        key.SetLength(0);
                        isSearching = false;
                    }
                }
            }
            // 48 is the ASN.1 SEQUENCE tag, which wraps all the SETs; an empty name gives an empty
            // SEQUENCE.
            result.MarkConstructed(48);
            return result.AsBytes();
        }

        private Asn1Writer KeyValueItem(Asn1Writer pValue)
        {
            Asn1Writer v = new Asn1Writer();
            // 49 is the ASN.1 SET tag, and each attribute gets its own one-element SET.
            v.MarkConstructed(49);
            v.Append(pValue);
            return v;
        }

        private Asn1Writer BuildAttribute(string key, string v)
        {
            Asn1Writer entry = new Asn1Writer();
            string oid = GetOid(key);
            // 6 is the ASN.1 OBJECT IDENTIFIER tag; the value follows as Latin-1 bytes with the
            // tag from GetStringTag.
            entry.BuildOID(oid, 6);
            entry.AppendString(StringUtil2.GetLatin1Bytes(v), GetStringTag(oid));
            entry.Complete();
            return entry;
        }

        private string GetOid(string pKey)
        {
            string oid = (string)Platform.GetValue(oidMap, pKey);
            if (oid == null)
            {
                // A key missing from the table is used as the OID text itself, so a dotted OID
                // written as the key passes through unchanged.
                oid = pKey;
            }
            return oid;
        }

        private int GetStringTag(string pKey)
        {
            // In ASN.1, 19 is PrintableString, 22 is IA5String and 12 is UTF8String. Country,
            // serial number and unstructured address get 19; email, mailbox, domain component and
            // unstructured name get 22; every other OID gets 12.
            if (pKey.Equals(CountryOid) || pKey.Equals("2.5.4.5") || pKey.Equals(UnstructuredAddressOid))
            {
                return 19;
            }
            if (pKey.Equals(EmailAddressOid) || pKey.Equals("0.9.2342.19200300.100.1.25") || pKey.Equals(RfcMailboxOid) || pKey.Equals("1.2.840.113549.1.9.2"))
            {
                return 22;
            }
            return 12;
        }

        private void InitOidMap()
        {
            oidMap = new CloneableDictionary();
            Platform.SetValue(oidMap, "E", EmailAddressOid);
            Platform.SetValue(oidMap, "DC", "0.9.2342.19200300.100.1.25");
            Platform.SetValue(oidMap, "CN", "2.5.4.3");
            Platform.SetValue(oidMap, "C", CountryOid);
            Platform.SetValue(oidMap, "L", LocalityOid);
            Platform.SetValue(oidMap, "S", StateOid);
            Platform.SetValue(oidMap, "STREET", "2.5.4.9");
            Platform.SetValue(oidMap, "O", "2.5.4.10");
            Platform.SetValue(oidMap, "OU", OrganizationalUnitOid);
            Platform.SetValue(oidMap, "T", "2.5.4.12");
            Platform.SetValue(oidMap, "PostalCode", PostalCodeOid);
            Platform.SetValue(oidMap, "SERIALNUMBER", "2.5.4.5");
            Platform.SetValue(oidMap, "UNSTRUCTUREDNAME", "1.2.840.113549.1.9.2");
            Platform.SetValue(oidMap, "UNSTRUCTUREDADDRESS", UnstructuredAddressOid);
        }

        private bool MatchesCertificate(byte[] pCertRaw, string pSubject, string pIssuer, string pKeyParams, CertificateHolder pCont)
        {
            string current = pCont.GetSubjectName();
            string cName = pCont.GetIssuerName();
            string org = pCont.GetSerialNumberHex();
            // pKeyParams is compared with the hex serial number, so it has to be in that same hex
            // form to match.
            if (pSubject.Equals(current) && pIssuer.Equals(cName) && pKeyParams.Equals(org))
            {
                string curHash = pCont.GetMd5Fingerprint();
                // Once names and serial agree, the MD5 fingerprints confirm the certificate bytes
                // are the same.
                if (new CertificateHolder(pCertRaw).GetMd5Fingerprint() == curHash)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
