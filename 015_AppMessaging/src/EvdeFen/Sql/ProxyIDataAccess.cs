using System.Linq;


namespace EvdeFen.Sql
{
  /// <summary>
  /// A base class providing the ability to easily create an IDataAccess proxy.
  /// This class basically passes all calls to the underlying IDataAccess class.
  /// And IDataAccess proxy can be created by manually deriving from this class
  /// and overriding only very selected methodss.
  /// </summary>
  public abstract class ProxyIDataAccess : IDataAccess
  {
    /// <summary>
    /// The instance of IDataAccess to which all method calls are passed to.
    /// </summary>
    protected IDataAccess _next;

    /// <summary>
    /// Constructs an instance of the ProxyIDataAccess using the specified IDataAccess this
    /// ProxyIDataAccess instance delegates all calls to.
    /// </summary>
    /// <param name="connection">The IDataConnection instance which invoked this IDataAcccess</param>
    /// <param name="next">The next IDataAccess instance in the chain.</param>
    public ProxyIDataAccess(IDataConnection connection, IDataAccess next)
    {
      // The connection argument is not stored; only the next instance in the chain is kept.
      _next = next;
    }

    /// <summary>
    /// Returns the database options for the connection.
    /// </summary>
    /// <returns>
    /// The database options associated with this connection.
    /// </returns>
    public virtual DbOption GetDbOption()
    {
      if (_next != null)
      {
        return _next.GetDbOption();
      }

      return null;
    }

    /// <summary>
    /// Returns whether the updates made on the connection are committed or not.
    /// </summary>
    /// <returns>
    /// The updates made on the connection are committed or not.
    /// </returns>
    public virtual bool GetAutoCommit()
    {
      if (_next != null)
      {
        return _next.GetAutoCommit();
      }

      return true;
    }

    /// <summary>
    /// Sets whether the updates made on the connection are committed or not.
    /// </summary>
    /// <param name="commitOption">If true updates will be committed
    /// automatically. If false updates will not be committed and the user will
    /// have to commit or rollback the updates.</param>
    public virtual void SetAutoCommit(bool commitOption)
    {
      if (_next != null)
      {
        _next.SetAutoCommit(commitOption);
      }
    }

    /// <summary>
    /// Starts a transaction.
    /// </summary>
    public virtual void BeginTransaction()
    {
      if (_next != null)
      {
        _next.BeginTransaction();
      }
    }

    /// <summary>
    /// Commit the transaction.
    /// </summary>
    public virtual void CommitTransaction()
    {
      if (_next != null)
      {
        _next.CommitTransaction();
      }
    }

    /// <summary>
    /// Rollback the transaction.
    /// </summary>
    public virtual void RollbackTransaction()
    {
      if (_next != null)
      {
        _next.RollbackTransaction();
      }
    }

    /// <summary>
    /// Return the isolation level used for transactions on the connection.
    /// </summary>
    /// <returns>
    /// Currently set isolation level.
    /// </returns>
    public virtual int GetIsolationLevel()
    {
      if (_next != null)
      {
        return _next.GetIsolationLevel();
      }

      return 0;
    }

    /// <summary>
    /// Sets the isolation level used for transactions on the connection.
    /// </summary>
    /// <param name="level">The isolation level to use for subsequent transactions.
    /// </param>
    public virtual void SetIsolationLevel(int level)
    {
      if (_next != null)
      {
        _next.SetIsolationLevel(level);
      }
    }

    /// <summary>
    /// Resets state information. Will be called to indicate
    /// no further calls to this instance.
    /// </summary>
    public virtual void Reset()
    {
    }

    /// <summary>
    /// Return the list of catalogs within DrabeDex.
    /// </summary>
    /// <returns>
    /// A list of catalog.
    /// </returns>
    public virtual string[] GetCatalogs()
    {
      return (_next == null ? new string[0] : _next.GetCatalogs());
    }

    /// <summary>
    /// Return the metadata for the schemas.
    /// This method returns an array of SchemaInfo.
    /// </summary>
    /// <param name="catalog">
    /// A String parameter that contains the name for the catalog to list the schemas of.
    /// </param>
    /// <returns>
    /// A array of SchemaInfo
    /// </returns>
    public virtual SchemaInfo[] GetSchemas(string catalog)
    {
      return _next == null ? new SchemaInfo[0] : _next.GetSchemas(catalog);
    }

