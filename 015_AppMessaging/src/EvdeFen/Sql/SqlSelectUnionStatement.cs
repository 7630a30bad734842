namespace EvdeFen.Sql
{
	/// <summary>
	/// left UNION [ALL] | EXCEPT | INTERSECT right. A chain is kept left-deep: a UNION b UNION c
	/// has (a UNION b) on the left. ORDER BY and LIMIT written after the last query apply to the
	/// whole and are kept here.
	/// </summary>
	public class SqlSelectUnionStatement : SqlQueryStatement
	{
		private SqlQueryStatement left;
		private SqlQueryStatement right;
		private UnionType unionType = UnionType.UNION;

		public SqlSelectUnionStatement(SqlQueryStatement left, Dialect dialectProcessor) : base(dialectProcessor)
		{
			this.left = left;
			if (left != null)
			{
				table = left.GetTable();
				tableName = left.GetTableName();
			}
		}

		public SqlQueryStatement GetLeft()
		{
			return left;
		}

		public void SetLeft(SqlQueryStatement left)
		{
			this.left = left;
		}

		public SqlQueryStatement GetRight()
		{
			return right;
		}

		public void SetRight(SqlQueryStatement right)
		{
			this.right = right;
		}

		public UnionType GetUnionType()
		{
			return unionType;
		}

		public void SetUnionType(UnionType unionType)
		{
			this.unionType = unionType;
		}

		/// <summary>
		/// The select list of the leftmost query, which names the result columns.
		/// </summary>
		public override SqlCollection<SqlColumn> GetColumns()
		{
			return left == null ? null : left.GetColumns();
		}

		public override SqlCollection<SqlTable> GetTables()
		{
			return left == null ? new SqlCollection<SqlTable>() : left.GetTables();
		}

		public override void Accept(ISqlQueryVisitor visitor)
		{
			visitor.Visit(this);
			if (left != null)
			{
				left.Accept(visitor);
			}
			if (right != null)
			{
				right.Accept(visitor);
			}
		}

		public override object Clone()
		{
			SqlSelectUnionStatement copy = new SqlSelectUnionStatement(null, GetDialectProcessor());
			copy.Copy(this);
			return copy;
		}

		protected override void Copy(SqlStatement obj)
		{
			base.Copy(obj);
			SqlSelectUnionStatement other = (SqlSelectUnionStatement)obj;
			left = CloneOf(other.left);
			right = CloneOf(other.right);
			unionType = other.unionType;
			table = left == null ? null : left.GetTable();
			parameterList = SqlTreeWalker.CollectParameters(this);
		}
	}
}
