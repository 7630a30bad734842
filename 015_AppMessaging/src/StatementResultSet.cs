/*
 * Presents the results of a MultiCommand's statements as one cursor, with current holding the
 * active result and the row methods forwarding to it. NextResult advances the parent and runs the
 * next statement with the parent's command parameters. Close closes the current result and resets
 * the parent, which drops all its statements. With no current result, the forwarding methods
 * return false, null, 0 or -1, and their exceptions are rethrown as MirorelException.
 */
using System;


namespace App.Messaging
{
/// <summary>
/// Represents a multiple result set.
/// </summary>
internal class StatementResultSet : EvdeFen.Sql.IResultSet, EvdeFen.Sql.IMultipleResultSet
{
  public StatementResultSet(MultiCommand parent, EvdeFen.Sql.IResultSet resultSet)
  {
    this.parent = parent;
    this.current = resultSet;
  }

  public bool NextResult()
  {
    try
    {
      // current is cleared first, so at the end or after a failure the row methods see no result
      // rather than the previous one.
      current = null;

      if (! parent.NextStatement())
      {
        return false;
      }

      StatementBase statement = parent.CreateBinaryHandler();
      if (statement == null)
      {
        throw new MirorelException("CDataStatement", ErrorFactory2.Format("No statement to execute.", new object[] {}));
      }
      EvdeFen.Sql.IResultSet rs = statement.Execute(parent.GetCommandParameters());
      if (rs == null)
      {
        // A statement that returns no result gives false as at the end, but the index has already
        // moved, so a further call goes on to the statements after it.
        return false;
      }

      current = rs;
      return true;
    }
    catch (System.Exception e)
    {
      // Any failure, including the No statement error above, is rethrown as a MirorelException
      // with the text from MailException.GetMessage.
      throw new MirorelException("MultipleResultSet", MailException.GetMessage(e));
    }
  }

  public bool Previous()
  {
    try
    {
      if (current != null)
      {
        return current.Previous();
      }
    }
    catch (System.Exception e)
    {
      throw new MirorelException("MultipleResultSet", MailException.GetMessage(e));
    }
    return false;
  }

  public bool Next()
  {
    try
    {
      if (current != null)
      {
        return current.Next();
      }
    }
    catch (System.Exception e)
    {
      throw new MirorelException("MultipleResultSet", MailException.GetMessage(e));
    }
    return false;
  }

  public bool Absolute(int index)
  {
    try
    {
      if (current != null)
      {
        return current.Absolute(index);
      }
    }
    catch (System.Exception e)
    {
      throw new MirorelException("MultipleResultSet", MailException.GetMessage(e));
    }
    return false;
  }

  public void Close()
  {
    try
    {
      if (current != null)
      {
        current.Close();
      }
      if (parent != null)
      {
        // Resetting the parent drops its statements, so a NextResult after Close fails inside
        // NextStatement and comes out as MirorelException.
        parent.Reset();
      }
    }
    catch (System.Exception e)
    {
      throw new MirorelException("MultipleResultSet", MailException.GetMessage(e));
    }
  }

  public EvdeFen.Sql.ColumnInfo[] GetMetadata()
  {
    try
    {
      if (current != null)
      {
        return current.GetMetadata();
      }
    }
    catch (System.Exception e)
    {
      throw new MirorelException("MultipleResultSet", MailException.GetMessage(e));
    }
    return null;
  }

  public object GetValue(int columnIndex)
  {
    try
    {
      // There is no null check here; with no current result, the NullReferenceException is caught
      // and rethrown like any other failure.
      return current.GetValue(columnIndex);
    }
    catch (System.Exception e)
    {
      throw new MirorelException("MultipleResultSet", MailException.GetMessage(e));
    }
  }

  public object GetValue(int columnIndex, int rowIndex)
  {
    try
    {
      return current.GetValue(columnIndex, rowIndex);
    }
    catch (System.Exception e)
    {
      throw new MirorelException("MultipleResultSet", MailException.GetMessage(e));
    }
  }

  public int GetColumnCount()
  {
    if (current != null)
    {
      return current.GetColumnCount();
    }
    else
    {
      return 0;
    }
  }

  public int GetRowsAffected()
  {
    if (current != null)
    {
      return current.GetRowsAffected();
    }
    else
    {
      return -1;
    }
  }

  public void AddNextPageWatcher(EvdeFen.Sql.INextPageWatcher watcher)
  {
    // This has neither a null check nor wrapping, so it throws NullReferenceException directly
    // when there is no current result.
    current.AddNextPageWatcher(watcher);
  }

  public EvdeFen.Sql.IResultSet GetCurrentResultSet()
  {
    return current;
  }

  private MultiCommand parent;

  private EvdeFen.Sql.IResultSet current;
}
} /* namespace App.Messaging */
