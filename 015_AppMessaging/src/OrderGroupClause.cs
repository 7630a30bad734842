/*
 * Holds a query's ORDER BY and GROUP BY expressions as one expression node, whose work is done by
 * a CompositeNode created on the first SetChildren. The constructor copies the order specs and
 * accepts each spec, then each group expression. Resolve gives the composite the sort-direction
 * and null-placement weights before resolving it. A map supplied through SetColumnSpecMap links
 * child expressions to their order specs, so replacing or removing a child keeps the specs in
 * step.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
    internal sealed class OrderGroupClause : FormulaColumnBase, ExpressionNode, IColumnMeta
    {
        private bool isGrouping;
        private SqlCollection<SqlOrderSpec> orderSpecs;
        private KeyValueMap<ExpressionNode, SqlOrderSpec> columnSpecMap;
        private CompositeNode compositeNode;

        /// <summary>
        /// The name is "ORDER BY" only when groupBy is null. An empty group list still gives
        /// "GROUP", with isGrouping false.
        /// </summary>
        public OrderGroupClause(SqlCollection<SqlExpression> groupBy, SqlCollection<SqlOrderSpec> orderBy) : base(groupBy == null ? "ORDER BY" : "GROUP", null)
        {
            isGrouping = groupBy != null && groupBy.Size() > 0;
            if (orderBy != null && orderBy.Size() > 0)
            {
                orderSpecs = new SqlCollection<SqlOrderSpec>();
                foreach (SqlOrderSpec spec in orderBy)
                {
                    orderSpecs.Add(spec);
                }
            }

            if (IsOrdered())
            {
                foreach (SqlOrderSpec spec in orderSpecs)
                {
                    Accept(spec);
                }
            }

            if (isGrouping)
            {
                foreach (SqlExpression expression in groupBy)
                {
                    Accept(expression);
                }
            }
        }

        public SqlCollection<SqlOrderSpec> GetOrderSpecs()
        {
            return orderSpecs;
        }

        /// <summary>
        /// GetChildren, GetColumnInfo2 and FetchRow rely on compositeNode having been created by an
        /// earlier SetChildren.
        /// </summary>
        public override ItemList<ExpressionBase> GetChildren()
        {
            return compositeNode.GetChildren();
        }

        protected override ColumnInfo GetColumnInfo2(int index, int type)
        {
            return compositeNode.GetColumnInfo(index, type);
        }

        protected override IValue FetchRow(IEvaluationContext row)
        {
            return compositeNode.GetValueForRow(row);
        }

        public override void SetChildren(ExpressionBase oldChild, ExpressionBase newChild)
        {
            if (compositeNode == null)
            {
                compositeNode = new CompositeNode(GetName2(), this, isGrouping, null, null);
            }

            compositeNode.SetChildren(oldChild, newChild);
            // Moves the order-spec mapping from the replaced child to its replacement, so
            // RemoveOrderSpec can still find it.
            if (oldChild != null && columnSpecMap != null && columnSpecMap.ContainsKey(oldChild))
            {
                SqlOrderSpec spec = columnSpecMap.Get(oldChild);
                columnSpecMap.RemoveKey(oldChild);
                columnSpecMap.Put(newChild, spec);
            }
        }

        public override void Resolve(QueryContext2 context)
        {
            if (IsOrdered())
            {
                int[] orders = new int[orderSpecs.Size()];
                int[] nullOrders = new int[orderSpecs.Size()];
                int index = 0;
                foreach (SqlOrderSpec spec in orderSpecs)
                {
                    // Descending gives -1 and ascending 1; nulls first gives 1, otherwise -1. For
                    // example, ORDER BY a DESC NULLS FIRST, b ASC NULLS LAST gives orders [-1, 1]
                    // and nullOrders [1, -1].
                    orders[index] = spec.GetOrder().Equals(SortOrder.Desc) ? -1 : 1;
                    nullOrders[index++] = spec.IsNullsFirst() ? 1 : -1;
                }

                compositeNode.SetWeights(orders, nullOrders);
            }

            compositeNode.Resolve(context);
        }

        public override IValue GetRowValue(IEvaluationContext row)
        {
            return compositeNode.CloneDistinct(row, false);
        }

        public override bool HasExpression()
        {
            return compositeNode.HasExpression();
        }

        public override bool IsAggregate()
        {
            return isGrouping;
        }

        public override bool IsOrdered()
        {
            return orderSpecs != null;
        }

        public override string GetColumnAlias()
        {
            return null;
        }

        public override string GetTableAlias()
        {
            return null;
        }

        /// <summary>
        /// Result index and ordinal are both int.MaxValue, which is above any real column position.
        /// </summary>
        public override int GetResultIndex()
        {
            return int.MaxValue;
        }

        public override int GetOrdinal()
        {
            return int.MaxValue;
        }

        /// <summary>
        /// Moves the first composite child that is the operand, or one of its ancestors, to
        /// position 0. The walk stops before reaching a node with no parent, so that node is never
        /// matched, and an operand without a parent moves nothing.
        /// </summary>
        internal void PromoteOperand(ExpressionBase operand)
        {
            if (compositeNode == null)
            {
                return;
            }

            for (int index = 0; index < compositeNode.Size(); index++)
            {
                IValue child = compositeNode.Get(index);
                for (ExpressionNode node = operand; node.GetParent() != null; node = node.GetParent())
                {
                    if (child == node)
                    {
                        IValue promoted = compositeNode.Get(index);
                        compositeNode.RemoveAt(index);
                        compositeNode.InsertAt(0, promoted);
                        return;
                    }
                }
            }
        }

        public override ExpressionNode[] GetPath()
        {
            return compositeNode.GetPath();
        }

        /// <summary>
        /// Does nothing unless the clause is ordered and the column is mapped. Otherwise it drops
        /// the column from the composite and its spec from orderSpecs; removing the last spec sets
        /// orderSpecs to null, so IsOrdered becomes false.
        /// </summary>
        public void RemoveOrderSpec(ExpressionBase column)
        {
            if (!IsOrdered() || columnSpecMap is null)
            {
                return;
            }

            if (!columnSpecMap.ContainsKey(column))
            {
                return;
            }

            SqlOrderSpec spec = columnSpecMap.Get(column);
            compositeNode.Remove(column);
            orderSpecs.Remove(spec);
            if (orderSpecs.Size() == 0)
            {
                orderSpecs = null;
            }

            RemoveReference(spec);
        }

        public void SetColumnSpecMap(KeyValueMap<ExpressionNode, SqlOrderSpec> map)
        {
            columnSpecMap = map;
        }
    }
}
