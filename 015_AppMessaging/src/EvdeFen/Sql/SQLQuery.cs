/*
 * Wraps a parsed query with its command type, an optional prepared result set, a settings map, and
 * query and batch identifiers. Without a usable query id, one is drawn from a counter shared by
 * all instances.
 */
using System;


namespace EvdeFen.Sql
{
  public class SQLQuery
  {
    private readonly SqlParser _query;
    private readonly int _commandType;
    private IResultSet _preparedResults;
    private App.Messaging.KeyValueMap<string, object> _settings;
    private string _queryId = "";
    private string _batchId = "";
    /// <summary>
    /// Shared across all instances and threads; read and advanced only under SyncObj.
    /// </summary>
    private static int QUERYINDEX = 0;
    private static Object SyncObj = new Object();

    public SQLQuery(SqlParser query, int commandType)
    {
      _query = query;
      _commandType = commandType;
      _queryId = GenerateQueryId();
    }

    public SQLQuery(SqlParser query, int commandType, string queryId)
    {
      _query = query;
      _commandType = commandType;
      // A null or empty id falls back to a generated one.
      if (queryId != null && queryId.Length > 0)
      {
        _queryId = queryId;
      }
      else
      {
        _queryId = GenerateQueryId();
      }
    }

    public SQLQuery(SqlParser query, int commandType, string queryId,
        string batchId)
    {
      _query = query;
      _commandType = commandType;
      // Stored as given, possibly null; the other constructors leave it empty.
      _batchId = batchId;
      if (queryId != null && queryId.Length > 0)
      {
        _queryId = queryId;
      }
      else
      {
        _queryId = GenerateQueryId();
      }
    }

    public SqlParser GetQuery()
    {
      return _query;
    }

    public int GetCommandType()
    {
      return _commandType;
    }

    public IResultSet GetPreparedResult()
    {
      return _preparedResults;
    }

    public void SetPrepared(IResultSet rs)
    {
      _preparedResults = rs;
    }

    public void SetSettings(App.Messaging.KeyValueMap<string, object> settings)
    {
      _settings = settings;
    }

    public App.Messaging.KeyValueMap<string, object> GetSettings()
    {
      return _settings;
    }

    /// <summary>
    /// True once SetPrepared received a non-null result set; SetPrepared(null) makes it false
    /// again.
    /// </summary>
    public bool IsPrepared()
    {
      return _preparedResults != null;
    }

    public string GetQueryId()
    {
      return _queryId;
    }

    public string GetBatchId()
    {
      return _batchId;
    }

    private string GenerateQueryId()
    {
      lock (SyncObj)
      {
        // The id is the value before the increment, with a wrap at 32767: that call returns
        // "32767", resets to 0 and increments to 1. After the first cycle, ids therefore run from
        // 1 to 32767, and "0" is issued only once.
        int tempId = QUERYINDEX;

        if (QUERYINDEX >= 32767)
        {
          QUERYINDEX = 0;
        }
        QUERYINDEX++;

        return Convert.ToString((object)tempId);
      }
    }
  }
}
