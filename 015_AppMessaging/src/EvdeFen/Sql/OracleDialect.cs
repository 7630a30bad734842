namespace EvdeFen.Sql
{
	/// <summary>
	/// Oracle: names quoted with double quotes, :name parameters, rows limited with FETCH.
	/// </summary>
	public class OracleDialect : Dialect
	{
		public override RebuildOptions GetRebuildOptions()
		{
			return RebuildOptions.Oracle;
		}
	}
}
