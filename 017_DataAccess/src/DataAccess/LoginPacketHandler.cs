/*
 * Two TDS packet handlers for a daemon connection. The login handler accepts only login packets,
 * checks the user against the connection's data model and answers with one buffered payload of
 * environment changes, an info message, a login acknowledgement and a done token. The batch
 * handler parses SQL text into statements and runs each through a routed command, recording timing
 * metrics. Each works on the connectionInfo held by its base class. The batch path reads
 * DataModel, DatabaseName, Uptime and PacketSize, which the login path sets, so it relies on a
 * login having filled them.
 */
using System;
using System.Runtime.InteropServices;
using TDS.Core;
using MelmeTro.core;
using Remote.Common;
using EvdeFen.Sql;

namespace DataAccess {
    internal sealed class LoginPacketHandler : TdsPacketHandlerBase
    {
        /// <summary>
        /// Set only after the credentials pass, so GetUserName returns null until then.
        /// </summary>
        private string loginName;

        /// <summary>
        /// First holds the DaemonService and Second the IDaemonHost, both assigned once in the
        /// constructor and used for events, sessions, blocking and metrics.
        /// </summary>
        private MelmeTro.core.TableCapabilities.ColumnPair daemons;

        /// <summary>
        /// Runs RegisterResourceResolver once, before the type is first used.
        /// </summary>
        static LoginPacketHandler()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// The base class receives the host's settings, so connectionInfo here is whatever
        /// daemon.GetSettings() returns.
        /// </summary>
        public LoginPacketHandler(DaemonService config, MelmeTro.core.IDaemonLogger logger, MelmeTro.core.ISocketWriter writer, IDaemonHost daemon)
            : base(daemon.GetSettings(), writer, logger)
        {
            daemons.Second = daemon as IDaemonHost;
            daemons.First = config as DaemonService;
        }

