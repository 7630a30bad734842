/*
 * Splits a single-table select into two nested statements so that its having clause can run as a
 * plain filter. An inner copy keeps the table, columns and grouping. An outer copy selects the
 * inner aliases from the inner statement, used as a table, and takes the having condition,
 * remapped to those aliases, as its criteria. Limit, offset and ordering stay only on the outer
 * copy. NullStatementOptimizer overrides the rewrite to yield null, and the classes derived from
 * it add only constructors and static constructors here.
 */
using System.Collections.Generic;

namespace DataAccess {
    internal class SubqueryPushOptimizer : DeepJoinPushdownOptimizer {
        public SubqueryPushOptimizer(execmodel.PushOptimizationContext a) : base (a) {

        }

        /// <summary>
        /// Delegates to SqlPushDownPattern.CloneWithColumnMap with map b and casts the result back
        /// to a condition node; that cast throws if the clone is not a condition node.
        /// </summary>
        private EvdeFen.Sql.SqlConditionNode RemapCondition(EvdeFen.Sql.SqlConditionNode a, MelmeTro.core.j2cs.JavaHashtable<EvdeFen.Sql.SqlColumn, EvdeFen.Sql.SqlColumn> b) {
            EvdeFen.Sql.SqlExpression c;
            c = (EvdeFen.Sql.SqlConditionNode)SqlPushDownPattern.CloneWithColumnMap(a, b);
            return (EvdeFen.Sql.SqlConditionNode)c;
        }

        /// <summary>
        /// Column a matches column b when a's alias equals b's column name, ignoring case. When
        /// both are formula columns they must also be equivalent by
        /// SqlPushDownPattern.AreEquivalent, so a formula with the same name but a different
        /// expression is not reused.
        /// </summary>
        private static bool ColumnMatches(EvdeFen.Sql.SqlColumn a, EvdeFen.Sql.SqlColumn b) {
            if (!MelmeTro.core.Utilities.EqualsIgnoreCase__(a.GetAlias(), b.GetColumnName())) {
                return false;
            }
            if (a is EvdeFen.Sql.SqlFormulaColumn && b is EvdeFen.Sql.SqlFormulaColumn) {
                return SqlPushDownPattern.AreEquivalent(a, b);
            }
            return true;
        }

