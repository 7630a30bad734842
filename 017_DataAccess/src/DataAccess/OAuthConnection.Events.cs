/*
 * Answers an incoming callback request for an OAuth-style connection and forwards connection
 * events to oauthEvents. ProcessRequest splits the request value into a path and a parameter
 * string, and breaks the parameters into name/value pairs. It stores the pairs whose names match
 * in connection state, then builds a response and stores it as bytes on authorizer under the
 * request key. If another thread calls it while dns is set, the request is queued on command and
 * that caller blocks in DisposeHandle until the thread held in dns drains the queue in
 * WaitForDelay. The remaining overrides forward events only when oauthEvents is set.
 */
namespace DataAccess {

                internal sealed partial class OAuthConnection : ChunkedStreamWriter
                {
                        /// <summary>
                        /// Runs the base wait, then in a finally block lets the thread held in dns
                        /// flush queued requests, so queued work still drains when the base wait
                        /// throws.
                        /// </summary>
                        internal override void WaitForDelay(int delay)
                        {
                                try
                                {
                                        base.WaitForDelay(delay);
                                }
                                finally
                                {
                                        // Only the thread held in dns flushes, and only when
                                        // command is not idle; other threads leave the queue
                                        // alone.
                                        if (ReferenceEquals(NetworkUtilities.GetCurrentThread(), dns) && !this.command.IsIdle())
                                        {
                                                this.command.FlushQueue();
                                        }
                                }
                        }

                        /// <summary>
                        /// Blocks the calling thread until command reports idle, holding the lock
                        /// on Payload the whole time. DisposeObject is called on Payload before and
                        /// after polling, and ApplySetting(Payload, 20) runs on each pass. If the
                        /// queue never drains, this loop does not end.
                        /// </summary>
                        private void DisposeHandle()
                        {
                                lock (Payload)
                                {
                                        NetworkUtilities.DisposeObject(Payload);
                                        // The loop ends only after the thread held in dns has
                                        // processed the item queued by ProcessRequest.
                                        while (!this.command.IsIdle())
                                        {
                                                NetworkUtilities.ApplySetting(Payload, 20);
                                        }
                                        NetworkUtilities.DisposeObject(Payload);
                                }
                        }

