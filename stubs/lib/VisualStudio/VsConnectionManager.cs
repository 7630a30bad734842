// Stand-in for Microsoft.VSDesigner.Data.VS.VsConnectionManager (Visual Studio's data designer,
// Microsoft.VSDesigner.dll), which can't be had here: the list of Server Explorer's connections, each with its
// name, provider invariant name and connection string. The designer code reaches it by reflection under the
// assembly name "Microsoft.VSDesigner, Version=10.0.0.0"; a host resolves that name to the assembly holding
// this stand-in (AppDomain.AssemblyResolve). The host gives its connections as a ConnectionStringSettingsCollection
// service (name, providerName, connectionString); without one the list is empty.

using System;
using System.Configuration;

namespace Microsoft.VSDesigner.Data.VS
{
	public class VsConnectionManager
	{
		private ConnectionStringSettingsCollection connections;

		public VsConnectionManager(IServiceProvider serviceProvider)
		{
			if (serviceProvider != null)
			{
				connections = serviceProvider.GetService(typeof(ConnectionStringSettingsCollection)) as ConnectionStringSettingsCollection;
			}
			if (connections == null)
			{
				connections = new ConnectionStringSettingsCollection();
			}
		}

		public int GetConnectionCount()
		{
			return connections.Count;
		}

		public string GetConnectionName(int index)
		{
			return connections[index].Name;
		}

		public string GetProvider(int index)
		{
			return connections[index].ProviderName;
		}

		public string GetConnectionString(int index)
		{
			return connections[index].ConnectionString;
		}
	}
}
