/*
 * Renames SELECT columns whose aliases clash with another column's alias from the same table, so
 * the result keeps unique aliases. ApplyNormalization casts each statement to a query and passes
 * it to NormalizeQuery. NormalizeQuery hands the column collection and the statement's table to
 * FixColumnAliases, which changes the collection in place. Any exception from this path is added
 * to the shared error list instead of being thrown.
 */
using EvdeFen.Sql;
using System;
using System.Collections.Generic;

namespace DataAccess
{
    internal sealed class FixedAliasNormalizer : StatementNormalizerBase
    {
        public FixedAliasNormalizer(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.FixUniqueAlias, metadata)
        {
            CriteriaErrors = errors;
        }

        /// <summary>
        /// Runs once, before the first instance or static member is used, so QueryNormalizer2's
        /// resolver is registered before any normalization.
        /// </summary>
        static FixedAliasNormalizer()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// A statement that is not a SqlQueryStatement fails the cast, and that exception is
        /// recorded in CriteriaErrors like any other.
        /// </summary>
        protected internal override void ApplyNormalization(SqlStatement statement)
        {
            try
            {
                // The returned statement is discarded because the changes are made to the
                // statement's own column collection.
                NormalizeQuery((SqlQueryStatement)statement);
            }
            catch (Exception ex)
            {
                CriteriaErrors.Add(ex);
            }
        }

        protected internal override bool NeedsNormalization(SqlStatement statement)
        {
            return true;
        }

        private static SqlQueryStatement NormalizeQuery(SqlQueryStatement query)
        {
            if (!(query is SqlSelectStatement))
            {
                return query;
            }
            SqlSelectStatement sqlSelectStatement = (SqlSelectStatement)query;
            object columns = sqlSelectStatement.GetColumns();
            FixColumnAliases(columns as SqlCollection<SqlColumn>, sqlSelectStatement.GetTable());
            sqlSelectStatement.SetColumns(columns as SqlCollection<SqlColumn>);
            return sqlSelectStatement;
        }

        private static void FixColumnAliases(SqlCollection<SqlColumn> columns, SqlTable table)
        {
            if (columns == null)
            {
                return;
            }
            // Goes from the last column to the first. Each column is compared with every other
            // column, including later ones that may already have been replaced. For example, two
            // columns aliased "X" from one table: index 1 counts index 0 as a duplicate and is
            // renamed using count 1. Index 0 then compares against that new alias.
            for (int index = columns.Size() - 1; index >= 0; index--)
            {
                SqlColumn column = (SqlColumn)columns.Get(index);
                if (column is SqlGeneralColumn && column is SqlWildcardColumn && !(column is SqlFormulaColumn))
                {
                    continue;
                }
                string alias = column.GetAlias();
                int duplicates = 0;
                if (alias != null)
                {
                    for (int i = 0; i < columns.Size(); i++)
                    {
                        SqlColumn other = (SqlColumn)columns.Get(i);
                        if (i == index || other.GetAlias() == null)
                        {
                            continue;
                        }
                        if (!SmpSessionTable.KeysEqual<string, string>(alias, other.GetAlias(), '\u02B9', '\u031A'))
                        {
                            continue;
                        }
                        // If both columns name a table, those table aliases are compared. If only
                        // one does, its table alias is compared with the statement's table alias.
                        // If neither does, they count as the same table.
                        bool sameTable = false;
                        if (other.GetTable() != null && column.GetTable() != null)
                        {
                            if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(other.GetTable().GetAlias() as string, column.GetTable().GetAlias() as string))
                            {
                                sameTable = true;
                            }
                        }
                        else if (other.GetTable() != null)
                        {
                            if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(other.GetTable().GetAlias() as string, table.GetAlias() as string))
                            {
                                sameTable = true;
                            }
                        }
                        else if (column.GetTable() != null)
                        {
                            if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(column.GetTable().GetAlias() as string, table.GetAlias() as string))
                            {
                                sameTable = true;
                            }
                        }
                        else
                        {
                            sameTable = true;
                        }
                        if (sameTable)
                        {
                            duplicates++;
                        }
                    }
                }
                if (duplicates <= 0)
                {
                    continue;
                }
                // The count of same-table clashes becomes part of the new alias, so columns with
                // different counts get different names.
                object newAlias = MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(alias, duplicates, '\u02EC', 702);
                // A column that is neither general nor formula keeps its object, so the Set below
                // writes it back unchanged.
                SqlColumn renamed = column;
                if (column is SqlGeneralColumn)
                {
                    renamed = new SqlGeneralColumn(column.GetTable(), column.GetColumnName(), (string)newAlias, column.GetValueExpr());
                }
                else if (column is SqlFormulaColumn)
                {
                    renamed = new SqlFormulaColumn(column.GetColumnName(), newAlias as string, ((SqlFormulaColumn)column).GetParameters(), ((SqlFormulaColumn)column).GetOverClause());
                    ((SqlFormulaColumn)renamed).SetDistinct(((SqlFormulaColumn)column).IsDistinct());
                }
                columns.Set(index, renamed);
            }
        }

        internal static DateTime AddMonthsToDate(ref DateTime date, int months, int key, char check)
        {
            // Adds the months only when check XOR key, minus 64, is zero. Otherwise it returns
            // default(DateTime), and the ref date is never modified.
            if ((check ^ key) - 64 == 0)
            {
                return date.AddMonths(months);
            }
            return default(DateTime);
        }
    }
}
