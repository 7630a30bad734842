using System;
using System.Collections.Generic;
using EvdeFen.Sql;
using CData = EvdeFen;

namespace App.Messaging
{
    /// <summary>
    /// Holds the resolved roots of one query. A distinct root is split out into the left chain and
    /// an ordered one into the right chain. The plan binds columns to table metadata and builds the
    /// pushed-down SELECT.
    /// </summary>
    internal class QueryPlan : QueryContext2
    {
        /// <summary>
        /// Indicates whether the query selects distinct rows.
        /// </summary>
        private bool distinct;

        /// <summary>
        /// List of where+having conditions (criteria) for this query.
        /// </summary>
        private GroupedColumns<string, ClauseNodes> sources;

        /// <summary>
        /// Number of root expressions that are neither aggregates, ordered nor correlated.
        /// </summary>
        private int standaloneCount;

        /// <summary>
        /// Indicates whether an ordered, non-aggregate root is kept in the right chain.
        /// </summary>
        private bool splitOrdered;

        /// <summary>
        /// Parameter context of the query.
        /// </summary>
        private IParameterContext parameterContext;

        /// <summary>
        /// Plans which parts of the query are pushed down to the data source.
        /// </summary>
        private QueryPushdownPlanner planner;

        /// <summary>
        /// Cache of values bound to columns.
        /// </summary>
        private SqlValueCache valueCache;

        /// <summary>
        /// Column count.
        /// </summary>
        private int columnCount;

        /// <summary>
        /// Table count.
        /// </summary>
        private int tableCount;

        private ItemList<ExpressionNode> leftChain;

        private ItemList<ExpressionNode> rightChain;

        private KeyValueMap<int, ItemList<CData.Sql.SqlTable>> tableMap;

        /// <summary>
        /// The roots, once GetRoots has built them.
        /// </summary>
        private ItemList<ExpressionNode> y;

        /// <summary>
        /// The column nodes of the roots and chains, collected by GetRoots.
        /// </summary>
        private ItemList<ColumnNode> o;

        /// <summary>
        /// Standard constructor.
        /// </summary>
        public QueryPlan()
        {
            this.leftChain = new ItemList<ExpressionNode>();
            this.rightChain = new ItemList<ExpressionNode>();
            this.tableMap = new KeyValueMap<int, ItemList<EvdeFen.Sql.SqlTable>>();
        }
        
        /// <summary>
        /// Collects the column nodes of all roots and of the first node of each chain.
        /// </summary>
        private void CollectColumns()
        {
            // Roots come first, then the columns of the first node of the left chain, then those
            // of the right chain. Only the first node of each chain is scanned, because the rest
            // of the chain comes from flattening that node.
            ItemList<ColumnNode> sr = new ItemList<ColumnNode>();
            ItemEnumerator2<ExpressionNode> en = this.y.Iterate();
            try
            {
                while (en.MoveNext())
                {
                    ExpressionNode node = en.s;
                    sr.AddAll(CollectColumnNodes(node));
                }
            }
            finally
            {
                if (en != null) ((System.IDisposable)en).Dispose();
            }
            ItemList<ColumnNode> lc = new ItemList<ColumnNode>();
            en = this.leftChain.Iterate();
            try
            {
                if (en.MoveNext())
                {
                    ExpressionNode node = en.s;
                    lc.AddAll(CollectColumnNodes(node));
                }
            }
            finally
            {
                if (en != null) ((System.IDisposable)en).Dispose();
            }
            en = this.rightChain.Iterate();
            try
            {
                if (en.MoveNext())
                {
                    ExpressionNode node = en.s;
                    lc.AddAll(CollectColumnNodes(node));
                }
            }
            finally
            {
                if (en != null) ((System.IDisposable)en).Dispose();
            }
            using (var a = lc.Iterate())
            {
                while (a.MoveNext())
                {
                    ColumnNode t = a.s;
                    sr.Add(t);
                }
            }
            this.o = sr;
        }
       
