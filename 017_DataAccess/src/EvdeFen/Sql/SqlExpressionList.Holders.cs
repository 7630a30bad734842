namespace EvdeFen.Sql
{
	public partial class SqlExpressionList
	{
		/// <summary>
		/// 017's LangRegistry: its table of translated messages.
		/// </summary>
		internal sealed class LangTable
		{
			internal MelmeTro.core.j2cs.JavaHashtable<string, string> Messages;
		}
	}
}
