/*
 * Builds a query data source over a daemon connection and routes work through it. The constructor
 * wires the parts in a fixed order: the connection, then the session linked back to it, then the
 * info context and the exec model, and finally a DataStatement that wraps the exec model. Metadata
 * calls go to the info context. ExecuteQuery transforms the parsed query, binds it to the
 * statement, and runs it through the statement. Registry, logger and statement live in the shared
 * state object.
 */
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
	internal sealed class DaemonDataSource2 : DaemonDataSource, IDataSourceBinder
	{
		public DaemonDataSource2(DataSourceRegistry registry, string name, IDaemonLogger logger) : base(ResponseParser.DecodeStringAlternate(1, 333516962, 'Ò'), ResponseParser.DecodeStringAlternate(3, 333553987, '-'))
		{
			this.state.Registry = registry;
			this.state.Logger = logger;
			this.name = name;
			// The connection is created first because the session needs it, and SetDataAccessChain
			// then points the connection back at that session.
			DaemonDataConnection dconn = new DaemonDataConnection(ResponseParser.DecodeStringAlternate(6, 333516965, '\u009A'));
			this.session = new DataAccessSession(this.state.Registry, logger, dconn, this.name);
			dconn.SetDataAccessChain(this.session);
			dconn.SetConnectionProperty(MelmeTro.Formatters.toitalic.Ⴃ(991551877, 'Å', 5), ResponseParser.DecodeStringAlternate(2, 333516961, '®'));
			dconn.SetConnectionProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.StatementVisitor<,>), 7, 1094176057), MelmeTro.Formatters.toitalic.Ⴃ(991559091, 'f', 4));
			// The connection properties must be set before this call.
			dconn.OpenConnection();
			this.connection = dconn;
			this.infoContext = new MIRORELInfoContext(dconn, null);
			this.session.SetInfoContext(this.infoContext);
			this.dataAccess = new execmodel.ExecModel(this.connection, this.session);
			this.state.Statement = new DataStatement(this.connection, this.dataAccess);
			this.dataAccess = this.state.Statement;
		}

		public void Register(string gateway, DaemonDataSource ss)
		{
			this.state.Registry.Register(gateway, ss);
		}

		public void Unregister(string User)
		{
			this.state.Registry.Unregister(User);
		}

		public override void TestConnection()
		{
		}

		public override void Open()
		{
			// The info context connects before the statement does.
			this.infoContext.Connect();
			this.dataAccess.Connect();
		}

		public override void Close()
		{
			this.session.Disconnect();
		}

		public override CatalogInfo[] GetCatalogs()
		{
			return new CatalogInfo[0];
		}

		public override SchemaInfo[] GetSchemas(string Catalog)
		{
			// Returns the same shared array for every catalog, including a null one.
			return DaemonDataSource2.DefaultSchemas;
		}

		public override TableInfo[] GetTables(string Catalog, string Schema)
		{
			// A direct cast throws InvalidCastException if the info context returns another array
			// type, whereas the "as" casts in the column and procedure methods yield null instead.
			return (TableInfo[])this.infoContext.GetTables(Catalog, Schema, null);
		}

		public override TableInfo[] GetViews(string Catalog, string Schema)
		{
			return (TableInfo[])this.infoContext.GetViews(Catalog, Schema, null);
		}

		public override ColumnInfo[] GetColumns(string Catalog, string Schema, string Table)
		{
			return this.infoContext.GetColumns(Catalog, Schema, Table) as ColumnInfo[];
		}

		public override SpParameterInfo[] GetProcedureParameters(string Catalog, string Schema, string Proc)
		{
			return this.infoContext.GetProcedureParameters(Catalog, Schema, Proc) as SpParameterInfo[];
		}

		public override SpInfo[] GetProcedures(string Catalog, string Schema)
		{
			return this.infoContext.GetProcedures(Catalog, Schema, null) as SpInfo[];
		}

		public override IResultSet ExecuteQuery(SqlParser query, QueryParameterCollection parameters, int behavior)
		{
			// A new transformer is built on every call, so no rewrite state carries over between
			// queries. The result of Transform is not kept, so Bind receives the same query
			// object.
			QueryTransformerBase transformer = new NormalizingTransformer(new SelectStatementRewriter(null));
			transformer.SetLogger(this.state.Logger);
			transformer.Transform(query);
			// Binding first makes the query, parameters and behavior readable from the statement
			// while it executes.
			this.state.Statement.Bind(query, parameters, behavior);
			return this.dataAccess.ExecuteQuery(new SQLQuery(query, 1), parameters, behavior);
		}

		public override int ExecuteNonQuery(SqlParser query, QueryParameterCollection parameters)
		{
			return 0;
		}

		public override IResultSet ExecuteSP(string query, QueryParameterCollection parameters)
		{
			return null;
		}

		public override SqlParser NativeSQL(SqlParser query, QueryParameterCollection parameters)
		{
			return null;
		}

		public override IBatchOperationMgr GetBatchOpMgr()
		{
			return null;
		}

		public override void RegisterFunction(IFunction function)
		{
			// Functions are registered on the shared connection, so they apply to every query run
			// through it.
			this.connection.RegisterFunction(function);
		}

		public void SetDataSource(string User)
		{
			this.session.SetSourceName(User);
		}

		static DaemonDataSource2()
		{
			QueryNormalizer2.RegisterResourceResolver();
			// Runs once per type, so all instances share this single-entry default schema list.
			DaemonDataSource2.DefaultSchemas = new SchemaInfo[] { new SchemaInfo(null, ResponseParser.DecodeStringAlternate(4, 333516967, '\u001C'), null) };
		}

		private readonly DataAccessSession session;

		private IDataAccess dataAccess;

		private readonly MIRORELInfoContext infoContext;

		/// <summary>
		/// Holds the registry, the logger and the bound statement that the methods above use.
		/// </summary>
		private MelmeTro.Formatters.filectime.DaemonDataSourceState state = new MelmeTro.Formatters.filectime.DaemonDataSourceState();

		private readonly string name;

		private IDataConnection connection = null;

		private static SchemaInfo[] DefaultSchemas;
	}
}
