using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.CData.DrabeDex;
using App.Messaging;

namespace System.Data.CData.DrabeDex {
  /// <summary>
  /// GMOMakeShop implementation of a DbProviderFactory.
  /// </summary>
  public class GMOMakeShopProviderFactory : ProviderFactoryBase, IServiceProvider {
    /// <summary>
    /// Null when the type cannot be loaded, since GetType is called with throwOnError false.
    /// </summary>
    static private Type dbProviderServicesType;

		/// <summary>
    /// Gets a static instance of the provider factory.
		/// </summary>
		public static GMOMakeShopProviderFactory Instance;

    /// <summary>
    /// Instance is created before the type lookup so it exists even if that lookup finds nothing.
    /// </summary>
    static GMOMakeShopProviderFactory() {
			Instance = new GMOMakeShopProviderFactory();
      dbProviderServicesType = System.Type.GetType("System.Data.Common.DbProviderServices, System.Data.Entity, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", false);
    }

    /// <summary>
    /// Returns a strongly typed GMOMakeShopConnection instance.
    /// </summary>
    override public DbConnection CreateConnection() {
      return new GMOMakeShopConnection();
    }

    /// <summary>
    /// Returns a strongly typed GMOMakeShopCommand instance.
    /// </summary>
    override public DbCommand CreateCommand() {
      return new GMOMakeShopCommand();
    }

		/// <summary>
		/// Returns a strongly typed GMOMakeShopConnectionStringBuilder instance.
		/// </summary>
		override public DbConnectionStringBuilder CreateConnectionStringBuilder() {
			return new GMOMakeShopConnectionStringBuilder();
		}
    
    /// <summary>
    /// Returns a strongly typed GMOMakeShopParameter instance.
    /// </summary>
    override public DbParameter CreateParameter() {
      return new GMOMakeShopParameter();
    }

    /// <summary>
    /// Returns a strongly typed GMOMakeShopDataAdapter instance.
    /// </summary>
    override public DbDataAdapter CreateDataAdapter() {
      return new GMOMakeShopDataAdapter();
    }
		
    /// <summary>
    /// Returns a strongly typed GMOMakeShopCommandBuilder instance.
    /// </summary>
		override public DbCommandBuilder CreateCommandBuilder() {
			return new GMOMakeShopCommandBuilder();
		}
    
		/// <summary>
		/// Throws an exception when called as the provider does not support the DbDataSourceEnumerator class.
		/// </summary>
    override public DbDataSourceEnumerator CreateDataSourceEnumerator() {
      // Data source enumeration is not offered by this provider.
      throw new NotSupportedException();
    }

		/// <summary>
		/// Retrieves information about the design-time components in the provider's package implementation.
		/// </summary>
		/// <remarks>Typically this method is used to retrieve version and other package information, typically for diagnostic purposes.</remarks>
		public static Dictionary<String,String> GetInformation(string platform) {
			// Every value comes from provider metadata at call time; the platform argument is not
			// used.
			return new Dictionary<String, String>() {
				{ "Product", ProviderConfig.GetMetaDataValue("Product") },
				{ "Version", ProviderConfig.GetMetaDataValue("Version") },
				{ "Datasource", ProviderConfig.GetMetaDataValue("Datasource") },
				{ "NodeId", ProviderConfig.GetMetaDataValue("NodeId") },
				{ "HelpURL", ProviderConfig.GetMetaDataValue("HelpURL") },
				{ "License", ProviderConfig.GetMetaDataValue("License") },
				{ "Location", ProviderConfig.GetMetaDataValue("Location") },
				{ "Environment", ProviderConfig.GetMetaDataValue("Environment") },
                { "DataSyncVersion", ProviderConfig.GetMetaDataValue("DataSyncVersion") },
                { "DataSyncCategory", ProviderConfig.GetMetaDataValue("DataSyncCategory") },
                { "AppCfg", ProviderConfig.GetMetaDataValue("AppCfg") }
			};
		}

		/// <summary>
		/// Returns a provider-specific design-time instance of the service or null if the service is not supported.
		/// </summary>
    object IServiceProvider.GetService(Type serviceType) {
      // No design-time services are provided, whatever type is asked for.
      return null;
    }
  }
}
