/*
 * Checks a peer certificate during the handshake and decides whether the connection may continue.
 * ProcessRecords builds a subject list from the chain entries and runs a certificate check through
 * CertEventSink, possibly backed by a KeyExporter lookup. It then matches names against
 * context.Label and, on TLS 1.2, checks the signature algorithm against context.Title. A nonzero
 * status is reported through FireStatus and RaiseError, and AuthenticateServer makes the final
 * decision. status and message are local state that later checks overwrite, so the last recorded
 * failure is the one reported. TransformAndWrite and TransformBlock choose a record transform by
 * the first segment's protocol version.
 */
using System;

namespace DataAccess
{
    internal sealed partial class HandshakeSession : IStreamCodec
    {
        /// <summary>
        /// Returns true only when AuthenticateServer accepts; otherwise it sends an alert and
        /// throws AppException 280. Exceptions also come from an unrecognised or mismatched
        /// signature algorithm.
        /// </summary>
        private bool ProcessRecords(ConnectionDescriptor certificate, ItemList chain)
        {
            // StatusCodeZero means no failure so far. Each failing check below replaces both
            // status and message, so an earlier failure is hidden by a later one.
            uint status = CipherTables.StatusCodeZero;
            string message = ReturnValueCommand.DecodeTableEntry(1079453170, 30, 1, 12L);
            // A validity failure counts only while bit 0 of context.Revision is clear, so setting
            // that bit skips this check.
            if (certificate.GetValidityState() != 0 && (context.Revision & 1) == 0)
            {
                message = MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'D', 278936775);
                status = CipherTables.StatusCodeHigh;
            }

            string subjects = ResponseParser.DecodeStringAlternate(7, 333513045, '\u008C');
            // Each chain entry is decoded with a key and appended to subjects. A separator is
            // added first only when ParseOrLength on the text built so far returns a positive
            // value.
            for (int index = 0; index < chain.CountItems(); index++)
            {
                // Every chain entry must be a byte array. This cast sits outside the try block, so
                // a bad entry throws straight to the caller.
                byte[] item = (byte[])chain.GetValueAt(index);
                if (execmodel.ExistsExecutor.ParseOrLength<string>(subjects, 'ǌ', 'Ǹ') > 0)
                {
                    subjects = QueryPreparationStatement.ConcatenateValues<string, string>(subjects, DaemonDataSourceFactory.ResolveName('(', 5, 1485138187, typeof(Community.CsharpSqlite.Sqlite3.AggInfo_func)), 601, 591);
                }
                subjects = QueryPreparationStatement.ConcatenateValues<string, string>(subjects, StringDecoder.DecodeAll(StringDecoder.DecryptWithKey(item, ResponseParser.DecodeStringFromTable(6, 851946228, 'Á'))), 163, 181);
            }

            // Failures inside the check are not thrown onward here; they go to RaiseError with
            // code 280, which decides whether processing stops.
            try
            {
                CertEventSink certEvents = new CertEventSink();
                ConnectionDescriptor target = certificate;
                // With more than one chain entry and a non-empty subject list, a descriptor built
                // from that list is checked instead of the leaf certificate.
                if (chain.CountItems() > 1 && execmodel.ExistsExecutor.ParseOrLength<string>(subjects, 'ɀ', 'ɴ') > 0)
                {
                    target = new ConnectionDescriptor(9, subjects, ResponseParser.DecodeStringAlternate(6, 333513044, 'G'), certificate.GetSubjectName());
                }
                // A result of 0 means the check passed; any other value becomes StatusCodeLow
                // below.
                int result = certEvents.DispatchCertEvent(target, label, context.Revision);
                // A second chance applies only when the result is exactly 32 and a lookup key is
                // set.
                if (result == 32 && !StringDecoder.IsNullOrEmpty(LookupKey))
                {
                    string query = QueryPreparationStatement.ConcatenateValues<string, string>(LookupKey, subjects, 940, 954);
                    ItemList found = new ItemList();
                    KeyExporter.FillResults(target, query, found);
                    // At least two matches are needed, and only the last one is tested against the
                    // filter.
                    if (found.CountItems() > 1)
                    {
                        ConnectionDescriptor last = (ConnectionDescriptor)found.GetValueAt(found.CountItems() - 1);
                        if (KeyExporter.MatchesFilter(LookupKey, last))
                        {
                            // Clears bit 32 (-33 is ~32). Because the result was exactly 32, it
                            // becomes 0 and counts as a pass.
                            result &= -33;
                        }
                    }
                }
                if (result != 0)
                {
                    status = CipherTables.StatusCodeLow;
                    message = DaemonDataSourceFactory.ResolveName('Å', 8, 1485176595, typeof(Community.CsharpSqlite.Sqlite3.fu));
                }
            }
            catch (Exception ex)
            {
                RaiseError(280, MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(DaemonDataSourceFactory.ResolveName('B', 3, 1485176740, typeof(MelmeTro.core.InternalWinAdminTaskExecutor)), ex, 'Ǯ', 444));
            }

