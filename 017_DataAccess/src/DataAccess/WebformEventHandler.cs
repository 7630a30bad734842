/*
 * Collects named text variables and sends them through the base ChunkedStreamWriter in one of
 * three ways, chosen by the stored form encoding: as a query-string body, as a multipart MIME
 * body, or as a query joined onto a URL. The public entry points pass through TransitionTo into
 * ExecuteAction. ExecuteAction lets only one nonzero action run at a time, using a lock on Payload
 * and a pendingAction field that a finally block clears. The variables live in the shared state's
 * FormVariables list, and the multipart path builds its body with the state's MimeSession.
 * Transport callbacks from the base class go to the owner when it implements IWebformEvents and
 * are dropped otherwise.
 */
namespace DataAccess
{
    internal sealed class WebformEventHandler : ChunkedStreamWriter
    {
        /// <summary>
        /// Nonzero while an action runs in ExecuteAction; it is read and written only under the
        /// Payload lock.
        /// </summary>
        private int pendingAction;
        /// <summary>
        /// Null when the owner does not implement IWebformEvents, which is why every forwarder
        /// checks it before firing.
        /// </summary>
        private nsoftware.core.IWebformEvents events;
        /// <summary>
        /// Holds the encoding mode, the variable list and the MIME session that the submit paths
        /// read.
        /// </summary>
        private EvdeFen.Functions.ValueTypeConverter.HandlerState state;

        public WebformEventHandler(object owner, object context) :
                base(owner, context)
        {
            this.state = new EvdeFen.Functions.ValueTypeConverter.HandlerState();
            this.pendingAction = 0;
            this.state.FormEncoding = 0;
            this.state.FormVariables = new ItemList();
            this.state.MimeContent = null;
            if ((owner is nsoftware.core.IWebformEvents))
            {
                this.events = ((nsoftware.core.IWebformEvents)(owner));
            }
            else
            {
                this.events = null;
            }
            // This session replaces the null set above and is disposed in OnDisposing; the
            // multipart path needs it to be non-null.
            this.state.MimeContent = new MimeSession(null, context);
            this.state.MimeContent.SetPartCount(-1);
        }

        static WebformEventHandler()
        {
            // A static constructor runs once, before the first instance is created, so the
            // resolver is registered before any handler exists.
            QueryNormalizer2.RegisterResourceResolver();
        }

        public override void OnDisposing(bool disposing)
        {
            if ((this.state.MimeContent != null))
            {
                // The session is released before the base cleanup runs.
                this.state.MimeContent.Dispose();
            }
            base.OnDisposing(disposing);
        }

        public void SendText(string name, string value)
        {
            // Variables keep insertion order and duplicates are not merged, so two calls with the
            // same name produce two entries in the query string or multipart body.
            this.state.FormVariables.Add(new TextPart(name, value));
        }

        public void StopThreads()
        {
            // Action 0 takes the early branch in ExecuteAction, which flushes without the lock or
            // the busy check, so it can be called while another action is running.
            this.TransitionTo(0);
        }

        public override void InitializeState()
        {
            // Action 2 clears the variables and resets the encoding to 0 through Emit(0).
            this.TransitionTo(2);
        }

        public void GetStatusText()
        {
            // Action 1 submits the current variables by the path that FormEncoding selects.
            this.TransitionTo(1);
        }

        public void SetServerAddress(string url)
        {
            // The address is stored with SetFilter before the submit so that the send path can use
            // it.
            this.SetFilter(url);
            this.TransitionTo(1);
        }

        /// <summary>
        /// Builds name=value pairs joined by '&amp;', passing each name and value through
        /// StringDecoder.DecryptLabel with mode 3; an empty list gives an empty string.
        /// </summary>
        private string BuildQueryString()
        {
            TextBuffer text = new TextBuffer();
            for (int index = 0; (index < this.GetStatusMessage()); index++)
            {
                TextPart part = this.GetHeaderField(index);
                text.Append(StringDecoder.DecryptLabel(3, part.GetName()));
                text.Append('=');
                text.Append(StringDecoder.DecryptLabel(3, part.GetText()));
                // The separator follows every pair except the last: with three variables it is
                // added after indices 0 and 1 only, so there is no trailing '&'.
                if ((index < (this.GetStatusMessage() - 1)))
                {
                    text.Append('&');
                }
            }
            return text.ToText();
        }

