/*
 * Adapts the shared BaseDataAccess layer to a standard SQL connection, mainly by passing every
 * catalog, schema and table name through NormalizeIdentifier before the base metadata calls run.
 * Catalog and schema listing return empty arrays. Column, index and procedure-parameter lookups go
 * to the base after normalizing. Temp-table support builds a normalized table definition, can drop
 * an old copy first, and then creates or merges the table through SqlStatementHelper using the
 * source table's columns from GetColumns. The other overrides take the provider name from
 * connection properties, convert DateValue parameters, and read two identifier-case flags into
 * cloned rebuild settings.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text;
using EvdeFen.Sql;
using StatementType = EvdeFen.Sql.StatementType;

namespace App.Messaging {
  internal class SqlStandardConnection : BaseDataAccess {
    public SqlStandardConnection(IDataConnection connection) : base(connection) {
    }
    
    /// <summary>
    /// Runs the base setup first and then hands RebuildSettings to QueryProcessor, so every ensure
    /// call reapplies the current settings.
    /// </summary>
    protected internal override void EnsureConnection(bool serverSide) {
      base.EnsureConnection(serverSide);
      QueryProcessor.SetRebuildOptions(RebuildSettings);
    }
    
    /// <summary>
    /// Only checks that the connection is open and logs the call. The result is always a new empty
    /// array, never null, so callers can loop over it without a null check.
    /// </summary>
    public override string[] GetCatalogs() {
      EnsureOpen();
      LogWithProvider(BaseDataAccess.LogLevel, "Invoking getCatalogs()", null);
      return new string[]{};
    }
    
    /// <summary>
    /// The catalog is normalized before logging, so the log shows the normalized form. Like
    /// GetCatalogs, the result is always empty whatever the catalog.
    /// </summary>
    public override SchemaInfo[] GetSchemas(string catalog) {
      EnsureOpen();
      catalog = NormalizeIdentifier(catalog);
      LogWithProvider(BaseDataAccess.LogLevel, "Invoking getSchemas({0})", new string[]{catalog});
      return new SchemaInfo[]{};
    }
    
    /// <summary>
    /// All three name parts are normalized before the base lookup. CreateTempTable and
    /// MergeTempTable call this override, so their source names get the same treatment.
    /// </summary>
    public override ColumnInfo[] GetColumns(string catalog, string schema, string tableName) {
      catalog = NormalizeIdentifier(catalog);
      schema = NormalizeIdentifier(schema);
      tableName = NormalizeIdentifier(tableName);
      return base.GetColumns(catalog, schema, tableName);
    }
    
    /// <summary>
    /// Uses the same normalization as GetColumns, applied to all three parts before the base index
    /// lookup.
    /// </summary>
    public override IndexInfo[] GetIndexes(string catalog, string schema, string tableName) {
      catalog = NormalizeIdentifier(catalog);
      schema = NormalizeIdentifier(schema);
      tableName = NormalizeIdentifier(tableName);
      return base.GetIndexes(catalog, schema, tableName);
    }
    
    /// <summary>
    /// All three parts, including the procedure name, are normalized before the base call.
    /// </summary>
    public override SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedureName) {
      catalog = NormalizeIdentifier(catalog);
      schema = NormalizeIdentifier(schema);
      procedureName = NormalizeIdentifier(procedureName);
      
      return base.GetProcedureParameters(catalog, schema, procedureName);
    }
    
    /// <summary>
    /// Works on the copy returned by Clone(), so clearing flag 32 here never changes the caller's cfg
    /// object.
    /// </summary>
    public override ResultTable Transform(IResultSet resultSet, SqlTable tableDef, ResultOptions cfg) {
      ResultOptions qeConfig = cfg.Clone();
      // When both checks hold, bit 32 is cleared and the change is logged at TertiaryStatus. Any
      // other value of SchemaPolicy passes to the base unchanged.
      if (qeConfig.HasAction(1) && qeConfig.HasSchemaPolicy(32)) {
        // Only that one bit is touched: a SchemaPolicy of 33 becomes 1, and 32 becomes 0.
        qeConfig.SchemaPolicy &= (~32);
        LogMessage(BaseDataAccess.TertiaryStatus, "", "The column data type alteration is disabled.", null);
      }
      return base.Transform(resultSet, tableDef, qeConfig);
    }
    
    public override SqlTable CreateTempTable(SqlTable src, SqlTable target, bool remove) {
      // The target is read before any try block, so a null target throws NullReferenceException
      // without the wrapping below. Parentheses in the name become underscores before normalizing,
      // so a name such as "orders(a)" becomes "orders_a_".
      SqlTable tempTableDef = new SqlTable(NormalizeIdentifier(target.GetCatalog()), NormalizeIdentifier(target.GetSchema()), NormalizeIdentifier(ReplaceParentheses(target.GetName())));
      
      if (remove) {
        // The name built from the normalized definition is used both in the DROP statement and in
        // the failure log.
        string tempTableName = BuildTableName(tempTableDef);
        SqlParser dropTablePaser = new SqlParser(StringUtil.Format("DROP TABLE IF EXISTS {0}", tempTableName), null, StatementType.UNKNOWN);
        try {
          ExecuteAndClose(new SQLQuery(dropTablePaser, 1), null, 0);
        } catch (Exception ex) {
          LogWithProvider(BaseDataAccess.TertiaryStatus, "Unable to drop the temp table[{0}], error: {1}", new string[]{tempTableName, StringUtil.GetExceptionMessage(ex)});
        }
      }
      
      try {
        // Missing names are thrown inside the try, so they leave the method as the same wrapped
        // error as any other create failure.
        if (src == null || StringUtil.IsNullOrEmpty(src.GetName()) || tempTableDef == null || StringUtil.IsNullOrEmpty(tempTableDef.GetName())) {
          throw new Exception("Lack of the original table name or temp table name.");
        }
        
        // Columns come from the source table, not the target, and go through this class's
        // GetColumns override. A null or empty list stops creation.
        ColumnInfo[] srcCols = GetColumns(src.GetCatalog(), src.GetSchema(), src.GetName());
        if (srcCols == null || srcCols.Length < 1) {
          throw new Exception("Lack of the column information.");
        }
        
        SqlStatementHelper.CreateTempTable(this, tempTableDef, srcCols);
      } catch (Exception ex) {
        // The message uses the temp table's full name, or an empty string when there is no
        // definition.
        throw ErrorMessages6.CreateException(GetProviderName(), "Failed to create the temp table '{0}'. Error message: [{1}].",
                new object[]{(tempTableDef == null) ? "" : tempTableDef.GetFullName(),
                StringUtil.GetExceptionMessage(ex)});
      }
      
      // The returned definition holds the normalized name with parentheses already replaced.
      // Passing it to MergeTempTable keeps the two names the same.
      return tempTableDef;
    }
    
    public override void MergeTempTable(SqlTable src, SqlTable tempTableDef) {
      if (src == null || StringUtil.IsNullOrEmpty(src.GetName())
          || tempTableDef == null || StringUtil.IsNullOrEmpty(tempTableDef.GetName())) {
        // On failed validation, the literal "UNKNOWN" is reported for both table names instead of
        // reading them.
        throw ErrorMessages6.CreateException(GetProviderName(), "Failed to merge temp table '{0}' to table '{1}'. Error message: [{2}].", new object[]{"UNKNOWN", "UNKNOWN", "Both the source table name and the temp table name are required."});
      }
      
      ColumnInfo[] srcCols = null;
      Exception err = null;
      // Only normalization is applied here, not ReplaceParentheses, so the temp name is used as
      // passed in apart from normalizing.
      SqlTable destTabDef = new SqlTable(NormalizeIdentifier(tempTableDef.GetCatalog()), NormalizeIdentifier(tempTableDef.GetSchema()), NormalizeIdentifier(tempTableDef.GetName()));
      try {
        srcCols = this.GetColumns(src.GetCatalog(), src.GetSchema(), src.GetName());
      } catch (Exception ex) {
        err = ex;
      } finally {
        // The finally block throws whenever no columns were found, whether GetColumns threw or
        // returned nothing. It uses the caught error's message when there is one and the fixed
        // text otherwise.
        if (srcCols == null || srcCols.Length == 0) {
          string NullMessage = "Failed to retrieve the source table schema";
          throw ErrorMessages6.CreateException(GetProviderName(), "Failed to merge temp table '{0}' to table '{1}'. Error message: [{2}].", new object[]{src.GetFullName(), BuildTableName(destTabDef), ( err != null ? StringUtil.GetExceptionMessage(err) : NullMessage )});
        }
      }
      
      try {
        // The source table, its columns and the normalized destination go to SqlStatementHelper.
        // Any failure is rethrown with both table names.
        SqlStatementHelper.MergeIntoTable(this, src, srcCols, destTabDef);
      } catch (Exception ex) {
        throw ErrorMessages6.CreateException(GetProviderName(), "Failed to merge temp table '{0}' to table '{1}'. Error message: [{2}].", new object[]{src.GetFullName(), BuildTableName(destTabDef), StringUtil.GetExceptionMessage(ex)});
      }
    }
    
    protected internal override string GetProviderName() {
      // Falls back to "SQLStandardDriver" when the "providername" property is null or empty.
      string providerName = GetConnectionProperty("providername");
      return StringUtil.IsNullOrEmpty(providerName) ? "SQLStandardDriver" : providerName;
    }

    protected internal override ProviderBase CreateQueryProcessor(string providerName, string driverName, KeyValueMap<string, string> properties) {
      // Only providerName is used; driverName and properties are not read.
      return ProviderBase.CreateProvider(providerName);
    }

    protected override internal DdlTypeModifier CreateSqlModifier() {
      return null;
    }
            
    protected override internal string BuildConnectionString(KeyValueMap<string, string> properties) {
      return null;
    }

    /// <summary>
    /// Only DateValue values are converted, using StoreGmtDateTime. Null and every other value pass
    /// through as given, and type and rsIndex are not read.
    /// </summary>
    protected override internal object ConvertParameterValue(object value, int type, int rsIndex) {
      if (value is DateValue) {
        return BaseDataAccess.ConvertToDateTime((DateValue)value, StoreGmtDateTime);
      }
      return value;
    }
    
    protected override internal RebuildOptions CreateRebuildSettings() {
      // The base settings are cloned so the changes below don't alter the object the base
      // returned.
      RebuildOptions options = base.CreateRebuildSettings().Clone();
      
      string collateNoCase = GetConnectionProperty("StoresLowerCaseIdentifiers");
      string asColNames = GetConnectionProperty("StoresUpperCaseIdentifiers");
      
      // Each property is parsed with false given to StringUtil.ParseBool as its fallback value.
      options.SetStoresLowercaseIdentifiers(StringUtil.ParseBool(collateNoCase, false));
      options.SetStoresUpperCaseIdentifiers(StringUtil.ParseBool(asColNames, false));
      
      return options;
    }
    
    /// <summary>
    /// Null or empty input comes back unchanged. Otherwise each '(' and ')' becomes '_' and the
    /// length stays the same, so "t(1)" becomes "t_1_".
    /// </summary>
    private string ReplaceParentheses(string s) {
      if (StringUtil.IsNullOrEmpty(s)) {
        return s;
      }
      
      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < s.Length; i++) {
        char c = s[i];
        if (c == '(' || c == ')') {
          sb.Append('_');
        } else {
          sb.Append(c);
        }
      }
      
      return sb.ToString();
    }
  }
}
