/*
 * Holds SQL-tree modifiers and two settings and result holders. OrderByStringRemover replaces
 * ORDER BY items with null when they evaluate to a string constant. A bare alias is first resolved
 * through the statement's select columns. ColumnAliasAssigner gives generated names to unaliased
 * constant, operation and subquery columns. SubQueryColumnWrapper turns subquery expressions found
 * in the column list into subquery columns. ResultTable adds up counts and keeps an error, while
 * ResultOptions holds numeric flag sets tested by bitwise AND and copied field by field in Clone.
 */
namespace App.Messaging {
    using System;
    using EvdeFen.Sql;

    internal sealed class OrderByStringRemover : SqlModifier {
        protected override SqlOrderSpec Visit(SqlOrderSpec e) {
            SqlExpression expr = e.GetExpr();
            if (expr is SqlGeneralColumn) {
                string alias = ((SqlGeneralColumn) expr).GetAlias();
                // The comparer is a single static instance, so the alias set here stays in effect
                // for every instance of this class until the next call.
                comp.SetAlias(alias);
                SqlCollection<SqlColumn> items = new SqlCollection<SqlColumn>();
                SqlUtilities.FetchElement<SqlColumn>(_statement.GetColumns(), items, comp);
                // The alias resolves only when exactly one column matches and it can be evaluated.
                // Wildcard columns also match, so a list such as "*, a" yields two items and the
                // spec is returned unchanged.
                if (items.Size() == 1 && items.Get(0).IsEvaluatable()) {
                    expr = items.Get(0).GetExpr();
                } else {
                    return e;
                }
            }
            // A string-typed constant, given directly or through a resolved alias, makes the
            // method return null in place of the spec. Any other type, or an expression that
            // cannot be evaluated, keeps the spec.
            if (expr.IsEvaluatable() && expr.Evaluate().GetValueType() == SqlValueType.STRING) {
                return null;
            }
            return e;
        }
        
        private sealed class AliasColumnComparer<T> : ISqlElementComparable<T> where T : SqlColumn {
            private string alias;
	
            public void SetAlias(string alias) {
                this.alias = alias;
            }

	        /// <summary>
	        /// Returns 0 for a match: either the alias equals the column's alias ignoring case, or
	        /// the column is a wildcard whatever its alias. A null item or any other column gives
	        /// -1.
	        /// </summary>
	        public int CompareTo(T item) {
                if (item == null) {
                    return -1;
                }
                if (StringUtil.EqualsIgnoreCase(alias, item.GetAlias())) {
                    return 0;
                }
                if (item is SqlWildcardColumn) {
                    return 0;
                }
                return -1;
	        }
        }
        private static AliasColumnComparer<SqlColumn> comp = new AliasColumnComparer<SqlColumn>();
    }

    internal sealed class ColumnAliasAssigner : SqlModifier {
        /// <summary>
        /// One counter per instance, advanced only when a name is generated. Unaliased columns
        /// therefore get Column0, Column1 and so on in visit order, shared across all three column
        /// kinds.
        /// </summary>
        private int cnt = 0;
        protected override SqlColumn Visit(SqlColumn e) {
            if (e is SqlConstantColumn) {
                SystemVariableRewriter concol = new SystemVariableRewriter();
                string name = null;
                if (e.GetAlias() == null) {
                    // For a constant that concol.IsKey accepts, the name comes from the parameter
                    // name passed through StringHelper.Substring with 2, so cnt is not advanced. A
                    // constant column that already has an alias falls through to base.Visit.
                    if (concol.IsKey(e)) {
                        name = StringHelper.Substring(((SqlValueExpression) e.GetExpr()).GetParameterName(), 2);
                    } else {
                        name = "Column" + cnt++;
                    }
                    SqlConstantColumn col = (SqlConstantColumn) e;
                    return new SqlConstantColumn(name, (SqlValueExpression) col.GetExpr());
                }
            }
            if (e is SqlOperationColumn && e.GetAlias() == null) {
                string name = "Column" + cnt++;
                SqlOperationColumn col = (SqlOperationColumn) e;
                return new SqlOperationColumn(name, (SqlOperationExpression) col.GetExpr());
            }
            if (e is SqlSubQueryColumn && e.GetAlias() == null) {
                string name = "Column" + cnt++;
                SqlSubQueryColumn col = (SqlSubQueryColumn) e;
                return new SqlSubQueryColumn(name, (SqlSubQueryExpression) col.GetExpr());
            }
            return base.Visit(e);
        }
    }

