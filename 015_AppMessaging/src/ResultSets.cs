/*
 * Adapts provider connections and data readers to the SQL library's result-set interface.
 * DataAccessManager creates, connects and caches one data-access object per key made of the
 * provider name and its sorted properties. Each object gets a WrappedDataConnection, which serves
 * lower-cased property lookups and builds one ValueConverter on demand. A command runs inside
 * MultipleResultSet, which hands each reader result to a SingleResultSet that reads forward only
 * and converts each value; StoredProcResultSet adds output and return parameter values.
 * MetaResultSet and EmptyResultSet serve in-memory or row-less results, and DdlTypeModifier
 * rewrites DDL trees before they are sent.
 */
using System;
using System.Data.Common;
using System.Data;
namespace App.Messaging {
/// <summary>
/// Holds a DbConnection in a public field that callers may replace at any time.
/// </summary>
class ConnectionHolder {
  public DbConnection Connection;
  public ConnectionHolder( DbConnection connection) {
    Connection = connection;
  }
}
/// <summary>
/// Serves one data-access object as its connection: property reads come from the given map, the
/// logger comes from the inner connection, and BuildOptions turns the properties into a value
/// converter.
/// </summary>
class WrappedDataConnection: EvdeFen.Sql.IDataConnection {
  EvdeFen.Sql.IDataConnection inner;
  /// <summary>
  /// Built by the first BuildOptions call and returned by every later one, so property changes made
  /// after that call do not reach it.
  /// </summary>
  ValueConverter converter;
  PropertyMap properties = new PropertyMap();
  public WrappedDataConnection( PropertyMap props,  EvdeFen.Sql.IDataConnection innerConnection) {
    properties = props;
    inner = innerConnection;
  }
  public string GetCatalogName() {
    return null;
  }
  public string GetSchemaName() {
    return null;
  }
  public ItemList<string> ListConnectionPropertyNames() {
    return null;
  }
  public string GetConnectionProperty( string name) {
    // The requested name is lower-cased before lookup, so a key matches only if it is stored
    // lower-case; "DateTimeStringFormat" and "BooleanAsBit" are looked up as their lower-case
    // forms. The cast expects stored values to be strings.
    return ((string) properties.Get(name.ToLower()));
  }
  public void SetConnectionProperty( string name,  string value) {
    throw new Exception("Not implemented");
  }
  public EvdeFen.Sql.TableInfo[] GetTables( string catalog,  string schema,  string table) {
    throw new Exception("Not implemented");
  }
  public EvdeFen.Sql.TableInfo[] GetViews( string catalog,  string schema,  string view) {
    throw new Exception("Not implemented");
  }
  public EvdeFen.Sql.ColumnInfo[] GetColumns( string catalog,  string schema,  string table) {
    throw new Exception("Not implemented");
  }
  public EvdeFen.Sql.SpInfo[] GetProcedures( string catalog,  string schema,  string procedure) {
    throw new Exception("Not implemented");
  }
  public EvdeFen.Sql.SpParameterInfo[] GetProcedureParameters( string catalog,  string schema,  string procedure) {
    throw new Exception("Not implemented");
  }
  public object GetDbOption( EvdeFen.Sql.DbOptions option) {
    return null;
  }
  public void RegisterFunction( EvdeFen.Sql.IFunction function) {
  }
  public EvdeFen.Sql.IFunctionResolver GetFunctionResolver( EvdeFen.Sql.SqlStatement statement) {
    return null;
  }
  public EvdeFen.Sql.ILogger GetLogger() {
    // With no inner connection there is no logger, so callers must check for null, as
    // SingleResultSet.ConvertValue does.
    if (inner == null) {
      return null;
    }
    return inner.GetLogger();
  }
  /// <summary>
  /// Configures a clone of ValueConverter.Instance on the first call only; SingleResultSet and
  /// StoredProcResultSet call this in their constructors, so every result over the same wrapper
  /// shares one converter.
  /// </summary>
  public ValueConverter BuildOptions() {
    if (converter == null) {
      converter = ValueConverter.Instance.Clone();
      // The GMT-for-dates flag comes from application config and defaults to false, while both the
      // reporting and the conversion flags follow the connection's convertdatetimetogmt property.
      converter.SetGmtForDates(DataAccessRegistry.AppConfig.GetConfigAsBoolean( EvdeFen.Sql.DbOptions.UseGMTForDates, false));
      converter.SetReportsGmt(GetBooleanProperty("convertdatetimetogmt",  false));
      converter.SetConvertToGmt(GetBooleanProperty("convertdatetimetogmt",  false));
      // If the "Current" culture cannot be resolved, the error is dropped and the clone keeps the
      // culture it already had.
      try {
        converter.SetCulture(ValueConverter.GetCultureByName("Current"));
      }
      catch( Exception) {}
      string format = GetConnectionProperty("DateTimeStringFormat");
      // A missing or empty DateTimeStringFormat property falls back to an ISO-style pattern with
      // milliseconds and a zone offset.
      if (StringUtil.IsNullOrEmpty(format)) {
        format = "yyyy-MM-dd'T'HH:mm:ss.fffzzz";
      }
      converter.SetDateFormat(format);
      converter.SetPreferredFormats(new string[ ] {});
      converter.SetConversionMode(ValueConverter.ConversionMode.Lenient);
      converter.SetBooleanAsBit(GetBooleanProperty("BooleanAsBit",  false));
    }
    return converter;
  }
  /// <summary>
  /// Any exception during lookup or parsing returns defaultValue, so a malformed property acts as
  /// if it were absent.
  /// </summary>
  bool GetBooleanProperty( string name,  bool defaultValue) {
    try {
      return StringUtil.ToBoolean(GetConnectionProperty(name), defaultValue);
    }
    catch( Exception) {
      return defaultValue;
    }
  }
}
/// <summary>
/// Shares one inner connection among cached data-access objects; every read and write of the cache
/// happens under a lock on the cache map.
/// </summary>
class DataAccessManager {
  protected internal EvdeFen.Sql.IDataConnection Connection;
  KeyValueMap<string, EvdeFen.Sql.IDataAccess> cache = new KeyValueMap<string, EvdeFen.Sql.IDataAccess>();
  public DataAccessManager( EvdeFen.Sql.IDataConnection connection) {
    Connection = connection;
  }
  /// <summary>
  /// The key is built outside the lock. On a miss, creation and Connect run inside it, so
  /// concurrent callers with the same key get one instance. If Connect throws, the exception leaves
  /// before Put and nothing is cached.
  /// </summary>
  public EvdeFen.Sql.IDataAccess GetOrCreateDataAccess( string providerName,  PropertyMap properties) {
    string key = BuildKey(providerName, properties);
    lock(cache) {
      if (cache.ContainsKey(key)) {
        return cache.Get(key);
      }
      EvdeFen.Sql.IDataAccess access = CreateDataAccess(providerName, properties);
      access.Connect();
      cache.Put(key,  access);
      return access;
    }
  }
  public virtual EvdeFen.Sql.IDataAccess CreateDataAccess( string providerName,  PropertyMap properties) {
    // Writes into the map the caller passed, so entries added here stay in the caller's map after
    // the call.
    properties.Put("ignorequeryafterupdate", "true");
    EvdeFen.Sql.IDataAccess access;
    EvdeFen.Sql.IDataConnection connection = new WrappedDataConnection(properties, Connection);
    // The provider tests run in order and the first match wins, so a name accepted by an earlier
    // test never reaches a later branch. A name that no test accepts gets SqlStandardConnection.
    if (SqlServerDialect2.IsSqlServerProvider(providerName)) {
      access = new SqlServerDialect2(connection);
    }
    else if (OracleSchemaProvider.IsOracleProvider(providerName)) {
      // StoresUpperCaseIdentifiers defaults to "true" only when the caller did not set it. The
      // wrapper is then built again over the updated map before the Oracle provider receives it.
      if (!properties.ContainsKey("StoresUpperCaseIdentifiers")) {
        properties.Put("StoresUpperCaseIdentifiers",  "true");
        connection = new WrappedDataConnection(properties, Connection);
      }
      access = new OracleSchemaProvider(connection, providerName);
    }
    else if (BasicDataAccess.IsSupportedProvider(providerName)) {
      access = new BasicDataAccess(connection);
    }
    else if (MySqlDataProvider.ParseParameterDirection(providerName)) {
      access = new MySqlDataProvider(connection);
    }
    else if (PostgreSqlCatalogProvider.IsPostgresProvider(providerName)) {
      access = new PostgreSqlCatalogProvider(connection);
    }
    else if (RedshiftSchemaProvider.EnsureConnected(providerName)) {
      access = new RedshiftSchemaProvider(connection);
    }
    else if (Db2Provider.GetConnectionProperty(providerName)) {
      access = new Db2Provider(connection);
    }
    // System.Data.SQLite (the default cache database) has its own backend; any other SQLite name
    // is the csharp-sqlite one.
    else if (StringUtil.EqualsIgnoreCase(providerName, "System.Data.SQLite")) {
      access = new SqliteSchemaProvider(connection);
    }
    else if (SqliteProvider.QuoteIdentifierWithDot(providerName)) {
      access = new SqliteProvider(connection);
    }
    else if (providerName.StartsWith("System.Data.CData.")) {
      access = new CDataSqlProvider(connection);
    }
    else {
      access = new SqlStandardConnection(connection);
    }
    return access;
  }
  /// <summary>
  /// Disconnects the cached objects under the lock and swallows each Disconnect failure so one
  /// error does not stop the rest. Afterwards the cache is emptied, and the next request for any
  /// key creates and connects a fresh object.
  /// </summary>
  public void DisconnectAll() {
    lock(cache) {
      IReadable keys = cache.GetKeyIterator();
      while (keys.HasValue()) {
        string key = ((string)keys.GetValueObject());
        EvdeFen.Sql.IDataAccess access = cache.Get(key);
        try {
          access.Disconnect();
        }
        catch( Exception) {}
      }
      cache.Clear();
    }
  }
  /// <summary>
  /// The key is the provider name, then ";" and each property as name='value'; in sorted name
  /// order, then normalized. For example, provider "P" with properties b=2 and a=1 gives
  /// "P;a='1';b='2';" before NormalizeKey, whatever order the map yields its keys. Sorting is what
  /// makes equal property sets share a cache entry.
  /// </summary>
  static string BuildKey( string providerName,  PropertyMap properties) {
    TextBuilder key = new TextBuilder();
    if (!StringUtil.IsNullOrEmpty(providerName)) {
      key.Append(providerName);
    }
    TextBuilder options = new TextBuilder();
    if (properties != null) {
      ItemList<string> names = new ItemList<string>();
      IReadable iterator = properties.GetKeyIterator();
      while (iterator.HasValue()) {
        names.Add(((string) iterator.GetValueObject()));
      }
      foreach (string name in StringUtil.Sort(names.ToArray())) {
        options.Append(name).Append("='").Append(((string) properties.Get(name))).Append("';");
      }
    }
    // The separator is added only when both parts exist; properties alone give "a='1';", and a
    // provider alone gives just its name.
    if (options.Length > 0) {
      if (key.Length > 0) {
        key.Append(";");
      }
      key.Append(options.ToString());
    }
    return StringUtil.NormalizeKey(key.ToString());
  }
}
/// <summary>
/// Resolves messages keyed by their template text: Compose returns the key unchanged unless the
/// language is Localizer.AlternateLanguage and the map holds a non-empty entry for that key.
/// </summary>
class ErrorMessages6: IKeyComposer {
  public const string ConnectionNotOpened = "The '{0}' connection is not opened";
  public const string DataConnectionNotSet = "The IDataConnection must be set.";
  public const string ConnectionOpenFailed = "The '{0}' connection open failed: {1}";
  public const string DataTypeNotSupported = "The '{0}' data type is not supported.";
  public const string QueryStringEmpty = "The query string is empty.";
  public const string MergeNotSupported = "The merge operation is not supported in {0} data base.";
  public const string DropTableNotSupported = "The drop table operation is not supported in {0} data base.";
  public const string CreateTempTableNotSupported = "The create temp table operation is not supported in {0} data base.";
  public const string OperationNotSupported = "'{0}' operation is not supported in '{1}' database.";
  public const string CreateTempTableFailed = "Failed to create the temp table '{0}'. Error message: [{1}].";
  public const string MergeTempTableFailed = "Failed to merge temp table '{0}' to table '{1}'. Error message: [{2}].";
  public const string ExecutedDropQuery = "Executed query: DROP TABLE [{0}].";
  public const string DropTableFailed = "Failed to drop table [{0}]. Error message: [{1}].";
  public const string ColumnValueNotSuitable = "The value [{0}] for column [{1}] is not suitable for type: [{2}].";
  public const string PreparedParameters = "Prepared Parameters: {0}.";
  public const string ParameterColumnFormat = "[Parameter Column:{0}, DataType:{1}, Value:{2}]";
  public const string StartedTransaction = "Started transaction";
  public const string EndedTransaction = "Ended transaction";
  public const string ExecutingMerge = "Executing merge from [{0}] to [{1}]";
  public const string BatchNotSupported = "Cache server or cache driver does not support batch operations. Using single statements.";
  public const string ColumnNameMismatch = "Column name '{0}' does not match the name '{1}' found in the cache.";
  public const string ColumnDataTypeMismatch = "Column {0} datatype '{1}' does not match the datatype found in the cache.";
  public const string ColumnSizeMismatch = "Column {0} size ({1}) does not match the column size found in the cache ({2}).";
  public const string DdlTypeNotSupported = "The data type {0} is not supported in DDL statement.";
  public const string DateTimeOutOfRange = "Data time [{0}] does not fall within the expected range.";
  public const string AccessDropTableNotSupported = "Drop Table is not supported in Provider Access. Please use the With Truncate option instead or drop the table from the database.";
  public const string SystemTableNotSupported = "The '{0}' system table does not support.";
  public const string MetadataQueryNotSupported = "The '{0}' metadata query does not support. Such as SELECT * FROM sys_datatypes.";
  KeyValueMap<string, string> messages;
  /// <summary>
  /// Filled once per instance; the shared Instance below is the one that FormatMessage and
  /// CreateException pass to Localizer.
  /// </summary>
  protected internal ErrorMessages6() {
    this.messages = new KeyValueMap<string, string>();
    this.messages.Put(ErrorMessages6.ConnectionNotOpened, "The '{0}' Connection is not opened");
    this.messages.Put(DataConnectionNotSet, DataConnectionNotSet);
    this.messages.Put(ConnectionOpenFailed, ConnectionOpenFailed);
    this.messages.Put(DataTypeNotSupported, DataTypeNotSupported);
    this.messages.Put(QueryStringEmpty, QueryStringEmpty);
    this.messages.Put(MergeNotSupported, MergeNotSupported);
    this.messages.Put(DropTableNotSupported, DropTableNotSupported);
    this.messages.Put(CreateTempTableNotSupported, CreateTempTableNotSupported);
    this.messages.Put(OperationNotSupported, OperationNotSupported);
    this.messages.Put(ErrorMessages6.CreateTempTableFailed, ErrorMessages6.CreateTempTableFailed);
    this.messages.Put(MergeTempTableFailed, MergeTempTableFailed);
    this.messages.Put(ExecutedDropQuery, ExecutedDropQuery);
    this.messages.Put(ErrorMessages6.DropTableFailed, ErrorMessages6.DropTableFailed);
    this.messages.Put(ColumnValueNotSuitable, ColumnValueNotSuitable);
    this.messages.Put(PreparedParameters, PreparedParameters);
    this.messages.Put(ParameterColumnFormat, ParameterColumnFormat);
    this.messages.Put(StartedTransaction, StartedTransaction);
    this.messages.Put(ErrorMessages6.EndedTransaction, ErrorMessages6.EndedTransaction);
    this.messages.Put(ExecutingMerge, ExecutingMerge);
    this.messages.Put(ErrorMessages6.BatchNotSupported, ErrorMessages6.BatchNotSupported);
    this.messages.Put(ErrorMessages6.ColumnNameMismatch, ErrorMessages6.ColumnNameMismatch);
    this.messages.Put(ErrorMessages6.ColumnDataTypeMismatch, ErrorMessages6.ColumnDataTypeMismatch);
    this.messages.Put(ColumnSizeMismatch, ColumnSizeMismatch);
    this.messages.Put(DateTimeOutOfRange, DateTimeOutOfRange);
    this.messages.Put(DdlTypeNotSupported, DdlTypeNotSupported);
    this.messages.Put(AccessDropTableNotSupported, AccessDropTableNotSupported);
    this.messages.Put(SystemTableNotSupported, SystemTableNotSupported);
    this.messages.Put(MetadataQueryNotSupported, MetadataQueryNotSupported);
  }
  /// <summary>
  /// Unknown keys, and any language other than the alternate one, come back as the key itself. For
  /// example, Compose(other, QueryStringEmpty) returns "The query string is empty.".
  /// </summary>
  public string Compose( string language,  string key) {
    string result = key;
    if (language.Equals(Localizer.AlternateLanguage)) {
      string translated = this.messages.Get(key);
      if (!StringUtil.IsNullOrEmpty(translated)) {
        result = translated;
      }
    }
    return result;
  }
  public static string FormatMessage( string message, params object[] args) {
    // Localizer fills the {0}, {1} placeholders of the composed template from args.
    return Localizer.Translate(Instance,  message,  args);
  }
  public static MirorelException CreateException( string source,  string message,  params object[] args) {
    // The source passed in gets "DataAccess" appended, so "SQLServer" becomes
    // "SQLServerDataAccess".
    return Localizer.CreateException(Instance,  ToSourceName(source),  message,  args);
  }
  static string ToSourceName( string source) {
    return source + "DataAccess";
  }
  public static  ErrorMessages6 Instance = new ErrorMessages6();
}
/// <summary>
/// Column names of the sys_datatypes metadata table, plus a builder that turns column descriptors
/// and row lists into an in-memory MetaResultSet.
/// </summary>
class DataTypeInfo {
  public const string SysDataTypesTable = "sys_datatypes";
  public const string TypeNameColumn = "TypeName";
  public const string ProviderDbTypeColumn = "ProviderDbType";
  public const string ColumnSizeColumn = "ColumnSize";
  public const string CreateFormatColumn = "CreateFormat";
  public const string CreateParametersColumn = "CreateParameters";
  public const string DataTypeColumn = "DataType";
  public const string IsAutoIncrementableColumn = "IsAutoIncrementable";
  public const string IsBestMatchColumn = "IsBestMatch";
  public const string IsCaseSensitiveColumn = "IsCaseSensitive";
  public const string IsConcurrencyTypeColumn = "IsConcurrencyType";
  public const string IsFixedLengthColumn = "IsFixedLength";
  public const string IsFixedPrecisionScaleColumn = "IsFixedPrecisionScale";
  public const string IsLiteralSupportedColumn = "IsLiteralSupported";
  public const string IsLongColumn = "IsLong";
  public const string IsNullableColumn = "IsNullable";
  public const string IsSearchableColumn = "IsSearchable";
  public const string IsSearchableWithLikeColumn = "IsSearchableWithLike";
  public const string IsUnsignedColumn = "IsUnsigned";
  public const string LiteralPrefixColumn = "LiteralPrefix";
  public const string LiteralSuffixColumn = "LiteralSuffix";
  public const string MaximumScaleColumn = "MaximumScale";
  public const string MinimumScaleColumn = "MinimumScale";
  public const string LengthKey = "length";
  public const string MaxLengthKey = "max length";
  public const string PrecisionKey = "precision";
  public const string ScaleKey = "scale";
  /// <summary>
  /// Each descriptor becomes one column, with its Name as both column name and label, its
  /// ProviderType as the data type code, and an extra pair naming the type via
  /// BaseDataAccess.GetTypeNameForCode. The other MetaInfo arguments are constants. Each row must
  /// be an ObjectList3 or the cast throws, and rows are added without checking their width against
  /// the columns.
  /// </summary>
  public static  EvdeFen.Sql.IResultSet BuildResultSet( TypeDescriptor2[ ] descriptors,  ObjectList3 rows) {
    EvdeFen.Sql.MetaInfo[ ] columns = new EvdeFen.Sql.MetaInfo[descriptors.Length];
    MetaResultSet resultSet;
    for (int index = 0; index < descriptors.Length; index++) {
      ItemList<string> extra = new ItemList<string>();
      extra.Add("SystemDataType");
      extra.Add(BaseDataAccess.GetTypeNameForCode(descriptors[index].ProviderType));
      columns[index] = new EvdeFen.Sql.MetaInfo(-1,  "",  "",  "",  "",  descriptors[index].Name,  descriptors[index].Name,  descriptors[index].ProviderType,  0,  2000,  0,  0,  false,  false,  false,  true,  true,  false,  false,  null,  null,  extra);
    }
    resultSet = new MetaResultSet(columns);
    foreach (object row in rows) {
      resultSet.AddRow(((ObjectList3) row));
    }
    return resultSet;
  }
  /// <summary>
  /// Ten descriptors in a fixed order, each with size 255; each row given to BuildResultSet must
  /// list its values in this same order, because MetaResultSet reads values by index.
  /// </summary>
  public static TypeDescriptor2[ ] DataTypeDescriptors = new TypeDescriptor2[ ] {new TypeDescriptor2( "TypeName",  255,  16), new TypeDescriptor2( "ProviderDbType",  255,  11), new TypeDescriptor2( "ColumnSize",  255,  11), new TypeDescriptor2( "CreateFormat",  255,  16), new TypeDescriptor2( "CreateParameters",  255,  16), new TypeDescriptor2( "DataType",  255,  16), new TypeDescriptor2( "IsFixedLength",  255,  3), new TypeDescriptor2( "IsFixedPrecisionScale",  255,  3), new TypeDescriptor2( "MaximumScale",  255,  11), new TypeDescriptor2( "MinimumScale",  255,  11)};
}
sealed partial class MetaResultSet: EvdeFen.Sql.IResultSet {
  /// <summary>
  /// -1 means before the first row, so the first successful Next lands on index 0.
  /// </summary>
  int position = -1;
  ItemList<ObjectList3> rows;
  EvdeFen.Sql.MetaInfo[ ] metadata;
  ValueConverter converter;
  /// <summary>
  /// Uses the shared ValueConverter.Instance, not a connection-specific converter.
  /// </summary>
  public MetaResultSet( EvdeFen.Sql.MetaInfo[ ] columns) {
    rows = new ItemList<ObjectList3>();
    position = -1;
    metadata = columns;
    this.converter = ValueConverter.Instance;
  }
  public void AddRow( ObjectList3 row) {
    rows.Add(row);
  }
  /// <summary>
  /// Returns false at the first row; otherwise it steps back one row.
  /// </summary>
  public bool Previous() {
    if (position == 0) {
      return false;
    }
    position--;
    return true;
  }
  /// <summary>
  /// Stops at the last index. For an empty list, position -1 equals Size()-1 = -1, so the first
  /// Next already returns false.
  /// </summary>
  public bool Next() {
    if (position == rows.Size() - 1) {
      return false;
    }
    position++;
    return true;
  }
  /// <summary>
  /// Zero-based. An out-of-range row returns false and leaves the position unchanged; with 3 rows,
  /// 0 to 2 succeed and 3 fails.
  /// </summary>
  public bool Absolute( int row) {
    if (row < 0 || row >= rows.Size()) {
      return false;
    }
    position = row;
    return true;
  }
  /// <summary>
  /// Drops every row and rewinds, so a later Next returns false.
  /// </summary>
  public void Close() {
    position = -1;
    rows = new ItemList<ObjectList3>();
  }
  public EvdeFen.Sql.ColumnInfo[ ] GetMetadata() {
    EvdeFen.Sql.ColumnInfo[ ] result = metadata;
    return result;
  }
  /// <summary>
  /// Reads from the current row, so a successful Next or Absolute must come first.
  /// </summary>
  public object GetValue( int index) {
    return rows.GetAt(position).Get(index);
  }
  /// <summary>
  /// Nulls come back as null. A value is converted only when the requested code differs from the
  /// column's own; it goes through its string form and the column's scale.
  /// </summary>
  public object GetValue( int index,  int dataType) {
    object value = rows.GetAt(position).Get(index);
    if (value == null) {
      return value;
    }
    if (dataType != metadata[index].GetDataType()) {
      int scale = metadata[index].GetScale();
      return this.converter.ConvertValue(System.Convert.ToString(value),  dataType,  scale);
    }
    return value;
  }
  public int GetColumnCount() {
    return metadata.Length;
  }
  public int GetRowsAffected() {
    // In-memory results affect no rows and always report -1.
    return - 1;
  }
  public void AddNextPageWatcher( EvdeFen.Sql.INextPageWatcher watcher) {
  }
}
/// <summary>
/// Describes one metadata column by name, size and provider type code.
/// </summary>
class TypeDescriptor2 {
  public string Name;
  public int Size;
  public int ProviderType;
  public TypeDescriptor2( string name,  int size,  int providerType) {
    this.Name = name;
    this.Size = size;
    ProviderType = providerType;
  }
}
/// <summary>
/// Rewrites a parsed SQL tree for DDL. Table references lose their catalog and schema unless the
/// flags keep them, and column definitions get their type, size and scale resolved against the
/// provider's type table.
/// </summary>
class DdlTypeModifier: EvdeFen.Sql.SqlModifier {
  BaseDataAccess dataAccess;
  bool keepCatalog;
  bool keepSchema;
  public DdlTypeModifier( BaseDataAccess access,  bool includeCatalog,  bool includeSchema) {
    this.dataAccess = access;
    keepCatalog = includeCatalog;
    this.keepSchema = includeSchema;
  }
  protected override EvdeFen.Sql.SqlColumn Visit( EvdeFen.Sql.SqlColumn column) {
    // Wildcards are tested first because SqlWildcardColumn is also treated as a SqlGeneralColumn,
    // and the general branch would rebuild it as a plain column. An alias is kept only when
    // present, and other column kinds fall through to the base visitor.
    if ((object) column is EvdeFen.Sql.SqlWildcardColumn) {
      EvdeFen.Sql.SqlGeneralColumn wildcard = ((EvdeFen.Sql.SqlWildcardColumn)(object) column);
      return new EvdeFen.Sql.SqlWildcardColumn(AdjustTable(wildcard.GetTable()));
    }
    if ((object) column is EvdeFen.Sql.SqlGeneralColumn) {
      EvdeFen.Sql.SqlGeneralColumn general = ((EvdeFen.Sql.SqlGeneralColumn)(object) column);
      if (general.HasAlias()) {
        return new EvdeFen.Sql.SqlGeneralColumn(AdjustTable(general.GetTable()),  general.GetColumnName(),  general.GetAlias(),  general.GetValueExpr());
      }
      return new EvdeFen.Sql.SqlGeneralColumn(AdjustTable(general.GetTable()),  general.GetColumnName(),  general.GetValueExpr());
    }
    return base.Visit(column);
  }
  protected override EvdeFen.Sql.SqlTable Visit( EvdeFen.Sql.SqlTable table) {
    // The table is adjusted before the base visitor descends into it.
    return base.Visit(AdjustTable(table));
  }
  protected override EvdeFen.Sql.SqlColumnDefinition Visit( EvdeFen.Sql.SqlColumnDefinition definition) {
    // Definitions with an empty type pass through unchanged; otherwise the resolved parts
    // overwrite type, size and scale in place.
    if (!StringUtil.IsNullOrEmpty(definition.DataType)) {
      string[ ] parts = ResolveColumnType(definition.DataType, definition.ColumnSize, definition.Scale, definition.IsKey);
      definition.DataType = parts[0];
      definition.ColumnSize = parts[1];
      definition.Scale = parts[2];
    }
    return base.Visit(definition);
  }
  ///<summary>@return [type, precision, scale]</summary>
  protected virtual string[ ] ResolveColumnType( string typeName,  string columnSize,  string scale,  bool isKey) {
    // The first candidate is the starting best. A later candidate replaces it only if the
    // requested size fits the candidate (size <= MaxSize) and either the current best is too small
    // or the candidate is tighter. For size 100 and MaxSizes 50, 4000, 255, the best goes 50 →
    // 4000 → 255. An unparsable size becomes -1, which fits every candidate, so the smallest
    // MaxSize among later ones wins unless the first is already smaller.
    ObjectList3 candidates = this.dataAccess.FindTypeInfos(typeName);
    // An unknown type name, with no candidates, raises the not-supported-in-DDL error carrying
    // that name.
    if (candidates == null || candidates.Count() == 0) {
      throw ErrorMessages6.CreateException("SQLServerDataAccess", "The data type {0} is not supported in DDL statement.", new object[ ] {typeName});
    }
    int size = StringUtil.ToInt(columnSize, - 1);
    ProviderSettings best = null;
    for (int index = 0; index < candidates.Count(); index++) {
      if (best == null) {
        best = ((ProviderSettings) candidates.Get(index));
      }
      else {
        ProviderSettings candidate = ((ProviderSettings) candidates.Get(index));
        if (size <= candidate.MaxSize) {
          if (size > best.MaxSize || candidate.MaxSize < best.MaxSize) {
            best = candidate;
          }
        }
      }
    }
    return BaseDataAccess.GetTypeDefinitionParts(best, columnSize, scale);
  }
  /// <summary>
  /// Returns the same object when nothing changes and builds a copy with every other part kept only
  /// when a catalog or schema was actually removed; null passes through.
  /// </summary>
  EvdeFen.Sql.SqlTable AdjustTable(EvdeFen.Sql.SqlTable table) {
    if (table != null) {
      string catalog = table.GetCatalog();
      string schema = table.GetSchema();
      if (!keepCatalog) {
        catalog = null;
      }
      if (!this.keepSchema) {
        schema = null;
      }
      if (!StringUtil.AreEqual(catalog, table.GetCatalog()) || !StringUtil.AreEqual(schema, table.GetSchema())) {
        return new EvdeFen.Sql.SqlTable(catalog,  schema,  table.GetName(),  table.GetAlias(),  table.GetJoin(),  table.GetNestedJoin(),  table.GetQuery(),  table.GetTableValueFunction(),  table.GetCrossApply());
      }
      return table;
    }
    return table;
  }
}
/// <summary>
/// Executes a command and walks its result sets, keeping one SingleResultSet for the current set
/// and an affected-row count for a first result that has no columns.
/// </summary>
class MultipleResultSet: EvdeFen.Sql.IResultSet, EvdeFen.Sql.IMultipleResultSet {
  int rowsAffected = - 1;
  bool convertTypes = true;
  DbDataReader reader;
  SingleResultSet current;
  BaseDataAccess dataAccess;
  protected internal DbCommand Command;
  /// <summary>
  /// ExecuteReader runs here, so execution errors surface from construction. A first result with no
  /// fields records RecordsAffected and leaves no current set.
  /// </summary>
  public MultipleResultSet( DbCommand command,  BaseDataAccess access) {
    this.Command = command;
    dataAccess = access;
    bool hasColumns = true;
    int affected =  - 1;
    DbDataReader dataReader = null;
    dataReader = this.Command.ExecuteReader();
    if (dataReader.FieldCount <= 0) {
      hasColumns = false;
      affected = dataReader.RecordsAffected;
    }
    reader = dataReader;
    if (hasColumns) {
      this.current = new SingleResultSet(null,  dataReader,  - 1,  dataAccess);
      this.current.SetTypeConversion(convertTypes);
    }
    else {
      rowsAffected = affected;
    }
  }
  /// <summary>
  /// Stores the type-conversion flag and applies it to the current set; NextResult applies the
  /// stored flag to each later set.
  /// </summary>
  public void SetBuffered( bool value) {
    convertTypes = value;
    if (this.current != null) {
      this.current.SetTypeConversion(convertTypes);
    }
  }
  public bool Previous() {
    // Navigation is handed to the current set and returns false when there is none; any failure is
    // rethrown with source "RealMultipleResultSet".
    try {
      if (this.current != null) {
        return this.current.Previous();
      }
    }
    catch( Exception ex) {
      throw new MirorelException("RealMultipleResultSet",  MailException.GetMessage(ex));
    }
    return false;
  }
  public bool Next() {
    try {
      if (this.current != null) {
        return this.current.Next();
      }
    }
    catch( Exception ex) {
      throw new MirorelException("RealMultipleResultSet",  MailException.GetMessage(ex));
    }
    return false;
  }
  public bool Absolute( int row) {
    try {
      if (this.current != null) {
        return this.current.Absolute(row);
      }
    }
    catch( Exception ex) {
      throw new MirorelException("RealMultipleResultSet",  MailException.GetMessage(ex));
    }
    return false;
  }
  /// <summary>
  /// Closes in order: current set, reader, command, then the data access itself. Errors from
  /// Dispose are ignored, but a Disconnect failure is rethrown, so this result owns the data
  /// access's open connection.
  /// </summary>
  public void Close() {
    if (this.current != null) {
      this.current.Close();
    }
    reader.Close();
    if (this.Command != null) {
      try {
        this.Command.Dispose();
      }
      catch( Exception) {}
    }
    try {
      dataAccess.Disconnect();
    }
    catch( Exception ex) {
      throw new MirorelException("CacheResultSet",  MailException.GetMessage(ex));
    }
  }
  public EvdeFen.Sql.ColumnInfo[ ] GetMetadata() {
    try {
      if (this.current != null) {
        return this.current.GetMetadata();
      }
    }
    catch( Exception ex) {
      throw new MirorelException("RealMultipleResultSet",  MailException.GetMessage(ex));
    }
    return null;
  }
  public object GetValue( int index) {
    // Requires a current set; after NextResult returns false there is none.
    return this.current.GetValue(index);
  }
  public object GetValue( int index,  int dataType) {
    return this.current.GetValue(index, dataType);
  }
  public int GetColumnCount() {
    if (this.current != null) {
      return this.current.GetColumnCount();
    }
    return 0;
  }
  /// <summary>
  /// A SingleResultSet here is built with -1, so while rows exist this reports -1. Only the count
  /// stored for a column-less first result can come back, once no current set remains.
  /// </summary>
  public int GetRowsAffected() {
    if (this.current != null) {
      return this.current.GetRowsAffected();
    }
    return rowsAffected;
  }
  public void AddNextPageWatcher( EvdeFen.Sql.INextPageWatcher watcher) {
  }
  public bool NextResult() {
    // Each later set is wrapped over the same reader with no command, so closing that wrapper
    // closes the shared reader. When there are no more sets, current becomes null and navigation
    // then returns false.
    if (reader != null && reader.NextResult()) {
      this.current = new SingleResultSet(null,  ((IDataReader) reader),  - 1,  dataAccess);
      this.current.SetTypeConversion(convertTypes);
    }
    else {
      this.current = null;
    }
    return this.current != null;
  }
}
/// <summary>
/// Reads one reader result forward only, turning raw column values into the requested type codes
/// through the connection's converter, and can swallow conversion errors for configured types.
/// </summary>
class SingleResultSet: EvdeFen.Sql.IResultSet {
  IDataReader reader;
  int rowsAffected = - 1;
  int rowIndex = - 1;
  EvdeFen.Sql.ColumnInfo[ ] columns;
  bool convertTypes = true;
  BaseDataAccess dataAccess;
  ValueConverter converter;
  /// <summary>
  /// null means no type errors are ignored, an empty array means all are ignored, and otherwise it
  /// lists the type codes whose conversion errors are ignored.
  /// </summary>
  int[ ] ignoredTypes;
  EvdeFen.Sql.SqlStatement statement;
  DbCommand command;
  public SingleResultSet( DbCommand dbCommand,  IDataReader dataReader,  int affected,  BaseDataAccess access) : this(dbCommand, dataReader, null, affected, access) {
  }
  public SingleResultSet( DbCommand dbCommand,  IDataReader dataReader,  EvdeFen.Sql.SqlStatement sqlStatement,  int affected,  BaseDataAccess access) {
    reader = dataReader;
    rowsAffected = affected;
    rowIndex = - 1;
    dataAccess = access;
    ignoredTypes = null;
    statement = sqlStatement;
    // Metadata is built here from the reader, statement and data access assigned above, so those
    // assignments must come first.
    columns = GetMetadata();
    command = dbCommand;
    if (dataAccess != null) {
      if ((object) dataAccess.Connection is WrappedDataConnection) {
        converter = ((WrappedDataConnection) dataAccess.Connection).BuildOptions();
      }
      else {
        converter = ValueConverter.Instance;
      }
      // ignoretypeerrors is a comma list of type names mapped to codes. A "*" anywhere replaces
      // the array with an empty one and ends the constructor at once; for example "a,*,b" ignores
      // every type. The converter is already set by then.
      string ignore = dataAccess.Connection.GetConnectionProperty("ignoretypeerrors");
      if (!StringUtil.IsNullOrEmpty(ignore)) {
        string[ ] typeNames = StringUtil.Split(ignore, ',');
        ignoredTypes = new int[typeNames.Length];
        for (int index = 0; index < typeNames.Length; index++) {
          string typeName = typeNames[ index];
          if (typeName.Equals("*")) {
            ignoredTypes = new int[0];
            return;
          }
          ignoredTypes[index] = SqlMetadataHelper.MapTypeNameToCode(typeName);
        }
      }
    }
    else {
      converter = ValueConverter.Instance;
    }
  }
  public void SetTypeConversion( bool value) {
    convertTypes = value;
  }
  public bool Previous() {
    // Backward movement is not available on this forward-only reader, so this always returns
    // false.
    ErrorFactory2.CreateError("RealDbSingleResultSet", "Moving previous is not supported by current cursor.", new object[ ] {});
    return false;
  }
  public bool Next() {
    try {
      // rowIndex counts rows read so far; reader errors are rethrown with source
      // "RealDbSingleResultSet".
      bool hasRow = reader.Read();
      if (hasRow) {
        rowIndex++;
      }
      return hasRow;
    }
    catch( Exception ex) {
      throw new MirorelException("RealDbSingleResultSet",  MailException.GetMessage(ex));
    }
  }
  public bool Absolute( int row) {
    // Always throws, since the reader cannot jump to a row.
    throw new MirorelException("RealDbSingleResultSet",  ErrorFactory2.FormatMessage("Moving absolute is not supported by current cursor.", new object[ ] {}));
  }
  public void Close() {
    // The reader field is cleared even if Close throws. Errors from Dispose are ignored, and a
    // second call finds both fields null and does nothing.
    try {
      if (reader != null) {
        reader.Close();
      }
    }
    finally {
      reader = null;
    }
    try {
      if (command != null) {
        command.Dispose();
      }
    }
    catch( Exception) {}
    command = null;
  }
  public EvdeFen.Sql.ColumnInfo[ ] GetMetadata() {
    // Built once and cached; the constructor's call fills it, so later calls return the same
    // array.
    if (columns == null) {
      ItemList<EvdeFen.Sql.MetaInfo> infos = BuildMetaInfos(reader, statement, dataAccess);
      SingleResultSet self = this;
      EvdeFen.Sql.ColumnInfo[ ] result = infos.ToTypedArray( typeof( EvdeFen.Sql.MetaInfo));
      self.columns = result;
    }
    return columns;
  }
  public object GetValue( int index) {
    return GetRawValue(index);
  }
  public object GetValue( int index,  int dataType) {
    return this.GetTypedValue(index, dataType);
  }
  public int GetColumnCount() {
    // Any failure while building metadata is swallowed and reported as 0 columns.
    int count = 0;
    try {
      count = GetMetadata().Length;
    }
    catch( Exception) {}
    return count;
  }
  public int GetRowsAffected() {
    return rowsAffected;
  }
  public void AddNextPageWatcher( EvdeFen.Sql.INextPageWatcher watcher) {
  }
  static ItemList<EvdeFen.Sql.MetaInfo> BuildMetaInfos( IDataReader dataReader,  EvdeFen.Sql.SqlStatement sqlStatement,  BaseDataAccess access) {
    ItemList<EvdeFen.Sql.MetaInfo> infos = new ItemList<EvdeFen.Sql.MetaInfo>();
    int ordinal = 0;
    int fieldCount = dataReader.FieldCount;
    EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> statementColumns = null;
    // Statement columns are used only when their count equals the reader's field count, so each
    // one can be matched to a field by position; otherwise every field gets a null table and
    // relies on the reader's schema.
    if (sqlStatement != null && sqlStatement.GetColumns().Size() == fieldCount) {
      statementColumns = sqlStatement.GetColumns();
    }
    for (int index = 0; index < fieldCount; index++) {
      ordinal = index;
      EvdeFen.Sql.SqlTable table = null;
      EvdeFen.Sql.MetaInfo info;
      if (statementColumns != null) {
        EvdeFen.Sql.SqlColumn column = statementColumns.Get(index);
        // A column with no table asks the statement to resolve a null table name.
        table = sqlStatement.GetResolvedTable(column.GetTable() == null ? null : column.GetTable().GetName());
      }
      if (access == null) {
        info = CreateMetaInfo(dataReader, ordinal, table);
      }
      else {
        info = access.GetMetaInfo(dataReader, ordinal, table);
      }
      infos.Add(info);
    }
    return infos;
  }
  object GetRawValue( int index) {
    // -99 makes ConvertValue return the read value without type conversion.
    return ConvertValue(index,  - 99,  0);
  }
  object GetTypedValue( int index,  int dataType) {
    int scale = 0;
    if (index > - 1 && columns != null) {
      // Only codes 7, 8 and 15 look up the column scale. The unsigned subtraction is true exactly
      // for 7 and 8; for 6 the result wraps to a large number and the test fails.
      if ((uint) (dataType - 7) <= 1u || dataType == 15) {
        scale = columns[index].GetScale();
      }
    }
    return ConvertValue(index,  dataType,  scale);
  }
  object ConvertValue( int index,  int dataType,  int scale) {
    // DateTime and DateTimeOffset values are wrapped as DateValue before conversion, with an
    // offset first turned into UTC.
    object value = ReadColumnValue(index, dataType);
    if (value is System.DateTime) {
      value = new DateValue(((System.DateTime) value));
    }
    System.DateTimeOffset offset;
    if (value is System.DateTimeOffset) {
      offset = ((System.DateTimeOffset) value);
      value = new DateValue(offset.UtcDateTime);
    }
    object result;
    try {
      // Code 16 is formatted with the connection's converter. Code 1, -99, 1002 and Guid values
      // are returned as read. Every other code is formatted and parsed again with the shared
      // ValueConverter.Instance.
      if (dataType == 16) {
        result = converter.FormatValue(value);
      }
      else 
      if (dataType == 1 || dataType == 1 || dataType == 1) {
        result = value;
      }
      else 
      if (dataType ==  - 99) {
        result = value;
      }
      else 
      if (value is System.Guid) {
        result = value;
      }
      else 
      if (dataType == 1002) {
        result = value;
      }
      else {
        string text = ValueConverter.Instance.FormatValue(value);
        result = ValueConverter.Instance.ConvertValue(text,  dataType,  scale);
      }
    }
    catch( Exception ex) {
      // For an ignored type the error message is logged at level 0 when a logger exists, and the
      // value becomes null; otherwise the exception is rethrown.
      if (this.IsIgnoredType(dataType)) {
        if (dataAccess.Connection != null) {
          EvdeFen.Sql.ILogger logger = dataAccess.Connection.GetLogger();
          if (logger != null) {
            logger.Log(0,  "",  MailException.GetMessage(ex));
          }
        }
        result = null;
      }
      else {
        throw ex;
      }
    }
    return result;
  }
  ///<summary>Gets a value for the specified column.
  ///@param column The column index.
  ///@return The column value.</summary>
  object ReadColumnValue( int index,  int dataType) {
    try {
      object value;
      if (dataAccess == null) {
        value = reader.GetValue(index);
      }
      else {
        value = dataAccess.ReadValue(reader, index, dataType);
      }
      // DBNull becomes null before any other check.
      if (value == (object) System.DBNull.Value) {
        return null;
      }
      string text =  value is string ? ((string) value) : null;
      // The two marker strings become booleans before the convertTypes check, so they are mapped
      // even when conversion is off.
      if (text != null & text == "__0_false__") {
        return false;
      }
      if (text != null & text == "__1_true__") {
        return true;
      }
      if (!convertTypes) {
        return value;
      }
      if (value != null && columns != null) {
        EvdeFen.Sql.ColumnInfo column = columns[ index];
        // For columns of code 3, only the exact strings "true", "1" and the true marker give true,
        // and any other string gives false, so "TRUE" reads as false; non-string values go through
        // Convert.ToBoolean.
        if (column.GetDataType() == 3) {
          if (text != null) {
            if (text == "true" || text == "1" || text == "__1_true__") {
              value = true;
            }
            else {
              value = false;
            }
          }
          else {
            value = System.Convert.ToBoolean(value);
          }
        }
        else 
        if (value is string && dataType != 16) {
          return converter.ConvertValue(value as string,  column.GetDataType(),  column.GetScale());
        }
      }
      return value;
    }
    catch( Exception ex) {
      // Any failure in reading or converting is rethrown with source "RealDbSingleResultSet".
      throw new MirorelException("RealDbSingleResultSet",  MailException.GetMessage(ex));
    }
  }
  bool IsIgnoredType( int dataType) {
    // null ignores nothing, an empty array ignores every code, and otherwise only listed codes are
    // ignored.
    if (ignoredTypes == null) {
      return false;
    }
    if (ignoredTypes.Length == 0) {
      return true;
    }
    foreach (int ignored in ignoredTypes) {
      if (ignored == dataType) {
        return true;
      }
    }
    return false;
  }
  /// <summary>
  /// Builds metadata from the reader's schema table when there is no data access. Optional schema
  /// columns are read only if present; the fallbacks are the field index as ordinal, 0 for size,
  /// precision and scale, and nullable as the opposite of isKey. When both TableName and
  /// BaseTableName are readable, BaseTableName wins. The schema table is fetched again for each
  /// field.
  /// </summary>
  static EvdeFen.Sql.MetaInfo CreateMetaInfo( IDataReader dataReader,  int index,  EvdeFen.Sql.SqlTable table) {
    DataTable schema = dataReader.GetSchemaTable();
    DataRow row = schema.Rows[index];
    System.Type type = ((System.Type) row["DataType"]);
    string catalogName = null;
    try {
      catalogName = row["BaseCatalogName"] as string;
    }
    catch( Exception) {}
    string schemaName = row["BaseSchemaName"] as string;
    string tableName = null;
    if (table == null) {
      try {
        tableName = row["TableName"] as string;
      }
      catch {}
      try {
        tableName = row["BaseTableName"] as string;
      }
      catch {}
    }
    else {
      tableName = table.GetName();
    }
    string columnName = row["ColumnName"] as string;
    bool isKey = false;
    isKey = schema.Columns.IndexOf("IsKey") > - 1 ? BaseDataAccess.ToBoolOrDefault(row["IsKey"],  false) : false;
    int dbType = ((int) ProviderHelper.ToDbType(type));
    string typeName = ProviderHelper.DbTypeToName(( System.Data.DbType) dbType);
    ItemList<string> extra = new ItemList<string>();
    extra.Add("SystemDataType");
    extra.Add(typeName);
    return new EvdeFen.Sql.MetaInfo(schema.Columns.IndexOf("Ordinal") > - 1 ? BaseDataAccess.ToIntOrDefault(row["Ordinal"],  index) : index,  catalogName,  schemaName,  tableName,  tableName,  columnName,  columnName,  dbType,  0,  schema.Columns.IndexOf("ColumnSize") > - 1 ? BaseDataAccess.ToIntOrDefault(row["ColumnSize"],  0) : 0,  schema.Columns.IndexOf("NumericPrecision") > - 1 ? BaseDataAccess.ToIntOrDefault(row["NumericPrecision"],  0) : 0,  schema.Columns.IndexOf("NumericScale") > - 1 ? BaseDataAccess.ToIntOrDefault(row["NumericScale"],  0) : 0,  false,  false,  false,  schema.Columns.IndexOf("IsNullable") > - 1 ? BaseDataAccess.ToBoolOrDefault(row["IsNullable"],  !isKey) : !isKey,  schema.Columns.IndexOf("IsReadOnly") > - 1 ? BaseDataAccess.ToBoolOrDefault(row["IsReadOnly"],  false) : false,  isKey,  schema.Columns.IndexOf("IsAutoIncrement") > - 1 ? BaseDataAccess.ToBoolOrDefault(row["IsAutoIncrement"],  false) : false,  null,  null,  extra);
  }
}
/// <summary>
/// Adds stored-procedure output and return values to a multiple result, reading them from the
/// command's parameters with the connection's converter.
/// </summary>
class StoredProcResultSet: MultipleResultSet, EvdeFen.Sql.ISPResultSet {
  EvdeFen.Sql.SpParameterInfo[ ] outputParameters;
  ValueConverter converter;
  /// <summary>
  /// The base constructor executes the command before the output parameter list is built.
  /// </summary>
  public StoredProcResultSet( DbCommand command,  EvdeFen.Sql.QueryParameterCollection parameters,  BaseDataAccess access) : base(command, access) {
    outputParameters = BuildOutputParameters(parameters);
    if (access != null && access.Connection is WrappedDataConnection) {
      this.converter = ((WrappedDataConnection) access.Connection).BuildOptions();
    }
    else {
      this.converter = ValueConverter.Instance;
    }
  }
  public EvdeFen.Sql.SpParameterInfo[ ] GetOutputParameters() {
    return outputParameters;
  }
  public object GetOutputValue( string name,  int dataType) {
    // Looks the parameter up by name on the executed command and converts its value to the
    // requested code.
    return ConvertOutputValue(base.Command.Parameters[name].Value,  dataType);
  }
  public object GetReturnValue( int dataType) {
    object value = null;
    // If several parameters have the ReturnValue direction, the last one wins; with none, null is
    // converted.
    foreach (DbParameter parameter in base.Command.Parameters) {
      if (parameter.Direction == ParameterDirection.ReturnValue) {
        value = parameter.Value;
      }
    }
    return ConvertOutputValue(value,  dataType);
  }
  EvdeFen.Sql.SpParameterInfo[ ] BuildOutputParameters( EvdeFen.Sql.QueryParameterCollection parameters) {
    ItemList<EvdeFen.Sql.SpParameterInfo> infos = new ItemList<EvdeFen.Sql.SpParameterInfo>();
    if (parameters != null) {
      for (int index = 0; index < parameters.Size(); index++) {
        EvdeFen.Sql.QueryParameter parameter = parameters.Get(index);
        // Any parameter with a non-zero direction is listed, and its position is its index among
        // all parameters plus one. For parameters [input, output], the output gets position 2.
        // With no such parameters, an empty array comes back.
        if (parameter.GetDirection() != 0) {
          string name = parameter.GetName();
          int dataType = parameter.GetDataType();
          infos.Add(new EvdeFen.Sql.SpParameterInfo(index + 1,  name,  null,  null,  null,  name,  parameter.GetDirection(),  dataType,  2000,  2000,  SchemaSupport.GetDefaultScale(dataType),  true,  false,  BaseDataAccess.GetTypeNameForCode(dataType),  null,  null));
        }
      }
    }
    if (infos.Size() <= 0) {
      return new EvdeFen.Sql.SpParameterInfo[ ] {
      };
    }
    return infos.ToTypedArray( typeof( EvdeFen.Sql.ColumnInfo));
  }
  protected internal object ConvertOutputValue( object value,  int dataType) {
    // Code 16 returns the formatted string and -99 returns the raw value; any other code formats
    // the value, then parses it with that type's default scale.
    if (value is System.DateTime) {
      value = new DateValue(((System.DateTime) value));
    }
    if (dataType == 16) {
      return this.converter.FormatValue(value);
    }
    if (dataType ==  - 99) {
      return value;
    }
    string text = this.converter.FormatValue(value);
    return this.converter.ConvertValue(text,  dataType,  SchemaSupport.GetDefaultScale(dataType));
  }
}
/// <summary>
/// Stands in for a command that returns no rows: navigation always fails, there are no columns or
/// values, and only the affected count is kept until Close resets it to -1.
/// </summary>
class EmptyResultSet: EvdeFen.Sql.IResultSet {
  int rowsAffected = - 1;
  public EmptyResultSet( int affected) {
    this.rowsAffected = affected;
  }
  public bool Previous() {
    return false;
  }
  public bool Next() {
    return false;
  }
  public bool Absolute( int row) {
    return false;
  }
  public void Close() {
    this.rowsAffected = - 1;
  }
  public EvdeFen.Sql.ColumnInfo[ ] GetMetadata() {
    return new EvdeFen.Sql.ColumnInfo[ ] {
    };
  }
  public object GetValue( int index) {
    return null;
  }
  public object GetValue( int index,  int dataType) {
    return null;
  }
  public int GetColumnCount() {
    return 0;
  }
  public int GetRowsAffected() {
    return rowsAffected;
  }
  public void AddNextPageWatcher( EvdeFen.Sql.INextPageWatcher watcher) {
  }
}
}
