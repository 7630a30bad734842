namespace EvdeFen.Sql
{
	public interface ISqlCloneable {
		object Clone();
	}

	/// <summary>
	/// Elements are walked through ISqlQueryVisitor. Adding a Visit overload there forces every
	/// visitor implementation to add it as well.
	/// </summary>
	public interface ISqlElement {
		void Accept(ISqlQueryVisitor visitor);
	}

	public interface ISqlElementComparable<T> where T : ISqlElement {
		int CompareTo(T o);
	}

	public interface ISqlExprEvaluator {
		SqlValue Evaluate(SqlExpression expr);
	}

	public interface ISqlQueryVisitor {
		void Visit(SqlTable table);
		void Visit(SqlStatement stmt);
		void Visit(SqlColumn column);
		void Visit(SqlConditionNode criteria);
	}

	public interface ITableMatch {
		SqlTable Create(SqlTable t, TablePartType type);
		bool Accept(SqlTable t, TablePartType type);
		bool Unwind(SqlTable t, TablePartType type);
	}
}
