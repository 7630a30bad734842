using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using System.Data;

using System.Resources;
using Microsoft.Win32;
using System.Text;
using System.Runtime.Remoting;
using System.Runtime.InteropServices;
using System.Management;
using DataAccess;
using Community.CsharpSqlite;
using System.Security.Authentication;

using MelmeTro.core;
using MelmeTro.core.j2cs;
using EvdeFen.Sql;

namespace MelmeTro
{
    namespace core
    {
        /// <summary>
        /// Base engine that runs scripts, URLs and operations against one process-wide
        /// ConnectionSession, passing inputs, outputs, HTTP and proxy settings to the context and
        /// keeping the last results.
        /// </summary>
        public abstract partial class CRSBEngine : IDisposable
        { 
            public const int MELMETRO_SERVER = 1;
            public const int MELMETRO_DESKTOP = 2;
            public const int MELMETRO_OFFICE_ADDIN = 3;
            public const int MELMETRO_CONSOLE = 4;
            public const int MELMETRO_REDDOG = 6;
            public const int MELMETRO_APPS = 7;
            public const int MELMETRO_PROVIDER = 8;
            public const string LICENSE_CERT = 
              "-----BEGIN CERTIFICATE-----\r\n" + 
  "MIIDrjCCAxegAwIBAgIJAI3A16VCSor3MA0GCSqGSIb3DQEBBQUAMIGXMQswCQYD\r\n" + 
  "VQQGEwJVUzEXMBUGA1UECBMOTm9ydGggQ2Fyb2xpbmExDzANBgNVBAcTBkR1cmhh\r\n" + 
  "bTEUMBIGA1UEChMLUlNTQnVzIEluYy4xDjAMBgNVBAsTBVNhbGVzMRcwFQYDVQQD\r\n" + 
  "Ew5TYWxlcyAtIFJTU0J1czEfMB0GCSqGSIb3DQEJARYQc2FsZXNAcnNzYnVzLmNv\r\n" + 
  "bTAeFw0xMTA0MDQxNjAzMDZaFw0yMTA0MDExNjAzMDZaMIGXMQswCQYDVQQGEwJV\r\n" + 
  "UzEXMBUGA1UECBMOTm9ydGggQ2Fyb2xpbmExDzANBgNVBAcTBkR1cmhhbTEUMBIG\r\n" + 
  "A1UEChMLUlNTQnVzIEluYy4xDjAMBgNVBAsTBVNhbGVzMRcwFQYDVQQDEw5TYWxl\r\n" + 
  "cyAtIFJTU0J1czEfMB0GCSqGSIb3DQEJARYQc2FsZXNAcnNzYnVzLmNvbTCBnzAN\r\n" + 
  "BgkqhkiG9w0BAQEFAAOBjQAwgYkCgYEAnOkNJhKqdSLIeqAddgSeBbzpUv0aKC71\r\n" + 
  "SIjaTgFqQVgYKXXRXbGpLBuC2ZUjdPzBMXXkaLYJ9LPe3PcwsnH3SKv9qsDiLjZ1\r\n" + 
  "SCxcYeksz7Y/z4oN2fUtLtmn0TCox8IG10A2o/JIW3ctPJL8oBX0KuY1jEQE+eU4\r\n" + 
  "zq7RHBsjM7UCAwEAAaOB/zCB/DAdBgNVHQ4EFgQULLKAEYGsG8G89FnGlt4HJuZj\r\n" + 
  "7cowgcwGA1UdIwSBxDCBwYAULLKAEYGsG8G89FnGlt4HJuZj7cqhgZ2kgZowgZcx\r\n" + 
  "CzAJBgNVBAYTAlVTMRcwFQYDVQQIEw5Ob3J0aCBDYXJvbGluYTEPMA0GA1UEBxMG\r\n" + 
  "RHVyaGFtMRQwEgYDVQQKEwtSU1NCdXMgSW5jLjEOMAwGA1UECxMFU2FsZXMxFzAV\r\n" + 
  "BgNVBAMTDlNhbGVzIC0gUlNTQnVzMR8wHQYJKoZIhvcNAQkBFhBzYWxlc0Byc3Ni\r\n" + 
  "dXMuY29tggkAjcDXpUJKivcwDAYDVR0TBAUwAwEB/zANBgkqhkiG9w0BAQUFAAOB\r\n" + 
  "gQA4gUFbuEQyBnHn/At8b3dzRjXTzNL39TRDZKQi13O6FlxJ2eMcOSwcz1I0umSO\r\n" + 
  "QYjZI6l2PiX8bwuc0yCTZxZto4GtTbedmlonmgOVFVDMJH64lnxaFw65tgBc4rNb\r\n" + 
  "P1IrQphk65DgPuTprCmOEkIwB86MqcrWFT8uZpE2sGsvng==\r\n" + 
  "-----END CERTIFICATE-----";


