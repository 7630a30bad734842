using System.Threading;
using nsoftware.core;

namespace DataAccess
{
    internal sealed class ConnectionSession3 : SocketTransfer
    {
        private string hostName;
        private string userName;
        private bool singleLineMessage;
        private ISnppEvents events;
        private QueryFeatureVisitor.VisitorTableInfo settings;

        static ConnectionSession3()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public ConnectionSession3(object container, object owner)
            : base(container, owner)
        {
            settings = new QueryFeatureVisitor.VisitorTableInfo();
            settings.depth = 0;
            settings.alias = ResponseParser.DecodeStringAlternate(0, 333513042, 'ö');
            hostName = ResponseParser.DecodeStringAlternate(5, 333513047, 'b');
            settings.schemaName = ResponseParser.DecodeStringAlternate(2, 333513040, '\u000F');
            settings.tableName = ResponseParser.DecodeStringAlternate(5, 333513047, 'Ì');
            userName = ResponseParser.DecodeStringAlternate(2, 333513040, '9');
            singleLineMessage = false;

            events = null;
            if (container is ISnppEvents)
            {
                events = (ISnppEvents)container;
            }

            this.SetPayload(DataChannelBase.CrLfBytes);
            this.SetHandshakeState(true);

            try
            {
                this.SetSessionValue(444);
            }
            catch (AppException)
            {
                // ignore
            }

            ResetDefaults();
        }

        public override void SetEventSinks(object container)
        {
            if (container is ISnppEvents)
            {
                events = (ISnppEvents)container;
            }

            base.SetEventSinks(container);
        }

