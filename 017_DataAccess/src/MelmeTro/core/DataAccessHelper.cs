using EvdeFen.Sql;

namespace MelmeTro.core
{
	/// <summary>
	/// Table helpers of 017's cache and copy steps (015's TableHelper holds their twins).
	/// </summary>
	internal static class DataAccessHelper
	{
		/// <summary>
		/// The column of a CREATE TABLE for a column's metadata, as 015's TableSynchronizer builds
		/// it: named by its alias, or its name when it has none, with the SQL type of its data type,
		/// its size and scale as text, its nullability and whether it is a key.
		/// </summary>
		public static SqlColumnDefinition CreateColumnDefinition(ColumnInfo column)
		{
			SqlColumnDefinition definition = new SqlColumnDefinition();
			definition.ColumnName = column.GetColumnAlias() ?? column.GetColumnName();
			definition.DataType = SqlUtilities.GetSqlType(column.GetDataType());
			definition.ColumnSize = column.GetColumnSize() + "";
			definition.Scale = column.GetScale() + "";
			definition.IsNullable = column.GetIsNullable();
			definition.IsKey = column.GetIsKey();
			return definition;
		}
	}
}