            /// <summary>
            /// Rebuilt by Reset; most setters cast it to FeedContext2, so a context of another type
            /// makes them throw InvalidCastException.
            /// </summary>
            internal MIRORELContext Context;
            /// <summary>
            /// Static and shared by all instances; it stays null until the first constructor runs
            /// EnsureSession.
            /// </summary>
            private static ConnectionSession m_session = null;
            private MelmeTro.core.j2cs.JavaVector m_outputs;
            private BodyFilter.ProbeState m_state;

            void EnsureSession(string appRoot, string appBin) 
            {
                // Fast path: once the static session exists it is reused by every engine instance
                // in the process, so later appRoot and appBin arguments are ignored.
                if (m_session != null)
                    return;

                // The lock key is the string returned here; only callers that lock the same string
                // instance are kept out of the block.
                string lockName = MIMEPart.DecodeString(null, 4, 'Ç', 278929044);
                lock (lockName)
                {
                    // Second check inside the lock, so two threads that both passed the first
                    // check still create only one ConnectionSession.
                    if (m_session == null)
                        m_session = new ConnectionSession(appRoot, appBin);
                }
            }

            static Hashtable jimageMap = null;
            public static bool outputPlatformEncodedStrings = false;

            static string m_nodeId = null;

            public static void SetPlatformEncodedScripts(bool platEncoded)
            {
                usePlatformEncodedScripts = platEncoded;
            }

            public static void SetPlatformEncodedOutput(bool platEncoded)
            {
                outputPlatformEncodedStrings = platEncoded;
            }

            public static void CheckLicence()
            {
            }

            /// <summary>
            /// Builds a set that starts with no permissions and adds only unrestricted socket, DNS
            /// and web access; libdir is not used.
            /// </summary>
            public static PermissionSet GetPermitOnlyPermissionSet(string libdir)
            {
                PermissionSet pset = null;
                pset = new PermissionSet(PermissionState.None);
                SocketPermission permission = new SocketPermission(PermissionState.Unrestricted);
                pset.AddPermission(permission);
                DnsPermission dp = new DnsPermission(PermissionState.Unrestricted);
                pset.AddPermission(dp);
                WebPermission wp = new WebPermission(PermissionState.Unrestricted);
                pset.AddPermission(wp);

                return pset;
            }

            /// <summary>
            /// Parameterless form: the root path comes from a decoded string and appBin is null, so
            /// it only has effect when this call creates the session.
            /// </summary>
            public CRSBEngine()
            {
                Context = null;

                m_state = new BodyFilter.ProbeState();
                m_state.Operations = null;
                // Every constructor starts with the provider build type; only the four-argument
                // form replaces it.
                m_state.Position = MELMETRO_PROVIDER;
                m_outputs = null;
                m_state.Done = false;

                Object appRoot;

                appRoot = TDS.Core.TDS_Token.DecodeCachedString(typeof(ModuleLoader2), 6, 1094158632);
                EnsureSession((System.String)appRoot, null);
                // Operations is still null here, so this context has no known operations.
                Context = m_session.CreateContext(new FeedSession(null), null, null, m_state.Operations, m_state.Position);
            }

            public static string GetNodeID()
            {
                Object l = ResponseParser.DecodeStringAlternate(0, 333513042, 'T');
                return (string)l;
            }

            public CRSBEngine(string appRoot, string appBin)
            : this(appRoot, appBin, null)
            {

            }

            public CRSBEngine(string appRoot, string appBin, MIRORELKnownOperations knownOperations)
            {
                Context = null;

                m_state = new BodyFilter.ProbeState();
                m_state.Operations = null;
                m_state.Position = MELMETRO_PROVIDER;
                m_outputs = null;
                m_state.Done = false;

                EnsureSession(appRoot, appBin);

                // The operations are stored before the context is built so that Reset and
                // CreateContext later build contexts with the same list.
                m_state.Operations = knownOperations;
                Context = m_session.CreateContext(new FeedSession(null), null, null, knownOperations, m_state.Position);
            }