        /// <summary>
        /// Flattens given nodes down to their leaves, keeping flagged column nodes whole.
        /// </summary>
        /// <param name="current">Node collection (root nodes)</param>
        private ItemList<ExpressionNode> FlattenNodes(ItemList<ExpressionBase> current)
        {
            // Recursion stops at ColumnFlagNode and at leaves, so the result holds only those, in
            // depth-first order.
            ItemList<ExpressionNode> pd = new ItemList<ExpressionNode>();
            using (var en = current.Iterate())
            {
                while (en.MoveNext())
                {
                    ExpressionNode c = en.s;
                    if (c is ColumnFlagNode)
                    {
                        pd.Add(c);
                    }
                    else
                    {
                        ItemList<ExpressionBase> ch = c.GetChildren();
                        if (ch == null || ch.Size() == 0)
                        {
                            pd.Add(c);
                        }
                        else
                        {
                            pd.AddAll(FlattenNodes(ch));
                        }
                    }
                }
            }
            return pd;
        }

        /// <summary>
        /// Checks whether the topmost parent of the parameter is a scalar subquery.
        /// </summary>
        /// <param name="param">Parameter to evaluate.</param>
        private bool IsUnderScalarSubQuery(ExpressionNode param)
        {
            // Walks up to the topmost ancestor. Only that ancestor's type is tested, not any node
            // in between.
            while (param.GetParent() != null)
            {
                param = param.GetParent();
            }
            return param is ScalarSubQueryNode;
        }

        /// <summary>
        /// Binds the column nodes of the given expression to columns of the given table,
        /// expanding wildcards into separate column nodes.
        /// </summary>
        /// <param name="i">Is insert?</param>
        /// <returns>Expanded column nodes, or null.</returns>
        private ItemList<ColumnNode> BindColumnNode(bool i, bool inner, KeyValueMap<string, ItemList<EvdeFen.Sql.ColumnInfo>> tables, EvdeFen.Sql.ColumnInfo[] source, ExpressionNode param, EvdeFen.Sql.SqlTable t, int o)
        {
            // Children are bound first. A wildcard child that expands into several columns is
            // replaced once for each expanded node, through SetChildren.
            ItemList<ExpressionBase> ia = param.GetChildren();
            ItemList<ColumnNode> up = null;
            if (ia != null)
            {
                using (var en = ia.Iterate())
                {
                    while (en.MoveNext())
                    {
                        ExpressionBase m = en.s;
                        up = BindColumnNode(i, inner, tables, source, (ExpressionNode)m, t, o);
                        if (up != null)
                        {
                            using (var up2 = up.Iterate())
                            {
                                while (up2.MoveNext())
                                {
                                    ColumnNode up3 = up2.s;
                                    param.SetChildren(m, up3);
                                }
                            }
                            up = null;
                        }
                    }
                }
            }
            if (param is ColumnNode)
            {
                ColumnNode q = param as ColumnNode;
                bool pseudo = this.IsUnderScalarSubQuery(param);
                // Under a scalar subquery, the table name is compared; elsewhere the alias is
                // compared. A mismatch means this table does not own the column, and null is
                // returned.
                string hasn = pseudo ? q.GetTable().GetName() : q.GetTable().GetAlias();
                string n = pseudo ? t.GetName() : t.GetAlias();
                if (!IdentifierComparison.EqualsIgnoreCase(hasn, n))
                {
                    return null;
                }
                bool done = false;
                if (IdentifierComparison.EqualsIgnoreCase(q.GetColumnName(), "*"))
                {
                    up = new ItemList<ColumnNode>();
                    done = true;
                    foreach (EvdeFen.Sql.ColumnInfo c in source)
                    {
                        // For an inner binding, only columns whose table alias matches this table
                        // are expanded. Otherwise every source column is expanded.
                        if ((!inner) | (IdentifierComparison.EqualsIgnoreCase(c.GetTableAlias(), t.GetAlias())))
                        {
                            ColumnNode dest0 = q.CloneWithPosition(q.GetSortOrder(), q.GetSourceLocation());
                            up.Add(dest0);
                            // The bind index is the offset plus the column ordinal. For example, o
                            // = 10 and ordinal 3 bind to 13.
                            int destIdx = o + c.GetOrdinal();
                            dest0.Bind(destIdx, AdjustColumnInfo(i, c, t.GetAlias()));
                        }
                    }
                }
                else
                {
                    EvdeFen.Sql.ColumnInfo c = null;
                    // A leaf is first matched by its column alias against the source.
                    if (((ExpressionBase)q).IsLeaf())
                    {
                        foreach (EvdeFen.Sql.ColumnInfo c1 in source)
                        {
                            if (IdentifierComparison.EqualsIgnoreCase(c1.GetColumnAlias(), q.GetColumnAlias()))
                            {
                                c = c1;
                                break;
                            }
                        }
                    }
                    if (c == null)
                    {
                        // The fallback key is lowercased "name::alias" for an inner binding and
                        // the plain name otherwise. It must match how the tables map was keyed.
                        string qt = inner ? (q.GetColumnName() + "::" + q.GetTable().GetAlias()) : q.GetColumnName();
                        qt = qt.ToLower();
                        if (tables.ContainsKey(qt))
                        {
                            var found = tables.Get(qt);
                            // More than one metadata entry under the same key throws as an
                            // ambiguous column.
                            if (found.Size() > 1)
                            {
                                QueryResolver.ThrowAmbiguousColumn(found.Get(0).GetColumnAlias(), null);
                            }
                            c = found.Get(0);
                        }
                    }
                    if (c != null)
                    {
                        done = true;
                        int destIdx = o + c.GetOrdinal();
                        q.Bind(destIdx, AdjustColumnInfo(i, c, t.GetAlias()));
                    }
                }
                // An unbound column that is not a pseudo column throws. A pseudo column may stay
                // unbound.
                if (!done && !((ExpressionBase)q).IsPseudoColumn())
                {
                    throw new Exception("Column or function '" + param.GetName2() + "' is not recognized");
                }
            }
            return up;
        }

