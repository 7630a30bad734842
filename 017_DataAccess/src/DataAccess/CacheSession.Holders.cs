namespace DataAccess
{
	internal partial class CacheSession
	{
		/// <summary>
		/// The connection and cache options a bound SqlTableCache upgrade step keeps.
		/// </summary>
		internal sealed class SessionState
		{
			internal MelmeTro.core.EvdeFenConnection Connection;
			internal MelmeTro.core.CacheOptions CacheOptions;
		}
	}
}
