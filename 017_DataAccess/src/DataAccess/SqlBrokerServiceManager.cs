/*
 * Turns an INI settings file into broker service, user and advanced settings, then reinstalls the
 * matching pair of Windows services: a plain one and an SSL one. SyncService checks the file
 * exists, reads everything through IniSettingsBuilder, and hands the result to the shared
 * SQLBrokerConfig.SettingsBuilder. It then stops, deletes and reinstalls both services.
 * SyncServices finds services already installed under the two name templates through a
 * System.Management (WMI) query and runs SyncService for each one, using the config file path
 * worked out from that service's executable location. All name templates, section names and
 * property names are resolved once, in the static constructors.
 */
using System;
namespace DataAccess
{
    internal static class SqlBrokerServiceManager
    {
        /// <summary>
        /// These name templates and WMI property names are set once by the static constructor. The
        /// two prefixes are templates: formatted with an instance name, they give the plain and SSL
        /// service names.
        /// </summary>
        private static readonly string SslServicePrefix;
        private static readonly string ServicePrefix;
        private static readonly string ServiceQueryFormat;
        private static readonly string ServiceNameProperty;
        private static readonly string StartTypeProperty;
        private static readonly string PathProperty;
        private static readonly string DefaultConfigFileName;
        /// <summary>
        /// Here flag is the path of the INI file and config is the instance name that is formatted
        /// into both service names. SyncServices passes them in that order.
        /// </summary>
        public static void SyncService(string flag, string config)
        {
            // Both names are derived from the same instance name, so one call always covers the
            // plain and the SSL service together.
            string serviceName = ValueConverter.Format<object, string>(ServicePrefix, config, 550, 'ɫ');
            string sslServiceName = ValueConverter.Format<object, string>(SslServicePrefix, config, 724, 'ʙ');
            // If the INI file is missing, a critical trace is written with the path and the method
            // returns before any settings are written or any service is touched.
            if (!MelmeTro.core.Utilities.IsExists(flag))
            {
                string message = MelmeTro.core.MIMEPart.Ⴃ(null, 3, '\u001B', 278940690);
                TraceLog.WriteCritical(MelmeTro.core.SQLBrokerExceptions.LocalizedMessage(message, new object[] { flag }));
                return;
            }
            // The builder takes the instance name as its section name and reads only from the
            // loaded INI. Its Write methods go to the shared settings builder, not back to the
            // file.
            IniSettingsBuilder generator = new IniSettingsBuilder(MelmeTro.core.IniFile.Load(flag), config);
            // All three reads finish before any write, so an exception while reading leaves the
            // stored settings unchanged.
            var services = generator.ReadServices();
            var users = generator.ReadUsers();
            var advanced = generator.ReadAdvanced();
            generator.WriteServices(services);
            generator.WriteUsers(users);
            generator.WriteAdvanced(advanced);
            // An existing service is stopped and deleted before installing, so installing never
            // meets a service that already exists under the same name.
            if (EvdeFen.SQLBroker.ServiceOperations.IsInstalled(serviceName))
            {
                EvdeFen.SQLBroker.ServiceOperations.StopAndDeleteWindowService(serviceName);
            }
            // Install runs whether or not the INI had a section for this service, so both services
            // exist after every successful call.
            EvdeFen.SQLBroker.ServiceOperations.InstallService(serviceName, EvdeFen.SQLBroker.ServiceOperations.GetStartTypeName(1));
            if (EvdeFen.SQLBroker.ServiceOperations.IsInstalled(sslServiceName))
            {
                EvdeFen.SQLBroker.ServiceOperations.StopAndDeleteWindowService(sslServiceName);
            }
            EvdeFen.SQLBroker.ServiceOperations.InstallService(sslServiceName, EvdeFen.SQLBroker.ServiceOperations.GetStartTypeName(1));
        }
        /// <summary>
        /// Each found entry triggers a full sync of both services. An instance found under both the
        /// plain and the SSL name is therefore synced once per entry, with the same file.
        /// </summary>
        public static void SyncServices(string flag, string config)
        {
            foreach (ServiceEntry item in FindInstalledServices(flag, config))
            {
                // ExecutablePath holds the config file path built in FindInstalledServices. It is
                // used as the INI path, and flag becomes the instance name.
                SyncService(item.ExecutablePath, flag);
            }
        }
        /// <summary>
        /// Builds a query from ServiceQueryFormat filled with the SSL and plain service names for
        /// instance flag, and makes one ServiceEntry per returned object. The list is empty when
        /// nothing matches. The config argument only decides the file name placed in
        /// ExecutablePath.
        /// </summary>
        private static System.Collections.Generic.IList<ServiceEntry> FindInstalledServices(string flag, string config)
        {
            System.Collections.Generic.IList<SqlBrokerServiceManager.ServiceEntry> temps = new System.Collections.Generic.List<SqlBrokerServiceManager.ServiceEntry>();
            System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(VariancePopFunction.FormatMessage<object, object, string>(ServiceQueryFormat, ValueConverter.Format<object, string>(SslServicePrefix, flag, 398, 'ǃ'), ValueConverter.Format<object, string>(ServicePrefix, flag, 265, 'ń'), 'k', 76));
            var results = nsoftware.IPWorks.DefaultEMXEvents.ExecuteSearch<System.Management.ManagementObjectSearcher>(searcher, '¶', 228);
            // The enumerator is disposed in the finally block, so the WMI results are released
            // even if reading a property throws.
            System.Management.ManagementObjectCollection.ManagementObjectEnumerator enumerator = (System.Management.ManagementObjectCollection.ManagementObjectEnumerator)(object)UnionWriter.GetEnumerator<System.Management.ManagementObjectCollection>((System.Management.ManagementObjectCollection)(object)results, 274, 350);
            try
            {
                while (enumerator.MoveNext())
                {
                    System.Management.ManagementObject q = (System.Management.ManagementObject)(object)enumerator.Current;
                    // The start type is read as text from the StartTypeProperty property and
                    // converted to a number by GetStartType.
                    SqlBrokerServiceManager.ServiceEntry struct2 = new SqlBrokerServiceManager.ServiceEntry
                    {
                        StartType = EvdeFen.SQLBroker.ServiceOperations.GetStartType((string)CipherHelper2.ReadPropertyValue<System.Management.PropertyData>(Md5KeyedHash.GetPropertyData<System.Management.PropertyDataCollection, string>(KeyStreamGenerator.FindProperties<System.Management.ManagementBaseObject>(q, 'ͯ', 888), StartTypeProperty, 900, 'Ϸ'), 'Ɣ', 414))
                    };
                    struct2.ServiceName = (string)CipherHelper2.ReadPropertyValue<System.Management.PropertyData>(Md5KeyedHash.GetPropertyData<System.Management.PropertyDataCollection, string>(KeyStreamGenerator.FindProperties<System.Management.ManagementBaseObject>(q, 'Ț', 525), ServiceNameProperty, 552, 'ɛ'), 'ʂ', 648);
                    string name = (string)CipherHelper2.ReadPropertyValue<System.Management.PropertyData>(Md5KeyedHash.GetPropertyData<System.Management.PropertyDataCollection, string>(KeyStreamGenerator.FindProperties<System.Management.ManagementBaseObject>(q, '¼', 171), PathProperty, 847, '̼'), '˺', 752);
                    // Keeps the text between the first character and the last double quote. The
                    // PathName value is expected to begin with a quoted executable path, so a path
                    // of the form "C:\dir\svc.exe" -run becomes C:\dir\svc.exe. If there is no
                    // such quote, the path is kept as it is.
                    int quoteIndex = MelmeTro.Formatters.lessthan.FindLastCharIndex<string>(name, '"', 926, 925);
                    // Only a last quote after position 0 is handled. A string with no quote, or
                    // with a single quote at the very start, keeps its full value.
                    if (quoteIndex > 0)
                    {
                        name = QueryFormatter.ExtractSegment<string>(name, 1, quoteIndex - 1, 313, 256);
                    }
                    // With an empty config, the file name comes from the DefaultConfigFileName
                    // template. Otherwise config itself is used as the file name. In both cases it
                    // is joined, after a directory separator, to the part of the executable path
                    // returned by SelectPathPart.
                    if (CipherAlgorithm.IsKeyEmpty<string>(config, 794, 830))
                    {
                        struct2.ExecutablePath = string.Concat((object)VersionedData.SelectPathPart<string>(name, 'ʑ', '˖'), (object)System.IO.Path.DirectorySeparatorChar, (object)ValueConverter.Format<object, string>(DefaultConfigFileName, config, 1000, 'Υ'));
                    }
                    else
                    {
                        struct2.ExecutablePath = SqlExpression2.JoinStrings<object, object, object>(VersionedData.SelectPathPart<string>(name, '~', '9'), (object)System.IO.Path.DirectorySeparatorChar, config, 45, 58);
                    }
                    // The display name is one of two fixed texts. The choice depends only on
                    // whether a fixed substring appears in the service name.
                    if (struct2.ServiceName.IndexOf(ResponseParser.DecodeStringAlternate(6, 333516965, ' ')) == -1)
                    {
                        struct2.DisplayName = MelmeTro.core.MIMEPart.Ⴃ(null, 3, '\u009E', 278969601);
                    }
                    else
                    {
                        struct2.DisplayName = ResponseParser.DecodeStringAlternate(4, 333516967, '%');
                    }
                    temps.Add(struct2);
                }
            }
            finally
            {
                if (enumerator != null)
                {
                    ((System.IDisposable)enumerator).Dispose();
                }
            }
            return temps;
        }
        /// <summary>
        /// Resolves every template and property name once, at type initialization.
        /// RegisterResourceResolver is called ahead of every lookup.
        /// </summary>
        static SqlBrokerServiceManager()
        {
            QueryNormalizer2.RegisterResourceResolver();
            SslServicePrefix = DaemonDataSourceFactory.ResolveName('Å', 7, 1485166861, typeof(AliasFormulaRewriter2));
            ServicePrefix = DaemonDataSourceFactory.ResolveName('o', 7, 1485166964, typeof(execmodel.BaseValue.DoubleDifference));
            ServiceQueryFormat = DaemonDataSourceFactory.ResolveName('\u0017', 2, 1485166932, typeof(execmodel.DecoratingRowset.ႳႷႳ));
            ServiceNameProperty = MelmeTro.core.MIMEPart.Ⴃ(null, 2, '\u0011', 278969732);
            StartTypeProperty = DaemonDataSourceFactory.ResolveName('\u0014', 0, 1485162130, typeof(Community.CsharpSqlite.Sqlite3.smdxClose));
            PathProperty = MelmeTro.core.MIMEPart.Ⴃ(null, 5, '«', 278941042);
            DefaultConfigFileName = DaemonDataSourceFactory.ResolveName('Ø', 8, 1485167097, typeof(IFileServiceExtended));
        }
        /// <summary>
        /// One installed service found by the query. ExecutablePath holds the derived config file
        /// path rather than the raw path property.
        /// </summary>
        internal sealed class ServiceEntry
        {
            public string DisplayName;
            public string ExecutablePath;
            public string ServiceName;
            public int StartType;
            static ServiceEntry()
            {
                QueryNormalizer2.RegisterResourceResolver();
            }
        }
        /// <summary>
        /// Builds broker settings from an INI file for one instance name. The Read methods build
        /// objects from the file and fixed defaults, and the Write methods only forward to
        /// innerBuilder.
        /// </summary>
        internal sealed class IniSettingsBuilder : MelmeTro.core.SQLBrokerSettingsBuilder
        {
            private static readonly string ServiceSection;
            private static readonly string SslServiceSection;
            private static readonly string UsersSection;
            private static readonly string DatabasesSection;
            private static readonly string PrivilegesSection;
            private static readonly string PortKey;
            private static readonly string LogFileKey;
            private static readonly string LogModeKey;
            private static readonly string LogRotationKey;
            private static readonly string SslKey;
            /// <summary>
            /// Taken from SQLBrokerConfig.SettingsBuilder in the constructor. All writes go through
            /// it.
            /// </summary>
            private readonly MelmeTro.core.SQLBrokerSettingsBuilder innerBuilder;
            /// <summary>
            /// Holds the instance name (SectionName), used to form service names, and the loaded
            /// INI (IniSource) that every Read method queries.
            /// </summary>
            private ListingCollector.SettingsHolder settings = new ListingCollector.SettingsHolder();
            public IniSettingsBuilder(MelmeTro.core.IniFile memory, string flag)
            {
                SqlBrokerServiceManager.IniSettingsBuilder cs = this;
                object bc = flag;
                cs.settings.SectionName = (string)bc;
                innerBuilder = MelmeTro.core.SQLBrokerConfig.SettingsBuilder;
                SqlBrokerServiceManager.IniSettingsBuilder bc2 = this;
                object tempMemory = memory;
                // The cast with as leaves IniSource null if memory is not an IniFile. Every later
                // Read would then fail when it first calls HasSection.
                bc2.settings.IniSource = tempMemory as MelmeTro.core.IniFile;
            }
            /// <summary>
            /// Returns zero, one or two services: the plain one if ServiceSection exists, then the
            /// SSL one if SslServiceSection exists. Each starts with logging enabled and startup
            /// type 1, then takes values from its own section. Both get databases and privileges
            /// from the same shared sections.
            /// </summary>
            public override MelmeTro.core.j2cs.JavaArrayList<MelmeTro.core.SQLBrokerServiceInfo> ReadServices()
            {
                var bb = new MelmeTro.core.j2cs.JavaArrayList<MelmeTro.core.SQLBrokerServiceInfo>();
                if (settings.IniSource.HasSection(ServiceSection))
                {
                    var struct2 = new MelmeTro.core.SQLBrokerServiceInfo();
                    (struct2 as MelmeTro.core.SQLBrokerServiceInfo).Databases = new MelmeTro.core.j2cs.JavaArrayList<MelmeTro.core.SQLBrokerDatabaseInfo>();
                    (struct2 as MelmeTro.core.SQLBrokerServiceInfo).Privileges = new MelmeTro.core.j2cs.JavaArrayList<MelmeTro.core.SQLBrokerPrivilegeInfo>();
                    (struct2 as MelmeTro.core.SQLBrokerServiceInfo).Logs = new MelmeTro.core.SQLBrokerLogInfo();
                    (struct2 as MelmeTro.core.SQLBrokerServiceInfo).Logs.Enabled = true;
                    ((MelmeTro.core.SQLBrokerServiceInfo)struct2).Name = ValueConverter.Format<object, string>(SqlBrokerServiceManager.ServicePrefix, settings.SectionName, 717, 'ʀ');
                    ((MelmeTro.core.SQLBrokerServiceInfo)struct2).LocalHost = MelmeTro.core.MIMEPart.Ⴃ(null, 1, '/', 278955652);
                    ((MelmeTro.core.SQLBrokerServiceInfo)struct2).ServiceType = ReturnValueCommand.DecodeTableEntry(1079454775, 18, 5, 15L);
                    ((MelmeTro.core.SQLBrokerServiceInfo)struct2).StartupType = 1;
                    // Section values are applied after the defaults, so a port, log mode or
                    // rotation given in the INI replaces them. Missing keys keep the defaults.
                    ReadServiceSettings(settings.IniSource, (MelmeTro.core.SQLBrokerServiceInfo)struct2, ServiceSection);
                    ReadDatabases(settings.IniSource, (struct2 as MelmeTro.core.SQLBrokerServiceInfo).Databases);
                    ReadPrivileges(settings.IniSource, (struct2 as MelmeTro.core.SQLBrokerServiceInfo).Privileges);
                    // Privileges are read without a service name, so each one is stamped here with
                    // the name of the service that owns it.
                    foreach (MelmeTro.core.SQLBrokerPrivilegeInfo temp in (struct2 as MelmeTro.core.SQLBrokerServiceInfo).Privileges)
                    {
                        temp.ServiceName = (struct2 as MelmeTro.core.SQLBrokerServiceInfo).Name;
                    }
                    bb.Add((MelmeTro.core.SQLBrokerServiceInfo)struct2);
                }
                if (settings.IniSource.HasSection(SslServiceSection))
                {
                    var struct3 = new MelmeTro.core.SQLBrokerServiceInfo();
                    (struct3 as MelmeTro.core.SQLBrokerServiceInfo).Databases = new MelmeTro.core.j2cs.JavaArrayList<MelmeTro.core.SQLBrokerDatabaseInfo>();
                    (struct3 as MelmeTro.core.SQLBrokerServiceInfo).Privileges = new MelmeTro.core.j2cs.JavaArrayList<MelmeTro.core.SQLBrokerPrivilegeInfo>();
                    (struct3 as MelmeTro.core.SQLBrokerServiceInfo).Logs = new MelmeTro.core.SQLBrokerLogInfo();
                    (struct3 as MelmeTro.core.SQLBrokerServiceInfo).Logs.Enabled = true;
                    ((MelmeTro.core.SQLBrokerServiceInfo)struct3).Name = ValueConverter.Format<object, string>(SqlBrokerServiceManager.SslServicePrefix, settings.SectionName, 142, 'Ã');
                    ((MelmeTro.core.SQLBrokerServiceInfo)struct3).LocalHost = MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\u0006', 278955651);
                    ((MelmeTro.core.SQLBrokerServiceInfo)struct3).ServiceType = ResponseParser.DecodeStringAlternate(0, 333516963, '\u0082');
                    ((MelmeTro.core.SQLBrokerServiceInfo)struct3).StartupType = 1;
                    ((MelmeTro.core.SQLBrokerServiceInfo)struct3).EnableSSL = true;
                    // The section is read after EnableSSL is set to true. ReadServiceSettings only
                    // ever sets that flag, never clears it, so this service always stays
                    // SSL-enabled.
                    ReadServiceSettings(settings.IniSource, struct3 as MelmeTro.core.SQLBrokerServiceInfo, SslServiceSection);
                    ReadDatabases(settings.IniSource, (struct3 as MelmeTro.core.SQLBrokerServiceInfo).Databases);
                    ReadPrivileges(settings.IniSource, ((MelmeTro.core.SQLBrokerServiceInfo)struct3).Privileges);
                    foreach (MelmeTro.core.SQLBrokerPrivilegeInfo temp in (struct3 as MelmeTro.core.SQLBrokerServiceInfo).Privileges)
                    {
                        temp.ServiceName = ((MelmeTro.core.SQLBrokerServiceInfo)struct3).Name;
                    }
                    bb.Add(struct3 as MelmeTro.core.SQLBrokerServiceInfo);
                }
                return (MelmeTro.core.j2cs.JavaArrayList<MelmeTro.core.SQLBrokerServiceInfo>)bb;
            }
            /// <summary>
            /// Does nothing if the privileges section is absent. Otherwise each key's value is
            /// split by a fixed separator, and every part becomes one privilege entry with the user
            /// name set to that part and Privileges set to 31. A value holding two names separated
            /// by the separator gives two entries. The key itself is used only to look up the
            /// value.
            /// </summary>
            private static void ReadPrivileges(MelmeTro.core.IniFile memory, MelmeTro.core.j2cs.JavaArrayList<MelmeTro.core.SQLBrokerPrivilegeInfo> privileges)
            {
                if (!memory.HasSection(PrivilegesSection))
                {
                    return;
                }
                // The key iterator is disposed in finally, but only if it implements IDisposable.
                System.Collections.IEnumerator keys = (System.Collections.IEnumerator)JavaVectorQuery.GetIterator<System.Collections.ArrayList>(memory.ListProperties(PrivilegesSection) as MelmeTro.core.j2cs.JavaVector<string>, 225, '°');
                try
                {
                    while (keys.MoveNext())
                    {
                        string searchPattern = (string)keys.Current;
                        string[] str = MelmeTro.core.Utilities.SplitString(memory.GetProperty(PrivilegesSection, searchPattern), nsoftware.IPWorks.ECertMgr.Ⴍ(12, 8, 675265666));
                        foreach (string value in str)
                        {
                            MelmeTro.core.SQLBrokerPrivilegeInfo struct2 = new MelmeTro.core.SQLBrokerPrivilegeInfo();
                            ((MelmeTro.core.SQLBrokerPrivilegeInfo)struct2).Privileges = 31;
                            (struct2 as MelmeTro.core.SQLBrokerPrivilegeInfo).Username = (object)value as string;
                            privileges.Add(struct2 as MelmeTro.core.SQLBrokerPrivilegeInfo);
                        }
                    }
                }
                finally
                {
                    System.IDisposable disposable = keys as System.IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
            /// <summary>
            /// Does nothing if the databases section is absent. Otherwise each key is a database
            /// alias and its value the connection string. The entry's Name comes from a fixed key
            /// in the parsed connection string when present, and falls back to the alias otherwise.
            /// </summary>
            private static void ReadDatabases(MelmeTro.core.IniFile memory, MelmeTro.core.j2cs.JavaArrayList<MelmeTro.core.SQLBrokerDatabaseInfo> databases)
            {
                if (!memory.HasSection(DatabasesSection))
                {
                    return;
                }
                System.Collections.IEnumerator keys = (System.Collections.IEnumerator)JavaVectorQuery.GetIterator<System.Collections.ArrayList>((MelmeTro.core.j2cs.JavaVector<string>)memory.ListProperties(DatabasesSection), 177, 'à');
                try
                {
                    while (keys.MoveNext())
                    {
                        string value = (string)keys.Current;
                        object alias = new MelmeTro.core.SQLBrokerDatabaseInfo();
                        (alias as MelmeTro.core.SQLBrokerDatabaseInfo).Driver = MelmeTro.core.ConnectionOption.DecodeString(10, 1116062597, 4);
                        (alias as MelmeTro.core.SQLBrokerDatabaseInfo).ConnectionString = (object)memory.GetProperty(DatabasesSection, value) as string;
                        // The connection string is parsed separately from the raw value stored in
                        // ConnectionString, so ConnectionString keeps the text exactly as the INI
                        // holds it.
                        object connSettings = MelmeTro.core.ADOUtil.ParseConnectionString((string)(object)memory.GetProperty(DatabasesSection, value));
                        if (ShellChannel.ContainsKeyOf<System.Collections.Hashtable, object>(connSettings as MelmeTro.core.j2cs.JavaHashtable, TDS.Core.TDS_Token.DecodeCachedString(typeof(HttpFileService), 1, 1094142852), 137, 155))
                        {
                            (alias as MelmeTro.core.SQLBrokerDatabaseInfo).Name = (string)(connSettings as MelmeTro.core.j2cs.JavaHashtable).Get(TDS.Core.TDS_Token.DecodeCachedString(typeof(RetryException), 3, 1094142854));
                        }
                        else
                        {
                            (alias as MelmeTro.core.SQLBrokerDatabaseInfo).Name = (string)value;
                        }
                        (alias as MelmeTro.core.SQLBrokerDatabaseInfo).Alias = (object)value as string;
                        databases.Add(alias as MelmeTro.core.SQLBrokerDatabaseInfo);
                    }
                }
                finally
                {
                    System.IDisposable disposable = keys as System.IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
            /// <summary>
            /// Port, log mode and log rotation are parsed only when their values are non-empty, so
            /// blank keys leave the caller's defaults in place. LogFile is always overwritten with
            /// whatever GetProperty returns.
            /// </summary>
            private static void ReadServiceSettings(MelmeTro.core.IniFile memory, MelmeTro.core.SQLBrokerServiceInfo service, string section)
            {
                if (!MelmeTro.core.Utilities.IsNullOrEmpty(memory.GetProperty(section, PortKey)))
                {
                    service.LocalPort = execmodel.ExistsExecutor.ParseOrLength<string>(memory.GetProperty(section, PortKey), 'Ñ', 'ä');
                }
                if (!MelmeTro.core.Utilities.IsNullOrEmpty(memory.GetProperty(section, LogModeKey)))
                {
                    service.Logs.LogMode = execmodel.ExistsExecutor.ParseOrLength<string>(memory.GetProperty(section, LogModeKey), 'ĵ', 'Ā');
                }
                service.Logs.LogFile = memory.GetProperty(section, LogFileKey);
                if (!MelmeTro.core.Utilities.IsNullOrEmpty(memory.GetProperty(section, LogRotationKey)))
                {
                    service.Logs.LogRotation = execmodel.ExistsExecutor.ParseOrLength<string>(memory.GetProperty(section, LogRotationKey), '̃', '̶');
                }
                // Any non-empty SSL value switches SSL on, whatever its text. An empty or missing
                // value leaves the current setting as it is.
                if (!MelmeTro.core.Utilities.IsNullOrEmpty(memory.GetProperty(section, SslKey)))
                {
                    service.EnableSSL = true;
                }
            }
            /// <summary>
            /// Does not read the INI. It returns fixed values: run as service, idle timeout 20, at
            /// most 5 connections, not all drivers allowed, and logging disabled with mode and
            /// rotation 0.
            /// </summary>
            public override MelmeTro.core.SQLBrokerAdvancedInfo ReadAdvanced()
            {
                object temp = (object)null;
                var obfa = new MelmeTro.core.SQLBrokerAdvancedInfo();
                (obfa as MelmeTro.core.SQLBrokerAdvancedInfo).RunAsService = true;
                ((MelmeTro.core.SQLBrokerAdvancedInfo)obfa).IdleConnectionTimeout = 20;
                (obfa as MelmeTro.core.SQLBrokerAdvancedInfo).MaxConnections = 5;
                (obfa as MelmeTro.core.SQLBrokerAdvancedInfo).AllowAllDrivers = false;
                temp = null;
                // The certificate is set only when a file exists at a fixed path. Otherwise
                // SslCertificate stays null.
                if (MelmeTro.core.Utilities.IsExists(nsoftware.IPWorks.ECertMgr.Ⴍ(5, 3, 675242706)))
                {
                    temp = new Certificate(2, nsoftware.IPWorks.ECertMgr.Ⴍ(2, 5, 675242708), TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.UrlUtil), 8, 1094170884), ResponseParser.DecodeStringFromTable(4, 851956684, 'E'));
                }
                ((MelmeTro.core.SQLBrokerAdvancedInfo)obfa).SslCertificate = (Certificate)temp;
                (obfa as MelmeTro.core.SQLBrokerAdvancedInfo).Logs = new MelmeTro.core.SQLBrokerLogInfo();
                ((MelmeTro.core.SQLBrokerAdvancedInfo)obfa).Logs.Enabled = false;
                ((MelmeTro.core.SQLBrokerAdvancedInfo)obfa).Logs.LogFile = ResponseParser.DecodeStringAlternate(2, 333513040, '\u0080');
                (obfa as MelmeTro.core.SQLBrokerAdvancedInfo).Logs.LogMode = 0;
                ((MelmeTro.core.SQLBrokerAdvancedInfo)obfa).Logs.LogRotation = 0;
                return obfa as MelmeTro.core.SQLBrokerAdvancedInfo;
            }
            /// <summary>
            /// Returns an empty list if the users section is absent. Otherwise each key becomes an
            /// admin user named by the trimmed key. The password is looked up with the untrimmed
            /// key, so surrounding spaces in a key do not stop the lookup.
            /// </summary>
            public override MelmeTro.core.j2cs.JavaArrayList<MelmeTro.core.SQLBrokerUserInfo> ReadUsers()
            {
                var bIInU = new MelmeTro.core.j2cs.JavaArrayList<MelmeTro.core.SQLBrokerUserInfo>();
                if (settings.IniSource.HasSection(UsersSection))
                {
                    System.Collections.IEnumerator keys = (System.Collections.IEnumerator)JavaVectorQuery.GetIterator<System.Collections.ArrayList>(settings.IniSource.ListProperties(UsersSection) as MelmeTro.core.j2cs.JavaVector<string>, 168, 'ù');
                    try
                    {
                        while (keys.MoveNext())
                        {
                            string searchPattern = (string)keys.Current;
                            var instance = new MelmeTro.core.SQLBrokerUserInfo();
                            (instance as MelmeTro.core.SQLBrokerUserInfo).IsAdmin = true;
                            ((MelmeTro.core.SQLBrokerUserInfo)instance).Username = EvdeFen.Functions.UPPER.TrimText<string>(searchPattern as string, 981, 917);
                            ((MelmeTro.core.SQLBrokerUserInfo)instance).Password = settings.IniSource.GetProperty(UsersSection, (string)(object)searchPattern);
                            bIInU.Add(instance as MelmeTro.core.SQLBrokerUserInfo);
                        }
                    }
                    finally
                    {
                        System.IDisposable disposable = keys as System.IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }
                }
                return bIInU as MelmeTro.core.j2cs.JavaArrayList<MelmeTro.core.SQLBrokerUserInfo>;
            }
            /// <summary>
            /// The three Write methods pass their argument unchanged to innerBuilder. Settings read
            /// from the INI are therefore stored through the shared builder, and the INI file
            /// itself is never modified.
            /// </summary>
            public override void WriteServices(MelmeTro.core.j2cs.JavaArrayList<MelmeTro.core.SQLBrokerServiceInfo> memory)
            {
                innerBuilder.WriteServices(memory);
            }
            public override void WriteUsers(MelmeTro.core.j2cs.JavaArrayList<MelmeTro.core.SQLBrokerUserInfo> memory)
            {
                innerBuilder.WriteUsers(memory);
            }
            public override void WriteAdvanced(MelmeTro.core.SQLBrokerAdvancedInfo memory)
            {
                innerBuilder.WriteAdvanced(memory);
            }
            /// <summary>
            /// Section and key names are resolved once, when the type is initialized, and shared by
            /// every builder instance.
            /// </summary>
            static IniSettingsBuilder()
            {
                QueryNormalizer2.RegisterResourceResolver();
                ServiceSection = MelmeTro.Formatters.toitalic.Ⴃ(991500680, '\u0095', 0);
                SslServiceSection = MelmeTro.Formatters.toitalic.Ⴃ(991500672, '&', 3);
                UsersSection = MelmeTro.Formatters.toitalic.Ⴃ(991500701, 'ü', 5);
                DatabasesSection = ResponseParser.DecodeStringAlternate(4, 333554592, 'Á');
                PrivilegesSection = MelmeTro.Formatters.toitalic.Ⴃ(991500695, '\u0097', 7);
                PortKey = DaemonDataSourceFactory.ResolveName('Ô', 5, 1485127744, typeof(MelmeTro.Formatters.sha1hash));
                LogFileKey = ResponseParser.DecodeStringAlternate(2, 333518082, 'ß');
                LogModeKey = nsoftware.IPWorks.ECertMgr.Ⴍ(15, 5, 675265146);
                LogRotationKey = MelmeTro.core.ConnectionOption.DecodeString(15, 1116063716, 1);
                SslKey = MelmeTro.core.ConnectionOption.DecodeString(7, 1116062863, 1);
            }
        }
    }
}
