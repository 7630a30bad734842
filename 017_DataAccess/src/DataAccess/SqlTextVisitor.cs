/*
 * Decides whether a parsed SQL query runs locally or remotely and builds the command handlers that
 * answer TDS requests. SqlTextVisitor starts in Remote mode and switches to Local once it meets a
 * metadata table or a formula column named after a known function. RpcRequestDispatcher picks a
 * handler for each RPC batch, first by procedure name and then by procedure ID. SelectQueryHandler
 * runs a select through the data source and writes its result, and UseDatabaseHandler changes the
 * session's database and always ends with a DONE token.
 */
using System;
using EvdeFen.Sql;


namespace DataAccess {
   /// <summary>
   /// Mode changes only toward Local during a visit, so once any visited node forces Local, later
   /// nodes cannot set it back; only SetMode can restore Remote.
   /// </summary>
   internal sealed class SqlTextVisitor : ISqlQueryVisitor {
      public void Visit(SqlTable table) {
         // A single metadata table in the query is enough to make the whole query run locally.
         if (mode != ConnectionMode.Local && StatementHandlerBase.IsMetadataTable(table)) {
            mode = ConnectionMode.Local;
         }
      }

      public void Visit(SqlStatement statement) {
      }

      public void Visit(SqlColumn column) {
         if (mode != ConnectionMode.Local) {
            // Only formula columns are checked, and only when their column name matches an
            // existing function; plain columns never change the mode.
            if (column is SqlFormulaColumn && FunctionBase.Exists(column.GetColumnName())) {
               mode = ConnectionMode.Local;
            }
         }
      }

      public void Visit(SqlConditionNode node) {
      }

      public void SetMode(ConnectionMode mode) { this.mode = mode; }

      public ConnectionMode GetMode() {
         ConnectionMode current = mode; 
         return current;
      }

      
      /// <summary>
      /// Remote is the default until a visit or SetMode changes it.
      /// </summary>
      private ConnectionMode mode = ConnectionMode.Remote;