            public CRSBEngine(string appRoot, string appBin, MIRORELKnownOperations knownOperations, int engineBuildType)
            {
                Context = null;

                m_state = new BodyFilter.ProbeState();
                m_state.Operations = null;
                m_state.Position = MELMETRO_PROVIDER;
                m_outputs = null;
                m_state.Done = false;

                // Set before the context is created, because CreateContext takes the build type;
                // an MELMETRO_CONSOLE value also makes error handling clear the password.
                m_state.Position = engineBuildType;
                EnsureSession(appRoot, appBin);

                m_state.Operations = knownOperations;
                Context = m_session.CreateContext(new FeedSession(null), null, null, knownOperations, m_state.Position);
            }

            /// <summary>
            /// Registers canned results for op in static collections, so the simulation reaches
            /// every engine in the process until ClearSimulatedOperations runs.
            /// </summary>
            public static void SimulateOperation(MIRORELOperation op, MIRORELItem[] results)
            {
                ConnectionSession.RegisterItems(op, results);
            }

            public static void SimulateOperation(MIRORELOperation op, MIRORELItem result)
            {
                // A null result is passed on as a null array, not as an array holding one null, so
                // "no result" and "one result" stay distinct.
                MIRORELItem[] todo = null;
                if (result != null)
                {
                    todo = new MIRORELItem[1];
                    todo[0] = result;
                }

                SimulateOperation(op, todo);
            }

            public static void SimulateOperation(MIRORELOperation op)
            {
                // The cast picks the array overload; a bare null would be ambiguous between the
                // two overloads.
                SimulateOperation(op, (MIRORELItem[])null);
            }

            public static MIRORELItem GetSimulatedOpInput(MIRORELOperation op)
            {
                Object ou = ConnectionSession.FindItemByOperation(op);
                // Returns null when the stored object is missing or is not an MIRORELItem.
                return ou as MIRORELItem;
            }

            public void Reset()
            {
                // Gives a fresh context with the same operations and build type and drops the last
                // results, so GetLastResult returns null until the next run.
                if (m_state != null)
                {
                    Context = m_session.CreateContext(new FeedSession(null), null, null, m_state.Operations, m_state.Position);
                    m_outputs = null;
                }
            }

            public MIRORELContext CreateContext()
            {
                Object ou = null;

                // Builds a separate context without touching Context or m_outputs.
                ou = m_session.CreateContext(new FeedSession(null), null, null, m_state.Operations, m_state.Position);
                return ou as MIRORELContext;
            }

            public static void ClearSimulatedOperations()
            {
                // Clears every simulated operation, including those registered by other engine
                // instances.
                ConnectionSession.InitializeCollections();
            }

            public MIRORELContext GetContext()
            {
                Object ou = null;

                ou = Context;
                return ou as MIRORELContext;
            }

            public MIRORELItem GetOutputItem()
            {
                Object p = null;

                p = Context.GetOutputItem();
                return p as MIRORELItem;
            }

            public void SetEngineOption(string name, String value)
            {
                Object ctx = null;
                bool b = false;

                // The option name is lower-cased before the compare, so the match ignores case;
                // any other name is silently ignored.
                ctx = ((FeedContext2)Context).GetConnection().ResultState;

                b = name.ToLower().Equals(nsoftware.IPWorks.ECertMgr.DecodeString(0, 6, 675227441));
                if (b)
                {
                    ((ConnectionSettings3)ctx).ReadOnly = MIRORELUtils.GetAsBool(value);
                }
            }

            public void SetOutput(MIRORELItem item)
            {
                Object ctx = null;

                ctx = ((FeedContext2)Context).GetConnection();
                ((FeedContext)ctx).ReturnOperation(((VectorMirorelItem)item).GetVectorItem());
            }

            public void SetAuthToken(string token)
            {
                Object ctx = ((FeedContext2)Context).GetConnection();
                ((FeedContext)ctx).ResultState.Token = token;
            }

            public void SetInput(Hashtable args)
            {
                ConnectionSession.PopulateContext(Context, args);
            }

            public void SetInput(MIRORELItem args)
            {
                ConnectionSession.AddItemToContext(Context, args);
            }

            public MIRORELItem GetInputItem()
            {
                Object li = Context.GetInputItem();
                return li as MIRORELItem;
            }

