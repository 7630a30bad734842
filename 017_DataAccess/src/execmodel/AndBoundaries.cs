/*
 * Holds boundaries joined by AND and merges the static-value ones into combined ranges.
 * ArrangeStaticValues splits entries into non-static and static groups and dedupes the static
 * group through a sorted map. It then folds each static boundary into the one before it with
 * ConjunctStaticRange, collecting the resulting ranges after the non-static entries.
 */
namespace execmodel
{
	using System.Collections.Generic;
	using MelmeTro.core.j2cs;
	public class AndBoundaries : JavaArrayList<VariableBoundary>
	{
		public AndBoundaries EvaluateProjectedBoundaries(BoundaryStatus evaluationStatus)
		{
			// Stays null when no boundary matches, so callers get null rather than an empty list.
			AndBoundaries boundaries = null;
			foreach (VariableBoundary current in this)
			{
				if (current.IsComputational(evaluationStatus))
				{
					if (boundaries == null)
					{
						boundaries = new AndBoundaries();
					}
					boundaries.Add(current);
				}
			}
			return boundaries;
		}

		private void BoundaryDeduplication()
		{
			if (Size() >= 2)
			{
				// Boundaries equal under the comparator share one key, so only one copy is kept,
				// and values come back in comparator order.
				JavaTreeMap<VariableBoundary, VariableBoundary> dedupedBoundaries = new JavaTreeMap<VariableBoundary, VariableBoundary>((IComparer<VariableBoundary>)VariableBoundary.BoundaryComparator);
				foreach (VariableBoundary current in this)
				{
					dedupedBoundaries.Put(current, current);
				}
				Clear();
				foreach (VariableBoundary current in dedupedBoundaries.Values)
				{
					this.Add(current);
				}
			}
		}

		public AndBoundaries ArrangeStaticValues(Variable parentDimension, MetaDataHandler metaDataHandler)
		{
			AndBoundaries result = null;
			AndBoundaries staticBoundaries = null;
			if (metaDataHandler != null)
			{
				parentDimension.InitDataType(metaDataHandler);
			}
			foreach (VariableBoundary current in this)
			{
				if (!current.GetVariable().IsStaticValue())
				{
					if (result == null)
					{
						result = new AndBoundaries();
					}
					result.Add(current);
				}
				else
				{
					if (staticBoundaries == null)
					{
						staticBoundaries = new AndBoundaries();
					}
					staticBoundaries.Add(current);
				}
			}
			// With fewer than two static boundaries there is nothing to merge, so the list itself
			// is returned.
			if (staticBoundaries == null || staticBoundaries.Size() < 2)
			{
				return this;
			}
			if (result == null)
			{
				result = new AndBoundaries();
			}
			staticBoundaries.BoundaryDeduplication();
			if (staticBoundaries.Size() < 2)
			{
				foreach (VariableBoundary current in staticBoundaries)
				{
					result.Add(current);
				}
				return result;
			}
			// A set, so a range produced by several steps is added once, though its order in the
			// result is not kept.
			HashSet<VariableBoundary> conjunctBoundaries = new HashSet<VariableBoundary>();
			VariableBoundary previous = staticBoundaries.Get(0);
			for (int index = 1; index < staticBoundaries.Size(); index++)
			{
				VariableBoundary boundary = staticBoundaries.Get(index);
				VariableBoundary[] ranges = boundary.ConjunctStaticRange(previous, parentDimension.GetDataType());
				if (ranges == null)
				{
					// A null from any step aborts the whole arrangement with null.
					return null;
				}
				if (ranges.Length == 0)
				{
					// An empty conjunction clears the result, dropping the non-static entries as
					// well.
					result.Clear();
					return result;
				}
				foreach (VariableBoundary range in ranges)
				{
					previous = range;
					conjunctBoundaries.Add(range);
				}
				// After a split into several ranges, the next step compares against this boundary
				// rather than the last piece.
				if (ranges.Length > 1)
				{
					previous = boundary;
				}
			}
			foreach (VariableBoundary current in conjunctBoundaries)
			{
				result.Add(current);
			}
			return result;
		}
	}
}
