/*
 * Registers and unregisters data sources under string names.
 */
namespace DataAccess {
  internal interface IDataSourceBinder {
     void Register(string name, MelmeTro.core.DaemonDataSource dataSource);
     void Unregister(string name);
  }
}
