/*
 * Checks a peer certificate chain for a channel session, and computes per-record hashes over
 * outgoing data. MatchRecord joins the chain's byte entries into one text and authenticates the
 * leaf certificate, or a rebuilt one. If that fails, it can accept a trust path whose last element
 * matches an entry listed in Suffix. It then checks the host name and signature algorithm, and
 * TryDecodeChunk makes the final decision. Status and message start at defaults and each failed
 * check overwrites them. WriteTransformed picks ReadCipher, TransformBlock picks a path by session
 * version, and FinalizeTransform hashes a 13-byte header plus the data.
 */
using System;

namespace DataAccess {
    internal sealed partial class ChannelSession4 : ChannelBase2 {
        /// <summary>
        /// Returns true or throws ProtocolException 280; it never returns false, because a false
        /// result from TryDecodeChunk throws. Each element of chain is read as a byte array.
        /// </summary>
        private bool MatchRecord(Certificate certificate, MelmeTro.core.j2cs.JavaVector chain) {
            // status stays at HashSeedLow only if every check below passes; any other value
            // produces the error report near the end.
            uint status = ResourceTables.HashSeedLow;
            object message = ReturnValueCommand.DecodeTableEntry(1079453174, 13, 5, 15L);
            // A non-zero value from GetValidityState on the certificate replaces the default message and sets
            // the high seed as the starting status.
            if (certificate.GetValidityState() != 0) {
                message = MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'J', 278936774);
                status = ResourceTables.HashSeedHigh;
            }

            // subjects collects the decoded text of every chain entry in order. It later feeds the
            // rebuilt certificate, the trust-path lookup and the bytes passed to TryDecodeChunk.
            object subjects = ResponseParser.DecodeStringAlternate(3, 333513041, '\u001E');
            for (int index = 0; index < chain.Size(); index++) {
                byte[] entry = (byte[])chain.Get(index);
                // When ParseOrLength on the text so far is positive, a resolved string is appended
                // before the next entry's text.
                if (execmodel.ExistsExecutor.ParseOrLength<string>((string)subjects, 'ċ', 'Ŀ') > 0) {
                    subjects = QueryPreparationStatement.ConcatenateValues<string, string>(subjects as string, DaemonDataSourceFactory.ResolveName('U', 5, 1485138187, typeof(PlainQueryStatement)), 853, 835);
                }

                subjects = QueryPreparationStatement.ConcatenateValues<string, string>((string)subjects, ByteConverter.DecodeFullText(ByteConverter.LoadBytesFromSource(entry, ResponseParser.DecodeStringFromTable(5, 851946231, '\u0006'))), 59, 45);
            }

