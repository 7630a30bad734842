using System;
using System.Collections.Generic;
using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	/// <summary>
	/// The data sources the gateway's databases share, made by the factory registered for their
	/// driver (DaemonManager registers one for each database's driver). A database's source is made
	/// and opened on its first acquire and handed the functions registered so far; later acquires of
	/// the same database get it back, until Close closes them all. A driver with no factory gives no
	/// source.
	/// </summary>
	internal sealed class DaemonDSManager
	{
		private readonly Dictionary<string, IDaemonDSFactory> factories = new Dictionary<string, IDaemonDSFactory>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, DaemonDataSource> sources = new Dictionary<string, DaemonDataSource>();

		public void RegisterDSFactory(string driver, IDaemonDSFactory factory)
		{
			lock (this)
			{
				factories[driver] = factory;
			}
		}

		public DaemonDataSource AcquireDSConnection(string name, string driver, string connectionString, string mode, JavaArrayList<IFunction> functions)
		{
			string key = string.Join("\n", name, driver, connectionString, mode);
			lock (this)
			{
				DaemonDataSource source;
				if (sources.TryGetValue(key, out source))
				{
					return source;
				}
				IDaemonDSFactory factory;
				if (driver == null || !factories.TryGetValue(driver, out factory))
				{
					return null;
				}
				source = factory.CreateDataSource(name, driver, connectionString, mode);
				source.Open();
				if (functions != null)
				{
					foreach (IFunction function in functions)
					{
						source.RegisterFunction(function);
					}
				}
				sources[key] = source;
				return source;
			}
		}

		public void Close()
		{
			lock (this)
			{
				foreach (DaemonDataSource source in sources.Values)
				{
					source.Close();
				}
				sources.Clear();
			}
		}
	}
}
