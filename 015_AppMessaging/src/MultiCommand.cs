/*
 * Runs a fixed array of statements one after another as one command and presents their results
 * through one StatementResultSet. Execute runs the statement at currentIndex. Each later result
 * comes from StatementResultSet.NextResult, which calls NextStatement to advance and copy that
 * statement's Query, CommandType and Behavior onto this command before running it.
 */
using System;


namespace App.Messaging
{
/// <summary>
/// Represents a multiple statement.
/// </summary>
internal class MultiCommand : StatementBase
{
  public MultiCommand(ConnectionBase service, StatementBase[] statements)
  {
    this.Connection = service;
    this.statements = statements;
    this.resultSet = null;
    // This overrides the field's -1 with 0, so the first Execute runs the first statement.
    this.currentIndex = 0;
  }

  public bool NextStatement()
  {
    currentIndex++;

    // Past the end, currentIndex becomes -2, so a later call raises it only to -1 and still
    // returns false.
    if (currentIndex > -1 && currentIndex < statements.Length)
    {
      StatementBase stat = CreateBinaryHandler();
      Query = stat.GetQuery();
      CommandType = stat.GetCommandType();
      Behavior = stat.GetBehavior();
      return true;
    }

    Query = null;
    currentIndex = -2;

    return false;
  }

  public StatementBase CreateBinaryHandler()
  {
    if (statements == null)
    {
      return null;
    }

    if (currentIndex >= statements.Length || currentIndex < 0)
    {
      return null;
    }

    return statements[currentIndex];
  }

  public override EvdeFen.Sql.IResultSet Execute(EvdeFen.Sql.QueryParameterCollection param)
  {
    Parameters = param;

    StatementBase stat = CreateBinaryHandler();
    if (stat == null)
    {
      throw new MirorelException("CDataStatement", ErrorFactory2.Format("No statement to execute.", new object[] {}));
    }
    EvdeFen.Sql.IResultSet rs = stat.Execute(Parameters);

    resultSet = new StatementResultSet(this, rs);

    return resultSet;
  }

  /// <summary>
  /// Gets the command behavior.
  /// </summary>
  public override int GetExecutionMode()
  {
    int retBehavior = 0;
    if (statements != null)
    {
      for (int i = 0; i < statements.Length; i++)
      {
        retBehavior |= statements[i].GetExecutionMode();
      }
    }
    return retBehavior;
  }

  /// <summary>
  /// Closes all statements.
  /// </summary>
  public override void Reset()
  {
    System.Exception ex = null;

    if (statements != null)
    {
      for (int i = 0; i < statements.Length; i++)
      {
        try
        {
          statements[i].Reset();
        }
        catch (System.Exception e)
        {
          // Every statement is reset even if one throws; only the first exception is rethrown,
          // after the array is dropped.
          if (ex == null)
          {
            ex = e;
          }
        }
      }
      currentIndex = -1;
      // With statements null, CreateBinaryHandler returns null and a later Execute throws.
      statements = null;
      Query = null;
    }

    if (ex != null)
    {
      throw ex;
    }
  }

  protected internal override EvdeFen.Sql.IResultSet ExecuteCore()
  {
    return null;
  }

  private StatementBase[] statements;

  /// <summary>
  /// result-set for multiple statements.
  /// </summary>
  private StatementResultSet resultSet;

  private int currentIndex = -1;
}
} /* namespace App.Messaging */
