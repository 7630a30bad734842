/*
 * Builds a result set with one row per column of the tables in the registered data sources.
 * BuildResultSet first narrows the data sources by TableName and the tables by ColumnName. It then
 * asks each data source for its tables and their columns, and hands each column to
 * BuildColumnItem, which turns it into one row of attributes. A failure to list tables or columns
 * is logged and that step contributes no rows, so one failing source or table does not stop the
 * rest.
 */
using System;
using System.Data.SqlClient;

namespace DataAccess {
/// <summary>
/// Lists the columns of the tables of each data source, one row per column.
/// </summary>
///
internal sealed class TableColumnsQuery : QueryResultBuilder {

  /// <summary>
  /// Passes the statement, the data source registry and the column metadata straight to the base
  /// builder; it keeps no state of its own.
  /// </summary>
  public TableColumnsQuery(EvdeFen.Sql.SqlQueryStatement _cqs, DataSourceRegistry _cre, EvdeFen.Sql.MetaInfo[] _mdi)
    : base(_cqs, _cre, _mdi) {
  }

  /// <summary>
  /// Runs once for the type, before its first use, so the resolver is registered before any
  /// instance builds a result.
  /// </summary>
  static TableColumnsQuery() {
    QueryNormalizer2.RegisterResourceResolver();
  }

  public override EvdeFen.Sql.IResultSet BuildResultSet() {
    MelmeTro.core.j2cs.JavaArrayList<MelmeTro.MIRORELItem> rows = new MelmeTro.core.j2cs.JavaArrayList<MelmeTro.MIRORELItem>();

    // With no TableName filter, every registered data source is scanned.
    var comj = Schema.Entries;

    // A TableName narrows the scan to the one entry FindByName returns, and an unknown name leaves
    // the list empty, so the result has no rows.
    if (TableName != null) {
      comj = new MelmeTro.core.j2cs.JavaArrayList<DataSourceEntry>();
      DataSourceEntry found = Schema.FindByName(TableName);
      if (found != null)
        comj.Add(found);
    }

    MelmeTro.core.j2cs.JavaArrayList<String> tables = new MelmeTro.core.j2cs.JavaArrayList<String>();

    foreach (DataSourceEntry com in comj) {
      // When ColumnName is null or its measured length is not positive, every table the source
      // reports is listed; otherwise ColumnName is used as the only table name.
      if (ColumnName == null || execmodel.ExistsExecutor.GetLength<String>(ColumnName, 'ș', 'ȭ') <= 0) {
        EvdeFen.Sql.TableInfo[] infos = new EvdeFen.Sql.TableInfo[0];
        // If GetTables throws, the exception is logged and the empty array stays, so this source
        // adds no tables.
        try {
          infos = com.DataSource.GetTables(null, null);
        } catch (Exception e) {
          if (Logger != null)
            Logger.Log(MelmeTro.core.LogLevel.ERROR, LogCategory, MelmeTro.core.Utilities.GetExceptionMessage(e as Exception));
        }

        foreach (EvdeFen.Sql.TableInfo info in infos) {
          tables.Add(info.GetTableName());
        }
      }
      else
        tables.Add(ColumnName);

      foreach (String table in tables) {
        EvdeFen.Sql.ColumnInfo[] columns = new EvdeFen.Sql.ColumnInfo[0];
        try {
          // A failing GetColumns is logged and leaves the empty array, so only this table is
          // skipped.
          columns = com.DataSource.GetColumns(null, null, table);
        } catch (Exception e) {
          if (Logger != null)
            Logger.Log(MelmeTro.core.LogLevel.ERROR, LogCategory, MelmeTro.core.Utilities.GetExceptionMessage(e as Exception));
        }

        // Position restarts at 1 for each table; a table with three columns gives positions 1, 2
        // and 3.
        int position = 1;
        foreach (EvdeFen.Sql.ColumnInfo column in columns) {
          rows.Add(BuildColumnItem(com, column, position++));
        }
      }

      // Clearing the list keeps one data source's table names from being queried again against the
      // next source.
      tables.Clear();
    }

    return new MelmeTro.core.DaemonSysResultSet(this.ColumnInfos, rows, TypeConverter);
  }