        public override void HandlePacket(TDSPacket packet)
        {
            // Any packet type other than 16 is rejected before the body is read.
            if (packet.header.type != 16)
            {
                throw new TDSProtocolException(16, TDSErrors.GetErrUnexpectedPacketType(16, packet.header.type));
            }
            // Fetched before parsing so it is available when a failed login is reported.
            object metrics = daemons.Second.GetMetrics();

            TDSReader reader = new TDSReader(packet.body);
            object obj = TDSProtocol.ParseLOGIN7(reader);
            // When DaemonEvents is null, DataModel is left as it was; if that is null,
            // ValidateCredentials returns false and the login fails.
            if (connectionInfo.DaemonEvents != null)
            {
                connectionInfo.DaemonEvents.FireUserAuthenticateRequest(connectionInfo.ConnectionId, ((TDS_LOGIN7)obj).userName);
                connectionInfo.DataModel = daemons.First.GetUserSession(connectionInfo.ConnectionId).GetDbInfo();
            }
            object connection = daemons.First.GetConnectionInfo(connectionInfo.ConnectionId);
            // The address and port are refreshed only for a DaemonConnectionInfo; otherwise
            // earlier values feed the block and the error message.
            if (connection is DaemonConnectionInfo)
            {
                connectionInfo.RemoteAddress = ((DaemonConnectionInfo)connection).GetAddress();
                connectionInfo.RemotePort = (connection as DaemonConnectionInfo).GetPort();
            }
            // On failure the remote address is blocked, metrics are told when they implement
            // IDaemonMetrics, and an exception is thrown, so nothing is written to the client and
            // loginName stays unset.
            if (!ValidateCredentials((obj as TDS_LOGIN7).userName, (obj as TDS_LOGIN7).password))
            {
                daemons.First.BlockIpAddress(connectionInfo.RemoteAddress);
                if (metrics is IDaemonMetrics)
                {
                    ((IDaemonMetrics)metrics).LoginFailed(ResponseParser.DecodeStringAlternate(7, 333516964, 'Ë'), (obj as TDS_LOGIN7).userName);
                }
                throw new TDSProtocolException(14, TDSErrors.GetErrUserPasswordInvalid(((TDS_LOGIN7)obj).userName, connectionInfo.RemoteAddress));
            }
            loginName = (obj as TDS_LOGIN7).userName;
            connectionInfo.UserName = (obj as TDS_LOGIN7).userName;
            logger.Log(2, connectionInfo.ConnectionId, RemoteExceptions.LocalizedMessage(ReturnValueCommand.DecodeTableEntry(1079431787, 11, 1, 8L), ((TDS_LOGIN7)obj).userName, connectionInfo.RemoteAddress, connectionInfo.RemotePort));
            // Uptime holds the negotiated TDS version and can only go down: with Uptime 8 and a
            // client version of 7 it becomes 7, while a client version of 9 leaves it at 8.
            if ((obj as TDS_LOGIN7).tdsVersion < connectionInfo.Uptime)
            {
                connectionInfo.Uptime = (obj as TDS_LOGIN7).tdsVersion;
            }
            // Every token below goes into this one writer and is sent as a single response at the
            // end, so the order of the writes is the order the client reads.
            TDSWriter writer = new TDSWriter();
            // Captured before the overwrite so the database ENVCHANGE carries both old and new
            // names; a null database in the login keeps the current one.
            string previousDatabase = connectionInfo.DatabaseName;
            if ((obj as TDS_LOGIN7).database != null)
            {
                connectionInfo.DatabaseName = (obj as TDS_LOGIN7).database;
            }
            TDSProtocol.WriteENVCHANGE(writer, 1, previousDatabase, connectionInfo.DatabaseName);
            // The collation's name goes into Settings and its raw bytes into the type 7 ENVCHANGE,
            // so both stay consistent with connectionInfo.Collation.
            connectionInfo.Collation = TDSCollations.GetCollaction(38735446068L);
            connectionInfo.Settings.Update(ResponseParser.DecodeStringFromTable(6, 851927197, '¯'), connectionInfo.Collation.GetName());
            connectionInfo.Language = TDS_Token.DecodeCachedString(typeof(Source), 3, 1094142022);
            TDSProtocol.WriteENVCHANGE(writer, 7, null, connectionInfo.Collation.GetRaw());
            TDSProtocol.WriteENVCHANGE(writer, 2, null, connectionInfo.Language);
            TDSProtocol.WriteINFO(writer, connectionInfo.Uptime, 5703, 1, 0, QueryPreparationStatement.ConcatenateValues<string, string>(ConnectionOption.DecodeString(7, 1116063493, 3), connectionInfo.Language, 739, 757), connectionInfo.ServerName, null, 1);
            // The acknowledgement uses the possibly lowered Uptime, so the client sees the
            // negotiated version.
            TDSProtocol.WriteLOGINACK(writer, connectionInfo.Uptime, 1, connectionInfo.ProgramName, connectionInfo.ProgramVersion);
            // The size changes only when the client asks for a positive value that differs; with
            // 4096 current and 8192 requested, a type 4 ENVCHANGE reports both as text and the
            // reply below is framed at 8192.
            if ((obj as TDS_LOGIN7).packetSize > 0 && connectionInfo.PacketSize != (obj as TDS_LOGIN7).packetSize)
            {
                object previousPacketSize = connectionInfo.PacketSize;
                connectionInfo.PacketSize = (obj as TDS_LOGIN7).packetSize;
                TDSProtocol.WriteENVCHANGE(writer, 4, SubExpressionWrapper.ToText<object>(previousPacketSize, 'û', 184), SubExpressionWrapper.ToText<object>(connectionInfo.PacketSize, 'ƹ', 506));
            }
            TDSProtocol.WriteDONE(writer, connectionInfo.Uptime, 0, 0, 0L);
            // Framed with the updated PacketSize as packet type 4 and sent immediately.
            RawPayloadResponse response = new RawPayloadResponse((int)connectionInfo.PacketSize, 4, connectionInfo.SessionId, socketWriter, writer.GetBytes());
            response.SendPacket();
        }

        /// <summary>
        /// Returns false when there is no data model or the user is unknown; otherwise the password
        /// goes through PasswordCodec and is compared with the stored value by KeysEqual.
        /// </summary>
        private bool ValidateCredentials(string user, string password)
        {
            if (connectionInfo.DataModel == null)
            {
                return false;
            }
            UserInfoBase userInfoBase = connectionInfo.DataModel.GetUser(user);
            if (userInfoBase == null)
            {
                return false;
            }
            object obj = new PasswordCodec((byte[])null).Transform(password);
            return SmpSessionTable.KeysEqual<string, string>(obj as string, userInfoBase.GetPwd(), '\u0082', 'ì');
        }

