using System;

namespace DataAccess
{
    internal partial class MessageBuilder3 : ChannelStream
    {
        /// <summary>
        /// Waits out a delay; a failure during the wait is held back so the reconnect branch can
        /// handle it instead of letting it escape at once.
        /// </summary>
        internal override void WaitForDelay(int delay)
        {
            Exception error = null;
            try
            {
                base.WaitForDelay(delay);
            }
            catch (Exception ex)
            {
                error = ex;
            }

            // Reconnect only when caching is off, isDisposed is set and at least one retry is
            // configured; otherwise any captured failure is rethrown below.
            if (!context.UseCache && isDisposed && GetRetryCount3() > 0)
            {
                // A failure is reported through FireError and the state reset before reconnecting,
                // so the error is surfaced rather than lost even though no exception is thrown.
                if (error != null)
                {
                    FireError(AppException.GetErrorCode(error), AppException.GetMessage(error));
                    this.ResetState();
                }

                // Release is called on Payload with one pair of numbers before the loop and again
                // in the finally with another pair, so the second call still runs if
                // RunReconnectLoop throws.
                object lockObject;
                QueryParser3.Release<object>(lockObject = Payload, 106, 78);
                try
                {
                    RunReconnectLoop();
                }
                finally
                {
                    QueryParser3.Release<object>(lockObject, 319, 282);
                }
                // Return without rethrowing: once the reconnect loop has run, the original failure
                // has already gone out through FireError.
                return;
            }

            if (error != null)
            {
                // Only reached when no reconnect took place; the original exception is wrapped in
                // AppException, not rethrown as is.
                throw new AppException(error);
            }
        }

