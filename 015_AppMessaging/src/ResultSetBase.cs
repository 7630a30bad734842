using System;
using EvdeFen.Sql;
namespace App.Messaging
{
	/// <summary>
	/// Base for query result sets: it builds column metadata from the statement and holds the
	/// converters and the list of ignored type errors.
	/// </summary>
	abstract class ResultSetBase : IResultSet
	{
    internal ConnectionBase connection;
    internal StatementBase settings;
    internal SqlStatement statement;
    internal ColumnInfo[] columns;
    internal DbOption dbOption;
    internal ValueConverter converter;
    internal ValueConverter fallbackConverter;
    internal int[] ignoredTypeIds;
    
    /**
     * Positions the cursor on the previous record.
     *
     * @return  <code>true</code> if the cursor was moved to a valid record, <code>false</code> otherwise
     * @see #next
     * @see #absolute
     */
    public abstract bool Previous();

    /**
     * Positions the cursor on the next record.
     *
     * @return  <code>true</code> if the cursor was moved to a valid record, <code>false</code> otherwise
     * @see #previous
     * @see #absolute
     */
    public abstract bool Next();

    /**
     * Positions the cursor at the specified position.
     *
     * @return  <code>true</code> if the cursor was moved to a valid record, <code>false</code> otherwise
     * @see #previous
     * @see #next
     */
    public abstract bool Absolute(int position);

    public abstract int CountRemaining();

    public abstract ResultSetBase CloneResult();

    public abstract void AddNextPageWatcher(INextPageWatcher watcher);

    internal ResultSetBase(SqlStatement query, ConnectionBase session, StatementBase session3)
    {
      this.statement = query;
      this.connection = session;
      this.settings = session3;
      // Null means no type errors are ignored; an empty array means all are.
      this.ignoredTypeIds = null;
      
      if (connection != null)
      {
        this.converter = connection.GetSchemaFormatter();
        this.fallbackConverter = connection.GetQueryFormatter();
        // Comma-separated type names, or "*" for every type. Example: "date, time" becomes two
        // type codes.
        string temp = connection.GetConnectionProperty("ignoretypeerrors");
        if (!StringUtil.IsNullOrEmpty(temp))
        {
          string[] ignoreTypeErrors = StringUtil.SplitAndTrim(temp, ',');
          this.ignoredTypeIds = new int[ignoreTypeErrors.Length];
          for (int i = 0; i < ignoreTypeErrors.Length; i++)
          {
            string typeName = ignoreTypeErrors[i];
            if (typeName.Equals("*"))
            {
              // "*" anywhere wins and stops parsing, so names listed after it are ignored.
              this.ignoredTypeIds = new int[0];
              break;
            }
            this.ignoredTypeIds[i] = SqlMetadataHelper.MapTypeNameToCode(typeName);
          }
        }
        this.dbOption = connection.CreateDbOption();
      }
      else{
        // Without a connection both converters are the shared instance, and dbOption stays null.
        this.converter = ValueConverter.Instance;
        this.fallbackConverter = ValueConverter.Instance;
      }
      // A null statement gives an empty column list, so the count is 0.
      SqlCollection<SqlColumn> localSqlCollection = this.statement == null ? new SqlCollection<SqlColumn>() : this.statement.GetColumns();
      this.columns = new ColumnInfo[localSqlCollection.Size()];
      for (int j = 0; j < localSqlCollection.Size(); j++)
      {
        SqlColumn localSqlColumn1 = localSqlCollection.Get(j);
        ColumnInfo localColumnInfo = localSqlColumn1.GetMetadata().GetInfo();
        SqlTable localSqlTable = localSqlColumn1.GetTable();
        String str1 = localColumnInfo.GetTableName();
        String str2 = localSqlTable == null ? null : localSqlTable.GetAlias();
        // The ordinal is the position in the statement. The table alias comes from the column's
        // table and is null when there is no table.
        this.columns[j] = MetaInfo.CreateFrom(j, str1, str2, localColumnInfo.GetColumnName(), localColumnInfo.GetColumnAlias(), localColumnInfo);
      }
    }

    internal ResultSetBase() {}

    public ColumnInfo[] GetMetadata()
    {
      return this.columns;
    }

    public virtual void Close()
    {
      this.statement = null;
    }

