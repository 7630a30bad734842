/*
 * Turns an encoded text document, or a file whose path arrives as UTF-8 bytes, into an ordered
 * list of linked entries and builds profiles from them. SendSessionBytes trims an optional header
 * and a required footer and passes the body to ParseDocument, which appends one SqlSettings per
 * child of the parsed ChannelRouter to the inherited Entries list and reorders it with
 * SortEntries. CreateSessionBytes then picks one entry by name or payload bytes and copies its
 * fields into a ProfileSettings2, setting the inherited TableName and Buffer as it goes.
 * CreateDocument and WriteDocument build the same document shape in the other direction, and
 * ToByteArray returns the payload of one end of the linked chain.
 */
using BigNumber5 = DataAccess.BigNumber2;
using System;

namespace DataAccess
{
    /// <summary>
    /// Entry order in Entries matters: SortEntries and ToByteArray both rely on each entry's key
    /// name and source name, where one entry links to another when its source name equals the
    /// other's key name.
    /// </summary>
    internal sealed class MimeReader : ConnectionStringParser3, IClientSession
    {
        protected internal MimeReader()
        {
        }

        /// <summary>
        /// When source is 11, data is a UTF-8 file path and the file contents replace it; any other
        /// source value treats data as the document bytes. A missing file raises code 303 and a
        /// read failure raises code 305.
        /// </summary>
        public override void SendSessionBytes(int source, byte[] data, string name)
        {
            if (source == 11)
            {
                FileLocator file = new FileLocator(StringDecoder.BytesToUtf8(data));
                if (!file.HasFile())
                    throw new AppException(303, string.Concat(ResponseParser.DecodeStringAlternate(3, 333547614, '\u0013'), file.GetPath(), MelmeTro.core.MIMEPart.DecodeText(null, 2, 'N', 278967180)));

                ByteBuffer7 content = new ByteBuffer7();
                // The file is copied in 64 KiB chunks into a growing buffer, so files larger than
                // one chunk are joined in order.
                byte[] chunk = new byte[65536];
                int read = 0;
                try
                {
                    FileBuffer reader = new FileBuffer(file);
                    while ((read = reader.Read(chunk)) > 0)
                        content.InsertBytes(chunk, 0, read);
                    reader.CloseStream();
                }
                catch (Exception)
                {
                    throw new AppException(305, string.Concat(nsoftware.IPWorks.ECertMgr.DecodeString(4, 2, 675225192), file.GetPath(), MelmeTro.core.MIMEPart.DecodeText(null, 4, '©', 278967178)));
                }
                data = content.ToArray();
            }

            byte[] header = StringDecoder.EncodeDefault(ResponseParser.DecodeStringFromTable(2, 851922126, 't'));
            byte[] footer = StringDecoder.EncodeDefault(MelmeTro.core.ConnectionOption.DecodeString(9, 1116061568, 8));

            int start = 0;
            // The header is optional: if data does not start with it, start stays 0 and only the
            // footer is trimmed.
            if (ByteBuffer7.SegmentEquals(header, 0, data, 0, header.Length))
            {
                start = header.Length;
                // CR (13) and LF (10) bytes after the header are skipped so the body begins on its
                // first content byte.
                while (start < data.Length && (data[start] == 13 || data[start] == 10))
                    start++;
            }

            // The last occurrence of the footer is used, and a missing footer raises code 0. For
            // "H\r\nXYZ\r\nF" with header "H" and footer "F", start moves from 1 to 3, end goes
            // from 8 to 7, then back over LF and CR to 5, and the slice of length 5 - 3 + 1 = 3 is
            // "XYZ".
            int end = ByteBuffer7.LastIndexOfBytes(data, footer);
            if (end < 0)
                throw new AppException(0, ResponseParser.DecodeStringAlternate(1, 333550300, '\u000B'));
            end--;
            while (end >= 0 && (data[end] == 13 || data[end] == 10))
                end--;

            data = StringDecoder.ToBytesChecked(StringDecoder.SliceBytes(data, start, end - start + 1));
            ParseDocument(data);
        }

        /// <summary>
        /// Entries is not cleared first, so each call adds to whatever entries are already there
        /// before re-sorting the whole list. A parsed document whose inner part is not a
        /// ChannelRouter raises code 271.
        /// </summary>
        private void ParseDocument(byte[] data)
        {
            PipelineStage document = new PipelineStage();
            document.Parse(data);
            if (!(document.Buffer10.Inner is ChannelRouter))
                throw new AppException(271, TDS.Core.TDS_Token.DecodeCachedString(typeof(HttpFileService2.HttpRequestHandler), 4, 1094133063));

            ChannelRouter router = (ChannelRouter)document.Buffer10.Inner;
            for (int i = 0; i < router.Reader.GetCount(); i++)
            {
                SqlSettings entry = new SqlSettings();
                entry.ActiveSession = (DigestBuilder)router.Reader.GetChild(i);
                entry.ConnectionText = GetKeyName(entry.ActiveSession);
                Entries.Add(entry);
            }
            SortEntries(Entries);
        }

