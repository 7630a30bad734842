namespace EvdeFen.Sql
{
	/// <summary>
	/// EXEC/EXECUTE procedure [@name = value | value], ... and CALL procedure(value, ...). The
	/// procedure is the statement's table; each argument is a column whose name is the parameter
	/// name (null for a positional argument) and whose value expression is the argument.
	/// </summary>
	public class SqlExecStatement : SqlStatement
	{
		private SqlCollection<SqlColumn> arguments = new SqlCollection<SqlColumn>();
		private bool callSyntax;

		public SqlExecStatement() : base(null)
		{
		}

		public SqlExecStatement(Dialect dialectProcessor) : base(dialectProcessor)
		{
		}

		public SqlExecStatement(SqlTokenizer tokenizer, Dialect dialectProcessor) : base(dialectProcessor)
		{
			ExpressionParser.ParseExec(this, tokenizer);
		}

		public override SqlCollection<SqlColumn> GetColumns()
		{
			return arguments;
		}

		public override void SetColumns(SqlCollection<SqlColumn> columns)
		{
			arguments = columns ?? new SqlCollection<SqlColumn>();
		}

		public string GetProcedureName()
		{
			return tableName;
		}

		/// <summary>
		/// The procedure name with its catalog and schema, as catalog.schema.name.
		/// </summary>
		public string GetSPName()
		{
			return table == null ? tableName : table.GetFullName();
		}

		/// <summary>
		/// True for CALL procedure(...) and {call procedure(...)}.
		/// </summary>
		public bool IsCall()
		{
			return callSyntax;
		}

		public void SetCall(bool call)
		{
			callSyntax = call;
		}

		public override void Accept(ISqlQueryVisitor visitor)
		{
			visitor.Visit(this);
			if (table != null)
			{
				table.Accept(visitor);
			}
			foreach (SqlColumn argument in arguments)
			{
				argument.Accept(visitor);
			}
		}

		public override object Clone()
		{
			SqlExecStatement copy = new SqlExecStatement(GetDialectProcessor());
			copy.Copy(this);
			return copy;
		}

		protected override void Copy(SqlStatement obj)
		{
			base.Copy(obj);
			SqlExecStatement other = (SqlExecStatement)obj;
			arguments = (SqlCollection<SqlColumn>)other.arguments.Clone();
			callSyntax = other.callSyntax;
			parameterList = SqlTreeWalker.CollectParameters(this);
		}
	}
}
