/*
 * Implements certificate-manager callbacks for two jobs: checking a certificate chain against a
 * supplied list of certificates, and collecting certificate names from a store as DER-encoded
 * distinguished names. For the chain check, DispatchCertEvent stores option flags and
 * ExecuteCertCommand has a CertificateBuilder, built with this sink, list the chain. The
 * FireCertChain callback updates the shared state, and the method returns state.Dequeued. For
 * names, BuildCertResult fills state.Table once through ListCertificates and FireCertList, then
 * copies the table's values into a new ItemList on every call. Candidate matching happens only
 * after SetCurrentResult, and state.IsReady, once set, stays set for the object's life.
 */
using System;
using System.Collections;
using nsoftware.core;

namespace DataAccess
{
    internal sealed class CertEventSink : ICertmgrEvents
    {
        /// <summary>
        /// Attribute-name aliases used by ResolveAlias, filled by InitAliases, which
        /// BuildCertResult calls only while state.Table is still null.
        /// </summary>
        private Hashtable nameAliases;

        /// <summary>
        /// Flag bits from the last DispatchCertEvent call; only bit 16 is tested, in FireCertChain.
        /// </summary>
        private int options;

        /// <summary>
        /// Candidate certificates set by SetCurrentResult; while this is null, FireCertChain
        /// records the status value and matches nothing.
        /// </summary>
        private ItemList certificates;

        /// <summary>
        /// State shared by the callbacks: Dequeued is the status ExecuteCertCommand returns, Table
        /// caches encoded names keyed by name text, and IsReady marks that a candidate matched.
        /// </summary>
        private EntryHolder.HashEntry state;

        /// <summary>
        /// Under the CLR type-initializer rules, runs once, before the first constructor call or
        /// static member access.
        /// </summary>
        static CertEventSink()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public CertEventSink()
        {
            this.state.Dequeued = 0;
            this.state.Table = null;
            this.options = 0;
            this.certificates = null;
            this.state.IsReady = false;
        }

        public int DispatchCertEvent(ConnectionDescriptor A_0, string A_1, int A_2)
        {
            int deq;
            // Stored before the chain walk because FireCertChain reads these bits during it.
            this.options = A_2;
            deq = this.ExecuteCertCommand(A_0, A_1);
            return deq;
        }

        public int ExecuteCertCommand(ConnectionDescriptor A_0, string A_1)
        {
            CertificateBuilder writer = new CertificateBuilder(this, this, true);
            writer.SetCaBundlePaths(A_1);
            writer.SetCertificate(A_0);
            writer.ListChain();
            // This is whatever FireCertChain last wrote. IsReady is never cleared, so after one
            // match every later call returns 0.
            return this.state.Dequeued;
        }

        public void SetCurrentResult(ItemList A_0)
        {
            this.certificates = A_0;
        }

        public ItemList BuildCertResult()
        {
            // The table is built once per instance, and later calls reuse the cached names without
            // listing the store again.
            if (this.state.Table == null)
            {
                // Aliases must exist before listing, because FireCertList encodes each name
                // through ResolveAlias.
                this.InitAliases();
                CertificateBuilder writer = new CertificateBuilder(this, this);
                // Created before ListCertificates because FireCertList writes each name into this
                // table.
                this.state.Table = new Hashtable();
                writer.UseInternalApi = true;
                writer.SetStore(StringDecoder.EncodeDefault(ResponseParser.DecodeStringAlternate(4, 333518764, ']')));
                writer.SetStoreType(1);
                writer.ListCertificates();
                // After listing, the builder is reset and given a second store with type 0, and
                // nothing is listed from it here.
                writer.Reset();
                writer.SetStore(StringDecoder.EncodeDefault(ResponseParser.DecodeStringAlternate(4, 333518764, 'M')));
                writer.SetStoreType(0);
            }

            // Each call returns a new list. Its order follows the Hashtable's key enumeration,
            // which Hashtable does not define.
            ItemList result = new ItemList();
            IEnumerator keys = (IEnumerator)NetworkUtilities.GetDictionaryKeys(this.state.Table);
            while (keys.MoveNext())
            {
                MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(result, NetworkUtilities.GetDictionaryValue(this.state.Table, keys.Current), 81, 96);
            }

            return result;
        }

