namespace DataAccess
{
	/// <summary>
	/// The state QueryPreparationStatement keeps in a nested holder of PatternFilter2 (BlockEncoder2.cs):
	/// whether its first prepare pass is still open, and the plain metadata data access it creates
	/// once that pass is over.
	/// </summary>
	internal partial class PatternFilter2
	{
		internal sealed class AccessContext
		{
			internal bool IsOpen;
			internal EvdeFen.Sql.IDataAccess DataAccess;
		}
	}
}