        /// <summary>
        /// Returns metadata with the given table alias and without the internal table name.
        /// </summary>
        /// <param name="i">Is insert?</param>
        /// <param name="n">Source metadata.</param>
        /// <param name="p">Table alias.</param>
        private EvdeFen.Sql.ColumnInfo AdjustColumnInfo(bool i, EvdeFen.Sql.ColumnInfo n, string p)
        {
            // Metadata is copied only for inserts. Otherwise the same instance is returned
            // unchanged.
            if (!i)
            {
                return n;
            }
            string rno = n.GetExtraInfo("InternalTableName");
            ItemList<string> eins = null;
            if (rno != null && rno.Length > 0)
            {
                // The extra info is a flat list of name, value pairs. The trailing pair sets
                // InternalTableName to an empty value after all copied entries.
                eins = new ItemList<string>();
                foreach (string kys in n.ListExtraInfoNames())
                {
                    eins.Add(kys);
                    eins.Add(n.GetExtraInfo(kys));
                }
                eins.Add("InternalTableName");
                eins.Add("");
            }
            return new EvdeFen.Sql.MetaInfo(n.GetOrdinal(), n.GetCatalogName(), n.GetSchemaName(), n.GetTableName(),
                p, n.GetColumnName(), n.GetColumnAlias(), n.GetDataType(), n.GetBinaryDataType(), n.GetColumnSize(), n.GetPrecision(), n.GetScale(),
                n.GetIsDbGenerated(), n.GetIsOwnedByDB(), n.GetIsHidden(), n.GetIsNullable(), n.GetIsReadonly(), n.GetIsKey(), n.GetIsAutoIncrement(), n.GetDescription(),  n.GetReference(),
                eins);
        }

