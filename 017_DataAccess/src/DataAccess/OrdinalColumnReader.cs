/*
 * Reads one column by its ordinal for a given row and reports that column's metadata tagged with a
 * table number fixed at construction; it always reports having a next value and never supplies a
 * name.
 */
using EvdeFen.Sql;
namespace DataAccess
{
	internal sealed class OrdinalColumnReader : IResultReader
	{
		private EvdeFen.Sql.ColumnInfo columnInfo;
		private NetworkUtilities.ParseState tableIndex;
		public OrdinalColumnReader(EvdeFen.Sql.ColumnInfo columnInfo, int table)
		{
			this.columnInfo = columnInfo;
			this.tableIndex.Value = table;
		}
		public bool HasNext()
		{
			return true;
		}
		public object ReadValue(EvdeFen.Sql.IResultSet resultSet, int row)
		{
			return resultSet.GetValue(columnInfo.GetOrdinal(), row);
		}
		public string ReadName(EvdeFen.Sql.IResultSet resultSet)
		{
			return null;
		}
		public EvdeFen.Sql.ColumnInfo GetColumnInfo()
		{
			return new EvdeFen.Sql.ColumnInfo(tableIndex.Value, columnInfo);
		}
		static OrdinalColumnReader()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
