using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using MelmeTro.core;

namespace OdbcCoreInternal
{
	/// <summary>
	/// Single views are bit flags, for example User = 1|2 = 3 and All = 3|12 = 15, so combined
	/// values can be tested with bitwise AND.
	/// </summary>
	public enum ODBCDSNTypes
	{
		None = 0,
		User32 = 1,
		User64 = 2,
		LocalMachine32 = 1 << 2,
		LocalMachine64 = 1 << 3,
		User = User32|User64,
		LocalMachine = LocalMachine32|LocalMachine64,
		All = User|LocalMachine,
	}

	public class ODBCRegistry
	{
		private class NativeMethods
		{
			public const short ODBC_BOTH_DSN = 0;
			public const short ODBC_USER_DSN = 1;
			public const short ODBC_SYSTEM_DSN = 2;

			[DllImport("ODBCCP32.DLL", EntryPoint = "SQLGetConfigMode")]
			public static extern bool SQLGetConfigMode(ref short pwConfigMode);
		}

		private static readonly string KEY_ODBC_INI = @"SOFTWARE\ODBC\ODBC.INI";
		private static readonly string KEY_ODBC_INI_WOW6432 = @"SOFTWARE\Wow6432Node\ODBC\ODBC.INI";
		private static readonly string KEY_ODBCINST_INI = @"SOFTWARE\ODBC\ODBCINST.INI";
		private static readonly string KEY_ODBCINST_INI_WOW6432 = @"SOFTWARE\Wow6432Node\ODBC\ODBCINST.INI";
		/// <summary>
		/// The maximum DSN length enforced by IsValidDSNLength; a 33-character name is rejected.
		/// </summary>
		private static readonly int DSN_MAX_LEN = 32;

		/// <summary>
		/// The result is cached after the first registry probe and never refreshed for the life of
		/// the process.
		/// </summary>
		private static bool? is64BitOperatingSystem;

		private ODBCDSNTypes _registryType;

		public ODBCRegistry( ODBCDSNTypes registryType )
		{
			_registryType = registryType;
		}

		/// <summary>
		/// Gets the default ODBC DSN Registry type.
		/// </summary>
		/// <returns>Default ODBC DSN Registry type.</returns>
		public static ODBCDSNTypes GetPreferredDSNType()
		{
			short mode = 0;
			// The return value is ignored. If the call fails, mode stays 0 and is treated the same
			// as ODBC_BOTH_DSN.
			ODBCRegistry.NativeMethods.SQLGetConfigMode(ref mode);

			ODBCDSNTypes type = ODBCDSNTypes.None;
			// An 8-byte pointer means a 64-bit process, which picks the 64-bit views.
			if( IntPtr.Size == 8 )
			{
				if( mode == NativeMethods.ODBC_USER_DSN )
				{
					type = ODBCDSNTypes.User64;
				}
				else if( mode == NativeMethods.ODBC_SYSTEM_DSN )
				{
					type = ODBCDSNTypes.LocalMachine64;
				}
				else if( mode == NativeMethods.ODBC_BOTH_DSN )
				{
					type = ODBCDSNTypes.User64|ODBCDSNTypes.LocalMachine64;
				}
			}
			else
			{
				if( mode == NativeMethods.ODBC_USER_DSN )
				{
					type = ODBCDSNTypes.User32;
				}
				else if( mode == NativeMethods.ODBC_SYSTEM_DSN )
				{
					type = ODBCDSNTypes.LocalMachine32;
				}
				else if( mode == NativeMethods.ODBC_BOTH_DSN )
				{
					type = ODBCDSNTypes.User32|ODBCDSNTypes.LocalMachine32;
				}
			}
			// A mode outside 0 to 2 returns None.
			return type;
		}

		/// <summary>
		/// Determines if the given DSN value is an acceptable length.
		/// </summary>
		/// <param name="dsn">The DSN value to check.</param>
		/// <returns>Returns whether or not the DSN is able to be created.</returns>
		public static bool IsValidDSNLength( string dsn )
        {
			// Null counts as invalid. Exactly 32 characters is still accepted.
			return dsn != null && !(dsn.Length > DSN_MAX_LEN);
        }

