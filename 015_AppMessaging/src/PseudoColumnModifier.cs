/*
 * SQL tree modifier that flags criteria operands as pseudo columns by giving their metadata a
 * property list holding "IsPseudoColumn" and "true", creating the metadata first when none exists.
 * A column counts as pseudo when a configured expression matches it by column name and table name,
 * or when the supplied column metadata marks it in its extra info. A formula counts when its name
 * is among the configured pseudo functions. Subqueries on the right side are modified recursively
 * before the base visit continues.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging {
  /// <summary>
  /// Used to modify search criteria which contain pseudo columns
  /// </summary>
  internal sealed class PseudoColumnModifier : SqlModifier
  {
    /// <summary>
    /// Configured pseudo column expressions, read once at construction and reparsed on every check.
    /// When null, the configured-expression check is skipped.
    /// </summary>
    private string[] pseudoColumns;
    /// <summary>
    /// Configured pseudo function names, compared with formula names. When null, no formula
    /// matches.
    /// </summary>
    private string[] pseudoFunctions;
    private ColumnInfoCollection columnInfos; // metadata

    public PseudoColumnModifier(ColumnInfo[] columnInfo)
    {      
      pseudoColumns = DataAccessRegistry.OptionBuilder.GetConfigAsStringArray(DbOptions.PseudoColumns, null);      
      pseudoFunctions = DataAccessRegistry.OptionBuilder.GetConfigAsStringArray(DbOptions.PseudoFunctions, null);      

      // A null or empty array leaves columnInfos null, which skips the metadata check in
      // IsPseudoColumn.
      if( columnInfo != null && columnInfo.Length > 0)
      {
        columnInfos = new ColumnInfoCollection( columnInfo );
      }
      else
      {
        columnInfos = null;
      }
    }

    protected override SqlConditionNode Visit(SqlConditionNode node)
    {
      if (node is SqlCriteria)
      {
        SqlCriteria sqlCriteria = (SqlCriteria)node;

        // Formulas are checked only on the left and subqueries only on the right. A subquery is
        // modified through Modify before base.Visit runs.
        if (sqlCriteria.GetLeft() is SqlGeneralColumn)
        {
          MarkPseudoColumn((SqlGeneralColumn)sqlCriteria.GetLeft());
        }
        else if ( sqlCriteria.GetLeft() is SqlFormulaColumn)
        {
          MarkPseudoFunction((SqlFormulaColumn) sqlCriteria.GetLeft());
        }

        if (sqlCriteria.GetRight() is SqlGeneralColumn)
        {
          MarkPseudoColumn((SqlGeneralColumn)sqlCriteria.GetRight());
        }
        else if ( sqlCriteria.GetRight() is SqlSubQueryExpression)
        {
          Modify((SqlStatement)((SqlSubQueryExpression)sqlCriteria.GetRight()).GetQuery());
        }
      }
      return base.Visit(node);
    }

    private void MarkPseudoFunction(SqlFormulaColumn sqlFormulaColumn)
    {
      if (!this.IsPseudoFunction( sqlFormulaColumn.GetColumnName() ))
      {
        return;
      }

      // Missing metadata is created with ordinal -1, type -99 and the formula's name and alias,
      // and is attached to the formula before the copy below.
      SqlColumnMeta sqlColumnMeta = sqlFormulaColumn.GetMetadata();

      if (sqlColumnMeta == null)
      {
        sqlColumnMeta = new SqlColumnMeta(new MetaInfo(-1, "", "", "", "", sqlFormulaColumn.GetColumnName(), sqlFormulaColumn.GetAlias(),
                                             -99, 0, 0, 0, 0, false, false, false, true, true, false, false,
                                             null, null, null ) );
        sqlFormulaColumn.SetMetadata( sqlColumnMeta );
      }

      // Every other field is copied from the existing info. The last constructor argument is the
      // fresh two-item list rather than a value read from that info.
      ColumnInfo oldMetaInfo = sqlColumnMeta.GetInfo();
      ItemList<string> props = new ItemList<string>();
      props.Add("IsPseudoColumn");
      props.Add("true");
      sqlColumnMeta.SetInfo(new MetaInfo(oldMetaInfo.GetOrdinal(),
                                    oldMetaInfo.GetCatalogName(), oldMetaInfo.GetSchemaName(), oldMetaInfo.GetTableName(),
                                    oldMetaInfo.GetTableAlias(), oldMetaInfo.GetColumnName(), oldMetaInfo.GetColumnAlias(),
                                    oldMetaInfo.GetDataType(), oldMetaInfo.GetBinaryDataType(),
                                    oldMetaInfo.GetColumnSize(),
                                    oldMetaInfo.GetPrecision(), oldMetaInfo.GetScale(),
                                    oldMetaInfo.GetIsDbGenerated(),
                                    oldMetaInfo.GetIsOwnedByDB(), oldMetaInfo.GetIsHidden(), oldMetaInfo.GetIsNullable(),
                                    oldMetaInfo.GetIsReadonly(), oldMetaInfo.GetIsKey(), oldMetaInfo.GetIsAutoIncrement(),
                                    oldMetaInfo.GetDescription(), oldMetaInfo.GetReference(), props ));
    }

    private void MarkPseudoColumn(SqlGeneralColumn sqlGeneralColumn)
    {
        // An unqualified column takes the statement's table name for matching.
        string tableName = sqlGeneralColumn.GetTableName();
        if( StringUtil.IsNullOrEmpty( tableName ) )
        {
          tableName = _statement.GetTableName();
        }

        if (IsPseudoColumn( tableName, sqlGeneralColumn.GetColumnName()))
        {
            SqlColumnMeta sqlColumnMeta = sqlGeneralColumn.GetMetadata();

            if (sqlColumnMeta == null)
            {
                sqlColumnMeta = new SqlColumnMeta(new MetaInfo(-1, "", "", "", "", sqlGeneralColumn.GetColumnName(), sqlGeneralColumn.GetAlias(),
                                                     -99, 0, 0, 0, 0, false, false, false, true, true, false, false,
                                                     null, null, null ) );
                sqlGeneralColumn.SetMetadata( sqlColumnMeta );
            }

            ColumnInfo oldMetaInfo = sqlColumnMeta.GetInfo();
            ItemList<string> props = new ItemList<string>();
            props.Add("IsPseudoColumn");
            props.Add("true");
            sqlColumnMeta.SetInfo(new MetaInfo(oldMetaInfo.GetOrdinal(),
                                          oldMetaInfo.GetCatalogName(), oldMetaInfo.GetSchemaName(), oldMetaInfo.GetTableName(),
                                          oldMetaInfo.GetTableAlias(), oldMetaInfo.GetColumnName(), oldMetaInfo.GetColumnAlias(),
                                          oldMetaInfo.GetDataType(), oldMetaInfo.GetBinaryDataType(),
                                          oldMetaInfo.GetColumnSize(),
                                          oldMetaInfo.GetPrecision(), oldMetaInfo.GetScale(),
                                          oldMetaInfo.GetIsDbGenerated(),
                                          oldMetaInfo.GetIsOwnedByDB(), oldMetaInfo.GetIsHidden(), oldMetaInfo.GetIsNullable(),
                                          oldMetaInfo.GetIsReadonly(), oldMetaInfo.GetIsKey(), oldMetaInfo.GetIsAutoIncrement(),
                                          oldMetaInfo.GetDescription(), oldMetaInfo.GetReference(), props ));
        }
    }

    private bool IsPseudoColumn(string tableName, string columnName)
    {
      if (pseudoColumns != null)
      {
        // One empty select statement serves as the parse context for every configured entry in
        // this call.
        SqlStatement cachedStmt = new SqlSelectStatement( null );

        foreach (string col in pseudoColumns)
        {
          SqlExpression sqlExpression;
          try
          {
            // An entry that fails to parse, or that does not parse to a plain column, never
            // matches; the catch moves on to the next entry.
            sqlExpression = ExpressionParser.ParseExpression(new SqlTokenizer(col), cachedStmt);
            if (sqlExpression is SqlGeneralColumn)
            {
              SqlGeneralColumn pseudoCol = (SqlGeneralColumn)sqlExpression;
              string pseudoColTableName = pseudoCol.GetTableName();
              // An entry matches when its column name equals columnName ignoring case, and either
              // side has no table name or both table names are equal ignoring case. Example: an
              // entry with table T and column ID matches column id in table t or with no table
              // name, but not column id in table U.
              if (StringUtil.IsNullOrEmpty(pseudoColTableName) || StringUtil.IsNullOrEmpty(tableName) || StringUtil.EqualsIgnoreCase(tableName, pseudoColTableName))
              {
                if (StringUtil.EqualsIgnoreCase(columnName, pseudoCol.GetColumnName()))
                {
                  return true;
                }
              }
            }
          }
          catch (Exception)
          {
            // invalid pseudo column
          }
        }
      }

      // This check ignores the table name and needs the column's "IsPseudoColumn" extra info to
      // parse as true. A MirorelException counts as no match, and other exceptions propagate.
      if (columnInfos != null)
      {
        try
        {
          if (columnInfos.ContainsKey(columnName) &&
              StringUtil.ParseBool( columnInfos.GetExtraInfo2(columnName, "IsPseudoColumn" ), false ) )
          {
            return true;
          }
        }
        catch (MirorelException)
        {
          // KeyError should not occur
        }
      }

      return false;
    }

    private bool IsPseudoFunction(string calcColumnName)
    {
        if (pseudoFunctions != null)
        {
            for (int i = 0; i < pseudoFunctions.Length; i++)
            {
                // Matching is by StringUtil.EqualsIgnoreCase against the formula's name only; arguments are
                // ignored.
                if (StringUtil.EqualsIgnoreCase(pseudoFunctions[i], calcColumnName))
                {
                    return true;
                }
            }
        }
        return false;
    }
  }
}
