/*
 * Describes one column as a set of readonly fields: ordinal, catalog, schema, table, column name,
 * data type codes, size, precision, scale, a flag byte, description, reference and an extra-info
 * list. Every public constructor, the CreateFrom factories and Clone reach the protected
 * constructor, either directly or through other constructors; only that constructor stores values.
 * It also fills in a base64 binary format when a column of data type 1 arrives with format 0. The
 * seven boolean properties are packed into one byte, and the GetIs* methods test it with the
 * FLAG_* masks. Extra info is read and built through InfoUtilities, and new instances are made
 * from existing ones rather than changing them.
 */
using App.Messaging;

namespace EvdeFen.Sql
{
  public partial class ColumnInfo : IExtraInfo
  {
    /// <summary>
    /// A sub-type flag for DATA_TYPE_VARCHAR that represents a UUID.
    /// </summary>
    private const int SUB_TYPE_UUID = 0x00010000;
    /// <summary>
    /// Value representing that the column data type was not determined during metadata query processing.
    /// </summary>
    public const int DATA_TYPE_NOT_SPECIFIED = -99;
    /// <summary>
    /// Column data type is BINARY.
    /// </summary>
    public const int DATA_TYPE_BINARY = (byte)1;
    /// <summary>
    /// Column data type is VARBINARY.
    /// </summary>
    public const int DATA_TYPE_VARBINARY = (byte)1;
    /// <summary>
    /// Column data type is LONGVARBINARY.
    /// </summary>
    public const int DATA_TYPE_LONGVARBINARY = (byte)1;
    /// <summary>
    /// Column data type is BLOB.
    /// </summary>
    public const int DATA_TYPE_BLOB = (byte)1;
    /// <summary>
    /// Column data type is BOOELAN
    /// </summary>
    public const int DATA_TYPE_BOOLEAN = (byte)3;
    /// <summary>
    /// Column data type is DATE
    /// </summary>
    public const int DATA_TYPE_DATE = (byte)5;
    /// <summary>
    /// Column data type is TIMESTAMP
    /// </summary>
    public const int DATA_TYPE_TIMESTAMP = (byte)6;
    /// <summary>
    /// Column data type is DECIMAL
    /// </summary>
    public const int DATA_TYPE_DECIMAL = (byte)7;
    /// <summary>
    /// Column data type is DOUBLE
    /// </summary>
    public const int DATA_TYPE_DOUBLE = (byte)8;
    /// <summary>
    /// Column data type is TINYINT
    /// </summary>
    public const int DATA_TYPE_TINYINT = (byte)2;
    /// <summary>
    /// Column data type is SMALLINT
    /// </summary>
    public const int DATA_TYPE_SMALLINT = (byte)10;
    /// <summary>
    /// Column data type is INTEGER
    /// </summary>
    public const int DATA_TYPE_INTEGER = (byte)11;
    /// <summary>
    /// Column data type is BIGINT
    /// </summary>
    public const int DATA_TYPE_BIGINT = (byte)12;
    /// <summary>
    /// Column data type is FLOAT
    /// </summary>
    public const int DATA_TYPE_FLOAT = (byte)15;
    /// <summary>
    /// Column data type is VARCHAR
    /// </summary>
    public const int DATA_TYPE_VARCHAR = (byte)16;
    /// <summary>
    /// Column data type is TIME
    /// </summary>
    public const int DATA_TYPE_TIME = (byte)17;
    /// <summary>
    /// Column data type is OBJECT
    /// </summary>
    public const int DATA_TYPE_OBJECT = 13;

    /// <summary>
    /// UUID has its own code, 9. The private name lookup at the end of the class has no case for
    /// it, so it maps to an empty string there.
    /// </summary>
    public const int DATA_TYPE_UUID = 9;

    /// <summary>
    /// Codes from 1000 up sit above every DATA_TYPE_* value in this class, whose highest is 17. The
    /// private name lookup returns an empty string for them.
    /// </summary>
    public const int NET_CUSTOM_TYPE_BASE = 1000;
    public const int NET_DATA_TYPE_SYSTEM_TYPE = 1001;
    public const int NET_DATA_TYPE_BIG_DECIMAL = 1002;

