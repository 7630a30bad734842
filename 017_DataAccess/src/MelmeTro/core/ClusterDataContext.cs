/*
 * Wraps another IDataAccess (the "next" layer) and forwards the interface calls to it, adding a
 * failover retry when built with a cluster connection. In that mode, most forwarding methods catch
 * an exception from the next layer and pass it to ClusterDataConnection.DoSwitchServers. If
 * DoSwitchServers returns true, the method reconnects the next layer and repeats the call once; if
 * it returns false, the exception is thrown again. Without a cluster connection, those calls go
 * straight through. Disconnect, Reset, GetDbOption and the relational lookups never retry.
 */
using System;
using EvdeFen.Sql;

namespace MelmeTro.core {
    public class ClusterDataContext : IDataAccess, IRelationalDataAccess {
        /// <summary>
        /// _clusterConnection stays null unless the connection given to the constructor is a
        /// ClusterDataConnection, and any other connection type is otherwise ignored. Each
        /// forwarding method uses that null check to choose between the retry path and plain
        /// forwarding. Only GetDbOption, Disconnect, Reset and the relational methods test _next
        /// for null, so the other methods need a non-null next.
        /// </summary>
        ClusterDataConnection _clusterConnection = null;IDataAccess _next = null;public ClusterDataContext( ICoreConnection connection, IDataAccess next ) {_next = next;if (connection is ClusterDataConnection) {_clusterConnection = (ClusterDataConnection)connection;}}
public DbOption GetDbOption() {
   // With no next layer this returns null rather than throwing. A failure here is never retried.
   return (_next == null) ? null: _next.GetDbOption();
}
 
// Get the next data access object for delegation
public IDataAccess GetNext() {
    return (IDataAccess)_next;
}
 