  /// <summary>
  /// Fills a fresh empty item with attributes for one column: source name, table, column, position,
  /// nullability, type name, size, optional bounds, display string and key flag, plus fixed values.
  /// </summary>
  private MelmeTro.MIRORELItem BuildColumnItem(DataSourceEntry source, EvdeFen.Sql.ColumnInfo column, int position) {
    MelmeTro.MIRORELItem item = MelmeTro.core.MelmeTroUtil.GetEmptyItem();
    item.SetAttr(DaemonDataSourceFactory.ResolveName('B', 5, 1485128407, typeof(execmodel.DecoratingRowset)), nsoftware.IPWorks.ECertMgr.DecodeString(2, 3, 675267958));
    item.SetAttr(ResponseParser.DecodeStringFromTable(4, 851964032, 'Ý'), source.Name);
    item.SetAttr(MelmeTro.core.MIMEPart.DecodeString(null, 1, '\u00A0', 278969638), column.GetTableName());
    item.SetAttr(MelmeTro.core.MIMEPart.DecodeString(null, 2, 'å', 278968992), column.GetColumnName());
    item.SetAttr(StringResolver.DecodeString(6L, null, 994151620, 7), SubExpressionWrapper.ToText<object>(position, 'Ș', 603));

    // Nullability chooses between two fixed values under two different attribute names.
    if (column.GetIsNullable())
      item.SetAttr(MelmeTro.core.MIMEPart.DecodeString(null, 0, 'ð', 278970041), MelmeTro.core.ConnectionOption.DecodeString(9, 1116027515, 8));
    else
      item.SetAttr(MelmeTro.core.MIMEPart.DecodeString(null, 2, '¥', 278970043), MelmeTro.core.MIMEPart.DecodeString(null, 3, 'ù', 278973608));

    int dataType = column.GetDataType();
    // ExtractStringWithBounds returns the type name and fills both slots; a slot left at -1 means
    // that bound is absent, and its attribute is then not set.
    int[] bounds = new int[2];
    String typeName = MySqlValueConverter.ExtractStringWithBounds(dataType, bounds);
    item.SetAttr(DaemonDataSourceFactory.ResolveName('ñ', 0, 1485128677, typeof(Community.CsharpSqlite.Sqlite3.Bitvec)), typeName);

    int size = column.GetColumnSize();
    // The column size is written under two attribute names, each with its own formatting
    // arguments.
    item.SetAttr(StringResolver.DecodeString(4L, null, 994098527, 5), SubExpressionWrapper.ToText<object>(size, '\u0001', 66));
    item.SetAttr(MelmeTro.core.MIMEPart.DecodeString(null, 4, 'ê', 278938250), SubExpressionWrapper.ToText<object>(size, '|', 63));

    if (bounds[0] != -1)
      item.SetAttr(DaemonDataSourceFactory.ResolveName('3', 3, 1485163276, typeof(EvdeFen.Sql.IFormula)), SubExpressionWrapper.ToText<object>(bounds[0], 'I', 10));

    if (bounds[1] != -1)
      item.SetAttr(ResponseParser.DecodeStringFromTable(3, 851933646, 'á'), SubExpressionWrapper.ToText<object>(bounds[1], 'ĳ', 368));

    item.SetAttr(MelmeTro.core.ConnectionOption.DecodeString(12, 1116059013, 4), MelmeTro.core.ConnectionOption.DecodeString(position, 1116041442, 5));
    item.SetAttr(MelmeTro.Formatters.toitalic.DecodeString(991494850, '\u0097', 8), MelmeTro.core.MIMEPart.DecodeString(null, 0, '¢', 278945272));
    item.SetAttr(MelmeTro.core.MIMEPart.DecodeString(null, 4, 'A', 278969854), MySqlValueConverter.BuildDisplayString(dataType, size, false));

    // The key flag chooses both the attribute name and its value.
    if (column.GetIsKey())
      item.SetAttr(TDS.Core.TDS_Token.DecodeCachedString(typeof(TextRecord), 4, 1094136513), TDS.Core.TDS_Token.DecodeCachedString(typeof(ReturnValueCommand), 2, 1094136191));
    else
      item.SetAttr(TDS.Core.TDS_Token.DecodeCachedString(typeof(ArchiveReader), 8, 1094136525), ResponseParser.DecodeStringAlternate(3, 333513041, 'Ã'));

    item.SetAttr(DaemonDataSourceFactory.ResolveName('4', 7, 1485164298, typeof(execmodel.CriteriaExecutor.CriteriaTarget)), ResponseParser.DecodeStringAlternate(2, 333513040, 'l'));
    item.SetAttr(ReturnValueCommand.DecodeTableEntry(1079432654, 18, 3, 4L), ResponseParser.DecodeStringAlternate(3, 333513041, '?'));
    item.SetAttr(nsoftware.IPWorks.ECertMgr.DecodeString(position, 1, 675245084), ResponseParser.DecodeStringAlternate(7, 333513045, '_'));

    return item;
  }

}
}
