using EvdeFen.Sql;

namespace DataAccess
{
	/// <summary>
	/// A normalization stage: rewrites a statement in place, looking up table columns in the
	/// metadata when it needs them.
	/// </summary>
	public abstract class PipelineBase
	{
		public abstract void Normalize(SqlStatement qry, IDataMetadata dataMetadata);
	}
}
