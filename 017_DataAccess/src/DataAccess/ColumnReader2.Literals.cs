/*
 * Processes the server reply held in DecodedText for this socket transfer. SplitStatements takes a
 * length from the reply, or else checks that its quotes and parentheses balance. It then sends the
 * text, in chunks capped by that length, reports progress and chooses a UserAgent value from
 * state. EmitTokenRows reads a mailbox name followed by identifier and rights pairs.
 * ValidateSegment sends a constraint text and can reject the reply. SplitStatements and
 * EmitTokenRows return at once when ValidateHeader fails.
 */
namespace DataAccess
{
	using execmodel;

	sealed partial class ColumnReader2 : SocketTransfer
    {
        private void SplitStatements()
        {
            if (!this.ValidateHeader())
            {
                return;
            }

            // literalLength stays -1 unless the reply carries a length, and -1 selects the single
            // SendCommand call below.
            int literalLength = -1;
            int bytesRead = 0;

            if (StringMatcher3.Matches<string, string>(base.DecodedText, ResponseParser.DecodeStringAlternate(2, 333518266, 'O'), 'ˀ', 'ʡ'))
            {
                // The length is parsed from the text that follows the last occurrence of a marker
                // in the reply.
                literalLength = execmodel.ExistsExecutor.ParseOrLength<string>(StringDecoder.Substring(base.DecodedText, BufferEncoder.FindLastIndex<string, string>(base.DecodedText, nsoftware.IPWorks.ECertMgr.Ⴍ(13, 6, 675264715), 789, 822) + 1, execmodel.ExistsExecutor.ParseOrLength<string>(base.DecodedText, 'G', 's') - 1), 'Ǧ', 'Ǔ');
            }
            else
            {
                // The scan tracks whether it is inside double quotes and how deep the parentheses
                // are nested, so parentheses inside quoted text still count toward depth.
                bool isInQuotes = false;
                int depth = 0;

                for (int position = 0; position < execmodel.ExistsExecutor.ParseOrLength<string>(base.DecodedText, 'ŉ', 'Ž'); position++)
                {
                    char currentChar = EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(base.DecodedText, position, '͊', 804);
                    if (currentChar == '"')
                    {
                        isInQuotes = !isInQuotes;
                    }
                    else if (currentChar == '\\' && isInQuotes)
                    {
                        // Skipping the character after a backslash inside quotes keeps an escaped
                        // quote from ending the quoted run.
                        position++;
                    }
                    else if (currentChar == '(')
                    {
                        depth++;
                    }
                    else if (currentChar == ')')
                    {
                        depth--;
                    }
                }

                var parse = new SqlArgumentParser(base.DecodedText);
                string token = parse.ParseQuotedName() as string;
                // Unbalanced parentheses or an empty quoted name end processing before anything is
                // sent.
                if (depth != 0 || StringDecoder.IsNullOrEmpty(token))
                {
                    return;
                }

                int index = BufferEncoder.FindLastIndex<string, string>(base.DecodedText, token, 171, 136);
                // When the name's last occurrence is preceded by a quote, the reply is reduced to
                // the bare name.
                if (index > 0 && EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(base.DecodedText, index - 1, '\\', 50) == '"')
                {
                    base.DecodedText = token;
                }
            }

            Buffer7 = new ByteBuffer7();
            // SetStreamLength(0) repeats while HostName2 is non-empty; an AppException is reported
            // and stored but not rethrown, so sending still goes ahead.
            if (!base.GetStopRequested() && !this.isConnected2)
            {
                try
                {
                    while (execmodel.ExistsExecutor.ParseOrLength<string>(HostName2, 'ɺ', 'Ɏ') != 0)
                    {
                        this.SetStreamLength(0L);
                    }
                }
                catch (AppException ex)
                {
                    this.ReportException(ex);
                    this.AssignError(ex);
                }
            }

            // Slot 1 receives the length, or -1, before progress is signalled.
            Slots[1].Ⴓ = literalLength;
            this.OnProgress(1);

            if (literalLength >= 0)
            {
                while (bytesRead < literalLength)
                {
                    this.FinishSend();
                    // The last chunk is trimmed so that the total does not pass literalLength, and
                    // each chunk adds two to the count. Example: with literalLength 10, a
                    // 6-character chunk makes bytesRead 8, then a 5-character chunk is cut to 2
                    // characters and bytesRead becomes 12, which ends the loop.
                    if (bytesRead + execmodel.ExistsExecutor.ParseOrLength<string>(base.DecodedText, 'ϯ', 'ϛ') > literalLength)
                    {
                        base.DecodedText = StringDecoder.Substring(base.DecodedText, 0, literalLength - bytesRead);
                    }
                    bytesRead += execmodel.ExistsExecutor.ParseOrLength<string>(base.DecodedText, 'ο', '\u038B') + 2;
                    this.SendCommand(base.DecodedText, bytesRead);
                }
            }
            else
            {
                this.SendCommand(base.DecodedText, bytesRead);
            }

            this.OnEnd(1);

            // UserAgent is the password when IdeaCipher is 21 and the password is non-empty, else
            // Description when Secure is set and Description is non-empty, else a fixed default.
            if (this.state.IdeaCipher == 21 && execmodel.ExistsExecutor.ParseOrLength<string>(this.state.Password, 'ʸ', 'ʌ') > 0)
            {
                UserAgent = this.state.Password;
            }
            else if (this.state.Secure && Description.Length > 0)
            {
                UserAgent = Description;
            }
            else
            {
                UserAgent = ResponseParser.DecodeStringAlternate(0, 333513042, '\r');
            }
        }

        private void EmitTokenRows()
        {
            if (!this.ValidateHeader())
            {
                return;
            }

            var parser = new SqlArgumentParser(base.DecodedText);
            // The first two tokens are discarded, and the third, passed through SendCommand, gives
            // the mailbox.
            parser.ReadText();
            parser.ReadText();
            string mailbox = this.SendCommand(parser.ReadText()) as string;

            while (parser.HasMore())
            {
                // The remaining tokens are read in identifier and rights pairs, and one ACL event
                // is raised per pair.
                string identifier = parser.ReadText();
                string rights = parser.ReadText();
                this.RaiseMailboxAcl(mailbox, identifier, rights);
            }
        }

        private void ValidateSegment(string constraintText, bool includeSquareParens)
        {
            // Status 0 reports the outgoing text and status 1 the reply that SendText leaves in
            // DecodedText.
            this.OnStatus(0, constraintText);
            this.SendText(constraintText, DaemonDataSourceFactory.ResolveName('\f', 2, 1485138188, typeof(ItemListQuery)));

            this.OnStatus(1, base.DecodedText);

            // The check applies only when includeSquareParens is true, and a reply that does not
            // match text built from state.Retries raises AppException 311 containing that reply.
            if (includeSquareParens && !StringMatcher3.Matches<string, string>(base.DecodedText, MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(this.state.Retries, MelmeTro.core.MIMEPart.Ⴃ(null, 1, '³', 278953182), 'ϛ', 905), '\u008D', 'í'))
            {
                throw new AppException(311, ResponseParser.DecodeStringFromTable(8, 851909510, ')') + base.DecodedText + TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.DefaultESSLFilterEvents), 5, 1094158635));
            }
        }
    }
}
