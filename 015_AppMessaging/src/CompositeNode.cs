using EvdeFen.Sql;

namespace App.Messaging
{
    /// <summary>
    /// A node over a list of child expressions: an IN list, the arguments of a function, or the
    /// items of a GROUP BY / ORDER BY clause. Evaluated for a row it gives a key of the same kind
    /// holding the children's values; keys compare item by item with the sort weights, and keys of
    /// a non-unique (ORDER BY) node that compare equal keep the order in which their rows were made.
    /// </summary>
    internal class CompositeNode : ItemList<IValue>, ExpressionBase, ExpressionNode, IColumnMeta, IValue
    {
        private string name;
        private ExpressionNode parent;
        private bool unique;
        private int[] orders;
        private int[] nullOrders;
        private int rowIdentity;
        private IValue fixedValue;
        private ItemList<object> references = new ItemList<object>();

        public CompositeNode(string name, ExpressionNode parent) : this(name, parent, false, null, null)
        {
        }

        public CompositeNode(string name, ExpressionNode parent, bool unique, int[] orders, int[] nullOrders)
        {
            this.name = name;
            this.parent = parent;
            this.unique = unique;
            this.orders = orders;
            this.nullOrders = nullOrders;
        }

        public void SetWeights(int[] orders, int[] nullOrders)
        {
            this.orders = orders;
            this.nullOrders = nullOrders;
        }

        /// <summary>
        /// The key of a row: the children's source values (GetValueForRow) or, with sourceValues
        /// false, their values read back from a result row (GetRowValue).
        /// </summary>
        public CompositeNode CloneDistinct(IEvaluationContext row, bool sourceValues)
        {
            CompositeNode key = new CompositeNode(name, parent, unique, orders, nullOrders);
            key.rowIdentity = row == null ? 0 : row.GetIdentity();
            foreach (IValue child in this)
            {
                ExpressionNode node = (ExpressionNode)child;
                key.Add(sourceValues ? node.GetValueForRow(row) : node.GetRowValue(row));
            }
            return key;
        }

        public string GetName2()
        {
            return name;
        }

        /// <summary>
        /// A null oldChild appends; otherwise the first child that is the same instance is
        /// replaced.
        /// </summary>
        public void SetChildren(ExpressionBase oldChild, ExpressionBase newChild)
        {
            if (oldChild == null)
            {
                Add(newChild);
                return;
            }
            for (int i = 0; i < Size(); i++)
            {
                if (this[i] == oldChild)
                {
                    this[i] = newChild;
                    return;
                }
            }
        }

        public ItemList<ExpressionBase> GetChildren()
        {
            ItemList<ExpressionBase> children = new ItemList<ExpressionBase>();
            foreach (IValue child in this)
            {
                children.Add((ExpressionBase)child);
            }
            return children;
        }

        public bool HasExpression()
        {
            foreach (IValue child in this)
            {
                if (!((ExpressionNode)child).HasExpression())
                {
                    return false;
                }
            }
            return true;
        }

        public bool IsCorrelated()
        {
            return parent != null && parent.IsCorrelated();
        }

        public bool IsDistinct()
        {
            return parent != null && parent.IsDistinct();
        }

        public bool IsGrouped()
        {
            return parent != null && parent.IsGrouped();
        }

        public bool IsWindowed()
        {
            return parent != null && parent.IsWindowed();
        }

        public bool IsAggregate()
        {
            return parent != null && parent.IsAggregate();
        }

        public bool IsOrdered()
        {
            return parent != null && parent.IsOrdered();
        }

        public string GetColumnAlias()
        {
            return name;
        }

        public string GetTableAlias()
        {
            return null;
        }

        public int GetResultIndex()
        {
            return int.MaxValue;
        }

        public void SetResultIndex(int index)
        {
        }

        public int GetOrdinal()
        {
            return int.MaxValue;
        }

        public void SetOrdinal(int ordinal)
        {
        }

