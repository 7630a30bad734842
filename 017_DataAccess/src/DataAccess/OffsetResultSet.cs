/*
 * Wraps another result set and counts a row budget down on each Next, stopping at zero.
 */
namespace DataAccess
{
  sealed class OffsetResultSet : EvdeFen.Sql.ResultSetBase
  {
    private int remainingRows;

    public OffsetResultSet(EvdeFen.Sql.IResultSet innerResultSet, int rowCount)
      : base(innerResultSet)
    {
      remainingRows = rowCount;
    }

    public override bool Next()
    {
      if (remainingRows > 0)
      {
        remainingRows--;
      }
      return base.Next();
    }

    public override object GetValue(int i)
    {
      object value = base.GetValue(i);
      // For example, with rowCount 2 the first row's values come back unchanged, and from the
      // second row on the counter is zero and string values go through the checks below.
      if (remainingRows != 0 || !(value is string))
        return value;

      var metadata = (EvdeFen.Sql.ColumnInfo[])GetMetadata();
      if (metadata == null || i >= metadata.Length)
        return value;

      var columnInfo = metadata[i];
      if (columnInfo.GetIsKey())
      {
        return value;
      }

      // Only a negative reported column size reaches ExtractSegment.
      if (columnInfo.GetColumnSize() >= int.Parse("0"))
      {
        return value;
      }

      return QueryFormatter.ExtractSegment<string>((string)value, 0, columnInfo.GetColumnSize(), 1003, 978);
    }
  }
}