            public MIRORELItem GetMetaItem()
            {
                Object li = Context.GetMetaItem();
                return (MIRORELItem)li;
            }

            public MIRORELItem CreateItem()
            {
                Object ji = null;

                ji = Context.CreateItem();
                return (MIRORELItem)ji;
            }

            /// <summary>
            /// Parses the text into a new ConfigNode and marks the item dirty so it counts as
            /// changed.
            /// </summary>
            static public MIRORELItem CreateItem(string text)
            {
                Object res = null;
                Object bl = null;
                Object boItem = null;

                bl = new ConfigNode();

                boItem = new XmlSaxHandler();
                ((XmlSaxHandler)boItem).ProcessDocument((ConfigNode)bl, text);

                res = new VectorMirorelItem((ConfigNode)bl);
                ((VectorMirorelItem)res).SetDirty(true);
  
                return (MIRORELItem)res;
            }

            public void SetResponseStream(System.IO.Stream outputStream)
            {
                Object ctx = ((FeedContext2)Context).GetConnection();
                ((FeedContext)ctx).InputStream = (CoreStream)outputStream;
            }

            public void SetResponseCallBack(MIRORELCallback cb)
            {
                Object ctx = ((FeedContext2)Context).GetConnection();
                ((FeedContext)ctx).DiscardSettings(new FeedSession(cb));
            }

            public void SetSpecialItems(MIRORELBasicItem[] ctxitems)
            {
                Object ctx = null;

                ctx = ((FeedContext2)Context).GetConnection();
                ApplySpecialItems(ctx as FeedContext, ctxitems);
            }

            public static String GetAppRoot()
            {
                Object p ;
                // Before any engine is built there is no session, so a decoded default path is
                // returned instead of the session's source path.
                if (m_session != null)
                {
                    p = m_session.GetSourcePath();
                }
                else
                {
                    p = ResponseParser.DecodeStringAlternate(0, 333513042, 'Ê');
                }

                return (String)p;
            }

            public void SetHttpParams(HttpClientSettings httpParams)
            {
                Object ctx = null;
                ParserOptions brApi = new ParserOptions();

                ctx = ((FeedContext2)Context).GetConnection();

                // The HTTP request settings are registered only when a url is given; the proxy
                // fields below are applied one by one, and a null field leaves the earlier value
                // in place.
                if (httpParams.url != null)
                {
                    // These values go into ParserOptions properties whose names differ from the
                    // source fields; keep the pairs as they are when editing.
                    brApi.Priority = httpParams.auth;
                    brApi.Link = httpParams.method;
                    brApi.Description = httpParams.password;
                    brApi.Author = httpParams.url;
                    brApi.Timeout = httpParams.timeout;
                    brApi.Title = httpParams.otherHeaders;
                    brApi.Category = httpParams.user;
                    brApi.Guid = httpParams.authtoken;

                    ((FeedContext)ctx).Register(brApi);
                }


                // Each proxy value is kept in a ResultState property of a different name, and code
                // that reads them expects these exact pairs.
                if (httpParams.proxy_server != null)
                {
                    ((FeedContext)ctx).ResultState.LogPath = httpParams.proxy_server;
                }

                if (httpParams.proxy_user != null)
                {
                    ((FeedContext)ctx).ResultState.ErrorMessage = httpParams.proxy_user;

                }

                if (httpParams.proxy_password != null)
                {

                    ((FeedContext)ctx).ResultState.WarningMessage = httpParams.proxy_password;
                }


                if (httpParams.proxy_port != null)
                {

                    ((FeedContext)ctx).ResultState.TempDirectory = httpParams.proxy_port;
                }


                if (httpParams.proxy_type != null)
                {

                    ((FeedContext)ctx).ResultState.SourceFile = httpParams.proxy_type;
                }


                if (httpParams.proxy_auto != null)
                {

                    ((FeedContext)ctx).ResultState.Collation = httpParams.proxy_auto;
                }


                if (httpParams.proxy_authscheme != null)
                {

                    ((FeedContext)ctx).ResultState.Mode = httpParams.proxy_authscheme;
                }


                if (httpParams.proxy_ssl != null)
                {

                    ((FeedContext)ctx).ResultState.Locale = httpParams.proxy_ssl;
                }
            }