        /// <summary>
        /// Collects the tables of the given source into the list and returns the columns belonging to them.
        /// </summary>
        private ItemList<ColumnNode> CollectTableColumns(EvdeFen.Sql.SqlTable t, ItemList<EvdeFen.Sql.SqlTable> list, bool nt)
        {
            // For a plain table, the table itself is recorded and its columns are selected by
            // alias. A nested join records each table inside it instead.
            if (!nt)
            {
                list.Add(t);
                return GetDistinctColumns(t.GetAlias());
            }
            {
                ItemList<ColumnNode> base_0 = GetDistinctColumns(null);
                ItemList<EvdeFen.Sql.SqlTable> ravt = QueryResolver.GetTableSources(t);
                ItemList<ColumnNode> found = new ItemList<ColumnNode>();
                using (var ravt2 = ravt.Iterate())
                {
                    while (ravt2.MoveNext())
                    {
                        EvdeFen.Sql.SqlTable en = ravt2.s;
                        list.Add(en);
                        string curT = en.GetAlias();
                        int i = 0;
                        while (i < base_0.Size())
                        {
                            ColumnNode jc = base_0.Get(i);
                            // After RemoveAt, i is not advanced, because the next column has
                            // shifted into position i.
                            if ((StringHelper.EqualsIgnoreCase(curT, ((ExpressionNode)jc).GetTableAlias())))
                            {
                                /* ok transfer value */
                                base_0.RemoveAt(i);
                                found.Add(jc);
                            }
                            else
                            {
                                i++;
                            }
                        }
                    }
                    return found;
                }
            }
        }
        
        /// <summary>
        /// Sets whether the query selects distinct rows.
        /// </summary>
        public void SetDistinct(bool yt)
        {
            distinct = yt;
        }

        /// <summary>
        /// Gets whether the query selects distinct rows.
        /// </summary>
        public bool IsDistinct()
        {
            return distinct;
        }

        /// <summary>
        /// Sets criteria conditions to be used by this query for resolution.
        /// </summary>
        /// <param name="cx">Column references</param>
        /// <param name="z">Whether an ordered, non-aggregate root goes to the right chain.</param>
        public void SetSources(GroupedColumns<string, ClauseNodes> cx, bool z)
        {
            sources = cx;
            splitOrdered = z;
        }

        /// <summary>
        /// Binds the column nodes of all roots to the columns of the given tables,
        /// expanding wildcards, then rebuilds the column list.
        /// </summary>
        public void BindColumns(bool insert, bool noCrossTables, ItemList<EvdeFen.Sql.SqlTable> list, KeyValueMap<string, ItemList<EvdeFen.Sql.ColumnInfo>> tables, EvdeFen.Sql.ColumnInfo[] source, int destPfx)
        {
            // Roots are bound in place. The list returned by GetRoots is the cached list, so
            // changes here persist.
            ItemList<ExpressionNode> empty = GetRoots();
            for (int q = 0; q < empty.Size(); q++)
            {
                ExpressionNode exp = empty.Get(q);
                using (var en = list.Iterate())
                {
                    while (en.MoveNext())
                    {
                        EvdeFen.Sql.SqlTable aliastable = en.s;
                        ItemList<ColumnNode> u = BindColumnNode(insert, noCrossTables, tables, source, exp, aliastable, destPfx);
                        if (u != null && u.Size() > 0)
                        {
                            // A wildcard root is replaced by its expansions. For example, 3
                            // columns replace 1 root, so q and standaloneCount both grow by 2, and
                            // q then points at the last inserted node.
                            empty.RemoveAt(q);
                            int w1 = q;
                            using (var u2 = u.Iterate())
                            {
                                while (u2.MoveNext())
                                {
                                    ColumnNode w2 = u2.s;
                                    empty.InsertAt(w1++, w2);
                                }
                            }
                            int adj = u.Size() - 1;
                            q += adj;
                            standaloneCount += adj;
                        }
                    }
                }
            }
            /* second, bind the first node of each chain against every table */
            {
                using (var en = list.Iterate())
                {
                    while (en.MoveNext())
                    {
                        EvdeFen.Sql.SqlTable exTable = en.s;
                        using (var en1 = this.leftChain.Iterate())
                        {
                            if (en1.MoveNext())
                            {
                                ExpressionNode exp = en1.s;
                                BindColumnNode(insert, noCrossTables, tables, source, exp, exTable, destPfx);
                            }
                        }
                        using (var en2 = this.rightChain.Iterate())
                        {
                            if (en2.MoveNext())
                            {
                                ExpressionNode exp = en2.s;
                                BindColumnNode(insert, noCrossTables, tables, source, exp, exTable, destPfx);
                            }
                        }
                    }
                }
            }
            // The column list is rebuilt because binding may have replaced nodes.
            CollectColumns();
        }

