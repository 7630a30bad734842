/*
 * Immutable description of one stored-procedure parameter: position, id, owning catalog, schema
 * and procedure, name, parameter kind, data type code and name, size, precision, scale,
 * nullability, whether it is required, a description, and a list of extra name/value strings. The
 * constructor stores every argument as given, including the caller's list object, and does no
 * validation. CreateFrom derives a new instance from an existing one, either by replacing all
 * standard fields or by merging extra properties. Extra-info lookups go through InfoUtilities.
 */
namespace EvdeFen.Sql
{
  public sealed partial class SpParameterInfo : IExtraInfo
  {
    private readonly App.Messaging.ItemList<string> _extraInfo;
    /// <summary>
    /// Kinds expected in _paramType; the constructor accepts any int, so values outside 0 to 5 are
    /// kept unchanged.
    /// </summary>
    public const int PROC_PARAM_TYPE_UNKNOWN = 0;
    public const int PROC_PARAM_TYPE_IN = 1;
    public const int PROC_PARAM_TYPE_INOUT = 2;
    public const int PROC_PARAM_TYPE_RESULT = 3;
    public const int PROC_PARAM_TYPE_OUT = 4;
    public const int PROC_PARAM_TYPE_RETURN = 5;

    private readonly int _ordinal;
    private readonly string _id;
    private readonly string _catalogName;
    private readonly string _schemaName;
    private readonly string _procedureName;
    private readonly string _parameterName;
    private readonly int _paramType;
    private readonly int _dataType;
    private readonly int _columnSize;
    private readonly int _precision;
    private readonly int _scale;
    private readonly bool _isNullable;
    private readonly bool _isRequired;
    private readonly string _dataTypeName;
    private readonly string _description;

    /// <summary>
    /// Sixteen arguments in a fixed order; two ints or two bools swapped by a caller compile
    /// without error, so check argument order when adding fields.
    /// </summary>
    public SpParameterInfo(int ordinal, string id, string catalogName,
        string schemaName, string procedureName, string parameterName,
        int paramType, int dataType, int columnSize, int precision, int scale,
        bool isNullable, bool isRequired, string dataTypeName,
        string description, App.Messaging.ItemList<string> extraInfo)
    {
      _ordinal = ordinal;
      _id = id;
      _catalogName = catalogName;
      _schemaName = schemaName;
      _procedureName = procedureName;
      _parameterName = parameterName;
      _paramType = paramType;
      _dataType = dataType;
      _columnSize = columnSize;
      _precision = precision;
      _scale = scale;
      _isNullable = isNullable;
      _isRequired = isRequired;
      _dataTypeName = dataTypeName;
      _description = description;
      _extraInfo = extraInfo;
    }

    /// <summary>
    /// Takes everything but the extra info from its arguments; baseInfo contributes only its list
    /// object, which the result shares.
    /// </summary>
    public static SpParameterInfo CreateFrom(SpParameterInfo baseInfo,
      int ordinal, string id, string catalogName, string schemaName,
      string procedureName, string parameterName, int paramType, int dataType,
      int columnSize, int precision, int scale, bool isNullable,
      bool isRequired, string dataTypeName, string description)
    {
      return new SpParameterInfo(ordinal, id, catalogName, schemaName,
          procedureName, parameterName, paramType, dataType, columnSize,
          precision, scale, isNullable, isRequired, dataTypeName,
          description, baseInfo._extraInfo);
    }

    /// <summary>
    /// Copies all fields from baseInfo and merges the map into its list: an existing key, matched
    /// without regard to case, gets the new value, and a new key is appended. A non-null list is
    /// updated in place and stays shared with baseInfo.
    /// </summary>
    public static SpParameterInfo CreateFrom(SpParameterInfo baseInfo,
        App.Messaging.PropertyMap extraInfo)
    {
      return new SpParameterInfo(baseInfo._ordinal, baseInfo._id,
          baseInfo._catalogName, baseInfo._schemaName, baseInfo._procedureName,
          baseInfo._parameterName, baseInfo._paramType, baseInfo._dataType,
          baseInfo._columnSize, baseInfo._precision, baseInfo._scale,
          baseInfo._isNullable, baseInfo._isRequired, baseInfo._dataTypeName,
          baseInfo._description,
          InfoUtilities.CreateExtraInfo(baseInfo._extraInfo, extraInfo));
    }

    public int GetOrdinal()
    {
      return _ordinal;
    }

    public string GetId()
    {
      return _id;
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

    public string GetParameterName()
    {
      return _parameterName;
    }

    public int GetParamType()
    {
      return _paramType;
    }

    public int GetDataType()
    {
      return _dataType;
    }

    public int GetColumnSize()
    {
      return _columnSize;
    }

    public int GetPrecision()
    {
      return _precision;
    }

    public int GetScale()
    {
      return _scale;
    }

    public bool GetIsNullable()
    {
      return _isNullable;
    }

    public bool GetIsRequired()
    {
      return _isRequired;
    }

    public string GetDataTypeName()
    {
      return _dataTypeName;
    }

    public string GetDescription()
    {
      return _description;
    }

    /// <summary>
    /// Falls back to an "OTHER:"-prefixed entry when the plain name is absent.
    /// </summary>
    public string GetExtraInfo(string infoName)
    {
      return InfoUtilities.GetExtraInfo(_extraInfo, infoName);
    }

    /// <summary>
    /// Returns an empty array when there is no extra info.
    /// </summary>
    public string[] ListExtraInfoNames()
    {
      return InfoUtilities.ListExtraInfoNames(_extraInfo);
    }

    /// <summary>
    /// A shallow copy that shares the extra-info list.
    /// </summary>
    public SpParameterInfo Clone()
    {
      return new SpParameterInfo(_ordinal, _id, _catalogName, _schemaName,
          _procedureName, _parameterName, _paramType, _dataType,
          _columnSize, _precision, _scale, _isNullable, _isRequired,
          _dataTypeName, _description, _extraInfo);
    }
  }
}
