/*
 * Runs a daemon that keeps a started flag, routes named configuration properties to typed setters,
 * builds one client session per accepted socket, and registers data-source factories, functions
 * and default database entries. Start fires the initializing event and connects only while not yet
 * started. Shutdown empties RequestTable, calls DataSourceFactory.Initialize, then the base
 * shutdown, and clears the flag so a later Start runs again. Config options that match no
 * dedicated setter go into settings, and CreateSession reads settings when it builds each
 * session's selector.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Linq;

using nsoftware.IPWorks;
using nsoftware.IPWorksSSH;

using MelmeTro;
using MelmeTro.core;
using MelmeTro.Formatters;

namespace DataAccess
{
    internal sealed class DaemonSession : AbstractDaemon, IDaemon
    {
        /// <summary>
        /// Holds options that no dedicated setter in Config matched; it is built with a
        /// NullListener, so pairs handed to that writer are discarded.
        /// </summary>
        private ConnectionSettings7 settings;
        /// <summary>
        /// Static and assigned once in the static constructor, so every DaemonSession instance
        /// passes the same lock object to the base constructor.
        /// </summary>
        private static object syncRoot;
        private FormatterStateHolder.ConnectionStateFlags state = new FormatterStateHolder.ConnectionStateFlags();

        static DaemonSession()
        {
            // Runs once per type, before any instance constructor, so syncRoot is set before the
            // base constructor receives it.
            QueryNormalizer2.RegisterResourceResolver();
            syncRoot = new object();
        }

        // Constructors
        public DaemonSession(object a)
            : base(MelmeTro.core.MIMEPart.DecodeString(null, 6, '«', 278969604), a, DaemonSession.syncRoot)
        {
            settings = new ConnectionSettings7(new NullListener());
        }
        public void Start()
        {
            // Guards the initializing event and Connect(true) so they run only on the first call
            // after construction or after Shutdown.
            if (!state.Started)
            {
                if (CloudEvents != null)
                    CloudEvents.FireInitializing();
                Connect(true);
            }

            // Set even when already true, so repeated calls to Start leave the state unchanged and
            // do nothing else.
            state.Started = true;
        }
        public void Shutdown()
        {
            // Each key is removed from RequestTable while its enumeration is walked, and the
            // removed value is cast to MySqlSession before GetCount is called on it.
            object obj = RequestTable.Keys();

            MelmeTro.core.j2cs.JavaEnumeration javaEnumeration = obj as MelmeTro.core.j2cs.JavaEnumeration;
            while (javaEnumeration.HasMoreElements())
            {
                string key = (string)javaEnumeration.NextElement();
                MySqlSession connection = (MySqlSession)RequestTable.Remove(key);
                connection.GetCount();
            }

            // A failure here is logged at error level instead of thrown, so base.Shutdown and the
            // reset of Started still run.
            try
            {
                DataSourceFactory.Initialize();
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevels.logERROR, null, Utilities.GetExceptionMessage(ex));
            }

            base.Shutdown();

            // Cleared last, so a following Start fires the initializing event and connects again.
            state.Started = false;
        }
        public void Disconnect(string username) {
            CloseSession(username);
        }
        public void Config(string prptype, object prpvalue)
        {
            // The branches are tried in order and the first case-insensitive name match wins. Each
            // branch casts prpvalue directly, so a value of the wrong type throws
            // InvalidCastException, and a null value given for an int or bool setting throws as
            // well.
            if (Utilities.EqualIgnoreCase(MelmeTro.Formatters.toitalic.DecodeString(991494944, 'i', 6), prptype))
                SetIndex((int)prpvalue);

            else if (Utilities.EqualIgnoreCase(ResponseParser.DecodeStringAlternate(2, 333519489, '9'), prptype))
                SetSSLCert((Certificate)prpvalue);

            else if (Utilities.EqualIgnoreCase(MelmeTro.Formatters.toitalic.DecodeString(991494966, 'Æ', 0), prptype))
                 SetSSLAuthenticateClients((bool)prpvalue);

            else if (Utilities.EqualIgnoreCase(nsoftware.IPWorks.ECertMgr.DecodeString(11, 7, 675265054), prptype))
                SetKeepAlive((bool)prpvalue);

            else if (Utilities.EqualIgnoreCase(ResponseParser.DecodeStringFromTable(4, 851920137, '\u0094'), prptype))
            {
                // Setting the keep-alive time also turns keep-alive on, so callers need not set
                // both.
                SetKeepAliveTime((int)prpvalue);
                SetKeepAlive(true);
            }

            else if (Utilities.EqualIgnoreCase(StringResolver.DecodeString(6L, null, 994137935, 1), prptype))
                SetKeepAliveInterval((int)prpvalue);

            else if (Utilities.EqualIgnoreCase(DaemonDataSourceFactory.ResolveName('\u008C', 8, 1485171895, typeof(ConfigParser)), prptype))
                SetMaxConnections((int)prpvalue);

            else if (Utilities.EqualIgnoreCase(MelmeTro.core.MIMEPart.DecodeString(null, 8, '~', 278937980), prptype))
                SetIdleTimeout(Utilities.GetValueAsLong(ObjectHelper.Unwrap<object>(prpvalue, 829, '\u030A'), 7200000L));

            else if (Utilities.EqualIgnoreCase(ReturnValueCommand.DecodeTableEntry(1079432676, 24, 3, 13L), prptype))
                this.SetSessionTimeout(Utilities.GetValueAsLong(ObjectHelper.Unwrap<object>(prpvalue, 288, '\u0117'), 10000L));

            else if (Utilities.EqualIgnoreCase(prptype, ConnectionOption.DecodeString(13, 1116058052, 5)))
                SetStatus((int)prpvalue);

            else if (Utilities.EqualIgnoreCase(prptype, ConnectionOption.DecodeString(14, 1116058096, 0)))
                SetBufferLimit((int)prpvalue);

            else if (Utilities.EqualIgnoreCase(prptype, ConnectionOption.DecodeString(6, 1116058092, 8)))
                this.SetBufferSize2((int)prpvalue);

            else if (Utilities.EqualIgnoreCase(prptype, ConnectionOption.DecodeString(6, 1116065296, 4)))
                SetSslKeyFile((string)prpvalue);

            else if (Utilities.EqualIgnoreCase(prptype, ConnectionOption.DecodeString(10, 1116051466, 6)))
                SetCount((int)prpvalue);

            else if (Utilities.EqualIgnoreCase(prptype, ConnectionOption.DecodeString(5, 1116065295, 1)))
                SetSslCipherSuites((string)prpvalue);

            else if (Utilities.EqualIgnoreCase(prptype, ConnectionOption.DecodeString(12, 1116065340, 0)))
                SetSslProtocols((int)prpvalue);

            else if (Utilities.EqualIgnoreCase(prptype, ConnectionOption.DecodeString(9, 1116065323, 4)))
                SetIpBlockingEnabled((bool)prpvalue);

            else if (settings.HasValue(prptype) && prpvalue != null)
                settings.SetValue(prptype, SubExpressionWrapper.ToText<object>(prpvalue, '¾', 253));

            else
            {
                // Reached when no name matched, or when settings knows the name but prpvalue is
                // null. The name, a resolved separator and the value are joined into one string
                // for the base class to parse, and string.Concat renders a null value as empty
                // text.
                base.ReadSettingValue(new ConfigSetting(string.Concat(prptype, ResponseParser.DecodeStringAlternate(2, 333513745, 'õ'), prpvalue)));
            }
        }
        /// <summary>
        /// Returns without error when prptype matches any of five resolved names: four checks
        /// return early, and the fifth throws only on a mismatch. Any other name raises
        /// MIRORELException with a localized message built from prpvalue.
        /// </summary>
        public void CheckEdition(string prptype, string prpvalue)
        {
            if (SmpSessionTable.KeysEqual<string, string>(ConnectionOption.DecodeString(12, 1116065370, 1), prptype, '=', 'S'))
                return;

            if (SmpSessionTable.KeysEqual<string, string>(MelmeTro.Formatters.toitalic.DecodeString(991495001, '¶', 8), prptype, 'ʅ', '˫'))
                return;

            if (SmpSessionTable.KeysEqual<string, string>(ResponseParser.DecodeStringFromTable(0, 851934625, 'ô'), prptype, '˒', 'ʼ'))
                return;

            if (SmpSessionTable.KeysEqual<string, string>(DaemonDataSourceFactory.ResolveName('ç', 7, 1485164290, typeof(nsoftware.IPWorksEncrypt.IEJWSEvents)), prptype, 'ɋ', 'ȥ'))
                return;

            if (!SmpSessionTable.KeysEqual<string, string>(StringResolver.DecodeString(5L, null, 994096937, 7), prptype, '\u009A', 'ô'))
                        throw new MIRORELException(
                            StringResolver.DecodeString(6L, null, 994096929, 4),
                            MySQL.Core.MySqlExceptions.LocalizedMessage(
                                ResponseParser.DecodeStringFromTable(3, 851935021, '@'), new object[] { prpvalue }
                            )
                        );
        }
        /// <summary>
        /// Each accepted socket gets its own ClientSession, bound to this daemon, the remote
        /// address, the logger and the factory.
        /// </summary>
        protected internal override BufferedDataStream CreateSession(Socket sock, string addr)
        {
            ClientSession clientSession = new ClientSession(this, sock, addr, Logger, DataSourceFactory);
            // The selector bundles two flags read from settings, settings.Clone(), the event sink
            // and Accounts, and ConfigureContext applies it before the session is returned.
            object selector = new SessionSelector()
            {
                IsPrimary = settings.GetBool(ConnectionSettings7.ColumnEncryptionKey, true),
                IsFallback = settings.GetBool(ConnectionSettings7.TransactionBindingKey, false),
                PrimarySession = settings.Clone(),
                EventSink = CloudEvents,
                DataModel = Accounts
            };
            MySqlSession session = clientSession;
            session.ConfigureContext(selector as SessionSelector);
            // The as cast yields null rather than throwing if the session is not a
            // BufferedDataStream.
            return session as BufferedDataStream;
        }

        /// <summary>
        /// Received data is forwarded only when an Events object exists; otherwise it is dropped.
        /// </summary>
        public void OnReceived(string s, byte[] data)
        {
            if (Events != null)
                Events.FireReceived(s, data);
        }
        /// <summary>
        /// Sent data is forwarded the same way, only when Events is set.
        /// </summary>
        public void OnSent(string s, byte[] data)
        {
            if (Events != null)
                Events.FireSent(s, data);
        }

        /// <summary>
        /// Registers one named factory and four functions, each given this daemon, before ensuring
        /// the database entries below exist.
        /// </summary>
        public void UpdateTimeout()
        {
            DataSourceFactory.RegisterFactory(ResponseParser.DecodeStringFromTable(7, 851934728, '\u0011'), new DaemonDataSourceFactory(Accounts, Logger));
            DataSourceFactory.RegisterFunction(new DatabaseNameFunction(this));
            DataSourceFactory.RegisterFunction(new CurrentDatabaseFunction(this));
            DataSourceFactory.RegisterFunction(new TimeZoneOffsetFunction(this));
            DataSourceFactory.RegisterFunction(new DateDifferenceFunction(this));

            // The entry is created only when the lookup finds nothing, so calling this again adds
            // no duplicate.
            if (Accounts.GetDatabase(TDS.Core.TDS_Token.DecodeCachedString(typeof(FeedParser), 7, 1094169710)) == null)
            {
                NullDbInfo dbInfo = new NullDbInfo();
                try
                {
                    // If the factory fails, the exception is rethrown with its message and
                    // original as inner exception, and the entry is not added to Accounts.
                    dbInfo.SetDataSource(DataSourceFactory.CreateDataSource(dbInfo));
                }
                catch (Exception ex)
                {
                    throw new Exception(Utilities.GetExceptionMessage(ex), ex);
                }
                Accounts.AddDatabase(dbInfo);
            }

            // The second entry gets no new data source; it reuses the one returned by
            // GetDataSource on a database fetched from Accounts.
            if (Accounts.GetDatabase(ReturnValueCommand.DecodeTableEntry(1079457279, 9, 3, 9L)) == null)
            {
                NullDbInfo aliasInfo = new NullDbInfo(ReturnValueCommand.DecodeTableEntry(1079457278, 12, 2, 0L));
                aliasInfo.SetDataSource(Accounts.GetDatabase(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.isdigit), 7, 1094169710)).GetDataSource());
                Accounts.AddDatabase(aliasInfo);
            }
        }

        /// <summary>
        /// Implements IPairWriter with an empty WritePair, so anything written through it is
        /// ignored.
        /// </summary>
        internal sealed class NullListener : IPairWriter
        {
            static NullListener()
            {
                QueryNormalizer2.RegisterResourceResolver();
            }

            public NullListener()
            {
            }

            public void WritePair(string a, string b)
            {
            }
        }
    }
}