            public void SetTemplateStream(System.IO.Stream outputStream)
            {
                Object ctx = ((FeedContext2)Context).GetConnection();
                ((FeedContext)ctx).OutputStream = (CoreStream)outputStream;
            }

            public MIRORELItem[] GetLastResult()
            {
                Object results = null;

                // Null means no Execute or Call has finished since construction or Reset; an empty
                // array means a run finished with no items.
                if (m_outputs == null)
                    return null;

                // Copies into a new array, so callers can change it without affecting m_outputs.
                results = new MIRORELItem[m_outputs.Size()];
                for (int i = 0; i < m_outputs.Size(); i++)
                    ((MIRORELItem[])results)[i] = (MIRORELItem)m_outputs.Get(i);

                return (MIRORELItem[])results;
            }

            /// <summary>
            /// The flag is read before each run; when true the session's result buffer is set up so
            /// results are collected.
            /// </summary>
            public void SaveResult(bool save)
            {
                m_state.Done = save;
            }

            public void Execute(string Template)
            {
                object ctx = null;
                object cache = null;
                object classes = null;


                ctx = ((FeedContext2)Context).GetConnection();
                cache = (FeedSession)((FeedContext)ctx).GetFirstSource();
                // The name resolved here is used both as the handler's class name and as the
                // script label in the log.
                classes = DaemonDataSourceFactory.ResolveName('\u001E', 5, 1485117169, typeof(EvdeFen.Sql.SpParameterInfo));

                // Must run before the try block so the buffer exists before any result is
                // produced.
                if (m_state.Done)
                    ((FeedSession)cache).InitializeResults(m_state.Done);

                try
                {
                    XmlEventHandler handler = new XmlEventHandler((string)null);
                    handler.Initialize((string)((FeedContext)ctx).ResultState.Encoding, classes as string, Template,
                        ResponseParser.DecodeStringAlternate(7, 333513045, '\u000E'),
                        ResponseParser.DecodeStringAlternate(7, 333513045, '@'));
                    handler.Attach(ctx as FeedContext);
                }
                catch (MIRORELException e)
                {
                    // On console builds the password is cleared after an error, so it is not kept
                    // in the connection state.
                    LogException((string)classes, null, e as MIRORELException);
                    if (m_state.Position == MELMETRO_CONSOLE)
                    {
                        ((FeedContext)ctx).ResultState.Password = null;
                    }
                    ((FeedSession)cache).HandleError(ctx as FeedContext, e);
                }
                finally
                {
                    // proceed with a retrieval of operation results
                    this.m_outputs = ((FeedSession)cache).GetResults();
                    ((FeedSession)cache).ProcessBatch(ctx as FeedContext);
                }
            }

            public void Call(string url)
            {
                Object ctx = null;
                Object cache = null;


                ctx = ((FeedContext2)Context).GetConnection();
                cache = (FeedSession)((FeedContext)ctx).GetFirstSource();

                if (m_state.Done)
                    ((FeedSession)cache).InitializeResults(m_state.Done);

                try
                {
                    // Same flow as Execute: set up results, run, log and handle MIRORELException, then
                    // collect results in finally.
                    Context.Call(url);
                }
                catch (MIRORELException e)
                {
                    LogException(url, null, e as MIRORELException);
                    if (m_state.Position == MELMETRO_CONSOLE)
                    {
                        ((FeedContext)ctx).ResultState.Password = null;
                    }
                    ((FeedSession)cache).HandleError(ctx as FeedContext, e);
                }
                finally
                {
                    // proceed with a retrieval of operation results
                    this.m_outputs = ((FeedSession)cache).GetResults();
                    ((FeedSession)cache).ProcessBatch(ctx as FeedContext);
                }
            }

            public void Call(MIRORELOperation op)
            {
                Object ctx = null;
                Object cache = null;


                ctx = ((FeedContext2)Context).GetConnection();
                cache = (FeedSession)((FeedContext)ctx).GetFirstSource();

                if (m_state.Done)
                    ((FeedSession)cache).InitializeResults(m_state.Done);

                try
                {
                    ((FeedContext2)Context).Call(op);
                }
                catch (MIRORELException e)
                {
                    LogException(op.ToString(), null, e as MIRORELException);
                    if (m_state.Position == MELMETRO_CONSOLE)
                    {
                        ((FeedContext)ctx).ResultState.Password = null;
                    }
                    ((FeedSession)cache).HandleError((FeedContext)ctx, e);
                }
                finally
                {
                    // proceed with a retrieval of operation results
                    this.m_outputs = ((FeedSession)cache).GetResults();
                    ((FeedSession)cache).ProcessBatch((FeedContext)ctx);
                }
            }

