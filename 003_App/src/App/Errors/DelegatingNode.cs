/*
 * Wraps one target node and forwards availability, label, visiting, lookup, query translation and
 * slot resolution to it. Subclasses reshape the target's lookup and query results on the way back
 * through ConvertLookupResult and ConvertResult. The target is assigned only in ReplaceTarget.
 */
using App.Queries;
using EvdeFen.Common;

namespace App.Errors;

internal abstract class DelegatingNode : QueryNodeBase
{
	private QueryNode target;

	private ResultList<QueryNode> children;

	protected abstract QueryResult ConvertLookupResult(QueryResult result);

	protected abstract QueryResult ConvertResult(QueryResult result);

	protected DelegatingNode(string name, NodeSource source)
		: base(name, source)
	{
	}

	protected NodeSource GetInner()
	{
		NodeSource inner = target;
		return inner;
	}

	public override void ReplaceTarget(QueryNode oldTarget, QueryNode newTarget)
	{
		// oldTarget is not checked; whatever node was held is replaced.
		target = newTarget;
		// Dropping the cache makes the next GetChildren build a list holding the new target.
		children = null;
	}

	public override ResultList<QueryNode> GetChildren()
	{
		ResultList<QueryNode> resultList;
		if (children != null)
		{
			resultList = children;
		}
		else
		{
			// With no target, children stays null and null is returned, so the list is built on a
			// later call.
			if (target != null)
			{
				children = new ResultList<QueryNode>();
				children.Add(target);
			}
			resultList = children;
		}
		return resultList;
	}

	public override bool IsAvailable()
	{
		bool result = target.IsAvailable();
		return result;
	}

	public override string GetLabel()
	{
		string result = target.GetLabel();
		return result;
	}

	public override void Visit(ResolverOptions options)
	{
		target.Visit(options);
	}

	protected override QueryResult TranslateLookup(QueryRequest request)
	{
		QueryResult result = ConvertLookupResult(target.Lookup(request));
		return result;
	}

	public override QueryResult TranslateQuery(QueryRequest request)
	{
		QueryResult result = ConvertResult(target.TranslateQuery(request));
		return result;
	}

	protected override ColumnInfo ResolveSlot(int index, int count)
	{
		// With no target set, the slot comes from DefaultSlot(index).
		ColumnInfo result = ((target != null) ? target.GetSlot(index, count) : DefaultSlot(index));
		return result;
	}
}
