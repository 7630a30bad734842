namespace EvdeFen.Sql
{
	/// <summary>
	/// MERGE INTO target USING source ON condition WHEN MATCHED THEN UPDATE SET ... | DELETE
	/// WHEN NOT MATCHED THEN INSERT (columns) VALUES (...).
	/// </summary>
	public partial class SqlMergeStatement : SqlStatement
	{
		private SqlTable source;
		private SqlConditionNode condition;
		private SqlMergeOpSpec matched;
		private SqlMergeOpSpec notMatched;

		public SqlMergeStatement(Dialect dialectProcessor) : base(dialectProcessor)
		{
		}

		public SqlMergeStatement(SqlTokenizer tokenizer, Dialect dialectProcessor) : base(dialectProcessor)
		{
			ExpressionParser.ParseMerge(this, tokenizer);
		}

		public SqlTable GetSourceTable()
		{
			return source;
		}

		public void SetSourceTable(SqlTable source)
		{
			this.source = source;
		}

		public SqlConditionNode GetCondition()
		{
			return condition;
		}

		public void SetCondition(SqlConditionNode condition)
		{
			this.condition = condition;
		}

		public override SqlConditionNode GetCriteria()
		{
			return condition;
		}

		public override void SetCriteria(SqlConditionNode criteria)
		{
			condition = criteria;
		}

		/// <summary>
		/// The WHEN MATCHED action: an update or a delete spec.
		/// </summary>
		public SqlMergeOpSpec GetMatchedSpec()
		{
			return matched;
		}

		public void SetMatchedSpec(SqlMergeOpSpec spec)
		{
			matched = spec;
		}

		/// <summary>
		/// The WHEN NOT MATCHED action: an insert spec.
		/// </summary>
		public SqlMergeOpSpec GetNotMatchedSpec()
		{
			return notMatched;
		}

		public void SetNotMatchedSpec(SqlMergeOpSpec spec)
		{
			notMatched = spec;
		}

		public override void Accept(ISqlQueryVisitor visitor)
		{
			visitor.Visit(this);
			if (table != null)
			{
				table.Accept(visitor);
			}
			if (source != null)
			{
				source.Accept(visitor);
			}
			if (condition != null)
			{
				condition.Accept(visitor);
			}
		}

		public override object Clone()
		{
			SqlMergeStatement copy = new SqlMergeStatement(GetDialectProcessor());
			copy.Copy(this);
			copy.source = CloneOf(source);
			copy.condition = CloneOf(condition);
			copy.matched = matched;
			copy.notMatched = notMatched;
			return copy;
		}
	}
}