            // The name check runs only on the active side when bit 31 of Revision is clear. It
            // fails when neither the subject name nor the certificate text matches context.Label,
            // and it sets status 275.
            if (context.IsActive && (context.Revision & 2147483648L) == 0L
                && !CipherTables.MatchTokenLists(certificate.GetSubjectName(), context.Label)
                && !CipherTables.MatchKeyword(certificate.GetText(), context.Label))
            {
                status = 275u;
                message = ResponseParser.DecodeStringFromTable(1, 851933126, 'T');
            }

            // The algorithm check runs only when a title is configured, the last segment reports
            // TLS 1.2, and the certificate names a signature algorithm.
            if (!StringDecoder.IsNullOrEmpty(context.Title) && context.LastSegment.IsTls12() && certificate != null && certificate.GetSignatureAlgorithm() != null)
            {
                // The trimmed name is compared case by case below; the first match decides which
                // pair of values CompareValues tests against context.Title.
                string algorithm = EvdeFen.Functions.UPPER.TrimText<string>(certificate.GetSignatureAlgorithm(), 896, 960);
                bool accepted = true;
                // Each branch differs only in the two values given to CompareValues. A new
                // algorithm needs a new branch here, or it falls into the throwing else.
                if (StringDecoder.IsSameText(algorithm, nsoftware.IPWorks.ECertMgr.Ⴍ(0, 6, 675233750)))
                {
                    accepted = CompareValues(context.Title, TDS.Core.TDS_Token.DecodeCachedString(typeof(BitStream), 6, 1094184772), ResponseParser.DecodeStringFromTable(4, 851927037, 'Û'));
                }
                else if (StringDecoder.IsSameText(algorithm, ReturnValueCommand.DecodeTableEntry(1079439935, 29, 4, 15L)))
                {
                    accepted = CompareValues(context.Title, TDS.Core.TDS_Token.DecodeCachedString(typeof(BitStream), 6, 1094184772), ResponseParser.DecodeStringFromTable(0, 851927031, 'Ø'));
                }
                else if (StringDecoder.IsSameText(algorithm, ReturnValueCommand.DecodeTableEntry(1079440287, 10, 6, 2L)))
                {
                    accepted = CompareValues(context.Title, MelmeTro.core.ConnectionOption.DecodeString(4, 1116046151, 2), ResponseParser.DecodeStringFromTable(1, 851927030, ')'));
                }
                else if (StringDecoder.IsSameText(algorithm, TDS.Core.TDS_Token.DecodeCachedString(typeof(prirolor.CommunitySqliteDataAccess), 2, 1094134332)))
                {
                    accepted = CompareValues(context.Title, StringResolver.DecodeString(4L, null, 994177131, 5), ResponseParser.DecodeStringFromTable(8, 851927025, '»'));
                }
                else if (StringDecoder.IsSameText(algorithm, MelmeTro.core.ConnectionOption.DecodeString(13, 1116050486, 4)))
                {
                    accepted = CompareValues(context.Title, StringResolver.DecodeString(15L, null, 994177126, 8), ResponseParser.DecodeStringFromTable(3, 851927034, 'a'));
                }
                else if (StringDecoder.IsSameText(algorithm, ResponseParser.DecodeStringFromTable(2, 851920374, 'Ö')))
                {
                    accepted = CompareValues(context.Title, TDS.Core.TDS_Token.DecodeCachedString(typeof(NativeApi.DisposeHandleDelegate), 1, 1094184771), ResponseParser.DecodeStringFromTable(6, 851927039, 'T'));
                }
                else if (StringDecoder.IsSameText(algorithm, DaemonDataSourceFactory.ResolveName('±', 2, 1485168701, typeof(MelmeTro.core.TableCollection))))
                {
                    accepted = CompareValues(context.Title, MelmeTro.core.ConnectionOption.DecodeString(6, 1116046151, 2), ResponseParser.DecodeStringFromTable(0, 851927033, 'Ñ'));
                }
                else if (StringDecoder.IsSameText(algorithm, StringResolver.DecodeString(6L, null, 994137980, 6)))
                {
                    accepted = CompareValues(context.Title, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.JoinFormatter), 2, 1094128604), ResponseParser.DecodeStringFromTable(2, 851927035, '%'));
                }
                else if (StringDecoder.IsSameText(algorithm, ReturnValueCommand.DecodeTableEntry(1079439996, 18, 8, 0L)))
                {
                    accepted = CompareValues(context.Title, MelmeTro.core.MIMEPart.Ⴃ(null, 0, '°', 278921301), ResponseParser.DecodeStringFromTable(4, 851927037, 'z'));
                }
                else if (StringDecoder.IsSameText(algorithm, MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'Ð', 278923375)))
                {
                    accepted = CompareValues(context.Title, StringResolver.DecodeString(9L, null, 994140032, 3), ResponseParser.DecodeStringFromTable(8, 851927025, '\0'));
                }
                else if (StringDecoder.IsSameText(algorithm, MelmeTro.Formatters.toitalic.Ⴃ(991498533, '\u008E', 3)))
                {
                    accepted = CompareValues(context.Title, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.IXmppEvents), 6, 1094184772), MelmeTro.core.MIMEPart.Ⴃ(null, 4, '\u008E', 278923520));
                }
                else if (StringDecoder.IsSameText(algorithm, MelmeTro.Formatters.toitalic.Ⴃ(991498545, 'õ', 4)))
                {
                    accepted = CompareValues(context.Title, StringResolver.DecodeString(6L, null, 994140035, 0), MelmeTro.core.MIMEPart.Ⴃ(null, 0, '\u0006', 278923524));
                }
                else if (StringDecoder.IsSameText(algorithm, MelmeTro.Formatters.toitalic.Ⴃ(991498567, '\u008D', 5)))
                {
                    accepted = CompareValues(context.Title, MelmeTro.core.ConnectionOption.DecodeString(2, 1116046150, 3), MelmeTro.core.MIMEPart.Ⴃ(null, 2, '?', 278923526));
                }
                else if (StringDecoder.IsSameText(algorithm, StringResolver.DecodeString(11L, null, 994089431, 3)))
                {
                    accepted = CompareValues(context.Title, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.SQLiteClient.SqliteCommandBuilder), 7, 1094128601), MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'A', 278923523));
                }
                else if (StringDecoder.IsSameText(algorithm, ResponseParser.DecodeStringAlternate(6, 333557420, '\u0086')))
                {
                    accepted = CompareValues(context.Title, MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'B', 278921303), MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'o', 278923526));
                }
                else
                {
                    // An algorithm with no branch is always rejected: the status event fires with
                    // its name and then AppException 280 is thrown.
                    message = ConditionNormalizer2.ConcatOrReplace<string, string, string>(nsoftware.IPWorks.ECertMgr.Ⴍ(8, 3, 675224292), algorithm, MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'k', 278967180), 'ͬ', 774);
                    FireStatus(message);
                    throw new AppException(280, message);
                }

                // A known algorithm whose CompareValues test fails is rejected the same way, and
                // the message includes both the algorithm and the configured title.
                if (!accepted)
                {
                    message = EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(nsoftware.IPWorks.ECertMgr.Ⴍ(4, 5, 675222842), algorithm, MelmeTro.core.ConnectionOption.DecodeString(6, 1116059665, 0), context.Title, 'ϐ', 'ό');
                    FireStatus(message);
                    throw new AppException(280, message);
                }
            }

            // Names the local side. It prefixes the reported error and the authentication failure
            // text.
            string side = context.IsActive
                ? TDS.Core.TDS_Token.DecodeCachedString(typeof(DataExporter), 7, 1094126483)
                : nsoftware.IPWorks.ECertMgr.Ⴍ(3, 7, 675252511);
            // The error is built from six pieces: a prefix, the side, a separator, the status in
            // hex from Int64ToHexFlag(status, 4, true), another separator, and the last message.
            if (status != CipherTables.StatusCodeZero)
            {
                string[] parts = new string[6];
                parts[0] = DaemonDataSourceFactory.ResolveName('%', 8, 1485176821, typeof(BinaryExpression2));
                parts[1] = side;
                parts[2] = StringResolver.DecodeString(1L, null, 994092088, 0);
                parts[3] = StringDecoder.Int64ToHexFlag(status, 4, true);
                parts[4] = ReturnValueCommand.DecodeTableEntry(1079453775, 1, 8, 13L);
                parts[5] = message;
                string error = nsoftware.IPWorksSSH.ESExec.ConcatValues(parts, 819, 784);
                FireStatus(error);
                // If RaiseError returns, execution continues, so AuthenticateServer still sees the
                // nonzero status and message.
                RaiseError(280, error);
            }

            // The subject list is encoded to bytes and passed with status and message, so
            // AuthenticateServer can overrule or confirm the earlier checks.
            bool authenticated = AuthenticateServer(StringDecoder.EncodeDefault(subjects), certificate, status, message);
            if (!authenticated)
            {
                // In TLS numbering this is a fatal alert (level 2) with description 46,
                // certificate_unknown. It is sent before throwing so the peer learns why the
                // handshake ended.
                WriteAlert(2, 46);
                FireStatus(side + ResponseParser.DecodeStringFromTable(4, 851933171, '\u0016'));
                throw new AppException(280, side + ResponseParser.DecodeStringAlternate(1, 333551276, '8'));
            }
            // Always true here, because a false result throws above.
            return authenticated;
        }

        /// <summary>
        /// Transforms the payload with the first segment's write cipher and appends the output to
        /// buffer. The sequence number and record type pass through unchanged.
        /// </summary>
        private void TransformAndWrite(byte[] payload, ByteBuffer3 buffer, long sequence, byte recordType)
        {
            byte[] data = TransformBlock(context.FirstSegment.WriteCipher, payload, 0, payload.Length, sequence, recordType);
            buffer.WriteBytes(data);
        }

        /// <summary>
        /// Both paths get identical arguments: TLS 1.0 or later uses TransformPayload, and older
        /// protocols use BuildSignedPayload.
        /// </summary>
        private byte[] TransformBlock(HashTransform transform, byte[] data, int offset, int count, long sequence, byte recordType)
        {
            byte[] result;
            if (context.FirstSegment.IsTls10OrLater())
            {
                result = TransformPayload(transform, data, offset, count, sequence, recordType);
            }
            else
            {
                result = BuildSignedPayload(transform, data, offset, count, sequence, recordType);
            }
            return result;
        }
    }
}
