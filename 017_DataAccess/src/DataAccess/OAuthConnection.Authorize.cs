/*
 * Obtains connection tokens through several authorization flows that share the connection's
 * settings, connectionInfo list and Password. RequestToken posts a body to a URL, parses the reply
 * into a tree and turns each child element into a ConnectionInfo3 entry. It then routes four
 * recognised entry names to setters on the connection. AuthorizeInteractive launches a built URL
 * and polls the authorizer until it stops reporting pending or a deadline passes.
 * AuthorizeWithAssertion assembles Password from three encoded segments. The interactive and
 * assertion flows end in BuildRequest(false).
 */
namespace DataAccess
{
    internal sealed partial class OAuthConnection : ChunkedStreamWriter
    {
        #region Private Methods
        /// <summary>
        /// Transport failures are held in error rather than thrown at once, so fields in any reply
        /// body are still applied before the failure is rethrown; checkError controls whether an
        /// error field in the reply raises.
        /// </summary>
        private void RequestToken(string url, string body, bool checkError)
        {
            // Thrown early only when there is no response text at all; otherwise thrown at 73
            // after the reply's fields have been applied.
            AppException error = null;
            try
            {
                this.SetPostData(StringDecoder.EncodeToBytesRaw(body));
                this.SetFormattedName(TDS.Core.TDS_Token.DecodeCachedString(typeof(NativeMethods2), 6, 1094167069));
                this.SetFilter(url);
                // Run(2) performs the request; any failure arrives as AppException and is caught
                // below.
                this.Run(2);
            }
            catch (AppException e)
            {
                error = e;
            }

            // The reply text comes from GetRetryCount's result converted with StringUtil.ToText.
            string response = StringUtil.ToText(this.GetRetryCount());
            if (error != null && IsEmptyValue(response))
            {
                throw error;
            }

            // Emptied first so entries from an earlier call never mix with this reply's entries.
            NextMonthRange2.ClearList<System.Collections.ArrayList>(connectionInfo, 'ɐ', 545);
            response = EvdeFen.Functions.UPPER.Normalize<string>(response, 648, 712);
            // A reply that fails this pattern check raises AppException 811 with the raw response
            // appended to the message.
            if (!StringMatcher3.Matches<string, string>(response, nsoftware.IPWorks.ECertMgr.DecodeString(6, 7, 675264714), 'Ȃ', 'ɢ'))
            {
                throw new AppException(811, QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('ã', 5, 1485155044, typeof(Community.CsharpSqlite.Sqlite3.WherePlan._u)), response, 56, 46));
            }

            // The parser is reset and configured before Parse, because the options only affect
            // parses made after they are set.
            settings.Kind.Reset();
            settings.Kind.SetValidate(true);
            settings.Kind.SetBuildTree(true);
            settings.Kind.Parse(response);
            settings.Kind.SetPath(ResponseParser.DecodeStringAlternate(4, 333515556, 'Ç'));
            // Walks the root's children in order; the loop stops at the first node that is not a
            // TreeNode4, including null, so a non-matching node ends the scan.
            object node = settings.Kind.Root.GetFirstChild();
            while (node is TreeNode4)
            {
                MelmeTro.core.ValueResultSet.AddItem<object, System.Collections.ArrayList>(connectionInfo, new ConnectionInfo3(((TreeNode4)node).GetHeaderSeparator(), ((TreeNode4)node).GetBufferText(), false), 77, 124);
                node = ((TreeNode4)node).GetQuoteString();
            }

            // Entries with IsEnabled8 true are skipped; the rest are compared by normalised key
            // against four names and unmatched keys are ignored. A repeated key calls the same
            // setter again, in list order.
            for (int index = 0; index < connectionInfo.CountItems(); index++)
            {
                ConnectionInfo3 item = (ConnectionInfo3)connectionInfo.GetValueAt(index);
                if (item.IsEnabled8())
                {
                    continue;
                }
                string key = StringConverter2.Normalize<string>(item.GetQuoteString(), 'Ή', 'Γ');
                if (SmpSessionTable.KeysEqual<string, string>(key, ResponseParser.DecodeStringFromTable(6, 851908935, 'Ð'), 'Ȥ', 'Ɋ'))
                {
                    this.GetValueLength(item.GetLabel());
                }
                else if (SmpSessionTable.KeysEqual<string, string>(key, MelmeTro.Formatters.toitalic.DecodeString(991506103, 'u', 7), 'ʋ', '˥'))
                {
                    SetCommandText(item.GetLabel());
                }
                else if (SmpSessionTable.KeysEqual<string, string>(key, ResponseParser.DecodeStringFromTable(0, 851908950, 'C'), 'Ɵ', 'Ǳ'))
                {
                    this.ApplyAuthorizationCode(item.GetLabel());
                }
                else if (SmpSessionTable.KeysEqual<string, string>(key, nsoftware.IPWorks.ECertMgr.DecodeString(0, 4, 675237793), 'ɻ', 'ȕ'))
                {
                    this.ResolveEndpoint(item.GetLabel());
                }
            }

