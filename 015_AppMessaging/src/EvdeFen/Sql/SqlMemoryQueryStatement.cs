/*
 * Holds a table name and a raw query text, either passed in directly or read from tokens. The
 * tokenizer constructor skips the first token, reads an identifier as the table and takes the next
 * token's text as the query. ParseLocalClauses then parses the remaining clauses into this object.
 * Clone copies these values into a fresh instance.
 */
using App.Messaging;

namespace EvdeFen.Sql
{
    public class SqlMemoryQueryStatement : SqlStatement
    {
		private string Query;

		public SqlMemoryQueryStatement(string table, string text, Dialect dialectProcessor)
			: base(dialectProcessor)
		{
			tableName = table;
			this.table = new SqlTable(tableName);
			Query = text;
		}

		public SqlMemoryQueryStatement(SqlTokenizer tokenizer, Dialect dialectProcessor)
			: base(dialectProcessor)
		{
			tokenizer.NextToken();
			tableName = tokenizer.NextIdentifier().Value;
			table = new SqlTable(tableName);
			Query = tokenizer.NextToken().Value;
			ExpressionParser.ParseLocalClauses(this, tokenizer);
		}

		private SqlMemoryQueryStatement(Dialect dialectProcessor) : base(dialectProcessor)
		{
		}

		public string GetQuery()
		{
			return Query;
		}

		public override object Clone()
		{
			SqlMemoryQueryStatement sqlMemoryQueryStatement = new SqlMemoryQueryStatement((Dialect)null);
			sqlMemoryQueryStatement.Copy((SqlStatement)this);
			return (object)sqlMemoryQueryStatement;
		}

		protected override void Copy(SqlStatement obj)
		{
			base.Copy(obj);
			// Query is a string, so sharing the reference between the clone and the source is
			// enough.
			Query = ((SqlMemoryQueryStatement)obj).Query;
		}

		public override void Accept(ISqlQueryVisitor visitor)
		{
			// Only the statement itself is visited; the table is not passed to the visitor.
			visitor.Visit(this);
		}

		internal static void Ⴐ<T0>(T0 list, int key1, int key2) where T0 : System.Collections.ArrayList
		{
			list.Sort();
		}

		internal static void Sort<T0>(T0 list, int key1, int key2) where T0 : System.Collections.ArrayList
		{
			// ArrayList.Sort uses each element's IComparable, so it throws
			// InvalidOperationException on elements that cannot be compared.
			list.Sort();
		}
    }
}
