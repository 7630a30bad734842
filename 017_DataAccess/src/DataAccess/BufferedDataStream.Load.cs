using System;

namespace DataAccess
{
    internal partial class BufferedDataStream : ConnectionBuffer, ICertificateHolder, IMessageSender
    {
        /// <summary>
        /// Applies settings when configure is set, then starts the exchange; with waitForCompletion
        /// it blocks until the exchange leaves the started state.
        /// </summary>
        internal void Load(bool configure, bool waitForCompletion)
        {
            // Position and Deadline are saved so that the temporary Position below can be undone
            // in the finally block, including when an exception is thrown.
            int savedPosition = Position;
            long savedDeadline = Deadline;
            bool adjusted = false;

            // Position is moved to state.Depth only when configuring with a positive depth. Only
            // then does the finally block restore anything.
            if (configure && state.Depth > 0)
            {
                Position = state.Depth;
                adjusted = true;
                Reset2();
            }

            try
            {
                if (configure)
                {
                    UpdateMaxPacketSize();

                    // This branch runs only while the connection is closed and the reader uses
                    // SSL. If TryLoad fails, ParseRecord runs instead, and the reader's port is
                    // then set to 0 in either case.
                    if (!IsOpen() && reader != null && reader.GetUseSsl())
                    {
                        if (!ConnectionSettings11.TryLoad(PendingInput, PacketId, null))
                            ParseRecord();
                        reader.UpdatePort(0);
                    }

                    // A match disables the reader. The transport then takes its host and timeout
                    // straight from PendingInput and PacketId, even if the reader has a node.
                    bool matched = ConnectionSettings11.MatchEntries(GetUserName3(), PendingInput, PacketId, null);
                    if (reader != null)
                        reader.SetEnabled(!matched);

                    // The reader's node text and port are used only when the reader exists, has a
                    // non-zero node level and the user did not match.
                    if (reader != null && reader.GetNodeLevel() != 0 && !matched)
                    {
                        transport.SetHostName(reader.GetNodeText());
                        transport.SetTimeoutSeconds(reader.GetPort());
                    }
                    else
                    {
                        transport.SetHostName(PendingInput);
                        transport.SetTimeoutSeconds(PacketId);
                    }

                    ResultText = ResponseParser.DecodeStringAlternate(6, 333513044, '\u0085');
                    // Position 1 marks a configured session. Position 0 means nothing to start, so
                    // the transport is cleared and the method returns without starting.
                    state.Position = 1;
                    Stage = 0;
                    TokenReader.ResetBuffer();
                    CaptureException(null);
                    transport.SetReload(true);
                }

                if (state.Position == 0)
                {
                    transport.SetPair(false, false);
                    return;
                }

                // Position 3 marks a started exchange. Length 1 means the caller waits and Length
                // 2 means it does not; only Length 1 enters the loop below.
                state.Position = 3;
                state.Length = waitForCompletion ? 1 : 2;

                int previousPosition = state.Position;
                try
                {
                    transport.SetPair(configure, waitForCompletion);
                }
                catch (ProtocolException ex)
                {
                    // Setting Position to 0 on failure makes a later call that does not configure
                    // return early instead of restarting a failed exchange.
                    state.Position = 0;
                    throw ex;
                }

                if (state.Length == 1)
                {
                    // The loop keeps calling UpdateTimeout while Position is still 3 or
                    // state.HasValue is set. It has no exit of its own, so a failure surfaces only
                    // as a ProtocolException.
                    while (previousPosition == state.Position || state.HasValue)
                    {
                        try
                        {
                            base.UpdateTimeout();
                        }
                        catch (ProtocolException ex)
                        {
                            state.Position = 0;
                            // A failure while waiting also clears the transport pair, unlike a
                            // failure in the first SetPair call.
                            transport.SetPair(false, false);
                            throw ex;
                        }
                    }
                }
            }
            finally
            {
                if (adjusted)
                {
                    Position = savedPosition;
                    // Deadline goes back to its saved value only when IsEnabled2 holds. Otherwise
                    // a deadline changed during the load is kept.
                    if (IsEnabled2) Deadline = savedDeadline;
                }
            }
        }