        /// <summary>
        /// Create a system or user DSN.
        /// </summary>
        /// <param name="type">Create a user DSN or a system DSN.</param>
        /// <param name="dsn">Data source name.</param>
        /// <param name="driver">ODBC driver name.</param>
        public static void CreateDSN( ODBCDSNTypes type, string dsn, string driver )
        {
            if ( !IsValidDSNLength( dsn ) )
            {
                throw MelmeTro.core.CoreProviderExceptions.Exception( "Registry", MelmeTro.core.CoreProviderExceptions.DSN_TOO_LONG, dsn, DSN_MAX_LEN );
            }

			// Each view bit creates the DSN in that view, so a combined type writes the same DSN
			// into several views.
			if( ( ( int )type & ( int )ODBCDSNTypes.User32 ) > 0 )
			{
                new ODBCRegistry( ODBCDSNTypes.User32 ).CreateDSN( dsn, driver );
			}
			if( ( ( int )type & ( int )ODBCDSNTypes.User64 ) > 0 )
			{
                new ODBCRegistry( ODBCDSNTypes.User64 ).CreateDSN( dsn, driver );
			}
			if( ( ( int )type & ( int )ODBCDSNTypes.LocalMachine32 ) > 0 )
			{
                new ODBCRegistry( ODBCDSNTypes.LocalMachine32 ).CreateDSN( dsn, driver );
			}
			if( ( ( int )type & ( int )ODBCDSNTypes.LocalMachine64 ) > 0 )
			{
                new ODBCRegistry( ODBCDSNTypes.LocalMachine64 ).CreateDSN( dsn, driver );
			}
		}

		/// <summary>
		/// Removes the DSN from ODBC Data Sources.
		/// </summary>
		/// <param name="type">Registry type where the specified DSN should be removed.</param>
		/// <param name="dsn">Data source name.</param>
		public static void UnregisterDSN( ODBCDSNTypes type, string dsn )
		{
			// Both user bits go to the User32 instance. This is enough because User32 and User64
			// open the same CurrentUser key.
			if( ( ( int )type & ( int )ODBCDSNTypes.User ) > 0 )
			{
				new ODBCRegistry( ODBCDSNTypes.User32 ).UnregisterDSN( dsn );
			}
			if( ( ( int )type & ( int )ODBCDSNTypes.LocalMachine32 ) > 0 )
			{
				new ODBCRegistry( ODBCDSNTypes.LocalMachine32 ).UnregisterDSN( dsn );
			}
			if( ( ( int )type & ( int )ODBCDSNTypes.LocalMachine64 ) > 0 )
			{
				new ODBCRegistry( ODBCDSNTypes.LocalMachine64 ).UnregisterDSN( dsn );
			}
		}

		/// <summary>
		/// Deletes the entire DSN.
		/// </summary>
		/// <param name="type">Registry type where the specified DSN should be deleted.</param>
		/// <param name="dsn">Data source name.</param>
		public static void DeleteDSN( ODBCDSNTypes type, string dsn )
		{
			if( ( ( int )type & ( int )ODBCDSNTypes.User ) > 0 )
			{
				new ODBCRegistry( ODBCDSNTypes.User32 ).DeleteDSN( dsn );
			}
			if( ( ( int )type & ( int )ODBCDSNTypes.LocalMachine32 ) > 0 )
			{
				new ODBCRegistry( ODBCDSNTypes.LocalMachine32 ).DeleteDSN( dsn );
			}
			if( ( ( int )type & ( int )ODBCDSNTypes.LocalMachine64 ) > 0 )
			{
				new ODBCRegistry( ODBCDSNTypes.LocalMachine64 ).DeleteDSN( dsn );
			}
		}