        public string GetUserName()
        {
            IConvertible convertible = loginName;
            return (string)convertible;
        }

        /// <summary>
        /// Three PathTokenizer values whose field layout the runtime may choose.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct LoginState
        {
            internal PathTokenizer Primary;
            internal PathTokenizer Secondary;
            internal PathTokenizer Tertiary;
        }
    }
    /// <summary>
    /// Runs one SQL batch: each parsed statement is resolved to a database, authorized for the
    /// session user, executed and timed.
    /// </summary>
    internal sealed class SqlBatchPacketHandler : TdsPacketHandlerBase
    {
        private IDaemonHost daemon;

        static SqlBatchPacketHandler()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public SqlBatchPacketHandler(ConnectionInfo config, MelmeTro.core.ISocketWriter writer, MelmeTro.core.IDaemonLogger logger, IDaemonHost daemon)
            : base(config, writer, logger)
        {
            this.daemon = daemon;
        }

        public override void HandlePacket(TDSPacket packet)
        {
            object reader = new TDSReader(packet.body);
            // Parsing depends on Uptime, the version settled at login.
            object obj = TDSProtocol.ParseSQLBatch(reader as TDSReader, connectionInfo.Uptime);
            logger.Log(2, connectionInfo.ConnectionId, CoreLogMessages.LocalizedMessage(TDS_Token.DecodeCachedString(typeof(ConnectionBase), 0, 1094176739), NormalizeSqlText(((TDS_SQLBatch)obj).sqlText)));
            SqlParser[] statements = null;
            // A parse error is logged and swallowed; statements stays null, the loop below runs
            // zero times and nothing is executed.
            try
            {
                statements = SqlParser.ParseAll((obj as TDS_SQLBatch).sqlText, (EvdeFen.Sql.Dialect)DaemonService.Dialect) as SqlParser[];
            }
            catch (Exception ex)
            {
                object exception = ex;
                logger.Log(0, connectionInfo.ConnectionId, ProtocolException.FormatException(exception as Exception));
            }
            ResultSetResponse response = new ResultSetResponse((int)connectionInfo.PacketSize, connectionInfo.SessionId, socketWriter, daemon);
            StatementRouter router = new StatementRouter(connectionInfo.ConnectionId, daemon, logger);
            SessionBase session = (SessionBase)connectionInfo.Daemon.GetSession(connectionInfo.ConnectionId);
            // Statements run in order; any exception from resolution, authorization or execution
            // stops the remaining ones.
            foreach (SqlParser parser in statements ?? new SqlParser[0])
            {
                object info = SqlStatementInfo.Create(parser.GetOriginal(), parser.GetStatement());
                object resolver = new TableNameResolver(connectionInfo.Daemon.GetSession(connectionInfo.ConnectionId));
                (resolver as TableNameResolver).WithSource(info as SqlStatementInfo);
                DbInfoBase dbInfoBase = connectionInfo.DataModel.GetDatabase((resolver as TableNameResolver).ResolveTableName());
                // Falls back to the current database when the table's database is unknown or the
                // current name equals UpsertToken ignoring case; if that is missing too, an
                // exception is thrown.
                if (dbInfoBase == null || Utilities.EqualIgnoreCase(StringTable.UpsertToken, connectionInfo.DatabaseName))
                {
                    dbInfoBase = connectionInfo.DataModel.GetDatabase(connectionInfo.DatabaseName);
                    if (dbInfoBase == null)
                    {
                        throw RemoteExceptions.Exception(null, ConnectionOption.DecodeString(8, 1116058497, 8), (resolver as TableNameResolver).ResolveTableName());
                    }
                }
                // Authorization is checked per statement against the session user and the
                // statement kind, before any command is created.
                AccessController accessController = AccessController.Create(connectionInfo.DataModel, dbInfoBase);
                if (!accessController.IsAuthorized(session.GetUserName(), (info as SqlStatementInfo).GetKind()))
                {
                    throw RemoteExceptions.Exception(null, ResponseParser.DecodeStringAlternate(3, 333552875, 'X'), session.GetUserName(), SqlExpression2.JoinStrings<object, object, object>(session.GetRemoteHost(), ResponseParser.DecodeStringAlternate(7, 333517657, 'b'), session.GetRemotePort(), 401, 390), RemoteExceptions.LocalizedMessage(MelmeTro.core.MIMEPart.DecodeString(null, 6, '#', 278944814), session.GetUserName(), (info as SqlStatementInfo).GetKey()));
                }
                // With RESETCONNECTION set, an environment change is written ahead of every
                // statement's command.
                if (packet.IsRESETCONNECTION())
                {
                    response.WriteEnvChange();
                }
                object command = router.CreateCommand(response, parser);
                (command as DaemonCommand).SetDataSource(dbInfoBase.GetDataSource());
                long started = TimeHelper.GetUnixTimeMilliseconds();
                bool flag = false;
                object result = null;
                // The finally records metrics and timing even when Execute or SendPacket throws;
                // flag then stays false.
                try
                {
                    result = (command as DaemonCommand).Execute(parser, null);
                    (result as TdsPacketWriter).SendPacket();
                    // True only when the send has finished and the writer is not left pending.
                    flag = !(result as TdsPacketWriter).GetIsPending();
                }
                finally
                {
                    long elapsed = TimeHelper.GetUnixTimeMilliseconds() - started;
                    IDaemonMetrics metrics = daemon.GetMetrics() as IDaemonMetrics;
                    if (metrics != null)
                    {
                        string driverName = dbInfoBase.GetDriverName();
                        string userName = daemon.GetSettings().UserName;
                        metrics.QueryExecuted(ResponseParser.DecodeStringAlternate(1, 333516962, 'j'), daemon.GetSettings().DatabaseName, driverName, userName, elapsed, flag);
                    }
                    // The flag test comes first, so a null result after an exception is never
                    // dereferenced; a negative message length also suppresses the log.
                    if (flag && (result as TdsPacketWriter).GetMessageLength() >= 0L)
                    {
                        MelmeTro.core.IDaemonLogger log = logger;
                        int logLevel = 2;
                        string sessionId = connectionInfo.ConnectionId;
                        string format = DaemonDataSourceFactory.ResolveName('\u0093', 8, 1485163823, typeof(Community.CsharpSqlite.Sqlite3.Lookaside));
                        object[] args = new object[3];
                        args[0] = MelmeTro.Formatters.toitalic.DecodeString(991495460, '?', 2);
                        args[1] = (result as TdsPacketWriter).GetMessageLength();
                        args[2] = elapsed;
                        log.Log(logLevel, sessionId, RemoteExceptions.LocalizedMessage(format, args));
                    }
                }
            }
        }
        /// <summary>
        /// Applies three replacements in sequence, each to the previous output, so a later pattern
        /// also sees text produced by an earlier one; the result is used only for logging.
        /// </summary>
        public static string NormalizeSqlText(string ActualStatement)
        {
            object normalized = Utilities.ReplaceString(ActualStatement, DaemonDataSourceFactory.ResolveName('\u0095', 2, 1485138188, typeof(AesManagedCipher)), ReturnValueCommand.DecodeTableEntry(1079453761, 28, 6, 5L));
            normalized = Utilities.ReplaceString(normalized as string, DaemonDataSourceFactory.ResolveName('\u0080', 2, 1485138570, typeof(SessionHandler4)), ReturnValueCommand.DecodeTableEntry(1079453760, 4, 7, 12L));
            return Utilities.ReplaceString(normalized as string, ReturnValueCommand.DecodeTableEntry(1079443480, 0, 3, 12L), ReturnValueCommand.DecodeTableEntry(1079453775, 17, 8, 9L)) as string;
        }

        /// <summary>
        /// Holds a payload buffer, its length and a source stream.
        /// </summary>
        internal sealed class BatchState
        {
            internal byte[] payload;
            internal int length;
            internal ByteStream source;

            internal BatchState()
            {
            }
        }
    }
}
