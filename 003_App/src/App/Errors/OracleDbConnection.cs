/*
 * Implements a driver connection over an Oracle ConnectionContext, covering schema queries,
 * statement preparation and execution, transactions and batched commands. Most public calls first
 * require an open context and turn failures into a ServiceException through RaiseError. BuildSql
 * renders commands to Oracle SQL, and compiledStatements remembers prepared statements per
 * command. ExecuteCommand queues bound work into result sets, which GetBatchCounts later executes.
 * Batch results are addressed by one flat index across all result sets, bounded by commandCount.
 */
namespace App.Errors
{
	using System;
	using Microsoft.VisualBasic;
	
	internal class OracleDbConnection : DriverConnection, IBatchSupport
	{
	
		private ConnectionSettings settings;
	
		private ConnectionContext context;
	
		private CapabilityInfo capabilities;
	
		/// <summary>
		/// Identifiers are wrapped in double quotes and parameters written as :name, matching the
		/// :N form the bind rewriter produces.
		/// </summary>
		private static SqlDialect Dialect = new SqlDialect("\"{0}\"", ":{0}", false, false, false, false, false);
	
		private ResultList<OracleResultSet> resultSets;
	
		/// <summary>
		/// Number of Bind calls since the last ClearResults; it sizes the GetBatchCounts array and
		/// bounds the flat index.
		/// </summary>
		private int commandCount = 0;
	
		// maps a command to its compiled executable statement
		private LookupMap<CommandDefinition, OracleStatement> compiledStatements = new LookupMap<CommandDefinition, OracleStatement>();
	
	public OracleDbConnection(ConnectionSettings a) : base()
	{
		settings = a;
	}
	
	/// <summary>
	/// Turns a command into Oracle SQL, optionally renumbering parameters. A LIMIT is cleared on
	/// the command's select object itself, which is then wrapped as SELECT * FROM (select) WHERE
	/// ROWNUM &lt;= limit, so a limit of 10 gives a ROWNUM &lt;= 10 filter.
	/// </summary>
	private string BuildSql(CommandRequest a, bool c)
	{
		SqlExpression d = null;
		SelectQuery e = null;
		// if the statement has a LIMIT clause, replace it with a ROWNUM condition
		if (a.GetCommand().GetKind() == CommandKind.SelectOp)
		{
			e = a.GetCommand().GetSelect();
			if (e.GetOffset() != null) { throw new System.Exception("OFFSET clause is not supported"); }
			// if query has offset clause throw exception (doesn't work for Oracle)
			d = e.GetLimit();
			e.SetLimit(null);
		}
		CommandDefinition h = CommandDefinition.Parse(a.GetCommand().GetText(), new FormatOptions());
		if (c) 
		{
			OracleBindNameRewriter i = new OracleBindNameRewriter();
			i.Rewrite(h);
		}
		SqlBuilder2 j = SqlBuilder2.Create("Oracle");
		j.SetDialect(Dialect);
		CommandOptions k = h.GetRoot();
		// compose ROWNUM clause
		if (d != null)
		{
			SortList<ColumnRef> l = new SortList<ColumnRef>();
			l.Add(new AllColumns());
			SqlExpression m = new SqlIdentifier("ROWNUM");
			FilterSet p = new SqlRownum((SqlExpression)(new SqlIdentifier("ROWNUM")), ComparisonOperator.LessOrEqual, d);
			// When a limit exists, the wrapper is built around the select object, replacing the
			// root parsed from the text.
			k = new SqlQueryBuilder(l, null, p, new SortList<SqlOrder>(), new SortList<SqlExpression>(), false, new ProjectionList(e, ""), new SortList<SqlParameter>(), false, null, null, false, CommandDefinition.GetDefaultFlags());
		}
		j.Append(k);
		string s = j.ToSql();
		// workaround for case-insensitivity: rownum -> ROWNUM instead of "rownum"
		if (d != null)
		{
			// The dialect quotes every identifier, so ROWNUM must lose its quotes to reach the
			// pseudo-column.
			s = s.Replace("\"ROWNUM\"", "ROWNUM");
		}
		string t = s;
		return t;
	}
	
