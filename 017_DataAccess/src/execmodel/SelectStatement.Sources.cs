/*
 * Builds operator trees for a select's output columns, ORDER BY entries and conditions, then
 * resolves their plugged operands against the statement's tables. PlugSelectSources maps each
 * expression through Ⴐ under an OrderedOperator root, extracts plugged operands twice (first
 * limited by enumerableTblCols and resolved, then all of them), and reports whether ordering must
 * happen in a separate step before aggregation. ORDER BY entries that also appear in the output
 * are folded away, and their plugged operands are removed from the shared pluggedPaths.
 * ResolveConditionOperands applies the same map-extract-resolve sequence to a condition node.
 */
using System;

using MelmeTro.core;
using MelmeTro.core.j2cs;

using EvdeFen.Sql;

namespace execmodel
{
	public partial class SelectStatement : Statement<EvdeFen.Sql.IDataConnection>
	{
		private bool PlugSelectSources(SqlCollection<SqlExpression> outputcols, SqlCollection<SqlOrderSpec> orderspec, JavaArrayList<EvdeFen.Sql.SqlTable> tablecols, SqlCollection<SqlColumn> enumerableTblCols) 
		{
			// A null collection counts as empty, so false is returned when both are missing or
			// empty.
			if ((outputcols == null || outputcols.Size() == 0) && (orderspec == null || orderspec.Size() == 0))
			{
				return false;
			}
			object pls = null;
			IValue root = null;
			object orderspecmap = null;
			bool needMaa = false;
			if (orderspec != null && orderspec.Size() > 0)
			{
				// orderspecmap is keyed by each mapped operand so the root can look up which
				// SqlOrderSpec produced a child.
				orderspecmap = new JavaHashtable<IOperator, SqlOrderSpec>();
				root = new DataAccess.OrderedOperator(null, orderspec);
				((DataAccess.OrderedOperator)root).SetOrderMap((JavaHashtable<IOperator, SqlOrderSpec>)orderspecmap);
				foreach (SqlOrderSpec os  in orderspec)
				{
					object map = Ⴐ(os.GetExpr(), null, (DataAccess.OrderedOperator)root, null, false, tablecols);
					((DataAccess.OrderedOperator)root).ReplaceChild(null, map as IOperand);
					((JavaHashtable<IOperator, SqlOrderSpec>)orderspecmap).Put((IOperand)map, os);
				}
				// This first pass is limited by enumerableTblCols and is the one whose operands
				// get resolved.
				pls = ExtractSourcePluggedOperands((DataAccess.OrderedOperator)root, enumerableTblCols, null, false, tablecols);
				foreach (IPlugOperand pl  in (JavaArrayList<IPlugOperand>)pls)
				{
					ResolvePluggedOperand(pl, tablecols);
				}
				// do not pass enumerableTblCols because we want to extract all plug operands from orderspec because sql_aggregation
				// operator does not retain sort ordering. We need to apply order on the data before we pass that to 
				// sql_aggregation operator.
				pls = ExtractSourcePluggedOperands((DataAccess.OrderedOperator)root, null, null, false, tablecols);
				// One aggregatable operand is enough to require ordering before aggregation, so
				// the scan stops at the first one.
				foreach (IPlugOperand pl  in (JavaArrayList<IPlugOperand>)pls)
				{
					if (pl.IsAggregatable())
					{
						needMaa = true;
						break;
					}
				}
			}

			IValue aggregation_root = null;
			object aggregation_pls = null;
			if (outputcols != null && outputcols.Size() > 0)
			{
				// When needMaa is set, the ordering is left to the separate order tree, so this
				// root gets no order spec.
				aggregation_root = new DataAccess.OrderedOperator(outputcols, needMaa ? null : orderspec);
				foreach (SqlExpression sc in outputcols)
				{
					object map = Ⴐ(sc, null, (DataAccess.OrderedOperator)aggregation_root, null, false, tablecols);
					((DataAccess.OrderedOperator)aggregation_root).ReplaceChild(null, map as IOperand);
				}
				aggregation_pls = ExtractSourcePluggedOperands((DataAccess.OrderedOperator)aggregation_root, enumerableTblCols, null, false, tablecols);

				foreach (IPlugOperand pl  in (JavaArrayList<IPlugOperand>)aggregation_pls)
				{
					ResolvePluggedOperand(pl, tablecols);
				}
				// Below, the result is only checked for null, as the signal that an output tree
				// was built.
				aggregation_pls = ExtractSourcePluggedOperands((DataAccess.OrderedOperator)aggregation_root, null, null, false, tablecols);
			}

			// compare orderspec with aggregation_orderbyspec
			// if the expression tree under orderspec was not changed then remove the orderspec sub-tree from tree
			if (!needMaa && pls != null && aggregation_pls != null)
			{
				// Order children are checked from last to first. Each must match an output child
				// by EqualsToGroup. A match is detached from the output tree and loses its plugged
				// paths. Example: order [a,b] and outputs [b,c]: b is removed, a has no match, so
				// needMaa becomes true.
				JavaArrayList<IOperand> orderspecchildren = ((DataAccess.OrderedOperator)root).Children();
				JavaArrayList<IOperand> aggregationroot_children = ((DataAccess.OrderedOperator)aggregation_root).Children();
				int i = orderspecchildren.Size() - 1;
				while (i >= 0)
				{
					object os_tree_child = orderspecchildren.Get(i);
					bool found = false;
					for (int j = 0; j < aggregationroot_children.Size(); j++)
					{
						object obj = aggregationroot_children.Get(j);
						if (((IOperand)os_tree_child).EqualsToGroup((IOperand)obj))
						{
							found = true;
							((DataAccess.OrderedOperator)aggregation_root).DetachOperand((IOperand)obj);
							foreach (IPlugOperand o  in ExtractSourcePluggedOperands((IOperand)os_tree_child, null, null, false, tablecols))
							{
								pluggedPaths.RemovePath((IPlugOperand)o);
							}
							((DataAccess.OrderedOperator)root).RemoveOrderElement((IOperand)os_tree_child);
							break;
						}
					}

					// The first unmatched order child stops the scan, but removals already made
					// for later children are kept.
					if (found == false)
					{
						needMaa = true;
						break;
					}

					i--;
				}
			}

			// True means a separate ordering step must run before aggregation.
			return needMaa;
		}

