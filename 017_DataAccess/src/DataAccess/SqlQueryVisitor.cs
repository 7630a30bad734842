/*
 * Walks a parsed query to collect four values: an outer table in a given schema that joins a
 * nested query, that nested query, and the evaluated right-hand values of two criteria chosen by
 * their resolved left column names. The Visit overloads record these in fields and the getters
 * hand them back. IsEmpty returns true only once all four are set. State is kept across visits, so
 * a later matching table or criteria overwrites an earlier one.
 */
namespace DataAccess
{
	internal sealed class SqlQueryVisitor : EvdeFen.Sql.ISqlQueryVisitor
	{
		private EvdeFen.Sql.SqlValue conditionValue = default, value = default;
		private EvdeFen.Sql.SqlTable table;
		private EvdeFen.Sql.SqlQueryStatement query;
		public void Visit(EvdeFen.Sql.SqlTable a)
		{
			// Schemas are compared case-insensitively with decoded names. Tables in any other
			// schema, tables without a join, and tables joined to a table that is not a nested
			// query are ignored.
			if (!MelmeTro.core.Utilities.EqualIgnoreCase(TDS.Core.TDS_Token.DecodeCachedString(typeof(ItemQueue), 8, 1094169697), a.GetSchema()))
			{
				return;
			}
			if (!a.HasJoin())
			{
				return;
			}
			EvdeFen.Sql.SqlTable joinTable = ((EvdeFen.Sql.SqlJoin)a.GetJoin()).GetTable() as EvdeFen.Sql.SqlTable;
			if (!joinTable.IsNestedQueryTable())
			{
				return;
			}
			object nestedQuery = ((EvdeFen.Sql.SqlTable)joinTable).GetQuery();
			EvdeFen.Sql.SqlTable innerTable = (EvdeFen.Sql.SqlTable)(nestedQuery as EvdeFen.Sql.SqlQueryStatement).GetTable();
			// The outer table and nested query are recorded when the nested query's table lies
			// outside the second schema or is a source table.
			if (!MelmeTro.core.Utilities.EqualIgnoreCase(TDS.Core.TDS_Token.DecodeCachedString(typeof(ConnectionProfile), 0, 1094169705), innerTable.GetSchema()) || innerTable.IsSourceTable())
			{
				table = a;
				query = nestedQuery as EvdeFen.Sql.SqlQueryStatement;
			}
		}
		
		public void Visit(EvdeFen.Sql.SqlStatement a)
		{
			
		}
		
		public void Visit(EvdeFen.Sql.SqlColumn a)
		{
			
		}
		
		public void Visit(EvdeFen.Sql.SqlConditionNode a)
		{
			if (!(a is EvdeFen.Sql.SqlCriteria))
			{
				return;
			}
			EvdeFen.Sql.SqlCriteria criteria = (EvdeFen.Sql.SqlCriteria)a;
			if (MelmeTro.core.Utilities.EqualIgnoreCase(MelmeTro.core.MIMEPart.Ⴃ(null, 5, '\u009A', 278969634), criteria.GetResolvedLeftName()))
			{
				// Only evaluatable right sides are stored, so a match with a non-evaluatable right
				// side keeps any earlier value.
				if (criteria.GetRight().IsEvaluatable())
				{
					value = criteria.GetRight().Evaluate();
				}
			}
			else if (MelmeTro.core.Utilities.EqualIgnoreCase(ResponseParser.DecodeStringFromTable(1, 851964037, '\u008A'), criteria.GetResolvedLeftName()))
			{
				if (criteria.GetRight().IsEvaluatable())
				{
					this.conditionValue = criteria.GetRight().Evaluate();
				}
			}
		}
		
		public bool IsEmpty()
		{
			// Despite the name, this is true only when every collected field is non-null.
			return table != null && query != null && value != null && this.conditionValue != null;
		}
		
		public EvdeFen.Sql.SqlValue GetValue()
		{
			return value;
		}
		
		public EvdeFen.Sql.SqlValue GetConditionValue()
		{
			return this.conditionValue;
		}
		
		public EvdeFen.Sql.SqlTable GetTable2()
		{
			return table;
		}
		static SqlQueryVisitor()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