	private void EnsureOpen()
	{
		if (context == null) { RaiseError(null, 1); }
	}
	
	private void EnsureClosed()
	{
		if (context != null) { RaiseError(null, -1); }
	}
	
	private void ThrowError(System.Exception a)
	{
		RaiseError(a, 0);
	}
	
	/// <summary>
	/// Always throws: code 0 reports the caught exception's formatted message, 1 the not-open
	/// message, and any other code the already-open message.
	/// </summary>
	private void RaiseError(System.Exception a, int c)
	{
		string d = "OracleOCIDataAccess";
		string e;
		switch (c) {
			case 0:
				e=ErrorFormatter.GetMessage(a);
				break;
			case 1:
				e="The connection is not open.";
				break;
			default:
				e="The connection is already open.";
				break;
		}
		throw new ServiceException(d, e);
	}
	
	public CapabilityInfo GetFactory()
	{
		if (capabilities== null) { capabilities = DataSourceSettings.Options.GetCapabilities(); }
		return capabilities;
	}
	
	public bool TryOpen()
	{
		EnsureOpen();
		try {
			context.CheckConnection();
		} catch (System.Exception a) {
			ThrowError(a);
		}
		bool c = false;
		return c;
	}
	
	public void SetAutoCommit(bool a)
	{
		EnsureOpen();
		try {
			context.SetAutoCommit(a);
		} catch (System.Exception c) {
			ThrowError(c);
		}
	}
	
	public void Commit()
	{
		EnsureOpen();
		try {
			context.Commit();
		} catch (System.Exception a) {
			ThrowError(a);
		}
	}
	
	public void Rollback()
	{
		EnsureOpen();
		try {
			context.Rollback();
		} catch (System.Exception a) {
			ThrowError(a);
		}
	}
	
	public void Release()
	{
		EnsureOpen();
		try {
			context.Release();
		} catch (System.Exception a) {
			ThrowError(a);
		}
	}
	
	public int GetRowCount()
	{
		EnsureOpen();
		int a = -1;
		return a;
	}
	
	public void SetTimeout(int a)
	{
		EnsureOpen();
		try {
		} catch (System.Exception c) {
			ThrowError(c);
		}
	}
	
	public CatalogInfo[] GetCatalogs()
	{
		EnsureOpen();
		string a;
		CatalogInfo[] d;
		try {
			a = context.GetCatalog(null);
			string[] e = new string[1];
			// Only the context's current catalog is listed; a null name becomes an empty string.
			e[0]= (Information.IsNothing(a)) ? "" : a;
			d = CatalogInfo.FromNames(e);
		} catch (System.Exception c) {
			ThrowError(c);
			// RaiseError always throws, so this assignment only meets the C# definite-assignment
			// rule; the same holds in the catch blocks below.
			d = new CatalogInfo[0];
		}
		return d;
	}
	
	public SchemaInfo[] GetSchemas(string a)
	{
		EnsureOpen();
		SchemaInfo[] d;
		try {
			d = context.GetSchemas(a);
		} catch (System.Exception c) {
			ThrowError(c);
			d = new SchemaInfo[0];
		}
		return d;
	}
	
	public TableInfo[] GetTables(string a, string c, string d)
	{
		EnsureOpen();
		TableInfo[] h;
		try {
			// GetTables and GetSystemTables differ only in the flag passed to the context.
			h = context.GetTables(a, c, false);
		} catch (System.Exception e) {
			ThrowError(e);
			h = new TableInfo[0];
		}
		return h;
	}
	
	public TableInfo[] GetSystemTables(string a, string c, string d)
	{
		EnsureOpen();
		TableInfo[] h;
		try {
			h = context.GetTables(a, c, true);
		} catch (System.Exception e) {
			ThrowError(e);
			h = new TableInfo[0];
		}
		return h;
	}
	