    //bit positional.
    //1 being hidden
    //2 being nullable
    //4 Readonly
    //8 PrimaryKey
    //16 auto identity
    public const byte FLAG_ISHIDDEN = 1;
    public const byte FLAG_ISNULLABLE = 2;
    public const byte FLAG_ISREADONLY = 4;
    public const byte FLAG_ISKEY = 8;
    public const byte FLAG_ISAUTOINCREMENT = 16;
    /// <summary>
    /// Bits 32 and 64 extend the list in the comment above. With all seven flags set the byte is
    /// 127, so the top bit is never used by these masks.
    /// </summary>
    public const byte FLAG_ISDBGENERATED = 32;
    public const byte FLAG_ISOWNEDBYDB = 64;

    /// <summary>
    /// Format 0 means no format was given. The protected constructor replaces it with
    /// BINARY_DATA_FORMAT_BASE64 (1) for columns of data type 1 and keeps it for every other type.
    /// </summary>
    public const int BINARY_DATA_FORMAT_UNKNOW = 0;
    public const int BINARY_DATA_FORMAT_BASE64 = 1;
    public const int BINARY_DATA_FORMAT_RAW = 2;
    public const int BINARY_DATA_FORMAT_STREAM = 3;

    /// <summary>
    /// sdv_table
    /// </summary>
    protected readonly int _ordinal;
    protected readonly string _catalogName;
    protected readonly string _schemaName;

    protected readonly string _tableName;

    //sdv_column
    protected readonly string _columnName;

    //sdv_datatype
    protected readonly int _dataType;
    /// <summary>
    /// Holds the binaryDataType argument, except where the protected constructor substitutes base64
    /// for an unknown format.
    /// </summary>
    protected readonly int _binaryDataType;
    protected readonly int _columnSize;
    protected readonly int _precision;
    protected readonly int _scale;

    //flags from sdv_column
    protected readonly byte _flags;

    protected readonly string _description;
    protected readonly string _reference;
    /// <summary>
    /// May be null. GetDataTypeName checks for that before reading SystemDataType, while
    /// GetExtraInfo and ListExtraInfoNames pass it to InfoUtilities as it is.
    /// </summary>
    protected readonly ItemList<string> _extraInfo;

    /// <summary>
    /// Builds a column from a name alone: ordinal -1, empty catalog, schema and table, VARCHAR of
    /// size 2000, and precision and scale 0. Nullable and read-only are set, every other flag is
    /// clear, and there is no description, reference or extra info. The alias is passed along but
    /// the protected constructor does not store it.
    /// </summary>
    public ColumnInfo(string columnName, string columnAlias)
      : this(
          -1,
          "",
          "",
          "",
          "",
          columnName,
          columnAlias,
          DATA_TYPE_VARCHAR,
          2000,
          0,
          0,
          false,
          false,
          false,
          true,
          true,
          false,
          false,
          null,
          null,
          null)
    { }

    /// <summary>
    /// Same defaults as the name-and-alias constructor, but with the caller's data type and size
    /// and a null alias.
    /// </summary>
    public ColumnInfo(string columnName, int dataType, int columnSize)
      : this(
          -1,
          "",
          "",
          "",
          "",
          columnName,
          null,
          dataType,
          columnSize,
          0,
          0,
          false,
          false,
          false,
          true,
          true,
          false,
          false,
          null,
          null,
          null)
    { }

    /// <summary>
    /// Same defaults again, with the caller's alias, data type and size.
    /// </summary>
    public ColumnInfo(string columnName, string columnAlias, int dataType, int columnSize)
      : this(
          -1,
          "",
          "",
          "",
          "",
          columnName,
          columnAlias,
          dataType,
          columnSize,
          0,
          0,
          false,
          false,
          false,
          true,
          true,
          false,
          false,
          null,
          null,
          null)
    { }