            // An exception in authentication or path building is reported and swallowed. Status
            // and message stay as they were before the failing step, and the host and algorithm
            // checks still run.
            try {
                ChannelSession4.ConditionEvaluator evaluator = new ChannelSession4.ConditionEvaluator();
                object target = certificate;
                // With more than one chain entry and non-empty joined text, authentication runs on
                // a new certificate built from the joined text and the original subject name.
                if (chain.Size() > 1 && execmodel.ExistsExecutor.ParseOrLength<string>((string)subjects, '\u008C', '¸') > 0) {
                    target = new Certificate(9, subjects as string, ResponseParser.DecodeStringAlternate(1, 333513043, '×'), certificate.GetSubjectName());
                }

                // A non-zero result means authentication failed; the Suffix path match below can
                // still clear it.
                int result = evaluator.Authenticate((Certificate)target, Query);
                // The fallback is tried only when Suffix has text; otherwise the failure stands.
                if (result != 0 && !ByteConverter.IsNullOrEmptyText(Suffix)) {
                    object lookup = QueryPreparationStatement.ConcatenateValues<string, string>(Suffix, subjects as string, 790, 768);
                    MelmeTro.core.j2cs.JavaVector path = new MelmeTro.core.j2cs.JavaVector();
                    // Process fills path. Only a path with at least two elements is compared, and
                    // only its last element is matched against the entries split from Suffix.
                    ConfigTables.Process((Certificate)target, (string)lookup, path);
                    if (path.Size() > 1) {
                        object last = (Certificate)path.Get(path.Size() - 1);
                        bool trusted = false;
                        object entries = ConfigTables.SplitTokens(Suffix);
                        for (int index = 0; index < (entries as string[]).Length; index++) {
                            Certificate candidate = new Certificate(7, (entries as string[])[index], ResponseParser.DecodeStringAlternate(6, 333513044, '*'), ResponseParser.DecodeStringFromTable(2, 851956682, '/'));
                            // A candidate counts only when two split-field values and the MD5 thumbprint
                            // all match ordinal-ignore-case. The first full match ends the
                            // search and clears the result.
                            if (!ByteConverter.EqualsOrdinalIgnoreCase(ConfigTables.SplitFields(candidate.GetSubjectName()), ConfigTables.SplitFields((last as Certificate).GetSubjectName()))) {
                                continue;
                            }

                            if (!ByteConverter.EqualsOrdinalIgnoreCase(ConfigTables.SplitFields(candidate.GetIssuerName()), ConfigTables.SplitFields(((Certificate)last).GetIssuerName()))) {
                                continue;
                            }

                            bool differs = !ByteConverter.EqualsOrdinalIgnoreCase(candidate.GetThumbprintMD5(), ((Certificate)last).GetThumbprintMD5());
                            if (!differs) {
                                trusted = true;
                                break;
                            }
                        }

                        // A match zeroes result, which skips the status update that follows.
                        if (trusted) {
                            result = 0;
                        }
                    }
                }

                // A failure that survives the fallback sets HashSeedMix, overriding the status set
                // from GetValidityState.
                if (result != 0) {
                    status = ResourceTables.HashSeedMix;
                    message = DaemonDataSourceFactory.ResolveName('\u0085', 4, 1485176607, typeof(ColumnCatalog2));
                }
            } catch (Exception ex) {
                ReportError(280, MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(DaemonDataSourceFactory.ResolveName('À', 7, 1485176736, typeof(EvdeFen.Sql.SortOrder)), ex as Exception, '̵', 871));
            }