        /// <summary>
        /// Gets or sets one named setting. When the parser has no separator the current value is
        /// returned as text; otherwise the parsed value is stored and the shared result at the end
        /// is returned.
        /// </summary>
        protected internal override string ReadValue(QueryParser parser)
        {
            if (parser.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(7, 1116074761, 5)))
            {
                if (parser.HasNoSeparator())
                {
                    return SubExpressionWrapper.ToText<object>(context.IsEnabled, '\u0248', 523);
                }
                context.IsEnabled = parser.ValidateTokens();
            }
            else if (parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 2, '\u00CF', 278923227))
                || parser.ContainsValue(StringResolver.DecodeString(2L, null, 994113294, 8)))
            {
                if (parser.HasNoSeparator())
                {
                    return SubExpressionWrapper.ToText<object>(IsConnected10(), '@', 3);
                }
                SetStatusBit(parser.ValidateTokens());
            }
            else if (parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 2, 'C', 279019853)))
            {
                if (parser.HasNoSeparator())
                {
                    return context.ServerName;
                }
                context.ServerName = parser.GetSourceText();
            }
            else if (parser.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(8, 8, 675238550)))
            {
                if (parser.HasNoSeparator())
                {
                    return GetHostName();
                }
                // The "set" path goes through ParseNumber while the "get" path returns
                // GetHostName, so the value is not stored directly as text.
                ParseNumber(parser.GetSourceText());
            }
            else if (parser.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991480659, 'g', 6)))
            {
                if (parser.HasNoSeparator())
                {
                    return SubExpressionWrapper.ToText<object>(agentForwarding, '\u0377', 820);
                }
                agentForwarding = parser.ValidateTokens();
            }
            else if (parser.ContainsValue(StringResolver.DecodeString(6L, null, 994113320, 2))
                || parser.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079319594, 20, 3, 10L)))
            {
                if (parser.HasNoSeparator())
                {
                    return this.GetCredential();
                }
                SetCredential(parser.GetSourceText());
            }
            else if (parser.ContainsValue(ResponseParser.DecodeStringAlternate(3, 333522995, '\u00E6')))
            {
                if (parser.HasNoSeparator())
                {
                    return cursorName;
                }
                cursorName = parser.GetSourceValue();
            }
            else if (parser.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(7, 1116074803, 1)))
            {
                if (parser.HasNoSeparator())
                {
                    return SubExpressionWrapper.ToText<object>(isEnabled, '\u02C7', 644);
                }
                isEnabled = parser.ValidateTokens();
            }
            else if (parser.ContainsValue(DaemonDataSourceFactory.ResolveName('\u0019', 5, 1485158295, typeof(TokenTable))))
            {
                if (parser.HasNoSeparator())
                {
                    return SubExpressionWrapper.ToText<object>(GetBufferSize4(), '\u02FA', 697);
                }
                SetBufferSize6(parser.GetCharCount());
            }
            else if (parser.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079319619, 23, 1, 8L)))
            {
                if (parser.HasNoSeparator())
                {
                    return SubExpressionWrapper.ToText<object>(KerberosClient.GetCacheCredentials(), '\u033B', 888);
                }
                KerberosClient.SetCacheCredentials(parser.ValidateTokens());
            }
            else if (parser.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079319669, 31, 8, 2L)))
            {
                if (parser.HasNoSeparator())
                {
                    return SubExpressionWrapper.ToText<object>(KerberosClient.GetCredentialExpiration(), '\u0216', 597);
                }
                KerberosClient.SetCredentialExpiration(parser.GetCharCount());
            }
            else if (parser.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079319698, 7, 5, 6L)))
            {
                // Releases cached Kerberos credentials whether or not a value is given; nothing is
                // returned here except the shared result at the end.
                KerberosClient.ReleaseCachedCredentials();
            }
            else if (parser.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.MINUTE), 7, 1094129443)))
            {
                if (parser.HasNoSeparator())
                {
                    return SubExpressionWrapper.ToText<object>(MinimumBits, 'v', 53);
                }
                // The count is passed through ComputeBufferSize before being stored, so reading
                // MinimumBits back can give a different number than the one written.
                MinimumBits = KeywordCatalog.ComputeBufferSize(parser.GetCharCount());
            }
            else if (parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 6, '[', 279019941)))
            {
                if (parser.HasNoSeparator())
                {
                    return SubExpressionWrapper.ToText<object>(isReadOnly, '\u0193', 464);
                }
                isReadOnly = parser.ValidateTokens();
            }
            else if (parser.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(0, 0, 675238537)) && !parser.HasNoSeparator())
            {
                string[] parts = StringDecoder.SplitStringSimple(parser.GetSourceText(), nsoftware.IPWorks.ECertMgr.DecodeString(6, 0, 675265674));
                // Exactly four parts are needed: a channel, two numbers and a flag compared
                // without case. Any other count is ignored without a word.
                if (parts.Length == 4)
                {
                    // The Int64 values are cast to int, so anything beyond int range is truncated,
                    // not rejected.
                    this.ConfigTable(FindChannel(parts[0]), (int)StringDecoder.ParseInt64(parts[1]), (int)StringDecoder.ParseInt64(parts[2]), ((DataChannelBase)this).CompareIgnoreCase(parts[3], ReturnValueCommand.DecodeTableEntry(1079452925, 24, 4, 8L)) == 0);
                }
            }
            else if (parser.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991480699, '\u0081', 7)))
            {
                if (parser.HasNoSeparator())
                {
                    // A null database name is reported as a fixed fallback string instead of null;
                    // the same goes for Label below.
                    return context.DatabaseName ?? ResponseParser.DecodeStringAlternate(4, 333513046, 'T');
                }
                context.DatabaseName = parser.GetSourceText();
            }
            else if (parser.ContainsValue(ResponseParser.DecodeStringFromTable(6, 851918812, '\u00E6')))
            {
                if (parser.HasNoSeparator())
                {
                    return context.Label ?? ResponseParser.DecodeStringAlternate(2, 333513040, 'Z');
                }
                context.Label = parser.GetSourceValue();
            }
            else if (parser.ContainsValue(DaemonDataSourceFactory.ResolveName('G', 5, 1485158374, typeof(MelmeTro.core.QueryResultSet))))
            {
                if (parser.HasNoSeparator())
                {
                    return context.SchemaName;
                }
                context.SchemaName = parser.GetSourceText();
            }
            else if (parser.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(5, 8, 675249544)))
            {
                if (parser.HasNoSeparator())
                {
                    return SubExpressionWrapper.ToText<object>(retryCount, '\u033A', 889);
                }
                retryCount = parser.GetCharCount();
            }
            else if (parser.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(10, 1116074796, 3)))
            {
                if (parser.HasNoSeparator())
                {
                    return SubExpressionWrapper.ToText<object>(context.TimeoutSeconds, '\u0180', 451);
                }
                context.TimeoutSeconds = parser.GetCharCount();
            }
            else if (parser.ContainsValue(DaemonDataSourceFactory.ResolveName('\u00AB', 1, 1485158349, typeof(ErrorReporter))))
            {
                if (parser.HasNoSeparator())
                {
                    return SubExpressionWrapper.ToText<object>(columnCount, '\u0107', 324);
                }
                columnCount = parser.GetCharCount();
            }
            else if (parser.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 2, '\u00C9', 279019914)))
            {
                if (parser.HasNoSeparator())
                {
                    // Reading returns GetLogFile, but writing calls SetServerName; the two
                    // directions touch different members.
                    return GetLogFile();
                }
                SetServerName(parser.GetSourceText());
            }
            else
            {
                // Unknown names are passed to the base class and its result is returned as is.
                return base.ReadValue(parser);
            }

            return ResponseParser.DecodeStringAlternate(8, 333513050, '\u0083');
        }

        /// <summary>
        /// Sets the remote host and port and marks the link connected, all while Release is called
        /// on Payload.
        /// </summary>
        public void Open3(string host, int port)
        {
            object lockObject;
            QueryParser3.Release<object>(lockObject = Payload, 732, 760);
            try
            {
                try
                {
                    SetRemoteHost(host);
                    SetRemotePort(port);
                    this.SetConnected(true);
                }
                finally
                {
                    // Runs even if setting the host, port or connection throws: with exactly two
                    // retries isDisposed is set, and the session is always reset afterward.
                    if (GetRetryCount3() == 2)
                    {
                        isDisposed = true;
                    }
                    this.ResetSession();
                }
            }
            finally
            {
                QueryParser3.Release<object>(lockObject, 461, 488);
            }
        }
    }
}
