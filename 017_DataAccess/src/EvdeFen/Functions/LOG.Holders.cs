namespace EvdeFen.Functions
{
	partial class LOG
	{
		/// <summary>
		/// ResponseBuilder's state: the page document it builds.
		/// </summary>
		internal sealed class dr
		{
			internal global::DataAccess.QueryBuilder Ⴃ;
		}
	}
}
