/*
 * Turns entity-framework delete, update and insert command trees into SQL text, returning one
 * string per statement. Each Generate method starts a fresh builder, visits the target scan to fix
 * the table, collects columns and values by visiting set clauses, and builds a WHERE condition
 * through a separate PredicateTranslator. Update and insert may add a second SELECT statement
 * built from the tree's Returning expression. The methods share the builder, table, columns and
 * current-value fields, so calls on one instance must not overlap, and the target must be visited
 * before anything reads the table.
 */
using EvdeFen.Sql;
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;

namespace DataAccess.SqlGeneration
{
    /// <summary>
    /// As a visitor it only handles the expression kinds a modification command needs: table scans,
    /// nulls, constants, parameter references and new-instance column lists.
    /// </summary>
    internal sealed class SqlCommandGenerator : DbExpressionVisitor
    {
        /// <summary>
        /// The manifest is not used by this visitor itself; it is handed to each
        /// PredicateTranslator the delete and update paths create.
        /// </summary>
        public SqlCommandGenerator(DbProviderManifest manifest)
        {
            this.providerManifest = manifest;
        }
        /// <summary>
        /// The result always holds exactly one DELETE statement, because no read-back query is
        /// built for deletes.
        /// </summary>
        public string[] GenerateDelete(DbDeleteCommandTree tree, string dialect, ref PatternMap<string, string> patterns)
        {
            // The builder is replaced here, so any state left from an earlier call on this
            // instance is discarded.
            this.builder = SqlBuilder.CreateBuilder(dialect);
            this.builder.SetStatement(new SqlDeleteStatement());
            this.columns = new List<SqlColumn>();
            // Visiting the target scan sets this.table, which the translator's table map and
            // SetTable below both read, so this must run first.
            tree.Target.Expression.Accept(this);
            // The pattern map is passed on by reference, so anything the translator adds to it is
            // visible to the caller afterwards.
            PredicateTranslator translator = new PredicateTranslator(this.providerManifest, ref patterns);
            Dictionary<string, SqlTable> tables = new Dictionary<string, SqlTable>();
            // The table is keyed by the target's full EDM type name, so predicate properties on
            // that type resolve to the scanned table.
            tables.Add(tree.Target.VariableType.EdmType.FullName, this.table);
            translator.SetTables(tables);
            // The cast assumes the translator returns a condition node for the predicate; any
            // other result type throws InvalidCastException.
            this.builder.SetCriteria((SqlConditionNode)tree.Predicate.Accept(translator));
            this.builder.SetTable(this.table);
            return new string[]
            {
                this.builder.Build()
            };
        }
        /// <summary>
        /// The output has one or two statements: the UPDATE, then an optional SELECT for values the
        /// caller reads back.
        /// </summary>
        public string[] GenerateUpdate(DbUpdateCommandTree tree, string dialect, ref PatternMap<string, string> patterns)
        {
            this.builder = SqlBuilder.CreateBuilder(dialect);
            this.builder.SetStatement(new SqlUpdateStatement());
            this.columns = new List<SqlColumn>();
            tree.Target.Expression.Accept(this);
            // Each set clause appends one column with its new value, so two clauses such as Name =
            // @p0 and Age = @p1 give a two-entry column list.
            foreach (DbSetClause clause in tree.SetClauses)
            {
                this.AddSetClause(clause);
            }
            PredicateTranslator translator = new PredicateTranslator(this.providerManifest, ref patterns);
            Dictionary<string, SqlTable> tables = new Dictionary<string, SqlTable>();
            tables.Add(tree.Target.VariableType.EdmType.FullName, this.table);
            translator.SetTables(tables);
            this.builder.SetCriteria((SqlConditionNode)tree.Predicate.Accept(translator));
            // The same list filled by the set clauses supplies the SET part, paired by column name
            // with each value expression.
            this.builder.SetUpdateColumns(this.columns);
            this.builder.SetTable(this.table);
            // The UPDATE text must be built before BuildReturningQuery runs, because that method
            // replaces this.builder and this.columns.
            string updateSql = this.builder.Build();
            // The read-back query reuses this.table from the target scan, so it selects from the
            // same table that was updated.
            string returningSql = this.BuildReturningQuery(tree.Returning);
            // The read-back query is added as a second statement only when its text is not empty.
            // Otherwise just the update is returned.
            return (!string.IsNullOrEmpty(returningSql)) ? new string[]
            {
                updateSql,
                returningSql
            }
            : new string[]
            {
                updateSql
            };
        }
        /// <summary>
        /// Inserts take no predicate, so no PredicateTranslator is created on this path.
        /// </summary>
        public string[] GenerateInsert(DbInsertCommandTree tree, string dialect, ref PatternMap<string, string> patterns)
        {
            this.builder = SqlBuilder.CreateBuilder(dialect);
            this.builder.SetStatement(new SqlInsertStatement());
            this.columns = new List<SqlColumn>();
            tree.Target.Expression.Accept(this);
            foreach (DbSetClause clause in tree.SetClauses)
            {
                this.AddSetClause(clause);
            }
            // The one column list feeds both the column names and the VALUES part, keeping them in
            // the same order by construction.
            this.builder.SetColumns(this.columns);
            this.builder.SetValues(this.columns);
            this.builder.SetTable(this.table);
            string insertSql = this.builder.Build();
            // With a null Returning expression, BuildReturningQuery yields null and only the
            // INSERT string is returned.
            string returningSql = this.BuildReturningQuery(tree.Returning);
            return (!string.IsNullOrEmpty(returningSql)) ? new string[]
            {
                insertSql,
                returningSql
            }
            : new string[]
            {
                insertSql
            };
        }
        /// <summary>
        /// The table is chosen in order: the Table metadata property, then a DefiningQuery that is
        /// a plain single-table SELECT, then the element type name.
        /// </summary>
        public override void Visit(DbScanExpression expression)
        {
            EntitySetBase entitySet = expression.Target;
            // A non-empty Table property always wins, even when a DefiningQuery is also present.
            string tableName = MetadataHelper.GetMetadataProperty<string>(entitySet, "Table");
            if(!string.IsNullOrEmpty(tableName))
            {
                this.table = new SqlTable(tableName);
            }
            else
            {
                // This branch is reached only when the Table property is null or empty.
                string definingQuery = MetadataHelper.GetMetadataProperty<string>(entitySet, "DefiningQuery");
                if(!string.IsNullOrEmpty(definingQuery))
                {
                    try
                    {
                        SqlParser parser = SqlParser.Parse(definingQuery);
                        if(parser.GetSelect() != null)
                        {
                            SqlQueryStatement query = parser.GetSelect();
                            // Only a SELECT with no WHERE, no GROUP BY and no joins maps directly
                            // onto one table; anything richer cannot be a modification target
                            // here.
                            if(query.GetCriteria() == null && query.GetGroupBy().Size() == 0 && query.GetJoins().Size() == 0)
                            {
                                this.table = query.GetTable();
                                return;
                            }
                        }
                    }
                    catch(Exception)
                    {
                    }
                    // Reached when the DefiningQuery does not parse, is not a SELECT, or fails the
                    // simple-query test, since parse exceptions are caught and fall through to
                    // here.
                    throw new NotSupportedException(MessageFormatter.Format("Scan expressions backed by DefiningQuery are not supported.", new object[0]));
                }
                // Example: an entity set with no Table and no DefiningQuery whose element type is
                // named Customer maps to table Customer.
                this.table = new SqlTable(entitySet.ElementType.Name);
            }
        }
        /// <summary>
        /// The target must be a property of the entity, which gives the column name.
        /// </summary>
        private void AddSetClause(DbSetClause clause)
        {
            DbPropertyExpression property = clause.Property as DbPropertyExpression;
            if(property == null)
            {
                ExpressionHelper.ThrowNotSupported(clause.Property);
            }
            // Visiting the value stores its SQL form in this.currentValue, which the next line
            // reads, so the two steps must stay together.
            clause.Value.Accept(this);
            // The column carries both its name and value, which is why the insert path can feed
            // one list to SetColumns and to SetValues.
            SqlGeneralColumn column = new SqlGeneralColumn(property.Property.Name, this.currentValue);
            this.columns.Add(column);
        }
        /// <summary>
        /// A null assignment becomes a literal SQL null rather than a parameter.
        /// </summary>
        public override void Visit(DbNullExpression expression)
        {
            this.currentValue = new SqlValueExpression(SqlValue.GetNullValueInstance());
        }
        /// <summary>
        /// The constant's value is handed to ExpressionHelper.AddParameter, and its return value
        /// becomes the current value expression.
        /// </summary>
        public override void Visit(DbConstantExpression expression)
        {
            this.currentValue = ExpressionHelper.AddParameter(expression);
        }
        public override void Visit(DbParameterReferenceExpression expression)
        {
            this.currentValue = new SqlValueExpression("@" + expression.ParameterName);
        }
        /// <summary>
        /// This is reached from BuildReturningQuery, where the Returning expression lists the
        /// columns to read back.
        /// </summary>
        public override void Visit(DbNewInstanceExpression expression)
        {
            // Each argument adds one column. Property arguments add the column by name, and
            // constant arguments go through ExpressionHelper.CreateConstantColumn.
            foreach(DbExpression argument in expression.Arguments)
            {
                DbPropertyExpression property = argument as DbPropertyExpression;
                if(property != null)
                {
                    this.columns.Add(new SqlGeneralColumn(property.Property.Name));
                }
                else
                {
                    DbConstantExpression constant = argument as DbConstantExpression;
                    if(constant != null)
                    {
                        this.columns.Add(ExpressionHelper.CreateConstantColumn(constant));
                    }
                    else
                    {
                        // Anything other than a property or constant in the list, such as a
                        // computed expression, is rejected.
                        ExpressionHelper.ThrowNotSupported(argument);
                    }
                }
            }
        }
        /// <summary>
        /// Predicates are accepted by PredicateTranslator, not by this visitor, so comparison,
        /// logical and null-test nodes throw here.
        /// </summary>
        public override void Visit(DbComparisonExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }
        public override void Visit(DbProjectExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }
        public override void Visit(DbFilterExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }
        /// <summary>
        /// Every expression kind other than scan, null, constant, parameter reference and new
        /// instance is passed to ExpressionHelper.ThrowNotSupported, which throws NotSupportedException.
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
        public override void Visit(DbSortExpression expression)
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
        public override void Visit(DbGroupByExpression expression)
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
        public override void Visit(DbJoinExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }
        public override void Visit(DbLikeExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }
        public override void Visit(DbLimitExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }
        public override void Visit(DbNotExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }
        public override void Visit(DbOfTypeExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }
        /// <summary>
        /// A property on its own is rejected; properties are read only as set-clause targets or as
        /// new-instance arguments.
        /// </summary>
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
        public override void Visit(DbSkipExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }
        public override void Visit(DbTreatExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }
        public override void Visit(DbUnionAllExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }
        /// <summary>
        /// Variable references are rejected here; the delete and update predicates are accepted by
        /// PredicateTranslator instead.
        /// </summary>
        public override void Visit(DbVariableReferenceExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
        }
        /// <summary>
        /// Returns null for a missing Returning expression, which the callers test with
        /// string.IsNullOrEmpty to drop the second statement.
        /// </summary>
        private string BuildReturningQuery(DbExpression returning)
        {
            if(returning == null)
            {
                return null;
            }
            // This builder is created without the dialect the caller passed, and it replaces the
            // main statement's builder.
            this.builder = SqlBuilder.CreateBuilder();
            this.builder.SetStatement(new SqlSelectStatement());
            // A fresh list keeps the set-clause columns of the main statement out of the SELECT
            // list.
            this.columns = new List<SqlColumn>();
            this.builder.SetSelectOptionsPart(false, true);
            // Visiting the Returning expression fills this.columns, normally through the
            // new-instance visit.
            returning.Accept(this);
            this.builder.SetColumns(this.columns);
            // this.table still holds the table found by the target scan in the calling Generate
            // method.
            this.builder.SetTable(this.table);
            return this.builder.Build();
        }
        /// <summary>
        /// Replaced at the start of each Generate method and again by BuildReturningQuery, so it is
        /// valid only within one call.
        /// </summary>
        private SqlBuilder builder;
        /// <summary>
        /// Set only by visiting a DbScanExpression; it stays null if no scan has been visited yet.
        /// </summary>
        private SqlTable table;
        private DbProviderManifest providerManifest;
        /// <summary>
        /// Written by the null, constant and parameter-reference visits and read by AddSetClause
        /// right after each value is visited.
        /// </summary>
        private SqlExpression currentValue = null;
        /// <summary>
        /// Reset at the start of every Generate method and in BuildReturningQuery, so columns never
        /// carry over between statements.
        /// </summary>
        private List<SqlColumn> columns = new List<SqlColumn>();
    }
}
