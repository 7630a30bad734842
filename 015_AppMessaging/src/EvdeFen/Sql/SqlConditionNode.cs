namespace EvdeFen.Sql
{
	/// <summary>
	/// Base of the boolean parts of a statement: criteria, AND/OR, NOT, EXISTS and IN (SELECT).
	/// Accept visits the node and then its child conditions.
	/// </summary>
	public abstract partial class SqlConditionNode : SqlExpression, ISqlElement
	{
		public virtual void Accept(ISqlQueryVisitor visitor)
		{
			visitor.Visit(this);
		}

		public override bool IsEvaluatable()
		{
			return false;
		}

		public override SqlValue Evaluate()
		{
			return SqlValue.GetNullValueInstance();
		}

		protected override void Copy(SqlExpression obj)
		{
		}

		protected static SqlValue Bool(bool value)
		{
			return new SqlValue(SqlValueType.BOOLEAN, value ? "TRUE" : "FALSE");
		}

		public override string ToString()
		{
			return SqlBuilder.CreateBuilder().BuildExpr(this);
		}
	}
}
