namespace DataAccess
{
    internal sealed partial class CommandExecutor2 : TransferChannel
    {
        /// <summary>
        /// Resolves host and port for the given setting key into reader, then sets a mode value
        /// through UpdatePort. Zero means no usable endpoint.
        /// </summary>
        private void ProcessQuery(string a)
        {
            if (execmodel.ExistsExecutor.ParseOrLength<string>(this.options.ႷႭ, 'ɒ', 'ɦ') != 0 && execmodel.ExistsExecutor.ParseOrLength<string>(a, '̎', '̺') == 0)
            {
                UpdateTimeout();
            }

            // The key is stored before any lookup, so options keeps it even when resolution fails
            // and the method returns early.
            this.options.ႷႭ = a;

            if (reader == null)
            {
                // reader is created on first use and reused by later calls.
                reader = new ConnectionConfig5();
            }
            this.reader.SetNodeText(this.ResolveValue(a));
            this.reader.SetPort(this.ParseOffset(a));

            // Stays false unless a name passes the check on Ⴈ and the port is not negative.
            bool resolved = false;
            if (!DeferredResult.GetIsInitialized())
            {
                string hostName = ResponseParser.DecodeStringAlternate(4, 333513046, 'Õ');
                int hostPort = -1;
                // Ⴈ may replace both values through ref. The starting port of -1 marks that no
                // port was supplied.
                this.ႠႳ(Message, ref hostName, ref hostPort);
                if (execmodel.ExistsExecutor.ParseOrLength<string>(hostName, '4', '\0') > 0 && hostPort > -1)
                {
                    this.reader.SetNodeText(hostName);
                    this.reader.SetPort(hostPort);
                    resolved = true;
                }
            }

            // TryStart is only attempted when nothing was resolved above. A failed start leaves
            // mode zero and skips the keyword checks.
            if (!resolved && !base.TryStart())
            {
                reader.UpdatePort(0);
                return;
            }

            object nodeText = reader.GetNodeText();
            int nodePort = reader.GetPort();

            // A host that fails the Ⴈ check, or a port of zero, always forces mode zero, whatever
            // the key is.
            if (execmodel.ExistsExecutor.ParseOrLength<string>(nodeText as string, '˯', '˛') == 0 || nodePort == 0)
            {
                reader.UpdatePort(0);
            }
            else if (SmpSessionTable.KeysEqual<string, string>(a, MelmeTro.core.ConnectionOption.DecodeString(4, 1116032132, 1), 'ƌ', 'Ǣ'))
            {
                reader.UpdatePort(7);
            }
            else if (SmpSessionTable.KeysEqual<string, string>(a, ResponseParser.DecodeStringFromTable(7, 851944235, '\u009E'), 'û', '\u0095'))
            {
                reader.UpdatePort(3);
            }
            else if (SmpSessionTable.KeysEqual<string, string>(a, ReturnValueCommand.DecodeTableEntry(1079440933, 23, 0, 2L), 'Ȭ', 'ɂ'))
            {
                reader.UpdatePort(0);
            }
            else
            {
                // A key that matches none of the three keywords falls through to mode one.
                reader.UpdatePort(1);
            }
        }

        /// <summary>
        /// Only the first element of the label list is examined. With no valid setting or an empty
        /// list, a fixed fallback string comes back instead.
        /// </summary>
        private string ResolveValue(string a)
        {
            if (!ConnectionSettings11.Validate(useCompression))
            {
                return ResponseParser.DecodeStringAlternate(2, 333513040, '\u0018');
            }

            StringEnumeration elements = new StringEnumeration(ConnectionSettings11.ReadLabel(useCompression), ReturnValueCommand.DecodeTableEntry(1079453879, 6, 6, 5L));
            if (!elements.HasPendingElement())
            {
                return ResponseParser.DecodeStringAlternate(1, 333513043, 'é');
            }

            object element = elements.ReadNextElement();
            int start = IndexEncoder.IndexOfSequence<string, string>(element as string, ResponseParser.DecodeStringAlternate(6, 333513749, '\u0098'), 609, 638);
            if (start < 0)
            {
                start = IndexEncoder.IndexOfSequence<string, string>(element as string, MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'û', 278958140), 763, 740);
            }
            if (start >= 0)
            {
                // Moves start past a two-character marker, so later substrings begin after it.
                // Branches that test start < 0 see the value from before this shift.
                start += 2;
            }