        /// <summary>
        /// The column of the path element at position part; a node without children describes
        /// itself.
        /// </summary>
        public ColumnInfo GetColumnInfo(int index, int part)
        {
            ExpressionNode[] path = GetPath();
            if (part >= 0 && part < path.Length && path[part] != this)
            {
                return path[part].GetColumnInfo(index, 0);
            }
            return new MetaInfo(index, "", "", "", "", name, name, -99, 0, 0, 0, 0, false, false, false, true, true, false, false, null, null, null);
        }

        public void Resolve(QueryContext2 context)
        {
            foreach (IValue child in this)
            {
                ((ExpressionNode)child).Resolve(context);
            }
        }

        public IValue GetValueForRow(IEvaluationContext row)
        {
            if (fixedValue != null)
            {
                return fixedValue;
            }
            return CloneDistinct(row, true);
        }

        public IValue GetRowValue(IEvaluationContext row)
        {
            return CloneDistinct(row, false);
        }

        /// <summary>
        /// The paths of the children one after another; a node without children is its own path.
        /// </summary>
        public ExpressionNode[] GetPath()
        {
            ItemList<ExpressionNode> path = new ItemList<ExpressionNode>();
            foreach (IValue child in this)
            {
                path.AddRange(((ExpressionNode)child).GetPath());
            }
            if (path.Size() == 0)
            {
                path.Add(this);
            }
            return path.ToArray();
        }

        public bool IsSameAs(ExpressionNode other)
        {
            if (!StringUtil.EqualsIgnoreCase(GetName2(), other.GetName2()))
            {
                return false;
            }
            return FormulaColumnBase.SameExpression(this, other);
        }

        public void SetValue(IValue value)
        {
            fixedValue = value;
        }

        public IValue GetNullValue()
        {
            return fixedValue;
        }

        public ExpressionNode GetParent()
        {
            return parent;
        }

        public void Accept(object reference)
        {
            references.Add(reference);
        }

        public bool ReferencesExpression(object reference)
        {
            return reference != null && references.Contains(reference);
        }

        public bool IsPseudoColumn()
        {
            return false;
        }

        public bool IsLeaf()
        {
            return false;
        }

        public object GetRawValue()
        {
            return Size() == 1 && this[0] != null ? this[0].GetRawValue() : null;
        }

        public void Replace(object value)
        {
        }

        public void CacheConverted(object value)
        {
        }

        public bool IsNull()
        {
            return Size() == 0;
        }

        /// <summary>
        /// Item by item: DESC weights reverse an item's order; a NULLS FIRST weight puts a null
        /// item first whatever the direction, otherwise null is the smallest value.
        /// </summary>
        public int CompareValues(IValue other)
        {
            CompositeNode key = other as CompositeNode;
            if (key == null)
            {
                return other == null || other.IsNull() ? (IsNull() ? 0 : 1) : -1;
            }
            int n = Size() < key.Size() ? Size() : key.Size();
            for (int i = 0; i < n; i++)
            {
                IValue left = this[i];
                IValue right = key[i];
                bool leftNull = left == null || left.IsNull();
                bool rightNull = right == null || right.IsNull();
                int result;
                if (leftNull || rightNull)
                {
                    if (leftNull && rightNull)
                    {
                        continue;
                    }
                    result = leftNull ? -1 : 1;
                    if (nullOrders != null && i < nullOrders.Length && nullOrders[i] == 1)
                    {
                        return result;
                    }
                }
                else
                {
                    result = left.CompareValues(right);
                    if (result == 0)
                    {
                        continue;
                    }
                    result = result < 0 ? -1 : 1;
                }
                if (orders != null && i < orders.Length)
                {
                    result *= orders[i];
                }
                return result;
            }
            if (Size() != key.Size())
            {
                return Size() - key.Size();
            }
            if (unique)
            {
                return 0;
            }
            return rowIdentity.CompareTo(key.rowIdentity);
        }

        public int GetTypeCode()
        {
            return DataValue.DataType2.NullKind.GetOrdinal();
        }

        public int GetFormatCode()
        {
            return -99;
        }
    }
}
