namespace EvdeFen.Sql
{
  /// <summary>
  /// A base class providing the ability to easily create an IResultSet proxy.
  /// This class basically passes all calls to the underlying IResultSet class.
  /// And IResultSet proxy can be created by manually deriving from this class
  /// and overriding only very selected methods.
  /// </summary>
  public abstract class ResultSetBase : IResultSet
  {
    /// <summary>
    /// The instance of IResultSet to which all method calls are passed to.
    /// </summary>
    protected IResultSet _innerRS;

    /// <summary>
    /// Constructs an instance of the ResultSetBase using the specified ResultSet this
    /// instance delegates all calls to.
    /// </summary>
    /// <param name="rs">The ResultSet to delegate all method calls to.</param>
    protected ResultSetBase(IResultSet rs)
    {
      // A null rs makes every call below return its fallback value.
      _innerRS = rs;
    }

    /// <summary>
    /// Constructs an instance of the ResultSetBase without a backing ResultSet.
    /// </summary>
    /// <remarks>
    /// If a ResultSetBase instance is constructed using this constructor, it must
    /// implement all methods defined in IResultSet.
    /// </remarks>
    protected ResultSetBase()
    {
    }

    /// <summary>
    /// Move the cursor to the previous position.
    /// </summary>
    /// <returns>
    /// If the previous position is a row, return true. Otherwise, return false.
    /// </returns>
    public virtual bool Previous()
    {
      return (_innerRS == null ? false : _innerRS.Previous());
    }

    /// <summary>
    /// Move the cursor to the next position.
    /// </summary>
    ///<returns>
    /// If the next position is a row, return true. Otherwise, return false.
    /// </returns>    
    public virtual bool Next()
    {
      return (_innerRS == null ? false : _innerRS.Next());
    }

    /// <summary>
    /// Moves the cursor to the row with the index specified.  The first
    /// row in the result set is index 1.
    /// </summary>
    /// <param name="row">The index of the desired row.</param>
    /// <returns>
    /// If the current cursor position is a row after successfully move the cursor 
    /// to the specified position, return true. Otherwise, return false.
    /// </returns>
    public virtual bool Absolute(int row)
    {
      return (_innerRS == null ? false : _innerRS.Absolute(row));
    }

    /// <summary>
    /// Frees the resources associated with this result set.
    /// After you finish with a result set, be sure to call this method.
    /// </summary>
    public virtual void Close()
    {
      if (_innerRS != null)
      {
        _innerRS.Close();
      }
    }

    /// <summary>
    /// Used to get the meta information of the result set.
    /// </summary>
    /// <returns>
    /// Returns an array of ColumnInfo.The array represents all column
    /// in the result set. And each column is represented by an ColumnInfo instance.
    /// </returns>
    public virtual ColumnInfo[] GetMetadata()
    {
      return (_innerRS == null ? null : _innerRS.GetMetadata());
    }

    /// <summary>
    /// Get the value of a field in the current row.
    /// </summary>
    /// <param name="colIndex">
    /// An int containing the index to the column desired.
    /// </param>
    /// <returns>
    /// an instance of object containing the value of the specified field.
    /// </returns>
    /// <remarks>
    /// the colIndex parameter starts with 0.
    /// </remarks>
    public virtual object GetValue(int colIndex)
    {
      return (_innerRS == null ? null : _innerRS.GetValue(colIndex));
    }

    /// <summary>
    /// Get the value of a field in the current row.
    /// </summary>
    /// <param name="colIndex">
    /// An int containing the index to the column desired.
    /// </param>
    /// <param name="dataType">
    /// An int containing the type of the data object to return.
    /// </param>
    /// <returns>
    /// an instance of object containing the value of the specified field.
    /// </returns>
    /// <remarks>
    /// the colIndex parameter starts with 0.
    /// </remarks>
    public virtual object GetValue(int colIndex, int dataType)
    {
      return (_innerRS == null ? null : _innerRS.GetValue(colIndex, dataType));
    }

    /// <summary>
    /// Get the number of columns in this result set.
    /// </summary>
    /// <returns>
    /// The number of columns in this result set.
    /// </returns>
    public virtual int GetColumnCount()
    {
      return (_innerRS == null ? 0 : _innerRS.GetColumnCount());
    }

    /// <summary>
    /// Checks how many rows were affected by this statement if it was an update,
    /// insert or delete sequel query.
    /// </summary>
    /// <returns>
    /// The number of rows affected by this SQL query.
    /// </returns>
    public virtual int GetRowsAffected()
    {
      return (_innerRS == null ? -1 : _innerRS.GetRowsAffected());
    }

    /// <summary>
    /// Adds the given watcher to be notified of a next page event.
    /// </summary>
    /// <param name="watcher">
    /// The INextPageWatcher that contains the method which will be notified
    /// of the next page event.
    /// </param>
    public virtual void AddNextPageWatcher(INextPageWatcher watcher)
    {
      if (_innerRS != null)
      {
        _innerRS.AddNextPageWatcher(watcher);
      }
    }
  }
}