            int end = BufferEncoder.FindLastIndex<string, string>(element as string, ResponseParser.DecodeStringFromTable(3, 851956693, ':'), 72, 107);

            // With no leading marker, the text before the last separator is returned, unless the
            // key is the excluded keyword.
            if (start < 0 && end > -1 && !SmpSessionTable.KeysEqual<string, string>(a, ReturnValueCommand.DecodeTableEntry(1079440931, 27, 6, 7L), 'ă', 'ŭ'))
            {
                return ByteConverter.SubstringRange(element as string, 0, end);
            }

            if (end > -1 && StringMatcher3.Matches<string, string>(element as string, QueryPreparationStatement.ConcatenateValues<string, string>(a, ResponseParser.DecodeStringAlternate(5, 333513750, 'l'), 197, 211), 'Ğ', 'ž'))
            {
                return ByteConverter.SubstringRange(element as string, start + 1, end);
            }

            if (end > 0 && StringMatcher3.Matches<string, string>(element as string, QueryPreparationStatement.ConcatenateValues<string, string>(a, MelmeTro.core.MIMEPart.Ⴃ(null, 6, '@', 278958141), 769, 791), 'Ʌ', 'ȥ'))
            {
                return ByteConverter.SubstringRange(element as string, start + 1, end);
            }

            // If end is -1 here, the whole element is returned.
            return end > -1 ? ByteConverter.SubstringRange(element as string, 0, end) : element as string;
        }

        /// <summary>
        /// Returns the port from the first element that has a separator and passes the key filter.
        /// Zero means none was found.
        /// </summary>
        private int ParseOffset(string a)
        {
            if (!ConnectionSettings11.Validate(useCompression))
            {
                return 0;
            }

            StringEnumeration elements = new StringEnumeration(ConnectionSettings11.ReadLabel(useCompression), ReturnValueCommand.DecodeTableEntry(1079453881, 16, 8, 4L));
            while (elements.HasPendingElement())
            {
                object element = elements.ReadNextElement();
                int start = IndexEncoder.IndexOfSequence<string, string>(element as string, ResponseParser.DecodeStringAlternate(5, 333513750, 'Í'), 400, 399);
                int end = BufferEncoder.FindLastIndex<string, string>(element as string, ResponseParser.DecodeStringFromTable(8, 851956702, 'b'), 48, 19);
                // Elements without a separator cannot hold a port and are skipped.
                if (end <= -1)
                {
                    continue;
                }

                if ((start >= 0 || SmpSessionTable.KeysEqual<string, string>(a, ReturnValueCommand.DecodeTableEntry(1079440935, 23, 2, 8L), 'Æ', '¨'))
                    && !StringMatcher3.Matches<string, string>(element as string, QueryPreparationStatement.ConcatenateValues<string, string>(a, ResponseParser.DecodeStringAlternate(3, 333513744, 'º'), 451, 469), 'Ǒ', 'Ʊ'))
                {
                    continue;
                }

                // int.Parse throws FormatException or OverflowException when the trimmed text is
                // not a valid Int32.
                return int.Parse(ByteConverter.TrimToLength(element as string, end + 1).Trim());
            }

            return 0;
        }

        public void WriteResult(string a)
        {
            this.ProcessQuery(a);

            // Level zero means the requested key gave nothing usable, so resolution is retried
            // once with a fixed key.
            if (reader.GetNodeLevel() == 0)
            {
                this.ProcessQuery(ReturnValueCommand.DecodeTableEntry(1079440929, 27, 4, 13L));
                return;
            }

            if (SmpSessionTable.KeysEqual<string, string>(a, MelmeTro.core.ConnectionOption.DecodeString(10, 1116032131, 6), '\u0004', 'j') || SmpSessionTable.KeysEqual<string, string>(a, ResponseParser.DecodeStringFromTable(2, 851944238, 'À'), '§', 'É'))
            {
                // For the two listed keys, the endpoint is copied into ChunkReader. The local mode
                // is then reset to zero.
                ChunkReader.SetAlias(reader.GetNodeText());
                ChunkReader.SetPort(reader.GetPort());
                reader.UpdatePort(0);
            }
        }
    }
}