            // The host and algorithm checks run only while context is open.
            if (context.IsOpen) {
                // Setting bit 31 of context.Offset skips the host check. Otherwise Host must match
                // the subject name tokens or appear in the subject alternative name text, or
                // status becomes 275.
                if ((context.Offset & 2147483648L) == 0L && !ResourceTables.MatchesTokenList(certificate.GetSubjectName(), Host) && !ResourceTables.ContainsTokenSequence(certificate.GetSubjectAltNameText(), Host)) {
                    status = 275u;
                    message = ResponseParser.DecodeStringFromTable(2, 851933125, '\u008F');
                }

                // Algorithm checks need a non-empty Label, a transform for which IsVersion771
                // holds, and a non-null signature algorithm.
                if (!ByteConverter.IsNullOrEmptyText(context.Label) && context.Transform.IsVersion771() && certificate != null && certificate.GetSignatureAlgorithm() != null) {
                    // The trimmed algorithm name is compared, ignoring case, against ten known
                    // values. Each value maps to a pair of strings that MatchesTypeSpec tests
                    // against Label.
                    object usage = EvdeFen.Functions.UPPER.TrimText<string>(certificate.GetSignatureAlgorithm(), 525, 589);
                    bool allowed = true;
                    if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase((string)usage, nsoftware.IPWorks.ECertMgr.Ⴍ(0, 0, 675233744))) {
                        allowed = MatchesTypeSpec(context.Label, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.sqlite3_index_constraint), 3, 1094184769), ResponseParser.DecodeStringFromTable(8, 851927025, 'â'));
                    } else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase((string)usage, ReturnValueCommand.DecodeTableEntry(1079439935, 3, 4, 5L))) {
                        allowed = MatchesTypeSpec(context.Label, TDS.Core.TDS_Token.DecodeCachedString(typeof(Source), 1, 1094184771), ResponseParser.DecodeStringFromTable(0, 851927031, '¼'));
                    } else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase((string)usage, ReturnValueCommand.DecodeTableEntry(1079440285, 21, 4, 2L))) {
                        allowed = MatchesTypeSpec(context.Label, MelmeTro.core.ConnectionOption.DecodeString(5, 1116046146, 7), ResponseParser.DecodeStringFromTable(0, 851927031, '÷'));
                    } else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(usage as string, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.IBlowfishEvents), 2, 1094134332))) {
                        allowed = MatchesTypeSpec(context.Label, StringResolver.DecodeString(12L, null, 994177130, 4), ResponseParser.DecodeStringFromTable(3, 851927034, '\u0096'));
                    } else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase((string)usage, MelmeTro.core.ConnectionOption.DecodeString(12, 1116050484, 6))) {
                        allowed = MatchesTypeSpec(context.Label, StringResolver.DecodeString(12L, null, 994177132, 2), ResponseParser.DecodeStringFromTable(6, 851927039, 'Ô'));
                    } else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(usage as string, ResponseParser.DecodeStringFromTable(2, 851920374, '»'))) {
                        allowed = MatchesTypeSpec(context.Label, TDS.Core.TDS_Token.DecodeCachedString(typeof(CatalogCache2), 2, 1094184768), ResponseParser.DecodeStringFromTable(2, 851927035, 'í'));
                    } else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase((string)usage, DaemonDataSourceFactory.ResolveName('¼', 1, 1485168702, typeof(FormCloser)))) {
                        allowed = MatchesTypeSpec(context.Label, MelmeTro.core.ConnectionOption.DecodeString(8, 1116046149, 0), ResponseParser.DecodeStringFromTable(4, 851927037, '>'));
                    } else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase((string)usage, StringResolver.DecodeString(7L, null, 994137979, 1))) {
                        allowed = MatchesTypeSpec(context.Label, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.INntpEvents), 0, 1094128606), ResponseParser.DecodeStringFromTable(4, 851927037, '\u0005'));
                    } else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(usage as string, ReturnValueCommand.DecodeTableEntry(1079439991, 2, 3, 5L))) {
                        allowed = MatchesTypeSpec(context.Label, MelmeTro.core.MIMEPart.Ⴃ(null, 2, '*', 278921303), ResponseParser.DecodeStringFromTable(4, 851927037, '£'));
                    } else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(usage as string, MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'd', 278923375))) {
                        allowed = MatchesTypeSpec(context.Label, StringResolver.DecodeString(10L, null, 994140034, 1), ResponseParser.DecodeStringFromTable(7, 851927038, '\u0082'));
                    } else {
                        // An algorithm outside the ten known values is logged and rejected at
                        // once, without reaching TryDecodeChunk.
                        message = ConditionNormalizer2.ConcatOrReplace<string, string, string>(nsoftware.IPWorks.ECertMgr.Ⴍ(1, 4, 675224291), usage as string, MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\0', 278967176), '®', 196);
                        this.WriteLine(message as string);
                        throw new ProtocolException(280, (string)message);
                    }

                    // A known algorithm that Label does not permit is logged and rejected with the
                    // same code 280.
                    if (!allowed) {
                        message = EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(nsoftware.IPWorks.ECertMgr.Ⴍ(9, 1, 675222846), (string)usage, MelmeTro.core.ConnectionOption.DecodeString(14, 1116059673, 8), context.Label, 'Ϧ', 'Ϻ');
                        this.WriteLine((string)message);
                        throw new ProtocolException(280, (string)message);
                    }
                }
            }

            string prefix;
            // prefix depends on whether context is open. It leads both the status report and the
            // final failure text.
            if (context.IsOpen) {
                prefix = nsoftware.IPWorks.ECertMgr.Ⴍ(4, 3, 675252507);
            } else {
                prefix = TDS.Core.TDS_Token.DecodeCachedString(typeof(QueryNode), 1, 1094126485);
            }

            // A non-default status builds a six-part report in this order: fixed text, prefix,
            // fixed text, the status formatted by FormatLongWithFlag, fixed text, then the current
            // message.
            if (status != ResourceTables.HashSeedLow) {
                object parts = new string[6];
                ((string[])parts)[0] = DaemonDataSourceFactory.ResolveName('ù', 3, 1485176830, typeof(StreamDecoder));
                ((string[])parts)[1] = prefix;
                (parts as string[])[2] = StringResolver.DecodeString(2L, null, 994092089, 1);
                ((string[])parts)[3] = ByteConverter.FormatLongWithFlag(status, 4, true);
                (parts as string[])[4] = ReturnValueCommand.DecodeTableEntry(1079453761, 30, 6, 12L);
                ((string[])parts)[5] = (string)message;
                // The joined report is written to the log and passed to ReportError with code 280.
                object text = nsoftware.IPWorksSSH.ESExec.ConcatValues(parts as string[], 458, 489);
                this.WriteLine(text as string);
                ReportError(280, (string)text);
            }

            // TryDecodeChunk receives the joined chain bytes with the final status and message, so
            // the verdict rests with it even after a report.
            bool verified = TryDecodeChunk(ByteConverter.LoadDefaultBytes((string)subjects), certificate, status, (string)message);
            if (!verified) {
                // SendIntPair(2, 46) is issued before logging and throwing.
                this.SendIntPair(2, 46);
                this.WriteLine(prefix + ResponseParser.DecodeStringFromTable(7, 851933168, 'J'));
                throw new ProtocolException(280, prefix + ResponseParser.DecodeStringAlternate(6, 333551275, 'û'));
            }

            return verified;
        }

        /// <summary>
        /// Always transforms the whole array from offset 0 with the session's ReadCipher, then
        /// writes the result to output.
        /// </summary>
        private void WriteTransformed(byte[] data, BinaryBuffer output, long sequence, byte contentType) {
            object transformed = TransformBlock(session.ReadCipher, data, 0, data.Length, sequence, contentType);
            output.WriteAll((byte[])transformed);
        }

        private byte[] TransformBlock(PageHandle handle, byte[] data, int offset, int length, long sequence, byte contentType) {
            object result;
            // Sessions for which IsAtLeastVersion769 holds use FinalizeTransform; the others go
            // through EncryptToken with the same arguments.
            if (session.IsAtLeastVersion769()) {
                result = FinalizeTransform(handle, data, offset, length, sequence, contentType);
            } else {
                result = this.EncryptToken(handle, data, offset, length, sequence, contentType);
            }

            return (byte[])result;
        }

        private byte[] FinalizeTransform(PageHandle handle, byte[] data, int offset, int length, long sequence, byte contentType) {
            // The 13 extra bytes hold the header written next: an 8-byte sequence, a 1-byte
            // content type, a 2-byte version and a 2-byte length. For 100 data bytes the buffer
            // starts at 113.
            object buffer = new BinaryBuffer(13 + length);
            (buffer as BinaryBuffer).WriteInt64(sequence);
            (buffer as BinaryBuffer).WriteByte(contentType);
            (buffer as BinaryBuffer).WriteInt16Value(session.Version);
            (buffer as BinaryBuffer).WriteInt16(length);
            (buffer as BinaryBuffer).WriteRange(data, offset, length);
            // The hash covers the header and the data slice. Only the hash from handle.Current is
            // returned, not the data itself.
            System.Array hash = handle.Current.ComputeHash((buffer as BinaryBuffer).ToArray());
            return (byte[])(object)hash;
        }
    }
}
