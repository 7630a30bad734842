using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using TDS.Core;
using Array = System.Array;
using Exception = System.Exception;
using NotSupportedException = System.NotSupportedException;
using Thread = System.Threading.Thread;

namespace DataAccess
{
    /// <summary>
    /// Socket server class for TDS Sql server protocol. 
    /// </summary>
	internal sealed class DaemonService : AbstractDaemon, IDaemon
    {
        static int idindex = 1;
        static object synclock = new object();
     
		public static TDSSDialect Dialect = new TDSSDialect();

        TimeZoneOffsetFunction.OffsetState serverState;

        /// <summary>
        /// Built as DaemonSession is, named by the service type DaemonManager makes it for; the
        /// shared server state that Config sets and each new session copies starts empty.
        /// </summary>
        public DaemonService(object a)
            : base(ResponseParser.DecodeStringAlternate(7, 333516964, 'ò'), a, DaemonService.synclock)
        {
            serverState.Offset = new ConnectionInfo2();
        }

        #region IDaemon Members

        public void Start()
        {
            // Start has an effect only once; the flag is set only after Connect returns, so if
            // Connect throws, a later Start call tries again.
            if(!serverState.IsSet)
            {
                if(CloudEvents != null)
                {
                    CloudEvents.FireInitializing();
                }
                Connect(true);
                serverState.IsSet = true;
            }
        }

        public void Shutdown()
        {
            JavaEnumeration e = (JavaEnumeration)RequestTable.Keys();
            string        s;
            TdsSession    t;

            // Each session is taken out of RequestTable before it is handled, so a session is
            // processed once even if it would otherwise disconnect itself during shutdown.
            while(e.HasMoreElements())
            {
                s = (string)e.NextElement();
                t = (TdsSession)RequestTable.Remove(s);
                t.Shutdown();
            }

            // A failure while shutting down data sources is only logged, so base.Shutdown still
            // runs.
            try
            {
                DataSourceFactory.Initialize();
            }
            catch(Exception ex)
            {
                Logger.Log(0, null, Utilities.GetExceptionMessage(ex));
            }
            base.Shutdown();
        }

        public void Disconnect(string id)
        {
            CloseSession(id);
        }
        
        #endregion

        #region Config

        /// <summary>
        /// Setting names are matched without regard to case. Any name not listed here is passed to
        /// the base class as a single combined setting string.
        /// </summary>
        public void Config(string ph, object pa)
        {
            if(Utilities.EqualIgnoreCase(ph, "SQLSERVERTARGETENGINE"))
            {
                serverState.Offset.Server = (string)pa;
            }
            else if(Utilities.EqualIgnoreCase(ph, "PORT"))
            {
                // Most branches cast pa directly, so a value of the wrong type throws
                // InvalidCastException rather than being converted.
                SetIndex((int)pa);
            }
            else if(Utilities.EqualIgnoreCase(ph, "KEEPALIVETIME"))
            {
                SetKeepAliveTime((int)pa);
            }
            else if(Utilities.EqualIgnoreCase(ph, "MAXCONNECTIONS"))
            {
                SetMaxConnections((int)pa);
            }
            else if(Utilities.EqualIgnoreCase(ph, "IDLESESSIONTIMEOUT"))
            {
                // When the value cannot be read as a number, the defaults used are 7200000 ms (two
                // hours) for the idle timeout and 10000 for the session timeout.
                SetIdleTimeout(Utilities.GetValueAsLong(pa, 7200000L));
            }
            else if(Utilities.EqualIgnoreCase(ph, "PACKETSIZE"))
            {
                SetSessionTimeout(Utilities.GetValueAsLong(pa, 10000L));
            }
            else if(Utilities.EqualIgnoreCase(ph, ConnectionOption.DecodeString(15, 1116058049, 0)))
            {
                SetStatus((int)pa);
            }
            else if(Utilities.EqualIgnoreCase(ph, ConnectionOption.DecodeString(10, 1116058104, 8)))
            {
                SetBufferLimit((int)pa);
            }
            else if(Utilities.EqualIgnoreCase(ph, ConnectionOption.DecodeString(14, 1116058085, 1)))
            {
                SetBufferSize2((int)pa);
            }
            else if(Utilities.EqualIgnoreCase(ph, DaemonDataSourceFactory.ResolveName('E', 2, 1485160537, typeof(SqlBrokerServiceManager.ServiceEntry))))
            {
                TdsVariables.Set(ReturnValueCommand.DecodeTableEntry(1079323203, 12, 0, 10L), (bool)pa);
            }
            else if(Utilities.EqualIgnoreCase(ph, DaemonDataSourceFactory.ResolveName('\u0001', 3, 1485160522, typeof(SessionPair))))
            {
                TdsVariables.Set(ConnectionOption.DecodeString(6, 1116064339, 0), (bool)pa);
            }
            else if(Utilities.EqualIgnoreCase(ph, ConnectionOption.DecodeString(15, 1116065299, 7)))
            {
                SetSslKeyFile((string)pa);
            }
            else if(Utilities.EqualIgnoreCase(ph, ConnectionOption.DecodeString(9, 1116051469, 1)))
            {
                SetCount((int)pa);
            }
            else if(Utilities.EqualIgnoreCase(ph, ConnectionOption.SSLCIPHERSUITES))
            {
                SetSslCipherSuites((string)pa); 
            }
            else if(Utilities.EqualIgnoreCase(ph, ConnectionOption.SSLPROTOCOLS))
            {
                SetSslProtocols((int)pa); 
            }
            else if (Utilities.EqualIgnoreCase(ph, ConnectionOption.USECLOUDAUTHHASH))
            {
                SetIpBlockingEnabled((bool)pa);
            }
            else
            {
                base.ReadSettingValue(new ConfigSetting(ph + ResponseParser.DecodeStringAlternate(5, 333513750, 'é') + pa));
            }
        }
        #endregion