	public ColumnInfo[] GetColumns(string a, string c, string d)
	{
		EnsureOpen();
		ColumnInfo[] h;
		try {
			h = context.GetColumns(a, c, d);
		} catch (System.Exception e) {
			ThrowError(e);
			h = new ColumnInfo[0];
		}
		return h;
	}
	
	public IndexInfo[] GetIndexes(string a, string c, string d)
	{
		throw new DriverNotSupportedException("Get_indexes is not supported.");
	}
	
	public ProcedureArgument[] GetPrimaryKeys(string a, string c, string d)
	{
		EnsureOpen();
		ProcedureArgument[] h;
		try {
			h = context.GetPrimaryKeys(a, c);
		} catch (System.Exception e) {
			ThrowError(e);
			h = new ProcedureArgument[0];
		}
		return h;
	}
	
	public ArgumentDetail[] GetProcedures(string a, string c, string d)
	{
		EnsureOpen();
		ArgumentDetail[] h;
		try {
			h = context.GetProcedures(a, c, d);
		} catch (System.Exception e) {
			ThrowError(e);
			h = new ArgumentDetail[0];
		}
		return h;
	}
	
	/// <summary>
	/// Prepares with renumbered parameters and records the statement under its command, where
	/// ExecuteCommand looks it up and ExecuteStatement and GetBatchCounts remove it.
	/// </summary>
	public QueryResult PrepareStatement(CommandRequest a)
	{
		EnsureOpen();
		QueryResult h;
		try {
			string c = BuildSql(a, true);
			// query is compiled always with \" and : symbols
			OracleStatement d = context.PrepareStatement(c);
			this.compiledStatements.Put(a.GetCommand(), d);
			h = d;
		} catch (System.Exception e) {
			ThrowError(e);
			h = null;
		}
		return h;
	}
	
	public QueryResult ExecuteStatement(CommandRequest a, CommandParameters c, int d)
	{
		EnsureOpen();
		QueryResult e;
		QueryResult j;
		try {
			e = a.GetPrepared();
			// A request with no prepared result is prepared only when it carries parameters;
			// otherwise it is sent as text below.
			if (e == null && c != null && c.GetCount() > 0) { e = PrepareStatement(a); }
			try {
				if (e is OracleStatement)
				{
					((OracleStatement)(object)e).ExecuteQuery(c, false);
					return e;
				}
			} finally {
				// Runs on every path through the inner block, including the early return, so the
				// command's compiled entry is dropped after each execution.
				this.compiledStatements.Remove(a.GetCommand());
			}
			string h = a.GetCommand().GetText();
			// Text is sent unchanged when the command has a source or the settings are
			// passthrough; otherwise it is rebuilt without renumbering, so parameters keep their
			// names.
			if (a.GetCommand().GetSource()== null && !ConnectionContext.IsPassthrough(settings, "")) { h = BuildSql(a, false); }
			j = context.ExecuteDirect(h);
		} catch (System.Exception i) {
			ThrowError(i);
			j = null;
		}
		return j;
	}
	
	public void TestConnection()
	{
		// Does nothing when already open; otherwise opens and then closes a separate context,
		// letting open failures escape without RaiseError wrapping.
		if (context!= null) { return; }
		ConnectionContext a = null;
		try {
			a = new ConnectionContext(settings);
			a.Open(false);
		} finally {
			if (a!= null) { a.Close(); }
		}
	}
	
	public void Open()
	{
		EnsureClosed();
		try {
			context = new ConnectionContext(settings);
			context.Open(true);
		} catch (System.Exception a) {
			// Clearing the context lets a later Open pass EnsureClosed after a failed attempt.
			context = null;
			ThrowError(a);
		}
	}
	
	public void Close()
	{
		try {
			if (context!= null) { context.Close(); }
		} catch (System.Exception a) {
			ThrowError(a);
		}
		context = null;
	}
	
	public void Reset()
	{
	}
	
	public DriverConnection GetTransaction()
	{
		DriverConnection a = null;
		return a;
	}
	
