using EvdeFen.Sql;

namespace MelmeTro.Formatters
{
	internal partial class json_avg
	{
		/// <summary>
		/// The table a rewrite or a replication copy works on.
		/// </summary>
		internal sealed class ConstraintTarget
		{
			internal SqlTable Table;
		}
	}
}