        /// <summary>
        /// Sets the parameter context and the value cache of the query.
        /// </summary>
        /// <param name="ii">Parameter context.</param>
        /// <param name="tc">Cache of values bound to columns.</param>
        public void Initialize(IParameterContext ii, SqlValueCache tc)
        {
            parameterContext = ii;
            this.valueCache = tc;
        }

        /// <summary>
        /// Gets the parameter context, building the roots first.
        /// </summary>
        public IParameterContext GetMetaSource()
        {
            // GetRoots is called for its side effect, which builds the chains and the column list
            // before the context is used.
            GetRoots();
            return parameterContext;
        }

        /// <summary>
        /// Returns all column nodes of the given expression tree.
        /// </summary>
        private ItemList<ColumnNode> CollectColumnNodes(ExpressionNode param)
        {
            // Children are added before the node itself (post-order).
            ItemList<ColumnNode> pu = new ItemList<ColumnNode>();
            ItemList<ExpressionBase> q = param.GetChildren();
            if (q != null)
            {
                using (var en = q.Iterate())
                {
                    while (en.MoveNext())
                    {
                        ExpressionBase o = en.s;
                        pu.AddAll(CollectColumnNodes((ExpressionNode)o));
                    }
                }
            }
            if (param is ColumnNode)
            {
                pu.Add((param as ColumnNode));
            }
            return pu;
        }

        /// <summary>
        /// Appends the qualified name, alias and cross apply of the table.
        /// </summary>
        /// <param name="nt">Builder to append to.</param>
        /// <param name="ct">Table to append.</param>
        private TextBuilder AppendTableName(TextBuilder nt, SqlTable ct)
        {
            bool dot = false;
            // Catalog, schema and name are joined with dots, and only the parts that are present
            // appear. For example, schema s and name t give [s].[t].
            if (ct.GetCatalog() != null)
            {
                nt = SqlColumnExpression.AppendBracketedName(nt, ct.GetCatalog());
                dot = true;
            }
            if (ct.GetSchema() != null)
            {
                if (dot)
                {
                    nt.Append(".");
                }
                nt = SqlColumnExpression.AppendBracketedName(nt, ct.GetSchema());
                dot = true;
            }
            if (ct.GetName() != null)
            {
                if (dot)
                {
                    nt.Append(".");
                }
                nt = SqlColumnExpression.AppendBracketedName(nt, ct.GetName());
            }
            string alias = ct.GetAlias();
            if (!IdentifierComparison.IsNullOrEmptyName(alias))
            {
                nt.Append(" AS ");
                nt = SqlColumnExpression.AppendBracketedName(nt, alias);
            }
            var ca = ct.GetCrossApply();
            if (ca != null)
            {
                var builder = SqlBuilder.CreateBuilder();
                nt.Append(builder.BuildCrossApply(ca));
            }
            return nt;
        }

        /// <summary>
        /// Builds the SQL suffix for the provided tables.
        /// </summary>
        private String BuildSuffix(ItemList<SqlTable> tables)
        {
            return planner.BuildSqlSuffix(GetRoots(), tables);
        }
        
