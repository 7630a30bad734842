// Type keys of the string decoders: these types appear only as typeof() arguments of the
// decoder calls in this part (the decoders ignore them). Declared empty.

namespace execmodel
{
	internal class CancelWatcher { }
	internal class DecoratingRowset
	{
		internal class ႳႷႳ { }
	}
	internal class Constant { }
	internal class CriteriaExecutor
	{
		internal class ConditionState { }
		internal class CriteriaNode { }
		internal class CriteriaTarget { }
		internal class Evaluator { }
		internal class Marker { }
		internal class NestedEntry { }
		internal class PasswordCriteria { }
		internal class StringKey { }
		internal class TypeAnchor { }
		internal class ႳႠႨ { }
		internal class ႳႠႰ { }
	}
	internal class DistinctOperator { }
	internal class Element<T> { }
	internal class InsensitiveComparator { }
	internal class JoiningRowCache { }
	internal class JoiningRowSet<T> { }
	internal class MedianFinder
	{
		internal class ValueComparator { }
	}
	internal class NotExecutor { }
	internal class PushedCriteria { }
	internal class PushOptimizationContext
	{
		internal class NestedRank { }
	}
	internal class PushPattern
	{
		internal class SelectListPropagation { }
	}
	internal class RowCache
	{
		internal class Entry { }
	}
	internal class ScalarGroupsSubQuery { }
	internal class ScalarSubQuery { }
	internal class ServerSourcePath { }
	internal class Statement<T> { }
	internal class StatementExecutor { }
	internal class StatementVisitor<T1, T2> { }
	internal class SubQueryExecutor { }
	internal partial class SynthesizedQuery { }
	internal class UnaryFunc { }
	internal class UnionRowset { }
	internal class UnionStatement
	{
		internal class BranchInfo { }
		internal class NestedState { }
		internal class ႳႷႼ { }
	}
	internal class WindowingFunc { }
}
