/*
 * Abstract base for merge operation specs; it fixes the operation type at construction and exposes
 * it.
 */
namespace EvdeFen.Sql
{
    public abstract class SqlMergeOpSpec
    {
		private SqlMergeOpType _mergeOpType;
		public SqlMergeOpSpec(SqlMergeOpType type)
		{
			_mergeOpType = type;
		}

		public SqlMergeOpType GetMergeOpType()
		{
			return _mergeOpType;
		}
    }
}
