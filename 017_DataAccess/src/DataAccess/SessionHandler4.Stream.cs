using System.Collections;

namespace DataAccess
{
    internal sealed partial class SessionHandler4 : SocketTransfer, nsoftware.core.IXmlpEvents
    {
        public void ProcessDocument()
        {
            lock (this.Payload)
            {
                try
                {
                    this.InitializeBuffers();
                    base.SessionState = 0;
                    // Implicit TLS applies when mode is 1, or when mode is 0 and the port is
                    // anything other than 5222; mode 0 on port 5222 waits for an in-stream upgrade
                    // instead.
                    bool implicitSsl = this.GetMode2() == 1 || (this.GetMode2() == 0 && this.GetCount() != 5222);
                    this.OnStatus(2, StringResolver.DecodeString(10L, null, 994110737, 8));
                    this.state.Priority = implicitSsl ? 1 : 0;
                    ((ProtocolSession2)this).FlushResults(true, true);
                    switch (this.GetMode2())
                    {
                        case 0:
                            if (this.GetCount() != 5222)
                            {
                                this.GetPayload();
                            }
                            break;
                        case 1:
                            this.GetPayload();
                            break;
                    }
                    this.OnStatus(2, MelmeTro.core.ConnectionOption.DecodeString(0, 1116072891, 6));
                    this.BeginDocument();

                    int mode = this.GetMode2();
                    // This condition is the complement of the implicit-TLS case except for mode 2:
                    // mode 0 on port 5222, or mode 2, negotiates security after the stream opens.
                    if ((mode == 0 && this.GetCount() == 5222) || mode == 2)
                    {
                        // With the flag off, a connection that requires an in-stream upgrade fails
                        // with error 606 rather than carrying on without one.
                        if (!this.state.Verbose)
                        {
                            throw new AppException(606, ResponseParser.DecodeStringFromTable(0, 851903186, 'R'));
                        }
                        this.ConfigureOutput();
                    }

                    this.ProcessAll();
                    // This block runs only when the flag is set and the filter list reports at
                    // least one entry; BuildMessage is further gated on isDirty.
                    if (this.state.ReadOnly && this.state.Filters.CountItems() > 0)
                    {
                        this.Initialize();
                        if (this.isDirty)
                        {
                            this.OnStatus(2, TDS.Core.TDS_Token.DecodeCachedString(typeof(TDS.Core.TDSDeclareStatement), 3, 1094145943));
                            this.BuildMessage();
                        }
                    }
                    if (this.state.UseQueue)
                    {
                        this.OnStatus(2, MelmeTro.Formatters.toitalic.Ⴃ(991504237, 'º', 0));
                        this.EmitValue();
                    }
                    if (this.state.EnableTrace)
                    {
                        this.WriteFooter();
                        this.OnStatus(2, DaemonDataSourceFactory.ResolveName('\u0082', 6, 1485152987, typeof(CacheStatement2)));
                    }
                    // The true argument here contrasts with the false passed during teardown in
                    // CloseSession2.
                    this.DispatchPending(true);
                    this.OnStatus(2, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.DefaultETFTPEvents), 8, 1094145968));
                }
                finally
                {
                    // Runs whether setup succeeds or throws, so a partly opened session is always
                    // reset before the lock is released.
                    this.ResetSession();
                }
            }
        }

        public void CloseSession2()
        {
            lock (this.Payload)
            {
                // Closing is a no-op unless the stream was opened and the state reports complete,
                // so calling it twice or before connecting does nothing.
                if (!this.isBuffered || !this.IsStateComplete())
                {
                    return;
                }
                try
                {
                    this.UpdateStartTicks();
                    this.InitializeConfiguration();
                    this.DispatchPending(false);
                    this.ResetState10();
                }
                finally
                {
                    // Close2 and the wait loop sit in the finally block, so the transport is
                    // closed and the tick counter zeroed even if the orderly shutdown steps throw.
                    this.Close2();
                    // Blocks until the state no longer reports complete; it never returns if that
                    // never happens.
                    while (this.IsStateComplete())
                    {
                        this.ScheduleCheck();
                    }
                    this.StartTicks = 0L;
                }
            }
        }

        public void BeginDocument()
        {
            string header = ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringAlternate(2, 333562156, '\u001D'), this.GetStatusMessage(), DaemonDataSourceFactory.ResolveName('¯', 1, 1485153599, typeof(execmodel.UnionStatement.ႳႷႼ)), 'Μ', 1014);
            this.WriteOutput(header);
            // Set before waiting so ResetState10 and CloseSession2 treat the stream as open even
            // if the wait below is cut short.
            this.isBuffered = true;
            lock (this.Payload)
            {
                // Spins until both flags are set; there is no timeout in this loop.
                while (!this.state.UseCache || !this.state.IsSecure)
                {
                    this.ScheduleCheck();
                }
            }
        }

        public void ResetState10()
        {
            // Guarded so the closing output is written at most once per opened stream.
            if (this.isBuffered)
            {
                this.session.SetAborted(false);
                this.ParamBuffer.SetAborted(false);
                this.WriteOutput(LastOutput);
                this.isBuffered = false;
                if (this.activeSession != null)
                {
                    // Cleared after Finish so a later reset does not finish the same session
                    // twice.
                    this.activeSession.Finish();
                    this.activeSession = null;
                }
            }
        }

        public void ParseElement(string a)
        {
            lock (this.Payload)
            {
                // Captured once so the finally block only closes a session this call opened
                // itself, leaving an existing connection open.
                bool wasDisconnected = !this.IsStateComplete();
                if (wasDisconnected)
                {
                    this.InitializeBuffers();
                    this.UpdateStartTicks();
                    this.ႭႤႷ(a);
                    ((ProtocolSession2)this).FlushResults(true, true);
                    this.BeginDocument();
                }
                string message = QueryPreparationStatement.ConcatenateValues<string, string>(StringResolver.DecodeString(12L, null, 994110726, 7), this.GenerateSessionId(), 113, 103);
                // The extra segment is appended only when Title is non-null and the check on it
                // returns a positive value.
                if (!(this.state.Title == null || execmodel.ExistsExecutor.ParseOrLength<string>(this.state.Title, '÷', 'Ã') <= 0))
                {
                    message = ConditionNormalizer2.ConcatOrReplace<string, string, string>(message, nsoftware.IPWorks.ECertMgr.Ⴍ(2, 1, 675235520), this.GetStatusMessage(), 'Ĥ', 334);
                }
                message = QueryPreparationStatement.ConcatenateValues<string, string>(message, MelmeTro.Formatters.toitalic.Ⴃ(991504247, 'å', 3), 972, 986);
                try
                {
                    this.DispatchCommand(message, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.datefromparts), 1, 1094145967), ResponseParser.DecodeStringAlternate(8, 333513050, 'Z'), false);
                }
                finally
                {
                    if (wasDisconnected)
                    {
                        this.CloseSession2();
                    }
                }
            }
        }

        private void TryReadValue()
        {
            try
            {
                // Properties is cleared first, so a failure partway leaves only the entries read
                // before it.
                ResultSetResponse.ClearTable<Hashtable>(this.state.Properties, 'Ā', 'Ŭ');
                this.state.Profile.ValidateInput(ResponseParser.DecodeStringAlternate(5, 333562352, '^'));
                int count = this.state.Profile.CreateItem().CountItems();
                // Indexing is 1-based and inclusive; a count of 0 skips the loop.
                for (int index = 1; index <= count; index++)
                {
                    this.state.Profile.ValidateInput(SqlExpression2.JoinStrings<object, object, object>(ResponseParser.DecodeStringAlternate(0, 333562337, 'j'), index, StringResolver.DecodeString(2L, null, 994157580, 1), 866, 885));
                    string name = this.state.Profile.ReadLabel();
                    if (StringDecoder.EqualsIgnoreCase(name, nsoftware.IPWorks.ECertMgr.Ⴍ(15, 7, 675235569)) || this.MatchesValue(nsoftware.IPWorks.ECertMgr.Ⴍ(8, 3, 675263095), ReturnValueCommand.DecodeTableEntry(1079314588, 4, 6, 8L)))
                    {
                        continue;
                    }
                    NetworkUtilities.SetDictionaryValue(this.state.Properties, name, new CacheSlot(name, this.state.Profile.ReadTag()));
                }
            }
            catch (AppException ex)
            {
                string message = QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(7, 1116072919, 3), AppException.GetMessage(ex), 354, 372);
                // Any AppException is rethrown as code 603 with the original message appended to a
                // prefix.
                throw new AppException(603, message);
            }
        }

        public void AddAttribute(string a, string b)
        {
            NetworkUtilities.SetDictionaryValue(this.state.Properties, a, new CacheSlot(a, b));
        }
    }
}
