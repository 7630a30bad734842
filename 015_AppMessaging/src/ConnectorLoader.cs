using App.Messaging;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace App.Messaging
{

	/// <summary>
	/// Resolves connectors by assembly name and extension types by name and kind. Every assembly it
	/// touches is scanned once into the shared TypeRegistry.
	/// </summary>
	internal sealed class ConnectorLoader : IDataSource
	{ //TypeFinder

		private TypeRegistry registry;

		private ErrorLogger logger;


		public ConnectorLoader(string searchPath, ErrorLogger logger) {
			this.logger = logger;
			this.registry = new TypeRegistry(logger);
			Initialize(searchPath);
		}

		///<summary>
		///Returns the connector registered for the given assembly name, loading
		///the assembly and discovering its types when it is not yet known.
		///</summary>
		public IDataSource GetTable(string name)
		{
			try
			{
				// Assemblies that are already registered come from the cache. Only unknown names
				// cause Assembly.Load and a scan.
				IDataSource connector = this.registry.GetAssembly(name);
				if (connector == null)
				{
					var assembly = Assembly.Load(new AssemblyName(name));
					connector = this.DiscoverTypes(assembly);
				}

				return connector;
			}
			catch (Exception s)
			{
				// Any failure to load or to scan ends here. It is logged when possible, and the
				// caller gets null rather than an exception.
				if (this.logger != null && name != null)
				{
					this.logger.LogException("Assembly " + name + " could not be located.", s);
				}
				return null;
			}
		}

		// Finds the registered type for the given name and kind; otherwise loads
		// the type by its name and discovers the types of its assembly.
		public ResolvedTarget FindColumn(string name, int kind)
		{

			var k = this.registry.FindRegisteredType(name, kind);
			if (k == null)
			{
				// The lookup is case-insensitive and does not throw; a name it cannot resolve
				// yields null.
				var l = Type.GetType(name, false, true);
				if (l != null)
				{
					k = new ResolvedTarget();
					k.TargetType = l;
					// The whole assembly of the found type is scanned, so its other extensions
					// become findable through the registry on later calls. The returned target
					// itself is built here.
					this.DiscoverTypes(k.TargetType.Assembly);
				}
			}
			return k;
		}

		public void RegisterScanners()
		{
			this.RegisterFirstScanner(new ConnectorLoader.DiscoverHandler(this.DiscoverTypes));
			this.RegisterSecondScanner(new ConnectorLoader.DiscoverHandler(this.DiscoverTypes));
			this.RegisterThirdScanner(new ConnectorLoader.DiscoverHandler(this.DiscoverTypes));
		}

		public void Initialize(string searchPath)
		{
			// When the search path is null or empty, no scanners are registered.
			if (searchPath == null || searchPath.Length == 0)
			{
				return;
			}
			this.RegisterScanners();
		}

		private void RegisterSecondScanner(ConnectorLoader.DiscoverHandler handler)
		{
		}

		private void RegisterThirdScanner(ConnectorLoader.DiscoverHandler handler)
		{
		}

		private void RegisterFirstScanner(ConnectorLoader.DiscoverHandler handler)
		{
		}

		private IDataSource DiscoverTypes(Assembly assembly)
		{
			try
			{
				return this.registry.RegisterAssembly(assembly);
			}
			catch (Exception k)
			{
				// The failure is logged and then raised again, so GetTable's handler turns it into
				// a null result.
				if (this.logger != null && assembly != null)
				{
					this.logger.LogException("Types from the assembly " + assembly.FullName + " could not be discovered.", k);
				}
				throw k;
			}
		}


		public IEnumerable<AssemblyConnector> ReportAssemblies()
		{
			foreach (AssemblyConnector current in this.registry.GetAssemblies())
			{
				// Every assembly is enumerated once for logging. The return value is a second,
				// separate snapshot taken from the registry.
				this.logger.LogMessage("verbose", "Reporting assembly " + current.Assembly.FullName);
			}
			return this.registry.GetAssemblies();
		}

		public AssemblyConnector FindAssemblyEntry(string name)
		{
			return (AssemblyConnector)this.GetTable(name);
		}

		private delegate IDataSource DiscoverHandler(Assembly assembly);
	}

}