	public void Cancel()
	{
		context.Log("Cancel command issued", 3, new string[0]);
	}
	
	public void Execute(CommandDefinition a)
	{
		ExecuteCommand(a, null);
	}
	
	/// <summary>
	/// Queues one parameter set for a command. A matching result set is reused, and its own command
	/// becomes the lookup key; otherwise a reader, writer or batch reader is added by command kind.
	/// Other kinds return without binding or counting.
	/// </summary>
	public void ExecuteCommand(CommandDefinition a, CommandParameters c)
	{
		if (a.Error!= null) { throw a.Error; }
		if (this.resultSets== null) { this.resultSets = new ResultList<OracleResultSet>(); }
		OracleResultSet d = null;
		foreach (OracleResultSet e in this.resultSets)
		{
			if (e.Matches(a))
			{
				d = e; a = e.GetCommand();
				break;
			}
		}
		if (!this.compiledStatements.ContainsKey(a))
		{
			// just in case we haven't compiled query yet
			PrepareStatement(new CommandRequest(a, 1));
		}
		OracleStatement h = null;
		if (this.compiledStatements.ContainsKey(a))
		{
			h = this.compiledStatements.Get(a);
		}
		CommandKind i = a.GetKind();
		switch (i)
		{
			case CommandKind.QueryOp: 
				if (d == null)
				{
					d = new OracleRowReader(a, h, c);
					this.resultSets.Add(d);
				}
				break;
			case CommandKind.CommandOp: 
				if (d == null)
				{
					d = new OracleRowWriter(a, h, c);
					this.resultSets.Add(d);
				}
				break;
			case CommandKind.InsertOp: 
				if (d == null)
				{
					d = new OracleBatchReader(a, h, c);
					this.resultSets.Add(d);
				}
				break;
			default:
				return;
		}
		d.Bind(c, context);
		commandCount++;
	}
	
	public void ClearResults()
	{
		if (this.resultSets != null) { this.resultSets.Clear(); }
		commandCount = 0;
	}
	
	public int[] GetBatchCounts()
	{
		EnsureOpen();
		int[] i;
		if (this.resultSets== null) { return new int[0]; }
		int a = 0;
		// Slots are filled result set by result set in list order; with counts 2 and 1 the array
		// holds the first set's two results, then the second's one.
		int[] c = new int[commandCount];
		foreach (OracleResultSet d in this.resultSets)
		{
			// execute all existing portions
			d.Execute(context);
			this.compiledStatements.Remove(d.GetCommand());
			int e = d.GetCount();
			for (int h = 0; h <= e - 1; h++)
			{
				c[a + h] = d.GetResult(h);
			}
			a+= e;
		}
		i=c;
		return i;
	}
	
	public int GetColumnType(int a)
	{
		// Maps the flat index onto a result set by subtracting counts: with counts 2 and 3, index
		// 3 skips the first set and reads result 1 of the second. Out-of-range indexes give 0.
		if (!(a > -1 && a < commandCount))
		{
			return 0;
		}
		int c = 0;
		int d = a;
		while (c < this.resultSets.GetCount())
		{
			OracleResultSet e = this.resultSets.GetAt(c);
			if (d < e.GetCount())
			{
				int h = e.GetResult(d);
				return h;
			}
			else
			{
				d-= e.GetCount();
			}
			c++;
		};
		return 0;
	}
	
	public System.Exception GetError(int a)
	{
		// Uses the same flat-index walk as GetColumnType, returning null when out of range.
		if (!(a > -1 && a < commandCount))
		{
			return null;
		}
		int c = 0;
		int d = a;
		while (c < this.resultSets.GetCount())
		{
			if (d < this.resultSets.GetAt(c).GetCount())
			{
				System.Exception e = this.resultSets.GetAt(c).GetError(d);
				return e;
			}
			else
			{
				d-= this.resultSets.GetAt(c).GetCount();
			}
			c++;
		};
		return null;
	}
	
	public int GetResultCount()
	{
		int a = commandCount;
		return a;
	}
	}
}