                        /// <summary>
                        /// Handles one callback request: key names the session on authorizer that
                        /// receives the response bytes, and val is the raw request text.
                        /// </summary>
                        internal void ProcessRequest(string key, string val)
                        {
                                // A caller other than the thread held in dns only queues the pair
                                // and waits. No response is built on this path. When dns is null,
                                // any thread processes the request directly.
                                if (dns != null && !ReferenceEquals(NetworkUtilities.GetCurrentThread(), dns))
                                {
                                        this.command.QueueItem(key, val);
                                        this.DisposeHandle();
                                        return;
                                }
                                // By default the whole of val is the path and query is a decoded
                                // default. A separator found at index 5 gives url = val[0..5) and
                                // query = everything after index 5. A separator at index 0 or one
                                // that is not found leaves url unsplit.
                                string url = val;
                                string query = ResponseParser.DecodeStringAlternate(1, 333513043, '\u0088');
                                int index = IndexEncoder.IndexOfSequence<string, string>(val, ReturnValueCommand.DecodeTableEntry(1079453054, 21, 5, 15L), 870, 889);
                                if (index > 0)
                                {
                                        url = StringDecoder.Substring(val, 0, index);
                                        query = StringDecoder.SubstringFrom(val, index + 1);
                                }
                                // Set only by the name branches marked below. It decides whether
                                // endpointUrl or authorizationCode becomes the response body.
                                bool success = false;
                                ObjectFormatter parameters = new ObjectFormatter();
                                // Fills parameters from query. Each resulting entry is split again
                                // into pair by the loops below.
                                this.DispatchRequest(StringDecoder.ApplyCipherText(3, query), TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.IRow), 0, 1094166775), parameters);
                                // A single instance is reused for every item; Reset at the top of
                                // each pass clears the previous item's parts.
                                ObjectFormatter pair = new ObjectFormatter();
                                // IsRedirectAllowed(1) chooses the mode. The first mode records
                                // every pair and dispatches on several names; the other mode looks
                                // for a single name.
                                if (this.IsRedirectAllowed(1))
                                {
                                        for (int i = 0; i < parameters.ReadSize(); i++)
                                        {
                                                pair.Reset();
                                                this.DispatchRequest(parameters.FormatValue(i), ResponseParser.DecodeStringAlternate(0, 333513747, '\u0089'), pair);
                                                // Items that do not split into exactly two parts,
                                                // for example a missing or repeated separator, are
                                                // skipped and recorded nowhere.
                                                if (pair.ReadSize() != 2)
                                                {
                                                        continue;
                                                }
                                                // Every two-part item is appended to connectionInfo
                                                // whether or not its name matches below, with the
                                                // name and value kept as received.
                                                MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(this.connectionInfo, new ConnectionInfo3(pair.FormatValue(0), pair.FormatValue(1), false), 896, 945);
                                                // The comparisons below use this transformed copy of
                                                // the name; connectionInfo keeps the original.
                                                string name = StringConverter2.ToLowerOrFullPath<string>(pair.FormatValue(0), 'Ơ', 'ƺ');
                                                // In this mode, only this branch sets success. Its
                                                // value goes to GetValueLength.
                                                if (SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringFromTable(5, 851908932, '\r'), 't', '\u001A'))
                                                {
                                                        this.GetValueLength(pair.FormatValue(1));
                                                        success = true;
                                                }
                                                else if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.Formatters.toitalic.Ⴃ(991506096, '\u0082', 0), 'ì', '\u0082'))
                                                {
                                                        // A match here passes the value to SetCommandText
                                                        // and leaves success unchanged.
                                                        this.SetCommandText(pair.FormatValue(1));
                                                }
                                                else if (SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringFromTable(5, 851908947, '\u0098'), 's', '\u001D'))
                                                {
                                                        // A match here passes the value to
                                                        // ApplyAuthorizationCode and leaves success
                                                        // unchanged.
                                                        this.ApplyAuthorizationCode(pair.FormatValue(1));
                                                }
                                                else if (SmpSessionTable.KeysEqual<string, string>(name, nsoftware.IPWorks.ECertMgr.Ⴍ(8, 7, 675237794), '\u0084', 'ê'))
                                                {
                                                        // A match here passes the value to ResolveEndpoint
                                                        // and leaves success unchanged.
                                                        this.ResolveEndpoint(pair.FormatValue(1));
                                                }
                                        }
                                }
                                else
                                {
                                        // In this mode nothing is added to connectionInfo. A
                                        // two-part item whose name equals the decoded name,
                                        // compared with AreEqualIgnoringCase, sets settings.Owner
                                        // and success. If several items match, the last one wins.
                                        for (int i = 0; i < parameters.ReadSize(); i++)
                                        {
                                                pair.Reset();
                                                this.DispatchRequest(parameters.FormatValue(i), ResponseParser.DecodeStringAlternate(8, 333513755, 'n'), pair);
                                                if (pair.ReadSize() == 2 && this.AreEqualIgnoringCase(pair.FormatValue(0), DaemonDataSourceFactory.ResolveName('"', 8, 1485127296, typeof(RecordBase))))
                                                {
                                                        this.settings.Owner = pair.FormatValue(1);
                                                        success = true;
                                                }
                                        }
                                }
                                // True when url differs from the decoded value. This swaps in
                                // fixed header and body values and skips the authorizer wake-up at
                                // the end.
                                bool notFound = !SmpSessionTable.KeysEqual<string, string>(url, ResponseParser.DecodeStringAlternate(7, 333515559, 'µ'), 'µ', 'Û');
                                // One-element arrays let a ReturnURL handler replace the header
                                // and body. The code reads headers[0] and body[0] back after the
                                // event.
                                string[] headers = new string[] { MelmeTro.core.ConnectionOption.DecodeString(4, 1116066110, 2) };
                                // With success true the body starts as endpointUrl; otherwise it
                                // starts as authorizationCode.
                                string[] body = new string[] { success ? this.endpointUrl : this.authorizationCode };
                                // For a non-matching path, both defaults are replaced with decoded
                                // constants before handlers see them.
                                if (notFound)
                                {
                                        headers[0] = TDS.Core.TDS_Token.DecodeCachedString(typeof(ParseState), 3, 1094147780);
                                        body[0] = TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.ShortOperations), 7, 1094135375);
                                }
                                // Handlers may overwrite headers[0] and body[0]. The response is
                                // built from whatever values remain.
                                this.RelayReturnUrl(url, query, headers, body);
                                string response = headers[0];
                                // The next three checks adjust the header text. A prefix is added
                                // when the first test fails, a suffix is added when the second
                                // fails, and a block containing a transformed body[0] is appended
                                // when a marker is not found in it.
                                if (!StringMatcher3.Matches<string, string>(response, MelmeTro.Formatters.toitalic.Ⴃ(991545171, '\u000F', 0), '̮', '͎'))
                                {
                                        response = QueryPreparationStatement.ConcatenateValues<string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(ItemMarker), 0, 1094147729), response, 343, 321);
                                }
                                if (!StringMatcher3.Matches<string, string>(response, DaemonDataSourceFactory.ResolveName('/', 0, 1485138190, typeof(Community.CsharpSqlite.Sqlite3.dxFreeAux)), 'ŀ', 'ġ'))
                                {
                                        response = QueryPreparationStatement.ConcatenateValues<string, string>(response, DaemonDataSourceFactory.ResolveName('\u0014', 0, 1485138190, typeof(StreamPipeline)), 337, 327);
                                }
                                if (IndexEncoder.IndexOfSequence<string, string>(response, MelmeTro.core.ConnectionOption.DecodeString(10, 1116050814, 5), 797, 770) < 0)
                                {
                                        response = ArrayJoiner.JoinValues(new object[]
                                        {
                                                response,
                                                DaemonDataSourceFactory.ResolveName('Ì', 8, 1485170064, typeof(EvdeFen.Sql.ITableMatch)),
                                                execmodel.ExistsExecutor.ParseOrLength<string>(body[0], '̬', '̘'),
                                                DaemonDataSourceFactory.ResolveName('µ', 3, 1485138189, typeof(TlsHandshakePump.HandshakeState))
                                        }, '϶', 'Μ');
                                }
                                // A decoded separator and body[0] are appended in every case, so
                                // body text appears at the end even when the block above already
                                // included it.
                                response = string.Concat(response, DaemonDataSourceFactory.ResolveName('4', 0, 1485138190, typeof(ResultSetBase2.ResultStore<>)), body[0]);
                                // The encoded response is stored for key, and then the session is
                                // disabled.
                                this.authorizer.SetSessionBytes(key, StringDecoder.EncodeToBytesRaw(response));
                                this.authorizer.DisableSession(key);
                                // Only a matching path sets authorizer not ready and calls
                                // PumpWorker. A non-matching request ends with the session
                                // disabled.
                                if (!notFound)
                                {
                                        this.authorizer.SetReady(false);
                                        this.authorizer.PumpWorker();
                                }
                        }

                        /// <summary>
                        /// With no oauthEvents set, headers and body keep the values ProcessRequest
                        /// gave them.
                        /// </summary>
                        public void RelayReturnUrl(string url, string query, string[] headers, string[] body)
                        {
                                if (this.oauthEvents != null)
                                {
                                        this.oauthEvents.FireReturnURL(url, query, headers, body);
                                }
                        }

                        /// <summary>
                        /// The arrays are passed through, so a handler can change their elements
                        /// and the caller can read the changes afterwards.
                        /// </summary>
                        public void RelayLaunchBrowser(string[] kind, string[] values)
                        {
                                if (this.oauthEvents != null)
                                {
                                        this.oauthEvents.FireLaunchBrowser(kind, values);
                                }
                        }

                        /// <summary>
                        /// Forwards arg and val unchanged; does nothing when oauthEvents is null.
                        /// </summary>
                        public override void OnConnected(int arg, string val)
                        {
                                if (this.oauthEvents != null)
                                {
                                        this.oauthEvents.FireConnected(arg, val);
                                }
                        }

                        /// <summary>
                        /// The response argument is not forwarded; only origin, statusCode and
                        /// statusDescription reach the handler.
                        /// </summary>
                        public override void OnConnectionStatus(string origin, int statusCode, string statusDescription, string response)
                        {
                                if (this.oauthEvents != null)
                                {
                                        this.oauthEvents.FireConnectionStatus(origin, statusCode, statusDescription);
                                }
                        }

                        /// <summary>
                        /// A handler sees cancel as an array, so a flag it sets is visible to the
                        /// caller of ForwardRedirect.
                        /// </summary>
                        public override void ForwardRedirect(string uri, bool[] cancel)
                        {
                                if (this.oauthEvents != null)
                                {
                                        this.oauthEvents.FireRedirect(uri, cancel);
                                }
                        }

                        /// <summary>
                        /// The base handling runs first, even when no oauthEvents is set, and a
                        /// handler is notified after it.
                        /// </summary>
                        public override void OnDisconnected(int arg, string val)
                        {
                                base.OnDisconnected(arg, val);
                                if (this.oauthEvents != null)
                                {
                                        this.oauthEvents.FireDisconnected(arg, val);
                                }
                        }

                        /// <summary>
                        /// Each header field and value is forwarded as one call; nothing is
                        /// forwarded when oauthEvents is null.
                        /// </summary>
                        public override void ForwardHeader(string field, string value)
                        {
                                if (this.oauthEvents != null)
                                {
                                        this.oauthEvents.FireHeader(field, value);
                                }
                        }

                        /// <summary>
                        /// All six cookie attributes are passed as received, with no filtering of
                        /// expired or secure cookies.
                        /// </summary>
                        public override void ForwardCookie(string name, string value, string expires, string domain, string path, bool secure)
                        {
                                if (this.oauthEvents != null)
                                {
                                        this.oauthEvents.FireSetCookie(name, value, expires, domain, path, secure);
                                }
                        }

                        /// <summary>
                        /// Only direction 1 raises StartTransfer; calls with any other direction
                        /// are dropped.
                        /// </summary>
                        public override void OnProgress(int direction)
                        {
                                if (direction == 1 && this.oauthEvents != null)
                                {
                                        this.oauthEvents.FireStartTransfer(direction);
                                }
                        }

                        /// <summary>
                        /// As with OnProgress, progress for directions other than 1 is dropped,
                        /// including the bytes in text.
                        /// </summary>
                        public override void ForwardTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
                        {
                                if (direction == 1 && this.oauthEvents != null)
                                {
                                        this.oauthEvents.FireTransfer(direction, bytesTransferred, percentDone, text);
                                }
                        }

                        /// <summary>
                        /// EndTransfer is raised only for direction 1, matching the start and
                        /// progress filters above.
                        /// </summary>
                        public override void OnEnd(int direction)
                        {
                                if (direction == 1 && this.oauthEvents != null)
                                {
                                        this.oauthEvents.FireEndTransfer(direction);
                                }
                        }

                        /// <summary>
                        /// Forwards the code and description as given; errors are not raised in any
                        /// other way here when oauthEvents is null.
                        /// </summary>
                        public override void FireError(int code, string description)
                        {
                                if (this.oauthEvents != null)
                                {
                                        this.oauthEvents.FireError(code, description);
                                }
                        }

                        /// <summary>
                        /// Forwards id, code and message without filtering.
                        /// </summary>
                        public override void ForwardStatus(string id, int code, string message)
                        {
                                if (this.oauthEvents != null)
                                {
                                        this.oauthEvents.FireStatus(id, code, message);
                                }
                        }
                }
}