    /// <summary>
    /// Adds an ordinal and a table name to the defaults. Catalog and schema stay empty strings, and
    /// the table alias, like the column alias, is not kept.
    /// </summary>
    public ColumnInfo(
        int ordinal,
        string tableName,
        string tableAlias,
        string columnName,
        string columnAlias,
        int dataType,
        int columnSize)
      : this(
          ordinal,
          "",
          "",
          tableName,
          tableAlias,
          columnName,
          columnAlias,
          dataType,
          columnSize,
          0,
          0,
          false,
          false,
          false,
          true,
          true,
          false,
          false,
          null,
          null,
          null)
    { }

    /// <summary>
    /// Same as the previous constructor with the ordinal fixed at -1.
    /// </summary>
    public ColumnInfo(
        string tableName,
        string tableAlias,
        string columnName,
        string columnAlias,
        int dataType,
        int columnSize)
      : this(
          -1,
          "",
          "",
          tableName,
          tableAlias,
          columnName,
          columnAlias,
          dataType,
          columnSize,
          0,
          0,
          false,
          false,
          false,
          true,
          true,
          false,
          false,
          null,
          null,
          null)
    { }

    //table stuff
    //ordinal
    public ColumnInfo(
            int ordinal,
            ColumnInfo info)
        : this(
            ordinal,
            info._catalogName,
            info._schemaName,
            info._tableName,
            null,
            info._columnName,
            null,
            info._dataType,
            info._binaryDataType,
            info._columnSize,
            info._precision,
            info._scale,
            info._flags,
            info._description,
            info._reference,
            info._extraInfo)
    { }

    //alias
    public ColumnInfo(
        int ordinal,
        string tableName,
        string tableAlias,
        ColumnInfo info)
      : this(
          ordinal,
          info._catalogName,
          info._schemaName,
          tableName,
          tableAlias,
          info._columnName,
          null,
          info._dataType,
          info._binaryDataType,
          info._columnSize,
          info._precision,
          info._scale,
          info._flags,
          info._description,
          info._reference,
          info._extraInfo)
    { }

    //column alias
    public ColumnInfo(
        int ordinal,
        string tableName,
        string tableAlias,
        string columnName,
        string columnAlias,
        ColumnInfo info)
      : this(
          ordinal,
          info._catalogName,
          info._schemaName,
          tableName,
          tableAlias,
          columnName,
          columnAlias,
          info._dataType,
          info._binaryDataType,
          info._columnSize,
          info._precision,
          info._scale,
          info._flags,
          info._description,
          info._reference,
          info._extraInfo)
    { }

    //database table column
    public ColumnInfo(
        int ordinal,
        string catalogName,
        string schemaName,
        string tableAlias,
        string columnName,
        int dataType,
        int columnSize,
        int precision,
        int scale,
        bool isDbGenerated,
        bool isOwnedByDB,
        bool isHidden,
        bool isNullable,
        bool isReadonly,
        bool isKey,
        bool isAutoIncrement,
        string description,
        string reference,
        PropertyMap extraInfo)
        : this(
            ordinal,
            catalogName,
            schemaName,
            tableAlias,
            tableAlias,
            columnName,
            columnName,
            dataType,
            columnSize,
            precision,
            scale,
            isDbGenerated,
            isOwnedByDB,
            isHidden,
            isNullable,
            isReadonly,
            isKey,
            isAutoIncrement,
            description,
            reference,
            extraInfo)
    { }

    /// <summary>
    /// Copies every stored value of info and drops both aliases. The extra info comes from
    /// CreateExtraInfo with null as its first argument, so info's own extra info is not carried
    /// over; CreateFrom(baseInfo, extraInfo) passes it instead.
    /// </summary>
    public ColumnInfo(ColumnInfo info, PropertyMap extraInfo)
        : this(
            info._ordinal,
            info._catalogName,
            info._schemaName,
            info._tableName,
            null,
            info._columnName,
            null,
            info._dataType,
            info._binaryDataType,
            info._columnSize,
            info._precision,
            info._scale,
            info._flags,
            info._description,
            info._reference,
            InfoUtilities.CreateExtraInfo(null, extraInfo))
    { }