 // ---------------- IDataAccess interface ----
 
public int GetIsolationLevel() {
    // This method sets the pattern that the following methods repeat. There is one attempt, and
    // after a true answer from DoSwitchServers there is exactly one more. An exception thrown by
    // the second attempt is not caught, so it reaches the caller.
    int ret = 0;
    if (_clusterConnection != null) {
        try {
            ret = _next.GetIsolationLevel();
        } catch (Exception e) {
            // DoSwitchServers sees both the exception and the next layer and decides whether a
            // retry is allowed. On false, the original exception goes to the caller.
            if (!_clusterConnection.DoSwitchServers(e, _next)) {
                throw e;
            }
            // The next layer is disconnected and connected again before the retry. That way the
            // repeated call runs on a connection opened after the switch decision, not on the one
            // that just failed.
            _next.Disconnect(); _next.Connect();
            ret = _next.GetIsolationLevel();
        }
    } else {
        ret = _next.GetIsolationLevel();
    }
    return ret;
}
 
public bool GetAutoCommit() {
    bool ret = false;
    if (_clusterConnection != null) {
        try { 
            ret = _next.GetAutoCommit();
        } catch (Exception e) {
            if (!_clusterConnection.DoSwitchServers(e, _next)) {
                throw e;
            }
            _next.Disconnect(); _next.Connect();
            ret = _next.GetAutoCommit();
        }
    } else {
        ret = _next.GetAutoCommit();
    }
    return ret;
}

public CatalogInfo[] GetCatalogs() {
    // The result is held as Object and cast on return. A null from the next layer stays null, for
    // example when a catalog list is absent.
    Object ret = null;
    if (_clusterConnection != null) {
        try {
            ret = _next.GetCatalogs();
        } catch (Exception e) {
            if (!_clusterConnection.DoSwitchServers(e, _next)) {
                throw e;
            }
            _next.Disconnect(); _next.Connect();
            ret = _next.GetCatalogs();
        }
    } else {
        ret = _next.GetCatalogs();
    }
    return (CatalogInfo[]) ret;
}
 
public SchemaInfo[] GetSchemas(String catalog) {
    Object ret = null;
    if (_clusterConnection != null) {
        try {
            ret = _next.GetSchemas(catalog);
        } catch (Exception e) {
            if (!_clusterConnection.DoSwitchServers(e, _next)) {
                throw e;
            }
            _next.Disconnect(); _next.Connect();
            ret = _next.GetSchemas(catalog);
        }
    } else {
        ret = _next.GetSchemas(catalog);
    }
    return (SchemaInfo[]) ret;
}
 
/// <summary>
/// The catalog, schema and name filters pass through unchanged. This layer neither interprets nor
/// checks them.
/// </summary>
public TableInfo[] GetTables(String catalog, String schema, String table) {
    Object ret = null;
    if (_clusterConnection != null) {
        try {
            ret = _next.GetTables(catalog, schema, table);
        } catch (Exception e) {
            if (!_clusterConnection.DoSwitchServers(e, _next)) {
                throw e;
            }
            _next.Disconnect(); _next.Connect();
            ret = _next.GetTables(catalog, schema, table);
        }
    } else {
        ret = _next.GetTables(catalog, schema, table);
    }
    return (TableInfo[]) ret;
}
 
public TableInfo[] GetViews(String catalog, String schema, String view) {
    Object ret = null;
    if (_clusterConnection != null) {
        try {
            ret = _next.GetViews(catalog, schema, view);
        } catch (Exception e) {
            if (!_clusterConnection.DoSwitchServers(e, _next)) {
                throw e;
            }
            _next.Disconnect(); _next.Connect();
            ret = _next.GetViews(catalog, schema, view);
        }
    } else {
        ret = _next.GetViews(catalog, schema, view);
    }
    return (TableInfo[]) ret;
}
 
public ColumnInfo[] GetColumns(String catalog, String schema, String table) {
    Object ret = null;
    if (_clusterConnection != null) {
        try {
            ret = _next.GetColumns(catalog, schema, table);
        } catch (Exception e) {
            if (!_clusterConnection.DoSwitchServers(e, _next)) {
                throw e;
            }
            _next.Disconnect(); _next.Connect();
            ret = _next.GetColumns(catalog, schema, table);
        }
    } else {
        ret = _next.GetColumns(catalog, schema, table);
    }
    return (ColumnInfo[]) ret;
}
 
public IndexInfo[] GetIndexes(String catalog, String schema, String table) {
    Object ret = null;
    if (_clusterConnection != null) {
        try {
            ret = _next.GetIndexes(catalog, schema, table);
        } catch (Exception e) {
            if (!_clusterConnection.DoSwitchServers(e, _next)) {
                throw e;
            }
            _next.Disconnect(); _next.Connect();
            ret = _next.GetIndexes(catalog, schema, table);
        }
    } else {
        ret = _next.GetIndexes(catalog, schema, table);
    }
    return (IndexInfo[]) ret;
}
 
public SpInfo[] GetProcedures(String catalog, String schema, String procedure) {
    Object ret = null;
    if (_clusterConnection != null) {
        try {
            ret = _next.GetProcedures(catalog, schema, procedure);
        } catch (Exception e) {
            if (!_clusterConnection.DoSwitchServers(e, _next)) {
                throw e;
            }
            _next.Disconnect(); _next.Connect();
            ret = _next.GetProcedures(catalog, schema, procedure);
        }
    }  else {
        ret = _next.GetProcedures(catalog, schema, procedure);
    }
    return (SpInfo[])ret;
}
 
public SpParameterInfo[] GetProcedureParameters(String catalog, String schema, String procedure) {
    Object ret = null;
    if (_clusterConnection != null) {
        try {
            ret = _next.GetProcedureParameters(catalog, schema, procedure);
        } catch (Exception e) {
            if (!_clusterConnection.DoSwitchServers(e, _next)) {
                throw e;
            }
            _next.Disconnect(); _next.Connect();
            ret = _next.GetProcedureParameters(catalog, schema, procedure);
        }
    } else {
            ret = _next.GetProcedureParameters(catalog, schema, procedure);
    }
    return (SpParameterInfo[])ret;
}
 
/// <summary>
/// Preparing is retried like any metadata call, and the IResultSet returned by the surviving
/// attempt goes to the caller.
/// </summary>
public IResultSet PrepareQuery(SQLQuery sqlQuery) {
    Object ret = null;
    if (_clusterConnection != null) {
        try {
            ret = _next.PrepareQuery(sqlQuery);
        } catch (Exception e) {
            if (!_clusterConnection.DoSwitchServers(e, _next)) {
                throw e;
            }
            _next.Disconnect(); _next.Connect();
            ret = _next.PrepareQuery(sqlQuery);
        }
    } else {
        ret = _next.PrepareQuery(sqlQuery);
    }
    return (IResultSet) ret;
}
 
/// <summary>
/// commandParameters and behavior go to the retry exactly as they reached the first attempt. The
/// retried execution therefore sees the same inputs on the new connection.
/// </summary>
public IResultSet ExecuteQuery(SQLQuery sqlQuery, QueryParameterCollection commandParameters, int behavior) {
    Object ret = null;
    if (_clusterConnection != null) {
        try {
            ret = _next.ExecuteQuery(sqlQuery, commandParameters, behavior);
        } catch (Exception e) {
            if (!_clusterConnection.DoSwitchServers(e, _next)) {
                throw e;
            }
            _next.Disconnect(); _next.Connect();
            ret = _next.ExecuteQuery(sqlQuery, commandParameters, behavior);
        }
    } else {
        ret = _next.ExecuteQuery(sqlQuery, commandParameters, behavior);
    }
    return (IResultSet) ret;
}
 
/// <summary>
/// Unlike the other retry paths, this one calls Disconnect and then TestConnection again, with no
/// Connect in between. Any reconnect is left to the next layer's TestConnection.
/// </summary>
public void TestConnection() {
    if (_clusterConnection != null) {
        try {
            _next.TestConnection();
        } catch (Exception e) {
            if (!_clusterConnection.DoSwitchServers(e, _next)) {
                throw e;
            }
            _next.Disconnect(); _next.TestConnection();
        }
    } else {
        _next.TestConnection();
    }
}
 
/// <summary>
/// When the first Connect fails and a switch is allowed, the next layer is disconnected before
/// connecting again. A partly opened connection is closed before the second attempt.
/// </summary>
public void Connect() {
    if (_clusterConnection != null) {
        try {
            _next.Connect();
        } catch (Exception e) {
            if (!_clusterConnection.DoSwitchServers(e, _next)) {
                throw e;
            }
            _next.Disconnect(); _next.Connect();
        }
    } else {
        _next.Connect();
    }
}
 
/// <summary>
/// No failover here, and a null next layer is tolerated. The same applies to Reset.
/// </summary>
public void Disconnect() {
    if (_next != null) {
        _next.Disconnect();
    }
}

public void Reset() {
    if (_next != null) {
        _next.Reset();
    }
}

/// <summary>
/// The auto-commit setting is applied again after reconnecting, so the new connection receives the
/// value the caller asked for.
/// </summary>
public void SetAutoCommit(bool commitOption) {
    if (_clusterConnection != null) {
        try {
            _next.SetAutoCommit(commitOption);
        } catch (Exception e) {
            if (!_clusterConnection.DoSwitchServers(e, _next)) {
                throw e;
            }
            _next.Disconnect(); _next.Connect();
            _next.SetAutoCommit(commitOption);
        }
    } else {
        _next.SetAutoCommit(commitOption);
    }
}
 
/// <summary>
/// Transaction calls use the same single retry. Each one is repeated on the reconnected next layer
/// with no extra state carried over from the failed attempt.
/// </summary>
public void BeginTransaction() {
    if (_clusterConnection != null) {
        try {
            _next.BeginTransaction();
        } catch (Exception e) {
            if (!_clusterConnection.DoSwitchServers(e, _next)) {
                throw e;
            }
            _next.Disconnect(); _next.Connect();
            _next.BeginTransaction();
        }
    } else {
        _next.BeginTransaction();
    }
}
 
public void CommitTransaction() {
    if (_clusterConnection != null) {
        try {
            _next.CommitTransaction();
        } catch (Exception e) {
            if (!_clusterConnection.DoSwitchServers(e, _next)) {
                throw e;
            }
            _next.Disconnect(); _next.Connect();
            _next.CommitTransaction();
        }
    } else {
        _next.CommitTransaction();
    }
}
 
public void RollbackTransaction() {
    if (_clusterConnection != null) {
        try {
            _next.RollbackTransaction();
        } catch (Exception e) {
            if (!_clusterConnection.DoSwitchServers(e, _next)) {
                throw e;
            }
            _next.Disconnect(); _next.Connect();
            _next.RollbackTransaction();
        }
    } else {
        _next.RollbackTransaction();
    }
}

/// <summary>
/// The level number is forwarded unchanged on both attempts. This layer does not check its range.
/// </summary>
public void SetIsolationLevel(int level) {
    if (_clusterConnection != null) {
        try {
            _next.SetIsolationLevel(level);
        } catch (Exception e) {
            if (!_clusterConnection.DoSwitchServers(e, _next)) {
                throw e;
            }
            _next.Disconnect(); _next.Connect();
            _next.SetIsolationLevel(level);
        }
    } else {
        _next.SetIsolationLevel(level);
    }
}
 
public void CancelQuery() {
}

/// <summary>
/// The relational lookups take no part in failover. They work only when the next layer also
/// implements IRelationalDataAccess and return null otherwise. For example, a plain IDataAccess
/// next layer gives null here rather than an exception.
/// </summary>
public IResultSet GetRelationalCatalogs(String catalogName) {
    Object ret = null;
    if(_next is IRelationalDataAccess) {
        ret = ((IRelationalDataAccess)_next).GetRelationalCatalogs(catalogName);
    } else {
        ret = null;
    }
    return (ret as IResultSet);
}

public IResultSet GetRelationalUsers(String userName) {
    Object ret = null;
    if(_next is IRelationalDataAccess) {
        ret = ((IRelationalDataAccess)_next).GetRelationalUsers(userName);
    } else {
        ret = null;
    }
    return (IResultSet)ret;
}

/// <summary>
/// keyType is forwarded unchanged. The "as" cast returns null both when the next layer lacks
/// relational support and when it returns null.
/// </summary>
public ForeignKeyInfo[] GetForeignKeys(String catalog, String schema, String table, int keyType) {
    Object ret = null;
    if(_next is IRelationalDataAccess) {
        ret = ((IRelationalDataAccess)_next).GetForeignKeys(catalog, schema, table, keyType);
    } else {
        ret = null;
    }
    return (ret as ForeignKeyInfo[]);
}

    }
  
}
