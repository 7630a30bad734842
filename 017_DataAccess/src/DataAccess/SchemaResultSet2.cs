/*
 * Builds a result set listing the schemas of every data source entry in the resolved connection,
 * with one row per schema. BuildResultSet creates one list, and AddSchemaRows appends to it for
 * each source before the list is wrapped with the provider's columns.
 */
namespace DataAccess
{
  using System;
  using EvdeFen.Sql;
  using MelmeTro;
  using MelmeTro.core;
  using MelmeTro.core.j2cs;

  internal sealed class SchemaResultSet2
    : global::DataAccess.ResultSetProvider
  {
    static SchemaResultSet2()
    {
      QueryNormalizer2.RegisterResourceResolver();
    }

    public SchemaResultSet2(
      global::DataAccess.DataSourceRegistry registry,
      global::EvdeFen.Sql.ColumnInfo[] columns)
      : base(registry, columns)
    {
    }

    public override global::EvdeFen.Sql.IResultSet BuildResultSet()
    {
      object resultSet;
      JavaArrayList<MIRORELItem> rows = new JavaArrayList<MIRORELItem>();
      // Every entry appends to the same list, so rows from later sources follow those of earlier
      // ones.
      foreach (DataSourceEntry entry in ResolveConnection().Entries)
      {
        AddSchemaRows(entry.DataSource, rows);
      }

      resultSet = new DaemonSysResultSet(Columns, rows, CoreTypeConverter.Default);
      return (global::EvdeFen.Sql.IResultSet)resultSet;
    }

    private void AddSchemaRows(DaemonDataSource dataSource, JavaArrayList<MIRORELItem> rows)
    {
      Array schemaArray = dataSource.GetSchemas(null);
      SchemaInfo[] schemas = schemaArray as SchemaInfo[];
      // The position restarts at 1 for each data source, so two sources with two schemas each give
      // 1, 2, 1, 2.
      int position = 1;
      for (int index = 0; index < schemas.Length; index++)
      {
        SchemaInfo schema = schemas[index];
        MIRORELItem item = (MIRORELItem)MelmeTroUtil.GetEmptyItem();
        rows.Add(item);
        item.SetAttr(ResponseParser.DecodeStringFromTable(2, 851954560, 'å'), schema.GetSchemaName());
        // The position is written as text under two separate attribute keys, here and on the next
        // line.
        item.SetAttr(StringResolver.DecodeString(5L, null, 994086426, 8), SubExpressionWrapper.ToText<object>((object)position, 'ú', 185));
        item.SetAttr(MelmeTro.Formatters.toitalic.Ⴃ(991495799, 'ù', 8), SubExpressionWrapper.ToText<object>((object)position, 'Ζ', 981));
        position++;
      }
    }

    public override void CloseResources()
    {
    }
  }
}
