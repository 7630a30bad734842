/*
 * Wraps a PARTITION BY / ORDER BY clause as an operator and delegates evaluation, metadata, keys
 * and partition upkeep to columnList. The constructor copies the order specs, sets flags.Grouped
 * when partition expressions exist, and registers order specs and then partition expressions as
 * SQL elements. Prepare turns each order spec into a direction value and a null-placement value
 * before preparing columnList. orderMap, supplied through SetOrderMap, links operands to their
 * SqlOrderSpec so ReplaceChild and RemoveOrderElement can keep specs and operands in step.
 */
using System.Collections;
using System.Collections.Generic;

using EvdeFen.Sql;

using IValue = execmodel.IValue;

using IOperand = execmodel.IOperand;
using IOperator = execmodel.IOperator;
using ICompilationResult = execmodel.ICompilationResult;

using MelmeTro.core;

namespace DataAccess {
sealed class OrderedOperator : execmodel.BaseOperator, IOperand, IOperator, execmodel.IProjectedSqlCollection, IValue {
	public OrderedOperator(EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression> partitionBy, EvdeFen.Sql.SqlCollection<SqlOrderSpec> orderBy) : base(partitionBy == null ? StringResolver.DecodeString(3L, null, 994180961, 6) : nsoftware.IPWorks.ECertMgr.DecodeString(12, 2, 675282117), null) {
		{
			// Grouped is true only for a non-null partition list with at least one entry; null or
			// empty leaves it false.
			bool _ = partitionBy != null && partitionBy.Size() > 0;
			flags.Grouped = _;
		}
		// A fresh collection is filled, so later removals from orderSpecs leave the caller's
		// orderBy untouched; a null or empty orderBy leaves orderSpecs null.
		if (orderBy != null && orderBy.Size() > 0) {
			orderSpecs = new EvdeFen.Sql.SqlCollection<SqlOrderSpec>();

			foreach (SqlOrderSpec _t in orderBy)
				orderSpecs.Add(_t as SqlOrderSpec);

		}

		// Order specs are registered as SQL elements before partition expressions, so the element
		// sequence is all order specs followed by all partition expressions.
		if (IsOrderBy()) {
			foreach (SqlOrderSpec _t in orderSpecs)
				AddSqlElement(_t);

		}
		if (flags.Grouped) {
			foreach (SqlExpression _t in partitionBy)
				AddSqlElement(_t as SqlExpression);

		}
	}
	public EvdeFen.Sql.SqlCollection<SqlOrderSpec> GetOrderSpecs() {

		return orderSpecs as EvdeFen.Sql.SqlCollection<SqlOrderSpec>;
	}
	public override MelmeTro.core.j2cs.JavaArrayList<IOperand> Children() {

		return columnList.Children() as MelmeTro.core.j2cs.JavaArrayList<IOperand>;
	}
	protected override EvdeFen.Sql.ColumnInfo OnGetTargetMetaData(int column, int level) {
		return (EvdeFen.Sql.ColumnInfo)columnList.GetTargetMetaData(column, level);
	}
	protected override execmodel.IValue OnExec(execmodel.IRow row) {
		object _o = columnList.Exec(row);

		return _o as IValue;
	}
	/// <summary>
	/// With a columnList, the child is swapped and any orderMap entry is re-keyed from oldChild to
	/// newChild so RemoveOrderElement still finds the spec; without one, a group entry is built
	/// from the Grouped flag instead.
	/// </summary>
	public override void ReplaceChild(IOperand oldChild, IOperand newChild) {
		ISqlCloneable _c = null;
		if (columnList != null) {
			columnList.ReplaceChild(oldChild, newChild);

			if (oldChild != null) {
				if (orderMap != null) {
					if (ShellChannel.ContainsKeyOf<System.Collections.Hashtable, object>(orderMap, oldChild, 1012, 998)) {
						_c = orderMap.Get(oldChild);
						orderMap.Remove(oldChild);
						orderMap.Put(newChild, _c as SqlOrderSpec);
					}
				}
			}
		} else {
			columnList = execmodel.ColumnList.CreateGroupEntry(flags.Grouped, Name(), this, null, null);
		}
	}
	public override void Prepare(ICompilationResult result) {
		int[] _a = null;
		int[] _p = null;

		if (orderSpecs != null) {
			_a = new int[orderSpecs.Size()];
			_p = new int[orderSpecs.Size()];

			int _x = 0;

			foreach (SqlOrderSpec _t in orderSpecs) {
				// Descending gives -1, anything else 1; nulls-first gives 1, otherwise -1, so a
				// DESC NULLS FIRST spec yields (-1, 1) and an ASC nulls-last spec (1, -1),
				// index-aligned with orderSpecs.
				_a[_x] = CbcCipher.ObjectsEqual<object, object>(_t.GetOrder(), EvdeFen.Sql.SortOrder.Desc, 530, 568) ? -1 : 1;
				_p[_x++] = _t.IsNullsFirst() ? 1 : -1;
			}
			// The masks are set before columnList.Prepare runs, so preparation sees them.
			columnList.SetMaskAttributes(_a as int[], _p as int[]);
		}
		columnList.Prepare(result);
	}
	public override execmodel.IValue Finalize(execmodel.IRow row) {
		object _o = columnList.GetTargetKey(row);
		return _o as IValue;
	}
	public override bool IsStaticValue() {

		return columnList.IsStaticValue();
	}
	/// <summary>
	/// A parent reporting true wins; only otherwise does this operator's own state decide, and
	/// IsOrderBy and IsPartitioning follow the same rule.
	/// </summary>
	public override bool IsGroupBy() {
		if (Parent() != null) {
			if (Parent().IsGroupBy()) {
				return true;
			}
		}
		return flags.Grouped;
	}
	public override bool IsOrderBy() {
		if (Parent() != null) {
			if (Parent().IsOrderBy()) {
				return true;
			}
		}
		return orderSpecs != null;
	}
	public override bool IsPartitioning() {
		if (Parent() != null) {
			if (Parent().IsPartitioning()) {
				return true;
			}
		}
		return columnList != null && columnList.IsPartitioning();
	}
	public override void CleanPartitioning(execmodel.IGroups groups) {
		if (columnList != null)
			columnList.DeactivateExpired(groups);
	}
	public override string TargetName() {

		return null;
	}
	public override string TargetRecordset() {

		return null;
	}
	public override int GetTargetPosition() {

		return int.MaxValue;
	}
	public override int GetTargetRank() {

		return int.MaxValue;
	}
	/// <summary>
	/// For each columnList entry, walks from operand up its parent chain, stopping before the
	/// topmost operator, and moves a matching entry to index 0; operand must be an IOperator or the
	/// cast throws.
	/// </summary>
	internal void DetachOperand(IOperand operand) {
		if (columnList == null)
			return;
		for (int index = 0; index < columnList.Size(); index++) {
			object item = columnList.Get(index);
			IOperator current = (IOperator)operand;
			while (current.Parent() != null) {
				if ((object)(item as IValue) == (object)current) {
					object moved = columnList.Get(index);
					columnList.RemoveAt(index);
					columnList.Add(0, moved as IValue);
					break;
				}
				current = current.Parent();
			}
		}
	}
	public override execmodel.IOperator[] GetResultDimensions() {
		return (execmodel.IOperator[])(object)columnList.GetResultDimensions();
	}
	/// <summary>
	/// Acts only when the orderMap check passes for operand; the operand, its spec and the spec's
	/// SQL element are all removed, and an emptied orderSpecs becomes null so IsOrderBy then
	/// depends on the parent alone.
	/// </summary>
	public void RemoveOrderElement(execmodel.IOperand operand) {
		if (IsOrderBy()) {
			if (orderMap != null && ShellChannel.ContainsKeyOf<System.Collections.Hashtable, object>(orderMap, operand, 398, 412)) {
				SqlOrderSpec _c = orderMap.Get(operand);
				columnList.Remove(operand);
				orderSpecs.Remove(_c);
				if (orderSpecs.Size() == 0)
					orderSpecs = null;
				RemoveSqlElement(_c);
			}
		}
	}
	/// <summary>
	/// The map reference is kept as given, so later changes by either side are shared.
	/// </summary>
	public void SetOrderMap(MelmeTro.core.j2cs.JavaHashtable<execmodel.IOperator, EvdeFen.Sql.SqlOrderSpec> map) {
		orderMap = map;
	}

	public bool IsPseudoSrc() {

		return false;
	}

	public bool IsServerFunc() {
		bool _r;
		_r = false;

		return _r;
	}

	EvdeFen.Sql.SqlCollection<SqlOrderSpec> orderSpecs = null;
	execmodel.ColumnList columnList = null;
	MelmeTro.core.j2cs.JavaHashtable<IOperator, SqlOrderSpec> orderMap = null;
	/// <summary>
	/// Only the Grouped flag is read or written here.
	/// </summary>
	FormatterStateHolder.ConnectionStateFlags flags = new FormatterStateHolder.ConnectionStateFlags();
}
}