        /// <summary>
        /// A null value and a value that is empty after normalising each return a fixed string. Any
        /// other value is returned as it was normalised, with every entry checked first.
        /// </summary>
        private string ResolveKey(string value)
        {
            if (value == null) return ResponseParser.DecodeStringAlternate(2, 333513040, '}');

            value = EvdeFen.Functions.UPPER.Normalize<string>(value, 177, 241);
            if (execmodel.ExistsExecutor.GetLength<string>(value, 'μ', 'Έ') == 0) return ResponseParser.DecodeStringAlternate(7, 333513045, '\u001A');

            string[] entries = (string[])ByteConverter.SplitTextFull(value, nsoftware.IPWorks.ECertMgr.DecodeString(14, 8, 675265666), true, false);

            for (int index = 0; index < entries.Length; index++)
            {
                string[] pair = (string[])ByteConverter.SplitTextFull(entries[index], MelmeTro.core.ConnectionOption.DecodeString(0, 1116017349, 6), true, false);

                // Each entry must split into exactly two parts, a name and a setting. Zero, one or
                // three parts all raise error 202.
                if (pair.Length != 2)
                {
                    throw new ProtocolException(202, string.Concat(StringResolver.DecodeString(4L, null, 994093197, 6), entries[index], nsoftware.IPWorks.ECertMgr.DecodeString(6, 1, 675254010)));
                }

                string name = StringConverter2.Normalize<string>(EvdeFen.Functions.UPPER.Normalize<string>(pair[0], 354, 290), '\u0007', '\u001D');
                string setting = StringConverter2.Normalize<string>(EvdeFen.Functions.UPPER.Normalize<string>(pair[1], 306, 370), 'ȯ', 'ȵ');

                bool knownName =
                    SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringFromTable(6, 851951742, '@'), 'Ϟ', 'ΰ') ||
                    SmpSessionTable.KeysEqual<string, string>(name, StringResolver.DecodeString(15L, null, 994177135, 1), 'ț', 'ɵ') ||
                    SmpSessionTable.KeysEqual<string, string>(name, TDS.Core.TDS_Token.DecodeCachedString(typeof(PbkdfHelper), 5, 1094184775), '˂', 'ʬ') ||
                    SmpSessionTable.KeysEqual<string, string>(name, StringResolver.DecodeString(12L, null, 994140036, 7), 'Ǎ', 'ƣ') ||
                    SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.ConnectionOption.DecodeString(12, 1116046148, 1), '\u0379', '̗') ||
                    SmpSessionTable.KeysEqual<string, string>(name, TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.VariableBoundary.LessOrEqualGreaterThan), 3, 1094128605), '˚', 'ʴ') ||
                    SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.MIMEPart.DecodeString(null, 4, '\u0004', 278921297), 'ǰ', 'ƞ') ||
                    SmpSessionTable.KeysEqual<string, string>(name, StringResolver.DecodeString(8L, null, 994155793, 7), 'Τ', 'ϊ');

                // An unknown name makes knownSetting false. One error therefore covers both an
                // unknown name and an unknown setting.
                bool knownSetting = knownName && (
                    SmpSessionTable.KeysEqual<string, string>(setting, ResponseParser.DecodeStringFromTable(3, 851950546, '\u0081'), '́', '̯') ||
                    SmpSessionTable.KeysEqual<string, string>(setting, ResponseParser.DecodeStringFromTable(1, 851927032, 'Ç'), 'ˏ', 'ʡ') ||
                    SmpSessionTable.KeysEqual<string, string>(setting, ResponseParser.DecodeStringFromTable(1, 851927030, 'U'), '̖', '\u0378') ||
                    SmpSessionTable.KeysEqual<string, string>(setting, MelmeTro.core.MIMEPart.DecodeString(null, 1, 'Ý', 278923525), 'Ϊ', 'τ') ||
                    SmpSessionTable.KeysEqual<string, string>(setting, StringResolver.DecodeString(10L, null, 994155796, 2), 'Ğ', 'Ű'));

                if (!knownSetting)
                    throw new ProtocolException(202, string.Concat(StringResolver.DecodeString(8L, null, 994093199, 4), entries[index], nsoftware.IPWorks.ECertMgr.DecodeString(9, 8, 675254003)));
            }

            return value;
        }

        /// <summary>
        /// Follows the same null and empty rules as ResolveKey, but each entry is only checked
        /// against one fixed text. Any entry that fails the check raises error 202.
        /// </summary>
        private string ResolveAlias(string value)
        {
            if (value == null) return ResponseParser.DecodeStringAlternate(6, 333513044, '*');
            value = EvdeFen.Functions.UPPER.Normalize<string>(value, 200, 136);
            if (execmodel.ExistsExecutor.GetLength<string>(value, 'ƌ', 'Ƹ') == 0) return ResponseParser.DecodeStringAlternate(3, 333513041, '\u000E');
            string[] entries = (string[])ByteConverter.SplitTextFull(value, nsoftware.IPWorks.ECertMgr.DecodeString(14, 0, 675265674), true, false);

            for (int index = 0; index < entries.Length; index++)
            {
                if (!EvdeFen.Functions.ACOS.Contains<string, string>(MelmeTro.Formatters.toitalic.DecodeString(991512039, '\u00c0', 2), entries[index], 'ǣ', 407))
                    throw new ProtocolException(202, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079440143, 28, 4, 10L), entries[index], nsoftware.IPWorks.ECertMgr.DecodeString(0, 3, 675254008), 'ˠ', 650));
            }
            return value;
        }

        /// <summary>
        /// Same pattern as ResolveAlias, with a different allowed text and a different message.
        /// </summary>
        private string ResolveName(string value)
        {
            if (value == null) return ResponseParser.DecodeStringAlternate(2, 333513040, '¥');
            value = EvdeFen.Functions.UPPER.Normalize<string>(value, 360, 296);
            if (execmodel.ExistsExecutor.GetLength<string>(value, 'Ǧ', 'ǒ') == 0) return ResponseParser.DecodeStringAlternate(2, 333513040, '®');
            string[] entries = (string[])ByteConverter.SplitTextFull(value, nsoftware.IPWorks.ECertMgr.DecodeString(12, 4, 675265678), true, false);

            for (int index = 0; index < entries.Length; index++)
            {
                if (!EvdeFen.Functions.ACOS.Contains<string, string>(ResponseParser.DecodeStringFromTable(8, 851921824, 'Ø'), entries[index], 'ƣ', 471))
                    throw new ProtocolException(202, ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(0L, null, 994093277, 3), entries[index], nsoftware.IPWorks.ECertMgr.DecodeString(11, 2, 675254009), 'ƿ', 469));
            }
            return value;
        }
    }
}
