namespace prirolor
{
	/// <summary>
	/// A cache data context over a real database, as the cache loader and the replication test for it
	/// (CacheLoader.ResolveDriverOptions, ReplicateStatement.LoadOptionValues): its driver's information and
	/// properties. Its one implementation, RealDbDataAccess, is left out (README); no built data context is one.
	/// </summary>
	public interface IRealDbDataAccess
	{
		DriverInfo GetDriverInfo();

		MelmeTro.core.j2cs.JavaHashtable GetDriverProperties();
	}

	/// <summary>
	/// What a real-database access reports of its driver: whether it is a CData driver, and the names of the
	/// properties that identify its connection.
	/// </summary>
	public sealed partial class DriverInfo
	{
		public bool IsCDataDriver;

		public string[] KeyProperties;
	}
}
