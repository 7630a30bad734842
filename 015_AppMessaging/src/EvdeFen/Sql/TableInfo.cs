/*
 * Immutable description of a table: catalog, schema, name, type, a properties string, a remark, a
 * hidden flag, and a list of extra name/value strings stored as the caller passes it. CreateFrom
 * and Clone carry the extra-info list over by reference, and equality is defined by the three
 * names only.
 */
namespace EvdeFen.Sql
{
  public sealed partial class TableInfo : IExtraInfo
  {
    private readonly App.Messaging.ItemList<string> _extraInfo;
    private readonly string _catalogName;
    private readonly string _schemaName;
    private readonly string _tableName;
    private readonly string _tableType;
    private readonly string _properties;
    private readonly string _remark;
    private readonly bool _isHidden;

    public TableInfo(string catalogName, string schemaName,
        string tableName, string tableType, string properties,
        string remark, bool isHidden, App.Messaging.ItemList<string> extraInfo)
    {
      _catalogName = catalogName;
      _schemaName = schemaName;
      _tableName = tableName;
      _tableType = tableType;
      _properties = properties;
      _remark = remark;
      _isHidden = isHidden;
      _extraInfo = extraInfo;
    }

    /// <summary>
    /// Replaces all standard fields but keeps baseInfo's extra-info list object, shared by both.
    /// </summary>
    public static TableInfo CreateFrom(TableInfo baseInfo, string catalogName,
        string schemaName, string tableName, string tableType,
        string properties, string remark, bool isHidden)
    {
      return new TableInfo(catalogName, schemaName, tableName,
          tableType, properties, remark, isHidden,
          baseInfo._extraInfo);
    }

    /// <summary>
    /// Merges the map into baseInfo's list; a non-null list is updated in place and shared by both
    /// instances.
    /// </summary>
    public static TableInfo CreateFrom(TableInfo baseInfo,
        App.Messaging.PropertyMap extraInfo)
    {
      return new TableInfo(baseInfo._catalogName, baseInfo._schemaName,
          baseInfo._tableName, baseInfo._tableType, baseInfo._properties,
          baseInfo._remark, baseInfo._isHidden,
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

    public string GetTableType()
    {
      return _tableType;
    }

    public string GetProperties()
    {
      return _properties;
    }

    public string GetRemark()
    {
      return _remark;
    }

    public bool GetIsHidden()
    {
      return _isHidden;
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
    /// A shallow copy; the extra-info list is shared.
    /// </summary>
    public TableInfo Clone()
    {
      return new TableInfo(_catalogName, _schemaName, _tableName,
                           _tableType, _properties, _remark, _isHidden,
                           _extraInfo);
    }

    /// <summary>
    /// Only catalog, schema and table name take part, each compared through EqualIgnoreCase. Type,
    /// properties, remark, hidden flag and extra info are ignored, so two objects that differ there
    /// but have matching names are equal.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj is TableInfo)
      {
        TableInfo info = (TableInfo)obj;

        return EqualIgnoreCase(GetCatalogName(), info.GetCatalogName()) &&
            EqualIgnoreCase(GetSchemaName(), info.GetSchemaName()) &&
            EqualIgnoreCase(GetTableName(), info.GetTableName());
      }
      return false;
    }

    private bool EqualIgnoreCase(string str1, string str2)
    {
      // Two nulls are equal, and a null first name never equals a non-null second name. When the
      // first name is non-null, StringHelper.EqualsIgnoreCase decides, including for a null second
      // name.
      return str1 == null ? str2 == null :
          App.Messaging.StringHelper.EqualsIgnoreCase(str1, str2);
    }
  }
}
