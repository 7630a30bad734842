/*
 * Implements an upgrade step for a status table, checking stored columns against a fixed
 * six-column schema and dropping the target table in Finish. Bind returns a configured instance,
 * and the connection, data access and table it sets are what Replicate, ReadField and Finish later
 * use. Replicate looks up a row for the batch's table name and wraps it in an ExpressionContext.
 * ReadField then answers each named value, either from that row by position or from the connection
 * and batch.
 */
using System;


using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
  sealed class StatusTableCache : UpgradeStep
  {
    /// <summary>
    /// ReadField reads host, port, type, data and timestamp from args.Values at indexes 1 to 5,
    /// matching their positions here, so reordering these entries changes which value each name
    /// returns.
    /// </summary>
    static ColumnInfo[] Schema = new ColumnInfo[] {
      new ColumnInfo(1, "user_name", "uname", "string", "user_name", "username or NULL", null, 16, 250, -1, -1, false, false, false, true, true, false, false, null, null, null),
      new ColumnInfo(2, "host", "host", "string", "host", "source address", null, 6, 20, -1, -1, false, false, false, true, true, false, false, null, null, null),
      new ColumnInfo(3, "port", "port", "int", "port", "source port", null, 6, 20, -1, -1, false, false, false, true, true, false, false, null, null, null),
      new ColumnInfo(4, "type", "typ", "string", "type", "access type (melmetro, odata, soap)", null, 16, 1, -1, -1, false, false, false, true, true, false, false, null, null, null),
      new ColumnInfo(5, "data", "data", "string", "data", "source dataset", null, 16, 4000, -1, -1, false, false, false, true, true, false, false, null, null, null),
      new ColumnInfo(6, "timestamp", "timestamp", "timestamp", "timestamp", "when the access occured", null, 11, 11, 10, 0, false, false, false, true, true, false, false, null, null, null)
    };

    private CacheOptions options;

    /// <summary>
    /// True only when the manager's first step is an instance of this class.
    /// </summary>
    public override bool IsCurrent()
    {
      var upgrade = StatusTableUpgradeManager.GetFirstStep();
      return upgrade is StatusTableCache;
    }

    public override bool ColumnsMatch( ColumnInfo[] columns)
    {
      return UpgradeStep.ColumnsEqual(Schema, columns);
    }

    /// <summary>
    /// Returns a new instance rather than changing this one, so the unbound instance keeps empty
    /// fields.
    /// </summary>
    public override UpgradeStep Bind(

      EvdeFenConnection connection,
      IDataAccess access,
      SqlTable statusTable,
      CacheOptions cacheOptions
      )
    {
      return new StatusTableCache()
      {
        upgradeConnection = connection,
        upgradeDataAccess = access,
        targetTable = statusTable,
        options = cacheOptions
      };
    }

    public override void Finish()
    {
      App.Messaging.TableHelper.DropTable(upgradeDataAccess, targetTable);
    }

    override public ExpressionContext Replicate(
      SqlReplicateStatement batch,
      string schemaName,
      string tableName
      )
    {
      // The query text comes from substituting the schema's column key and the target table's full
      // name into the resource format.
      var tablename = Utilities.FormatString(Resources.TableNeedsUpgrade, new string[] { UpgradeStep.BuildColumnKey(Schema), targetTable.GetFullName() });
      var collection = new QueryParameterCollection();
      collection.Add(new QueryParameter("@data", 16, batch.GetTable().GetName()));
      var args = UpgradeStep.QueryValues(upgradeDataAccess, tablename, collection) as object[];
      // A result that is null, or not an object array, means no usable row, so Replicate also
      // returns null.
      if (args == null)
        return null;

      var param = new ExpressionContext(Schema, args);
      param.SetNegatedCondition(this);
      param.SetReplicateStatement(batch);
      return param;
    }


    public override object ReadField(string name, ExpressionContext args)
    {
      
      // "user_name" builds a key from the batch key plus the connection string and driver options,
      // while "uname" returns the batch key alone; "id" yields null and any unlisted name throws.
      switch (name)
      {
        case "user_name":
          {
            var connectionString = CacheLoader.BuildConnectionString(upgradeConnection);
            var driverOptions = CacheLoader.ResolveDriverOptions(upgradeConnection);
            return CacheLoader.BuildCacheKey(RemoveCache(args.GetReplicateStatement()), connectionString, driverOptions);
          }
        case "uname":
          {
            return RemoveCache(args.GetReplicateStatement());
          }
        case "typ":
          {
            return CacheLoader.BuildConnectionString(upgradeConnection);
          }
        case "source":
          {
            return CacheLoader.ResolveDriverOptions(upgradeConnection);
          }
        case "command":
          {
            return GetCommandString(args.GetReplicateStatement());
          }
        case "host":
          {
            return args.Values[1];
          }
        case "port":
          {
            return args.Values[2];
          }
        case "type":
          {
            return args.Values[3];
          }
        case "data":
          {
            return args.Values[4];
          }
        case "timestamp":
          {
            return args.Values[5];
          }
        case "id":
          {
            return null;
          }
        default:
          {
            throw new Exception("Unknown param");
          }
      }
    }
    /// <summary>
    /// An option value that is a string wins; otherwise a hash is computed from a clone whose cache
    /// options are cleared, so those options do not change the hash.
    /// </summary>
    private static string RemoveCache(SqlReplicateStatement batch)
    {
      var key = CacheLoader.ExtractOptionValue(batch.GetOptions()) as string;
      if (key != null)
        return key;

      SqlReplicateStatement batchExeCpy = ((SqlReplicateStatement)batch.Clone());
      batchExeCpy.SetOptions(new SqlCollection<SqlCacheOption>());
      var sql = CacheLoader.ComputeStatementHash(batchExeCpy) as string;
      return sql;
    }

    /// <summary>
    /// Options are cleared on a clone before the SQL is built and normalized, so the passed batch
    /// keeps its own options.
    /// </summary>
    private static string GetCommandString(SqlReplicateStatement batch)
    {
      SqlReplicateStatement batchExeCpy = ((SqlReplicateStatement)batch.Clone());
      batchExeCpy.SetOptions(new SqlCollection<SqlCacheOption>());
      var sql = CacheLoader.NormalizeKey(CacheLoader.BuildSql(batchExeCpy));
      return sql as string;
    }
  }
}
