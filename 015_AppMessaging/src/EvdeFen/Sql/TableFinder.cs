/*
 * Visits a parsed SQL query and adds to a shared collection every table that an ITableMatch
 * accepts, in the form the matcher creates. It distinguishes nested query, nested join and plain
 * table, and follows joins by recursion. Nested parts are entered only when the matcher asks to
 * unwind them, using a separate finder whose results are appended afterwards.
 */
using System;
using App.Messaging;

namespace EvdeFen.Sql
{
  internal sealed class TableFinder : ISqlQueryVisitor
  {
    private readonly SqlCollection<SqlTable> _collector;
    private readonly ITableMatch _matcher;

    public TableFinder(SqlCollection<SqlTable> collector, ITableMatch matcher)
    {
      _collector = collector;
      _matcher = matcher;
    }

    public void Visit(SqlTable table)
    {
      // The three branches are exclusive. Accept decides whether the table itself is collected,
      // and Unwind, asked separately, decides whether its contents are walked, so a nested table
      // can be collected without its inner tables or the reverse.
      if (table.IsNestedQueryTable())
      {
        if (_matcher.Accept(table, TablePartType.NestedQuery))
        {
          _collector.Add(_matcher.Create(table, TablePartType.NestedQuery));
        }

        if (_matcher.Unwind(table, TablePartType.NestedQuery))
        {
          SqlQueryStatement query = table.GetQuery();
          // A fresh collector keeps the inner results apart until the walk finishes without an
          // exception. AddAll then appends them after the nested table's own entry.
          SqlCollection<SqlTable> collector = new SqlCollection<SqlTable>();
          TableFinder finder = new TableFinder(collector, _matcher);

          try
          {
            query.Accept(finder);
          }
          catch (Exception ex)
          {
            // Any failure is rethrown as MirorelException tagged "TableCollector", carrying the
            // original exception text.
            throw new MirorelException("TableCollector", StringUtil.ExceptionToString(ex));
          }

          _collector.AddAll(collector);
        }
      }
      else if (table.IsNestedJoinTable())
      {
        if (_matcher.Accept(table, TablePartType.NestedJoin))
        {
          _collector.Add(_matcher.Create(table, TablePartType.NestedJoin));
        }

        if (_matcher.Unwind(table, TablePartType.NestedJoin))
        {
          SqlTable njTable = table.GetNestedJoin();
          SqlCollection<SqlTable> collector = new SqlCollection<SqlTable>();
          TableFinder finder = new TableFinder(collector, _matcher);

          try
          {
            njTable.Accept(finder);
          }
          catch (Exception ex)
          {
            throw new MirorelException("TableCollector", StringUtil.ExceptionToString(ex));
          }

          _collector.AddAll(collector);
        }
      }
      else
      {
        if (_matcher.Accept(table, TablePartType.SimpleTable))
        {
          _collector.Add(_matcher.Create(table, TablePartType.SimpleTable));
        }

        // Each cross-apply pseudo table in the chain is offered to the matcher only as a simple
        // table and is never unwound.
        for (
            SqlCrossApply crossApply = table.GetCrossApply();
            crossApply != null;
            crossApply = crossApply.GetCrossApply())
        {
          SqlTable crossApplyTable = crossApply.GetPseudoTable();

          if (_matcher.Accept(crossApplyTable, TablePartType.SimpleTable))
          {
            _collector.Add(_matcher.Create(crossApplyTable, TablePartType.SimpleTable));
          }
        }
      }

      // Joined right-hand tables are handled by recursing into Visit, so each join adds one stack
      // level and its tables follow the left table's entries.
      if (table.HasJoin())
      {
        SqlTable rightTable = table.GetJoin().GetTable();
        Visit(rightTable);
      }
    }

    public void Visit(SqlStatement stmt)
    {
    }

    public void Visit(SqlColumn column)
    {
    }

    public void Visit(SqlConditionNode criteria)
    {
      // Subqueries here are walked by this same finder, so their tables go straight into
      // _collector. A MirorelException raised deeper is caught and wrapped again at every level.
      if (criteria is SqlConditionExists)
      {
        SqlQueryStatement subQuery = ((SqlConditionExists)criteria).GetSubQuery();
        try
        {
          subQuery.Accept(this);
        }
        catch (Exception ex)
        {
          throw new MirorelException("TableCollector", StringUtil.ExceptionToString(ex));
        }
      }
      else if (criteria is SqlConditionInSelect)
      {
        SqlQueryStatement rightQuery = ((SqlConditionInSelect)criteria).GetRightQuery();
        try
        {
          rightQuery.Accept(this);
        }
        catch (Exception ex)
        {
          throw new MirorelException("TableCollector", StringUtil.ExceptionToString(ex));
        }
      }
    }
  }
}
