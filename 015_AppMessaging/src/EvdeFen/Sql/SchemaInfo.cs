/*
 * Immutable catalog and schema names with a list of extra name/value strings handled by
 * InfoUtilities, built from a PropertyMap by the public constructor and passed through unchanged
 * by the private one.
 */
namespace EvdeFen.Sql
{
  public sealed partial class SchemaInfo : IExtraInfo
  {
    private readonly App.Messaging.ItemList<string> _extraInfo;
    public readonly string _catalogName;
    public readonly string _schemaName;

    public SchemaInfo(string catalogName, string schemaName,
        App.Messaging.PropertyMap extraInfo)
    {
      _catalogName = catalogName;
      _schemaName = schemaName;

      _extraInfo = InfoUtilities.CreateExtraInfo(null, extraInfo);
    }

    private SchemaInfo(string catalogName, string schemaName,
        App.Messaging.ItemList<string> extraInfo)
    {
      _catalogName = catalogName;
      _schemaName = schemaName;
      _extraInfo = extraInfo;
    }

    /// <summary>
    /// Renames the schema while sharing baseInfo's extra-info list object.
    /// </summary>
    public static SchemaInfo CreateFrom(SchemaInfo baseInfo,
        string catalogName, string schemaName)
    {
      return new SchemaInfo(catalogName, schemaName,
          baseInfo._extraInfo);
    }

    /// <summary>
    /// Merges the map into baseInfo's list; a non-null list is updated in place and shared by both
    /// instances.
    /// </summary>
    public static SchemaInfo CreateFrom(SchemaInfo baseInfo,
        App.Messaging.PropertyMap extraInfo)
    {
      return new SchemaInfo(baseInfo._catalogName, baseInfo._schemaName,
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

    public string GetExtraInfo(string infoName)
    {
      return InfoUtilities.GetExtraInfo(_extraInfo, infoName);
    }

    public string[] ListExtraInfoNames()
    {
      return InfoUtilities.ListExtraInfoNames(_extraInfo);
    }

    /// <summary>
    /// A shallow copy sharing the extra-info list.
    /// </summary>
    public SchemaInfo Clone()
    {
      return new SchemaInfo(_catalogName, _schemaName, _extraInfo);
    }
  }
}
