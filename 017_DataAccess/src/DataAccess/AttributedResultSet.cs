/*
 * Builds a result set that describes columns, one item per column. First it loads a key-to-value
 * lookup from one source, then buffers selected fields from each command row and replaces one of
 * them through the lookup. Rows whose state matches neither of two accepted values are skipped.
 * For each remaining row it asks every data source in the connection's entries for that table's
 * columns. Each column becomes an item with a fixed set of attributes, and the items are wrapped
 * with this provider's Columns.
 */
using System;

namespace DataAccess
{
  internal sealed class AttributedResultSet : ResultSetProvider
  {
    /// <summary>
    /// Main row source; BuildResultSet reads its fields 0, 1, 3 and 5.
    /// </summary>
    private readonly SchemaResultSet thrCommand;
    /// <summary>
    /// Lookup source; field 1 is the key and field 0 is the value.
    /// </summary>
    private readonly SchemaResultSet2 thrCommandResult;

    public AttributedResultSet(
      DataSourceRegistry cmd,
      EvdeFen.Sql.ColumnInfo[] cols,
      SchemaResultSet thrCommand,
      SchemaResultSet2 thrCommandResult)
      : base(cmd, cols)
    {
      this.thrCommand = thrCommand;
      this.thrCommandResult = thrCommandResult;
    }

    public override EvdeFen.Sql.IResultSet BuildResultSet()
    {
      // Collects every item produced by AddColumnItems across all rows and data sources, in the
      // order they are made.
      MelmeTro.core.j2cs.JavaArrayList<MelmeTro.MIRORELItem> items =
        new MelmeTro.core.j2cs.JavaArrayList<MelmeTro.MIRORELItem>();
      EvdeFen.Sql.IResultSet lookupRows = this.thrCommandResult.BuildResultSet();
      MelmeTro.core.j2cs.JavaHashtable<string, string> javaHashtable =
        new MelmeTro.core.j2cs.JavaHashtable<string, string>();
      // Value and key are read in reverse field order: a lookup row ("X", "K") stores K mapped to
      // X.
      while (lookupRows.Next())
      {
        string value = (string) lookupRows.GetValue(0, 16);
        string key = (string) lookupRows.GetValue(1, 16);
        javaHashtable.Put(key, value);
      }

      // The lookup is fully read and closed before the command rows are opened, so only one of the
      // two result sets is open at a time.
      lookupRows.Close();
      EvdeFen.Sql.IResultSet commandRows = this.thrCommand.BuildResultSet();
      // Command rows are buffered as four strings and only processed after commandRows is closed.
      // The per-table column queries below therefore run with neither reader open.
      MelmeTro.core.j2cs.JavaArrayList<string[]> rows =
        new MelmeTro.core.j2cs.JavaArrayList<string[]>();
      while (commandRows.Next())
      {
        string firstValue = (string) commandRows.GetValue(0, 16);
        string lookupKey = (string) commandRows.GetValue(3, 16);
        string secondValue = (string) commandRows.GetValue(1, 16);
        string state = (string) commandRows.GetValue(5, 16);
        // Field 3 is not kept itself; it is only used to fetch the lookup value that later serves
        // as the schema.
        string mappedValue = javaHashtable.Get(lookupKey);
        rows.Add(new string[4] { firstValue, secondValue, mappedValue, state });
      }

      commandRows.Close();
      // Entries is typed as object and is cast to a list of DataSourceEntry for each accepted row.
      object entries = this.ResolveConnection().Entries;
      for (int index = 0; index < rows.Size(); index++)
      {
        string[] row = rows.Get(index);
        // The array was stored as {field 0, field 1, mapped, state}. A command row ("T", "S", _,
        // "K", _, st) with lookup K→"dbo" therefore gives table T, sourceName S and schema "dbo".
        string table = row[0];
        string schema = row[2];
        string sourceName = row[1];
        string state = row[3];
        // A row continues only if its state equals one of the two accepted values; any other
        // state, including one with no match, skips the row.
        if (!SmpSessionTable.KeysEqual<string, string>(
              MelmeTro.Formatters.toitalic.Ⴃ(991559551, '\u000C', 3), state, '˨', 'ʆ')
            && !SmpSessionTable.KeysEqual<string, string>(
              ResponseParser.DecodeStringAlternate(3, 333555060, '\u008D'), state, 'ƺ', 'ǔ'))
          continue;
        // Every data source is queried for the same table and schema, so a table found in two
        // sources adds its columns twice.
        foreach (DataSourceEntry entry in
                 (MelmeTro.core.j2cs.JavaArrayList<DataSourceEntry>) entries)
        {
          this.AddColumnItems(entry.DataSource, table, schema, sourceName, items);
        }
      }

      return new MelmeTro.core.DaemonSysResultSet(
               this.Columns, items, MelmeTro.core.CoreTypeConverter.Default) as EvdeFen.Sql.IResultSet;
    }

