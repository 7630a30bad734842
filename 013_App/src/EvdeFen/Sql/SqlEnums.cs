/*
 * Enumerations for the SQL model: join kinds, normalization steps, operation ranks, and value,
 * token and window-frame kinds. No member has an explicit value, so each member's underlying int
 * is its zero-based position. Inserting or reordering members shifts every later value wherever
 * these enums are cast or stored as numbers. OperationRank and ResultInfo are the key and status
 * types used by IQueryEvaluationResult.
 */
namespace EvdeFen.Sql
{
	public enum JoinType {
		LEFT,
		RIGHT,
		FULL,
		INNER,
		CROSS,
		NATURAL,
		COMMA,
		LEFT_SEMI,
		LEFT_ANTI,
		/// <summary>
		/// NONE comes last, so its value is 9, not 0; a default-initialised JoinType reads as LEFT.
		/// </summary>
		NONE,
	}

	public enum NormalizationOptions {
		ImplicitCommaJoin,
		ImplicitNaturalJoin,
		ImplicitCrossJoin,
		ImplicitInnerJoin,
		TableExprWithQuery,
		CriteriaWithSubQuery,
		CriteriaWithNot,
		Criteria,
		ResolveTableAlias,
		FixUniqueAlias,
		CriteriaInJoin,
		OperationExpression,
		AppendNestedQueryTableName,
		RightJoin,
		MinimizeCriteria,
		ConstantColumn,
		FormulaAlias,
		NestedJoin,
		Distinct,
		Count_Distinct,
		PredictTrue,
		EquiInnerJoin,
		SemiAntiJoin,
		FunctionSubstitute,
		RemoveDistinctIfColumnUnique,
		StrExprOrderBy,
		WrapSubExpr,
		ConcatFlatten,
		SemiAntiJoinEXISTS,
		SemiAntiJoinIN,
		UniqueAlias,
	}

	public enum OperationRank {
		None,
		Where,
		Join,
		Grouping,
		Having,
		OrderBy,
		Limit,
		Offset,
		SubSelect,
		Union,
		SelectListItem,
		Full,
	}

	public enum ResultInfo {
		Complete,
		None,
		Partial,
	}

	public enum SortOrder {
		Asc,
		Desc,
	}

	public enum SqlAlterOptions {
		ADD_COLUMN,
		ALTER_COLUMN,
		DROP_COLUMN,
		RENAME_COLUMN,
		RENAME_TABLE,
		ADD_FOREIGN_KEY,
		DROP_CONSTRAINT,
	}

	public enum SqlIntervalFieldTypes {
		YEAR,
		MONTH,
		DAY,
		HOUR,
		MINUTE,
		SECOND,
	}

	public enum SqlLogicalOperator {
		/// <summary>
		/// Unknown is 0, so a default-initialised SqlLogicalOperator field reads as Unknown rather
		/// than And.
		/// </summary>
		Unknown,
		And,
		Or,
	}

	public enum SqlMergeOpType {
		MERGE_UPDATE,
		MERGE_INSERT,
		MERGE_DELETE,
	}

	public enum SqlOperationType {
		CONCAT,
		PLUS,
		MINUS,
		MULTIPLY,
		DIVIDE,
		MODULUS,
	}

	public enum SqlValueType {
		/// <summary>
		/// UNKNOWN is 0, the value a SqlValueType holds when left uninitialised.
		/// </summary>
		UNKNOWN,
		NULL,
		STRING,
		BOOLEAN,
		NUMBER,
		DATETIME,
		BINARY,
		TABLE_COLUMN,
	}

	public enum TablePartType {
		NestedJoin,
		NestedQuery,
		SimpleTable,
		JoinPart,
	}

	public enum TokenKind {
		Identifier,
		Keyword,
		Parameter,
		Str,
		UnquotedStr,
		Number,
		Bool,
		Operator,
		Comment,
		Open,
		Close,
		Dot,
		Null,
		ESCInitiator,
		ESCTerminator,
		Reference,
	}

	public enum UnionType {
		UNION,
		UNION_ALL,
		EXCEPT,
		INTERSECT,
	}

	public enum WinFrameOptionType {
		UNBOUNDED_PRECEDING,
		UNBOUNDED_FOLLOWING,
		CURRENT_ROW,
		PRECEDING,
		FOLLOWING,
	}

	public enum WinFrameType {
		ROWS,
		RANGE,
	}
}
