/*
 * Keeps a set of configured broker services, user accounts and an optional SSH reverse tunnel, and
 * starts or stops each service by name. Configure stops running services, then rebuilds the
 * manager logger, the user list, the SSH settings and the service runners from a settings object.
 * StartService and StopService look runners up by name and, for services exposed on the gateway,
 * add or remove a remote port forward on the tunnel. Each start builds a fresh daemon through the
 * nested factory and loads its databases, users, grants and SSL settings. The manager methods
 * share one monitor, and each runner guards its running flag with its own lock.
 */
using System;
using System.Diagnostics;
using System.Threading;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
    internal sealed class DaemonManager
    {
        /// <summary>
        /// Runners built by Configure, one per configured service, and searched by name in
        /// getServiceContext.
        /// </summary>
        JavaArrayList<ServiceRunner> serviceContexts;
        /// <summary>
        /// Accounts rebuilt on each Configure and handed to every daemon created in StartService.
        /// </summary>
        JavaArrayList<UserEntry> users;
        TraceListener listener;
        SQLBrokerAdvancedInfo advancedInfo;
        /// <summary>
        /// Reverse tunnel shared by all exposed services. InitializeDaemon creates it on an exposed
        /// start when it is missing or not running, and StartDaemon disconnects it once no exposed
        /// service runs.
        /// </summary>
        ReverseTunnelClient gatewayContext;
        /// <summary>
        /// Manager-level logger, set only when the settings carry an Advanced section. Services
        /// with logging disabled use it as their logger.
        /// </summary>
        TraceDaemonLogger logger;
        SQLBrokerSSHGatewayInfo sshInfo;
        /// <summary>
        /// Monitor shared by StartService, StopService and the user and service builders.
        /// </summary>
        Object syncLockRef;

        public DaemonManager()
        {
            serviceContexts = new JavaArrayList<ServiceRunner>();
            this.users = new JavaArrayList<UserEntry>();
            this.syncLockRef = new Object();
        }

        /// <summary>
        /// Returns false when no service matches the name or the daemon fails to start, and true
        /// when the service was already running or starts now. A failed gateway forward is only
        /// logged, and the service still starts locally.
        /// </summary>
        public bool StartService(string name)
        {
            ServiceRunner specified;

            Monitor.Enter(syncLockRef);
            try
            {
                specified = this.getServiceContext(name);
                if (specified == null)
                {
                    logger.Log(2, ResponseParser.DecodeStringAlternate(0, 333513042, '\u0098'), SQLBrokerExceptions.LocalizedMessage(ConnectionOption.DecodeString(0, 1116063014, 8), new object[] { name }));
                    return false;
                }

                // An already running service is left untouched, so a second start keeps the
                // existing daemon.
                if (specified.IsRunning())
                {
                    return true;
                }

                if (specified.ServiceInfo.ExposeOnGateway)
                {
                    // The tunnel is connected on demand, also after it has dropped.
                    // InitializeDaemon's result is not checked, so a failure there shows up, if at
                    // all, through the forward call and its catch below.
                    if (gatewayContext == null || !gatewayContext.IsRunning())
                        InitializeDaemon();
                    try
                    {
                        // Forwards the remote listening port on the gateway to the service's local
                        // host and port.
                        gatewayContext.AddForward(specified.ServiceInfo.RemoteListeningPort, specified.ServiceInfo.LocalHost, specified.ServiceInfo.LocalPort);
                    }
                    catch (Exception e)
                    {
                        logger.Log(0, ResponseParser.DecodeStringAlternate(3, 333513041, 'Â'), SQLBrokerExceptions.LocalizedMessage(ConnectionOption.DecodeString(5, 1116063675, 8), new object[] { specified.ServiceName, Utilities.GetExceptionMessage(e) }));
                    }
                }

                try
                {
                    // A new daemon is built on every start, so changed settings take effect after
                    // a stop and start. Start marks the runner running only if the daemon started
                    // without throwing.
                    specified.Daemon = DaemonFactory.CreateDaemon(specified, advancedInfo, this.users, specified.Logger);
                    specified.Start();
                    logger.Log(2, ResponseParser.DecodeStringAlternate(1, 333513043, '\u007F'), SQLBrokerExceptions.LocalizedMessage(TDS.Core.TDS_Token.DecodeCachedString(typeof(ProviderTypeFour), 3, 1094142007), new object[] { specified.ServiceName }));
                    return true;
                }
                catch (Exception e)
                {
                    logger.Log(0, ResponseParser.DecodeStringAlternate(2, 333513040, '\u009D'), SQLBrokerExceptions.LocalizedMessage(ConnectionOption.DecodeString(7, 1116063664, 3), new object[] { specified.ServiceName, Utilities.GetExceptionMessage(e) }));
                    return false;
                }
            }
            finally
            {
                Monitor.Exit(syncLockRef);
            }
        }

        /// <summary>
        /// Returns false only when the name is unknown. Failures while stopping or removing the
        /// forward are logged, and the method still returns true.
        /// </summary>
        public bool StopService(string name)
        {
            ServiceRunner specified;

            Monitor.Enter(syncLockRef);
            try
            {
                specified = getServiceContext(name);

                if (specified == null)
                {
                    logger.Log(2, ResponseParser.DecodeStringAlternate(5, 333513047, '+'), SQLBrokerExceptions.LocalizedMessage(ConnectionOption.DecodeString(0, 1116063021, 3), new object[] { name }));
                    return false;
                }

                // Only a running service is stopped. ServiceRunner.Stop also checks this itself.
                if (specified.IsRunning())
                {
                    try
                    {
                        specified.Stop();
                        logger.Log(2, ResponseParser.DecodeStringAlternate(6, 333513044, '%'), SQLBrokerExceptions.LocalizedMessage(MIMEPart.Ⴃ(null, 0, 'Æ', 278940240), new object[] { specified.ServiceName }));
                    }
                    catch (Exception e)
                    {
                        logger.Log(0, ResponseParser.DecodeStringAlternate(2, 333513040, 'C'), SQLBrokerExceptions.LocalizedMessage(nsoftware.IPWorks.ECertMgr.Ⴍ(11, 2, 675242640), new object[] { specified.ServiceName, Utilities.GetExceptionMessage(e) }));
                    }
                }

                // The forward is removed even when the service had already stopped, as long as the
                // tunnel is running.
                if (specified.ServiceInfo.ExposeOnGateway && gatewayContext != null && gatewayContext.IsRunning())
                {
                    try
                    {
                        gatewayContext.RemoveForward(specified.ServiceInfo.RemoteListeningPort);
                    }
                    catch (Exception e)
                    {
                        logger.Log(0, ResponseParser.DecodeStringAlternate(1, 333513043, '®'), SQLBrokerExceptions.LocalizedMessage(ConnectionOption.DecodeString(12, 1116063666, 1), new object[] { specified.ServiceName, Utilities.GetExceptionMessage(e) }));
                    }
                }

                // When no exposed service is running any more, StartDaemon disconnects the tunnel.
                // A later exposed start reconnects it through InitializeDaemon.
                if (!anyExposedServiceRunning())
                {
                    StartDaemon();
                }
                return true;
            }
            finally
            {
                Monitor.Exit(syncLockRef);
            }
        }

        /// <summary>
        /// Builds a new tunnel from the stored SSH settings each time, replaces any previous one
        /// and connects it. Configure must have supplied SSHGateway first. When Connect throws,
        /// gatewayContext keeps the new, unconnected tunnel and false is returned.
        /// </summary>
        public bool InitializeDaemon()
        {
            try
            {
                gatewayContext = DaemonFactory.CreateSshTunnel(sshInfo, logger, serviceContexts);
                gatewayContext.Connect();
                // The option is switched on only when advanced logging is enabled and its log mode
                // is 3.
                if (advancedInfo != null && advancedInfo.Logs != null && advancedInfo.Logs.Enabled && advancedInfo.Logs.LogMode == 3)
                {
                    gatewayContext.SetOption(true);
                }
                return true;
            }
            catch (Exception e)
            {
                logger.Log(0, ResponseParser.DecodeStringAlternate(2, 333513040, 'È'), SQLBrokerExceptions.LocalizedMessage(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.DbOptions), 6, 1094142397), new object[] { Utilities.GetExceptionMessage(e) }));
                return false;
            }
        }

        /// <summary>
        /// Disconnects the gateway tunnel but keeps the object. It returns false when no tunnel was
        /// ever created or the disconnect throws.
        /// </summary>
        public bool StartDaemon()
        {
            if (gatewayContext == null)
            {
                return false;
            }
            try
            {
                gatewayContext.Disconnect();
                return true;
            }
            catch (Exception e)
            {
                logger.Log(0, ResponseParser.DecodeStringAlternate(8, 333513050, '\u0084'), SQLBrokerExceptions.LocalizedMessage(MIMEPart.Ⴃ(null, 3, '\u001A', 278940308), new object[] { Utilities.GetExceptionMessage(e) }));
                return false;
            }
        }

        /// <summary>
        /// The listener is stored first so that the new loggers can attach it. The advanced section
        /// is applied before the services, because services with logging disabled take the manager
        /// logger. Existing runners are stopped before their list is cleared.
        /// </summary>
        public void Configure(SQLBrokerSettings settings, TraceListener listener)
        {
            this.listener = listener;
            if (serviceContexts.Size() != 0)
            {
                foreach (ServiceRunner context in serviceContexts)
                {
                    context.Stop();
                }
            }

            // Without an Advanced section, the previous advancedInfo and logger stay in place, or
            // stay null on first use.
            if (settings.Advanced != null)
                createAdvancedConfig(settings.Advanced);

            // Users are replaced, not merged, and the list is cleared even when the new settings
            // carry no users.
            this.users.Clear();
            if (settings.Users != null)
            {
                foreach (SQLBrokerUserInfo userInfo in settings.Users)
                {
                    createUserConfig(userInfo);
                }
            }

            if (settings.SSHGateway != null)
                createSshConfig(settings.SSHGateway);

            // The old runners were stopped above, so after clearing, names are looked up only
            // among the new services.
            serviceContexts.Clear();
            if (settings.Services != null)
            {
                foreach (SQLBrokerServiceInfo serviceInfo in settings.Services)
                {
                    createServiceContext(serviceInfo);
                }
            }
        }

        /// <summary>
        /// Builds the runner for one service. The tunnel endpoint is set only for exposed services,
        /// so Endpoint stays null otherwise.
        /// </summary>
        private void createServiceContext(SQLBrokerServiceInfo serviceInfo)
        {
            ServiceRunner context;
            TunnelEndpoint forwardContext;
            TraceDaemonLogger serviceLogger;

            Monitor.Enter(syncLockRef);
            try
            {
                context = new ServiceRunner();
                context.ServiceName = serviceInfo.Name;
                context.ServiceInfo = serviceInfo;
                if (serviceInfo.ExposeOnGateway)
                {
                    forwardContext = new TunnelEndpoint();
                    forwardContext.RemotePort = serviceInfo.RemoteListeningPort;
                    forwardContext.LocalHost = serviceInfo.LocalHost;
                    forwardContext.LocalPort = serviceInfo.LocalPort;
                    context.Endpoint = forwardContext;
                }

                // A service with logging enabled gets its own logger, prefixed with the service
                // type and wired to the current listener. Other services share the manager logger,
                // which is null if no Advanced section was ever given.
                if (context.ServiceInfo.Logs.Enabled)
                {
                    serviceLogger = DaemonFactory.CreateLogger(context.ServiceInfo.Logs, context.ServiceName, context.ServiceName);
                    serviceLogger.SetPrefix(context.ServiceInfo.ServiceType);
                    if (listener != null)
                        serviceLogger.AddListener(listener);
                }
                else
                    serviceLogger = logger;

                context.Logger = serviceLogger;
                serviceContexts.Add(context);
            }
            finally
            {
                Monitor.Exit(syncLockRef);
            }
        }

        /// <summary>
        /// Stores the advanced settings and replaces the manager logger. The listener is attached
        /// here because CreateLogger adds only the file writer.
        /// </summary>
        private void createAdvancedConfig(SQLBrokerAdvancedInfo advancedInfo)
        {
            this.advancedInfo = advancedInfo;
            this.logger = DaemonFactory.CreateLogger(this.advancedInfo.Logs, ResponseParser.DecodeStringAlternate(4, 333555362, 'ä'), ResponseParser.DecodeStringAlternate(3, 333555365, 'H'));

            if (listener != null)
                logger.AddListener(listener);
        }

        private void createSshConfig(SQLBrokerSSHGatewayInfo sshInfo)
        {
            this.sshInfo = sshInfo;
        }

        /// <summary>
        /// Copies one configured account into the shared user list under the manager lock.
        /// </summary>
        private void createUserConfig(SQLBrokerUserInfo userInfo)
        {
            UserEntry user;

            Monitor.Enter(syncLockRef);
            try
            {
                user = new UserEntry();
                user.Username = userInfo.Username;
                user.Password = userInfo.Password;
                user.IsAdmin = userInfo.IsAdmin;
                this.users.Add(user);
            }
            finally
            {
                Monitor.Exit(syncLockRef);
            }
        }

        /// <summary>
        /// True when at least one runner is both running and exposed. It scans the whole list
        /// without stopping early and is called from StopService while the manager lock is held.
        /// </summary>
        private bool anyExposedServiceRunning()
        {
            bool inUse = false;
            foreach (ServiceRunner context in serviceContexts)
            {
                if (context.IsRunning() && context.ServiceInfo.ExposeOnGateway)
                {
                    inUse = true;
                }
            }
            return inUse;
        }

        /// <summary>
        /// Matches names case-insensitively and stops at the first match, so a later service with
        /// the same name is never found. Returns null when no name matches.
        /// </summary>
        private ServiceRunner getServiceContext(string name)
        {
            ServiceRunner context = null;

            foreach (ServiceRunner ctx in serviceContexts)
            {
                if (Utilities.EqualIgnoreCase(ctx.ServiceName, name))
                {
                    context = ctx;
                    break;
                }
            }
            return context;
        }

        /// <summary>
        /// The remote port on the gateway and the local host and port it forwards to.
        /// </summary>
        internal sealed class TunnelEndpoint
        {
            public int RemotePort;
            public string LocalHost;
            public int LocalPort;
        }

        /// <summary>
        /// Pairs a service's settings with its daemon, logger and event handler. The running flag
        /// is guarded by syncRoot, which is separate from the manager lock.
        /// </summary>
        internal sealed class ServiceRunner
        {
            public SQLBrokerServiceInfo ServiceInfo;
            public IDaemonEvent EventHandler;
            public IDaemon Daemon;
            public string ServiceName;
            public TraceDaemonLogger Logger;
            public TunnelEndpoint Endpoint;
            private object syncRoot;
            private bool running;

            public ServiceRunner()
            {
                syncRoot = new object();
                running = false;
            }

            /// <summary>
            /// running is set only after Daemon.Start returns, so an exception leaves the runner
            /// marked as stopped. Daemon must be assigned first, as StartService does.
            /// </summary>
            public void Start()
            {
                Monitor.Enter(syncRoot);
                try
                {
                    Daemon.Start();
                    running = true;
                }
                finally
                {
                    Monitor.Exit(syncRoot);
                }
            }

            /// <summary>
            /// Does nothing when the runner is not running, so Configure can call it on every
            /// runner. If Shutdown throws, the flag stays true.
            /// </summary>
            public void Stop()
            {
                Monitor.Enter(syncRoot);
                try
                {
                    if (!running)
                        return;
                    Daemon.Shutdown();
                    running = false;
                }
                finally
                {
                    Monitor.Exit(syncRoot);
                }
            }

            public bool IsRunning()
            {
                Monitor.Enter(syncRoot);
                try
                {
                    return running;
                }
                finally
                {
                    Monitor.Exit(syncRoot);
                }
            }
        }

        internal sealed class UserEntry
        {
            public string Username;
            public string Password;
            public bool IsAdmin;
        }

        private static class DaemonFactory
        {
            /// <summary>
            /// Enabled settings give a logger with the configured log mode plus a file listener
            /// that uses the log file and rotation. Disabled settings give a logger with only a
            /// category and no writer.
            /// </summary>
            public static TraceDaemonLogger CreateLogger(SQLBrokerLogInfo logInfo, string category, string name)
            {
                TraceDaemonLogger logger;
                if (logInfo.Enabled)
                {
                    DaemonTraceListener writer;
                    logger = new TraceDaemonLogger(category, logInfo.LogMode);
                    writer = new DaemonTraceListener(name, logInfo.LogFile, logInfo.LogRotation);
                    logger.AddListener(writer);
                }
                else
                {
                    logger = new TraceDaemonLogger(category);
                }
                return logger;
            }

            /// <summary>
            /// Copies host, port, credentials and timeout onto a new tunnel. The reconnect count
            /// and interval are passed as config entries only when AutoReconnect is set.
            /// </summary>
            public static ReverseTunnelClient CreateSshTunnel(SQLBrokerSSHGatewayInfo sshInfo, TraceDaemonLogger logger, JavaArrayList<ServiceRunner> services)
            {
                ReverseTunnelClient tunnel = new ReverseTunnelClient(logger);
                tunnel.SetSSHHost(sshInfo.Host);
                tunnel.SetSSHPort(sshInfo.Port);
                tunnel.SetSSHUser(sshInfo.Username);
                tunnel.SetSSHPassword(sshInfo.Password);
                tunnel.SetTimeout(sshInfo.Timeout);
                if (sshInfo.AutoReconnect)
                {
                    tunnel.Config(ResponseParser.DecodeStringAlternate(2, 333554891, '3'));
                    tunnel.Config(ReturnValueCommand.DecodeTableEntry(1079323685, 6, 3, 15L));
                    tunnel.Config(SQLBrokerSettingsBuilder.Concat2<object, object>(DaemonDataSourceFactory.ResolveName('h', 2, 1485161551, typeof(DefaultFormatter)), (object)sshInfo.ReconnectCount, '˃', 657));
                    tunnel.Config(SQLBrokerSettingsBuilder.Concat2<object, object>(ReturnValueCommand.DecodeTableEntry(1079323743, 25, 7, 14L), (object)sshInfo.ReconnectInterval, 'ͳ', 801));
                }
                tunnel.Config(DaemonDataSourceFactory.ResolveName('Í', 8, 1485161654, typeof(CloseCommand)));
                // The client certificate is loaded when one is present and AuthMode is neither 2
                // nor 5.
                if (sshInfo.ClientCertificate != null && sshInfo.AuthMode != 2 && sshInfo.AuthMode != 5)
                {
                    tunnel.SetSSHCert(sshInfo.ClientCertificate.GetStoreType(), sshInfo.ClientCertificate.GetStoreBytes(), sshInfo.ClientCertificate.GetPassword(), sshInfo.ClientCertificate.GetSubjectName());
                }
                // The expected server fingerprint is set on every tunnel.
                tunnel.SetIdentity(sshInfo.SSHServerFingerprint);
                return tunnel;
            }

            /// <summary>
            /// The service type selects between the two daemon kinds. The constructor receives the
            /// runner's previous event handler, which is null on the first start, and a new handler
            /// is then created and set on the daemon.
            /// </summary>
            public static IDaemon CreateDaemon(ServiceRunner runner, SQLBrokerAdvancedInfo advancedInfo, JavaArrayList<UserEntry> users, TraceDaemonLogger logger)
            {
                SQLBrokerServiceInfo serviceInfo = runner.ServiceInfo;
                IDaemon daemon;

                if (Utilities.EqualIgnoreCase(ResponseParser.DecodeStringAlternate(7, 333516964, 'ò'), serviceInfo.ServiceType))
                {
                    daemon = new DaemonService(runner.EventHandler);
                    daemon.SetLogger(logger);
                    ((DaemonService)daemon).GetHost();
                }
                else
                {
                    daemon = new DaemonSession(runner.EventHandler);
                    daemon.SetLogger(logger);
                    ((DaemonSession)daemon).UpdateTimeout();
                }

                runner.EventHandler = new DaemonEventHandler(runner.ServiceName, daemon, logger);
                daemon.SetEventHandler(runner.EventHandler);
                daemon.Config(MelmeTro.Formatters.toitalic.Ⴃ(991494945, 'À', 7), (object)serviceInfo.LocalPort);
                // The idle timeout is configured in minutes and passed in milliseconds, so 5
                // minutes becomes 5 * 60 * 1000 = 300000.
                daemon.Config(ResponseParser.DecodeStringFromTable(8, 851920133, 'â'), (object)(advancedInfo.IdleConnectionTimeout * 60 * 1000));
                daemon.Config(DaemonDataSourceFactory.ResolveName('\u00AD', 8, 1485171895, typeof(KeyBlob)), (object)advancedInfo.MaxConnections);

                // Everything below runs once per database. With no databases, no users, grants or
                // SSL setting are applied. With several, the users are added and the SSL setting
                // is applied again for each one.
                for (int index = 0; index < serviceInfo.Databases.Size(); index++)
                {
                    SQLBrokerDatabaseInfo databaseInfo = (SQLBrokerDatabaseInfo)serviceInfo.Databases.Get(index);
                    IDaemonDSFactory factory = new ADODaemonDSFactory();
                    daemon.RegisterDSFactory(databaseInfo.Driver, factory);
                    daemon.AddDatabase(databaseInfo.GetValidName(), databaseInfo.ConnectionString, databaseInfo.Driver);

                    JavaVector<string> admins = new JavaVector<string>();
                    foreach (UserEntry user in users)
                    {
                        daemon.AddUser(user.Username, user.Password);
                        GrantPrivileges(daemon, user.Username);
                        if (user.IsAdmin)
                            admins.Add(user.Username);
                    }

                    // Explicit privileges go only to non-admin users with a positive value, and
                    // admins get 31 on every database below instead. Privilege entries may name
                    // users that are not in the user list.
                    foreach (SQLBrokerPrivilegeInfo privilege in runner.ServiceInfo.Privileges)
                    {
                        if (!admins.Contains(privilege.Username) && privilege.Privileges > 0)
                            daemon.Grant(databaseInfo.GetValidName(), privilege.Username, privilege.Privileges);
                    }

                    foreach (string admin in admins)
                    {
                        daemon.Grant(databaseInfo.GetValidName(), admin, 31);
                    }

                    // SSL is enabled only when the advanced settings hold a certificate and the
                    // service turns SSL on.
                    if (advancedInfo.SslCertificate != null && serviceInfo.EnableSSL)
                    {
                        daemon.Config(DaemonDataSourceFactory.ResolveName('\u008B', 7, 1485160526, typeof(ExtendedEncoderHolder)), (object)true);
                        daemon.SetSSLCert(advancedInfo.SslCertificate);
                    }
                    else
                    {
                        daemon.Config(DaemonDataSourceFactory.ResolveName('h', 7, 1485160526, typeof(EvdeFen.Functions.FROM_UNIXTIME)), (object)false);
                    }
                }
                return daemon;
            }

            /// <summary>
            /// Grants every privilege in the catalog to the user. The daemon must derive from
            /// AbstractDaemon, or the cast throws InvalidCastException.
            /// </summary>
            public static void GrantPrivileges(IDaemon daemon, string username)
            {
                foreach (Privileges privilege in PrivilegeCatalog.AllPrivileges)
                {
                    ((AbstractDaemon)daemon).GrantAccess(null, username, privilege);
                }
            }
        }
    }
}
