/*
 * Holds IndexInfo entries in an ItemCollectionBase and reads each entry's catalog, schema, table,
 * column, index name, type, sort order, uniqueness, primary flag and ordinal, either by position
 * or by key. Each accessor fetches the entry through the base class and forwards to the matching
 * IndexInfo getter. FindIndex builds a probe IndexInfo and scans the list with CompareItems.
 * CompareItems orders entries by catalog, then schema, then table, then column, so fields specific
 * to the index play no part in matching.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
internal class IndexInfoList : ItemCollectionBase<IndexInfo>
{
    public IndexInfoList(IndexInfo[] indexes)
        : base(indexes)
    {
    }
    public IndexInfoList(IndexInfo index)
        : base(index)
    {
    }
    /// <summary>
    /// Passes a zero-length array to the base so the list starts empty rather than from null.
    /// </summary>
    public IndexInfoList()
        : base(new IndexInfo[0])
    {
    }
    public IndexInfo GetItem(int index)
    {
        return base.GetItem(index);
    }
    public IndexInfo GetItemByName(string key)
    {
        return GetByKey(key);
    }
    public string GetCatalogName(int index)
    {
        return base.GetItem(index).GetCatalogName();
    }
    public string GetCatalogName(string key)
    {
        return GetByKey(key).GetCatalogName();
    }
    public string GetSchemaName(int index)
    {
        return base.GetItem(index).GetSchemaName();
    }
    public string GetSchemaName(string key)
    {
        return GetByKey(key).GetSchemaName();
    }
    public string Remove(int index)
    {
        return base.GetItem(index).GetTableName();
    }
    public string GetTableName(string key)
    {
        return GetByKey(key).GetTableName();
    }
    public string GetColumnName(int index)
    {
        return base.GetItem(index).GetColumnName();
    }
    public string GetColumnName(string key)
    {
        return GetByKey(key).GetColumnName();
    }
    public string GetIndexName(int index)
    {
        return base.GetItem(index).GetIndexName();
    }
    public string GetIndexName(string key)
    {
        return GetByKey(key).GetIndexName();
    }
    public int GetIndexType(int index)
    {
        return base.GetItem(index).GetType();
    }
    public int GetIndexType(string key)
    {
        return GetByKey(key).GetType();
    }
    public string GetSortOrder(int index)
    {
        return base.GetItem(index).GetSortOrder();
    }
    public string GetSortOrder(string key)
    {
        return GetByKey(key).GetSortOrder();
    }
    public bool IsUnique(int index)
    {
        return base.GetItem(index).GetIsUnique();
    }
    public bool IsUnique(string key)
    {
        return GetByKey(key).GetIsUnique();
    }
    public bool IsPrimary(int index)
    {
        return base.GetItem(index).GetIsprimary();
    }
    public bool IsPrimary(string key)
    {
        return GetByKey(key).GetIsprimary();
    }
    public int GetOrdinal(int index)
    {
        return base.GetItem(index).GetOrdinal();
    }
    public int GetOrdinal(string key)
    {
        return GetByKey(key).GetOrdinal();
    }
    public IndexInfo[] ToArray()
    {
        return _list.ToArray();
    }
    /// <summary>
    /// Returns the position of the first entry whose catalog, schema, table and column equal the
    /// given ones under CompareItems, or -1 when no entry does. CompareItems never reads the other
    /// values passed to the probe.
    /// </summary>
    public int FindIndex(string catalog, string schema, string table, string column)
    {
        int count = Count();
        IndexInfo probe = new IndexInfo(catalog, schema, table, null, column, false, false, -1, "A", -1, null);
        for (int index = 0; index < count; index++)
        {
            // An exception while fetching or comparing one entry is swallowed and the scan moves
            // on. A failing entry therefore counts as a non-match rather than ending the search.
            try
            {
                IndexInfo candidate = GetItem(index);
                // Example: the probe (cat, dbo, Orders, Id) against the entry (cat, dbo, Orders,
                // Name) ties on the first three keys and then differs on column. The comparison is
                // nonzero, so the scan continues.
                if (CompareItems(probe, candidate) == 0)
                {
                    return index;
                }
            }
            catch (Exception)
            {
            }
        }
        return -1;
    }

    /// <summary>
    /// Returns the first nonzero CompareKeys result among catalog, schema, table and column. When
    /// either entry is null it returns 0, so a null entry counts as equal to anything, including a
    /// FindIndex probe.
    /// </summary>
    public override int CompareItems(IndexInfo first, IndexInfo second)
    {
        if (first != null && second != null)
        {
            int comparison = CompareKeys(first.GetCatalogName(), second.GetCatalogName());
            if (comparison != 0)
            {
                return comparison;
            }
            comparison = CompareKeys(first.GetSchemaName(), second.GetSchemaName());
            if (comparison != 0)
            {
                return comparison;
            }
            comparison = CompareKeys(first.GetTableName(), second.GetTableName());
            if (comparison != 0)
            {
                return comparison;
            }
            return CompareKeys(first.GetColumnName(), second.GetColumnName());
        }
        return 0;
    }

    /// <summary>
    /// Maps a field name, matched without regard to case, to that field's value. Any other name
    /// falls back to the table name.
    /// </summary>
    protected internal override string GetValueByName(IndexInfo item, string name)
    {
        if (StringUtil.EqualsIgnoreCase("CatalogName", name))
        {
            return item.GetCatalogName();
        }
        if (StringUtil.EqualsIgnoreCase("SchemaName", name))
        {
            return item.GetSchemaName();
        }
        if (StringUtil.EqualsIgnoreCase("TableName", name))
        {
            return item.GetTableName();
        }
        if (StringUtil.EqualsIgnoreCase("ColumnName", name))
        {
            return item.GetColumnName();
        }
        return item.GetTableName();
    }

    /// <summary>
    /// Returns null for every entry, so no entry supplies a key of its own through this method.
    /// </summary>
    protected internal override string GetKey(IndexInfo item)
    {
        return null;
    }
}
}