    /// <summary>
    /// Passes 0 (BINARY_DATA_FORMAT_UNKNOW) as the binary format, so a column of data type 1 made
    /// through here ends up with base64.
    /// </summary>
    public ColumnInfo(
        int ordinal,
        string catalogName,
        string schemaName,
        string tableName,
        string tableAlias,
        string columnName,
        string columnAlias,
        int dataType,
        int columnSize,
        int precision,
        int scale,
        bool isDbGenerated,
        bool isOwnedByDB,
        bool isHidden,
        bool isNullable,
        bool isReadonly,
        bool isKey,
        bool isAutoIncrement,
        string description,
        string reference,
        PropertyMap extraInfo)
      : this(
          ordinal,
          catalogName,
          schemaName,
          tableName,
          tableAlias,
          columnName,
          columnAlias,
          dataType,
          0,
          columnSize,
          precision,
          scale,
          isDbGenerated,
          isOwnedByDB,
          isHidden,
          isNullable,
          isReadonly,
          isKey,
          isAutoIncrement,
          description,
          reference,
          extraInfo)
    { }

    /// <summary>
    /// Packs the seven booleans into the flag byte with InfoUtilities.BuildColumnFlags and turns
    /// the PropertyMap into the stored list with CreateExtraInfo(null, ...). Because the GetIs*
    /// methods read that byte with the FLAG_* masks, the argument order here must match
    /// BuildColumnFlags.
    /// </summary>
    public ColumnInfo(
        int ordinal,
        string catalogName,
        string schemaName,
        string tableName,
        string tableAlias,
        string columnName,
        string columnAlias,
        int dataType,
        int binaryDataType,
        int columnSize,
        int precision,
        int scale,
        bool isDbGenerated,
        bool isOwnedByDB,
        bool isHidden,
        bool isNullable,
        bool isReadonly,
        bool isKey,
        bool isAutoIncrement,
        string description,
        string reference,
        PropertyMap extraInfo)
      : this(
          ordinal,
          catalogName,
          schemaName,
          tableName,
          tableAlias,
          columnName,
          columnAlias,
          dataType,
          binaryDataType,
          columnSize,
          precision,
          scale,
          InfoUtilities.BuildColumnFlags(
                                isDbGenerated,
                                isOwnedByDB,
                                isHidden,
                                isNullable,
                                isReadonly,
                                isKey,
                                isAutoIncrement),
          description,
          reference,
          InfoUtilities.CreateExtraInfo(null, extraInfo))
    { }

    /// <summary>
    /// Stores the given extra-info list as it is, with no conversion through CreateExtraInfo. Table
    /// and column aliases are null.
    /// </summary>
    public ColumnInfo(
        int ordinal,
        string catalogName,
        string schemaName,
        string tableName,
        string columnName,
        int dataType,
        int binaryDataType,
        int columnSize,
        int precision,
        int scale,
        bool isDbGenerated,
        bool isOwnedByDB,
        bool isHidden,
        bool isNullable,
        bool isReadonly,
        bool isKey,
        bool isAutoIncrement,
        string description,
        string reference,
        ItemList<string> extraInfo)
      : this(
          ordinal,
          catalogName,
          schemaName,
          tableName,
          null,
          columnName,
          null,
          dataType,
          binaryDataType,
          columnSize,
          precision,
          scale,
          InfoUtilities.BuildColumnFlags(
                                isDbGenerated,
                                isOwnedByDB,
                                isHidden,
                                isNullable,
                                isReadonly,
                                isKey,
                                isAutoIncrement),
          description,
          reference,
          extraInfo)
    { }