            // Values set by the loop above stay in place even though the request itself failed.
            if (error != null)
            {
                throw error;
            }

            if (checkError)
            {
                // With checkError, any non-empty text from ResolveRealm is treated as a
                // server-reported error and raised as 811.
                string errorText = this.ResolveRealm(DaemonDataSourceFactory.ResolveName('Þ', 0, 1485127261, typeof(EvdeFen.Functions.YEAR)));
                if (!IsEmptyValue(errorText))
                {
                    throw new AppException(811, ResponseParser.DecodeStringFromTable(6, 851960669, 'î') + errorText);
                }
            }
        }

        /// <summary>
        /// A non-empty Alias means nothing needs doing; a non-empty Owner skips the browser step
        /// and goes straight to BuildRequest.
        /// </summary>
        private void AuthorizeInteractive()
        {
            if (!IsEmptyValue(settings.Alias))
            {
                return;
            }
            if (!IsEmptyValue(settings.Owner))
            {
                this.BuildRequest(false);
                return;
            }
            if (IsEmptyValue(databaseName))
            {
                // SaveState runs before the join below reads authorizer.GetDataLength().
                if (!this.authorizer.GetActive())
                {
                    SaveState();
                }
                // Built only once while databaseName is empty. It joins a prefix chosen by
                // settings.IsHidden, two fixed pieces, filterText and the authorizer's data
                // length.
                databaseName = ArrayJoiner.JoinValues(new object[]
                {
                    settings.IsHidden ? ResponseParser.DecodeStringFromTable(8, 851944228, 'F') : MelmeTro.core.ConnectionOption.DecodeString(9, 1116032135, 2),
                    MelmeTro.core.MIMEPart.DecodeString(null, 4, '¼', 278958143),
                    this.filterText,
                    ResponseParser.DecodeStringFromTable(0, 851956694, '¿'),
                    this.authorizer.GetDataLength()
                }, 'ˌ', 'ʦ');
            }
            // IsDistinct is set true just after, so the first pass keeps the existing Suffix and
            // later passes rebuild it, unless the flag is cleared elsewhere.
            if (settings.IsDistinct)
            {
                settings.Suffix = (string)BuildConnectionString();
            }
            settings.IsDistinct = true;

            // One-element arrays let RelayLaunchBrowser replace the command and the URL in place;
            // connectionState 3 swaps in a different default command.
            string[] commands = new string[] { ResolveComparatorName() };
            if (connectionState == 3)
            {
                commands[0] = ResponseParser.DecodeStringAlternate(4, 333513046, 'c');
            }
            string[] urls = new string[] { settings.Suffix };
            this.RelayLaunchBrowser(urls, commands);
            settings.Suffix = urls[0];
            // An empty command after the relay means no process is launched here.
            if (!IsEmptyValue(commands[0]))
            {
                LaunchProcess(commands[0], settings.Suffix);
            }

            if (!this.authorizer.GetActive())
            {
                // The authorizer must be active after launch; otherwise AppException 809.
                throw new AppException(809, ResponseParser.DecodeStringAlternate(4, 333560036, '\u0013'));
            }
            this.authorizer.SetReady(true);
            if (reconnectAttempts > 0)
            {
                // Deadline in milliseconds: for example, 30 attempts × a 1000 ms PollInterval
                // gives now + 30000. Zero or fewer attempts means no deadline.
                deadlineTicks = TimeHelper.GetUnixTimeMilliseconds() + reconnectAttempts * ((ConnectionHandler2)this).PollInterval;
            }
            // Each pass runs both ScheduleCheck calls. If IsOptional becomes true mid-pass, ready
            // is cleared and the loop condition then ends polling.
            while (this.authorizer.GetStatusDetail() && !settings.IsOptional)
            {
                this.ScheduleCheck();
                this.authorizer.ScheduleCheck();
                if (settings.IsOptional)
                {
                    this.authorizer.SetReady(false);
                }
                // On timeout, ready is cleared and the store flushed before AppException 201.
                if (reconnectAttempts > 0 && TimeHelper.GetUnixTimeMilliseconds() > deadlineTicks)
                {
                    this.authorizer.SetReady(false);
                    FlushStore();
                    throw new AppException(201, TDS.Core.TDS_Token.DecodeCachedString(typeof(CryptoAlgorithmFactory2), 7, 1094166365));
                }
            }
            if (!isInitialized)
            {
                FlushStore();
            }
            this.BuildRequest(false);
        }

