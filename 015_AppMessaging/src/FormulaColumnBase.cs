/*
 * Provides shared behavior for formula and aggregate columns: naming, parent-linked flags, cached
 * metadata, a reference list and a settable value that takes precedence over row evaluation.
 * Subclasses supply evaluation through FetchRow and metadata through GetColumnInfo2, while
 * GetValueForRow and GetColumnInfo wrap these. Structural equality compares names without regard
 * to case and then compares child lists one by one in order.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
    internal abstract class FormulaColumnBase : RankedValue, ExpressionNode, IColumnMeta
    {
        /// <summary>
        /// May be null, in which case every flag query below returns false.
        /// </summary>
        private ExpressionNode parent;
        private String name;
        private ColumnInfo columnInfo;
        /// <summary>
        /// When this is set, it replaces per-row evaluation in GetValueForRow.
        /// </summary>
        private IValue value;
        private ItemList<Object> tk;

        protected abstract ColumnInfo GetColumnInfo2(int index, int flags);

        protected abstract IValue FetchRow(IEvaluationContext context);

        public abstract void SetChildren(ExpressionBase left, ExpressionBase right);

        public abstract bool HasExpression();

        public abstract String GetTableAlias();

        public abstract void Resolve(QueryContext2 context);

        public abstract IValue GetRowValue(IEvaluationContext context);

        public abstract ExpressionNode[] GetPath();

        public abstract int GetResultIndex();

        public abstract int GetOrdinal();

        /// <summary>
        /// Passes null to the RankedValue base and starts with an empty reference list.
        /// </summary>
        protected FormulaColumnBase(String name, ExpressionNode parent) : base(null)
        {
            tk = new ItemList<Object>();
            this.parent = parent;
            this.name = name;
        }

        /// <summary>
        /// Returns false when exactly one side has no children, true when both have none, and
        /// otherwise true only if the lists are the same length and each pair of arguments at the
        /// same position matches through IsSameAs.
        /// </summary>
        public static bool SameExpression(ExpressionNode first, ExpressionNode second)
        {
            ItemList<ExpressionBase> firstArguments = first.GetChildren();
            ItemList<ExpressionBase> secondArguments = second.GetChildren();
            if (firstArguments == null ^ (secondArguments == null))
            {
                return false;
            }
            if (firstArguments == null && secondArguments == null)
            {
                return true;
            }
            if (firstArguments.Size() != secondArguments.Size())
            {
                return false;
            }
            for (int i = 0; i < firstArguments.Size(); i++)
            {
                ExpressionBase argument = firstArguments.Get(i);
                if (!argument.IsSameAs(secondArguments.Get(i)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A null table alias becomes an empty string; the data type is -99 and size, precision and
        /// scale are all zero.
        /// </summary>
        protected ColumnInfo BuildMetaColumn(int index)
        {
            String alias = GetTableAlias();
            if (alias == null)
            {
                alias = "";
            }
            return new MetaInfo(index, "", "", alias, alias, GetName2(), GetColumnAlias(), -99, 0, 0, 0, 0, false, false, false, true, true, false, false, null, null, null);
        }

        /// <summary>
        /// The child expressions; null for a node without children.
        /// </summary>
        public virtual ItemList<ExpressionBase> GetChildren()
        {
            return null;
        }

        public void SetValue(IValue newValue)
        {
            value = newValue;
        }

        public IValue GetNullValue()
        {
            return value;
        }

        /// <summary>
        /// The subclass metadata is computed once, using the index and flags of the first call.
        /// Each later call returns a new copy that carries the requested index and the cached
        /// names.
        /// </summary>
        public ColumnInfo GetColumnInfo(int index, int flags)
        {
            if (columnInfo == null)
            {
                columnInfo = GetColumnInfo2(index, flags);
            }
            return MetaInfo.CreateFrom(index, columnInfo.GetTableName(), columnInfo.GetTableAlias(), columnInfo.GetColumnName(), columnInfo.GetColumnAlias(), columnInfo);
        }

        public String GetName2()
        {
            return name;
        }

        public ExpressionNode GetParent()
        {
            return parent;
        }

        /// <summary>
        /// Adds the object to the reference list without checking for duplicates, so adding the
        /// same object twice stores it twice.
        /// </summary>
        public void Accept(Object reference)
        {
            tk.Add(reference);
        }

        public void RemoveReference(Object reference)
        {
            tk.Remove(reference);
        }

        /// <summary>
        /// Matches by object identity, because == on Object compares references; a null argument
        /// always returns false.
        /// </summary>
        public bool ReferencesExpression(Object reference)
        {
            if (reference == null)
            {
                return false;
            }
            using (ItemEnumerator2<Object> enumerator = tk.Iterate())
            {
                while (enumerator.MoveNext())
                {
                    if (reference == enumerator.s)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True if any object in the given list is held here; a null or empty list returns false.
        /// </summary>
        public bool ReferencesExpression(ItemList<Object> references)
        {
            if (references == null)
            {
                return false;
            }
            using (ItemEnumerator2<Object> enumerator = references.Iterate())
            {
                while (enumerator.MoveNext())
                {
                    if (ReferencesExpression(enumerator.s))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Names are compared without regard to case before the children are compared, so two
        /// aggregates over the same argument but with different function names do not match.
        /// </summary>
        public bool IsSameAs(ExpressionNode other)
        {
            if (!StringUtil.EqualsIgnoreCase(GetName2(), other.GetName2()))
            {
                return false;
            }
            return SameExpression(this, other);
        }

        /// <summary>
        /// A value set through SetValue is returned for every row without calling FetchRow; leaving
        /// it null means the row is evaluated.
        /// </summary>
        public IValue GetValueForRow(IEvaluationContext context)
        {
            if (value != null)
            {
                return value;
            }
            return FetchRow(context);
        }

        /// <summary>
        /// Does nothing by default, so the index is discarded unless a subclass stores it, as
        /// AggregateColumn does.
        /// </summary>
        public virtual void SetResultIndex(int index)
        {
        }

        public virtual void SetOrdinal(int ordinal)
        {
        }

        public virtual String GetColumnAlias()
        {
            return GetName2();
        }

        /// <summary>
        /// Each of these flags is taken from the parent and is false when there is no parent;
        /// subclasses may override them, as AggregateColumn does for IsCorrelated and IsWindowed.
        /// </summary>
        public virtual bool IsCorrelated()
        {
            return GetParent() != null && GetParent().IsCorrelated();
        }

        public virtual bool IsDistinct()
        {
            return GetParent() != null && GetParent().IsDistinct();
        }

        public virtual bool IsGrouped()
        {
            return GetParent() != null && GetParent().IsGrouped();
        }

        public virtual bool IsWindowed()
        {
            return GetParent() != null && GetParent().IsWindowed();
        }

        public virtual bool IsAggregate()
        {
            return GetParent() != null && GetParent().IsAggregate();
        }

        public virtual bool IsOrdered()
        {
            return GetParent() != null && GetParent().IsOrdered();
        }
    }
}