        /// <summary>
        /// Returns null when the input is not a select statement, its tables are not a table
        /// collection, or it lists more than one table.
        /// </summary>
        protected override EvdeFen.Sql.SqlQueryStatement OnMockStatement(execmodel.PushOptimizationContext a) {
            object obj = a.GetInputStatement();
            if (obj is EvdeFen.Sql.SqlSelectStatement == false) {
                return null;
            }
            object obj2 = ((EvdeFen.Sql.SqlSelectStatement)(EvdeFen.Sql.SqlStatement)obj).GetTables();
            if (obj2 is EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlTable> == false) {
                return null;
            }
            if ((obj2 as EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlTable>).Size() > 1) {
                return null;
            }
            // The outer statement is cloned from the inner one before either is edited, so it
            // still carries the original having clause, limit, offset and ordering. The outer copy
            // loses its criteria, table and grouping but keeps the inner's each-group-by setting.
            // The inner copy loses limit, offset, ordering and having, so each clause is applied
            // at only one level.
            EvdeFen.Sql.SqlSelectStatement sqlSelectStatement = (EvdeFen.Sql.SqlSelectStatement)((EvdeFen.Sql.SqlStatement)obj).Clone();
            EvdeFen.Sql.SqlSelectStatement sqlSelectStatement2 = (EvdeFen.Sql.SqlSelectStatement)((EvdeFen.Sql.SqlStatement) sqlSelectStatement).Clone();
            ((EvdeFen.Sql.SqlSelectStatement)sqlSelectStatement2 as EvdeFen.Sql.SqlSelectStatement).SetCriteria(null);
            ((EvdeFen.Sql.SqlSelectStatement)sqlSelectStatement2 as EvdeFen.Sql.SqlSelectStatement).SetTable(null);
            ((EvdeFen.Sql.SqlSelectStatement) sqlSelectStatement2 as EvdeFen.Sql.SqlSelectStatement).SetGroupByClause(new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression>(), sqlSelectStatement.GetEachGroupBy());
            ((EvdeFen.Sql.SqlSelectStatement)sqlSelectStatement2 as EvdeFen.Sql.SqlSelectStatement).SetTables(new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlTable>());
            ((EvdeFen.Sql.SqlSelectStatement) sqlSelectStatement as EvdeFen.Sql.SqlSelectStatement).SetLimitExpr(null);
            ((EvdeFen.Sql.SqlSelectStatement) sqlSelectStatement as EvdeFen.Sql.SqlSelectStatement).SetOffsetExpr(null);
            ((EvdeFen.Sql.SqlSelectStatement)sqlSelectStatement as EvdeFen.Sql.SqlSelectStatement).SetOrderBy(new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlOrderSpec>());
            ((EvdeFen.Sql.SqlSelectStatement)sqlSelectStatement as EvdeFen.Sql.SqlSelectStatement).SetHavingClause(null);
            // Each outer column reads an inner column by its alias, used as both name and alias,
            // so the outer result keeps the original column names. This list is built before extra
            // inner columns are appended below, so those extras never appear in the outer result.
            EvdeFen.Sql.SqlStatement sqlStatement = sqlSelectStatement;
            object obj3 = sqlStatement.GetColumns();
            object obj4 = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>();
            using (IEnumerator<EvdeFen.Sql.SqlColumn> enumerator = ((EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>)obj3).GetEnumerator()) {
                while (((EvdeFen.Sql.SqlCollectionEnum<EvdeFen.Sql.SqlColumn>)enumerator).MoveNext()) {
                    EvdeFen.Sql.SqlColumn sqlColumn = ((EvdeFen.Sql.SqlCollectionEnum<EvdeFen.Sql.SqlColumn>)enumerator).Current;
                    ((EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>) obj4 as EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>).Add(new EvdeFen.Sql.SqlGeneralColumn((sqlColumn as EvdeFen.Sql.SqlColumn).GetAlias(), sqlColumn.GetAlias()));
                }
            }
            ((EvdeFen.Sql.SqlSelectStatement)sqlSelectStatement2 as EvdeFen.Sql.SqlSelectStatement).SetColumns((EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>)obj4 as EvdeFen.Sql.SqlCollection <EvdeFen.Sql.SqlColumn>);
            // obj5 is the original having clause, which is still on the outer clone.
            // CollectColumns receives it together with the Having-rank unsupported list and obj7,
            // and the rest of the method reads obj7 as the columns the condition needs from the
            // inner statement.
            object obj5 = ((EvdeFen.Sql.SqlSelectStatement)sqlSelectStatement2).GetHavingClause();
            object obj6 = a.GetUnsupportedList(EvdeFen.Sql.OperationRank.Having);
            object obj7 = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>();
            CollectColumns((EvdeFen.Sql.SqlConditionNode)obj5 as EvdeFen.Sql.SqlConditionNode, (MelmeTro.core.j2cs.JavaArrayList<object>)obj6 as MelmeTro.core.j2cs.JavaArrayList<object>, (EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>)obj7 as EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>, true);
            // array[j] holds k+1 when column j is equivalent to an earlier column k, and 0 when it
            // has no earlier equivalent. For three equivalent columns at 0, 1 and 2, pass i2=0
            // sets array[1]=1 and array[2]=1, then i2=1 sets array[2]=2. Because names are
            // assigned in ascending order, column 2 copies column 1's name, which has already
            // copied column 0's.
            int[] array = new int[(obj7 as EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>).Size()];
            for (int i2 = 0; i2 < array.Length; i2++) {
                for (int i3 = i2 + 1; i3 < ((EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>)obj7).Size(); i3++) {
                    if (SqlPushDownPattern.AreEquivalent(((EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>)obj7).Get(i2), ((EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>)obj7).Get(i3))) {
                        array[i3] = i2 + 1;
                    }
                }
            }
            // obj8 gathers the columns that must be added to the inner select list, and obj9[i] is
            // the alias under which collected column i is read from the inner statement.
            object obj8 = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>();
            object obj9 = new string[(obj7 as EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>).Size()];
            for (int i4 = 0; i4 < ((EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>)obj7).Size(); i4++) {
                object obj10 = ((EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>)obj7).Get(i4);
                // A duplicate reuses the name already assigned to its earlier equivalent.
                if (array[i4] > 0) {
                    ((object)obj9 as string[])[i4] = ((string[])(object)obj9)[array[i4] - 1];
                } else {
                    // Otherwise the first inner select column accepted by ColumnMatches supplies
                    // its alias.
                    EvdeFen.Sql.SqlColumn sqlColumn2 = null;
                    using (IEnumerator<EvdeFen.Sql.SqlColumn> enumerator2 = ((EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>)obj3).GetEnumerator()) {
                        while (((EvdeFen.Sql.SqlCollectionEnum<EvdeFen.Sql.SqlColumn>)enumerator2).MoveNext()) {
                            EvdeFen.Sql.SqlColumn sqlColumn3 = ((EvdeFen.Sql.SqlCollectionEnum<EvdeFen.Sql.SqlColumn>)enumerator2).Current;
                            if (ColumnMatches((object)sqlColumn3 as EvdeFen.Sql.SqlColumn, obj10 as EvdeFen.Sql.SqlColumn)) {
                                sqlColumn2 = (object)sqlColumn3 as EvdeFen.Sql.SqlColumn;
                                break;
                            }
                        }
                    }
                    object obj12;
                    // With no match, the column is cloned under a name from
                    // PushPattern.GetUniqueName based on its alias. It is queued for the inner
                    // select list so that the outer criteria can refer to it.
                    if (sqlColumn2 == null) {
                        object obj11 = execmodel.PushPattern.GetUniqueName(((EvdeFen.Sql.SqlColumn)obj10).GetAlias());
                        obj10 = SqlPushDownPattern.CloneColumnWithAlias(obj10 as EvdeFen.Sql.SqlColumn, (string)(object)obj11);
                        ((EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>)obj8).Add(obj10 as EvdeFen.Sql.SqlColumn);
                        obj12 = obj11;
                    } else {
                        obj12 = ((object)sqlColumn2 as EvdeFen.Sql.SqlColumn).GetAlias();
                    }
                    ((object)obj9 as string[])[i4] = (object)obj12 as string;
                }
            }
            (obj3 as EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>).AddAll((EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>)obj8);
            ((EvdeFen.Sql.SqlSelectStatement)sqlSelectStatement as EvdeFen.Sql.SqlSelectStatement).SetColumns((EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>)obj3);
            // Maps each collected column to a table-less general column whose name and alias are
            // both obj9[i], so the remapped condition refers to the inner statement's output
            // columns.
            object obj13 = new MelmeTro.core.j2cs.JavaHashtable<EvdeFen.Sql.SqlColumn, EvdeFen.Sql.SqlColumn>();
            for (int i5 = 0; i5 < ((EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>)obj7).Size(); i5++) {
                object obj14 = ((EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>)obj7).Get(i5);
                (obj13 as MelmeTro.core.j2cs.JavaHashtable<EvdeFen.Sql.SqlColumn, EvdeFen.Sql.SqlColumn>).Put(obj14 as EvdeFen.Sql.SqlColumn, new EvdeFen.Sql.SqlGeneralColumn((EvdeFen.Sql.SqlTable)null, ((string[])(object)obj9)[i5], ((object)obj9 as string[])[i5], (EvdeFen.Sql.SqlExpression)null, false));
            }
            // The outer having is cleared after its condition moves into the criteria, so the
            // condition is not applied twice.
            EvdeFen.Sql.SqlConditionNode sqlConditionNode = this.RemapCondition(obj5 as EvdeFen.Sql.SqlConditionNode, obj13 as MelmeTro.core.j2cs.JavaHashtable<EvdeFen.Sql.SqlColumn, EvdeFen.Sql.SqlColumn>);
            ((EvdeFen.Sql.SqlSelectStatement)sqlSelectStatement2 as EvdeFen.Sql.SqlSelectStatement).SetCriteria((object)sqlConditionNode as EvdeFen.Sql.SqlConditionNode);
            ((EvdeFen.Sql.SqlSelectStatement)sqlSelectStatement2 as EvdeFen.Sql.SqlSelectStatement).SetHavingClause(null);
            // The outer statement's source becomes a new table over the inner statement, given the
            // name and alias of the input's single table.
            object obj15 = (obj2 as EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlTable>).Get(0).GetAlias();
            object obj16 = (obj2 as EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlTable>).Get(0).GetName();
            ((EvdeFen.Sql.SqlSelectStatement)sqlSelectStatement2 as EvdeFen.Sql.SqlSelectStatement).SetTable(new EvdeFen.Sql.SqlTable((EvdeFen.Sql.SqlQueryStatement)(EvdeFen.Sql.SqlSelectStatement)sqlSelectStatement, (string)(object)obj16, (string)(object)obj15));
            object obj17 = (EvdeFen.Sql.SqlSelectStatement)sqlSelectStatement2;
            return (EvdeFen.Sql.SqlQueryStatement)obj17 as EvdeFen.Sql.SqlQueryStatement;
        }
        /// <summary>
        /// The runtime runs a static constructor once per type, before the first instance is
        /// created or a static member is used.
        /// </summary>
        static SubqueryPushOptimizer()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }

}
namespace DataAccess {
    /// <summary>
    /// Replaces the subquery rewrite with one that yields no statement for any context.
    /// </summary>
    internal class NullStatementOptimizer : SubqueryPushOptimizer {
        public NullStatementOptimizer(execmodel.PushOptimizationContext a) : base (a) {

        }