        public void DoEvents()
        {
            GetCount();
        }

        public void Grant(string db, string user, int rights)
        {
            DbInfoBase dib = null;
            // An unknown database is ignored without error, and no rights are granted.
            dib = Accounts.GetDatabase(db)as DbInfoBase;
            if(dib != null)
            {
                (dib as DbInfoBase).Grant(user, rights);
            }
        }

        public void CheckEdition(string fn, string c)
        {
            // These four function names are always allowed; any other name makes this method
            // throw, with c passed into the message.
            if(Utilities.EqualIgnoreCase("RSXCONN", fn) || Utilities.EqualIgnoreCase("rsbread", fn) || Utilities.EqualIgnoreCase("RSBENCRYPT", fn) || Utilities.EqualIgnoreCase("RSBDECRYPT", fn))
            {
                return;
            }
            string tolower = ("TDSP")as string;
            string e = Remote.Common.RemoteExceptions.LocalizedMessage("BLOCKED_FUNCTION", new object[] {});
			object[] f = new object[ 1];
            f[0] = c;
            throw Remote.Common.RemoteExceptions.Exception(tolower, e, f);
        }

        protected internal override BufferedDataStream CreateSession(System.Net.Sockets.Socket s, string id)
        {
            TdsSession t;
            ConnectionInfo d;
            ConnectionInfo2 ssq;

            // The session is put into RequestTable before its context is set, so Shutdown or
            // Disconnect can reach a session whose context is still being built.
            t = new TdsSession(this, s, id, Logger);
            RequestTable.Put(id, t);
            d = new ConnectionInfo();
            d.HostName = NetworkHelper.GetString();
            d.ProtocolName = StringTable.UpsertToken;
            d.Daemon = this;
			// Every new session starts on the 2012 protocol version with a 4096-byte packet size,
			// whatever PACKETSIZE was configured to.
			d.Uptime = TDSProtocol.TDS_VERSION_SQLSVR_2012;
            d.PacketSize = 4096;

            // Server, Timeout and Status are copied from the shared server state each time a
            // session opens, so a Config call affects only sessions opened after it.
            ssq = IsTransportReady();
            d.ProgramName = ssq.Server;
            d.ProgramVersion = ssq.Timeout;

            d.ProgramSubBuild = ssq.Status;
            d.Variables = this.OpenFile();
            d.LoginTime = MIRORELDateTime.Now();
            d.Settings = new TDSSettings();
            d.SessionVariables = new TDSVariables();
            d.SessionId = UpdateTimeout();
            d.Variables.Set(ReturnValueCommand.DecodeTableEntry(1079323259, 11, 8, 10L), d.SessionId);
            d.ConnectionId = id;
            d.DaemonEvents = CloudEvents;
            d.DataModel = Accounts;
            t.SetContext(d);
            return t;
        }

        public TDSVariables OpenFile()
        {
            return (TDSVariables)base.TdsVariables;
        }

        public ConnectionInfo2 IsTransportReady()
        {
            return (ConnectionInfo2)serverState.Offset;
        }

        /// <summary>
        /// Session ids wrap back to 1 once the counter reaches 65535, so 0 is never handed out;
        /// 65534 is followed by 1. The counter is static and read without taking synclock, so
        /// concurrent callers can receive the same id.
        /// </summary>
        public static short UpdateTimeout()
        {
            short           id;

            if(idindex == 65535)
            {
                idindex = 1;
            }

            // The mask keeps only the low 16 bits, and the cast to short makes values above 32767
            // negative; for example 40000 becomes -25536.
            id = (short)(65535 & idindex++);
            return id;
        }

        public void GetHost()
        {
            DbInfoBase          primary, secondary;
            DaemonDataSource    source = null;

            // Built-in functions are registered before the lookups below, which search for them by
            // name.
            FunctionBase.RegisterFunctions(this);
            primary = new NullDbInfo(StringTable.UpsertToken);
            secondary = new NullDbInfo(StringTable.ItalicMarker);

            // If the data source cannot be opened, the failure is logged and both databases are
            // still registered with a null data source.
            try
            {
                source = new DaemonDataSource2(new DataSourceRegistry(), null, Logger);
                source.Open();
            }
            catch(Exception ex)
            {
                Logger.Log(0, null, Utilities.GetExceptionMessage(ex));
            }

            if(source != null)
            {
                source.RegisterFunction(FunctionBase.Find(ResponseParser.DecodeStringFromTable(6, 851927197, '8')));
                source.RegisterFunction(FunctionBase.Find(ResponseParser.DecodeStringFromTable(6, 851927213, '2')));
                source.RegisterFunction(new CheckedStateFunction(this));
            }

            primary.SetDataSource(source);
            secondary.SetDataSource(source);
            Accounts.AddDatabase(primary);
            Accounts.AddDatabase(secondary);
        }
    }
}
