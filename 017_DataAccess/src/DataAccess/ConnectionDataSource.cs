/*
 * Adapts an EvdeFenConnection to the DaemonDataSource contract. Open, close, test and the metadata
 * lookups forward straight to the connection and cast its object results with as, so a result of
 * another type comes back as null. Queries and non-queries build a single statement through a new
 * ADOStatementFactory on each call. Stored procedures use the connection's own statement factory
 * instead. Procedure listing, native SQL translation and batch management are answered locally
 * without touching the connection.
 */
namespace DataAccess
{
	internal sealed class ConnectionDataSource : MelmeTro.core.DaemonDataSource
	{
		public ConnectionDataSource(MelmeTro.core.EvdeFenConnection conn, string pn, string sb) : base(pn, sb)
		{
			this.connection = conn;
		}

		public override void TestConnection()
		{
			this.connection.TestConnection();
		}

		public override void Open()
		{
			this.connection.OpenConnection();
		}

		public override void Close()
		{
			this.connection.CloseConnection();
		}

		public override EvdeFen.Sql.CatalogInfo[] GetCatalogs()
		{
			object catalogs = this.connection.GetCatalogs();
			return catalogs as EvdeFen.Sql.CatalogInfo[];
		}

		public override EvdeFen.Sql.SchemaInfo[] GetSchemas(string catalog)
		{
			object schemas = this.connection.GetSchemas(catalog);
			return schemas as EvdeFen.Sql.SchemaInfo[];
		}

		public override EvdeFen.Sql.TableInfo[] GetTables(string c, string s)
		{
			// The third filter argument is passed as null, so the connection receives no value for
			// it.
			object tables = this.connection.GetTables(c, s, null);
			return tables as EvdeFen.Sql.TableInfo[];
		}

		public override EvdeFen.Sql.TableInfo[] GetViews(string c, string s)
		{
			object views = this.connection.GetViews(c, s, null);
			return views as EvdeFen.Sql.TableInfo[];
		}

		public override EvdeFen.Sql.ColumnInfo[] GetColumns(string c, string s, string t)
		{
			object ci = this.connection.GetColumns(c, s, t);
			return ci as EvdeFen.Sql.ColumnInfo[];
		}

		public override EvdeFen.Sql.SpParameterInfo[] GetProcedureParameters(string c, string s, string p)
		{
			object pinfo = this.connection.GetProcedureParameters(c, s, p);
			return pinfo as EvdeFen.Sql.SpParameterInfo[];
		}

		public override EvdeFen.Sql.SpInfo[] GetProcedures(string c, string s)
		{
			// Returns an empty array without querying the connection, so no procedures are ever
			// listed.
			return new EvdeFen.Sql.SpInfo[0];
		}

		public override EvdeFen.Sql.IResultSet ExecuteQuery(EvdeFen.Sql.SqlParser sql, EvdeFen.Sql.QueryParameterCollection parameters, int timeout)
		{
			EvdeFen.Sql.IDataStatement stmt = new MelmeTro.core.ADOStatementFactory().CreateSingleStatement(this.connection, sql);
			object rs = (stmt as MelmeTro.core.EvdeFenStatement).Execute(parameters);
			// The result set is returned open, so closing it is left to the caller.
			return rs as EvdeFen.Sql.IResultSet;
		}

		public override int ExecuteNonQuery(EvdeFen.Sql.SqlParser sql, EvdeFen.Sql.QueryParameterCollection parameters)
		{
			object stmt = new MelmeTro.core.ADOStatementFactory().CreateSingleStatement(this.connection, sql);
			object r = (stmt as MelmeTro.core.EvdeFenStatement).Execute(parameters);
			int affected;
			// The rows-affected count is read before the result set is closed.
			try
			{
				affected = (r as EvdeFen.Sql.IResultSet).GetRowsAffected();
			}
			finally
			{
				(r as EvdeFen.Sql.IResultSet).Close();
			}
			return affected;
		}

		public override EvdeFen.Sql.IResultSet ExecuteSP(string n, EvdeFen.Sql.QueryParameterCollection p)
		{
			object factory = this.connection.CreateStatementFactory();
			// Uses the connection's own statement factory, passing the fixed statement kind 4 and
			// the procedure name n.
			object stmt = (factory as MelmeTro.core.IStatementFactory).Create(this.connection, 4, n);
			return (stmt as MelmeTro.core.EvdeFenStatement).Execute(p) as EvdeFen.Sql.IResultSet;
		}

		public override EvdeFen.Sql.SqlParser NativeSQL(EvdeFen.Sql.SqlParser q, EvdeFen.Sql.QueryParameterCollection p)
		{
			// Returns the parsed query unchanged and ignores the parameters.
			return q;
		}

		public override EvdeFen.Sql.IBatchOperationMgr GetBatchOpMgr()
		{
			// Returns null, so no batch operation manager is available from this source.
			return null;
		}

		private MelmeTro.core.EvdeFenConnection connection;

		internal sealed class StatementInfo
		{
			internal ParseNode statement;

			internal string label;

			internal int count;
		}

		internal sealed class ValueBuffer
		{
			internal uint[] values;
		}
	}
}
