/*
 * Describes one column of a wrapped result set without holding any values. HasNext is always false
 * and ReadValue returns null, so WrappedResultSet takes the ReadName path, which asks the resolver
 * for the text tied to the column name. GetColumnInfo turns the column definition into metadata.
 */
using EvdeFen.Sql;
using MelmeTro.core;

#nullable disable
namespace DataAccess
{
  internal sealed class ColumnAdapter : IResultReader
  {
    private SqlColumnDefinition column;
    private string sourceName;
    private int index;
    private IColumnResolver resolver;

    static ColumnAdapter()
    {
      QueryNormalizer2.RegisterResourceResolver();
    }

    /// <summary>
    /// Parameter a becomes the column position that GetColumnInfo reports.
    /// </summary>
    public ColumnAdapter(int a, IColumnResolver b, SqlColumnDefinition c, string d)
    {
      this.index = a;
      this.resolver = b;
      this.column = c;
      this.sourceName = d;
    }

    public bool HasNext() => false;

    public object ReadValue(IResultSet result, int type) => (object) null;

    public string ReadName(IResultSet result)
    {
      return this.resolver.ResolveName(this.column.ColumnName);
    }

    public ColumnInfo GetColumnInfo()
    {
      int typeCode = MetadataUtil.GetTypeCode(this.column.GetDataTypeAsMIRORELType());
      // The three resolved size values go to MetaInfo by position, after the type code.
      int[] resolvedSize = MetadataUtilExt.GetResolvedSize(typeCode, this.column.ColumnSize, null);
      return new MetaInfo(this.index, ResponseParser.DecodeStringAlternate(0, 333513042, 'Ë'), ResponseParser.DecodeStringAlternate(0, 333513042, 'W'), ResponseParser.DecodeStringAlternate(0, 333513042, 'î'), ResponseParser.DecodeStringAlternate(4, 333513046, 'Ú'), this.column.ColumnName, this.column.ColumnName, typeCode, 0, resolvedSize[0], resolvedSize[1], resolvedSize[2], false, false, false, true, true, false, false, (string[]) null, (string[]) null, (string) null);
    }
  }
}