        /// <summary>
        /// Returns the distinct root expressions of all clauses, sorted by ordinal.
        /// </summary>
        public ItemList<ExpressionNode> GetRoots()
        {
            // The roots are built once. Later changes to sources or splitOrdered have no effect
            // after that.
            if (y != null)
            {
                return y;
            }
            ExpressionNode pseudo = null;
            ExpressionNode val = null;
            Dictionary<ExpressionNode, Object> ta = new Dictionary<ExpressionNode, Object>();
            foreach (ClauseNodes i1 in sources.Values)
            {
                using (var u2 = i1.AsList().Iterate())
                {
                    while (u2.MoveNext())
                    {
                        ExpressionNode a = u2.s;
                        ExpressionNode t = a;
                        while (t.GetParent() != null)
                        {
                            t = t.GetParent();
                        }
                        // Roots are compared at the top ancestor, so every node of one tree maps
                        // to a single root. Each distinct or split-ordered root is kept aside and
                        // left out of the root list.
                        if (t.IsDistinct())
                        {
                            pseudo = t;
                        }
                        else if (splitOrdered && t.IsOrdered() && !t.IsAggregate())
                        {
                            val = t;
                        }
                        else if (!ta.ContainsKey(t))
                        {
                            ta.Add(t, marker);
                        }
                    }
                }
            }
            
            if (pseudo != null)
            {
                leftChain = FlattenNodes(pseudo.GetChildren());
                leftChain.Insert(0, pseudo);
            }
            if (val != null)
            {
                rightChain = FlattenNodes(val.GetChildren());
                rightChain.Insert(0, val);
            }
            ItemList<ExpressionNode> eu = new ItemList<ExpressionNode>();
            foreach (ExpressionNode k in ta.Keys)
            {
                eu.Add(k);
            }
            ExpressionNode[] eu0 = eu.ToArray(typeof(ExpressionNode));
            // Sorting by ordinal keeps the roots in their query order instead of dictionary order.
            Array.Sort<ExpressionNode>(eu0, new JoinOrderComparer());
            standaloneCount = 0;
            foreach (ExpressionNode k in eu0)
            {
                if (!k.IsAggregate() && !k.IsOrdered() && !k.IsCorrelated())
                {
                    standaloneCount++;
                }
            }
            eu.Clear();
            eu.AddAll(eu0);
            y = eu;
            CollectColumns();
            return eu;
        }

        /// <summary>
        /// Gets number of root expressions that are neither aggregates, ordered nor correlated.
        /// </summary>
        public int GetStandaloneCount()
        {
            return standaloneCount;
        }

        /// <summary>
        /// Gets the column count.
        /// </summary>
        public int GetColumnCount()
        {
            return columnCount;
        }

        /// <summary>
        /// Sets the column count.
        /// </summary>
        public void SetColumnCount(int x)
        {
            columnCount = x;
        }

        /// <summary>
        /// Gets the table count.
        /// </summary>
        public int GetTableCount()
        {
            return tableCount;
        }

        /// <summary>
        /// Sets the table count.
        /// </summary>
        public void SetTableCount(int x)
        {
            tableCount = x;
        }

        /// <summary>
        /// Returns the left chain.
        /// </summary>
        public ItemList<ExpressionNode> GetLeftChain()
        {
            return leftChain;
        }

        /// <summary>
        /// Returns the right chain.
        /// </summary>
        public ItemList<ExpressionNode> GetRightChain()
        {
            return rightChain;
        }

        /// <summary>
        /// Gets tables stored under an index in join decomposition.
        /// </summary>
        public ItemList<EvdeFen.Sql.SqlTable> GetTables(int n)
        {
            // Throws or returns whatever the map's r gives for a missing index. Index 0 is read by
            // Prepare.
            return tableMap.Get(n);
        }

        /// <summary>
        /// Sets tables stored under an index in join decomposition.
        /// </summary>
        public void SetTables(int n, ItemList<EvdeFen.Sql.SqlTable> x)
        {
            if (tableMap == null)
            {
                tableMap = new KeyValueMap<int, ItemList<EvdeFen.Sql.SqlTable>>();
            }
            tableMap.Put(n, x);
        }

