/*
 * Serves metadata and query requests for a data source, mostly by forwarding them. Table, view,
 * column and procedure metadata come from an info context, while catalog and schema requests get
 * empty arrays. ExecuteQuery passes the query through a chain of wrapped transformers and records
 * the rewritten query, its parameters and behavior on a DataStatement2. It then hands the query to
 * the inner source. Function registration and lookup go through the connection held by the shared
 * context, and Open connects the info context before the inner source.
 */
using System.Collections.Generic;
using System.Timers;

using MelmeTro.core;
using MelmeTro.core.j2cs;

using EvdeFen.Sql;

namespace DataAccess
{
    sealed class DataSourceConnection : DaemonDataSource, IDataSourceBinder
    {
        readonly MIRORELInfoContext infoContext;
        readonly JavaHashtable<string, QueryResultBuilder> builders;
        RsaPrivateKeyBlobDecoder.ConnectionContext context;
        DataStatement2 statement;

        /// <summary>
        /// Stores the source in the context's Settings under the given name; Unregister removes it
        /// by that same name.
        /// </summary>
        public void Register(string name, DaemonDataSource source) =>
            context.Settings.Add(name, source);

        public void Unregister(string name) =>
            context.Settings.Remove(name);
        
        public override void TestConnection()
        {
            // no op
        }

        public override void Open()
        {
            infoContext.Connect();
            InnerSource.Connect();
        }

        public override void Close()
        {
            // no op
        }

        public override EvdeFen.Sql.CatalogInfo[] GetCatalogs()
        {
            return new EvdeFen.Sql.CatalogInfo[] { };
        }

        public override EvdeFen.Sql.SchemaInfo[] GetSchemas(string catalog)
        {
            return new EvdeFen.Sql.SchemaInfo[0];
        }

        public override EvdeFen.Sql.TableInfo[] GetTables(string catalog, string schema)
        {
            // A direct cast throws if the info context returns some other kind of object, while
            // the views and columns methods use as and give null instead.
            return (EvdeFen.Sql.TableInfo[])infoContext.GetTables(catalog, schema, null);
        }

        public override EvdeFen.Sql.TableInfo[] GetViews(string catalog, string schema)
        {
            return infoContext.GetViews(catalog, schema, null) as EvdeFen.Sql.TableInfo[];
        }

        public override EvdeFen.Sql.ColumnInfo[] GetColumns(string catalog, string schema, string table)
        {
            return infoContext.GetColumns(catalog, schema, table) as EvdeFen.Sql.ColumnInfo[];
        }

        public override EvdeFen.Sql.SpParameterInfo[] GetProcedureParameters(string catalog, string procedureSchema, string procName)
        {
            return (EvdeFen.Sql.SpParameterInfo[])infoContext.GetProcedureParameters(catalog, procedureSchema, procName);
        }

        public override EvdeFen.Sql.SpInfo[] GetProcedures(string catalog, string procedureSchema)
        {
            return (EvdeFen.Sql.SpInfo[])infoContext.GetProcedures(catalog, procedureSchema, null);
        }

        public override EvdeFen.Sql.IResultSet ExecuteQuery(SqlParser query, QueryParameterCollection parameters, int behavior)
        {
            // Each transformer wraps the one built before it, so JoinToWhereRewriter is innermost
            // with a null successor and HavingClauseRewriter is the outer object that gets the
            // logger, the target name and the Transform call.
            QueryTransformerBase transformer = new JoinToWhereRewriter(null);

            transformer = new NormalizingTransformer(transformer);
            transformer = new ModifyingTransformer(transformer);
            transformer = new SqlParserModifier(transformer);
            transformer = new HavingClauseRewriter(transformer);
            transformer.SetLogger(context.Logger);
            transformer.SetTargetName(context.Name);
            transformer.Transform(query);

            // Runs after Transform, so the statement holds the rewritten query rather than the one
            // passed in.
            statement.IndexTables(query, parameters, behavior);
            // The query is rendered to text only when a logger is set, so nothing is built when
            // logging is off.
            if (context.Logger != null)
            {
                context.Logger.Log(2, context.Name, "Processing query: " + SqlPacketExecutor.NormalizeName(new MySqlBuilder().Build(query.GetStatement())));
            }

            // Yields null rather than throwing if the inner source's result is not an IResultSet.
            return InnerSource.ExecuteQuery(new SQLQuery(query, 1), parameters, behavior) as IResultSet;
        }

        public override int ExecuteNonQuery(SqlParser query, QueryParameterCollection parameters)
        {
            return 0;
        }

        public override IResultSet ExecuteSP(string name, QueryParameterCollection parameters)
        {
            return null as IResultSet;
        }

        public override SqlParser NativeSQL(SqlParser sql, QueryParameterCollection parameters)
        {
            return sql;
        }

        public override IBatchOperationMgr GetBatchOpMgr()
        {
            return (IBatchOperationMgr)null;
        }

        public override void RegisterFunction(IFunction function)
        {
            context.Connection.RegisterFunction(function);
        }

        public override IFunction ResolveFunction(SqlStatement op, SqlFormulaColumn expr)
        {
            // Returns null when the connection has no resolver for this statement, without trying
            // to resolve the expression.
            IFunctionResolver resolver = context.Connection.GetFunctionResolver(op);
            if (resolver != null)
            {
                return resolver.ResolveFunction(expr);
            }
            return null;
        }
    }

    /// <summary>
    /// Keeps the query, behavior and parameters last given to IndexTables and returns them through
    /// the IDataStatement getters. The parameters live in a separate holder object.
    /// </summary>
    sealed class DataStatement2 : FuncAliasContext, IDataStatement
    {
        StreamEncoderState.ParameterHolder holder = new StreamEncoderState.ParameterHolder();

        public DataStatement2(IDataConnection conn, IDataAccess access) : base(conn, access) { }

        public void IndexTables(SqlParser query, QueryParameterCollection parameters, int behavior)
        {
            base.Query = query;
            Behavior = behavior;
            holder.Parameters = parameters;
        }

        public SqlParser GetQuery()
        {
            // Gives null if no query was stored or the stored one is not a SqlParser.
            return base.Query as SqlParser;
        }

        public int GetCommandType()
        {
            // The command type is 0 on every call, whatever query is stored.
            int commandType = 0;
            return commandType;
        }

        public int GetBehavior()
        {
            return Behavior;
        }

        public QueryParameterCollection GetCommandParameters()
        {
            // A direct cast, so it throws if the holder's parameters were set to something other
            // than a QueryParameterCollection.
            return (QueryParameterCollection)holder.Parameters;
        }

        /// <summary>
        /// Holds a single operator reference in a field that can be read and written within the
        /// assembly.
        /// </summary>
        internal sealed class OperatorHolder
        {
            internal execmodel.IOperator Operator;

            internal OperatorHolder()
            {
            }
        }
    }
}
