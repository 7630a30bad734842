using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace execmodel
{
	/// <summary>
	/// A named node of the execution tree under its parent. Exec runs OnExec on a row, unless
	/// preparing forced a result, and keeps the value it gave: the operator answers as that value.
	/// The SQL elements it was built from are collected for the push-down checks. Grouping,
	/// ordering and partitioning are the parent's unless an operator says otherwise.
	/// </summary>
	public abstract partial class BaseOperator : IOperator, IProjectedSqlCollection, IValue
	{
		private readonly string name;

		private readonly IOperator parent;

		private IValue current = new Value(null);

		private IValue forcedServerResult;

		private readonly JavaArrayList<object> sqlElements = new JavaArrayList<object>();

		protected BaseOperator(string name, IOperator parent)
		{
			this.name = name;
			this.parent = parent;
		}

		public string Name()
		{
			return name;
		}

		public IOperator Parent()
		{
			return parent;
		}

		public virtual JavaArrayList<IOperand> Children()
		{
			return new JavaArrayList<IOperand>();
		}

		public virtual void ReplaceChild(IOperand oldChild, IOperand newChild)
		{
		}

		public virtual void Prepare(ICompilationResult compilation)
		{
			foreach (IOperand child in Children())
			{
				child.Prepare(compilation);
			}
		}

		public IValue Exec(IRow row)
		{
			current = forcedServerResult ?? OnExec(row) ?? new Value(null);
			return current;
		}

		protected abstract IValue OnExec(IRow row);

		public virtual IValue Finalize(IRow row)
		{
			return Exec(row);
		}

		/// <summary>
		/// The value preparing decided for every row (a constant condition), or null.
		/// </summary>
		public IValue GetForcedServerResult()
		{
			return forcedServerResult;
		}

		public void SetForcedServerResult(IValue value)
		{
			forcedServerResult = value;
		}

		public virtual bool IsStaticValue()
		{
			foreach (IOperand child in Children())
			{
				if (!child.IsStaticValue())
				{
					return false;
				}
			}
			return true;
		}

		public virtual bool IsAggregatable()
		{
			foreach (IOperand child in Children())
			{
				if (child.IsAggregatable())
				{
					return true;
				}
			}
			return false;
		}

		public virtual bool EqualsToGroup(IOperand operand)
		{
			return ReferenceEquals(this, operand);
		}

		public virtual IOperator[] GetResultDimensions()
		{
			return Children().ToArray();
		}

		public ColumnInfo GetTargetMetaData(int column, int level)
		{
			return OnGetTargetMetaData(column, level);
		}

		protected virtual ColumnInfo OnGetTargetMetaData(int column, int level)
		{
			return null;
		}

		public virtual bool IsGroupBy()
		{
			return parent != null && parent.IsGroupBy();
		}

		public virtual bool IsOrderBy()
		{
			return parent != null && parent.IsOrderBy();
		}

		public virtual bool IsPartitioning()
		{
			return parent != null && parent.IsPartitioning();
		}

		/// <summary>
		/// Lets the operator drop the groups whose windows expired; by default there are none.
		/// </summary>
		public virtual void CleanPartitioning(IGroups groups)
		{
		}

		/// <summary>
		/// The column, record set, position and rank the operator fills in the result; by default
		/// it fills none (int.MaxValue places it after every target column).
		/// </summary>
		public virtual string TargetName()
		{
			return null;
		}

		public virtual string TargetRecordset()
		{
			return null;
		}

		public virtual int GetTargetPosition()
		{
			return int.MaxValue;
		}

		public virtual int GetTargetRank()
		{
			return int.MaxValue;
		}

		public void AddSqlElement(object sqlObject)
		{
			sqlElements.Add(sqlObject);
		}

		public void RemoveSqlElement(object sqlObject)
		{
			sqlElements.Remove(sqlObject);
		}

		/// <summary>
		/// Whether the element (one the caller found it cannot push down) is one this operator or an
		/// operand below it was built from.
		/// </summary>
		public bool ContainsNonPushableSqlElement(object sqlObject)
		{
			if (sqlElements.Contains(sqlObject))
			{
				return true;
			}
			foreach (IOperand child in Children())
			{
				if (child.ContainsNonPushableSqlElement(sqlObject))
				{
					return true;
				}
			}
			return false;
		}

		public bool ContainsNonPushableSqlElement(JavaArrayList<object> sqlObjects)
		{
			foreach (object sqlObject in sqlObjects)
			{
				if (ContainsNonPushableSqlElement(sqlObject))
				{
					return true;
				}
			}
			return false;
		}

		public virtual object GetValue()
		{
			return current.GetValue();
		}

		public virtual void SetValue(object value)
		{
			current.SetValue(value);
		}

		public virtual void FixConstant(object value)
		{
			current.FixConstant(value);
		}

		public virtual bool GetIsNull()
		{
			return current.GetIsNull();
		}

		public virtual int CompareTo(IValue value)
		{
			return current.CompareTo(value);
		}

		public virtual int SystemType()
		{
			return current.SystemType();
		}

		public virtual int EvdefenType()
		{
			return current.EvdefenType();
		}
	}
}