      /// <summary>
      /// The result depends on the character alone; key1 and key2 do not affect it.
      /// </summary>
      internal static bool IsDigitFlag(char c, int key1, int key2)
      {
          return char.IsDigit(c);
      }
   } internal sealed class RpcRequestDispatcher {
      private const short SpCursor = 1;
      private const short SpCursorOpen = 2;
      private const short SpCursorPrepare = 3;
      private const short SpCursorExecute = 4;
      private const short SpCursorPrepExec = 5;
      private const short SpCursorUnprepare = 6;
      private const short SpCursorFetch = 7;
      private const short SpCursorOption = 8;
      private const short SpCursorClose = 9;
      private const short SpExecuteSql = 10;
      private const short SpPrepare = 11;
      private const short SpExecute = 12;
      private const short SpPrepExec = 13;
      private const short SpPrepExecRpc = 14;
      private const short SpUnprepare = 15;

      private IDaemonHost host;

      internal sealed class ProcContext {
         internal EvdeFen.Sql.SqlTable table;
         
         internal EvdeFen.Sql.SqlValueExpression valueExpression;
      }
      /// <summary>
      /// Every handler built by CreateRpcHandler gets this host and the logger kept in
      /// loggerHolder.
      /// </summary>
      public RpcRequestDispatcher(IDaemonHost css, MelmeTro.core.IDaemonLogger logger) { host = css; this.loggerHolder.Logger = logger; }

      private PseudoColumnModifier.LoggerHolder loggerHolder = new PseudoColumnModifier.LoggerHolder();
      // Should return implementation of TdsCommandHandler or null.
      public TdsCommandHandler CreateRpcHandler(TDS.Core.TDS_RPCBatch rpc, TdsPacketWriter rsp) {
         object handler = null;

         // A named procedure whose parsed name is not a known key is run as a stored procedure,
         // and ProcID is never checked. Known names and unnamed requests fall through to the ID
         // switch.
         if (rpc.ProcName != null) {
            EvdeFen.Sql.ISqlCloneable css = TDS.Core.TDSTableNameHelper.ParseTableName(rpc.ProcName);
            // The parsed name is cast to SqlTable, so a parse result of any other type throws
            // InvalidCastException here.
            if (!MetadataBuilder.MatchesKnownKey(((SqlTable)css).GetName())) {
               handler = (new ExecuteProcedureCommand(host, rpc.ProcName, rsp, this.loggerHolder.Logger));
               return handler as TdsCommandHandler;
            }
         }

         // Each ProcID maps to one handler type. For example, ID 12 (SpExecute) reads the batch's
         // no-metadata option and passes it to ExecuteStatementCommand.
         switch (rpc.ProcID) {
         case SpCursorOpen:
            handler = (new ReturnValueCommand(host, rsp, this.loggerHolder.Logger));
            break;
         case SpUnprepare:            
            handler = (new CloseCommand(host, rsp, this.loggerHolder.Logger));
            break;
         case SpPrepExec:
            handler = (new QueryCommand(host, rsp, this.loggerHolder.Logger));
            break;
         case SpExecute:
            bool noMetadata = rpc.GetOptionFlag_NoMetadata();
            handler = (new ExecuteStatementCommand(host, rsp, noMetadata, this.loggerHolder.Logger));
            break;
         case SpCursor:
            handler = (new CheckBoxCommand(host, rsp, this.loggerHolder.Logger));
            break;
         case SpCursorOption:
            handler = (new PreparedStatementRpc(host, rsp, this.loggerHolder.Logger));
            break;
         case SpCursorPrepare:
         case SpCursorExecute:
         case SpCursorPrepExec:
         case SpCursorUnprepare:
            // These four IDs share one handler, which is given the ID so it can report which
            // procedure was requested.
            handler = (new NotSupportedRpc(host, rpc.ProcID, rsp, this.loggerHolder.Logger));
            break;
         case SpPrepare:
            handler = (new BatchQueryCommand(host, rsp, this.loggerHolder.Logger));
            break;
         case SpCursorFetch:
            handler = (new ForwardingCommand(host, rsp, this.loggerHolder.Logger));
            break;
         case SpCursorClose:
            handler = (new DateOffsetCommand(host, rsp, this.loggerHolder.Logger));
            break;
         case SpExecuteSql:
            handler = (new StoredProcedureCommand(host, rsp, this.loggerHolder.Logger));
            break;
         case SpPrepExecRpc:
            handler = (new CatalogProcedureCommand(host, rpc.ProcName, rsp, this.loggerHolder.Logger));
            break;
         // Unmatched IDs leave handler null, so the method returns null.
         default:
            break;
         }

         return handler as TdsCommandHandler;
      }
   } internal sealed class SelectQueryHandler : DaemonCommand {
      private readonly MelmeTro.core.DaemonDataSource dataSource;

      private execmodel.BaseOperator.OperatorState hostHolder = new execmodel.BaseOperator.OperatorState();

      public SelectQueryHandler(TdsPacketWriter rvRsp, IDaemonHost css, MelmeTro.core.DaemonDataSource ds, MelmeTro.core.IDaemonLogger logger) : base(rvRsp, logger) {
         dataSource = ds;
         hostHolder.host = css;
      }

      public override TdsPacketWriter Execute(EvdeFen.Sql.SqlParser vq, Object[] args) {
         object result = null;

         EvdeFen.Sql.SqlStatement query = vq.GetSelect();
         bool isQuery = (query as EvdeFen.Sql.SqlQueryStatement) != null;

         // Statements other than queries are reported as unsupported, using the original SQL text,
         // and the connection writer is returned without running anything.
         if (!isQuery) {
            LogAndExecute(TDS.Core.TDSErrors.GetErrNotSupportSQL(vq.GetOriginal()), hostHolder.host);
            result = Connection;
         } else {
            object tdsResult = null;
            try {
               // The query runs with an empty parameter collection and 0 as the third argument.
               // The result set is then wrapped with the statement's table and the host uptime.
               EvdeFen.Sql.IResultSet resultSet = (EvdeFen.Sql.IResultSet) dataSource.ExecuteQuery(vq, new EvdeFen.Sql.QueryParameterCollection(), 0);
               tdsResult = new MelmeTro.core.TDSGeneralResult(vq.GetStatement().GetTable(), resultSet, hostHolder.host.GetUptime());
            } catch (Exception ex) {
               LogException(ex, hostHolder.host);
               result = Connection;
               return result as TdsPacketWriter;
            }
            // Only TDSProtocolException from writing the result is caught and logged, and
            // Connection is still returned. Other exceptions propagate to the caller.
            try {
               Connection.HandleResult(tdsResult as MelmeTro.core.ITDSResult);
            } catch (TDS.Core.TDSProtocolException ex) {
               LogException(ex, hostHolder.host);
            }
            result = Connection;
         }

         return result as TdsPacketWriter;
      }
   } internal sealed class UseDatabaseHandler : DaemonCommand {
      private execmodel.BaseOperator.OperatorState hostHolder = new execmodel.BaseOperator.OperatorState();

      public UseDatabaseHandler(TdsPacketWriter rvRsp, IDaemonHost daemonHost, MelmeTro.core.IDaemonLogger logger) : base(rvRsp, logger) {
         this.hostHolder.host = daemonHost;
      }

      public override TdsPacketWriter Execute(EvdeFen.Sql.SqlParser vq, object[] args) {
         // The statement is assumed to be a TokenStatement carrying the database name as its
         // identifier.
         IdentifierStatement sql = (TokenStatement)vq.GetStatement();
         object name = sql.GetIdentifier();

         object session = this.hostHolder.host.GetSettings().Daemon.GetSession(this.hostHolder.host.GetSettings().ConnectionId);
         // The session is looked up through the daemon by this connection's ID. The settings'
         // DatabaseName is updated only if the session accepts the new database.
         bool selected = (session as MelmeTro.core.SessionBase).TrySetSelectDatabase((String) name);
         // On rejection, a localized error naming the requested database is logged and sent, and
         // DatabaseName keeps its old value.
         if (!selected) {
            string message = MelmeTro.core.ConnectionOption.DecodeString(0, 1116058497, 8);
            LogAndExecute(Remote.Common.RemoteExceptions.LocalizedMessage(message, new Object[] {
               name as string
            }), this.hostHolder.host);
         } else {
            this.hostHolder.host.GetSettings().DatabaseName = (string) name;
         }
         // A DONE token is written whether or not the switch succeeded, then sent as a raw payload
         // using the session's packet size, session ID and writer.
         var writer = new TDS.Core.TDSWriter();
         TDS.Core.TDSProtocol.WriteDONE(writer, this.hostHolder.host.GetSettings().Uptime, 2, 0, 0L);
         RawPayloadResponse response = new RawPayloadResponse((int)this.hostHolder.host.GetSettings().PacketSize, (short)4, this.hostHolder.host.GetSettings().SessionId, this.hostHolder.host.GetWriter(), writer.GetBytes());
         return response;
      }
   }
}
