/*
 * Maps each Variable, ordered by Variable.VarComparator, to a VariableRange and combines such
 * maps. ConjunctWith and DisjunctWith walk this map's keys, then keys found only in the other map,
 * pass each range through MultiplyWithRange or SummarizeWithRange, and collect non-null results
 * into a new map. That map is returned, or null when nothing survives. Evaluate prunes entries in
 * place, and AdjustExecutionOffset shifts variables bound to one table alias.
 */
using System;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using System.Diagnostics;
using EvdeFen.Sql;

namespace execmodel
{
	public class OptimizationScopes : JavaTreeMap<Variable, VariableRange>
	{

		/// <summary>
		/// The map starts with this one entry, so an empty scope map is never built; callers hold
		/// null instead.
		/// </summary>
		public OptimizationScopes(Variable variable, VariableRange variableSlices) : base(Variable.VarComparator)
		{
			Put(variable, variableSlices);
		}

		/// <summary>
		/// Results are placed in a new map, created on the first surviving entry.
		/// </summary>
		public OptimizationScopes ConjunctWith(OptimizationScopes extraScopes, BoundaryStatus evaluationStatus, MetaDataHandler metaDataHandler)
		{
			Object pair = null;

			// Debug.Assert is checked only in debug builds.
			System.Diagnostics.Debug.Assert(evaluationStatus == BoundaryStatus.ValuePropagation || evaluationStatus == BoundaryStatus.Optimized);

			// add or update existing variable
            foreach(Variable variable in Keys)
			{
				JavaArrayList<AndBoundaries> sptr = Get(variable);
				Object extraSlice = null;
				// With a null extraScopes, each range is multiplied with null, the same as an
				// unmatched key.
				if (extraScopes != null)
				{
					extraSlice = extraScopes.ContainsKey(variable)? extraScopes.Get(variable):null;
				}

			   /*
				* Add new or update old slice range with the intersection of
				* new slice range and old slice range
				*/
				JavaArrayList<AndBoundaries> slices = (sptr as VariableRange).MultiplyWithRange(extraSlice as VariableRange, evaluationStatus, metaDataHandler);

				// A null product leaves the variable out. For example, keys {a,b} where only a's
				// product is non-null give a map holding just a.
				bool evalReturn = (slices as VariableRange) != null;
				if (evalReturn)
				{
					if (pair == null)
					{
						pair = new OptimizationScopes(variable, slices as VariableRange);
					}
					else
					{
						(pair as OptimizationScopes).Put(variable, slices as VariableRange);
					}
				}
			}

			// Keys found only in extraScopes still go through MultiplyWithRange, with null as the
			// other range.
			if (extraScopes != null)
			{
	            foreach(Variable variable in extraScopes.Keys)
				{
					if (!this.ContainsKey(variable))
					{
						Object extraSlice = extraScopes.Get(variable);
                        extraSlice = (extraSlice as VariableRange).MultiplyWithRange(null, evaluationStatus, metaDataHandler);
						if (extraSlice as VariableRange != null)
						{
							if (pair == null)
							{
								pair = new OptimizationScopes(variable as Variable, (VariableRange) extraSlice);
							}
							else
							{
								(pair as OptimizationScopes).Put(variable as Variable, (VariableRange) extraSlice);
							}
						}
					}
				}
			}

			// Null when no variable kept a range.
			return pair as OptimizationScopes;
		}