		private int ParseTokenIndex(String text)
		{
			// Null text, or text that fails the pattern check, gives -1.
			if (text == null || DataAccess.BlockCipherAlgorithm.IsPatternMatch<string, string>(text, "=", 200, 239) == false)
			{
				return -1;
			}
			else
			{
				// pos starts at -1 and is passed by ref, so -1 comes back unless TryParseInt
				// overwrites it.
				int pos = -1;
				DataConnectionOptions.TryParseInt<string>(text, ref pos, 'ŀ', 'ě');
				return pos;
			}
		}
		/// <summary>
		/// Extracts the plugged operands of the condition and resolves them against the tables.
		/// </summary>
		/// <param name="condNode">condition node</param>
		/// <param name="tablecols">tables</param>
		/// <param name="jointype">join type</param>
		/// <param name="hasTempTableReferences">is there a temp table reference</param>
		/// <param name="enumerableTblCols">enumerable table columns</param>
		private void ResolveConditionOperands(SqlConditionNode condNode, JavaArrayList<EvdeFen.Sql.SqlTable> tablecols, SqlJoin jointype, bool hasTempTableReferences, SqlCollection<SqlColumn> enumerableTblCols) 
		{
			object pbrl;
			// A null condition node leaves everything untouched.
			if (condNode != null)
			{
				// The conditional expression simply passes hasTempTableReferences through.
				IProjectedSqlCollection psc = (IProjectedSqlCollection)Ⴐ(condNode, null, null, jointype, hasTempTableReferences ? true : false, tablecols);
				pbrl = ExtractSourcePluggedOperands(psc as IOperator, enumerableTblCols, jointype, hasTempTableReferences ? true : false, tablecols);
				foreach (IPlugOperand pl  in (JavaArrayList<IPlugOperand>)pbrl)
				{
					ResolvePluggedOperand(pl, tablecols);
				}
			}
		}
	}
}