    /// <summary>
    /// tableAlias and columnAlias are accepted but not assigned to any field. That is why
    /// GetTableAlias and GetColumnAlias return null in this class.
    /// </summary>
    protected ColumnInfo(
        int ordinal,
        string catalogName,
        string schemaName,
        string tableName,
        string tableAlias,
        string columnName,
        string columnAlias,
        int dataType,
        int binaryDataType,
        int columnSize,
        int precision,
        int scale,
        byte boolFlags,
        string description,
        string reference,
        ItemList<string> extraInfo)
    {
      _ordinal = ordinal;
      _catalogName = catalogName;
      _schemaName = schemaName;

      _tableName = tableName;

      _columnName = columnName;

      // BINARY, VARBINARY, LONGVARBINARY and BLOB all share the value 1, so the test below matches
      // any column of data type 1. For example, dataType 1 with binaryDataType 0 is stored with
      // format 1 (base64), while dataType 16 with 0 keeps 0.
      _dataType = dataType;
      //binary data type was not previously required in get extra info, so allow it to be unknown when not specified.
      if((_dataType == DATA_TYPE_LONGVARBINARY || _dataType == DATA_TYPE_BLOB) && binaryDataType == BINARY_DATA_FORMAT_UNKNOW) {
          _binaryDataType = BINARY_DATA_FORMAT_BASE64;
      }
      else {
          _binaryDataType = binaryDataType;
      }
      _columnSize = columnSize;
      _precision = precision;
      _scale = scale;

      _flags = boolFlags;

      _description = description;
      _reference = reference;
      _extraInfo = extraInfo;
    }

    /// <summary>
    /// Takes every value from the arguments and packs the booleans with BuildColumnFlags. Only the
    /// extra-info list is taken from baseInfo, unchanged.
    /// </summary>
    public static ColumnInfo CreateFrom(
        ColumnInfo baseInfo,
        int ordinal,
        string catalogName,
        string schemaName,
        string tableName,
        string tableAlias,
        string columnName,
        string columnAlias,
        int dataType,
        int binaryDataType,
        int columnSize,
        int precision,
        int scale,
        bool isDbGenerated,
        bool isOwnedByDB,
        bool isHidden,
        bool isNullable,
        bool isReadonly,
        bool isKey,
        bool isAutoIncrement,
        string description,
        string reference)
    {
      return
        new ColumnInfo(
          ordinal,
          catalogName,
          schemaName,
          tableName,
          tableAlias,
          columnName,
          columnAlias,
          dataType,
          binaryDataType,
          columnSize,
          precision,
          scale,
          InfoUtilities.BuildColumnFlags(isDbGenerated,
                                isOwnedByDB,
                                isHidden,
                                isNullable,
                                isReadonly,
                                isKey,
                                isAutoIncrement),
          description,
          reference,
          baseInfo._extraInfo);
    }

    /// <summary>
    /// Copies baseInfo's stored values and drops both aliases. It then hands baseInfo's extra info
    /// together with the new map to InfoUtilities.CreateExtraInfo to build the new list.
    /// </summary>
    public static ColumnInfo CreateFrom(ColumnInfo baseInfo, PropertyMap extraInfo)
    {
      return
        new ColumnInfo(
          baseInfo._ordinal,
          baseInfo._catalogName,
          baseInfo._schemaName,
          baseInfo._tableName,
          null,
          baseInfo._columnName,
          null,
          baseInfo._dataType,
          baseInfo._binaryDataType,
          baseInfo._columnSize,
          baseInfo._precision,
          baseInfo._scale,
          baseInfo._flags,
          baseInfo._description,
          baseInfo._reference,
          InfoUtilities.CreateExtraInfo(baseInfo._extraInfo, extraInfo));
    }

