/*
 * Immutable description of one column within an index: catalog, schema, table, index and column
 * names, unique and primary flags, a type code, sort order, ordinal, and a list of extra
 * name/value strings. The public constructor turns a PropertyMap into that list via
 * InfoUtilities.CreateExtraInfo. The private one stores a list as given, which lets CreateFrom and
 * Clone carry an existing list across.
 */
namespace EvdeFen.Sql
{
  public sealed partial class IndexInfo : IExtraInfo
  {
    private readonly App.Messaging.ItemList<string> _extraInfo;
    /// <summary>
    /// Values expected in _Type; the constructors store any int without checking it against these.
    /// </summary>
    public const int INDEX_TYPE_STATISTIC = 0;
    public const int INDEX_TYPE_CLUSTERED = 1;
    public const int INDEX_TYPE_HASHED = 2;
    public const int INDEX_TYPE_OTHER = 3;
    public readonly string _catalogName;
    public readonly string _schemaName;
    public readonly string _tableName;
    public readonly string _indexName;
    public readonly string _columnName;
    public readonly string _sortOrder;
    public readonly bool _isUnique;
    public readonly bool _isPrimary;
    public readonly int _Type;
    public readonly int _ordinal;

    public IndexInfo(string catalogName, string schemaName, string tableName,
        string indexName, string columnName, bool isUnique, bool isPrimary,
        int type, string sortOrder, int ordinal,
        App.Messaging.PropertyMap extraInfo)
    {
      _catalogName = catalogName;
      _schemaName = schemaName;
      _tableName = tableName;
      _indexName = indexName;
      _columnName = columnName;
      _isUnique = isUnique;
      _isPrimary = isPrimary;
      _Type = type;
      _sortOrder = sortOrder;
      _ordinal = ordinal;

      // A null or empty map leaves _extraInfo null, so GetExtraInfo then returns null and
      // ListExtraInfoNames returns an empty array.
      _extraInfo = InfoUtilities.CreateExtraInfo(null, extraInfo);
    }

    private IndexInfo(string catalogName, string schemaName, string tableName,
        string indexName, string columnName, bool isUnique, bool isPrimary,
        int type, string sortOrder, int ordinal,
        App.Messaging.ItemList<string> extraInfo)
    {
      _catalogName = catalogName;
      _schemaName = schemaName;
      _tableName = tableName;
      _indexName = indexName;
      _columnName = columnName;
      _isUnique = isUnique;
      _isPrimary = isPrimary;
      _Type = type;
      _sortOrder = sortOrder;
      _ordinal = ordinal;
      _extraInfo = extraInfo;
    }

    /// <summary>
    /// Replaces every standard field but keeps the very same extra-info list object as baseInfo, so
    /// both instances share it.
    /// </summary>
    public static IndexInfo CreateFrom(IndexInfo baseInfo, string catalogName,
        string schemaName, string tableName, string indexName,
        string columnName, bool isUnique, bool isPrimary,
        int type, string sortOrder, int ordinal)
    {
      return new IndexInfo(catalogName, schemaName, tableName, indexName,
          columnName, isUnique, isPrimary, type, sortOrder, ordinal,
          baseInfo._extraInfo);
    }

    /// <summary>
    /// Keeps every standard field and merges the map into baseInfo's list: an existing key, matched
    /// without regard to case, gets the new value, and other keys are appended. A non-null list is
    /// that same object, so baseInfo sees the merge too.
    /// </summary>
    public static IndexInfo CreateFrom(IndexInfo baseInfo,
        App.Messaging.PropertyMap extraInfo)
    {
      return new IndexInfo(baseInfo._catalogName, baseInfo._schemaName,
          baseInfo._tableName, baseInfo._indexName, baseInfo._columnName,
          baseInfo._isUnique, baseInfo._isPrimary, baseInfo._Type,
          baseInfo._sortOrder, baseInfo._ordinal,
          InfoUtilities.CreateExtraInfo(baseInfo._extraInfo, extraInfo));
    }

    public string GetCatalogName()
    {
      return _catalogName;
    }

    public string GetSchemaName()
    {
      return _schemaName;
    }

    public string GetTableName()
    {
      return _tableName;
    }

    public string GetIndexName()
    {
      return _indexName;
    }

    public string GetColumnName()
    {
      return _columnName;
    }

    /// <summary>
    /// Through a variable typed IndexInfo this returns the stored type code; through an object
    /// reference, GetType still resolves to Object.GetType.
    /// </summary>
    public int GetType()
    {
      return _Type;
    }

    public string GetSortOrder()
    {
      return _sortOrder;
    }

    public bool GetIsUnique()
    {
      return _isUnique;
    }

    public bool GetIsprimary()
    {
      return _isPrimary;
    }

    public int GetOrdinal()
    {
      return _ordinal;
    }

    public string GetExtraInfo(string infoName)
    {
      return InfoUtilities.GetExtraInfo(_extraInfo, infoName);
    }

    public string[] ListExtraInfoNames()
    {
      return InfoUtilities.ListExtraInfoNames(_extraInfo);
    }

    /// <summary>
    /// A shallow copy: the extra-info list object is shared with the original.
    /// </summary>
    public IndexInfo Clone()
    {
      return new IndexInfo(_catalogName, _schemaName, _tableName,
          _indexName, _columnName,
          _isUnique, _isPrimary, _Type,
          _sortOrder, _ordinal,
          _extraInfo);
    }
  }
}
