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

		/// <summary>
		/// A field list's column definition, read from a column record of ItemExportTask.LoadColumns
		/// (under the attribute names it writes them with), laid out as ReadResultSetColumns lays out
		/// a result column: the table, the column name, the session's charset, the size times the
		/// charset's longest character in bytes, and the wire type of the column's data type.
		/// </summary>
		public static ColumnDefinition ReadItemRecord(MelmeTro.MIRORELItem item, int charsetId, int maxCharLength)
		{
			string table = item.GetAttr(MelmeTro.core.MIMEPart.DecodeString(null, 3, 'Q', 278969628));
			string column = item.GetAttr(ResponseParser.DecodeStringFromTable(8, 851965924, '\u00F7'));
			int dataType = MelmeTro.core.Utilities.GetValueAsInt(item.GetAttr(ReturnValueCommand.DecodeTableEntry(1079456145, 15, 4, 12L)), 0);
			int size = MelmeTro.core.Utilities.GetValueAsInt(item.GetAttr(StringResolver.DecodeString(10L, null, 994152178, 6)), 0);
			return new ColumnDefinition(null, table, table, column, column, charsetId, size * maxCharLength, MySqlValueConverter.GetMySqlTypeCode(dataType), 0, 0);
		}
	}
}
