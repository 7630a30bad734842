/*
 * Chooses which DaemonCommand runs a parsed SQL statement by checking the parser's state in a
 * fixed order: first a parse failure, then a missing statement, then SET, token, DECLARE and EXEC
 * statements, then SELECT, and last UPDATE, INSERT and DELETE with an output clause. For a SELECT,
 * a SqlTextVisitor decides whether the query is simple enough for SelectQueryHandler; if not, it
 * falls back to QueryExecutor. The nested TableMatcher tells SqlUtilities.GetTables which tables
 * to collect.
 */
using System;
using EvdeFen.Sql;
using MelmeTro.core;
using TDS.Core;

namespace DataAccess
{
    /// <summary>
    /// Picks the command that handles a parsed statement
    /// </summary>
    internal sealed class StatementRouter : StatementHandlerBase
    {
        private IDaemonHost host;

        /// <summary>
        /// Static and shared by every router; its methods hold no state.
        /// </summary>
        private static readonly TableMatcher tableMatcher = new TableMatcher();

        private readonly IDaemonLogger logger;

        /// <summary>
        /// Reused on every CreateCommand call, so its mode is reset before each visit.
        /// </summary>
        private SqlTextVisitor visitor = new SqlTextVisitor();

        public StatementRouter(string databaseName, IDaemonHost host, IDaemonLogger logger)
            : base(databaseName)
        {
            this.host = host;
            this.logger = logger;
        }

        public override DaemonCommand CreateCommand(TdsPacketWriter connection, SqlParser parser)
        {
            if (parser.GetFailedParseException() != null)
            {
                return new ParseFailureExecutor(connection, host, logger);
            }
            if (parser.GetStatement() == null)
            {
                return new QueryExecutor(connection, host, logger);
            }

            // Runs after both early returns, so failed or empty parses are never modified, and
            // before any type check, so later branches see the modified statement.
            new TDSSqlModifier((string)null).Modify(parser);

            if (parser.GetStatement() is TDSSetStatement)
            {
                return new SetStatementExecutor(connection, host, logger);
            }
            if (parser.GetStatement() is TokenStatement)
            {
                return new UseDatabaseHandler(connection, host, logger);
            }
            if (parser.GetStatement() is TDSDeclareStatement)
            {
                return new DeclareStatementExecutor(connection, host, logger);
            }
            if (parser.GetStatement() is SqlExecStatement)
            {
                return new ExecOperator(connection, host, logger);
            }

            if (parser.GetSelect() != null)
            {
                // Starts from Complex, so the visit must actively mark the query Simple for
                // SelectQueryHandler to be used; any other resulting mode goes to QueryExecutor.
                visitor.SetMode(ConnectionMode.Complex);
                parser.GetStatement().Accept(visitor);
                if (visitor.GetMode() != ConnectionMode.Simple)
                {
                    return new QueryExecutor(connection, host, logger);
                }

                DaemonDataSource dataSource = null;
                SqlCollection<SqlTable> tables = null;
                SqlTable table = parser.GetSelect().GetTable() as SqlTable;
                if (table != null)
                {
                    // A table with no schema is looked up under StringTable.UpsertToken.
                    string schema = table.GetSchema() != null ? table.GetSchema() : StringTable.UpsertToken;
                    dataSource = host.GetDataSource(schema);
                    // A DaemonDataSource2 is pointed at the session database unless that name
                    // equals UpsertToken, ignoring case.
                    if (dataSource is DaemonDataSource2
                        && !Utilities.EqualIgnoreCase(StringTable.UpsertToken, host.GetSettings().DatabaseName))
                    {
                        ((DaemonDataSource2)dataSource).SetDataSource(host.GetSettings().DatabaseName);
                    }
                    // Only runs when the SELECT's table is an SqlTable; otherwise tables stays
                    // null and no event fires.
                    tables = SqlUtilities.GetTables(parser.GetStatement(), tableMatcher);
                }

                // The event fires only when at least one table matched TableMatcher.Accept and the
                // settings carry an events object.
                if (tables != null && tables.Size() > 0 && host.GetSettings().DaemonEvents != null)
                {
                    try
                    {
                        host.GetSettings().DaemonEvents.FireLoadDatabases(DatabaseName);
                    }
                    catch (Exception ex)
                    {
                        // Event failures are logged and swallowed so routing still returns
                        // SelectQueryHandler.
                        logger.Log(TraceLevel.Verbose, DatabaseName, Utilities.GetExceptionMessage(ex));
                    }
                }

                // Runs after the event, so the event fires before normalization.
                new TdsQryNormalizer(DatabaseName).Modify(parser);
                return new SelectQueryHandler(connection, host, dataSource, logger);
            }

            // Without an output clause, UPDATE, INSERT and DELETE fall through to
            // NonQueryOperator.
            if (parser.GetUpdate() != null && parser.GetUpdate().GetOutputClause() != null)
            {
                return new UpdateOperator(connection, host, logger);
            }
            if (parser.GetInsert() != null && parser.GetInsert().GetOutputClause() != null)
            {
                return new InsertExecutor(connection, host, logger);
            }
            if (parser.GetDelete() != null && parser.GetDelete().GetOutputClause() != null)
            {
                return new DeleteOperator(connection, host, logger);
            }
            // This constructor takes logger before host, unlike the other commands.
            return new NonQueryOperator(connection, logger, host);
        }

        internal sealed class TableMatcher : ITableMatch
        {
            public SqlTable Create(SqlTable table, TablePartType type)
            {
                // Returns a new table with the same catalog, schema and name.
                return new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName());
            }

            public bool Accept(SqlTable table, TablePartType type)
            {
                // Matches only simple table references whose name equals the decoded string,
                // ignoring case.
                return TablePartType.SimpleTable == type
                    && Utilities.EqualIgnoreCase(ResponseParser.DecodeStringAlternate(6, 333554594, 'W'), table.GetName());
            }

            public bool Unwind(SqlTable table, TablePartType type)
            {
                // Tells the walker to descend into nested queries and joins.
                return TablePartType.NestedQuery == type || TablePartType.NestedJoin == type;
            }
        }
    }
}
