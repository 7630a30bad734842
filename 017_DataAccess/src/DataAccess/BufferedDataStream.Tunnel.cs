/*
 * Runs a staged parser over incoming byte segments. Each call loads the segment into TokenReader,
 * and the integer Stage decides how it is read: a status line, then header lines, then either a
 * counted body or hexadecimal length lines, and finally a credentialed resend and the reply to it.
 * Stages 1 and 5 split a status line into code and reason. They either move to stage 6, which
 * points transport recording back at autoFlush and state.Buffer before calling Initialize, or they
 * throw ProtocolException 118. ExpectedLength, BytesRead and state.IsClosed carry counts and mode
 * between calls, and ResendWithCredentials sends the rebuilt request and sets Stage to 5 so the
 * next status line is read as its reply.
 */
using System;
using System.Globalization;
namespace DataAccess
{
    
    internal partial class BufferedDataStream : ConnectionBuffer, ICertificateHolder, IMessageSender
    {
        private void ParseSegment(byte[] data, bool complete)
        {
            TokenReader.LoadContent(data);
            // When the segment is incomplete and transport is recording, the method returns right
            // after loading, so no stage logic runs and the closing ResetBuffer is skipped.
            if (!complete && transport.IsRecording())
            {
                return;
            }

            string line;
            int first;
            int second;
            string code;
            string reason;
            // Only stages 1, 2, 3, 4, 5 and 7 have cases; any other value, such as 6, runs nothing
            // here and only resets the buffer.
            switch (Stage)
            {
                case 1:
                    line = TokenReader.ToEncodedText();
                    // The code is the text strictly between the first separator and the next one
                    // after it, and the reason is everything after the second; with separators at
                    // 8 and 12, the code is characters 9 to 11 and the reason starts at 13.
                    first = IndexEncoder.IndexOfSequence<string, string>(line, ReturnValueCommand.DecodeTableEntry(1079453760, 4, 7, 13L), 540, 515);
                    second = FormulaAliasRewriter.IndexOfFrom<string, string>(line, ReturnValueCommand.DecodeTableEntry(1079453775, 21, 8, 2L), first + 1, 686, 723);
                    code = MelmeTro.core.j2cs.Converter.GetSubstring(line, first + 1, second);
                    reason = MelmeTro.core.j2cs.Converter.GetSubstring(line, second + 1);
                    int status = execmodel.ExistsExecutor.ParseOrLength<string>(EvdeFen.Functions.UPPER.TrimText<string>(code, 1010, 946), '\t', '<');
                    // Only status 401, status 407 or a code whose first character is '2' get past
                    // this check; any other line is reported as error 118 and thrown with its
                    // status and reason.
                    if (status != 401 && status != 407 && EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(code, 0, 'ˍ', 675) != '2')
                    {
                        Load(false, false);
                        OnError(118, line);
                        string message = ArrayJoiner.JoinValues(new object[]
                        {
                            MelmeTro.Formatters.toitalic.Ⴃ(991516701, ')', 4),
                            status,
                            ReturnValueCommand.DecodeTableEntry(1079453761, 12, 6, 7L),
                            reason
                        }, 'ˁ', 'ʫ');
                        throw new ProtocolException(118, message);
                    }

                    TokenReader.ResetBuffer();
                    // A code starting with '2' finishes at once; 401 and 407 fall through to
                    // header parsing in stage 2.
                    if (EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(code, 0, '·', 1001) == '2')
                    {
                        Stage = 6;
                        // Recording and key bytes are set before Initialize, and the early return
                        // skips the final ResetBuffer, which already ran above.
                        transport.SetRecording(autoFlush);
                        transport.SetKeyBytes(this.state.Buffer);
                        this.Initialize();
                        return;
                    }

                    Stage = 2;
                    break;

                case 2:
                    line = TokenReader.ToEncodedText();
                    // A line that parses to 0 ends the header block: without IsClosed, stage 3
                    // counts ExpectedLength bytes with recording off; with IsClosed, stage 7 reads
                    // a length line instead.
                    if (execmodel.ExistsExecutor.ParseOrLength<string>(line, '\u0080', '´') == 0)
                    {
                        if (!this.state.IsClosed)
                        {
                            Stage = 3;
                            transport.SetRecording(false);
                            transport.SetKeyBytes(DeferredResult.EmptyBytes);
                        }
                        else
                        {
                            Stage = 7;
                        }
                        break;
                    }

                    string name = HeaderParser2.ExtractHeaderName(line);
                    string value = HeaderParser2.ExtractHeaderValue(line);
                    if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(name, MelmeTro.core.ConnectionOption.DecodeString(15, 1116050814, 5)))
                    {
                        // Resets BytesRead and clears IsClosed so that stage 3 counts against this
                        // length.
                        ExpectedLength = execmodel.ExistsExecutor.ParseOrLength<string>(EvdeFen.Functions.UPPER.TrimText<string>(value, 614, 550), 'ƃ', 'ƶ');
                        BytesRead = 0;
                        this.state.IsClosed = false;
                    }
                    else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(name, StringResolver.DecodeString(8L, null, 994093544, 6)))
                    {
                        // The challenge goes to outbox only when the lowered and trimmed value
                        // matches the decoded string.
                        if (StringMatcher3.Matches<string, string>(EvdeFen.Functions.UPPER.TrimText<string>(StringConverter2.ToLowerOrFullPath<string>(value, '϶', 'Ϭ'), 221, 157), StringResolver.DecodeString(6L, null, 994164156, 8), '͵', '̕'))
                        {
                            outbox.ParseChallenge(value);
                        }
                    }
                    else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(name, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.GeneralQueryEvaluation), 0, 1094134810)))
                    {
                        // Setting IsClosed here sends the end of the header block to stage 7
                        // instead of stage 3.
                        if (execmodel.ExistsExecutor.ParseOrLength<string>(value, 'ɜ', 'ɨ') > 0
                            && MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(value, StringResolver.DecodeString(8L, null, 994093595, 0)))
                        {
                            this.state.IsClosed = true;
                        }
                    }
                    break;

                case 3:
                    // Example: with ExpectedLength 10 and segments of 6 and 4 bytes, BytesRead
                    // reaches 10; without IsClosed the code moves to stage 4 and resends, and with
                    // IsClosed it returns to stage 7 for the next length line.
                    BytesRead += data.Length;
                    if (this.state.IsClosed || BytesRead >= ExpectedLength)
                    {
                        if (!this.state.IsClosed)
                        {
                            Stage = 4;
                            ResendWithCredentials();
                        }
                        else if (BytesRead >= ExpectedLength)
                        {
                            Stage = 7;
                        }
                        else
                        {
                            // With IsClosed set and the count not yet reached, two extra bytes are
                            // added toward ExpectedLength.
                            BytesRead += 2;
                        }
                    }
                    break;

                case 4:
                    // ResendWithCredentials leaves Stage at 5, so this branch sends once per entry
                    // into stage 4.
                    ResendWithCredentials();
                    break;

                case 5:
                    line = TokenReader.ToEncodedText();
                    first = IndexEncoder.IndexOfSequence<string, string>(line, ReturnValueCommand.DecodeTableEntry(1079453766, 5, 1, 4L), 365, 370);
                    second = FormulaAliasRewriter.IndexOfFrom<string, string>(line, ReturnValueCommand.DecodeTableEntry(1079453763, 10, 4, 2L), first + 1, 276, 361);
                    code = MelmeTro.core.j2cs.Converter.GetSubstring(line, first + 1, second);
                    reason = MelmeTro.core.j2cs.Converter.GetSubstring(line, second + 1);
                    // The reply to the resend is accepted only with a code starting with '2'; 401
                    // and 407 are not retried here, so a second rejection throws.
                    if (EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(code, 0, '»', 213) == '2')
                    {
                        TokenReader.ResetBuffer();
                        Stage = 6;
                        transport.SetRecording(autoFlush);
                        transport.SetKeyBytes(this.state.Buffer);
                        this.Initialize();
                        return;
                    }

                    Load(false, false);
                    // The error text comes from state.CurrentToken rather than from the parsed
                    // line.
                    OnError(118, this.state.CurrentToken.ToEncodedText());
                    string failure = string.Concat(
                        DaemonDataSourceFactory.ResolveName('$', 7, 1485169460, typeof(EquiInnerJoinNormalizer)),
                        code,
                        ReturnValueCommand.DecodeTableEntry(1079453764, 10, 3, 6L),
                        reason);
                    throw new ProtocolException(118, failure);

                case 7:
                    try
                    {
                        // The trimmed line is parsed as hexadecimal, so "1a" gives 26 and leads to
                        // stage 3, while "0" turns recording off and moves to stage 4.
                        ExpectedLength = MemoryQueryStatement.ParseNumber<string>(EvdeFen.Functions.UPPER.TrimText<string>(TokenReader.ToEncodedText(), 278, 342), NumberStyles.HexNumber, 705, 745);
                        BytesRead = 0;
                        if (ExpectedLength == 0)
                        {
                            transport.SetRecording(false);
                            transport.SetKeyBytes(DeferredResult.EmptyBytes);
                            Stage = 4;
                        }
                        else
                        {
                            Stage = 3;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any parse failure is rethrown as ProtocolException 118 carrying the
                        // formatted original exception.
                        throw new ProtocolException(118, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.Ⴃ(null, 3, '\u0018', 278923606), ProtocolException.FormatException(ex), 740, 754));
                    }
                    break;
            }

            // Resetting after each handled stage makes the next segment start from an empty
            // reader.
            TokenReader.ResetBuffer();
        }

        /// <summary>
        /// Loads the user, database and password from reader into outbox, builds the authorization
        /// header, then joins nine parts (text, cursor, credentials and connection string among
        /// them), encodes them as UTF-8 and sends the result.
        /// </summary>
        private void ResendWithCredentials()
        {
            outbox.SetCredentials(reader.GetUser(), reader.GetDatabase());
            outbox.SetRequest(MelmeTro.Formatters.toitalic.Ⴃ(991516774, '¨', 8), reader.GetPassword(), DeferredResult.EmptyBytes);
            string credentials = outbox.BuildAuthorizationHeader();
            string request = ArrayJoiner.JoinValues(new object[]
            {
                ResponseParser.DecodeStringAlternate(4, 333548264, '\u0080'),
                this.GetText2(),
                ResponseParser.DecodeStringFromTable(5, 851956691, 'Q'),
                this.GetCursor(),
                ResponseParser.DecodeStringAlternate(1, 333548905, '@'),
                credentials,
                DaemonDataSourceFactory.ResolveName('t', 4, 1485138186, typeof(MockingQueryRewriter)),
                this.BuildConnectionString(),
                DaemonDataSourceFactory.ResolveName('ã', 2, 1485138188, typeof(EvdeFen.Sql.IConnectionPool))
            }, 'Ő', 'ĺ');
            this.SendPacket(ByteConverter.EncodeUtf8Bytes(request));
            // Stage changes only after SendPacket returns, so a failed send leaves the previous
            // stage in place.
            Stage = 5;
        }
    }
}