    /// <summary>
    /// Return the metadata for the tables.
    /// This methods returns an array of TableInfo.
    /// </summary>
    /// <param name="catalog">
    /// A String parameter that contains the name for the catalog to list the tables of.
    /// If the catalog name is null, this method will list all columns of all catalogs.
    /// If the catalog name is an empty string, this method will list only columns for which no catalog is defined.
    /// </param>
    /// <param name="schema">
    /// A String parameter that contains the name for the schema to list the tables of.
    /// If the schema name is null, all schemas for a catalog will be listed.
    /// If the schema name is an empty string only the tables of the default schema will be listed.
    /// </param>
    /// <param name="table">
    /// A String parameter that a pattern that is matched against tabel names.
    /// </param>
    /// <returns>
    /// A array of TableInfo
    /// </returns>
    public virtual TableInfo[] GetTables(string catalog, string schema,
        string table)
    {
      return _next == null ? new TableInfo[0] : _next.GetTables(catalog, schema,
          table);
    }

    /// <summary>
    /// Return the metadata for the views.
    /// This methods returns an array of TableInfo.
    /// </summary>
    /// <param name="catalog">
    /// A String parameter that contains the name for the catalog to list the views of.
    /// If the catalog name is null, this method will list all columns of all catalogs.
    /// If the catalog name is an empty string, this method will list only columns for which no catalog is defined.
    /// </param>
    /// <param name="schema">
    /// A String parameter that contains the name for the schema to list the views of.
    /// If the schema name is null, all schemas for a catalog will be listed.
    /// If the schema name is an empty string only the views of the default schema will be listed.
    /// </param>
    /// <param name="view">
    /// A String parameter that a pattern that is matched against view names.
    /// </param>
    /// <returns>
    /// A array of TableInfo
    /// </returns>
    public virtual TableInfo[] GetViews(string catalog, string schema,
        string view)
    {
      return _next == null ? new TableInfo[0] : _next.GetViews(catalog, schema,
          view);
    }

    /// <summary>
    /// Return the metadata for the columns of the tables.
    /// This methods returns an array of ColumnInfo
    /// </summary>
    /// <param name="catalog">
    /// A String parameter that contains the name for the catalog to list the columns of.
    /// If the catalog name is null, all catalogs will be listed.
    /// If the catalog name is an empty string only the tables of the default catalog will be listed.
    /// </param>
    /// <param name="schema">
    /// A String parameter that contains the name for the schema to list the columns of.
    /// If the schema name is null, all schemas for a catalog will be listed.
    /// If the schema name is an empty string only the tables of the default schema will be listed.
    /// </param>
    /// <param name="table">
    /// A String parameter that contains the name for the table to list the columns of.
    /// If the table name is null, all tables for a catalog and schema will be listed.
    /// </param>
    /// <returns>
    /// A array of ColumnInfo
    /// </returns>
    public virtual ColumnInfo[] GetColumns(string catalog, string schema,
        string table)
    {
      return _next == null ? new ColumnInfo[0] : _next.GetColumns(catalog,
          schema, table);
    }

    /// <summary>
    /// Return the metadata for the indexes of the tables.
    /// This methods returns an array of IndexInfo.
    /// </summary>
    /// <param name="catalog">
    /// A String parameter that contains the name for the catalog to list the indexes of.
    /// If the catalog name is null, all catalogs will be listed.
    /// If the catalog name is an empty string only the tables of the default catalog will be listed.
    /// </param>
    /// <param name="schema">
    /// A String parameter that contains the name for the schema to list the indexes of.
    /// If the schema name is null, all schemas for a catalog will be listed.
    /// If the schema name is an empty string only the tables of the default schema will be listed.
    /// </param>
    /// <param name="table">
    /// A String parameter that contains the name for the table to list the indexes of.
    /// If the table name is null, all tables for a catalog and schema will be listed.
    /// </param>
    /// <returns>
    /// A array of IndexInfo
    /// </returns>
    public virtual IndexInfo[] GetIndexes(string catalog, string schema,
        string table)
    {
      return _next == null ? new IndexInfo[0] : _next.GetIndexes(catalog, schema, table);
    }

