using System.Threading;
using DataAccess;
using MelmeTro.core.j2cs;
namespace MelmeTro.core
{
	internal partial class PageBuffer
	{
		/// <summary>
		/// The tables a column resolver looks columns up in.
		/// </summary>
		internal struct SqlTableHolder
		{
			internal EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlTable> Tables;
		}
	}
}
