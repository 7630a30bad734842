namespace App.Messaging {
    using System;
    using EvdeFen.Sql;

    /// <summary>
    /// Drops a sort key that evaluates to a string. A column reference is first resolved through
    /// the select list, and kept unless exactly one evaluatable column matches.
    /// </summary>
    internal sealed class OrderByStringRemover : SqlModifier {
        protected override SqlOrderSpec Visit(SqlOrderSpec e) {
            SqlExpression expr = e.GetExpr();
            if (expr is SqlGeneralColumn) {
                string alias = ((SqlGeneralColumn) expr).GetAlias();
                // comp is static and shared, so the alias must be set right before each fetch or
                // the previous alias is matched.
                comp.SetAlias(alias);
                SqlCollection<SqlColumn> items = new SqlCollection<SqlColumn>();
                SqlUtilities.FetchElement<SqlColumn>(_statement.GetColumns(), items, comp);
                // A wildcard column also matches, so "SELECT *, 'a' AS x ... ORDER BY x" yields
                // two matches and the sort key is kept.
                if (items.Size() == 1 && items.Get(0).IsEvaluatable()) {
                    expr = items.Get(0).GetExpr();
                } else {
                    return e;
                }
            }
            if (expr.IsEvaluatable() && expr.Evaluate().GetValueType() == SqlValueType.STRING) {
                // Null is returned here so the sort key is removed instead of kept.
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
	        /// 0 means a match. A column matches on its alias, and any wildcard column matches
	        /// whatever the alias is.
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
        /// Per instance, so generated names run Column0, Column1, ... across every unnamed
        /// constant, operation and sub-query column visited. For example, "SELECT 1+2, (SELECT
        /// ...)" becomes Column0 and Column1.
        /// </summary>
        private int cnt = 0;
        protected override SqlColumn Visit(SqlColumn e) {
            if (e is SqlConstantColumn) {
                SystemVariableRewriter concol = new SystemVariableRewriter();
                string name = null;
                if (e.GetAlias() == null) {
                    // A key column is named from its parameter name and does not advance cnt.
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
            // Columns that already have an alias, and all other column kinds, keep their names.
            return base.Visit(e);
        }
    }

    internal sealed class SubQueryColumnWrapper : SqlModifier {
        protected override SqlExpression Visit(SqlExpression e) {
            // Only sub-queries in the column list are wrapped. Sub-queries in other clauses pass
            // through to the base visit.
            if (e is SqlSubQueryExpression && _clause == CLAUSE_TYPE.COLUMNS) {
                SqlSubQueryExpression subq = (SqlSubQueryExpression) e;
                // The built SQL text of the sub-query becomes the column's alias.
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

        public int PrimaryFlags;
        public int Depth;
        public int ExtraFlags;
        public int SecondaryFlags;
        public bool Enabled;
        public int RetryCount;
        public int BatchSize;
        public int TimeoutSeconds;
        public int LockTimeoutMs;
        public string Prefix;
        public string Suffix;
        public bool Verbose;
        public int MaxDepth;
        public bool UseCache;
        public int Level;
        public bool Strict;
        public bool Pooled;
        public int Limit;
        public ResultOptions() { 
            // 3 sets bits 1 and 2. 58 below sets bits 2, 8, 16 and 32.
            PrimaryFlags = 3;
            Depth = 0;
            ExtraFlags = 0;
            SecondaryFlags = 58;
            Enabled = false;
            RetryCount = 0;
            BatchSize = 100;
            TimeoutSeconds = -1;
            LockTimeoutMs = 300;
            Prefix = null;
            Suffix = null;
            Verbose = false;
            MaxDepth = -1;
            UseCache = true;
            Level = 1;
            Strict = false;
            Pooled = true;
            Limit = -1;
        }
        
        // the names the cache, dialect and data-access code use: the operations to run (n, p),
        // the transfer mode (P), the schema-change flags (O, H), the row flags (V, j), bulk
        // support (R), batch and transaction size (ay, aa), command timeout (am), identifier case
        // (z), backup (ag), column name and long text limits (aI, aE), and the switches for
        // case-sensitive names (B), shortened names (A), transactions (hib), kept state (W), the
        // timestamp column (Y) and the statement id (hia)
        public int n { get { return PrimaryFlags; } set { PrimaryFlags = value; } }
        public int P { get { return Depth; } set { Depth = value; } }
        public int O { get { return SecondaryFlags; } set { SecondaryFlags = value; } }
        public int Flags { get { return SecondaryFlags; } set { SecondaryFlags = value; } }
        public int V { get { return ExtraFlags; } set { ExtraFlags = value; } }
        public bool R { get { return Enabled; } set { Enabled = value; } }
        public int ay { get { return BatchSize; } set { BatchSize = value; } }
        public int aa { get { return TimeoutSeconds; } set { TimeoutSeconds = value; } }
        public int am { get { return LockTimeoutMs; } set { LockTimeoutMs = value; } }
        public int z { get { return RetryCount; } set { RetryCount = value; } }
        public int ag { get { return Level; } set { Level = value; } }
        public int aI { get { return MaxDepth; } set { MaxDepth = value; } }
        public int aE { get { return Limit; } set { Limit = value; } }
        public bool B { get { return Verbose; } set { Verbose = value; } }
        public bool A { get { return Strict; } set { Strict = value; } }
        public bool hib { get { return UseCache; } set { UseCache = value; } }
        public bool W { get { return Pooled; } set { Pooled = value; } }
        public string Y { get { return Prefix; } set { Prefix = value; } }
        public string hia { get { return Suffix; } set { Suffix = value; } }
        public bool p(int val) { return HasPrimaryFlag(val); }
        public bool HasOperation(int val) { return HasPrimaryFlag(val); }
        public bool H(int val) { return HasSecondaryFlag(val); }
        public bool HasFlag(int val) { return HasSecondaryFlag(val); }
        public bool j(int val) { return HasExtraFlag(val); }
        public ResultOptions y() { return Clone(); }
        public ResultOptions Copy() { return Clone(); }

        public bool HasPrimaryFlag(int val) {
            // True if any bit of val is set, so a combined mask tests "any", not "all".
            return (PrimaryFlags & val) > 0;
        }
        
        public bool HasSecondaryFlag(int val) {
            return (SecondaryFlags & val) > 0;
        }
        
        public bool HasExtraFlag(int val) {
            return (ExtraFlags & val) > 0;
        }

        /// <summary>
        /// Every field must be copied here. A field added to the class but left out here keeps its
        /// constructor default in the copy.
        /// </summary>
        public ResultOptions Clone() {
            ResultOptions cf = new ResultOptions();
            cf.PrimaryFlags = this.PrimaryFlags;
            cf.Depth = this.Depth;
            cf.ExtraFlags = this.ExtraFlags;
            cf.SecondaryFlags = this.SecondaryFlags;
            cf.Enabled = this.Enabled;
            cf.RetryCount = this.RetryCount;
            cf.BatchSize = this.BatchSize;
            cf.TimeoutSeconds = this.TimeoutSeconds;
            cf.LockTimeoutMs = this.LockTimeoutMs;
            cf.Prefix = this.Prefix;
            cf.Suffix = this.Suffix;
            cf.Verbose = this.Verbose;
            cf.MaxDepth = this.MaxDepth;
            cf.UseCache = this.UseCache;
            cf.Level = this.Level;
            cf.Strict = this.Strict;
            cf.Pooled = this.Pooled;
            cf.Limit = this.Limit;

            return cf;
        }
    }
}
