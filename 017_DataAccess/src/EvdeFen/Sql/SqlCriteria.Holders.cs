namespace EvdeFen.Sql
{
	public partial class SqlCriteria
	{
		/// <summary>
		/// The tokenizer a JoinClauseParser reads from.
		/// </summary>
		internal sealed class JoinClauseSource
		{
			internal SqlTokenizer Tokenizer;
		}
	}
}
