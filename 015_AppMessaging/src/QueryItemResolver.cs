/*
 * Answers named items about the statement held by a SqlParser. ResolveItem delegates to
 * GetItemValue, which picks a branch by item name and renders that part of the statement with a
 * SqlBuilder, or returns "True" or "False" for flag items. GetItemValue makes a default builder
 * plus a clone whose options resolve parameter values. The parser, parameter collection and ioType
 * are fixed at construction, and item names are static fields compared ignoring case.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
    internal class QueryItemResolver : CommandParameter
  {
    
    private SqlParser parser;
    private QueryParameterCollection queryParameters;
    /// <summary>
    /// Read only by Isschemaonly, which answers "True" when it equals 2.
    /// </summary>
    private int ioType;

      public QueryItemResolver(SqlParser sqlParser, QueryParameterCollection pars, int type )
      {
        parser = sqlParser;
        queryParameters = pars;
        ioType = type;
      }

      public string ResolveItem(string itemName)
      {
        try
        {
          // Any failure is rethrown as MirorelException carrying the original message.
          return GetItemValue(itemName);
        } 
    catch( Exception e )
    {
        throw new MirorelException( "ADOQueryItem", MailException.GetMessage( e ) );
    }
      }

      public string ToDisplayString(string name, string value)
      {
        // Returns the empty string for every name and value.
        return "";
      }

      public string[] GetItemNames()
      {
        // Lists 18 names. ResolvedCriteria is matched by GetItemValue but is not in this list.
        return new string[] { QueryItem, SelectColumnsItem, TableItem, IsJoinItem, JoinTableItem, CriteriaItem, OrderByItem, GroupByItem, LimitItem, OffsetItem, InsertSelectItem, UpdateSelectItem, UpsertSelectItem, DeleteSelectItem, BulkOperationColumnsItem, TempTableColumnsItem, NullUpdatesItem, IsSchemaOnlyItem };
      }

      public string GetQueryName()
      {
        return "_query";
      }

    private string GetItemValue(string itemName)
    {
      // A fresh builder is made on each call. The clone's build options are set to resolve
      // parameter values, and only the ResolvedCriteria branch uses the clone; every other branch
      // uses l_builder.
      SqlBuilder l_builder = SqlBuilder.CreateBuilder();
      SqlBuilder l_b =  l_builder.Clone() as SqlBuilder;
      RebuildOptions l_options = l_b.GetBuildOptions();
      l_options.SetResolveParameterValues( true );
      l_b.SetBuildOptions( l_options );

      // When the statement is null, every item name yields the empty string.
      SqlStatement l_stmt = parser.GetStatement();

      if (l_stmt != null)
      {
        // Names are compared through StringUtil.EqualsIgnoreCase. Unknown names, a statement of the wrong kind
        // and a null statement all end at the empty string at the bottom.
        if (StringUtil.EqualsIgnoreCase( QueryItem , itemName))
        {
          if (parser != null)
          {
            return parser.GetOriginal();
          }
        }
        else if (StringUtil.EqualsIgnoreCase( SelectColumnsItem , itemName))
        {
          return l_builder.BuildColumns( l_stmt.GetColumns() );
        }
        else if (StringUtil.EqualsIgnoreCase( TableItem , itemName))
        {
          return l_builder.BuildTable( l_stmt.GetTable());
        }
        else if (StringUtil.EqualsIgnoreCase( IsJoinItem , itemName))
        {
          // Isjoin asks the statement's own table and answers "False" when it has no join.
          if (l_stmt.GetTable().HasJoin())
          {
            return "True";
          }
          return "False";
        }
        else if (StringUtil.EqualsIgnoreCase( JoinTableItem , itemName))
        {
          SqlTable l_table = l_stmt.GetTable();
          // Jointable needs both HasJoin and a non-null join object; otherwise the empty string is
          // returned.
          if (l_table.HasJoin() && l_table.GetJoin() != null)
          {
            return l_builder.BuildTable( l_table.GetJoin().GetTable() );
          }
        }
        else if (StringUtil.EqualsIgnoreCase( CriteriaItem , itemName))
        {
          return l_builder.BuildCriteria( l_stmt.GetCriteria() );
        }
        else if (StringUtil.EqualsIgnoreCase( ResolvedCriteriaItem , itemName))
        {
          // Same criteria as the Criteria item, but rendered by the clone configured with
          // SetResolveParameterValues(true).
          return l_b.BuildCriteria( l_stmt.GetCriteria() );
        }
        else if (StringUtil.EqualsIgnoreCase( OrderByItem , itemName))
        {
          // Orderby and Groupby apply only to select statements, and Limit and Offset only to
          // query statements. Other statement kinds give the empty string.
          if (l_stmt is SqlSelectStatement)
          {
            return l_builder.BuildOrderBy( ((SqlSelectStatement)l_stmt).GetOrderBy() );
          }
        }
        else if (StringUtil.EqualsIgnoreCase( GroupByItem , itemName))
        {
          if (l_stmt is SqlSelectStatement)
          {
            return l_builder.BuildGroupBy( ((SqlSelectStatement)l_stmt).GetGroupBy() );
          }
        }
        else if (StringUtil.EqualsIgnoreCase( LimitItem , itemName))
        {
          if (l_stmt is SqlQueryStatement)
          {
            return l_builder.BuildExpr( ((SqlQueryStatement)l_stmt).GetLimitExpr() );
          }
        }
        else if (StringUtil.EqualsIgnoreCase( OffsetItem , itemName))
        {
          if (l_stmt is SqlQueryStatement)
          {
            return l_builder.BuildExpr( ((SqlQueryStatement)l_stmt).GetOffsetExpr());
          }
        }
        else if (StringUtil.EqualsIgnoreCase( InsertSelectItem , itemName))
        {
          // The four select-named items render the whole statement, and only when it is of the
          // named kind and carries a select.
          if (l_stmt is SqlInsertStatement)
            if (((SqlInsertStatement)l_stmt).GetSelect() != null)
            {
              return l_builder.Build( l_stmt );
            }
        }
        else if (StringUtil.EqualsIgnoreCase( UpdateSelectItem , itemName))
        {
          if (l_stmt is SqlUpdateStatement)
            if (((SqlUpdateStatement)l_stmt).GetSelect() != null)
            {
              return l_builder.Build( l_stmt );
            }
        }
        else if (StringUtil.EqualsIgnoreCase( UpsertSelectItem , itemName))
        {
          if (l_stmt is SqlUpsertStatement)
            if (((SqlUpsertStatement)l_stmt).GetSelect() != null)
            {
              return l_builder.Build( l_stmt );
            }
        }
        else if (StringUtil.EqualsIgnoreCase( DeleteSelectItem , itemName))
        {
          if (l_stmt is SqlDeleteStatement)
            if (((SqlDeleteStatement)l_stmt).GetSelect() != null)
            {
              return l_builder.Build( l_stmt );
            }
        }
        else if (StringUtil.EqualsIgnoreCase( BulkOperationColumnsItem , itemName))
        {
          // Insert, update and upsert statements render their own columns, while a delete
          // statement renders the columns of its select. Each kind needs a select.
          if (l_stmt is SqlInsertStatement)
          {
            if (((SqlInsertStatement)l_stmt).GetSelect() != null)
            {
              return l_builder.BuildColumns( l_stmt.GetColumns() );
            }
          }
          else if (l_stmt is SqlUpdateStatement)
          {
            if ( ( (SqlUpdateStatement)l_stmt).GetSelect() != null)
            {
              return l_builder.BuildColumns( l_stmt.GetColumns() );
            }
          }
          else if (l_stmt is SqlUpsertStatement)
          {
            if ( ( (SqlUpsertStatement)l_stmt).GetSelect() != null)
            {
              return l_builder.BuildColumns( l_stmt.GetColumns() );
            }
          }
          else if (l_stmt is SqlDeleteStatement)
          {
            if (((SqlDeleteStatement)l_stmt).GetSelect() != null)
            {
              return l_builder.BuildColumns( ((SqlDeleteStatement)l_stmt).GetSelect().GetColumns() );
            }
          }
        }
        else if (StringUtil.EqualsIgnoreCase( TempTableColumnsItem , itemName))
        {
          // Unlike Bulkoperationcolumns, every statement kind here renders the columns of its
          // select.
          if (l_stmt is SqlInsertStatement)
          {
            if (((SqlInsertStatement)l_stmt).GetSelect() != null)
            {
              return l_builder.BuildColumns( ((SqlInsertStatement)l_stmt).GetSelect().GetColumns() );
            }
          }
          else if (l_stmt is SqlDeleteStatement)
          {
            if (((SqlDeleteStatement)l_stmt).GetSelect() != null)
            {
              return l_builder.BuildColumns( ((SqlDeleteStatement)l_stmt).GetSelect().GetColumns() );
            }
          }
          else if (l_stmt is SqlUpdateStatement)
          {
            if (((SqlUpdateStatement)l_stmt).GetSelect() != null)
            {
              return l_builder.BuildColumns( ((SqlUpdateStatement)l_stmt).GetSelect().GetColumns() );
            }
          }
          else if (l_stmt is SqlUpsertStatement)
          {
            if (((SqlUpsertStatement)l_stmt).GetSelect() != null)
            {
              return l_builder.BuildColumns( ((SqlUpsertStatement) l_stmt).GetSelect().GetColumns() );
            }
          }
        }
        else if (StringUtil.EqualsIgnoreCase( NullUpdatesItem , itemName))
        {
          // A new SqlTextBuilder lists the statement's null-update columns. This branch needs no
          // particular statement kind and no select.
          var myvisi = new SqlTextBuilder();
          return myvisi.GetNullUpdateColumns( l_stmt );
        }          
        else if (StringUtil.EqualsIgnoreCase( IsSchemaOnlyItem , itemName))
        {
          // Answered from ioType, not from the statement, although a null statement still yields
          // the empty string.
          return ioType == 2 ? "True" : "False";
        }
      }
      return "";
    }

    /// <summary>
    /// Item names recognized by GetItemValue. Matching ignores case, so "ISJOIN" selects Isjoin.
    /// </summary>
    private static string QueryItem = "Query";
    private static string SelectColumnsItem = "SelectColumns";
    private static string TableItem = "Table";
    private static string IsJoinItem = "Isjoin";
    private static string JoinTableItem = "Jointable";
    private static string CriteriaItem = "Criteria";
    private static string ResolvedCriteriaItem = "ResolvedCriteria";
    private static string OrderByItem = "Orderby";
    private static string GroupByItem = "Groupby";
    private static string LimitItem = "Limit";
    private static string OffsetItem = "Offset";
    private static string InsertSelectItem = "Insertselect";
    private static string UpdateSelectItem = "Updateselect";
    private static string UpsertSelectItem = "Upsertselect";
    private static string DeleteSelectItem = "Deleteselect";
    private static string BulkOperationColumnsItem = "Bulkoperationcolumns";
    private static string TempTableColumnsItem = "Temptablecolumns";
    private static string NullUpdatesItem = "Nullupdates";
    private static string IsSchemaOnlyItem = "Isschemaonly";
  }
}
