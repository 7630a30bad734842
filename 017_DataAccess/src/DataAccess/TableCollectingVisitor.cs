using System;
using System.Linq;

using EvdeFen.Sql;

using MelmeTro;
using MelmeTro.core;

namespace DataAccess
{
  /// <summary>
  /// Visitor class for searching over all <see cref="SqlTable"/>s in a SELECT query.
  /// 
  /// This class must be used to visit a SqlQueryStatement.
  /// </summary>
  sealed class TableCollectingVisitor : ISqlQueryVisitor
  {
    private readonly SqlCollection<SqlTable> tables = null;

    private MimeEncryptor.MatchHolder holder;

    /// <summary>
    /// Create a new object that will store all tables matched by the ITableMatch in the given collection.
    /// </summary>
    /// <param name="tables">Store matching tables here</param>
    /// <param name="matcher"><see cref="ITableMatch"/> instance to use for testing objects</param>
    public TableCollectingVisitor(SqlCollection<SqlTable> tables, ITableMatch matcher)
    {
      this.tables = tables;
      // The matcher is kept on the holder and handed on to every sub-visitor, so all levels of the
      // query share one matcher.
      this.holder.TableMatch = matcher as ITableMatch;
    }

    /// <summary>
    /// Check if the given object is a type that is matched by the preset ITableMatch and if it is, 
    /// store it in the collection of matching objects passed to it on creation.
    /// 
    /// This method handles all types of table references: simple tables, nested queries, nested
    /// joins, and both left-joined (standard) and cross-applied tables.
    /// </summary>
    /// <param name="o">Object to check for type match</param>
    public void Visit(SqlTable o)
    {
      // Table is a nested query, check if it's a table we're matching
      if (o.IsNestedQueryTable())
      {
        if (holder.TableMatch.Accept(o, TablePartType.NestedQuery))
        {
          var result = holder.TableMatch.Create(o, TablePartType.NestedQuery);

          tables.Add(result);
        }

        // Accept and Unwind are asked separately, so one nested query can be stored as a whole and
        // also have its inner tables collected, or either one alone.
        if (holder.TableMatch.Unwind(o, TablePartType.NestedQuery))
        {
          var query = o.GetQuery();

          // This local shadows the field; matches from the subquery go into it first and reach the
          // field only through this.tables.AddAll below, so a failing subquery adds none of its
          // tables.
          SqlCollection<SqlTable> tables = new SqlCollection<SqlTable>();
          TableCollectingVisitor subVisitor = new TableCollectingVisitor(tables, holder.TableMatch);

          try
          {
            query.Accept(subVisitor);
          }
          catch (Exception e)
          {
            // Any failure in the subquery is rethrown with a localized message and the inner
            // message, so the caller sees a single exception type.
            throw new MIRORELException(Locale.Lookup(LocalizeConstants.SqlExpandUnspecifiedError), Utilities.GetExceptionMessage(e));
          }

          this.tables.AddAll(tables);
        }
      }

      // Table is a nested join, check if its a table we're matching
      else if (o.IsNestedJoinTable())
      {
        if (holder.TableMatch.Accept(o, TablePartType.NestedJoin))
        {
          var result = holder.TableMatch.Create(o, TablePartType.NestedJoin);

          tables.Add(result);
        }

        if (holder.TableMatch.Unwind(o, TablePartType.NestedJoin))
        {
          var q = o.GetNestedJoin();

          SqlCollection<SqlTable> tables = new SqlCollection<SqlTable>();
          TableCollectingVisitor subVisitor = new TableCollectingVisitor(tables, holder.TableMatch);

          // Recurse into nested join to pick out tables and append
          // them to the table list explicitly.
          try
          {
            q.Accept(subVisitor);
          }
          catch (Exception e)
          {
            throw new MIRORELException(Locale.Lookup(LocalizeConstants.SqlExpandUnspecifiedError), Utilities.GetExceptionMessage(e));
          }

          this.tables.AddAll(tables);
        }
      }

      // Table is a simple table reference, check it for our matching
      else
      {
        if (holder.TableMatch.Accept(o, TablePartType.SimpleTable))
        {
          var result = holder.TableMatch.Create(o, TablePartType.SimpleTable);

          tables.Add(result);
        }

        // Walks the cross-apply chain one link at a time; the loop stops at the first link that is
        // not a SqlCrossApply, including a null one, so a simple table with no cross-apply adds
        // nothing here.
        for (var t = o.GetCrossApply(); t as SqlCrossApply != null; t = (t as SqlCrossApply).GetCrossApply())
        {
          var pseudo = (t as SqlCrossApply).GetPseudoTable();

          // Cross-applied pseudo tables are tested as simple tables and never unwound, even when
          // they wrap a query.
          if (holder.TableMatch.Accept(pseudo as SqlTable, TablePartType.SimpleTable))
          {
            var result = holder.TableMatch.Create(pseudo as SqlTable, TablePartType.SimpleTable);

            tables.Add(result);
          }
        }
      }

      // If the table has a join, visit the joined table as well.
      if (o.HasJoin())
      {
        var j = o.GetJoin();

        var table = ((SqlJoin)j).GetTable();
        // A join is followed by recursion, so a chain of N joins visits N tables in order and
        // nests N calls deep; every branch above runs first, so a nested query or join can both
        // match and still have its own join followed.
        Visit(table as SqlTable);
      }
    }

    /// <summary>
    /// Visit a SqlStatement object.  This performs no action, and is only provided
    /// to provide a complete interface implementation.
    /// </summary>
    /// <param name="o">Object (unused)</param>
    public void Visit(SqlStatement o)
    {
    }

    /// <summary>
    /// Visit a SqlColumn object.  This performs no action, and is only provided
    /// to provide a complete interface implementation.
    /// </summary>
    /// <param name="o">Object (unused)</param>
    public void Visit(SqlColumn o)
    {
    }

    /// <summary>
    /// Visit a SqlConditionNode object.  This checks IN clauses and EXIST
    /// clauses to see if they contain table expressions as values, these
    /// need to be expanded as well if we want nested queries fully expanded.
    /// </summary>
    /// <param name="o">Object to visit</param>
    public void Visit(SqlConditionNode o)
    {
      SqlStatement q = null;

      if (o as SqlConditionExists != null)
      {
        q = (o as SqlConditionExists).GetSubQuery();

        // The subquery is wrapped in a throwaway SqlTable with no name so the matcher can decide
        // on it exactly as it would for a nested query in the FROM list.
        if (holder.TableMatch.Unwind(new SqlTable((SqlQueryStatement)q, null), TablePartType.NestedQuery))
        {
          try
          {
            // Unlike nested tables, this visits with the current visitor, so tables found in the
            // EXISTS subquery are added straight to this collection, in the order they are met.
            q.Accept(this);
          }
          catch (Exception e)
          {
            throw new MIRORELException(Locale.Lookup(LocalizeConstants.SqlExpandExistsClauseError), Utilities.GetExceptionMessage(e));
          }
        }
      }
      else if (o as SqlConditionInSelect != null)
      {
        q = (o as SqlConditionInSelect).GetRightQuery();

        if (holder.TableMatch.Unwind(new SqlTable((SqlQueryStatement)q, null), TablePartType.NestedQuery))
        {
          try
          {
            q.Accept(this);
          }
          catch (Exception e)
          {
            throw new MIRORELException(Locale.Lookup(LocalizeConstants.SqlExpandInClauseError), Utilities.GetExceptionMessage(e));
          }
        }
      }
    }
  };
}