        protected override EvdeFen.Sql.SqlQueryStatement OnMockStatement(execmodel.PushOptimizationContext a) {
            // Casting null with as stays null, so the result is always null.
            object result = null;
            return result as EvdeFen.Sql.SqlQueryStatement;
        }
        static NullStatementOptimizer()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }

}
namespace DataAccess {
    /// <summary>
    /// Adds only a constructor that forwards the context to NullStatementOptimizer, plus a static
    /// constructor.
    /// </summary>
    internal class BasePushOptimizer : NullStatementOptimizer {
        public BasePushOptimizer(execmodel.PushOptimizationContext a) : base (a) {

        }
        static BasePushOptimizer()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }

}
namespace DataAccess {
    internal partial class ExtendedPushOptimizer : BasePushOptimizer {
        /// <summary>
        /// Forwards the context unchanged to BasePushOptimizer.
        /// </summary>
        public ExtendedPushOptimizer(execmodel.PushOptimizationContext a) : base (a) {

        }
        static ExtendedPushOptimizer()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }

}
namespace DataAccess {
    internal partial class ColumnPushOptimizer : ExtendedPushOptimizer {
        /// <summary>
        /// Forwards the context unchanged to ExtendedPushOptimizer.
        /// </summary>
        public ColumnPushOptimizer(execmodel.PushOptimizationContext a) : base (a) {

        }
        static ColumnPushOptimizer()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }

}
namespace DataAccess {
    internal partial class ItemsPushOptimizer : ColumnPushOptimizer {
        /// <summary>
        /// Forwards the context unchanged to ColumnPushOptimizer.
        /// </summary>
        public ItemsPushOptimizer(execmodel.PushOptimizationContext a) : base (a) {

        }
        static ItemsPushOptimizer()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }

}
namespace DataAccess {
    internal partial class FeedbackPushOptimizer : ItemsPushOptimizer {
        /// <summary>
        /// Forwards the context unchanged to ItemsPushOptimizer.
        /// </summary>
        public FeedbackPushOptimizer(execmodel.PushOptimizationContext a) : base (a) {

        }
        static FeedbackPushOptimizer()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }

}
namespace DataAccess {
    internal sealed partial class CollectionPushOptimizer : FeedbackPushOptimizer {
        /// <summary>
        /// CollectionPushOptimizer is sealed, so this constructor ends the chain, forwarding the
        /// context to FeedbackPushOptimizer.
        /// </summary>
        public CollectionPushOptimizer(execmodel.PushOptimizationContext a) : base (a) {

        }
        static CollectionPushOptimizer()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }

}
