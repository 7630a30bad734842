/*
 * Holds process-wide data access settings and builds the layered data access object for a
 * connection. The static constructor runs once before first use: it fills StatementTypes with
 * statement keys mapped to handler types and configures OptionBuilder with date formats,
 * normalization, query evaluation and slicing options. CreateDataAccess then stacks wrapper
 * layers, each taking the previous one as its inner layer.
 */
using System;

using EvdeFen.Sql;

namespace App.Messaging {
  internal class DataAccessRegistry {

    public static KeyValueMap<string, Type> StatementTypes;
    public static KeyValueMap<string, Type> AdditionalStatementTypes;
    public static DbOptionBuilder OptionBuilder;
    public static DbOptionBuilder AppConfig { get { return OptionBuilder; } }

    static DataAccessRegistry() {
      StatementTypes = new KeyValueMap<string, Type>();
      // Left null here, so any reader of this field must check it before use.
      AdditionalStatementTypes = null;
      OptionBuilder = new DbOptionBuilder();
      OptionBuilder.Config(DbOptions.PreferredDateFormats, new String[]{
        "yyyyMMddHHmmss", "yyyyMMddHHmm", "yyyyMMddHHzzzz", "yyyyMMddHHmmsszzz", "yyyyMMdd", "yyyy-MM-dd HH:mm:ss"
      });
      OptionBuilder.Config(DbOptions.NormalizationOptions, NormalizationOption.DEFAULT_NORMALIZATIONS);
      OptionBuilder.Config(DbOptions.SQLCapabilityCriteria, QueryEvaluator.PartialCriteria);
      OptionBuilder.Config(DbOptions.QueryEvaluation, typeof(FilterStatementHandler));
      OptionBuilder.Config(DbOptions.UseNewResultSetPolicy, true);
      OptionBuilder.Config(DbOptions.QuerySlicer, new BrandColumnRegistry());

      // Each statement kind has one entry under a shared dotted prefix, and the DELETE entry
      // points at ResultDataRequest.
      StatementTypes.Add("MELMETRO.DRABEDEXADOOPS.SELECT", typeof(GMOMakeShopSelect));
      StatementTypes.Add("MELMETRO.DRABEDEXADOOPS.INSERT", typeof(GMOMakeShopInsert));
      StatementTypes.Add("MELMETRO.DRABEDEXADOOPS.UPDATE", typeof(GMOMakeShopUpdate));
      StatementTypes.Add("MELMETRO.DRABEDEXADOOPS.DELETE", typeof(ResultDataRequest));
      StatementTypes.Add("MELMETRO.DRABEDEXADOOPS.TESTCONNECTION", typeof(GMOMakeShopTestConnection));
      StatementTypes.Add("MELMETRO.DRABEDEXADOOPS.EXECUTEOPERATION", typeof(OperationRouter));
    }

    public static IDataAccess CreateDataAccess(IDataConnection connection, DataAccessOptions options) {
      // Only EnhancedQuery adds the ExecutionModel layer between the schema cache layer and the
      // delegating layer; any other value builds the same stack without it.
      if (options == DataAccessOptions.EnhancedQuery) {
        // The innermost layer gets null as its inner layer, which ends the chain; callers receive
        // the outermost BrandFilterProvider.
        IDataAccess dataaccess = new ScriptConnection(connection, null);
        IDataAccess dataaccess2 = new SchemaCacheConnection(connection, dataaccess);
        IDataAccess dataaccess3 = new ExecutionModel(connection, dataaccess2);
        IDataAccess dataaccess4 = new DelegatingDataAccess(connection, dataaccess3);
        IDataAccess coreModule = new BrandFilterProvider(connection, dataaccess4);

        return coreModule;
      }

      IDataAccess _dataaccess = new ScriptConnection(connection, null);
      IDataAccess _dataaccess2 = new SchemaCacheConnection(connection, _dataaccess);
      IDataAccess dataaccess4_ = new DelegatingDataAccess(connection, _dataaccess2);
      IDataAccess _coreModule_ = new BrandFilterProvider(connection, dataaccess4_);

      return _coreModule_;
    }
  }
}