        public void FireCertChain(byte[] A_0, string A_1, string A_2, string A_3, int A_4, int A_5)
        {
            // Once a candidate has matched, further chain events leave the state untouched.
            if (this.state.IsReady)
            {
                return;
            }

            this.state.Dequeued = A_4;
            // With option bit 16 set, a status of 32 is cleared when A_1 and A_2 pass KeysEqual.
            // For example, options 17 with equal names and status 32 give 0, while status 8 stays
            // 8.
            if ((this.options & 16) == 16 && SmpSessionTable.KeysEqual<string, string>(A_1, A_2, '\u036E', '\u0300') && A_4 == 32)
            {
                this.state.Dequeued = 0;
            }

            if (this.certificates == null || this.state.IsReady)
            {
                return;
            }

            // Candidates are tried in list order, and the first match ends the walk.
            for (int index = 0; index < this.certificates.CountItems(); index++)
            {
                ConnectionDescriptor candidate = (ConnectionDescriptor)this.certificates.GetValueAt(index);
                // An exception while checking a candidate is swallowed, so that candidate counts
                // as a non-match and the loop goes on to the next one.
                try
                {
                    // A candidate matches either by equal subject, issuer, serial and fingerprint,
                    // or by having A_2 as its subject and passing VerifySignature against the
                    // chain certificate's encoding.
                    if (this.MatchesCertificate(A_0, A_1, A_2, A_3, candidate)
                        || (SmpSessionTable.KeysEqual<string, string>(candidate.GetSubjectName(), A_2, '\u03EF', '\u0381')
                            && KeyExporter.VerifySignature(new ConnectionDescriptor(A_0).GetEncoded(), candidate.GetEncoded())))
                    {
                        // A match forces the status to 0 for this call and, through IsReady, for
                        // every later one.
                        this.state.IsReady = true;
                        this.state.Dequeued = 0;
                        return;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public void FireCertList(byte[] A_0, string A_1, string A_2, string A_3, bool A_4)
        {
            // A name already in the table keeps its first encoding, so a duplicate A_1 is encoded
            // once.
            if (!ShellChannel.ContainsKeyOf<Hashtable, object>(this.state.Table, A_1, 566, 548))
            {
                NetworkUtilities.SetDictionaryValue(this.state.Table, A_1, this.EncodeDistinguishedName(A_1));
            }
        }

        /// <summary>
        /// Errors, key lists and store lists are ignored by this sink.
        /// </summary>
        public void FireError(int ErrorCode, string Description)
        {
        }

        public void FireKeyList(string KeyID, int KeyBits, string SubjectName, int SubjectKeyID)
        {
        }

        public void FireStoreList(string StoreName)
        {
        }

        /// <summary>
        /// Parses text like CN=Foo, O="A,B" into a DER SEQUENCE of single-attribute SETs. Key
        /// characters run up to '=' with spaces dropped. Value characters, spaces included, run up
        /// to an unquoted comma, and quotes only toggle quoting. This example yields CN/Foo at the
        /// comma; the leading space of the next key is dropped, and O/A,B is emitted at the last
        /// character.
        /// </summary>
        private byte[] EncodeDistinguishedName(string A_0)
        {
            ByteBuffer4 sequence = new ByteBuffer4();
            TextBuffer key = new TextBuffer();
            TextBuffer value = new TextBuffer();
            bool inKey = true;
            bool inQuotes = false;
            bool flush = false;
            for (int index = 0; index < execmodel.ExistsExecutor.ParseOrLength<string>(A_0, '\u00EB', '\u00DF'); index++)
            {
                char ch = EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(A_0, index, '\u037D', 787);
                if (inKey)
                {
                    if (ch == '=')
                    {
                        inKey = false;
                    }
                    else if (ch != ' ')
                    {
                        key.Append(ch);
                    }

                    // Key characters skip the checks below. Text that ends inside a key, such as
                    // after a trailing comma or in a name with no '=', therefore emits no last
                    // attribute.
                    continue;
                }

                if (inQuotes)
                {
                    if (ch == '"')
                    {
                        inQuotes = false;
                    }
                    else
                    {
                        value.Append(ch);
                    }
                }
                else if (ch == '"')
                {
                    inQuotes = true;
                }
                else if (ch == ',')
                {
                    inKey = true;
                    // A comma emits the current attribute even when its value is empty, so CN=,O=x
                    // yields CN with an empty value and then O with x.
                    flush = true;
                }
                else
                {
                    value.Append(ch);
                }

                // The last character ends the final attribute, since no comma follows it.
                if (index == execmodel.ExistsExecutor.ParseOrLength<string>(A_0, '\u013D', '\u0109') - 1)
                {
                    flush = true;
                }

                if (flush)
                {
                    ByteBuffer4 attribute = this.BuildAttribute(key.ToText(), value.ToText());
                    sequence.Append(this.WrapInSet(attribute));
                    value.Truncate(0);
                    key.Truncate(0);
                    flush = false;
                }
            }

            // Tag 48 is the DER SEQUENCE tag. Empty input reaches this point with nothing
            // appended.
            sequence.WrapAs(48);
            return sequence.ToArray();
        }

        /// <summary>
        /// Places one attribute in a buffer tagged 49, the DER SET tag, so each name component gets
        /// its own SET.
        /// </summary>
        private ByteBuffer4 WrapInSet(ByteBuffer4 A_0)
        {
            ByteBuffer4 set = new ByteBuffer4();
            set.WrapAs(49);
            set.Append(A_0);
            return set;
        }

        /// <summary>
        /// Writes the resolved name under tag 6, the DER OBJECT IDENTIFIER tag, then the raw value
        /// bytes under the tag that GetValueTag picks for that resolved name.
        /// </summary>
        private ByteBuffer4 BuildAttribute(string A_0, string A_1)
        {
            ByteBuffer4 attribute = new ByteBuffer4();
            string name = this.ResolveAlias(A_0);
            attribute.WriteIdentifier(name, 6);
            attribute.WriteTagged(StringDecoder.EncodeToBytesRaw(A_1), this.GetValueTag(name));
            attribute.WrapSequence();
            return attribute;
        }

        /// <summary>
        /// Unknown keys pass through unchanged and go to WriteIdentifier as written.
        /// </summary>
        private string ResolveAlias(string A_0)
        {
            string alias = (string)NetworkUtilities.GetDictionaryValue(this.nameAliases, A_0);
            if (alias == null)
            {
                alias = A_0;
            }

            return alias;
        }

        /// <summary>
        /// Picks the value's string tag: 19 (PrintableString) for three names, 12 (UTF8String) for
        /// four, and 22 (IA5String) for all others.
        /// </summary>
        private int GetValueTag(string A_0)
        {
            if (SmpSessionTable.KeysEqual<string, string>(A_0, StringResolver.DecodeString(1L, null, 994137642, 7), '\u01B5', '\u01DB')
                || SmpSessionTable.KeysEqual<string, string>(A_0, MelmeTro.Formatters.toitalic.Ⴃ(991516513, '\u001C', 7), '\u02FA', '\u0294')
                || SmpSessionTable.KeysEqual<string, string>(A_0, nsoftware.IPWorks.ECertMgr.Ⴍ(9, 4, 675233376), '\u016F', '\u0101'))
            {
                return 19;
            }

            if (SmpSessionTable.KeysEqual<string, string>(A_0, MelmeTro.core.MIMEPart.Ⴃ(null, 8, '>', 278923061), '\u02CF', '\u02A1')
                || SmpSessionTable.KeysEqual<string, string>(A_0, ReturnValueCommand.DecodeTableEntry(1079439420, 25, 7, 10L), '\u02BA', '\u02D4')
                || SmpSessionTable.KeysEqual<string, string>(A_0, ResponseParser.DecodeStringFromTable(0, 851920397, '\u0098'), '\u02E4', '\u028A')
                || A_0.Equals(nsoftware.IPWorks.ECertMgr.Ⴍ(12, 7, 675233612)))
            {
                return 12;
            }

            return 22;
        }

        /// <summary>
        /// Replaces any previous alias table with fourteen fixed name-to-alias pairs.
        /// </summary>
        private void InitAliases()
        {
            this.nameAliases = new Hashtable();
            NetworkUtilities.SetDictionaryValue(this.nameAliases, MelmeTro.core.MIMEPart.Ⴃ(null, 4, '\u00EF', 278964001), MelmeTro.core.MIMEPart.Ⴃ(null, 2, '\u00E1', 278923071));
            NetworkUtilities.SetDictionaryValue(this.nameAliases, ReturnValueCommand.DecodeTableEntry(1079428509, 14, 6, 8L), ReturnValueCommand.DecodeTableEntry(1079439422, 14, 5, 5L));
            NetworkUtilities.SetDictionaryValue(this.nameAliases, MelmeTro.core.ConnectionOption.DecodeString(7, 1116050966, 2), ReturnValueCommand.DecodeTableEntry(1079443441, 16, 4, 4L));
            NetworkUtilities.SetDictionaryValue(this.nameAliases, MelmeTro.core.MIMEPart.Ⴃ(null, 6, '!', 278979836), StringResolver.DecodeString(7L, null, 994137645, 0));
            NetworkUtilities.SetDictionaryValue(this.nameAliases, TDS.Core.TDS_Token.DecodeCachedString(typeof(FieldDescriptor), 0, 1094134029), DaemonDataSourceFactory.ResolveName('\u00E0', 8, 1485172238, typeof(CacheExpiryScheduler)));
            NetworkUtilities.SetDictionaryValue(this.nameAliases, MelmeTro.core.ConnectionOption.DecodeString(9, 1116021745, 1), ResponseParser.DecodeStringFromTable(4, 851920560, '\u00E8'));
            NetworkUtilities.SetDictionaryValue(this.nameAliases, MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'Z', 278923015), MelmeTro.Formatters.toitalic.Ⴃ(991517512, 'Y', 5));
            NetworkUtilities.SetDictionaryValue(this.nameAliases, MelmeTro.core.MIMEPart.Ⴃ(null, 8, '\u00A8', 278964017), MelmeTro.core.ConnectionOption.DecodeString(1, 1116050960, 1));
            NetworkUtilities.SetDictionaryValue(this.nameAliases, StringResolver.DecodeString(7L, null, 994137638, 1), nsoftware.IPWorks.ECertMgr.Ⴍ(13, 7, 675233555));
            NetworkUtilities.SetDictionaryValue(this.nameAliases, ReturnValueCommand.DecodeTableEntry(1079457973, 14, 2, 6L), TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.CriteriaExecutor.ႳႠႰ), 6, 1094134023));
            NetworkUtilities.SetDictionaryValue(this.nameAliases, ResponseParser.DecodeStringFromTable(0, 851920462, '['), ResponseParser.DecodeStringAlternate(6, 333547934, '\u0084'));
            NetworkUtilities.SetDictionaryValue(this.nameAliases, ReturnValueCommand.DecodeTableEntry(1079428645, 17, 1, 0L), MelmeTro.Formatters.toitalic.Ⴃ(991516518, '\u00CD', 0));
            NetworkUtilities.SetDictionaryValue(this.nameAliases, MelmeTro.core.ConnectionOption.DecodeString(8, 1116061667, 6), nsoftware.IPWorks.ECertMgr.Ⴍ(3, 0, 675233611));
            NetworkUtilities.SetDictionaryValue(this.nameAliases, ReturnValueCommand.DecodeTableEntry(1079428807, 4, 6, 15L), nsoftware.IPWorks.ECertMgr.Ⴍ(4, 5, 675233614));
        }

        /// <summary>
        /// Subject, issuer and serial must all pass KeysEqual before the MD5 fingerprints are
        /// compared, so a text mismatch returns false without parsing A_0.
        /// </summary>
        private bool MatchesCertificate(byte[] A_0, string A_1, string A_2, string A_3, ConnectionDescriptor A_4)
        {
            string subject = A_4.GetSubjectName();
            string issuer = A_4.GetIssuerName();
            string serialNumber = A_4.GetSerialNumberHex();
            if (!SmpSessionTable.KeysEqual<string, string>(A_1, subject, '\u022F', '\u0241')
                || !SmpSessionTable.KeysEqual<string, string>(A_2, issuer, '\u00E6', '\u0088')
                || !SmpSessionTable.KeysEqual<string, string>(A_3, serialNumber, '\u0370', '\u031E'))
            {
                return false;
            }

            string expected = A_4.GetMd5Fingerprint();
            string actual = new ConnectionDescriptor(A_0).GetMd5Fingerprint();
            return MelmeTro.core.j2cs.CoreStream.StringEquals<string, string>(actual, expected, 62, 34);
        }

        internal sealed class CertRequest
        {
            internal ItemList Result;

            internal string Subject;

            internal string Label;

            internal bool isTrusted;

            internal int flags;

            internal string path;

            internal int depth;

            internal CertRequest()
            {
            }
        }
    }
}