        public void TransitionTo(int action)
        {
            this.ExecuteAction(action);
        }

        protected internal override string ReadValue(QueryParser query)
        {
            // A query without the decoded marker keeps the base behaviour; a matching query gets
            // one of two fixed decoded values, depending on HasNoSeparator.
            if ((query.ContainsValue(ResponseParser.DecodeStringFromTable(0, 851903306, 'Ç')) == false))
            {
                return base.ReadValue(query);
            }
            if ((query.HasNoSeparator() == false))
            {
                return ResponseParser.DecodeStringAlternate(8, 333513050, '¯');
            }
            return TDS.Core.TDS_Token.DecodeCachedString(typeof(AttributedResultSet), 1, 1094166850);
        }

        public override void OnHeaderLine(string line)
        {
            // Each line handler stores the line with SetFilter and then calls Run with its own
            // code; the header line shares code 1 with the URL submit path, and the body line
            // shares code 2 with the post paths.
            this.SetFilter(line);
            this.Run(1);
        }

        public override void OnCookieLine(string line)
        {
            this.SetFilter(line);
            this.Run(3);
        }

        public override void OnBodyLine(string line)
        {
            this.SetFilter(line);
            this.Run(2);
        }

        public override void OnTrailerLine(string line)
        {
            this.SetFilter(line);
            this.Run(6);
        }

        private void ExecuteAction(int action)
        {
            // Action 0 returns here without touching pendingAction.
            if ((action == 0))
            {
                this.FlushPending();
                return;
            }
            lock (Payload)
            {
                // A second nonzero action while one is pending throws AppException 143, so two
                // submissions never interleave on the shared state.
                if ((this.pendingAction != 0))
                {
                    throw new AppException(143, ResponseParser.DecodeStringAlternate(5, 333551020, '*'));
                }
                this.GetContext();
                this.pendingAction = action;
            }
            try
            {
                // The reset path clears FormVariables, sends code 5 to the MIME session, calls
                // Run(4) and restores encoding 0 with its content type; the finally block still
                // clears pendingAction after this early return.
                if ((action == 2))
                {
                    NextMonthRange2.ClearList(this.state.FormVariables, 'ͺ', 779);
                    this.state.MimeContent.Dispatch(5);
                    this.Run(4);
                    this.Emit(0);
                    return;
                }
                // An encoding other than 0, 1 or 2 matches no case, so nothing is submitted.
                switch (this.state.FormEncoding)
                {
                    case 0:
                        {
                            // Encoding 0 posts the bytes of the query string as the body.
                            this.SetPostData(StringDecoder.ToByteArray(this.BuildQueryString()));
                            this.Run(2);
                            break;
                        }
                    case 1:
                        {
                            // Dispatch(5) before the parts are added and Dispatch(4) after them
                            // bracket the build; the content type is then built from
                            // GetCurrentName, and the session's message bytes become the post
                            // data.
                            this.state.MimeContent.Dispatch(5);
                            ItemList parts = this.state.MimeContent.GetPartsHolder() as ItemList;
                            for (int index = 0; (index < this.GetStatusMessage()); index++)
                            {
                                TextPart part = this.GetHeaderField(index);
                                // Each part's text becomes its data, with encoding mode 0 and
                                // headers built around its name, before it joins the parts holder.
                                part.SetData(StringDecoder.ToByteArray(part.GetText()));
                                part.SetEncodingMode(0);
                                part.SetHeaders(ConditionNormalizer2.ConcatOrReplace(ResponseParser.DecodeStringFromTable(0, 851951799, 'X'), part.GetName(), ResponseParser.DecodeStringFromTable(4, 851953292, '\u008E'), 'Ė', 380));
                                parts.Add(part);
                            }
                            this.state.MimeContent.Dispatch(4);
                            this.SetContentType(ConditionNormalizer2.ConcatOrReplace(StringResolver.DecodeString(9L, null, 994160966, 4), this.state.MimeContent.GetCurrentName(), StringResolver.DecodeString(10L, null, 994163250, 4), 'o', 5));
                            this.SetPostData(this.state.MimeContent.GetMessageBytes());
                            this.Run(2);
                            break;
                        }
                    case 2:
                        {
                            // Encoding 2 sends no body: the query string is joined to
                            // ReadResponse's value with a table separator and set as the filter,
                            // and then Run(1) is called as in SetServerAddress.
                            this.SetFilter(ConditionNormalizer2.ConcatOrReplace(this.ReadResponse(), ReturnValueCommand.DecodeTableEntry(1079453048, 19, 3, 2L), this.BuildQueryString(), 'ɾ', 532));
                            this.Run(1);
                            break;
                        }
                }
            }
            finally
            {
                lock (Payload)
                {
                    // Clearing this in finally means an exception from any submit path still frees
                    // the handler for the next action.
                    this.pendingAction = 0;
                }
            }
        }