    /// <summary>
    /// Return the metadata for the stored procedures
    /// This methods returns an array of SpInfo.
    /// </summary>
    /// <param name="catalog">
    /// A String parameter that contains the name for the catalog to list the procedures of.
    /// If the catalog name is null, all catalogs will be listed.
    /// If the catalog name is an empty string, only the default catalog will be listed.
    /// </param>
    /// <param name="schema">
    /// A String parameter that contains the name for the schema to list the procedures of.
    /// If the schema name is null, all schemas for a catalog will be listed.
    /// If the schema name is an empty string only the procedures of the default schema
    /// will be listed.
    /// </param>
    /// <param name="procedure">
    /// A String parameter that contains the name for the procedures to list the parameters of.
    /// If the procedure name is null, all procedures for a catalog and schema will be listed.
    /// </param>
    /// <returns>
    /// A array of SpInfo
    /// </returns>
    public virtual SpInfo[] GetProcedures(string catalog, string schema,
        string procedure)
    {
      return _next == null ? new SpInfo[0] : _next.GetProcedures(catalog, schema,
          procedure);
    }

    /// <summary>
    /// Return the metadata for the procedure parameters
    /// This methods returns an array of SpParameterInfo.
    /// </summary>
    /// <param name="catalog">
    /// A String parameter that contains the name for the catalog to list the procedure parameters of.
    /// If the catalog name is null, all catalogs will be listed.
    /// If the catalog name is an empty string, only the default catalog will be listed.
    /// </param>
    /// <param name="schema">
    /// A String parameter that contains the name for the schema to list the procedure parameters of.
    /// If the schema name is null, all schemas for a catalog will be listed.
    /// If the schema name is an empty string only the procedure parameters of the default schema
    /// will be listed.
    /// </param>
    /// <param name="procedure">
    /// A String parameter that contains the name for the procedures to list the parameters of.
    /// If the procedure name is null, all procedures for a catalog and schema will be listed.
    /// </param>
    /// <returns>
    /// A array of SpParameterInfo
    /// </returns>
    public virtual SpParameterInfo[] GetProcedureParameters(string catalog,
        string schema, string procedure)
    {
      return _next == null ? new SpParameterInfo[0] : _next.GetProcedureParameters(
          catalog, schema, procedure);
    }

    /// <summary>
    /// Creates a new IResultSet instance that contains data specified by the
    /// passed in sql query.
    /// </summary>
    /// <param name="sqlQuery">
    /// The sql query to use to create the result set.
    /// Can either be a an Sql query or a stored procedure call.
    /// </param>
    /// <returns>
    /// An instance of IResultSet that contains data specified in the passed in sql query.
    /// </returns>
    public virtual IResultSet PrepareQuery(SQLQuery sqlQuery)
    {
      return _next == null ? null : _next.PrepareQuery(sqlQuery);
    }

    /// <summary>
    /// Creates a new IResultSet instance that contains data specified by the
    /// passed in sql query.
    /// </summary>
    /// <param name="sqlQuery">
    /// The sql query to use to create the result set. Can either be a an Sql query
    /// or a stored procedure call.
    /// </param>
    /// <param name="commandParameters">The command parameters passed in as the
    /// query is executed</param>
    /// <param name="behavior">
    /// The query behavior.
    /// </param>
    /// <returns>
    /// An instance of IResultSet that contains data specified in the passed in sql query.
    /// </returns>
    public virtual IResultSet ExecuteQuery(SQLQuery sqlQuery,
        QueryParameterCollection commandParameters, int behavior)
    {
      return _next == null ? null : _next.ExecuteQuery(sqlQuery,
          commandParameters, behavior);
    }

    /// <summary>
    /// Tests the underlying connection.
    /// </summary>
    public virtual void TestConnection()
    {
      if (_next != null)
      {
        _next.TestConnection();
      }
    }

    /// <summary>
    /// Connects the underlying source.
    /// </summary>
    public virtual void Connect()
    {
      if (_next != null)
      {
        _next.Connect();
      }
    }

    /// <summary>
    /// Disconnects the underlying source.
    /// </summary>
    public virtual void Disconnect()
    {
      if (_next != null)
      {
        _next.Disconnect();
      }
    }

    /// <summary>
    /// Gives access to the wrapped instance so callers can walk the chain.
    /// </summary>
    public virtual IDataAccess GetNext()
    {
      return _next;
    }
  }
}
