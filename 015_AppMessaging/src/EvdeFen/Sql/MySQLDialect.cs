namespace EvdeFen.Sql
{
	/// <summary>
	/// MySQL: names quoted with backticks, LIMIT and OFFSET.
	/// </summary>
	public class MySQLDialect : Dialect
	{
		public override RebuildOptions GetRebuildOptions()
		{
			return RebuildOptions.MySQL;
		}
	}
}