    /// <summary>
    /// Appends one item per column of schema.table in dataSource, labelling each item with
    /// sourceName.
    /// </summary>
    private void AddColumnItems(
      MelmeTro.core.DaemonDataSource dataSource,
      string table,
      string schema,
      string sourceName,
      MelmeTro.core.j2cs.JavaArrayList<MelmeTro.MIRORELItem> items)
    {
      // Starts empty, so if GetColumns throws, the table adds no items and the loop below does
      // nothing.
      EvdeFen.Sql.ColumnInfo[] columns = new EvdeFen.Sql.ColumnInfo[0];
      try
      {
        columns = dataSource.GetColumns(null, schema, table);
      }
      catch (Exception ex)
      {
        // The failure is logged with the command text only when a logger is set; otherwise it is
        // silently ignored.
        if (this.Logger != null)
          this.Logger.Log(0, this.CommandText, MelmeTro.core.Utilities.GetExceptionMessage(ex));
      }

      for (int index = 0; index < columns.Length; index++)
      {
        EvdeFen.Sql.ColumnInfo column = columns[index];
        MelmeTro.MIRORELItem item = (MelmeTro.MIRORELItem) MelmeTro.core.MelmeTroUtil.GetEmptyItem();
        // The item is added before its attributes are set. Later SetAttr calls act on the same
        // object already in the list.
        items.Add(item);
        item.SetAttr(ResponseParser.DecodeStringAlternate(7, 333555068, 'K'), sourceName);
        item.SetAttr(ResponseParser.DecodeStringFromTable(8, 851954570, '\u0090'), column.GetColumnName());
        // The ordinal is stored one-based: a column at ordinal 0 is written as "1".
        item.SetAttr(nsoftware.IPWorks.ECertMgr.Ⴍ(7, 5, 675242386),
                     SubExpressionWrapper.ToText<object>((object) (column.GetOrdinal() + 1), 'ŧ', 292));
        // The returned row is compared by reference against schema templates below; its slots 1,
        // 2, 5, 6, 7 and 8 feed attributes.
        object[] schemaRow = (object[]) (object) DaemonSchemaReader.SelectSchemaRow(column);
        item.SetAttr(ReturnValueCommand.DecodeTableEntry(1079323388, 4, 8, 4L),
                     SubExpressionWrapper.ToText<object>(schemaRow[1], '̗', 852));
        item.SetAttr(ReturnValueCommand.DecodeTableEntry(1079323361, 23, 4, 7L),
                     SubExpressionWrapper.ToText<object>(schemaRow[2], '\u008E', 205));
        // Data type 16 with any template other than ColumnTemplate02 stores twice the column size
        // instead of schema slot 5; size 50 gives "100".
        if (column.GetDataType() != 16 || schemaRow == DaemonSchemaReader.ColumnTemplate02)
          item.SetAttr(ReturnValueCommand.DecodeTableEntry(1079323411, 10, 7, 6L),
                       SubExpressionWrapper.ToText<object>(schemaRow[5], '̤', 871));
        else
          item.SetAttr(ReturnValueCommand.DecodeTableEntry(1079323409, 17, 5, 13L),
                       SubExpressionWrapper.ToText<object>((object) (column.GetColumnSize() * 2), 'ʚ', 729));
        // For ColumnTemplate26, sizes above 8000 (for example 8001) get an extra attribute of
        // "-1"; 8000 itself does not.
        if (schemaRow == DaemonSchemaReader.ColumnTemplate26 && column.GetColumnSize() > 8000)
          item.SetAttr(ReturnValueCommand.DecodeTableEntry(1079323415, 4, 3, 3L),
                       SubExpressionWrapper.ToText<object>((object) (-1), '\u0092', 209));
        item.SetAttr(MelmeTro.core.ConnectionOption.DecodeString(15, 1116027526, 6),
                     SubExpressionWrapper.ToText<object>(schemaRow[6], 'Ş', 285));
        item.SetAttr(StringResolver.DecodeString(9L, null, 994152172, 5),
                     SubExpressionWrapper.ToText<object>(schemaRow[7], 'Ō', 271));
        // Slot 8 is optional; when it is null this attribute is left unset.
        if (schemaRow[8] != null)
          item.SetAttr(ResponseParser.DecodeStringFromTable(5, 851929006, 'Ç'),
                       SubExpressionWrapper.ToText<object>(schemaRow[8], 'υ', 902));
        // Key and non-key columns get the same attribute name with different values.
        if (column.GetIsKey())
          item.SetAttr(MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'y', 278969655),
                       MelmeTro.core.ConnectionOption.DecodeString(10, 1116023735, 7));
        else
          item.SetAttr(MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'Ö', 278969654),
                       ResponseParser.DecodeStringFromTable(8, 851953113, '¬'));
        // From here on, attributes are constants written identically for every column, apart from
        // the key-only one below.
        item.SetAttr(StringResolver.DecodeString(2L, null, 994086490, 8),
                     MelmeTro.core.ConnectionOption.DecodeString(12, 1116023733, 5));
        item.SetAttr(MelmeTro.core.MIMEPart.Ⴃ(null, 3, '¼', 278939922),
                     MelmeTro.core.ConnectionOption.DecodeString(9, 1116023728, 0));
        item.SetAttr(ResponseParser.DecodeStringFromTable(3, 851964334, '\u009A'),
                     MelmeTro.core.ConnectionOption.DecodeString(6, 1116023731, 3));
        item.SetAttr(MelmeTro.core.ConnectionOption.DecodeString(0, 1116063447, 6),
                     MelmeTro.core.ConnectionOption.DecodeString(4, 1116023735, 7));
        item.SetAttr(ResponseParser.DecodeStringFromTable(8, 851928927, '\u009F'),
                     MelmeTro.core.ConnectionOption.DecodeString(5, 1116023730, 2));
        item.SetAttr(StringResolver.DecodeString(5L, null, 994086467, 0),
                     MelmeTro.core.ConnectionOption.DecodeString(15, 1116023731, 3));
        item.SetAttr(MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'µ', 278940009),
                     MelmeTro.core.ConnectionOption.DecodeString(4, 1116023729, 1));
        item.SetAttr(TDS.Core.TDS_Token.DecodeCachedString(typeof(AppException), 3, 1094137628),
                     MelmeTro.core.ConnectionOption.DecodeString(15, 1116023735, 7));
        item.SetAttr(MelmeTro.core.ConnectionOption.DecodeString(14, 1116063429, 6),
                     MelmeTro.core.ConnectionOption.DecodeString(11, 1116023736, 8));
        item.SetAttr(ResponseParser.DecodeStringFromTable(6, 851928929, '¢'),
                     MelmeTro.core.ConnectionOption.DecodeString(6, 1116023728, 0));
        item.SetAttr(StringResolver.DecodeString(2L, null, 994086514, 1),
                     MelmeTro.core.ConnectionOption.DecodeString(15, 1116023732, 4));
        item.SetAttr(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlLogicalOperator), 1, 1094137693),
                     MelmeTro.core.ConnectionOption.DecodeString(11, 1116023728, 0));
        item.SetAttr(ResponseParser.DecodeStringAlternate(8, 333554975, '\u00A0'),
                     MelmeTro.core.ConnectionOption.DecodeString(3, 1116023734, 6));
        item.SetAttr(MelmeTro.core.ConnectionOption.DecodeString(8, 1116063486, 1),
                     MelmeTro.core.ConnectionOption.DecodeString(9, 1116023733, 5));
        item.SetAttr(ResponseParser.DecodeStringFromTable(6, 851928951, '\u0091'),
                     MelmeTro.core.ConnectionOption.DecodeString(10, 1116023734, 6));
        item.SetAttr(StringResolver.DecodeString(12L, null, 994086554, 5),
                     MelmeTro.core.ConnectionOption.DecodeString(9, 1116023729, 1));
        item.SetAttr(MelmeTro.core.ConnectionOption.DecodeString(7, 1116063403, 6),
                     MelmeTro.core.ConnectionOption.DecodeString(12, 1116023734, 6));
        item.SetAttr(TDS.Core.TDS_Token.DecodeCachedString(typeof(PredictTrueNormalizer), 1, 1094137603),
                     MelmeTro.core.ConnectionOption.DecodeString(5, 1116023732, 4));
        // Only key columns receive this extra attribute.
        if (column.GetIsKey())
          item.SetAttr(StringResolver.DecodeString(13L, null, 994086530, 5),
                       ResponseParser.DecodeStringFromTable(1, 851953104, 'ë'));
        item.SetAttr(StringResolver.DecodeString(6L, null, 994086528, 7),
                     MelmeTro.core.ConnectionOption.DecodeString(13, 1116023735, 7));
      }
    }

    /// <summary>
    /// Nothing is held between calls; both source result sets are closed inside BuildResultSet.
    /// </summary>
    public override void CloseResources()
    {
    }

    /// <summary>
    /// Runs RegisterResourceResolver once, before the type is first used.
    /// </summary>
    static AttributedResultSet()
    {
      QueryNormalizer2.RegisterResourceResolver();
    }

    /// <summary>
    /// Casts both arguments to string and uses string.CompareTo; key1 and key2 do not affect the
    /// result. A null first argument throws, and a non-string argument throws InvalidCastException.
    /// </summary>
    internal static int CompareStrings<T0, T1>(T1 first, T0 second, short key1, char key2)
      where T0 : class
      where T1 : class
    {
      return ((string) (object) first).CompareTo((string) (object) second);
    }

    /// <summary>
    /// Holds six BigNumber4 fields and a hasNext flag; the constructor leaves them at their
    /// defaults.
    /// </summary>
    internal sealed class ResultSetState
    {
      internal BigNumber4 sourceRows;
      internal BigNumber4 tableName;
      internal BigNumber4 rowCount;
      internal BigNumber4 columnName;
      internal BigNumber4 columnType;
      internal BigNumber4 columnIndex;
      internal bool hasNext;

      internal ResultSetState()
      {
      }
    }
  }
}
