using System;
using MelmeTro.core.j2cs;
using EvdeFen.Sql;

namespace execmodel
{
    /// <summary>
    /// This class represents one set of ScopingParameters and ExecutionHooks for one SqlStatement.
    /// </summary>
    public class OptimizationHolder : JavaHashtable<SqlTable, OptimizationScopes>
	{
        /// <summary>
        /// Return the multiplied set of OptimizationScopes.
        /// </summary>
        /// <param name="scopesA">multiplier</param>
        /// <param name="scopesB">multiplicand</param>
        /// <param name="evaluationStatus"> whether the evaluation is in preExecution or executionStatus </param>
        /// <returns> the resulting set from multiplications</returns>
        public static OptimizationScopes Multiply(OptimizationScopes scopesA, OptimizationScopes scopesB, BoundaryStatus evaluationStatus, MetaDataHandler metaDataHandler) {
			// logic of multiply with different combos of having scopes or not
			return scopesA == null ? scopesB == null ? null : scopesB.ConjunctWith(scopesA, evaluationStatus, metaDataHandler)
					: scopesA.ConjunctWith(scopesB, evaluationStatus, metaDataHandler);
		}

        /// <summary>
        /// Return the summarized set of OptimizationScopes.
        /// </summary>
        /// <param name="scopesA">one scope</param>
        /// <param name="scopesB">the other scope</param>
        /// <param name="evaluationStatus"> whether the evaluation is in preExecution or executionStatus </param>
        /// <returns> the resulting set from summary</returns>
        public static OptimizationScopes Summarize(OptimizationScopes scopesA, OptimizationScopes scopesB, BoundaryStatus evaluationStatus, MetaDataHandler metaDataHandler) {
			// logic of summarize with different combos of having scopes or not
			return (scopesA == null ? scopesB == null ? null : scopesB.DisjunctWith(scopesA, evaluationStatus, metaDataHandler)
					: scopesA.DisjunctWith(scopesB, evaluationStatus, metaDataHandler)) as OptimizationScopes;
		}

        /// <summary>
        /// Multiplies the OptimizationScopes with the passed SqlTable target if there exists already on for that table.
        /// <para />This method is used for static WHERE clause incorporation in JOINs.
        /// <para />This is called "Multiply" because in ORSQL world, AND operator works like multiplication.
        /// </summary>
        /// <param name="table"> the target table</param>
        /// <param name="scopes"> the multiplier</param>
        public void MultiplyWith(SqlTable table, OptimizationScopes scopes, MetaDataHandler metaDataHandler) {
			// Null scopes leave the holder unchanged; they never clear an existing entry.
			if (scopes != null) {
				// A key mapped to null is treated the same as a missing key, so the incoming
				// scopes are stored directly.
				object asst = !ContainsKey(table) ? null : Get(table);
				if (asst == null) {
					Put(table, scopes);
				} else {
					// Merging uses ValuePropagation status, not the caller's status, because this
					// path folds static WHERE scopes into a join.
					asst = Multiply((OptimizationScopes) asst, scopes, BoundaryStatus.ValuePropagation, metaDataHandler);
					// If the multiply returns null, the table keeps its previous scopes rather
					// than losing its entry.
					if (asst is OptimizationScopes) { 
						Put(table, (OptimizationScopes) asst);
					}
				}
			}
		}

        /// <summary>
        /// Optimized and Evaluate the OptimizationScopes if there exists one for the passed SqlTable.
        /// <para />This method is called by a partition as the dataset is being fetched row-by-row.
        /// </summary>
        /// <param name="table"> the table source on focus </param>
        /// <param name="executionOffset"> the current set iteration index </param>
        /// <param name="evaluationStatus"> whether the evaluation is in preExecution or executionStatus </param>
        /// <returns> the Evaluated OptimizationScopes Object which Evaluated contains an evaluation result that determines if the particular datasource set should be evaluated further or not</returns>
        public OptimizationScopes GetScopeEvaluators(SqlTable table, int executionOffset, BoundaryStatus evaluationStatus, MetaDataHandler metaDataHandler)
        {
			object asst = null;
			if (ContainsKey(table)) {
				asst = Get(table);
				// Calling ConjunctWith with a null operand leaves only the stored scopes to be
				// combined, in the given evaluation status, before evaluation. A stored value that
				// is not an OptimizationScopes skips evaluation and yields null.
				if ((asst = (asst as OptimizationScopes) == null ? null : ((OptimizationScopes) asst).ConjunctWith(null, evaluationStatus, metaDataHandler)) is OptimizationScopes) {
					asst = ((OptimizationScopes) asst).Evaluate(evaluationStatus);

					// A negative executionOffset skips the offset adjustment, so callers can
					// evaluate the scopes without tying them to a row position.
					if (asst is OptimizationScopes && executionOffset >= 0) {
						((OptimizationScopes) asst).AdjustExecutionOffset(table, executionOffset);
					}
				}
			}
			// Null when the table has no entry, or when the conjunct or the evaluation produced
			// nothing of type OptimizationScopes.
			return asst as OptimizationScopes;
		}
    }
}