        /// <summary>
        /// Initializes the pushdown planner.
        /// </summary>
        public void Prepare(int m1, int m2)
        {
            // The planner is created once, so later calls with other limits are ignored.
            // Initialize must have run first, because parameterContext is read here.
            if (planner == null)
            {
                planner = new QueryPushdownPlanner(m1, m2, parameterContext.GetStatement());
                planner.PlanPushdown(GetRoots(), tableMap.Get(0));
            }
        }

        /// <summary>
        /// Asks the pushdown planner about the given table.
        /// </summary>
        public bool HasTable(EvdeFen.Sql.SqlTable x)
        {
            return planner.IsAlwaysFalse(x);
        }
        
        /// <summary>
        /// Gets the cache of values bound to columns.
        /// </summary>
        public SqlValueCache GetValueCache()
        {
            return this.valueCache;
        }

        /// <summary>
        /// Calculates query parameters for provided table.
        /// </summary>
        public EvdeFen.Sql.QueryParameterCollection GetParameters(EvdeFen.Sql.SqlTable x)
        {
            return planner.GetTableParameters(x);
        }

        /// <summary>
        /// Gets the pushdown joins of the given table.
        /// </summary>
        public GroupedColumns<ColumnNode, FlaggedList> GetRows(EvdeFen.Sql.SqlTable tx, int xt)
        {
            return planner.GetPushdownJoins(GetRoots(), tx, xt);
        }
        
        /// <summary>
        /// Builds the SELECT statement for given table.
        /// </summary>
        /// <param name="dis">Whether to select distinct rows.</param>
        /// <param name="t">Table to select from.</param>
        /// <param name="nt">Whether the table is a nested join.</param>
        /// <param name="db">Connection used to normalize the statement, or null.</param>
        public EvdeFen.Sql.SqlParser BuildSelect(bool dis, EvdeFen.Sql.SqlTable t, bool nt, EvdeFen.Sql.IDataConnection db)
        {
            ItemList<EvdeFen.Sql.SqlTable> alias = new ItemList<EvdeFen.Sql.SqlTable>();
            ItemList<ColumnNode> lst = CollectTableColumns(t, alias, nt);

            TextBuilder cv = new TextBuilder();
            cv.Append("SELECT ");
            if (dis)
            {
                cv.Append("DISTINCT ");
            }

            // An empty column list also selects *.
            bool all = lst.Size() == 0;
            bool otherThanWildcard = false; /* others like funs exps etc; we cannot mix wildcard w other columns  if we want this to be complete SQL */
            using (var l = lst.Iterate())
            {
                while (l.MoveNext())
                {
                    ColumnNode c = l.s;
                    all = all || IdentifierComparison.EqualsIgnoreCase(c.GetColumnAlias(), "*");
                    otherThanWildcard = otherThanWildcard || ((ExpressionBase)c).IsPseudoColumn() || ((ExpressionBase)c).IsLeaf();
                }
            }
            bool laisvas = false;
            if (all)
            {
                cv.Append("*");
                laisvas = true;
            }
            // When a wildcard is present, only pseudo columns and leaves are appended after *,
            // so a wildcard plus a leaf gives "SELECT *, col".
            if (!all || otherThanWildcard)
            {
                using (var rty = lst.Iterate())
                {
                    while (rty.MoveNext())
                    {
                        ColumnNode c = rty.s;
                        if ((!all || (((ExpressionBase)c).IsPseudoColumn() || ((ExpressionBase)c).IsLeaf())))
                        {
                            // Columns of a pseudo table are written only when the table has a
                            // cross apply.
                            if (!c.GetTable().IsPseudoTable() || (t.GetCrossApply() != null)) //expanded cross-applies - not for pseudo
                            {
                                if (laisvas)
                                {
                                    cv.Append(", ");
                                }
                                cv = c.AppendSql(cv);
                                laisvas = true;
                            }
                        }
                    }
                }
            }
            
            cv.Append(" FROM ");
            if (nt)
            {
                cv.Append(EvdeFen.Sql.SqlBuilder.CreateBuilder().BuildTable(t.GetNestedJoin()));
            }
            else
            {
                cv = AppendTableName(cv, t);
            }
            string tables = BuildSuffix(alias);
            cv.Append(" ").Append(tables);

            // The text is parsed back so the caller receives a parsed statement. Normalization
            // needs a connection and is skipped without one.
            EvdeFen.Sql.SqlParser parser = EvdeFen.Sql.SqlParser.Parse(cv.ToString());
            
            if (db != null)
            {
                EvdeFen.Sql.SqlParser.Normalize(parser, db);
            }
            return parser;
        }