        /// <summary>
        /// Rebuilds the list as a single chain grown in both directions from the first entry;
        /// entries that are not reached by the chain are dropped when the list is refilled. With
        /// A(key a, source b), B(key b, source c) and C(key x, source a), B is put in front of A
        /// because A's source b is B's key, then C is added after A because C's source a is A's
        /// key, giving B, A, C.
        /// </summary>
        private void SortEntries(ItemList entries)
        {
            if (entries.CountItems() <= 1)
                return;

            ItemList ordered = new ItemList();
            SqlSettings current = (SqlSettings)entries.GetValueAt(0);
            entries.RemoveIndex(0);
            ordered.Add(current);

            SqlSettings next;
            while ((next = FindLinked(current, entries, true)) != null)
            {
                current = next;
                ordered.InsertItem(current, 0);
            }

            // The walk in the second direction resumes from the last item, which is the original
            // first entry, since the first walk only added items at index 0.
            current = (SqlSettings)ordered.GetValueAt(ordered.CountItems() - 1);
            while ((next = FindLinked(current, entries, false)) != null)
            {
                current = next;
                ordered.Add(current);
            }

            entries.Clear();
            for (int i = 0; i < ordered.CountItems(); i++)
                entries.Add(ordered.GetValueAt(i));
        }

        /// <summary>
        /// Returns the first candidate that links to entry and removes it from candidates, so no
        /// entry can be placed twice. With issuer true the candidate's key name must equal entry's
        /// source name; otherwise its source name must equal entry's key name.
        /// </summary>
        private SqlSettings FindLinked(SqlSettings entry, ItemList candidates, bool issuer)
        {
            string keyName = GetKeyName(entry.ActiveSession);
            string sourceName = GetSourceName(entry.ActiveSession);

            if (issuer)
            {
                for (int i = 0; i < candidates.CountItems(); i++)
                {
                    SqlSettings candidate = (SqlSettings)candidates.GetValueAt(i);
                    if (sourceName == GetKeyName(candidate.ActiveSession))
                    {
                        candidates.RemoveIndex(i);
                        return candidate;
                    }
                }
            }
            else
            {
                for (int i = 0; i < candidates.CountItems(); i++)
                {
                    SqlSettings candidate = (SqlSettings)candidates.GetValueAt(i);
                    if (keyName == GetSourceName(candidate.ActiveSession))
                    {
                        candidates.RemoveIndex(i);
                        return candidate;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Later entries override earlier ones. A fixed decoded name selects every entry in turn,
        /// so the last entry wins. An exact or field-wise case-insensitive name match replaces any
        /// earlier match. A substring match counts only while nothing has matched yet. Equal
        /// payload bytes replace any name match. No match raises code 272.
        /// </summary>
        public override ProfileSettings2 CreateSessionBytes(string name, byte[] data)
        {
            SqlSettings match = null;
            for (int i = 0; i < Entries.CountItems(); i++)
            {
                SqlSettings entry = (SqlSettings)Entries.GetValueAt(i);
                string keyName = GetKeyName(entry.ActiveSession);

                if (name == ResponseParser.DecodeStringFromTable(2, 851956682, '<'))
                    match = entry;
                else if (StringDecoder.EqualsIgnoreCase(keyName, name)
                    || StringDecoder.EqualsIgnoreCase(ConfigTables.SplitFields(keyName), ConfigTables.SplitFields(name)))
                    match = entry;
                else if (match == null
                    && (keyName.ToLower().IndexOf(name.ToLower()) > -1
                        || ConfigTables.SplitFields(keyName).ToLower().IndexOf(ConfigTables.SplitFields(name.ToLower())) > -1))
                    match = entry;

                if (StringDecoder.BytesEqualLength(data, GetPayloadBytes(entry.ActiveSession)))
                    match = entry;
            }

            ProfileSettings2 profile = new ProfileSettings2();
            if (match == null)
                throw new AppException(272, TDS.Core.TDS_Token.DecodeCachedString(typeof(BigNumber5), 7, 1094133021));

            TableName = GetKeyName(match.ActiveSession);
            byte[] payload = GetPayloadBytes(match.ActiveSession);
            profile.SetPayload(payload);
            profile.SetLabel(GetTimestampText(match.ActiveSession));
            profile.SetRecordTag(GetLabelText(match.ActiveSession));
            profile.SetProfiles(GetNodeValue(match.ActiveSession));
            profile.SetHost(GetSourceName(match.ActiveSession));
            profile.SetToken(GetCommentText(match.ActiveSession));
            profile.SetUser(match.ConnectionText);
            profile.SetPassword(GetOwnerName(match.ActiveSession));
            profile.SetRevision(GetFlagsValue(match.ActiveSession));
            profile.SetSchema(GetDescriptionText(match.ActiveSession));
            profile.SetLocale(GetCategoryName(match.ActiveSession));
            profile.SetDatabase(TableName);
            profile.SetServer(GetTitleText(match.ActiveSession));
            // Three of the profile fields are hashes of the same payload, each computed by
            // KeyExporter.ComputeHash with a different decoded name.
            profile.SetCharset(KeyExporter.ComputeHash(ReturnValueCommand.DecodeTableEntry(1079458853, 18, 8, 12L), payload));
            profile.SetOwnerName(KeyExporter.ComputeHash(ReturnValueCommand.DecodeTableEntry(1079448486, 19, 5, 1L), payload));
            profile.SetFilePath(KeyExporter.ComputeHash(ResponseParser.DecodeStringAlternate(4, 333546369, '¡'), payload));
            profile.SetEncoding(GetTagValue(match.ActiveSession));
            profile.SetAlias(match.CommandText);
            Buffer = profile.GetPayload();
            return profile;
        }

        /// <summary>
        /// Builds an empty document with the wrapper and router already in place, and both router
        /// logger parts set inactive, ready for WriteDocument.
        /// </summary>
        public static PipelineStage CreateDocument()
        {
            PipelineStage document = new PipelineStage();
            document.Buffer10 = new DelegatingReader();
            ChannelRouter router = new ChannelRouter();
            document.Buffer10.Inner = router;
            router.Logger.Primary.Title = MelmeTro.core.MIMEPart.DecodeText(null, 3, 'Í', 278923142);
            router.Logger.Primary.SetActive(false);
            router.Logger.Buffer10.SetActive(false);
            document.Primary.Title = MelmeTro.core.MIMEPart.DecodeText(null, 5, '\u0005', 278923339);
            return document;
        }

        /// <summary>
        /// Creates the wrapper and router only when they are missing, so a document from
        /// CreateDocument is reused as is. If the inner part is another type, the cast throws
        /// InvalidCastException. Each call parses data into a new key and appends one child.
        /// </summary>
        public static void WriteDocument(PipelineStage document, byte[] data)
        {
            if (document.Buffer10 == null)
                document.Buffer10 = new DelegatingReader();

            ChannelRouter router = (ChannelRouter)document.Buffer10.Inner;
            if (router == null)
            {
                router = new ChannelRouter();
                document.Buffer10.Inner = router;
                router.Logger.Primary.Title = MelmeTro.core.MIMEPart.DecodeText(null, 3, '_', 278923142);
                router.Logger.Primary.SetActive(false);
                router.Logger.Buffer10.SetActive(false);
            }

            DigestBuilder item = new DigestBuilder();
            SignerKey key = new SignerKey();
            key.Parse(data);
            item.Certificate = key;
            router.Reader.AddChild(item);
        }

        /// <summary>
        /// Returns the payload of the first entry whose source name is some other entry's key name
        /// while its own key name is no other entry's source name. Null is returned when Entries is
        /// empty, when no entry fits, or when any step throws.
        /// </summary>
        public byte[] ToByteArray()
        {
            if (Entries.CountItems() == 0)
                return null;

            try
            {
                // Names are read once into arrays so the pairwise comparison below does not look
                // them up again for every pair.
                string[] sources = new string[Entries.CountItems()];
                string[] keys = new string[Entries.CountItems()];
                for (int i = 0; i < Entries.CountItems(); i++)
                {
                    sources[i] = GetSourceName(((SqlSettings)Entries.GetValueAt(i)).ActiveSession);
                    keys[i] = GetKeyName(((SqlSettings)Entries.GetValueAt(i)).ActiveSession);
                }

                for (int i = 0; i < Entries.CountItems(); i++)
                {
                    bool hasIssuer = false;
                    bool hasSubject = false;
                    for (int j = 0; j < Entries.CountItems(); j++)
                    {
                        if (j == i)
                            continue;
                        if (!hasIssuer && sources[i] == keys[j])
                            hasIssuer = true;
                        if (!hasSubject && keys[i] == sources[j])
                            hasSubject = true;
                    }
                    if (hasIssuer && !hasSubject)
                        return GetPayloadBytes(((SqlSettings)Entries.GetValueAt(i)).ActiveSession);
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The static constructor runs once, before the class is first used, so the resolver is
        /// registered before any parsing.
        /// </summary>
        static MimeReader()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
