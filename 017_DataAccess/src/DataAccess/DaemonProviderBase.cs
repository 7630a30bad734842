/*
 * Abstract contract for providers that build daemon data sources from database info and accept
 * registered factories, functions and initialization.
 */
namespace DataAccess
{
	internal abstract class DaemonProviderBase
	{
		public abstract MelmeTro.core.DaemonDataSource CreateDataSource(MelmeTro.core.DbInfoBase info);

		public abstract void RegisterFactory(string name, MelmeTro.core.IDaemonDSFactory factory);
		public abstract void Initialize();

		public abstract void RegisterFunction(EvdeFen.Sql.IFunction f);
	}
}