    internal sealed class SubQueryColumnWrapper : SqlModifier {
        protected override SqlExpression Visit(SqlExpression e) {
            // Applies only while the current clause is the column list. The subquery's built SQL
            // text is passed as the first argument, where ColumnAliasAssigner passes the column
            // name.
            if (e is SqlSubQueryExpression && _clause == CLAUSE_TYPE.COLUMNS) {
                SqlSubQueryExpression subq = (SqlSubQueryExpression) e;
                return new SqlSubQueryColumn(SqlBuilder.CreateBuilder().Build(subq.GetQuery()), subq);
            }
            return base.Visit(e);
        }
    }

    internal class ResultTable {
        public DateValue LastRecordMaxTime;
        public int RowCount;
        public Exception Error;

        public ResultTable() { 
            RowCount = 0;
        }

        /// <summary>
        /// Row counts add up, and a later non-null error replaces an earlier one. LastRecordMaxTime is never
        /// merged.
        /// </summary>
        public void Merge(ResultTable m) {
            RowCount += m.RowCount;
            if (m.Error != null) {
                Error = m.Error;
            }
        }
    }
    
    internal class ResultOptions {
        public const int ReadFlag = 1;
        public const int WriteFlag = 2;
        public const int ExecuteFlag = 4;

        public const int ModeNone = 0;
        public const int ModeFirst = 1;
        public const int ModeSecond = 2;
        public const int ModeThird = 3;
        public const int ModeFourth = 4;

        public const int KeyFlag      = 1;
        public const int ValueFlag    = 2;
        public const int IndexFlag    = 4;
        public const int UniqueFlag   = 8;
        public const int NullableFlag = 16;
        public const int LockFlag     = 32;

        public const int FormatA = 1;
        public const int FormatB = 2;
        public const int FormatC = 4;

        public const int Unspecified = 0;
        public const int Primary     = 1;

        public const int Secondary = 1;
        public const int Tertiary  = 2;

        public int Actions;
        public int WriteMode;
        public int DataPolicy;
        public int SchemaPolicy;
        public bool BulkMode;
        public int StoreIdentifierCase;
        public int BatchSize;
        public int TransactionSize;
        public int CommandTimeout;
        public string TimeCheckColumn;
        public string QueryID;
        public bool CaseSensitive;
        public int ColumnNameMaxSize;
        public bool EnableTransaction;
        public int BackupPolicy;
        public bool SkipVowels;
        public bool KeepState;
        public int LongTextSize;
        public ResultOptions() { 
            // 3 sets ReadFlag and WriteFlag but not ExecuteFlag, so HasAction(4) is false by
            // default.
            Actions = 3;
            WriteMode = 0;
            DataPolicy = 0;
            // 58 is 32+16+8+2, so HasSchemaPolicy is true for 2, 8, 16 and 32 and false for 1 and
            // 4.
            SchemaPolicy = 58;
            BulkMode = false;
            StoreIdentifierCase = 0;
            BatchSize = 100;
            TransactionSize = -1;
            CommandTimeout = 300;
            TimeCheckColumn = null;
            QueryID = null;
            CaseSensitive = false;
            ColumnNameMaxSize = -1;
            EnableTransaction = true;
            BackupPolicy = 1;
            SkipVowels = false;
            KeepState = true;
            LongTextSize = -1;
        }
        
        public bool HasAction(int val) {
            // True when any bit of val is set in Actions, so a combined value passes on a partial
            // match. For example, HasAction(5) with Actions 3 is true through bit 1.
            return (Actions & val) > 0;
        }
        
        public bool HasSchemaPolicy(int val) {
            return (SchemaPolicy & val) > 0;
        }
        
        public bool HasDataPolicy(int val) {
            return (DataPolicy & val) > 0;
        }

        /// <summary>
        /// Copies every field into a fresh instance, so changing the copy's numeric and flag fields
        /// leaves this one alone. A field added to the class must also be copied here, or it keeps
        /// the constructor default.
        /// </summary>
        public ResultOptions Clone() {
            ResultOptions cf = new ResultOptions();
            cf.Actions = this.Actions;
            cf.WriteMode = this.WriteMode;
            cf.DataPolicy = this.DataPolicy;
            cf.SchemaPolicy = this.SchemaPolicy;
            cf.BulkMode = this.BulkMode;
            cf.StoreIdentifierCase = this.StoreIdentifierCase;
            cf.BatchSize = this.BatchSize;
            cf.TransactionSize = this.TransactionSize;
            cf.CommandTimeout = this.CommandTimeout;
            cf.TimeCheckColumn = this.TimeCheckColumn;
            cf.QueryID = this.QueryID;
            cf.CaseSensitive = this.CaseSensitive;
            cf.ColumnNameMaxSize = this.ColumnNameMaxSize;
            cf.EnableTransaction = this.EnableTransaction;
            cf.BackupPolicy = this.BackupPolicy;
            cf.SkipVowels = this.SkipVowels;
            cf.KeepState = this.KeepState;
            cf.LongTextSize = this.LongTextSize;

            return cf;
        }
    }
}