        protected internal override string ReadValue(QueryParser config)
        {
            if (config.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(14, 1, 675236377)))
            {
                if (!config.HasNoSeparator())
                {
                    singleLineMessage = config.ValidateTokens();
                    return ResponseParser.DecodeStringAlternate(6, 333513044, 'Ð');
                }
                return SubExpressionWrapper.ToText<object>(singleLineMessage, '̙', 858);
            }
            if (config.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(12, 1116073605, 6)))
            {
                if (!config.HasNoSeparator())
                {
                    settings.schemaName = config.GetSourceText();
                    return ResponseParser.DecodeStringAlternate(6, 333513044, 'Ð');
                }
                return settings.schemaName;
            }
            else
            {
                return base.ReadValue(config);
            }
        }

        public void GetStatusDetail()
        {
            this.DoAction(1);
        }
        public void StopThreads()
        {
            this.DoAction(2);
        }
        public override void InitializeState()
        {
            this.DoAction(4);
        }

        public void GetStatusText()
        {
            this.DoAction(3);
        }

        internal void Prepare(string command)
        {
            if (command != null)
            {
                this.OnStatus(0, command);
            }

            this.SendText(command, DaemonDataSourceFactory.ResolveName(':', 8, 1485138182, typeof(DataAccessSession)));

            bool failed = false;
            while (true)
            {
                this.OnStatus(1, base.DecodedText);

                if (execmodel.ExistsExecutor.GetLength<string>(base.DecodedText, 'ȁ', 'ȵ') <= 0)
                {
                    failed = true;
                }
                else
                {
                    switch (EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(base.DecodedText, 0, 'đ', 383))
                    {
                        case '1':
                            break;
                        case '2':
                            if (!StringMatcher3.Matches<string, string>(base.DecodedText, TDS.Core.TDS_Token.DecodeCachedString(typeof(TraceDaemonLogger), 8, 1094147938), 'T', '4'))
                            {
                                return;
                            }
                            break;
                        case '3':
                        case '8':
                        case '9':
                            return;
                        case '4':
                        case '5':
                        case '6':
                        case '7':
                        default:
                            failed = true;
                            break;
                    }
                }

                if (failed)
                {
                    throw new AppException(321, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079325747, 24, 8, 1L), base.DecodedText, TDS.Core.TDS_Token.DecodeCachedString(typeof(FeedWriter), 8, 1094158630), 'ǻ', 401));
                }

                this.FinishSend();
            }
        }

        private void SendPage()
        {
            if (execmodel.ExistsExecutor.GetLength<string>(userName, 'ǚ', 'Ǯ') == 0)
            {
                throw new AppException(324, MelmeTro.core.ConnectionOption.DecodeString(1, 1116073608, 1));
            }

            this.Prepare(QueryPreparationStatement.ConcatenateValues<string, string>(ReturnValueCommand.DecodeTableEntry(1079325779, 22, 0, 10L), userName, 711, 721));

            if (singleLineMessage)
            {
                this.Prepare(QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 2, '\u009A', 278946460), settings.tableName, 31, 9));
            }
            else
            {
                this.Prepare(ReturnValueCommand.DecodeTableEntry(1079449331, 8, 3, 8L));
                this.Prepare(QueryPreparationStatement.ConcatenateValues<string, string>(settings.tableName, StringResolver.DecodeString(12L, null, 994088604, 1), 347, 333));
            }

            this.Prepare(MelmeTro.core.ConnectionOption.DecodeString(13, 1116067966, 3));
        }

        private void ResetDefaults()
        {
            string value = ResponseParser.DecodeStringAlternate(1, 333513043, '-');
            userName = value;
            settings.tableName = value;
            hostName = value;
            settings.alias = value;
        }

        private void ConnectAndLogin()
        {
            if (this.IsStateComplete())
            {
                return;
            }

            this.OnStatus(2, DaemonDataSourceFactory.ResolveName('³', 5, 1485155859, typeof(TableCloningModifier)));
            base.PumpWorker();

            try
            {
                this.Prepare((string)null);

                if (execmodel.ExistsExecutor.GetLength<string>(settings.schemaName, '̞', '̪') > 0)
                {
                    this.Prepare(QueryPreparationStatement.ConcatenateValues<string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(ColumnTypeInfoFunction), 4, 1094147944), settings.schemaName, 893, 875));
                }

                if (execmodel.ExistsExecutor.GetLength<string>(hostName, 'ö', 'Â') > 0)
                {
                    this.Prepare(QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringFromTable(1, 851966676, 'Ä'), hostName, 349, 331));
                }
            }
            catch (AppException ex)
            {
                try
                {
                    this.SendQuit();
                }
                catch (AppException)
                {
                    // ignore
                }

                throw ex;
            }
        }

        private void SendQuit()
        {
            if (!this.IsStateComplete())
            {
                return;
            }

            try
            {
                this.OnStatus(2, StringResolver.DecodeString(13L, null, 994088601, 2));
                this.Prepare(StringResolver.DecodeString(0L, null, 994089932, 3));
            }
            finally
            {
                this.Connect(false);
            }
        }

        public bool GetKeepAlive()
        {
            return (settings.depth == 0);
        }

        public void DoAction(int action)
        {
            this.RunAction(action);
        }

        private void RunAction(int action)
        {
            if (action == 0)
            {
                this.FlushPending();
                return;
            }

            object sync = Payload;
            QueryParser3.Release<object>(sync, 377, 349);
            try
            {
                if (settings.depth != 0)
                {
                    throw new AppException(323, DaemonDataSourceFactory.ResolveName('B', 2, 1485165944, typeof(EvdeFen.Functions.DATETIMEFROMPARTS)));
                }
                base.GetKeepAlive();
                settings.depth = action;
            }
            finally
            {
                QueryParser3.Release<object>(sync, 75, 110);
            }

            try
            {
                switch (action)
                {
                    case 1:
                        this.ConnectAndLogin();
                        break;
                    case 2:
                        this.SendQuit();
                        break;
                    case 3:
                        this.ConnectAndLogin();
                        SendPage();
                        break;
                    case 4:
                        ResetDefaults();
                        break;
                    case 5:
                        if (execmodel.ExistsExecutor.GetLength<string>(settings.alias, '?', '\u000B') > 0)
                        {
                            this.Prepare(settings.alias);
                        }
                        break;
                    default:
                        break;
                }
            }
            finally
            {
                QueryParser3.Release<object>(sync = Payload, 379, 351);
                try
                {
                    try
                    {
                        if (PendingError != null)
                        {
                            if (PendingError.GetCode() == 201)
                            {
                                try
                                {
                                    this.FlushResults(false, false);
                                }
                                catch (AppException)
                                {
                                    // ignore
                                }
                            }

                            this.ThrowPendingError();
                        }
                    }
                    finally
                    {
                        settings.depth = 0;
                        this.ResetSession();
                    }
                }
                finally
                {
                    Monitor.Exit(sync);
                }
            }
        }

        public string GetActive()
        {
            return this.GetStoredPath();
        }
        public void SetMessage(string value)
        {
            try
            {
                OpenTarget(value);
            }
            catch (AppException ex)
            {
                throw ex;
            }
        }

        public int GetCounter()
        {
            return this.GetCount();
        }
        public void SetCode(int value)
        {
            this.SetSessionValue(value);
        }

        public string GetUserName8()
        {
            return userName;
        }
        public void ReadText(string value)
        {
            userName = (value != null) ? value : ResponseParser.DecodeStringAlternate(1, 333513043, '\u0096');
        }

        public string GetSettingsValue()
        {
            return settings.tableName;
        }
        public void SetCommandText(string value)
        {
            settings.tableName = (value != null) ? value : ResponseParser.DecodeStringAlternate(3, 333513041, 'æ');
        }

        public string GetHostName()
        {
            return hostName;
        }
        public void SetServerAddress(string value)
        {
            hostName = (value != null) ? value : ResponseParser.DecodeStringAlternate(7, 333513045, 'y');
        }

        public void ParseNumber(string value)
        {
            settings.alias = (value != null) ? value : ResponseParser.DecodeStringAlternate(6, 333513044, '\u008F');
            RunAction(5);
        }

        public override void OnConnectionStatus(string connectionEvent, int statusCode, string description, string extra)
        {
            if (events != null)
            {
                events.FireConnectionStatus(connectionEvent, statusCode, description);
            }
        }

        public override void OnConnected(int statusCode, string description)
        {
            if (statusCode == 0)
            {
                this.OnStatus(2, MelmeTro.core.MIMEPart.DecodeString(null, 4, 'Í', 278952037));
            }
            else
            {
                this.AssignError(new AppException(322, nsoftware.IPWorks.ECertMgr.DecodeString(statusCode, 2, 675246433)));
            }
        }

        public override void OnDisconnected(int statusCode, string description)
        {
            if (statusCode == 0)
            {
                this.OnStatus(2, ReturnValueCommand.DecodeTableEntry(1079327335, 4, 4, 10L));
            }
            else
            {
                this.AssignError(new AppException(322, nsoftware.IPWorks.ECertMgr.DecodeString(13, 1, 675246434)));
            }
        }

        public override void OnStatus(int direction, string message)
        {
            if (events != null)
            {
                events.FirePITrail(direction, message);
            }
        }

        public override void FireError(int errorCode, string description)
        {
            if (events != null)
            {
                events.FireError(errorCode, description);
            }
        }
    }
}
