/*
 * Appends a summary line and text sections describing the current request and response to the file
 * at settings.FilePath, then writes the whole file back. If the file exists, its lines are copied
 * first, and one of them gets the line number where the new summary starts. Next, the names in
 * settings.Sections are turned into flags. The flags decide which entries go into rangeBytes, the
 * single summary line, and which text blocks go into sectionBytes. lineNumber tracks the file line
 * each section will land on, so the summary can give a start and end line for each section.
 * Finally the old file is deleted and the rebuilt text is written in its place.
 */
using DataAccess;
using nsoftware.IPWorksSSL;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{

    public partial class EHttpRequest2
    {
        private void WriteRequestFile(EHTTPS r, string encoding)
        {
            // Default text used when no file exists yet. When the file does exist, its contents
            // replace this value.
            string s = ResponseParser.DecodeStringAlternate(0, 333513042, 'á');
            // Existence is checked once and reused below. Reading, splitting, the extra line
            // offset and the double break all depend on this one result.
            bool fileExists = new MelmeTro.core.j2cs.JavaFile(settings.FilePath).Exists();
            if (fileExists)
            {
                s = Utilities.ReadFromFile(settings.FilePath, ResponseParser.DecodeStringFromTable(0, 851957640, '\u001F'));
            }

            // Chooses the line-break sequence used both to split the old file and to join
            // everything written. The alternative is used only when the text lacks the first
            // searched sequence but contains the second.
            string lineBreak = DaemonDataSourceFactory.ResolveName('\u0096', 0, 1485138190, typeof(BufferedRecordWriter));
            if (IndexEncoder.IndexOfSequence<string, string>(s, DaemonDataSourceFactory.ResolveName('S', 3, 1485138189, typeof(ExtendedDateTime)), 24, 7) <= -1
                && IndexEncoder.IndexOfSequence<string, string>(s, DaemonDataSourceFactory.ResolveName('î', 8, 1485138560, typeof(nsoftware.core.IRexecEvents)), 277, 266) > -1)
            {
                lineBreak = DaemonDataSourceFactory.ResolveName('E', 2, 1485138570, typeof(EvdeFen.Functions.MAKEDATE));
            }

            // lineNumber counts lines in the output file, starting at 1. expectedLine is the line
            // that will receive the suffix. It starts at 1 and can be moved forward by a marker
            // part found on the line currently expected.
            int lineNumber = 1, expectedLine = 1;

            // Stays empty when there is no file, so the copy loop does nothing and line numbering
            // starts at 1.
            string[] lines = new string[0];

            if (fileExists)
            {
                lines = Utilities.SplitString(s, lineBreak);
            }

            ByteBuffer messageBytes = new ByteBuffer();
            foreach (string line in lines)
            {
                // Only the currently expected line is scanned for a marker part. Any other line is
                // copied unchanged.
                if (lineNumber == expectedLine)
                {
                    string[] lineparts = Utilities.SplitString(line, ResponseParser.DecodeStringFromTable(5, 851951767, '\u0092'));
                    foreach (string linepart in lineparts)
                    {
                        if (StringMatcher3.Matches<string, string>(StringConverter2.Normalize<string>(linepart, 'ɧ', 'ɽ'), StringResolver.DecodeString(12L, null, 994163289, 3), 'ʙ', '˹'))
                        {
                            expectedLine = Utilities.GetInt(Converter.GetSubstring(linepart, 9));
                        }
                    }
                }
                if (lineNumber == expectedLine)
                {
                    // The suffix is the old line count plus 3. With L old lines, those lines end
                    // at L, the double break adds lines L+1 and L+2, and the summary written below
                    // starts on line L+3.
                    messageBytes.Append(line).Append(ResponseParser.DecodeStringAlternate(7, 333517837, '\u001E')).Append(lines.Length + 3).Append(lineBreak);
                }
                else
                {
                    messageBytes.Append(line).Append(lineBreak);
                }
                // After the loop lineNumber equals L+1, one past the last copied line.
                lineNumber++;
            }

            bool includeStatus = false;
            bool includeResponseHeaders = false;
            bool includeResponseBody = false;
            bool includeRequestHeaders = false;
            bool includeRequestBody = false;
            bool includeUrl = false;
            bool includeEncoding = false;
            bool includeSecondFlag = false;
            bool includeFirstFlag = false;
            bool base64RequestBody = false;
            bool base64ResponseBody = false;
            string[] allHeaders = new string[0];
            // Section names are normalized and then split. With no names at all, the defaults in
            // the else branch apply.
            if (!Utilities.IsNullOrEmpty(settings.Sections))
            {
                allHeaders = Utilities.SplitString(StringConverter2.Normalize<string>(settings.Sections, 'Ț', 'Ȁ'), nsoftware.IPWorks.ECertMgr.DecodeString(4, 6, 675265676));
            }

            if (allHeaders.Length != 0)
            {
                foreach (string currHeader in allHeaders)
                {
                    // Each name sets at most one flag, and continue skips the remaining
                    // comparisons. Repeating a name just sets the same flag again.
                    if (SmpSessionTable.KeysEqual<string, string>(currHeader, MIMEPart.DecodeString(null, 6, 'j', 278966779), '\u0090', 'þ'))
                    {
                        includeStatus = true;
                        continue;
                    }

                    if (SmpSessionTable.KeysEqual<string, string>(currHeader, MIMEPart.DecodeString(null, 2, '6', 278966732), 'ʨ', 'ˆ'))
                    {
                        includeResponseHeaders = true;
                        continue;
                    }

                    if (SmpSessionTable.KeysEqual<string, string>(currHeader, MIMEPart.DecodeString(null, 2, 'x', 278966750), 'w', '\u0019'))
                    {
                        includeResponseBody = true;
                        continue;
                    }

                    if (SmpSessionTable.KeysEqual<string, string>(currHeader, MelmeTro.Formatters.toitalic.DecodeString(991547408, '|', 3), 'ϭ', '\u0383'))
                    {
                        includeRequestHeaders = true;
                        continue;
                    }

                    if (SmpSessionTable.KeysEqual<string, string>(currHeader, MelmeTro.Formatters.toitalic.DecodeString(991547428, '\u0098', 6), 'ɧ', 'ȉ'))
                    {
                        includeRequestBody = true;
                        continue;
                    }

                    if (SmpSessionTable.KeysEqual<string, string>(currHeader, MelmeTro.Formatters.toitalic.DecodeString(991547442, 'I', 1), 'ɯ', 'ȁ'))
                    {
                        includeUrl = true;
                        continue;
                    }

                    if (SmpSessionTable.KeysEqual<string, string>(currHeader, MIMEPart.DecodeString(null, 2, 'n', 278966830), 'γ', 'ϝ'))
                    {
                        includeEncoding = true;
                        continue;
                    }

                    if (SmpSessionTable.KeysEqual<string, string>(currHeader, ConnectionOption.DecodeString(4, 1116017358, 7), '\u0019', 'w'))
                    {
                        includeFirstFlag = true;
                        continue;
                    }

                    if (SmpSessionTable.KeysEqual<string, string>(currHeader, ReturnValueCommand.DecodeTableEntry(1079454796, 24, 7, 1L), 'Ǌ', 'Ƥ'))
                    {
                        includeSecondFlag = true;
                        continue;
                    }

                    if (SmpSessionTable.KeysEqual<string, string>(currHeader, ReturnValueCommand.DecodeTableEntry(1079454843, 25, 6, 8L), 'Ȫ', 'Ʉ'))
                    {
                        base64RequestBody = true;
                        continue;
                    }

                    if (SmpSessionTable.KeysEqual<string, string>(currHeader, ConnectionOption.DecodeString(11, 1116017404, 7), 'ʺ', '˔'))
                    {
                        base64ResponseBody = true;
                        continue;
                    }
                    else
                    {
                        // Empty names, such as those left between two adjacent separators, are
                        // ignored rather than rejected.
                        if (Utilities.IsNullOrEmpty(currHeader))
                        {
                            continue;
                        }

                        // Any other non-empty name stops the method before the file is touched.
                        // The exception message joins a fixed prefix with the rejected name.
                        throw new MIRORELOperationException(QueryPreparationStatement.ConcatenateValues<string, string>(ConnectionOption.DecodeString(4, 1116023532, 8), currHeader, 531, 517));
                    }
                }
            }
            else
            {
                // With no sections requested, only the request body and the response body are
                // written.
                includeRequestBody = true;
                includeResponseBody = true;
            }

            // rangeBytes holds the one summary line of labelled entries. sectionBytes holds the
            // text blocks that follow it, each introduced by two line breaks.
            ByteBuffer rangeBytes = new ByteBuffer();
            ByteBuffer sectionBytes = new ByteBuffer();
            if (fileExists)
            {
                // Skips the two lines added by the double break before the summary, so lineNumber
                // now points at the summary line itself (L+3).
                lineNumber += 2;
            }

            if (includeEncoding)
            {
                // Every entry in the summary is preceded by a separator only when something is
                // already there, so the first entry never has a leading separator.
                if (rangeBytes.Length > 0)
                {
                    rangeBytes.Append(StringResolver.DecodeString(12L, null, 994164342, 1));
                }
                rangeBytes.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(IServiceEvent), 7, 1094166878)).Append(InfoConsts.ToUpperText<string>(encoding, 451, 'Ǻ'));
            }

            int numLines;
            // When sg is set, request headers are left out entirely.
            if (includeRequestHeaders && !sg)
            {
                ByteBuffer headerBytes = new ByteBuffer();
                if (!Utilities.IsNullOrEmpty(ro.GetAccept()))
                {
                    headerBytes.Append(MelmeTro.Formatters.toitalic.DecodeString(991549065, 'ý', 4)).Append(ro.GetAccept()).Append(lineBreak);
                }
                if (!Utilities.IsNullOrEmpty(ro.GetContentType()))
                {
                    headerBytes.Append(MIMEPart.DecodeString(null, 1, 'Å', 278967204)).Append(ro.GetContentType()).Append(lineBreak);
                }
                if (!Utilities.IsNullOrEmpty(ro.GetOtherHeaders()))
                {
                    // The other headers are appended as they are, with no line break added after
                    // them.
                    headerBytes.Append(ro.GetOtherHeaders());
                }
                if (headerBytes.Length > 0)
                {
                    // Moves past the two breaks that introduce this block, so lineNumber is the
                    // block's first line.
                    lineNumber += 2;
                    if (rangeBytes.Length > 0)
                    {
                        rangeBytes.Append(StringResolver.DecodeString(9L, null, 994164340, 3));
                    }
                    // The line count is the number of breaks in the transformed header text. The
                    // range runs from lineNumber to lineNumber plus that count, and lineNumber
                    // then advances by the same amount.
                    numLines = Utilities.SplitString(EvdeFen.Functions.UPPER.Apply<string>(ObjectHelper.AsString<object>(headerBytes, 439, 'ƀ'), 710, 646), false, lineBreak, false).Length - 1;
                    rangeBytes.Append(nsoftware.IPWorks.ECertMgr.DecodeString(10, 2, 675264548)).Append(lineNumber).Append(nsoftware.IPWorks.ECertMgr.DecodeString(13, 1, 675265675)).Append(lineNumber + numLines);
                    sectionBytes.Append(QueryPreparationStatement.ConcatenateValues<string, string>(lineBreak, lineBreak, 143, 153)).Append(EvdeFen.Functions.UPPER.Apply<string>(ObjectHelper.AsString<object>(headerBytes, 448, 'Ƿ'), 33, 97));
                    lineNumber += numLines;
                }
            }

            if (includeRequestBody)
            {
                string body;
                if (base64RequestBody)
                {
                    // For base64 output, the raw bytes in rw are preferred. settings.Body is used
                    // only when rw is null.
                    if (rw == null)
                    {
                        body = Utilities.BASE64Encode(settings.Body);
                    }
                    else
                    {
                        body = Utilities.BASE64Encode(rw);
                    }
                }
                else
                {
                    // Otherwise the body is built from rw and ru. settings.Body is the fallback
                    // when that result is null or empty.
                    body = Utilities.GetString(rw, ru);
                    if (Utilities.IsNullOrEmpty(body))
                    {
                        body = settings.Body;
                    }
                }

                // A request-body section is written only when the transformed body measures above
                // zero and sg is false. In every other case only a short entry is added to the
                // summary, in the else branch.
                if (execmodel.ExistsExecutor.Measure<string>(EvdeFen.Functions.UPPER.Apply<string>(Utilities.GetValueAsString(body, ResponseParser.DecodeStringAlternate(6, 333513044, 's')), 163, 227), '̓', 'ͷ') > 0 && !sg)
                {
                    lineNumber += 2;
                    if (rangeBytes.Length > 0)
                    {
                        rangeBytes.Append(StringResolver.DecodeString(3L, null, 994164342, 1));
                    }
                    // Lines are counted the same way as for headers, but on the untransformed body
                    // text.
                    numLines = Utilities.SplitString(Utilities.GetValueAsString(body, ResponseParser.DecodeStringAlternate(1, 333513043, 'ü')), false, lineBreak, false).Length - 1;
                    rangeBytes.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.DbFunctions), 8, 1094166906)).Append(lineNumber).Append(nsoftware.IPWorks.ECertMgr.DecodeString(2, 6, 675265676)).Append(lineNumber + numLines);
                    sectionBytes.Append(QueryPreparationStatement.ConcatenateValues<string, string>(lineBreak, lineBreak, 312, 302)).Append(Utilities.GetValueAsString(body, ResponseParser.DecodeStringAlternate(0, 333513042, '\u001B')));
                    lineNumber += numLines;

                    // Default label for the body's content kind. It is replaced when the
                    // transformed body matches one test, or either of two others.
                    string contentKind = MelmeTro.Formatters.toitalic.DecodeString(991548391, '\n', 0);
                    if (StringMatcher3.Matches<string, string>(EvdeFen.Functions.UPPER.Apply<string>(Utilities.GetValueAsString(body, ResponseParser.DecodeStringAlternate(4, 333513046, '*')), 373, 309), nsoftware.IPWorks.ECertMgr.DecodeString(9, 4, 675264709), 'ʯ', 'ˏ'))
                    {
                        contentKind = TDS.Core.TDS_Token.DecodeCachedString(typeof(LookupTables.FixedBlock838), 2, 1094166880);
                    }
                    else if (StringMatcher3.Matches<string, string>(EvdeFen.Functions.UPPER.Apply<string>(Utilities.GetValueAsString(body, ResponseParser.DecodeStringAlternate(2, 333513040, '\u0096')), 498, 434), nsoftware.IPWorks.ECertMgr.DecodeString(1, 6, 675264715), 'Ϝ', 'μ')
                        || StringMatcher3.Matches<string, string>(EvdeFen.Functions.UPPER.Apply<string>(Utilities.GetValueAsString(body, ResponseParser.DecodeStringAlternate(0, 333513042, '$')), 370, 306), MelmeTro.Formatters.toitalic.DecodeString(991545755, '\u008E', 1), '\u00AD', 'Í'))
                    {
                        contentKind = nsoftware.IPWorks.ECertMgr.DecodeString(3, 0, 675264713);
                    }

                    if (rangeBytes.Length > 0)
                    {
                        rangeBytes.Append(StringResolver.DecodeString(2L, null, 994164343, 0));
                    }
                    rangeBytes.Append(ReturnValueCommand.DecodeTableEntry(1079452929, 7, 5, 0L)).Append(contentKind);
                    // Base64 bodies get two extra markers in their summary entry, so a reader
                    // knows to decode the block.
                    if (base64RequestBody)
                    {
                        rangeBytes.Append(StringResolver.DecodeString(5L, null, 994164341, 2));
                        rangeBytes.Append(nsoftware.IPWorks.ECertMgr.DecodeString(9, 5, 675264757));
                    }
                }
                else
                {
                    if (rangeBytes.Length > 0)
                    {
                        rangeBytes.Append(StringResolver.DecodeString(6L, null, 994164343, 0));
                    }
                    rangeBytes.Append(MIMEPart.DecodeString(null, 0, '\u0003', 278966562));
                }
            }

            if (includeStatus)
            {
                // The second field of the split status line is recorded. A status line that yields
                // fewer than two fields adds nothing.
                string[] statusParts = Utilities.SplitString(r.GetStatusLine(), true, ReturnValueCommand.DecodeTableEntry(1079453761, 21, 6, 6L));
                if (statusParts.Length >= 2)
                {
                    if (rangeBytes.Length > 0)
                    {
                        rangeBytes.Append(StringResolver.DecodeString(1L, null, 994164351, 8));
                    }
                    rangeBytes.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.radians), 2, 1094167258)).Append(statusParts[1]);
                }
            }

            // settings.SkipResponse suppresses both response sections, whatever the requested
            // flags say.
            if (includeResponseHeaders && !settings.SkipResponse)
            {
                lineNumber += 2;
                if (rangeBytes.Length > 0)
                {
                    rangeBytes.Append(StringResolver.DecodeString(11L, null, 994164343, 0));
                }
                // The transformed headers are both counted and written, so the recorded range
                // matches the text actually placed in the file.
                string responseHeaders = EvdeFen.Functions.UPPER.Apply<string>(r.GetTransferredHeaders(), 546, 610);
                numLines = Utilities.SplitString(responseHeaders, lineBreak).Length - 1;
                rangeBytes.Append(ResponseParser.DecodeStringAlternate(3, 333517627, ',')).Append(lineNumber).Append(nsoftware.IPWorks.ECertMgr.DecodeString(1, 5, 675265679)).Append(lineNumber + numLines);
                sectionBytes.Append(QueryPreparationStatement.ConcatenateValues<string, string>(lineBreak, lineBreak, 791, 769)).Append(responseHeaders);
                lineNumber += numLines;
            }

            if (includeResponseBody && !settings.SkipResponse)
            {
                lineNumber += 2;
                if (rangeBytes.Length > 0)
                {
                    rangeBytes.Append(StringResolver.DecodeString(1L, null, 994164337, 6));
                }
                string value;
                if (base64ResponseBody)
                {
                    // Base64 output uses the raw response bytes unchanged. The string path below
                    // applies two replacements before counting lines.
                    value = Utilities.BASE64Encode(r.GetTransferredDataB());
                }
                else
                {
                    value = Utilities.GetString(r.GetTransferredDataB());
                    value = Utilities.ReplaceString(value, DaemonDataSourceFactory.ResolveName('U', 7, 1485138185, typeof(ITableComparer)), DaemonDataSourceFactory.ResolveName('\u001B', 4, 1485138572, typeof(DoneToken)));
                    value = Utilities.ReplaceString(value, DaemonDataSourceFactory.ResolveName('Ë', 4, 1485138572, typeof(nsoftware.core.ISmtpEvents)), DaemonDataSourceFactory.ResolveName('Ë', 1, 1485138191, typeof(DecompressingDataSink)));
                }
                // Counting happens after the replacements, because they can change the number of
                // break sequences in the text.
                numLines = Utilities.SplitString(value, lineBreak).Length - 1;
                rangeBytes.Append(StringResolver.DecodeString(3L, null, 994164589, 0)).Append(lineNumber).Append(nsoftware.IPWorks.ECertMgr.DecodeString(3, 5, 675265679)).Append(lineNumber + numLines);
                if (base64ResponseBody)
                {
                    rangeBytes.Append(StringResolver.DecodeString(0L, null, 994164338, 5));
                    rangeBytes.Append(ConnectionOption.DecodeString(11, 1116023933, 3));
                }
                sectionBytes.Append(QueryPreparationStatement.ConcatenateValues<string, string>(lineBreak, lineBreak, 106, 124)).Append(value);
                lineNumber += numLines;
            }

            // The two flag entries add only fixed text to the summary. They add no section and do
            // not move lineNumber.
            if (includeFirstFlag)
            {
                if (rangeBytes.Length > 0)
                {
                    rangeBytes.Append(StringResolver.DecodeString(1L, null, 994164342, 1));
                }
                rangeBytes.Append(DaemonDataSourceFactory.ResolveName('Ä', 2, 1485143407, typeof(EvdeFen.Sql.SqlTokenizer)));
            }

            if (includeSecondFlag)
            {
                if (rangeBytes.Length > 0)
                {
                    rangeBytes.Append(StringResolver.DecodeString(11L, null, 994164340, 3));
                }
                rangeBytes.Append(ReturnValueCommand.DecodeTableEntry(1079452980, 20, 3, 14L));
            }

            if (includeUrl)
            {
                if (rangeBytes.Length > 0)
                {
                    rangeBytes.Append(StringResolver.DecodeString(4L, null, 994164338, 5));
                }
                // The URL is recorded after one substring replacement.
                rangeBytes.Append(ResponseParser.DecodeStringAlternate(4, 333517776, '\u008F')).Append(Utilities.ReplaceString(r.GetURL(), ResponseParser.DecodeStringFromTable(1, 851951763, '\u000C'), MIMEPart.DecodeString(null, 7, '\u007F', 278955775)));
            }

            if (fileExists)
            {
                messageBytes.Append(string.Concat(lineBreak, lineBreak));
            }
            // The summary goes first, then the sections, in the order the blocks above appended
            // them. The line ranges assume exactly this order.
            messageBytes.Append(rangeBytes.ToString()).Append(sectionBytes.ToString());
            // The file is removed and rewritten from messageBytes, which already carries the old
            // lines. If the write fails after the delete, the old content is lost.
            Utilities.DeleteFile(settings.FilePath);
            Utilities.WriteToFile(messageBytes.ToString(), settings.FilePath);
        }
    }
}
