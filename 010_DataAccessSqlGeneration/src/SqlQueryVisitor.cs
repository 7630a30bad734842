/*
 * Turns an Entity Framework query command tree into one SELECT statement for a given dialect.
 * Visiting the tree fills the fields below: the FROM source from scans and joins, projected
 * columns, AND-combined criteria, grouping, ordering, and limit and offset. BuildSql walks the
 * tree first and only then hands those parts to a SqlBuilder. Filter predicates, join conditions
 * and projected expressions go to PredicateTranslator or SimpleSqlExpressionVisitor. Those helpers
 * share this visitor's tables map, which qualifies column names, and its parameter map. Many
 * expression kinds are routed to ExpressionHelper.ThrowNotSupported.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core;
using EvdeFen.Sql;

namespace DataAccess.SqlGeneration
{
    internal sealed class SqlQueryVisitor : DbExpressionVisitor
    {
        /// <summary>
        /// Handed to every helper visitor created for predicates, join conditions and projected
        /// expressions.
        /// </summary>
        private DbProviderManifest providerManifest;
        /// <summary>
        /// Created anew in BuildSql after the tree has been visited, so it is null while the Visit
        /// methods run.
        /// </summary>
        private SqlBuilder builder = null;
        /// <summary>
        /// Set by BuildSql before visiting so that GetColumn can pass it to PredicateTranslator.
        /// </summary>
        private string dialect = "";
        /// <summary>
        /// Set when a join is visited. Filters visit their input before reading it, so a filter
        /// over a join hands true to its PredicateTranslator.
        /// </summary>
        private bool hasJoin = false;
        private bool distinct = false;
        private bool selectAll = false;
        /// <summary>
        /// The current FROM source. Each scan replaces it, and a join replaces it with the left
        /// table carrying the join to the right one.
        /// </summary>
        private SqlTable table = null;
        /// <summary>
        /// Projected columns in visiting order. Projections merge into it, group-by appends keys
        /// and aggregates, and FindColumn searches it by alias.
        /// </summary>
        private SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
        private SqlCollection<SqlExpression> groupBy = new SqlCollection<SqlExpression>();
        /// <summary>
        /// Sorts append here, while a skip's own sort clauses are inserted at the front.
        /// </summary>
        private SqlCollection<SqlOrderSpec> orderBy = new SqlCollection<SqlOrderSpec>();
        /// <summary>
        /// All filter predicates met, joined with AND; null when the tree has no filter.
        /// </summary>
        private SqlConditionNode criteria = null;
        /// <summary>
        /// Set only from a constant limit. When no offset is known yet, setting the limit also
        /// makes the offset "0".
        /// </summary>
        private SqlValueExpression limit = null;
        private SqlValueExpression offset = null;
        /// <summary>
        /// Passed by ref to each helper visitor, so all of them work on this field.
        /// </summary>
        private PatternMap<string, string> parameterMap;
        /// <summary>
        /// Tables keyed by the full EDM type name of a binding's variable and, for scans, also by
        /// the variable name. Helper visitors and ExpressionHelper.CreateColumn use it to qualify
        /// columns.
        /// </summary>
        private Dictionary<string, SqlTable> tables = new Dictionary<string, SqlTable>();

        /// <summary>
        /// Only stores its arguments; a tree is visited only when BuildSql is called.
        /// </summary>
        public SqlQueryVisitor(DbProviderManifest providerManifest, ref PatternMap<string, string> parameterMap)
        {
            this.parameterMap = parameterMap;
            this.providerManifest = providerManifest;
        }

        /// <summary>
        /// The tables of an enclosing query, which a subquery's columns may name. They are copied,
        /// so the subquery's own tables stay its own.
        /// </summary>
        public void SetTables(Dictionary<string, SqlTable> outer)
        {
            this.tables = new Dictionary<string, SqlTable>(outer);
        }

        /// <summary>
        /// Returns a one-element array holding the statement text. The tree must be visited before
        /// the builder is filled, because every part handed to the builder comes from fields that
        /// the Visit methods set.
        /// </summary>
        public string[] BuildSql(DbExpression expression, string dialect)
        {
            this.dialect = dialect;
            // Fills the fields of this visitor. It may throw NotSupportedException for shapes it
            // does not translate.
            expression.Accept(this);

            this.builder = SqlBuilder.CreateBuilder(dialect);
            this.builder.SetStatement(new SqlSelectStatement(null));

            this.builder.SetColumns(this.columns);
            
            // With no table only the columns are set, so any collected limit, criteria, grouping
            // and ordering are left out of the statement.
            if (this.table != null)
            {
                this.builder.SetLimitOrTop(limit, offset);
                this.builder.SetTable(this.table);
                this.builder.SetSelectOptionsPart(distinct, selectAll);
                this.builder.SetCriteria(this.criteria);

                this.builder.SetGroupBy(this.groupBy);
                this.builder.SetOrderBy(this.orderBy);
            }

            return new string[] { this.builder.Build() };
        }

        /// <summary>
        /// The input is visited first so that the table and the tables map exist before the
        /// projection's columns are resolved against them.
        /// </summary>
        public override void Visit(DbProjectExpression expression)
        {
            this.VisitInput(expression.Input);

            expression.Projection.Accept(this);
        }

        /// <summary>
        /// Chooses the table in three ways. A store "Table" property gives the name, aliased by
        /// "Name" or else by the table name. A DefiningQuery is accepted only when it is a plain
        /// SELECT. Failing both, the element type's name is used for both name and alias.
        /// </summary>
        public override void Visit(DbScanExpression expression)
        {
            EntitySetBase target = expression.Target;

            String tableName = MetadataHelper.GetMetadataProperty<String>(target, "Table");
            if (!string.IsNullOrEmpty(tableName))
            {
                String name = MetadataHelper.GetMetadataProperty<String>(target, "Name");
                // For example Table "ORDERS" with an empty Name gives SqlTable("ORDERS",
                // "ORDERS").
                this.table = new SqlTable(tableName, (!string.IsNullOrEmpty(name) ? name : tableName));
                return;
            }

            String definingQuery = MetadataHelper.GetMetadataProperty<String>(target, "DefiningQuery");
            if (!string.IsNullOrEmpty(definingQuery))
            {
                try
                {
                    SqlParser pr = SqlParser.Parse(definingQuery);
                    if (pr.GetSelect() != null)
                    {
                        SqlSelectStatement sel = (SqlSelectStatement)pr.GetSelect();

                        // A plain SELECT has no WHERE, GROUP BY or joins. Only then can the query
                        // be stood in for by a table named after the element type.
                        if (sel.GetCriteria() == null && sel.GetGroupBy().Size() == 0 && sel.GetJoins().Size() == 0)
                        {
                            this.table = new SqlTable(target.ElementType.Name, target.ElementType.Name);
                            return;
                        }
                    }
                }
                catch (Exception)
                { }

                // Reached when parsing throws, since that exception is swallowed, or when the
                // defining query has criteria, grouping or joins.
                throw new System.NotSupportedException(MessageFormatter.Format("Scan expressions backed by DefiningQuery are not supported.", new object[0]));
            }

            this.table = new SqlTable(target.ElementType.Name, target.ElementType.Name);
        }

        public override void Visit(DbNewInstanceExpression expression)
        {
            // Null unless the result is a row type; it is read only in the row-type branch.
            RowType tx = (expression.ResultType.EdmType as RowType);

            if (expression.ResultType.EdmType is CollectionType)
            {
                List<SqlColumn> columns = new List<SqlColumn>();
                
                // Each argument is translated by GetColumn with no alias and appended straight to
                // the collected columns.
                foreach(DbExpression ex in expression.Arguments)
                {
                    var column = GetColumn(ex, null);
                    this.columns.Add(column);
                }

                this.columns = (SqlCollection<SqlColumn>)ExpressionHelper.MergeColumns(this.columns, columns);
            }
            else if (expression.ResultType.EdmType is RowType)
            {
                ReadOnlyMetadataCollection<EdmProperty> properties = tx.Properties;
                List<SqlColumn> columns = new List<SqlColumn>();

                // Arguments are paired with the row type's properties by position, so property i
                // names argument i's column.
                for (int num = 0; num < properties.Count; num++)
                {
                    DbExpression argx = expression.Arguments[num];
                    if (MetadataHelper.IsStructuralType(argx.ResultType))
                        throw new NotSupportedException(MessageFormatter.Format("Nested record types or complex objects are not supported.", new object[0]));

                    SqlColumn column = null;
                    // A property reference is built by CreateColumn against the tables map. Any
                    // other expression goes through GetColumn, e.g. a SUM for property "Total"
                    // becomes a formula column aliased "Total".
                    if (argx is DbPropertyExpression)
                        column = ExpressionHelper.CreateColumn(argx as DbPropertyExpression, properties[num].Name, tables);
                    else
                        column = GetColumn(argx, properties[num].Name);

                    columns.Add(column);
                }

                this.columns = (SqlCollection<SqlColumn>)ExpressionHelper.MergeColumns(this.columns, columns);
                return;
            }
            else
            {
                throw new System.NotSupportedException(MessageFormatter.Format("NewInstance expressions without a row type are not supported.", new object[0]));
            }
        }

        /// <summary>
        /// Each filter's predicate is AND-ed onto earlier ones. The input is visited first, so for
        /// Filter(B) over Filter(A) the criteria become A AND B.
        /// </summary>
        public override void Visit(DbFilterExpression expression)
        {
            this.VisitInput(expression.Input);

            // Built after the input is visited, so hasJoin and the tables map already reflect the
            // joins and scans beneath this filter.
            var visitor = new PredicateTranslator(this.providerManifest, this.hasJoin, ref this.parameterMap);
            visitor.SetTables(tables);

            SqlConditionNode predicate = (SqlConditionNode) expression.Predicate.Accept(visitor);
            if (this.criteria == null)
            {
                this.criteria = predicate;
            }
            else
            {
                this.criteria = new SqlCondition(this.criteria, SqlLogicalOperator.And, predicate);
            }
        }

        /// <summary>
        /// Only constant limits are accepted; the value is written as NUMBER text, e.g. 10 becomes
        /// "10".
        /// </summary>
        public override void Visit(DbLimitExpression expression)
        {
            DbConstantExpression constant = expression.Limit as DbConstantExpression;
            if (constant == null)
            {
                throw new System.NotSupportedException(MessageFormatter.Format("Limit expressions are only supported with constant values.", new object[0]));
            }

            this.limit = new SqlValueExpression(new SqlValue(SqlValueType.NUMBER, constant.Value.ToString()));
            // The offset defaults to "0" before the argument is visited. A skip below then
            // overwrites it: Take(10) over Skip(20) ends with limit 10 and offset 20.
            if (this.offset == null)
            {
                this.offset = new SqlValueExpression(new SqlValue(SqlValueType.NUMBER, "0"));
            }

            expression.Argument.Accept(this);
        }

        /// <summary>
        /// Sort keys must be property references and are appended after any ordering already
        /// collected.
        /// </summary>
        public override void Visit(DbSortExpression expression)
        {
            this.VisitInput(expression.Input);
            foreach (DbSortClause clausex in expression.SortOrder)
            {
                // Each clause maps its Ascending flag to Asc or Desc.
                SortOrder order = (clausex.Ascending ? SortOrder.Asc : SortOrder.Desc);

                DbPropertyExpression property = clausex.Expression as DbPropertyExpression;
                if (property == null)
                {
                    ExpressionHelper.ThrowNotSupported(clausex.Expression);
                }

                // A key that names a column of a projection below is that column: the projection's
                // row is bound to the table of its input, which for a join is the join's first table.
                SqlExpression key = (SqlExpression)this.FindColumn(property.Property.Name) ?? ExpressionHelper.CreateColumn(property, null, tables);

                this.orderBy.Add(new SqlOrderSpec(key, order, (order == SortOrder.Desc), false));
            }
        }

        /// <summary>
        /// Keys and aggregates take the result row's properties in order, keys first. For keys
        /// [CustomerId] and one COUNT, the row's properties [CustomerId, A1] give the key column
        /// its alias and the count the alias A1.
        /// </summary>
        public override void Visit(DbGroupByExpression expression)
        {
            this.VisitGroupInput(expression.Input);

            RowType rowType = MetadataHelper.GetEdmType<RowType>(MetadataHelper.GetEdmType<CollectionType>(expression.ResultType).TypeUsage);
            using (IEnumerator<EdmProperty> enumerator = rowType.Properties.GetEnumerator())
            {
                // Places the enumerator on the first property; each key or aggregate reads Current
                // and then moves on.
                enumerator.MoveNext();

                foreach (DbExpression key in expression.Keys)
                {
                    EdmProperty member = enumerator.Current;

                    var property = key as DbPropertyExpression;
                    if (property == null)
                    {
                        ExpressionHelper.ThrowNotSupported(key);
                    }

                    // A key that names an alias from an earlier projection is mapped back to that
                    // projection's underlying column.
                    var column = this.ResolveColumn(property);
                    // The resolved column carries no alias, so GROUP BY names the underlying
                    // column rather than a projection alias.
                    this.groupBy.Add(column);
                    // The key is selected under its row-type name, as the aggregates below are, so the
                    // projection's reference to that name is the key column itself.
                    this.columns.Add(new SqlGeneralColumn(column.GetTable(), column.GetColumnName(), member.Name));

                    enumerator.MoveNext();
                }

                foreach (DbAggregate aggregate in expression.Aggregates)
                {
                    DbFunctionAggregate funcAggregate = aggregate as DbFunctionAggregate;
                    if (funcAggregate == null)
                    {
                        throw new System.NotSupportedException();
                    }

                    // A store function name from metadata wins over the EDM function name.
                    string functionName = MetadataHelper.GetMetadataProperty<String>(funcAggregate.Function, "StoreFunctionNameAttribute");
                    if (string.IsNullOrEmpty(functionName))
                    {
                        functionName = funcAggregate.Function.Name;
                    }

                    EdmProperty member = enumerator.Current;

                    SqlGeneralColumn argument = null;
                    // Only the first argument of an aggregate is looked at.
                    if (aggregate.Arguments[0] is DbPropertyExpression)
                    {
                        var property = aggregate.Arguments[0] as DbPropertyExpression;
                        if (property == null)
                        {
                            ExpressionHelper.ThrowNotSupported(aggregate.Arguments[0]);
                        }

                        argument = this.ResolveColumn(property);
                    }
                    else if (aggregate.Arguments[0] is DbConstantExpression)
                    {
                        // A constant argument is accepted only for COUNT or BIGCOUNT, in any case,
                        // and becomes COUNT(*); e.g. BigCount(1) gives COUNT(*).
                        if (functionName.Equals("COUNT", StringComparison.InvariantCultureIgnoreCase) || functionName.Equals("BIGCOUNT", StringComparison.InvariantCultureIgnoreCase))
                        {
                            functionName = "COUNT";
                            argument = new SqlWildcardColumn();
                        }
                        else
                        {
                            throw new System.NotSupportedException();
                        }
                    }
                    else
                    {
                        throw new System.NotSupportedException();
                    }

                    // The aggregate is selected under the row-type member name, the name later
                    // projections use to refer to it.
                    var column = new SqlFormulaColumn(functionName, member.Name, new SqlCollection<SqlExpression> { argument });
                    this.columns.Add(column);

                    enumerator.MoveNext();
                }
            }
        }

        /// <summary>
        /// Compares aliases with the property's name without regard to case and returns the column
        /// of the first match. A name with no matching alias is the property's own column, qualified
        /// by the table its instance is bound to, as every other column is (a join's columns
        /// unqualified are ambiguous to the engine).
        /// </summary>
        private SqlGeneralColumn ResolveColumn(DbPropertyExpression property)
        {
            var column = this.FindColumn(property.Property.Name);
            if (column != null)
            {
                // The matched column's alias is dropped: a projection "o.CUST_ID AS CustomerId"
                // makes key CustomerId resolve to o.CUST_ID.
                return new SqlGeneralColumn(column.GetTable(), column.GetColumnName());
            }

            return (SqlGeneralColumn)ExpressionHelper.CreateColumn(property, null, tables);
        }

        /// <summary>
        /// The first collected column whose alias is the name, without regard to case; null when none.
        /// </summary>
        private SqlColumn FindColumn(string name)
        {
            foreach (SqlColumn column in this.columns)
            {
                // Case is ignored, so an alias "customerid" matches a property "CustomerId".
                if (string.Equals(column.GetAlias(), name, StringComparison.OrdinalIgnoreCase))
                {
                    return column;
                }
            }

            return null;
        }

        public override void Visit(DbSkipExpression expression)
        {
            // A constant count becomes a value expression and a parameter count becomes its name
            // prefixed with "@", e.g. parameter p0 gives "@p0".
            if (expression.Count is DbConstantExpression)
            {
                this.offset = ExpressionHelper.CreateValueExpression(expression.Count as DbConstantExpression);
            }
            else if (expression.Count is DbParameterReferenceExpression)
            {
                this.offset = new SqlValueExpression("@" + (expression.Count as DbParameterReferenceExpression).ParameterName);
            }
            else
            {
                ExpressionHelper.ThrowNotSupported(expression);
            }

            // The input is visited after the offset is recorded, so the tables it binds can qualify
            // the keys below. Any fields it sets, such as the table, therefore come from the input.
            expression.Input.Expression.Accept(this);

            // This ordering is put ahead of any ordering collected from sorts further down the tree.
            int position = 0;
            // The position counter keeps these clauses in their own order ahead of earlier ones:
            // existing [X] with skip clauses A, B gives [A, B, X].
            foreach (DbSortClause clausex in expression.SortOrder)
            {
                SortOrder order = (clausex.Ascending ? SortOrder.Asc : SortOrder.Desc);

                DbPropertyExpression property = clausex.Expression as DbPropertyExpression;
                if (property == null)
                {
                    ExpressionHelper.ThrowNotSupported(clausex.Expression);
                }

                // A property read through a variable is ordered by bare column name. Any other
                // instance (a side of a join) is qualified with the table bound to its type.
                if (property.Instance is DbVariableReferenceExpression)
                {
                    this.orderBy.Add(position++, new SqlOrderSpec(new SqlGeneralColumn(property.Property.Name), order, (order == SortOrder.Desc), false));
                }
                else
                {
                    this.orderBy.Add(position++, new SqlOrderSpec(ExpressionHelper.CreateColumn(property, null, tables), order, (order == SortOrder.Desc), false));
                }
            }
        }

        /// <summary>
        /// This catch-all and the overrides below that call ThrowNotSupported cover kinds this
        /// visitor does not take at query level. Predicate and scalar expressions reach
        /// PredicateTranslator or SimpleSqlExpressionVisitor through the filter, join and
        /// projection paths instead.
        /// </summary>
        public override void Visit(DbExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbAndExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbOrExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbIsNullExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbApplyExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbArithmeticExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbCaseExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbCastExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbComparisonExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }
        
        public override void Visit(DbConstantExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }
        
        public override void Visit(DbCrossJoinExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }
        
        public override void Visit(DbDerefExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbDistinctExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbElementExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbEntityRefExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbExceptExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbFunctionExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbIntersectExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbIsEmptyExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbIsOfExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbLikeExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbNotExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbNullExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbOfTypeExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbParameterReferenceExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbPropertyExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbQuantifierExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbRefExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbRefKeyExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbRelationshipNavigationExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbTreatExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbVariableReferenceExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        public override void Visit(DbUnionAllExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }

        /// <summary>
        /// Each side is visited in turn, and the right side's visit overwrites this.table, so the
        /// left table is captured first. Both sides are in the tables map before the join condition
        /// is translated, so its columns can be qualified by either side.
        /// </summary>
        public override void Visit(DbJoinExpression expression)
        {
            this.hasJoin = true;
            this.VisitInput(expression.Left);
            var left = this.table;
            this.VisitInput(expression.Right);
            var right = this.table;

            // The expression's kind chooses FULL, INNER or LEFT.
            var joinType = JoinType.FULL;
            if (expression.ExpressionKind == DbExpressionKind.FullOuterJoin)
            {
                joinType = JoinType.FULL;
            }
            else if (expression.ExpressionKind == DbExpressionKind.InnerJoin)
            {
                joinType = JoinType.INNER;
            }
            else if (expression.ExpressionKind == DbExpressionKind.LeftOuterJoin)
            {
                joinType = JoinType.LEFT;
            }

            var visitor = new SimpleSqlExpressionVisitor(this.providerManifest, ref this.parameterMap);
            visitor.SetTables(tables);

            var join = new SqlJoin(joinType, right, (SqlConditionNode) expression.JoinCondition.Accept(visitor));
            // When the left table already has a join, it is nested whole inside an unnamed table.
            // Otherwise its name, alias and other parts are copied and the new join attached to
            // them.
            if (left.HasJoin())
            {
                this.table = new SqlTable("", "", "", "", join, left, null, null);
            }
            else
            {
                this.table = new SqlTable("", "", left.GetName(), left.GetAlias(), join, left.GetNestedJoin(), left.GetQuery(), left.GetTableValueFunction());
            }
        }

        /// <summary>
        /// Visits a binding's input and registers the table it leaves. Columns later read through
        /// the binding's variable type, or a scan's variable name, then resolve to that table.
        /// </summary>
        private void VisitInput(DbExpressionBinding expression)
        {
            if (expression.Expression is DbScanExpression)
            {
                expression.Expression.Accept(this);
                // The table is rebuilt with the binding's variable name as its alias, so later
                // column references can use that alias. Tables are keyed by the full name of the
                // variable's EDM type and, for a scan, by the variable name too, which tells the two
                // sides of a self-join apart. A later scan of the same type takes the type key, while
                // other inputs are added only when the key is new.
                this.table = new SqlTable(this.table.GetCatalog(), this.table.GetSchema(), this.table.GetName(), expression.VariableName, this.table.GetJoin(), this.table.GetNestedJoin(), this.table.GetQuery(), this.table.GetTableValueFunction());
                this.tables[expression.VariableType.EdmType.FullName] = this.table;
                this.tables[expression.VariableName] = this.table;
            }
            else
            {
                // Non-scan inputs such as filters or joins leave this.table as their visit set it,
                // without re-aliasing.
                expression.Expression.Accept(this);

                if (!this.tables.ContainsKey(expression.VariableType.EdmType.FullName))
                {
                    this.tables.Add(expression.VariableType.EdmType.FullName, this.table);
                }
            }
        }

        /// <summary>
        /// Counterpart of VisitInput for a group binding; registers under its VariableName and
        /// VariableType only.
        /// </summary>
        private void VisitGroupInput(DbGroupExpressionBinding expression)
        {
            if (expression.Expression is DbScanExpression)
            {
                expression.Expression.Accept(this);
                // A scan input is re-aliased to the group variable name, as VisitInput does (a join
                // keeps the aliases its sides' columns name), and the same duplicate-key rule applies.
                this.table = new SqlTable(this.table.GetCatalog(), this.table.GetSchema(), this.table.GetName(), expression.VariableName, this.table.GetJoin(), this.table.GetNestedJoin(), this.table.GetQuery(), this.table.GetTableValueFunction());
                this.tables[expression.VariableType.EdmType.FullName] = this.table;
                this.tables[expression.VariableName] = this.table;
            }
            else
            {
                expression.Expression.Accept(this);
                if (!this.tables.ContainsKey(expression.VariableType.EdmType.FullName))
                {
                    this.tables.Add(expression.VariableType.EdmType.FullName, this.table);
                }
            }
        }
        
        /// <summary>
        /// Translates an expression with a fresh PredicateTranslator that is told no join is
        /// present. The result is then wrapped as a column by its kind, carrying the alias when one
        /// is given.
        /// </summary>
        private SqlColumn GetColumn(DbExpression expression, string alias)
        {
            SqlColumn column = null;

            var visitor = new PredicateTranslator(this.providerManifest, false, ref this.parameterMap, this.dialect);
            visitor.SetTables(tables);
            var sqlExpr = expression.Accept(visitor);
            if (sqlExpr is SqlFormulaColumn)
            {
                var formulaColumn = (SqlFormulaColumn) sqlExpr;
                if (string.IsNullOrEmpty(alias))
                {
                    column = formulaColumn;
                }
                else
                {
                    column = new SqlFormulaColumn(formulaColumn.GetColumnName(), alias, formulaColumn.GetParameters());
                }
            }
            else if (sqlExpr is SqlGeneralColumn && !(sqlExpr is SqlWildcardColumn))
            {
                var generalColumn = (SqlGeneralColumn) sqlExpr;
                if (string.IsNullOrEmpty(alias))
                {
                    column = generalColumn;
                }
                else
                {
                    column = new SqlGeneralColumn(generalColumn.GetTable(), generalColumn.GetColumnName(), alias, generalColumn.GetValueExpr());
                }
            }
            else if (sqlExpr is SqlValueExpression)
            {
                if (string.IsNullOrEmpty(alias))
                {
                    column = new SqlConstantColumn((SqlValueExpression) sqlExpr);
                }
                else
                {
                    column = new SqlConstantColumn(alias, (SqlValueExpression) sqlExpr);
                }
            }
            else if (sqlExpr is SqlWildcardColumn)
            {
                column = sqlExpr as SqlWildcardColumn;
            }
            else if (sqlExpr is SqlSubQueryExpression)
            {
                // A subquery can only be selected under an alias, so the collection path, which
                // passes no alias, cannot select one.
                if (!string.IsNullOrEmpty(alias))
                {
                    column = new SqlSubQueryColumn(alias, sqlExpr as SqlSubQueryExpression);
                }
                else
                {
                    ExpressionHelper.ThrowNotSupported(expression);
                }
            }
            else
            {
                ExpressionHelper.ThrowNotSupported(expression);
            }

            return column;
        }
    }
}
