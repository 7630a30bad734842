using EvdeFen.Sql;

using MelmeTro.core;

namespace DataAccess
{
	internal sealed class TableStatement : SqlStatement
	{
		#region constructors

		public TableStatement(SqlTokenizer tokenizer, Dialect dialect) : base(dialect)
		{
			// Steps past the current token before reading the possibly period-qualified table
			// name.
			tokenizer.NextToken();
			string[] parts = ParserCore.ParsePeriodTableName(tokenizer);
			// Expects the parsed name to have at least three parts, indexed 0 to 2.
			table = new SqlTable(parts[0], parts[1], parts[2]);
			tableName = table.GetName();
		}
		#endregion

		#region methods
		/// <summary>
		/// Copies the state of the <param name="b"></param> instance into this instance.
		/// </summary>
		/// <param name="b">The source object for the copy.</param>
		protected override void Copy(SqlStatement b)
		{
			// Table and tableName are not copied here, so a clone keeps only what base.Copy
			// carries over.
			base.Copy(b as SqlStatement);
		}
		public override void Accept(ISqlQueryVisitor visitor)
		{
			visitor.Visit(table);
		}
		public override object Clone()
		{
			SqlStatement clone = new TableStatement();
			(clone as TableStatement).Copy(this);
			return clone as TableStatement;
		}
		private TableStatement() : base(null)
		{
		}
		#endregion
	}
}