        /// <summary>
        /// Shares the early exits of AuthorizeInteractive. Otherwise it prepares Suffix and sets
        /// IsDistinct, then always throws 809, leaving the prepared Suffix in settings.
        /// </summary>
        private void AuthorizeWeb()
        {
            if (!IsEmptyValue(settings.Alias))
            {
                return;
            }
            if (!IsEmptyValue(settings.Owner))
            {
                this.BuildRequest(false);
                return;
            }
            if (settings.IsDistinct)
            {
                settings.Suffix = (string)BuildConnectionString();
            }
            this.settings.IsDistinct = true;
            throw new AppException(809, ResponseParser.DecodeStringAlternate(8, 333560040, 'ß'));
        }

        private void AuthorizeWithAssertion()
        {
            if (!IsEmptyValue(settings.Alias))
            {
                return;
            }

            // Password is built in stages. The first segment is a list holding a fixed pair and
            // settings.Target, passed through DecryptLabel(14, ...).
            this.Password = ResponseParser.DecodeStringAlternate(4, 333513046, 'ò');
            TextBuffer buffer = new TextBuffer();
            WriteNullLiteral(buffer);
            WriteTypedValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(TemplateWriter.FieldBinding), 1, 1094147406), DaemonDataSourceFactory.ResolveName('\u0005', 8, 1485155019, typeof(nsoftware.IPWorks.IESSLFilterEvents)), buffer);
            WriteTypedValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.DecimalOperand), 0, 1094147393), settings.Target, buffer);
            CloseValueList(buffer);
            this.Password = StringDecoder.DecryptLabel(14, buffer.ToText());

            // Milliseconds divided by 1000 gives whole seconds, e.g. 5500 ms becomes 5. The expiry
            // entry adds tokenLifetime to this, so that value counts seconds.
            long issuedAt = DateValue.Create().ToUnixMilliseconds() / 1000L;
            buffer = new TextBuffer();
            WriteNullLiteral(buffer);
            WriteTypedValue(MelmeTro.core.ConnectionOption.DecodeString(14, 1116065982, 7), settings.Source, buffer);
            WriteTypedValue(MelmeTro.core.ConnectionOption.DecodeString(12, 1116065956, 7), settings.Prefix, buffer);
            WriteTypedValue(MelmeTro.core.ConnectionOption.DecodeString(13, 1116065967, 4), cacheKey, buffer);
            WriteTypedValue(MelmeTro.core.MIMEPart.DecodeString(null, 4, '\u0091', 278945841), issuedAt, buffer);
            WriteTypedValue(DaemonDataSourceFactory.ResolveName('~', 6, 1485123825, typeof(EvdeFen.Sql.SqlReplicateStatement)), issuedAt + tokenLifetime, buffer);
            WriteTypedValue(ResponseParser.DecodeStringAlternate(4, 333559981, '7'), settings.Comment, buffer);
            CloseValueList(buffer);
            // The second segment holds Source, Prefix, cacheKey, the two times and Comment. It is
            // joined to the first with a fixed separator.
            this.Password = ConditionNormalizer2.ConcatOrReplace<string, string, string>(this.Password, TDS.Core.TDS_Token.DecodeCachedString(typeof(BitReader), 2, 1094158636), StringDecoder.DecryptLabel(14, buffer.ToText()), 'Ƿ', 413);

            // Target must be non-empty and equal, ignoring case, to a fixed value; otherwise 814.
            // The check runs only after both segments are built.
            if (IsEmptyValue(settings.Target) || !StringDecoder.EqualsIgnoreCase(settings.Target, MelmeTro.core.ConnectionOption.DecodeString(10, 1116065879, 7)))
            {
                throw new AppException(814, StringResolver.DecodeString(15L, null, 994087846, 8));
            }
            // The third segment comes from ReadBinaryResult over the current Password,
            // maxRedirects, UserName, KeyPassword and settings.Text. Its bytes go through
            // EncryptBytes(14) and are read as UTF-8.
            this.Password = ConditionNormalizer2.ConcatOrReplace<string, string, string>(this.Password, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.Mem), 2, 1094158636), StringDecoder.BytesToUtf8(StringDecoder.EncryptBytes(14, ReadBinaryResult(this.Password, maxRedirects, this.UserName, this.KeyPassword, settings.Text))), '˜', 694);
            this.BuildRequest(false);
        }
        #endregion
    }
}