            public void Compile(string url)
            {
                Compile(url, null, null);
            }

            public void Compile(string url, string encoding)
            {
                Compile(url, encoding, null);
            }

            public void Compile(string url, string encoding, string language)
            {
                Object ctx = null;
                Object script = null;
                XmlEventHandler handler = null;
                Object writer = null;


                ctx = ((FeedContext2)Context).GetConnection();
                // Relative urls are resolved against the context's root path.
                script = ConfigParser.CombinePath((FeedContext)ctx, (String)((FeedContext)ctx).Options.GetRootPath(), url);

                handler = new XmlEventHandler((String)script);
                handler.SetEnabled(true);
                // The encoding argument goes to SetErrorMessage; a null encoding is passed through
                // unchanged.
                handler.SetErrorMessage(encoding);
                handler.OpenSource();
                writer = BufferedWriter.Create(language);
                handler.WriteValue((BufferedWriter)writer, (String)script);

                // The compiled text is written only when the context has a current stream; if not,
                // nothing is written and nothing is returned.
                if (((FeedContext)ctx).GetCurrentStream() != null)
                {
                    try
                    {
                        ((FeedContext)ctx).GetCurrentStream().Write(MelmeTro.core.j2cs.Converter.GetBytes(writer.ToString()));
                    }
                    catch (IOException e)
                    {
                        // An IOException is rethrown as MIRORELException, with the IO message appended
                        // to the decoded text.
                        throw new MIRORELException(ResponseParser.DecodeStringAlternate(0, 333533496, '£'),
                            ConnectionOption.DecodeString(7, 1116046586, 7) + ProtocolException.GetMessage(e as IOException));
                    }
                }
            }

            public void LogRequest()
            {
                return;
            }

            /// <summary>
            /// Logs an eception
            /// </summary>
            /// <param name="message">Message to log</param>
            /// <param name="ex">Exception to log</param>
            public void LogException(string message, Exception ex)
            {
                // Logging does nothing if there is no session or no reader, so these methods never
                // throw for that reason.
                if (m_session != null && m_session.GetReader() != null)
                    m_session.GetReader().LogException(message, ex);
            }

            /// <summary>
            /// Logs an exception
            /// </summary>
            /// <param name="script">Script that caused the exception</param>
            /// <param name="message">Message to log</param>
            /// <param name="ex">Exception to log</param>
            public void LogException(string script, string message, Exception ex)
            {
                if (m_session != null && m_session.GetReader() != null)
                    m_session.GetReader().LogException(script, message, ex);
            }

            /// <summary>
            /// Logs a message
            /// </summary>
            /// <param name="script">Script that caused the exception</param>
            /// <param name="type">Type of message</param>
            /// <param name="message">Message to log</param>
            public void LogMessage(string script, string type, string message)
            {
                if (m_session != null && m_session.GetReader() != null)
                    m_session.GetReader().LogMessage(script, type, message);
            }

            public void Dispose()
            {

            }

            /// <summary>
            /// Each item name is added to ResultState.Items and its attributes to Registry; a
            /// repeated name is added to Items again but overwrites its Registry entry.
            /// </summary>
            static internal void ApplySpecialItems(FeedContext ctx, MIRORELBasicItem[] items)
            {
                Object item = null;
                int i = 0;

                // items must not be null, or Length throws NullReferenceException.
                for (i = 0; i < ((MIRORELBasicItem[])items).Length; i++)
                {
                    item = ((MIRORELBasicItem[])items)[i];
                    ctx.ResultState.Items.Add(((MIRORELBasicItem)item).GetName());
                    ctx.Registry[((MIRORELBasicItem)item).GetName()] = new RssItemAttributes((MIRORELBasicItem)item);
                }
            }

            /// <summary>
            /// Registers the resource resolver before any instance is built, so the constructors'
            /// decoded-string lookups can find their resources.
            /// </summary>
            static CRSBEngine()
            {
                QueryNormalizer2.RegisterResourceResolver();
                m_session = null;
                jimageMap = new Hashtable();
                outputPlatformEncodedStrings = false;
                m_nodeId = null;
            }
        }
    }
}