        /// <summary>
        /// Gets the column nodes of the given table alias (or of all tables), after duplicates removal.
        /// </summary>
        /// <param name="jg1">Table alias, or null for all tables.</param>
        public ItemList<ColumnNode> GetDistinctColumns(string jg1)
        {
            GetRoots();
            object EDI = new object();
            KeyValueMap<string, object> unique = new KeyValueMap<string, object>();
            ItemList<ColumnNode> ol = new ItemList<ColumnNode>();
            using (var en = this.o.Iterate())
            {
                while (en.MoveNext())
                {
                    ColumnNode o = en.s;
                    Guard.Assert(o.GetTable() != null);
                    // A column is taken if its table is a pseudo table, or if no alias was asked
                    // for and it is not an ExpressionColumn, or if its alias matches jg1.
                    if (o.GetTable().IsPseudoTable() || (jg1 == null && !(o is ExpressionColumn)) || IdentifierComparison.EqualsIgnoreCase(o.GetTable().GetAlias(), jg1))
                    {
                        if (((ExpressionBase)o).IsPseudoColumn())
                        {
                            // A correlated, non-distinct pseudo column is left out. Other flagged
                            // pseudo columns throw, because their value cannot come from the
                            // source.
                            if (((ExpressionNode)o).IsCorrelated() && !((ExpressionNode)o).IsDistinct())
                            {
                                continue;
                            }
                            else if (((ExpressionNode)o).IsGrouped() || ((ExpressionNode)o).IsWindowed() || o.IsOrdered() || ((ExpressionNode)o).IsAggregate() || ((ExpressionNode)o).IsDistinct())
                            {
                                throw new Exception("Query cannot be executed since there are no results for server function or pseudo-column value: " + o.GetName2());
                            }
                        }
                        string colN = o.GetColumnName();
                        if (colN != null)
                        {
                            string body = o.GetTable().GetAlias();
                            // The dedup key is uppercased. For example, column id, table o and
                            // alias x with a null jg1 give "ID->O->X", so the same column from two
                            // tables stays separate.
                            if ((jg1 == null) && (body != null))
                            {
                                colN = colN + "->" + body;
                            }
                            colN = colN.ToUpper();
                        }
                        if (((ExpressionBase)o).IsLeaf())
                        {
                            string colA = o.GetColumnAlias();
                            if (colA != null)
                            {
                                colA = colA.ToUpper();
                                if (colN != null)
                                {
                                    colN = colN + "->" + colA;
                                }
                                else
                                {
                                    colN = colA;
                                }
                            }
                        }
                        // The first column with a given key wins. Later duplicates are dropped.
                        if (!unique.ContainsKey(colN))
                        {
                            unique.Put(colN, EDI);
                            ol.Add(o);
                        }
                    }
                }
            }
            return ol;
        }

        private static object marker = new object();
        
        public sealed class JoinOrderComparer : IComparer<ExpressionNode>
        {
            public int Compare(ExpressionNode x, ExpressionNode y)
            {
                // Subtraction is used as the ordering. This assumes the ordinals are small enough
                // that the difference cannot overflow.
                return x.GetOrdinal() - y.GetOrdinal();
            }
        }
    }
}