		/// <summary>
		/// Clears all settings from the specified DSN.
		/// </summary>
		/// <param name="type">Registry type where the specified DSN should be cleared.</param>
		/// <param name="dsn">Data source name.</param>
		public static void ClearDSNSettings( ODBCDSNTypes type, string dsn )
		{
			if( ( ( int )type & ( int )ODBCDSNTypes.User ) > 0 )
			{
				new ODBCRegistry( ODBCDSNTypes.User32 ).ClearDSNSettings( dsn );
			}
			if( ( ( int )type & ( int )ODBCDSNTypes.LocalMachine32 ) > 0 )
			{
				new ODBCRegistry( ODBCDSNTypes.LocalMachine32 ).ClearDSNSettings( dsn );
			}
			if( ( ( int )type & ( int )ODBCDSNTypes.LocalMachine64 ) > 0 )
			{
				new ODBCRegistry( ODBCDSNTypes.LocalMachine64 ).ClearDSNSettings( dsn );
			}
		}

		/// <summary>
		/// Adds the given setting (with specified value) to the DSN registry entry.  If the
		/// value is null then if the setting currently exists, it will be deleted from the
		/// registry.
		/// </summary>
		/// <param name="type">Registry type where the specified setting (with its value) should be set.</param>
		/// <param name="dsn">Data source name.</param>
		/// <param name="name">Setting name.</param>
		/// <param name="value">Setting value.</param>
		public static void PutDSNSetting( ODBCDSNTypes type, string dsn, string name, string value )
		{

            if ( ( ( int )type & ( int )ODBCDSNTypes.User ) > 0 )
			{
				new ODBCRegistry( ODBCDSNTypes.User32 ).PutDSNSetting( dsn, name, value );
			}
			if( ( ( int )type & ( int )ODBCDSNTypes.LocalMachine32 ) > 0 )
			{
				new ODBCRegistry( ODBCDSNTypes.LocalMachine32 ).PutDSNSetting( dsn, name, value );
			}
			if( ( ( int )type & ( int )ODBCDSNTypes.LocalMachine64 ) > 0 )
			{
				new ODBCRegistry( ODBCDSNTypes.LocalMachine64 ).PutDSNSetting( dsn, name, value );
			}
		}

		public string[] UpgradeDSN( string driverOld, string driverNew )
		{
			// ListDSNs gives an empty array, not null, when the key can't be read.
			string[] dsns = ListDSNs( driverOld );

			string driverPath = GetDriverSetting( driverNew, "Driver" );

			// The driver path comes from this instance's view of ODBCINST.INI. If the new driver
			// is not registered there, no DSN is changed.
			if( dsns != null && dsns.Length > 0 && driverPath != null )
			{
				using( RegistryKey dsnKey = OpenSubKey_ODBCDataSources( _registryType, true ) )
				{
					foreach( string dsn in dsns )
					{
						// The new driver name is stored in the data-source list, and the DLL path
						// is stored in the DSN's own key.
						dsnKey.SetValue( dsn, driverNew );
						PutDSNSetting( dsn, "Driver", driverPath );
					}
				}
			}

			return dsns;
		}

		/// <summary>
		/// Returns a list of all the DSN's that are properly installed on the PC.
		/// </summary>
		/// <param name="driver">Name of the driver the DSN is using.</param>
		/// <returns>All the DSN's that are properly installed on the PC.</returns>
		public string[] ListDSNs( string driver )
		{
			List<string>list =new List<string>();

			try
			{
				using( RegistryKey dsnKey = OpenSubKey_ODBCDataSources( _registryType, false ) )
				{
					string[] names = dsnKey.GetValueNames();
					foreach( string name in names )
					{
						string driverName = dsnKey.GetValue( name ) as string;
						if( driverName != null && driverName.Equals( driver, StringComparison.InvariantCultureIgnoreCase ) )
						{
							list.Add( name );
						}
					}
				}
			}
			catch { }

			return list.ToArray();
		}