		/// <summary>
		/// Same walk as ConjunctWith, but each pair of ranges is combined by SummarizeWithRange.
		/// </summary>
		public OptimizationScopes DisjunctWith(OptimizationScopes extraScopes, BoundaryStatus evaluationStatus, MetaDataHandler metaDataHandler)
		{
			Object pair = null;

			System.Diagnostics.Debug.Assert(evaluationStatus == BoundaryStatus.ValuePropagation || evaluationStatus == BoundaryStatus.Optimized);

			// add or update existing variable
            foreach(Variable variable in Keys)
			{
				Object sptr = Get(variable);
				Object extraSlice = null;
				if (extraScopes != null)
				{
					extraSlice = extraScopes.ContainsKey(variable)? extraScopes.Get((Variable) variable):null;
				}

				JavaArrayList<AndBoundaries> slices = (sptr as VariableRange).SummarizeWithRange(extraSlice as VariableRange, evaluationStatus, metaDataHandler);
					bool evalReturn = (slices as VariableRange) != null;
					if (evalReturn)
					{
						if (pair == null)
						{
							pair = new OptimizationScopes(variable as Variable, slices as VariableRange);
						}
						else
						{
							(pair as OptimizationScopes).Put(variable as Variable, (VariableRange) slices);
						}
					}
			}

			if (extraScopes != null)
			{
	            foreach(Variable variable in extraScopes.Keys)
				{
					if (!this.ContainsKey(variable))
					{
						Object extraSlice = extraScopes.Get(variable);
                        extraSlice = (extraSlice as VariableRange).SummarizeWithRange(null, evaluationStatus, metaDataHandler);
						if (extraSlice as VariableRange != null)
						{
							if (pair == null)
							{
								pair = new OptimizationScopes(variable as Variable, extraSlice as VariableRange);
							}
							else
							{
								(pair as OptimizationScopes).Put((Variable) variable as Variable, (VariableRange)extraSlice);
							}
						}
					}
				}
			}
			return pair as OptimizationScopes;
		}
		/// <summary>
		/// Matches source aliases against the table alias ignoring case. This covers each range's
		/// own variable and every variable inside its boundaries, which may differ from it.
		/// </summary>
		public void AdjustExecutionOffset(SqlTable table, int executionOffset)
		{
			foreach (Object pair in Values)
			{
				VariableRange variableRange = (VariableRange) pair;
				Variable variable = variableRange.GetVariable();
				if (Utilities.EqualsIgnoreCase__(variable.GetSourceAlias(), table.GetAlias()))
				{
					variable.AdjustExecutionOffset(executionOffset);
				}
				foreach (AndBoundaries andBoundaries in variableRange)
				{
					foreach (VariableBoundary vrbPlug in andBoundaries)
					{
						variable = vrbPlug.GetVariable();

						if (Utilities.EqualsIgnoreCase__(variable.GetSourceAlias(), table.GetAlias()))
						{
							variable.AdjustExecutionOffset(executionOffset);
						}
					}
				}
			}
		}
		/// <summary>
		/// Prunes this map in place and returns it, or returns null when every entry would be
		/// pruned.
		/// </summary>
		public OptimizationScopes Evaluate(BoundaryStatus evaluationStatus)
		{
			JavaArrayList<Variable> evaluatedVariables = null;
            foreach(Variable variable in Keys)
			{
                JavaArrayList<AndBoundaries> boundaries = Get(variable);
				// Empty ranges are skipped, so they are always kept.
				if ((boundaries as VariableRange).Size() > 0)
				{
					// Variables are collected here and removed only after the loop, so the map is
					// not changed while its keys are enumerated.
					if ((boundaries as VariableRange).Calculate(evaluationStatus) == null)
					{
						if (evaluatedVariables == null)
						{
							evaluatedVariables = new JavaArrayList<Variable>();
						}
						evaluatedVariables.Add(variable);
					}
				}
			}
			// For example, with three keys and one null calculation, that key is removed and the
			// map is returned with two. If all three are null, null is returned and nothing is
			// removed.
			if (evaluatedVariables != null && (evaluatedVariables as JavaArrayList<Variable>).Size() >= Size())
			{
				return null;
			}
			if (evaluatedVariables != null)
			{
                foreach (Variable variable in evaluatedVariables)
				{
					Remove(variable);
				}
			}
			return this;
		}
	}

	/// <summary>
	/// Holds one operator value of type T, which only subclasses can set.
	/// </summary>
	public abstract class ScopeOperator<T>
	{
		private T operatorValue;

		protected ScopeOperator(T optr) {
			operatorValue = optr;
		}

		public T GetOperator() {
			T result;
			result = operatorValue;
			return result;
		}

		protected void SetOperator(T op) {
			operatorValue = op;
		}
	}
}
