/*
 * Hands out data sources in two ways: requests whose info is a NullDbInfo share one data source
 * per provider instance, built lazily from a factory registered under one particular name, while
 * all other requests go to a manager held in a static field and so shared by every instance.
 * Functions registered through RegisterFunction collect in the instance's binding. They are
 * attached either when that single data source is first built or passed along with each manager
 * request. Initialize closes the shared manager.
 */
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using System;

namespace DataAccess
{
  internal sealed class DaemonDataSourceProvider : DaemonProviderBase
  {
    /// <summary>
    /// Static, so factories registered and connections acquired through it are common to all
    /// provider instances.
    /// </summary>
    private static DaemonDSManager dsManager = new DaemonDSManager();
    private BufferedSocketChannel.ServiceBinding binding = new BufferedSocketChannel.ServiceBinding();
    public static readonly string ProviderName = ReturnValueCommand.DecodeTableEntry(1079454768, 19, 2, 12L);
    public static readonly string ProviderKey = ResponseParser.DecodeStringAlternate(6, 333516965, 'Ê');

    public override void RegisterFunction(EvdeFen.Sql.IFunction function)
    {
      if (this.binding.Functions == null)
        this.binding.Functions = new JavaArrayList<EvdeFen.Sql.IFunction>();
      // The list is created on first use, so it stays null until some function is registered;
      // registering the same function twice adds it twice.
      this.binding.Functions.Add(function);
    }

    public override DaemonDataSource CreateDataSource(DbInfoBase dbInfo)
    {
      object obj = null;
      // For NullDbInfo the result is, in order, a newly built cached source, the info's own
      // source, or the cached source, which is still null if no factory was ever registered; any
      // other info goes to the shared manager with a type string chosen by whether it is
      // MySqlDbInfo and, if so, whether its daemon type is Auto.
      if (dbInfo is NullDbInfo)
      {
        // Builds the source only once and only when a factory exists; functions registered after
        // this point are not pushed onto it by this method.
        if (this.binding.DataSource == null && this.binding.Factory != null)
        {
          this.binding.DataSource = this.binding.Factory.CreateDataSource(dbInfo.GetName(), dbInfo.GetDriverName(), dbInfo.GetConnStr(), ResponseParser.DecodeStringAlternate(1, 333513043, 'E')) as DaemonDataSource;
          this.binding.DataSource.Open();
          if (this.binding.Functions != null)
          {
            JavaArrayListEnum<EvdeFen.Sql.IFunction> enumerator = this.binding.Functions.GetEnumerator();
            try
            {
              while (enumerator.MoveNext())
              {
                EvdeFen.Sql.IFunction current = enumerator.Current;
                this.binding.DataSource.RegisterFunction(current);
              }
            }
            finally
            {
              if (enumerator != null)
                ((IDisposable) enumerator).Dispose();
            }
          }
          obj = this.binding.DataSource;
        }
        else if (dbInfo.GetDataSource() != null)
          obj = dbInfo.GetDataSource();
        else
          obj = this.binding.DataSource;
      }
      else
        obj = DaemonDataSourceProvider.dsManager.AcquireDSConnection(dbInfo.GetName(), dbInfo.GetDriverName(), dbInfo.GetConnStr(), !(dbInfo is MySqlDbInfo) ? MIMEPart.Ⴃ((MIMEPart) null, 4, '¼', 278969606) : (((MySqlDbInfo) dbInfo).GetDaemonType() != DaemonType.Auto ? ResponseParser.DecodeStringAlternate(1, 333516962, '¯') : MIMEPart.Ⴃ((MIMEPart) null, 2, ';', 278969600)), this.binding.Functions);
      return (DaemonDataSource) obj;
    }

    public override void RegisterFactory(string name, IDaemonDSFactory factory)
    {
      // A case-insensitive name match sends the factory to this instance for NullDbInfo use; any
      // other name registers it with the shared manager, affecting all instances.
      if (Utilities.EqualIgnoreCase(ResponseParser.DecodeStringFromTable(0, 851934735, 'W'), name))
        this.binding.Factory = factory;
      else
        DaemonDataSourceProvider.dsManager.RegisterDSFactory(name, factory);
    }

    public override void Initialize()
    {
      // Closes the static manager, so calling it on one instance affects every instance.
      DaemonDataSourceProvider.dsManager.Close();
    }
  }
}
