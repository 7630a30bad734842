using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace MelmeTro.Formatters
{
	public partial class toitalic
	{
		/// <summary>
		/// The assignments of a column list statement.
		/// </summary>
		internal sealed class AssignmentList
		{
			internal SqlCollection<global::DataAccess.SqlAssignment> Items;
		}

		/// <summary>
		/// The stream a text file is read from.
		/// </summary>
		internal sealed class StreamHandle
		{
			internal CoreStream Stream;
		}
	}
}
