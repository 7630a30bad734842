using EvdeFen.Sql;

namespace DataAccess
{
	/// <summary>
	/// The MySQL gateway's column sets (the twin of ColumnCatalog, the TDS one).
	/// </summary>
	internal sealed partial class ColumnCatalog2
	{
		/// <summary>
		/// The column definitions of a result set, as the query, execute and metadata replies send
		/// them: laid out as the prepare's columns (PreparedStatementStore), each column with its
		/// table, its name, the connection's charset, its size, its wire type (MySqlValueConverter's
		/// code for its data type) and its scale as the decimals.
		/// </summary>
		public static ColumnDefinition[] ReadResultSetColumns(IResultSet resultSet, int charsetId)
		{
			ColumnInfo[] metadata = resultSet.GetMetadata();
			ColumnDefinition[] columns = new ColumnDefinition[metadata.Length];
			for (int index = 0; index < metadata.Length; index++)
			{
				ColumnInfo column = metadata[index];
				columns[index] = new ColumnDefinition(column.GetSchemaName(), column.GetTableName(), column.GetTableName(), column.GetColumnName(), column.GetColumnName(),
					charsetId, column.GetColumnSize(), MySqlValueConverter.GetMySqlTypeCode(column.GetDataType()), 0, column.GetScale());
			}
			return columns;
		}
	}
}
