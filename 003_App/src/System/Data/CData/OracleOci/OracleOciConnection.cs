/*
 * Implements an ADO.NET connection for Oracle OCI, together with its transaction type, a component
 * license provider and the editors behind the About property. A connection stores its raw
 * connection-string text. It parses that text lazily into a
 * ZenraRa.OracleOciConnectionStringBuilder, reusing pooled settings from PoolManager when an entry
 * for the same text exists. InitializeProperties copies those settings into the inherited
 * properties bag, and Initialize hands that bag to a new ProviderSession, which every state,
 * timeout and transaction call reads. OracleOciTransaction calls back into its connection to
 * commit or roll back, and Close disposes the pending transaction before closing the session.
 */
using System.Text;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using ZenraRa;
using System.ComponentModel;
using System.Drawing.Design;
using System;
using System.ComponentModel.Design;
using System.Data;
using System.Data.Common;
using System.Transactions;
using System.Data.CData.OracleOci;
using App.Errors;
namespace System.Data.CData.OracleOci {
  #pragma warning disable 612, 618
  /// <summary>
  /// The LicenseProvider attribute makes OracleOciConnectionExtraValues supply the license for this
  /// type. The designer and toolbox types are named by assembly-qualified string, so this assembly
  /// needs no compile-time reference to them.
  /// </summary>
  [LicenseProvider(typeof(OracleOciConnectionExtraValues))][DesignerAttribute(@"System.Data.CData.OracleOci.OracleOciConnectionDesigner, System.Data.CData.OracleOci.Designer, Version=19.0.0.40, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf")] 
[ToolboxItem(@"System.Data.CData.OracleOci.OracleOciConnectionToolboxItem, System.Data.CData.OracleOci.Designer, Version=19.0.0.40, Culture=neutral, PublicKeyToken=cdc168f89cffe9cf")] 
	/// <summary>Enables the CData ADO.NET Provider for Oracle OCI to issue read/write commands to Oracle databases.</summary>
public class OracleOciConnection: CDataConnectionBase, ICloneable, IDbConnection {
		/// <summary>
		/// Runtime key for this instance. It can come from the constructor, the RuntimeLicense
		/// setter, the license provider, or the RTK setting read in ValidateLicense; null means no
		/// key has been supplied.
		/// </summary>
		private string rtk; 
/// <summary>
/// Transaction most recently returned by BeginTransaction. Close disposes it, which rolls it back
/// if it is still pending.
/// </summary>
OracleOciTransaction _transaction;
License lob;
static readonly object licenseManagerLock = new Object();
[DefaultValue("CData ODBC Driver for Oracle OCI 2019J - www.provider.example")]
[Description("Information about the component. Click to visit the product web page.")]
[ParenthesizePropertyName(true)]
[Editor(typeof(AboutOracleOciConnectionTypeEditor), typeof(UITypeEditor))]
public string About
{
 // Always returns fixed text; the setter discards its value, so designer serialization can assign
 // it without effect.
 get
 {
  return "CData ADO.NET Provider for Oracle OCI 2019J [Build 7467]";
 }
 set
 {
 }
}
/// <summary>
/// Runs once, before the first instance or static member of this type is used.
/// </summary>
static OracleOciConnection()
{
 ProviderInitializer.Initialize("jp");
}
public OracleOciConnection() : this(@"") {}
~OracleOciConnection() {}
/// <summary>
/// The builder overloads pass on only the builder's ConnectionString, so any settings held in the
/// builder object are reparsed later from that text.
/// </summary>
public OracleOciConnection(ZenraRa.OracleOciConnectionStringBuilder settings) : this(settings.ConnectionString, null) {}public OracleOciConnection(ZenraRa.OracleOciConnectionStringBuilder settings, string rtk) : this(settings.ConnectionString, rtk) {}public OracleOciConnection(string connectionString) : this(connectionString,null) {}
/// <summary>
/// Parsed settings cached by ConnString. They stay null until that property is first read, and
/// ValidateLicense dereferences them.
/// </summary>
internal ZenraRa.OracleOciConnectionStringBuilder connString = null;
/// <summary>
/// Set once a runtime key has been validated, so ValidateLicense does not validate the same
/// instance again.
/// </summary>
private bool rtk_pass = false;
/// <summary>
/// Filled by reference from ValidateRuntimeKey and stays -1 until a validation runs.
/// ValidateLicense applies the edition checks whenever it is zero or below.
/// </summary>
private int daysLeft = -1;

public OracleOciConnection(string connectionString, string rtk)
{
 // Only the text is stored here; parsing is deferred to ConnString. A non-null key is validated at
 // once, so a key that fails validation throws from the constructor.
 connectionStringText = connectionString;
 if(rtk != null)
 {
  this.rtk = rtk;
  LicenseUtility.ValidateRuntimeKey(14, typeof(OracleOciConnection), rtk, ref daysLeft);
  rtk_pass = true;
 }
}
public event CDataConnectionBase.LogEventHandler Log
{
 add
 {
  logHandler = (CDataConnectionBase.LogEventHandler)Delegate.Combine(logHandler, value);
 }
 remove
 {
  logHandler = (CDataConnectionBase.LogEventHandler)Delegate.Remove(logHandler, value);
  // When the last log handler is removed from a connection that has a session, the session's
  // callback is reset to null.
  if(null == logHandler && null != session) { session.SetCallback((ConnectionCallback)null); }}}public event SyncTransformEventHandler SyncTransformSchema
{
 add
 {
  syncTransformSchemaHandler = (SyncTransformEventHandler)Delegate.Combine(syncTransformSchemaHandler, value);
 }
 remove
 {
  syncTransformSchemaHandler = (SyncTransformEventHandler)Delegate.Remove(syncTransformSchemaHandler, value);
 }
}
public event SyncTransformEventHandler SyncTransformRow
{
 add
 {
  syncTransformRowHandler = (SyncTransformEventHandler)Delegate.Combine(syncTransformRowHandler, value);
 }
 remove
 {
  syncTransformRowHandler = (SyncTransformEventHandler)Delegate.Remove(syncTransformRowHandler, value);
 }
}
[Browsable(false)]
[Category("OracleOci")]
[DefaultValue("")]
[Description("Runtime license key (derived automatically from the development license).")]
[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
public string RuntimeLicense
{
 get
 {
  // Returns a cached non-empty key without further lookups.
  if(rtk != null && rtk.Length > 0)
  {
   return rtk;
  }
  try
  {
   int remaining = 0;
   // Asks LicenseUtility for a key and caches the result; any exception from the lookup is
   // swallowed, and the getter then returns an empty string rather than null.
   rtk = LicenseUtility.GetLicenseKey(14, typeof(OracleOciConnection), ref remaining);
  }
  catch(Exception)
  {
  }
  return rtk == null ? "" : rtk;
 }
 set
 {
  // Null or empty values leave the current key unchanged. "-" has length one, so it is first
  // stored and then cleared to null by the next check.
  if(value != null && value.Length > 0)
  {
   rtk = value;
  }
  if(value == "-")
  {
   rtk = null;
  }
 }
}
public bool CheckRuntimeLicense
{
 get
 {
  // True only when CheckRuntimeKey returns 0 for the current key.
  if(0 != (int)LicenseUtility.CheckRuntimeKey(14,rtk))
  {
   return false;
  }
  else
  {
   return true;
  }
 }
}
internal override DbConnectionStringBuilder ConnString
{
 get
 {
  if (connString == null)
  {
   // The pool lookup uses the exact connection-string text, so two strings differing only in
   // spacing or key order get separate entries.
   ConnectionEntry pc = PoolManager.GetInstance().Find(connectionStringText);
   if (pc != null && pc.Settings != null)
   {
    // Pooled settings are shared rather than reparsed, so connections opened with the same text
    // read the same builder instance.
    connString = (ZenraRa.OracleOciConnectionStringBuilder)pc.Settings;
    return connString;
   }
   else
   {
    connString = new ZenraRa.OracleOciConnectionStringBuilder(connectionStringText);
    return connString;
   }
  }
  else
  {
   connString = new ZenraRa.OracleOciConnectionStringBuilder(connectionStringText);
   return connString;
  }
 }
}
public override string ConnectionString
{
 get
 {
  // Returns the builder's normalized string, which can differ in format from the text that was
  // assigned.
  ZenraRa.OracleOciConnectionStringBuilder ConnString = (ZenraRa.OracleOciConnectionStringBuilder)this.ConnString;
  return ConnString.ConnectionString;
 }
 set
 {
  // OnConnectionStringChanging runs before the stored text is replaced.
  OnConnectionStringChanging();
  connectionStringText = value;
 }
}
internal override Logger DataConnection
{
 get
 {
  // The session is created on first use. Reading ConnectionTimeout or Database on an unopened
  // connection therefore builds a session and fills the properties bag.
  if (session == null)
  {
   Initialize();
  }
  return session;
 }
}
public override int ConnectionTimeout
{
 get
 {
  return DataConnection.GetConnectionTimeout();
 }
}
public override string Database
{
 get
 {
  string strDb = DataConnection.GetDatabase();
  // An empty database name from the session is reported as null.
  if (RequestHelpers.IsEmpty(strDb))
  {
   return null;
  }
  return strDb;
 }
}
public override string DataSource
{
 get
 {
  return DriverInfo.DriverNative;
 }
}
protected override System.Data.Common.DbProviderFactory DbProviderFactory
{
 get
 {
  return ProviderFactory;
 }
}
public OracleOciProviderFactory ProviderFactory
{
 get
 {
  return OracleOciProviderFactory.Instance;
 }
}
public override string ServerVersion
{
 get
 {
  return "19.0.7467.0";
 }
}
public override System.Data.ConnectionState State
{
 get
 {
  // Only Open and Closed are ever reported: Closed when there is no session or it is not open,
  // Open otherwise.
  ConnectionState state = (session == null || !session.IsOpen()) ? System.Data.ConnectionState.Closed : System.Data.ConnectionState.Open;
  return state;
 }
}
protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
{
 // Routing through the typed overload makes DbConnection.BeginTransaction hand out an
 // OracleOciTransaction as well.
 return BeginTransaction(isolationLevel);
}
 public static void RegisterFunction(ProviderFunction function)
 {
  FunctionRegistry.Register(function);
 }
public new OracleOciTransaction BeginTransaction(IsolationLevel isolationLevel) {
OracleOciTransaction tr;
 // With the Transactions feature enabled (it defaults to off), the connection is opened if needed
 // and the session is given the isolation level and told to begin. Otherwise only a ReadCommitted
 // transaction object is created and the session is not touched.
 if(DataSourceSettings.Options.IsEnabled(FeatureKind.Transactions, false))
 {
  try
  {
   if(State != ConnectionState.Open)
   {
    Open();
   }
   session.SetIsolationLevel((int)isolationLevel);
   session.BeginTransaction();
  }
  catch(Exception e)
  {
   // Any failure while opening or starting the transaction leaves _transaction unchanged and
   // surfaces as a translated exception.
   throw ExceptionTranslator.Translate(e);
  }
  // Replaces any earlier transaction reference without disposing it.
  _transaction = new OracleOciTransaction(this, isolationLevel);
 }
 else
 {
  _transaction = new OracleOciTransaction(this);
 }
 tr = _transaction;
 return tr;
}
public override void EnlistTransaction(System.Transactions.Transaction transaction) {
}
public override void ChangeDatabase(string databaseName) {
}
public override void Close() {
 try
 {
  ConnectionState oldState;
  // The pending transaction is disposed first, so an uncommitted transaction is rolled back while
  // the session is still open.
  if (_transaction != null)
     {
   _transaction.Dispose();
   _transaction = null;
  }
  oldState = State;
  base.Close();
  // StateChange fires only on an actual transition, such as Open to Closed; closing an already
  // closed connection raises nothing.
  if (oldState != State)
  {
   OnStateChange(new StateChangeEventArgs(oldState, State));
  }
 }
 catch(Exception e)
 {
  throw ExceptionTranslator.Translate(e);
 }
}
protected override System.Data.Common.DbCommand CreateDbCommand()
{
 return new OracleOciCommand("", this);
}
new public OracleOciCommand CreateCommand()
{
 return new OracleOciCommand("", this);
}
public override void Open()
{
 // Calling Open on an open connection is a no-op and raises no event.
 if (State == ConnectionState.Open)
 {
  return;
 }
 try
 {
  ConnectionEntry newStringWrapper = PoolManager.GetInstance().Find(connectionStringText);
  // Properties are filled only when no pool entry matches this text; pooled connections rely on
  // settings already held by the pool entry.
  if(newStringWrapper == null)
  {
      InitializeProperties();
  }
  ConnectionState oldState = State;
    base.Open();
  if (oldState != State)
  {
   OnStateChange(new StateChangeEventArgs(oldState, State));
  }
 }
 catch(ArgumentException)
 {
  throw;
 }
 catch(System.Data.Common.DbException)
 {
  throw;
 }
 catch(Exception e)
 {
  throw ExceptionTranslator.Translate(e);
 }
}
internal override void Initialize()
{
  // The properties bag must be filled before SetProperties, because the new session takes its
  // settings from it.
  InitializeProperties();
  session = new ProviderSession(DriverInfo.ProtocolName);
  session.SetProperties(properties);
}
/// <summary>
/// The key is validated at most once per instance. When none was given, the RTK value from the
/// parsed connection string is used, so ConnString must have been read first.
/// </summary>
internal void ValidateLicense() {
 if (!rtk_pass)
 {
  if (!string.IsNullOrEmpty(connString.RTK) && string.IsNullOrEmpty(rtk))
  {
   rtk = connString.RTK;
  }
  LicenseUtility.ValidateRuntimeKey(14, typeof(OracleOciConnection), rtk, ref daysLeft);
  rtk_pass = true;
 }
 // When daysLeft is zero or below, the edition is checked against the protocol from Config. TDS
 // accepts three listed edition codes and MySQL four; any other protocol throws.
 if (daysLeft <= 0)
 {
  string version = LicenseUtility.GetEdition();
  string protocol = Config("SqlBrokerDaemonProtocol");
  if (RequestHelpers.EqualsIgnoreCase("TDS",protocol))
  {
   if (!"ENT".Equals(version) && !"SRRF".Equals(version) && !"1SRV".Equals(version))
   {
    throw ErrorFactory.Create("LicenseException", "The feature is only available with an Enterprise server license of {0}.", new object[]{"CData Provider for Oracle OCI 2019J"});
   }
  }
  else{
   if (RequestHelpers.EqualsIgnoreCase("MySQL",protocol))
   {
    if (!"PRO".Equals(version) && !"ENT".Equals(version) && !"SRRF".Equals(version) && !"1SRV".Equals(version))
    {
     throw ErrorFactory.Create("LicenseException", "The feature is only available with an Enterprise server license of {0}.", new object[]{"CData Provider for Oracle OCI 2019J"});
    }
   }
   else
   {
    throw ErrorFactory.Create("LicenseException", "These are internal classes not to be used directly.", new object[0]);
   }
  }
 }
}
public Hashtable GetLastResult()
{
  return base.GetLastResultCore();
}
public void TestConnection()
{
 TestConnectionCore();
}
public void SetConnectionProperty(string name,object value)
{
 // The value is always stored under the normalized key.
 properties.Set(RequestHelpers.NormalizeKey(name), value);
 // Names beginning with "_modify_" are also pushed to a live session as strings. The prefix test
 // uses the name as given, before normalizing, and a null value is sent as "" because of the
 // string concatenation.
 if (session != null && name.StartsWith("_modify_"))
 {
  session.ModifyProperty(RequestHelpers.NormalizeKey(name), "" + value);
 }
}
public override DataTable GetSchema()
{
 // With no arguments, GetSchema returns the collection that lists the available schema
 // collections.
 return GetSchema(SchemaCollections.MetaDataCollections);
}
public override DataTable GetSchema(string collection)
{
 return GetSchema(collection,null);
}
public override DataTable GetSchema(string collection, string[] restrictions)
{
 try
 {
  // DbException passes through unchanged; all other failures from GetSchemaCore are translated.
  return GetSchemaCore(collection,restrictions);
 }
 catch(System.Data.Common.DbException)
 {
  throw;
 }
 catch(Exception e)
 {
  throw ExceptionTranslator.Translate(e);
 }
}
 /// <summary>Obtains connection configurations.</summary>
 public string Config(string config) {
  // Wraps the setting name in a ConfigRequest and returns whatever value the base class resolves
  // for it.
  ConfigRequest critConfig = new ConfigRequest(config);
  return GetConfigValue(critConfig);
 }
 /// <summary>Clears connection pool to refresh a connection.</summary>
 public static void ClearPool(OracleOciConnection connection) {
  // A null connection is ignored. Otherwise the pool keyed by this connection's raw text is
  // cleared.
  if(connection != null) {
   PoolManager.GetInstance().ClearPool(connection.connectionStringText);
  }
 }
 /// <summary>Clears connection pools to refresh connections.</summary>
 public static void ClearAllPools() {
  PoolManager.GetInstance().ClearAllPools();
 }
 /// <summary>Clone method.</summary>
 /// <value>ICloneable object.</value>
 public object Clone() {
  // The clone uses the normalized ConnectionString and the current key. A non-null key is
  // therefore validated again in the clone's constructor.
  return new OracleOciConnection(ConnectionString, rtk);
 }
 /// <summary>Gets object warnings.</summary>
 /// <value>List of warnings (ProviderWarning objects).</value>
 public List<ProviderWarning> GetWarnings() {
  List<ProviderWarning> warnings = null;
  return warnings;
 }
 /// <summary>Clears any warnings.</summary>
 public void ClearWarnings() {
 }
private void InitializeProperties() {
  // Each builder value is copied as a string only when its key is absent from the bag. A value set
  // earlier through SetConnectionProperty therefore wins; for example, a MaxRows of 10 set
  // beforehand survives a connection string that says 100.
  ZenraRa.OracleOciConnectionStringBuilder ConnString = (ZenraRa.OracleOciConnectionStringBuilder)this.ConnString;
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("AllowPreparedStatement"))) {
  properties.Set(RequestHelpers.NormalizeKey("AllowPreparedStatement"), "" + ConnString.AllowPreparedStatement);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("BrowsableSchemas"))) {
  properties.Set(RequestHelpers.NormalizeKey("BrowsableSchemas"), "" + ConnString.BrowsableSchemas);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("DataSource"))) {
  properties.Set(RequestHelpers.NormalizeKey("DataSource"), "" + ConnString.DataSource);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("DefaultDomain"))) {
  properties.Set(RequestHelpers.NormalizeKey("DefaultDomain"), "" + ConnString.DefaultDomain);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("EnableForeignKeyDetection"))) {
  properties.Set(RequestHelpers.NormalizeKey("EnableForeignKeyDetection"), "" + ConnString.EnableForeignKeyDetection);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("IncludeDualTable"))) {
  properties.Set(RequestHelpers.NormalizeKey("IncludeDualTable"), "" + ConnString.IncludeDualTable);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("LimitKeySize"))) {
  properties.Set(RequestHelpers.NormalizeKey("LimitKeySize"), "" + ConnString.LimitKeySize);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("Location"))) {
  properties.Set(RequestHelpers.NormalizeKey("Location"), "" + ConnString.Location);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("Logfile"))) {
  properties.Set(RequestHelpers.NormalizeKey("Logfile"), "" + ConnString.Logfile);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("MapToInt"))) {
  properties.Set(RequestHelpers.NormalizeKey("MapToInt"), "" + ConnString.MapToInt);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("MapToLongVarchar"))) {
  properties.Set(RequestHelpers.NormalizeKey("MapToLongVarchar"), "" + ConnString.MapToLongVarchar);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("MapToWVarchar"))) {
  properties.Set(RequestHelpers.NormalizeKey("MapToWVarchar"), "" + ConnString.MapToWVarchar);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("MaximumColumnSize"))) {
  properties.Set(RequestHelpers.NormalizeKey("MaximumColumnSize"), "" + ConnString.MaximumColumnSize);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("MaxLobSize"))) {
  properties.Set(RequestHelpers.NormalizeKey("MaxLobSize"), "" + ConnString.MaxLobSize);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("MaxLogFileCount"))) {
  properties.Set(RequestHelpers.NormalizeKey("MaxLogFileCount"), "" + ConnString.MaxLogFileCount);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("MaxLogFileSize"))) {
  properties.Set(RequestHelpers.NormalizeKey("MaxLogFileSize"), "" + ConnString.MaxLogFileSize);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("MaxRows"))) {
  properties.Set(RequestHelpers.NormalizeKey("MaxRows"), "" + ConnString.MaxRows);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("Other"))) {
  properties.Set(RequestHelpers.NormalizeKey("Other"), "" + ConnString.Other);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("Password"))) {
  properties.Set(RequestHelpers.NormalizeKey("Password"), "" + ConnString.Password);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("Port"))) {
  properties.Set(RequestHelpers.NormalizeKey("Port"), "" + ConnString.Port);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey(""))) {
  properties.Set(RequestHelpers.NormalizeKey(""), "" + ConnString.QueryPassthrough);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("Readonly"))) {
  properties.Set(RequestHelpers.NormalizeKey("Readonly"), "" + ConnString.Readonly);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("ReconnectTimeout"))) {
  properties.Set(RequestHelpers.NormalizeKey("ReconnectTimeout"), "" + ConnString.ReconnectTimeout);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("ReconnectTries"))) {
  properties.Set(RequestHelpers.NormalizeKey("ReconnectTries"), "" + ConnString.ReconnectTries);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("RTK"))) {
  properties.Set(RequestHelpers.NormalizeKey("RTK"), "" + ConnString.RTK);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("Server"))) {
  properties.Set(RequestHelpers.NormalizeKey("Server"), "" + ConnString.Server);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("ServiceName"))) {
  properties.Set(RequestHelpers.NormalizeKey("ServiceName"), "" + ConnString.ServiceName);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("Tables"))) {
  properties.Set(RequestHelpers.NormalizeKey("Tables"), "" + ConnString.Tables);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("UpperCaseIdentifiers"))) {
  properties.Set(RequestHelpers.NormalizeKey("UpperCaseIdentifiers"), "" + ConnString.UpperCaseIdentifiers);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("User"))) {
  properties.Set(RequestHelpers.NormalizeKey("User"), "" + ConnString.User);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("Verbosity"))) {
  properties.Set(RequestHelpers.NormalizeKey("Verbosity"), "" + ConnString.Verbosity);
  }
  if ( !properties.ContainsKey(RequestHelpers.NormalizeKey("Views"))) {
  properties.Set(RequestHelpers.NormalizeKey("Views"), "" + ConnString.Views);
  }
  // Extra properties from the builder are applied last and without the absence check, so they
  // overwrite any earlier value for the same key.
  foreach(KeyValuePair<string, string> entry in ConnString.UndocumentedProperties)
  {
   properties.Set(RequestHelpers.NormalizeKey(entry.Key), entry.Value);
  }
 }
}
/// <summary>
/// At runtime, the key saved in the license context is returned as a token and pushed into the
/// connection's RuntimeLicense, with the instance cast directly to OracleOciConnection. Otherwise a
/// key is looked up and saved into the context, and an empty token is returned.
/// </summary>
internal sealed class OracleOciConnectionExtraValues : LicenseProvider {
  public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
   int daysLeft = 0;
   LicenseToken token = null;
   // Without a context, no license is returned.
   if ( null == context) {
     return null;
   }
   if ( context.UsageMode == LicenseUsageMode.Runtime )
   {
    string key = context.GetSavedLicenseKey(type, null);
    if (key != null)
    {
     // The token holds the key's bytes in the default encoding, followed by a trailing NUL
     // character.
     token = new LicenseToken(System.Text.Encoding.Default.GetBytes(key + '\0'));
     OracleOciConnection conn = (OracleOciConnection)instance;
     conn.RuntimeLicense = key;
    }
    if (token != null) {
    return token;
    }
   }
   if ( null == token ) {
    string key = null;
    try
    {
     // Lookup failures are swallowed, leaving key null so nothing is saved into the context.
     key = LicenseUtility.GetLicenseKey(1, type, ref daysLeft);
    }
    catch(Exception)
    {
    }
    if ( key != null )
    {
     context.SetSavedLicenseKey(type, key);
    }
  }
    // Returned at design time, and at runtime when no saved key exists; this token carries no key
    // bytes.
    return new LicenseToken((byte[])null);
  }
}
#pragma warning restore 612, 618
}
namespace App.Errors {
/// <summary>
/// Type editor for the About property. Editing opens a product page in the default handler and
/// returns fixed About text.
/// </summary>
[global::System.Runtime.InteropServices.ComVisible(false)]public class AboutUrlEditor : UITypeEditor {
public object OpenAboutPage(int kind, ITypeDescriptorContext context, IServiceProvider provider, object value) {
int code = 0;string serial = null;
try
{
 // If the lookup throws, code stays 0 and serial stays null, and the address is still built from
 // those values.
 serial = LicenseUtility.GetSerialNumber(kind, null, ref code, ref serial, false);
}
catch(Exception)
{
}

// The numeric code becomes a capital letter offset from 'A': 0 gives 'A' and 2 gives 'C'.
Char codeChar=(Char)(0x41 + (UInt32)code);String url=@"http://www.provider.example/about/?prod=SON19A";
Object fullUrl = url + @"&code=" + codeChar + @"&bld=7467&nodeid=" + MachineIdentity.GetNodeId() + @"&sno=" + serial;
// Process.Start hands the address to the shell, and any exception it raises propagates out of the
// editor.
url=fullUrl+"";System.Diagnostics.Process.Start(url);
Object result;
	{
		result = @"CData ADO.NET Provider for Oracle OCI 2019J [Build 7467]";
		return result;
	}
}
public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
	// A modal edit style makes the property grid show a button for the About entry; without an
	// instance, the base style is used.
	if ( context != null && context.Instance != null ) {
	return UITypeEditorEditStyle.Modal;
	}
	return base.GetEditStyle(context);
}
}
}
namespace System.Data.CData.OracleOci {
[global::System.Runtime.InteropServices.ComVisible(false)]public class AboutOracleOciConnectionTypeEditor : AboutUrlEditor {
public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
// Kind 0 is passed through unchanged to the serial-number lookup.
return OpenAboutPage(0, context, provider, value);
}
}
}
namespace App.Errors {
/// <summary>
/// Adapts an optional schema definition to the base schema provider. With no definition, it yields
/// an empty name list and a null schema text.
/// </summary>
internal class SchemaProviderAdapter : SchemaProviderBase {
private System.Data.CData.OracleOci.ISchemaDefinition schemaDefinition;
public ResultList<string> ListSchemaNames() {
	if ( schemaDefinition == null ) {
	return new ResultList<string>();
	}
	return (ResultList<string>)schemaDefinition.ListSchemas();
}
public string GetSchemaText(string schemaName) {
	if ( schemaDefinition == null ) {
	return null;
	}
	return schemaDefinition.GetSchema(schemaName);
}
}
}
namespace System.Data.CData.OracleOci {
/// <summary>
/// Tracks one pending transaction. The open flag becomes false after a successful Commit or
/// Rollback, after which both calls throw InvalidOperationException.
/// </summary>
public class OracleOciTransaction : DbTransaction {
 OracleOciConnection connection;
 Boolean open;
 IsolationLevel isolationLevel;
/// <summary>
/// Defaults to ReadCommitted, which is the level reported for transactions created when the
/// connection's Transactions feature is off.
/// </summary>
public OracleOciTransaction(OracleOciConnection connection) : this(connection,IsolationLevel.ReadCommitted) {}
public OracleOciTransaction(OracleOciConnection connection, IsolationLevel isolationLevel) {
this.connection = connection;
this.open = true;
this.isolationLevel = isolationLevel;
}

public override IsolationLevel IsolationLevel
{
 get
 {
   IsolationLevel iso = isolationLevel;
  return iso;
 }
}
public override void Commit() {
 // A second Commit, or a Commit after Rollback, throws here.
 if(!open)
      throw new InvalidOperationException(ErrorFactory.Format("Transaction has already been committed or is not pending"));
 if(connection != null)
 {
  connection.CommitTransaction();
 }
 // open is cleared only after CommitTransaction returns, so a failed commit leaves the transaction
 // pending; Rollback or Dispose can then still run.
 open = false;
}
public override void Rollback() {
 if(!open)
 {
  throw new InvalidOperationException(ErrorFactory.Format("Transaction has already been committed or is not pending"));
 }
 if(connection != null)
 {
  connection.RollbackTransaction();
 }
 // As with Commit, open is cleared only once RollbackTransaction has returned without throwing.
 open = false;
}
protected override DbConnection DbConnection
{
 get
 {
  DbConnection conn = connection;
  return conn;
 }
}
public new OracleOciConnection Connection { get {
OracleOciConnection conn = connection;
// Dispose(true) rolls back a still-pending transaction that has a connection; Dispose(false) does
// nothing.
return conn; }}protected override void Dispose(bool disposing) {
if(disposing)
{
 if(open && null != Connection)
 {
  Rollback();
 }
}
}
}
}
