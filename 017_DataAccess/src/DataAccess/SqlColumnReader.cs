/*
 * Wraps a SQL column as a reader that always reports having a next value yet returns null for both
 * the value and the name, so only GetColumnInfo carries information.
 */
using EvdeFen.Sql;
namespace DataAccess
{
	internal sealed class SqlColumnReader : IResultReader
	{
		private SlotRangeNode.ColumnHolder column;
		public SqlColumnReader(EvdeFen.Sql.SqlColumn sqlColumn)
		{
			this.column.Column = sqlColumn;
		}
		public bool HasNext()
		{
			bool result = true;
			return result;
		}
		public object ReadValue(EvdeFen.Sql.IResultSet resultSet, int row)
		{
			object result = null;
			return result;
		}
		public string ReadName(EvdeFen.Sql.IResultSet resultSet)
		{
			object result = null;
			return result as string;
		}
		public EvdeFen.Sql.ColumnInfo GetColumnInfo()
		{
			// Builds metadata with table number -1 whose column name and alias come from the
			// wrapped column; the remaining strings, sizes and flags are fixed and do not depend
			// on the column.
			return new MetaInfo(-1, ResponseParser.DecodeStringAlternate(0, 333513042, '\u0088'), ResponseParser.DecodeStringAlternate(4, 333513046, '('), ResponseParser.DecodeStringAlternate(2, 333513040, 'Û'), ResponseParser.DecodeStringAlternate(0, 333513042, '>'), column.Column.GetColumnName(), column.Column.GetAlias(), 16, 0, 2000, 0, 0, false, false, false, true, true, false, false, null, null, null);
		}
		static SqlColumnReader()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
		internal sealed class ColumnHolder
		{
			internal EvdeFen.Sql.SqlCollection<SqlTable> Tables;
			internal ColumnHolder()
			{
			}
		}
	}
}
