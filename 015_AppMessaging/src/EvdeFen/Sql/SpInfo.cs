/*
 * Immutable description of a stored procedure: catalog, schema, name, type, hidden flag,
 * description, and a list of extra name/value strings read through InfoUtilities. Unlike the
 * schema and index classes, both public constructors take that list directly, so the caller's list
 * object is stored as is.
 */
namespace EvdeFen.Sql
{
  public sealed partial class SpInfo : IExtraInfo
  {
    private readonly App.Messaging.ItemList<string> _extraInfo;
    private readonly string _catalogName;
    private readonly string _schemaName;
    private readonly string _procedureName;
    private readonly string _procedureType;
    private readonly string _description;
    private readonly bool _isHidden;

    /// <summary>
    /// Defaults isHidden to false; the longer overload takes isHidden before description.
    /// </summary>
    public SpInfo(string catalogName, string schemaName,
        string procedureName, string procedureType, string description,
        App.Messaging.ItemList<string> extraInfo)
        : this(catalogName, schemaName, procedureName, procedureType,
        false, description, extraInfo)
    {
    }

    public SpInfo(string catalogName, string schemaName,
        string procedureName, string procedureType, bool isHidden,
        string description, App.Messaging.ItemList<string> extraInfo)
    {
      _catalogName = catalogName;
      _schemaName = schemaName;
      _procedureName = procedureName;
      _procedureType = procedureType;
      _isHidden = isHidden;
      _description = description;
      _extraInfo = extraInfo;
    }

    /// <summary>
    /// Replaces all standard fields and keeps baseInfo's extra-info list object, shared by both.
    /// </summary>
    public static SpInfo CreateFrom(SpInfo baseInfo, string catalogName,
        string schemaName, string procedureName, string procedureType,
        bool isHidden, string description)
    {
      return new SpInfo(catalogName, schemaName, procedureName,
          procedureType, isHidden, description,
          baseInfo._extraInfo);
    }

    /// <summary>
    /// Copies all standard fields and merges the map into baseInfo's list, matching keys without
    /// regard to case; a non-null list is the object changed and shared.
    /// </summary>
    public static SpInfo CreateFrom(SpInfo baseInfo, App.Messaging.PropertyMap extraInfo)
    {
      return new SpInfo(baseInfo._catalogName, baseInfo._schemaName,
          baseInfo._procedureName, baseInfo._procedureType, baseInfo._isHidden,
          baseInfo._description,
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

    public string GetProcedureName()
    {
      return _procedureName;
    }

    public string GetProcedureType()
    {
      return _procedureType;
    }

    public bool GetIsHidden()
    {
      return _isHidden;
    }

    public string GetDescription()
    {
      return _description;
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
    /// A shallow copy; the extra-info list is shared with the original.
    /// </summary>
    public SpInfo Clone()
    {
      return new SpInfo(_catalogName, _schemaName, _procedureName,
          _procedureType, _isHidden, _description, _extraInfo);
    }
  }
}
