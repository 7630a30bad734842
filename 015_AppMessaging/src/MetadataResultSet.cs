/*
 * Wraps another result set and passes navigation, values and row counts straight through,
 * adjusting only the column metadata. GetMetadata builds the adjusted array on first call and
 * caches it. It first applies key flags from an override collection matched by column name, then
 * widens oversized non-key columns of type code 16 to int.MaxValue. Metadata changes in the inner
 * set after that first call are not picked up.
 */
using System;
using System.Linq;
using EvdeFen.Sql;
namespace App.Messaging
{
	sealed class MetadataResultSet : IResultSet
	{
      /// <summary>
      /// Optional; when null, the inner metadata is used as is before the size step.
      /// </summary>
      private ColumnInfoCollection columnOverrides;
      private ColumnInfo[] metadata;
      private IResultSet inner;
      /// <summary>
      /// A value of zero or less turns the size step off.
      /// </summary>
      private int truncateBinaryLength;

      public MetadataResultSet(IResultSet rs, ColumnInfoCollection featureProvider, int truncateBinaryLength) 
      {
        this.inner = rs;
        this.columnOverrides = featureProvider;
        this.metadata = null;
        this.truncateBinaryLength = truncateBinaryLength;
      }

      public bool Previous()
      {
        return this.inner.Previous();
      }

      public bool Next()
      {
        return this.inner.Next();
      }

      public bool Absolute(int position)
      {
        return this.inner.Absolute(position);
      }

      public void Close()
      {
        this.inner.Close();
      }

      public ColumnInfo[] GetMetadata()
      {
        if (this.metadata == null)
        {
          if (this.columnOverrides != null)
          {
            ItemList<ColumnInfo> localArrayList1 = new ItemList<ColumnInfo>();
            foreach (ColumnInfo localColumnInfo in inner.GetMetadata())
            {
              ColumnInfo localMetaInfo = null;
              if (this.columnOverrides.ContainsKey(localColumnInfo.GetColumnName())) {
                localMetaInfo = this.columnOverrides.GetByKey(localColumnInfo.GetColumnName());
              }
              // Only the key flag is taken from the override. A column is copied only when that
              // flag differs, so an override with the same flag leaves the original object in
              // place.
              if ((localMetaInfo != null) && (localColumnInfo.GetIsKey() != localMetaInfo.GetIsKey())) {
                localArrayList1.Add(new MetaInfo(localColumnInfo.GetOrdinal(), localColumnInfo.GetCatalogName(), localColumnInfo.GetSchemaName(), localColumnInfo.GetTableName(), localColumnInfo.GetTableAlias(), localColumnInfo.GetColumnName(), localColumnInfo.GetColumnAlias(), localColumnInfo.GetDataType(), localColumnInfo.GetBinaryDataType(), localColumnInfo.GetColumnSize(), localColumnInfo.GetPrecision(), localColumnInfo.GetScale(), localColumnInfo.GetIsDbGenerated(), localColumnInfo.GetIsOwnedByDB(), localColumnInfo.GetIsHidden(), localColumnInfo.GetIsNullable(), localColumnInfo.GetIsReadonly(), localMetaInfo.GetIsKey(), localColumnInfo.GetIsAutoIncrement(), localColumnInfo.GetDescription(), localColumnInfo.GetReference(), InfoUtilities.CloneExtraInfo(localColumnInfo)));
              } else {
                localArrayList1.Add(localColumnInfo);
              }
            }
            this.metadata = localArrayList1.ToArray();
          }
          else
          {
            this.metadata = inner.GetMetadata();
          }
          if (this.truncateBinaryLength > 0)
          {
            ItemList<ColumnInfo> localArrayList2 = new ItemList<ColumnInfo>();
            foreach (ColumnInfo localColumnInfo in metadata)
            {
              // With a limit of 1000, a non-key code-16 column of size 5000 is copied with size
              // int.MaxValue, while columns of size up to 1000 and key columns keep their original
              // entries.
              if ((localColumnInfo.GetDataType() == 16) && (!localColumnInfo.GetIsKey()) && (localColumnInfo.GetColumnSize() > this.truncateBinaryLength)) {
                localArrayList2.Add(new MetaInfo(localColumnInfo.GetOrdinal(), localColumnInfo.GetCatalogName(), localColumnInfo.GetSchemaName(), localColumnInfo.GetTableName(), localColumnInfo.GetTableAlias(), localColumnInfo.GetColumnName(), localColumnInfo.GetColumnAlias(), localColumnInfo.GetDataType(), localColumnInfo.GetBinaryDataType(), int.MaxValue, localColumnInfo.GetPrecision(), localColumnInfo.GetScale(), localColumnInfo.GetIsDbGenerated(), localColumnInfo.GetIsOwnedByDB(), localColumnInfo.GetIsHidden(), localColumnInfo.GetIsNullable(), localColumnInfo.GetIsReadonly(), localColumnInfo.GetIsKey(), localColumnInfo.GetIsAutoIncrement(), localColumnInfo.GetDescription(), localColumnInfo.GetReference(), InfoUtilities.CloneExtraInfo(localColumnInfo)));
              } else {
                localArrayList2.Add(localColumnInfo);
              }
            }
            this.metadata = localArrayList2.ToArray();
          }
        }
        return this.metadata;
      }

      public Object GetValue(int colIndex)
      {
        // Values are not changed, so callers get the inner data whatever sizes the metadata
        // reports.
        return this.inner.GetValue(colIndex);
      }

      public Object GetValue(int colIndex, int pbColType)
      {
        return this.inner.GetValue(colIndex, pbColType);
      }

      public int GetColumnCount()
      {
        return this.inner.GetColumnCount();
      }

      public int GetRowsAffected()
      {
        return this.inner.GetRowsAffected();
      }

      public void AddNextPageWatcher(INextPageWatcher watcher)
      {
        this.inner.AddNextPageWatcher(watcher);
      }
    }
}