    /**
     * Returns the data of the column at the specified column index.
     * Note that the first column has an index of 0.
     *
     * @param  columnIndex  the index of the column whose value is to be returned
     * @return  the value of the column
     * @see #GetColumnCount
     */
    public Object GetValueSafe(int index)
    {
      try
      {
        return GetValue(index);
      }
      catch (Exception localException)
      {
        throw new MirorelException("QueryResultSet", MailException.GetMessage(localException));
      }
    }

    /**
     * Returns the data of the column at the specified column index.
     * Note that the first column has an index of 0.
     *
     * @param  columnIndex  the index of the column whose value is to be returned
     * @param  columnType   the type of the column whose value is to be returned
     * @return  the value of the column
     * @see #GetColumnCount
     */
    public Object GetValue(int columnIndex, int columnType)
    {
      return GetValueWithScale(columnIndex, columnType);
    }

    /**
     * Returns the data of the column at the specified column index.
     * Note that the first column has an index of 0.
     *
     * @param  columnIndex  the index of the column whose value is to be returned
     * @return  the value of the column
     * @see #GetColumnCount
     */
    public Object GetValue(int columnIndex)
    {
      return GetValueByColumn(columnIndex);
    }

    /**
     * Returns the data of the column at the specified column index.
     * Note that the first column has an index of 0.
     *
     * @param  columnIndex  the index of the column whose value is to be returned
     * @param  columnType   the type of the column whose value is to be returned
     * @return  the value of the column
     * @see #GetColumnCount
     */
    public virtual Object GetValueWithScale(int index, int type)
    {
      int i = 0;
      // Only types 7, 8 and 15 take a scale from the column metadata; every other type converts
      // with scale 0.
      if ((index > -1) && (this.columns != null)) {
        switch (type)
        {
          case 7: 
          case 8: 
          case 15: 
            i = this.columns[index].GetScale();
            break;
        }
      }
      return this.ConvertValue(index, type, i);
    }

    /**
     * Returns the data of the column at the specified column index.
     * Note that the first column has an index of 0.
     *
     * @param  columnIndex  the index of the column whose value is to be returned
     * @return  the value of the column
     * @see #GetColumnCount
     */
    public virtual Object GetValueByColumn(int index)
    {
      // With a negative index or no columns, the value is read as type 16.
      int i = 16;
      int j = 0;
      if ((index > -1) && (this.columns != null)) {
        i = this.columns[index].GetDataType();
        switch (i)
        {
          case 7: 
          case 8: 
          case 15: 
            j = this.columns[index].GetScale();
            break;
        }
      }
      return this.ConvertValue(index, i, j);
    }

    /**
     * Returns the number of rows affected by a statement executed against the underlying connector.
     *
     * @return the number of rows affected, -1 if not applicable
     */
    public virtual int GetRowsAffected()
    {
      return -1;
    }

    /**
     * Returns the number of columns in this result.
     *
     * @return  the number of columns in the result
     */
    public virtual int GetColumnCount()
    {
      return this.columns.Length;
    }

    /**
     * Returns the query that created this result.
     *
     * @return  the query that created this result
     */
    public SqlStatement GetStatement()
    {
      return this.statement;
    }

    /**
     * internal method to determine whether or not to ignore.
     *
     * @return  a boolean value
     */
    internal bool IsIgnoredType(int t)
    {
      if (this.ignoredTypeIds == null) {
        return false;
      }
      if (this.ignoredTypeIds.Length == 0) {
        return true;
      }
      int[] localObject1 = this.ignoredTypeIds;
      int i = localObject1.Length;
      for (int i1 = 0; i1 < i; i1++)
      {
        int j = localObject1[i1];
        if (j == t) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// The base returns null; subclasses supply the conversion.
    /// </summary>
    protected internal virtual object ConvertValue(int i, int j, int k)
    {
      return null;
    }
    
    public virtual int GetFetchOffset()
    {
      return 0;
    }

    /**
     * Copies loaded data to the target object
     *
     * @param  rs  target object
     */
    protected internal virtual void CopyTo(ResultSetBase rs)
    {
      rs.connection = this.connection;
      rs.settings = this.settings;
      rs.statement = this.statement;
      // Columns and settings are shared with the copy, while the converters are cloned.
      rs.columns = this.columns;
      rs.dbOption = this.dbOption;
      if (this.converter != null) {
        rs.converter = this.converter.Clone();
      }
      if (this.fallbackConverter != null) {
        rs.fallbackConverter = this.fallbackConverter.Clone();
      }
    }
  }
}
