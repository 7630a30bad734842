namespace DataAccess
{
	sealed partial class QueryPreparationStatement
	{
		/// <summary>
		/// The exec-model data access used while the first prepare pass is open, created once.
		/// </summary>
		private EvdeFen.Sql.IDataAccess _execModelDataAccess;
	}
}
