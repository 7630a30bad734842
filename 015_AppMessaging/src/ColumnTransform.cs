/*
 * Rewrites the names of result columns when a query's metadata is produced, and leaves row values
 * untouched because OnEnd does nothing. OnStart first trims each name through ColumnNameNormalizer
 * when an offset or reverse is set. It then applies a CharacterFilter built from the pattern and
 * publishes new metadata with the result as the column alias.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	sealed class ColumnTransform : ITransformListener
	{
      private int offset;
      private bool reverse;
      private string pattern;

      public ColumnTransform()
      {
        this.offset = 0;
        this.reverse = false;
        this.pattern = null;
      }

      public void SetOffset(int i)
      {
        this.offset = i;
      }

      public void SetReverse(bool b)
      {
        this.reverse = b;
      }

      public void SetPattern(string s)
      {
        this.pattern = s;
      }

      public void OnStart(TransformEventArgs args)
      {
        bool flag1 = (this.offset > 0) || (this.reverse);
        bool flag2 = !StringUtil.IsNullOrEmpty(this.pattern);
        // With no offset, no reverse and no pattern, the original metadata is passed on unchanged.
        if (flag1 || flag2)
        {
          int i = args.Columns.Length;
          args.TransformedColumns = new ColumnInfo[i];
          CharacterFilter localFilter = null;
          KeyValueMap<string, string> localCollection = null;
          SqlTable localSqlTable = null;
          for (int j = 0; j < i; j++)
          {
            ColumnInfo localColumnInfo = args.Columns[j];
            // The alias is the starting name when present, so an earlier rename is what gets
            // trimmed and filtered.
            string str = localColumnInfo.GetColumnAlias() == null ? localColumnInfo.GetColumnName() : localColumnInfo.GetColumnAlias();
            if (flag1)
            {
              if (localCollection == null) {
                localCollection = new KeyValueMap<string, string>();
              }
              if (localSqlTable == null) {
                localSqlTable = new SqlTable("");
              }
              str = ColumnNameNormalizer.TrimColumnName(localCollection, localSqlTable, str, this.offset, this.reverse);
              // The same map and table are passed to every column's trim and gain one entry per
              // processed column, keyed by the table's full name plus the quoted trimmed name.
              localCollection.Put(localSqlTable.GetFullName() + "[" + StringUtil.Quote(str) + "]", str);
            }
            if (flag2)
            {
              if (localFilter == null) {
                localFilter = new CharacterFilter(this.pattern);
              }
              str = localFilter.Filter(str);
            }
            args.TransformedColumns[j] = MetaInfo.CreateFrom(localColumnInfo.GetOrdinal(), localColumnInfo.GetTableName(), localColumnInfo.GetTableAlias(), localColumnInfo.GetColumnName(), str, localColumnInfo);
          }
        }
        else
        {
          args.TransformedColumns = args.Columns;
        }
      }

      public void OnEnd(TransformEventArgs args) {}
    }
}