		/// <summary>
		/// Create a DSN and add it to the data sources list.
		/// </summary>
		/// <param name="dsn">Data source name.</param>
		/// <param name="driver">ODBC driver to use.</param>
		public void CreateDSN( string dsn, string driver )
		{
			using( RegistryKey dsnKey = OpenSubKey_ODBCDataSources( _registryType, true ) )
			{
				dsnKey.SetValue( dsn, driver );
			}

			using( RegistryKey odbcIniKey = OpenSubKey_ODBCINI( _registryType, true ) )
			{
				string[] names = odbcIniKey.GetSubKeyNames();
				// An existing DSN subkey keeps its old Driver value; only a new subkey gets one.
				if( Array.IndexOf( names, dsn ) == -1 )
				{
					string driverDLL = GetDriverSetting( driver, "Driver" );
					// If the driver is not registered, the DSN is listed but no subkey is created
					// for it.
					if( driverDLL != null )
					{
						using( RegistryKey dsnKey = odbcIniKey.CreateSubKey( dsn, RegistryKeyPermissionCheck.ReadWriteSubTree ) )
						{
							dsnKey.SetValue( "Driver", driverDLL );
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes the DSN from ODBC Data Sources.
		/// </summary>
		/// <param name="dsn">Data source name.</param>
		public void UnregisterDSN( string dsn )
		{
			using( RegistryKey dsnKey = OpenSubKey_ODBCDataSources( _registryType, true ) )
			{
				dsnKey.DeleteValue( dsn, false );
			}
		}

		/// <summary>
		/// Deletes the entire DSN.
		/// </summary>
		/// <param name="dsn">Data source name.</param>
		public void DeleteDSN( string dsn )
		{
			// The DSN is first removed from the list and then its settings subkey is deleted. Both
			// calls pass false, so neither throws when its entry is missing.
			this.UnregisterDSN( dsn );

			using( RegistryKey odbcIniKey = OpenSubKey_ODBCINI( _registryType, true ) )
			{
				odbcIniKey.DeleteSubKey( dsn, false );
			}
		}

		/// <summary>
		/// Returns a list of all the settings names that the given DSN specifies.
		/// </summary>
		/// <param name="dsn">Data source name.</param>
		public string[] ListDSNSettingNames( string dsn )
		{
			// OpenSubKey_DSN creates the key if it is missing, so reading the settings of an
			// unknown DSN leaves an empty key behind.
			using( RegistryKey dsnKey = OpenSubKey_DSN( _registryType, dsn, false ) )
			{
				return dsnKey.GetValueNames();
			}
		}
		
		/// <summary>
		/// Returns a list of all the settings for the specified driver.
		/// </summary>
		/// <param name="driver">Driver to list setting names for.</param>
		/// <returns>List of all the setting names the given driver specifies.</returns>
		public string[] ListDriverSettingNames( string driver )
		{
			using( RegistryKey driverKey = OpenSubKey_Driver( _registryType, driver, false ) )
			{
				return driverKey.GetValueNames();
			}
		}

		/// <summary>
		/// Retrieves the value for the given DSN's setting.
		/// </summary>
		/// <param name="dsn">Data source name.</param>
		/// <param name="name">Setting name.</param>
		/// <returns>Value specified by the given DSN for the specified setting.</returns>
		public string GetDSNSetting( string dsn, string name )
		{
			using( RegistryKey dsnKey = OpenSubKey_DSN( _registryType, dsn, false ) )
			{
				return dsnKey.GetValue( name, null ) as string;
			}
		}

		/// <summary>
		/// Retrieves the value for the given Driver's setting.
		/// </summary>
		/// <param name="driver">Driver name.</param>
		/// <param name="name">Setting name.</param>
		/// <returns>Value specified by the given driver for the specified setting.</returns>
		public string GetDriverSetting( string driver, string name )
		{
			try
			{
				using( RegistryKey driverKey = OpenSubKey_Driver( _registryType, driver, false ) )
				{
					return driverKey.GetValue( name, null ) as string;
				}
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Clears all connection settings for the given DSN.
		/// </summary>
		/// <param name="dsn">Name of the DSN to clear settings.</param>
		public void ClearDSNSettings( string dsn )
		{
			string[] names = ListDSNSettingNames( dsn );
			using( RegistryKey dsnKey = OpenSubKey_DSN( _registryType, dsn, true ) )
			{
				foreach( string name in names )
				{
					// skip 'Driver'
					if( name.Equals( "DRIVER", StringComparison.InvariantCultureIgnoreCase ) )
					{
						continue;
					}

					dsnKey.DeleteValue( name, false );
				}
			}
		}

		/// <summary>
		/// Deletes the specified setting for the given DSN from the registry.
		/// </summary>
		/// <param name="dsn">Data source name.</param>
		/// <param name="name">Name of the setting to delete.</param>
		public void DeleteDSNSetting( string dsn, string name )
		{
			using( RegistryKey dsnKey = OpenSubKey_DSN( _registryType, dsn, true ) )
			{
				dsnKey.DeleteValue( name, false );
			}
		}

		/// <summary>
		/// Adds the given setting (with specified value) to the DSN registry entry.  If the
		/// value is null then if the setting currently exists, it will be deleted from the
		/// registry.
		/// </summary>
		/// <param name="dsn">Data source name.</param>
		/// <param name="name">Setting name.</param>
		/// <param name="value">Setting value.</param>
		public void PutDSNSetting( string dsn, string name, string value )
		{
			using( RegistryKey dsnKey = OpenSubKey_DSN( _registryType, dsn, true ) )
			{
				// A null value deletes the setting instead of writing an empty string.
				if( value == null )
				{
					dsnKey.DeleteValue( name, false );
				}
				else
				{
					dsnKey.SetValue( name, value, RegistryValueKind.String );
				}
			}
		}

		private static RegistryKey OpenSubKey( RegistryKey registryKey, string registryPath, bool writable, bool createIfNotExist )
		{
			RegistryKey subKey = registryKey.OpenSubKey( registryPath, writable );
			if( subKey == null && createIfNotExist )
			{
				// The created key is discarded because it may not have been opened with the
				// requested access, and it is reopened with writable instead.
				registryKey.CreateSubKey( registryPath );
				subKey = registryKey.OpenSubKey( registryPath, writable );
			}

			return subKey;
		}

		private static RegistryKey OpenSubKey_ODBCDataSources( ODBCDSNTypes type, bool writable )
		{
			RegistryKey key = null;

			// Only the four single flags are handled; a combined value such as User or All leaves
			// key null and throws.
			switch( type )
			{
				case ODBCDSNTypes.User32:
				case ODBCDSNTypes.User64:
					key = OpenSubKey( Registry.CurrentUser, KEY_ODBC_INI + @"\ODBC Data Sources", writable, true );
					break;
				case ODBCDSNTypes.LocalMachine32:
					// On a 64-bit OS the 32-bit machine data sources are under Wow6432Node. This
					// path is used explicitly because it does not depend on the bitness of the
					// current process.
					if( Is64BitOS() )
					{
						// always open 32-bit key
						key = OpenSubKey( Registry.LocalMachine, KEY_ODBC_INI_WOW6432 + @"\ODBC Data Sources", writable, true );
					}
					else
					{
						key = OpenSubKey( Registry.LocalMachine, KEY_ODBC_INI + @"\ODBC Data Sources", writable, true );
					}
					break;
				case ODBCDSNTypes.LocalMachine64:
					// LocalMachine64 always uses the plain path. In a 32-bit process on 64-bit
					// Windows the registry redirects that path to the 32-bit view.
					key = OpenSubKey( Registry.LocalMachine, KEY_ODBC_INI + @"\ODBC Data Sources", writable, true );
					break;
				case ODBCDSNTypes.User:
					break;
			}

			if( key == null )
			{
				throw MelmeTro.core.CoreProviderExceptions.Exception( "Registry", MelmeTro.core.CoreProviderExceptions.ERROR_READ_REGISTRY, @"ODBC.INI\ODBC Data Sources" );
			}
			return key;
		}

		private static RegistryKey OpenSubKey_ODBCINI( ODBCDSNTypes type, bool writable )
		{
			RegistryKey key = null;

			switch( type )
			{
				case ODBCDSNTypes.User32:
				case ODBCDSNTypes.User64:
					key = OpenSubKey( Registry.CurrentUser, KEY_ODBC_INI, writable, true );
					break;
				case ODBCDSNTypes.LocalMachine32:
					if( Is64BitOS() )
					{
						// always open 32-bit key
						key = OpenSubKey( Registry.LocalMachine, KEY_ODBC_INI_WOW6432, writable, true );
					}
					else
					{
						key = OpenSubKey( Registry.LocalMachine, KEY_ODBC_INI, writable, true );
					}
					break;
				case ODBCDSNTypes.LocalMachine64:
					key = OpenSubKey( Registry.LocalMachine, KEY_ODBC_INI, writable, true );
					break;
				case ODBCDSNTypes.User:
					break;
			}

			if( key == null )
			{
				throw MelmeTro.core.CoreProviderExceptions.Exception( "Registry", MelmeTro.core.CoreProviderExceptions.ERROR_READ_REGISTRY, "ODBC.INI" );
			}
			return key;
		}

		private static RegistryKey OpenSubKey_DSN( ODBCDSNTypes type, string dsn, bool writable )
		{
			RegistryKey key = null;

			switch( type )
			{
				case ODBCDSNTypes.User32:
				case ODBCDSNTypes.User64:
					key = OpenSubKey( Registry.CurrentUser, KEY_ODBC_INI + @"\" + dsn, writable, true );
					break;
				case ODBCDSNTypes.LocalMachine32:
					if( Is64BitOS() )
					{
						// always open 32-bit key
						key = OpenSubKey( Registry.LocalMachine, KEY_ODBC_INI_WOW6432 + @"\" + dsn, writable, true );
					}
					else
					{
						key = OpenSubKey( Registry.LocalMachine, KEY_ODBC_INI + @"\" + dsn, writable, true );
					}
					break;
				case ODBCDSNTypes.LocalMachine64:
					key = OpenSubKey( Registry.LocalMachine, KEY_ODBC_INI + @"\" + dsn, writable, true );
					break;
				case ODBCDSNTypes.User:
					break;
			}

			if( key == null )
			{
				throw MelmeTro.core.CoreProviderExceptions.Exception( "Registry", MelmeTro.core.CoreProviderExceptions.ERROR_READ_REGISTRY, dsn + "(" + type + ")" );
			}
			return key;
		}

		private static RegistryKey OpenSubKey_Driver( ODBCDSNTypes type, string driver, bool writable )
		{
			RegistryKey key = null;

			switch( type )
			{
				case ODBCDSNTypes.User32:
				// Drivers are only registered per machine, so the user views read ODBCINST.INI
				// from LocalMachine with the matching bitness.
				case ODBCDSNTypes.LocalMachine32:
					if( Is64BitOS() )
					{
						// always open 32-bit key
						key = OpenSubKey( Registry.LocalMachine, KEY_ODBCINST_INI_WOW6432 + @"\" + driver, writable, true );
					}
					else
					{
						key = OpenSubKey( Registry.LocalMachine, KEY_ODBCINST_INI + @"\" + driver, writable, true );
					}
					break;
				case ODBCDSNTypes.User64:
				case ODBCDSNTypes.LocalMachine64:
					key = OpenSubKey( Registry.LocalMachine, KEY_ODBCINST_INI + @"\" + driver, writable, true );
					break;
				case ODBCDSNTypes.User:
					break;
			}

			if( key == null )
			{
				throw MelmeTro.core.CoreProviderExceptions.Exception( "Registry", MelmeTro.core.CoreProviderExceptions.ERROR_READ_REGISTRY, driver + "(" + type + ")" );
			}
			return key;
		}

		public static bool Is64BitOS()
		{
			if (!is64BitOperatingSystem.HasValue)
			{
				// A 64-bit OS is inferred from an existing Wow6432Node ODBCINST.INI key. A 64-bit
				// system with no 32-bit ODBC drivers installed would be seen as 32-bit.
				is64BitOperatingSystem = Registry.LocalMachine.OpenSubKey(KEY_ODBCINST_INI_WOW6432) != null ? true : false;
			}

			return is64BitOperatingSystem.Value;
		}
    }
}