    public int GetOrdinal()
    {
      return _ordinal;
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

    //these may be null in this class
    public virtual string GetTableAlias()
    {
      // Null here because the constructor never stores a table alias; only an override can return
      // one.
      return null;
    }

    public string GetColumnName()
    {
      return _columnName;
    }

    //these may be null in this class
    public virtual string GetColumnAlias()
    {
      return null;
    }

    public int GetDataType()
    {
      return _dataType;
    }

    public int GetBinaryDataType()
    {
      return _binaryDataType;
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

    ///<summary>Returns the SystemDataType property from the extra info,
    ///or null when there is no extra info.
    ///</summary>
    public virtual string GetDataTypeName()
    {
      if (_extraInfo != null)
        return GetExtraInfo("SystemDataType");

      return null;
    }

    /// <summary>
    /// Each GetIs* method tests one bit of _flags. For example, a flag byte of 10 (2 + 8) reports
    /// nullable and key as true and all the others as false.
    /// </summary>
    public bool GetIsDbGenerated()
    {
      return (_flags & FLAG_ISDBGENERATED) != 0;
    }

    public bool GetIsOwnedByDB()
    {
      return (_flags & FLAG_ISOWNEDBYDB) != 0;
    }

    public bool GetIsHidden()
    {
      return (_flags & FLAG_ISHIDDEN) != 0;
    }

    public bool GetIsNullable()
    {
      return (_flags & FLAG_ISNULLABLE) != 0;
    }

    public bool GetIsReadonly()
    {
      return (_flags & FLAG_ISREADONLY) != 0;
    }

    public bool GetIsKey()
    {
      return (_flags & FLAG_ISKEY) != 0;
    }

    public bool GetIsAutoIncrement()
    {
      return (_flags & FLAG_ISAUTOINCREMENT) != 0;
    }

    public string GetDescription()
    {
      return _description;
    }

    public string GetReference()
    {
      return _reference;
    }

    public string GetExtraInfo(string infoName)
    {
      // The lookup is done entirely by InfoUtilities, which receives _extraInfo even when it is
      // null.
      return InfoUtilities.GetExtraInfo(_extraInfo, infoName);
    }

    public string[] ListExtraInfoNames()
    {
      return InfoUtilities.ListExtraInfoNames(_extraInfo);
    }

    /// <summary>
    /// Passes this instance's values and its extra-info list straight to the protected constructor,
    /// without going through CreateExtraInfo. Aliases are null, as in every copy.
    /// </summary>
    public ColumnInfo Clone()
    {
      return
          new ColumnInfo(
              _ordinal,
              _catalogName,
              _schemaName,
              _tableName,
              null,
              _columnName,
              null,
              _dataType,
              _binaryDataType,
              _columnSize,
              _precision,
              _scale,
              _flags,
              _description,
              _reference,
              _extraInfo);
    }

    /// <summary>
    /// Returns the raw extra-info list to code in the same assembly, where the public
    /// GetExtraInfo(string) returns only one entry.
    /// </summary>
    internal ItemList<string> GetExtraInfo()
    {
      return _extraInfo;
    }

    #region Private Methods

    ///<summary>Provides the enum style string associated
    ///with the given int datatype. Not to be used for 
    ///user-defined types.
    ///</summary>
    private static string GetDataTypeName(int dataType)
    {
      // Only DATA_TYPE_BINARY stands for the value 1 here, since the four binary constants share
      // that value and C# allows one case label per value. Codes without a case, such as
      // DATA_TYPE_UUID (9), fall through to the empty string.
      switch (dataType)
      {
        case DATA_TYPE_BINARY:
          return "binary";
        case DATA_TYPE_BOOLEAN:
          return "boolean";
        case DATA_TYPE_DATE:
          return "date";
        case DATA_TYPE_TIMESTAMP:
          return "datetime";
        case DATA_TYPE_DECIMAL:
          return "decimal";
        case DATA_TYPE_DOUBLE:
          return "double";
        case DATA_TYPE_TINYINT:
          return "tinyint";
        case DATA_TYPE_SMALLINT:
          return "smallint";
        case DATA_TYPE_INTEGER:
          return "integer";
        case DATA_TYPE_BIGINT:
          return "bigint";
        case DATA_TYPE_FLOAT:
          return "float";
        case DATA_TYPE_VARCHAR:
          return "string";
        case DATA_TYPE_TIME:
          return "time";
        case DATA_TYPE_OBJECT:
          return "object";
      }
      
      return "";
    }

    #endregion
  }
}