        public void Emit(int encoding)
        {
            // The encoding is stored even for values outside 0 to 2; such values leave the content
            // type unchanged and later make ExecuteAction submit nothing.
            this.state.FormEncoding = encoding;
            switch (this.state.FormEncoding)
            {
                case 0:
                    {
                        this.SetContentType(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.IEUDPPortEvents), 2, 1094167065));
                        break;
                    }
                case 1:
                    {
                        this.SetContentType(StringResolver.DecodeString(7L, null, 994110414, 6));
                        break;
                    }
                case 2:
                    {
                        this.SetContentType(ResponseParser.DecodeStringAlternate(4, 333513046, '·'));
                        break;
                    }
            }
        }

        public int GetActive()
        {
            return this.state.FormEncoding;
        }

        public TextPart GetHeaderField(int index)
        {
            // An out-of-range index throws here, so the cast below never sees a bad index.
            this.EnsureCapacity(index);
            return ((TextPart)(this.state.FormVariables.GetItem(index)));
        }

        internal void EnsureCapacity(int index)
        {
            // Valid indexes run from 0 to the count minus one; with an empty list, every index
            // throws AppException 202.
            if (((index < 0)
                        || (index >= this.state.FormVariables.CountItems())))
            {
                throw new AppException(202, TDS.Core.TDS_Token.DecodeCachedString(typeof(ParseToken), 2, 1094145680));
            }
            // A null slot is filled with an empty TextPart, so GetHeaderField never returns null
            // for a valid index.
            if ((this.state.FormVariables.GetItem(index) == null))
            {
                this.state.FormVariables.SetItem(new TextPart(), index);
            }
        }

        public ItemList PumpWorker()
        {
            // Returns the state's own list, so changes made through it affect what the next submit
            // sends.
            return this.state.FormVariables;
        }

        public int GetStatusMessage()
        {
            // The variable count serves as the loop bound in both body builders.
            return this.state.FormVariables.CountItems();
        }

        public override void OnConnected(int statusCode, string description)
        {
          if(events != null)
            events.FireConnected(statusCode, description);
        }

        public override void OnConnectionStatus(string connectionEvent, int statusCode, string description, string detail)
        {
          if(events != null)
            events.FireConnectionStatus(connectionEvent, statusCode, description);
        }

        public override void ForwardRedirect(string location, bool[] accept)
        {
          if(events != null)
            events.FireRedirect(location, accept);
        }

        public override void OnDisconnected(int statusCode, string description)
        {
          // The base handling runs before the owner is notified.
          base.OnDisconnected(statusCode, description);
          if(events != null)
            events.FireDisconnected(statusCode, description);
        }

        public override void ForwardHeader(string field, string value)
        {
          // Header and cookie events are held back while PendingError is set; the other forwarders
          // fire regardless.
          if((events != null && PendingError == null))
            events.FireHeader(field, value);
        }

        public override void ForwardCookie(string name, string value, string expires, string domain, string path, bool secure)
        {
          if((events != null && PendingError == null))
            events.FireSetCookie(name, value, expires, domain, path, secure);
        }

        public override void OnProgress(int direction)
        {
          if(events != null)
            events.FireStartTransfer(direction);
        }

        public override void OnData(int direction, long bytesTransferred, byte[] text)
        {
          if(events != null)
            events.FireTransfer(direction, bytesTransferred, Slots[direction].GetPercentDone(bytesTransferred), text);
        }

        public override void OnEnd(int direction)
        {
          if(events != null)
            events.FireEndTransfer(direction);
        }

        public override void FireError(int errorCode, string description)
        {
          if(events != null)
            events.FireError(errorCode, description);
        }

        public override void OnSslStatus(int logLevel, string message, string logType)
        {
          if(events != null)
            events.FireLog(logLevel, message, logType);
        }

        public override void ForwardStatus(string httpVersion, int statusCode, string description)
        {
          if(events != null)
            events.FireStatus(httpVersion, statusCode, description);
        }
    }
}
