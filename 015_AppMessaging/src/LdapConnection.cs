#pragma warning disable 1591
using System;

namespace App.Messaging
{
/// <summary>
/// A LdapConnection can be used to send LDAP messages over the network.
/// </summary>
internal sealed class LdapConnection : TransferConnection
{
public const int ErrorBaseCode = 7000;
public const int ConnectFailureCode = 331;
public const int TimeoutCode = 332;
public const int LocalErrorCode = 333;
public const int BusyCode = 334;
public const int ProtocolErrorCode = 335;
public const int ExplicitSslFailedCode = 336;
public const int ClientErrorCode = 7301;

private const int BindRequestTag = 96;
private const int UnbindRequestTag = 66;
private const int SearchRequestTag = 99;
private const int ModifyRequestTag = 102;
private const int AddRequestTag = 104;
private const int DelRequestTag = 74;
private const int ModifyDnRequestTag = 108;
private const int CompareRequestTag = 110;
private const int AbandonRequestTag = 80;
private const int ExtendedRequestTag = 119;
private const int BindResponseTag = 97;
private const int SearchResultEntryTag = 100;
private const int SearchResultDoneTag = 101;
private const int ModifyResponseTag = 103;
private const int AddResponseTag = 105;
private const int DelResponseTag = 107;
private const int ModifyDnResponseTag = 109;
private const int CompareResponseTag = 111;
private const int SearchResultReferenceTag = 115;
private const int ExtendedResponseTag = 120;
private const int ResultAuthMethodNotSupported = 7;
private const int ResultSaslBindInProgress = 14;
private const int ResultSuccess = 0;
private const int ResultNone = 0;
private const int ContextTag0 = 128;
private const int ByteMask = 255;
private const int ContextTag1 = 129;
private const int ContextTag2 = 130;
private const int ContextConstructedTag3 = 163;

public const int ScopeBase = 0;
public const int ScopeOneLevel = 1;
public const int ScopeSubtree = 2;
public const int ScopeSubordinate = 3;
public const int DerefAlways = 4;
public const int DerefFindingBase = 6;

private const int ActionNone = 0;
private const int ActionBind = 1;
private const int ActionUnbind = 2;
private const int ActionSearch = 3;
private const int ActionModify = 4;
private const int ActionModifyDn = 5;
private const int ActionAdd = 6;
private const int ActionDelete = 7;
private const int ActionCompare = 8;
private const int ActionAbandon = 9;
private const int ActionExtended = 10;
private const int ActionListGroups = 11;
private const int ActionListGroupMembers = 12;
private const int ActionListComputers = 13;
private const int ActionSetPassword = 14;
private const int KindNone = 0;
private const int KindFirst = 1;
private const int KindSecond = 2;
private const int StepNone = 0;
private const int StepFirst = 1;
private const int StepSecond = 2;
private const int StepThird = 3;

public const int OptionNone = 0;
public const int OptionSimple = 1;
public const int OptionSasl = 2;

private const int DefaultPort = 389;
private const int DefaultSslPort = 636;
private const int SslNone = 0;
private const int SslStarting = 1;
private const int SslEstablished = 2;

private int sslState;
private byte[] saslToken;
private DigestCredentialBuilder digestBuilder;
private int currentAction;
private int abandonMessageId;
private bool reportReferencesAsEntries;
private bool continuingPage;
private int resultCode;
private int derefAliases;
private int sizeLimit;
private int timeLimit;
private int pageSize;
private bool ignoreUnidentifiedPackets;
private bool friendlyGuid;
private bool friendlySid;
private bool listingUserGroups;
private LdapObserver observer;
private bool spareFlag;
private int protocolVersion = 2;
private int messageId = 1;
private int maxAttributes = -1;
private ObjectList attributes = new ObjectList();
private ObjectList pagedAttributeNames = new ObjectList();
private ObjectList references = new ObjectList();
private string baseDn = "";
private string newRdn = "";
private bool deleteOldRdn = true;
private string newSuperior = "";
private string bindCredential = "";
private string resultDescription = "";
private string matchedDn = "";
private string filter = "";
private bool returnAttributeValues = true;
private int searchScope = 2;
private Asn1Writer receiveBuffer = new Asn1Writer(AuthenticatorSettings.EmptyBytes);
private string sortControlText = "";
private Asn1Writer sortControl = new Asn1Writer();
private byte[] pageCookie = AuthenticatorSettings.EmptyBytes;
private Asn1Writer pagingControl = new Asn1Writer();
private byte[] extendedName = AuthenticatorSettings.EmptyBytes;
private byte[] extendedValue = AuthenticatorSettings.EmptyBytes;
private ObjectList responseControlOids = new ObjectList();
private ObjectList responseControlValues = new ObjectList();
private ObjectList requestControlOids = new ObjectList();
private ObjectList requestControlValues = new ObjectList();
private string listGroupsFilter = "objectclass=group";
private string listGroupMembersFilter = "objectclass=user";
private string listComputersFilter = "objectclass=computer";

/// <summary>
/// Create a new instance of LdapConnection.
/// </summary>
/// <param name="owner">The owning object; when it is an observer, it receives the events.</param>
/// <param name="handler">An exception handler.</param>
public LdapConnection(System.Object owner, System.Object handler) : base(owner, handler)
{
// An owner that is an observer receives events without being attached as a listener.
if (owner is LdapObserver)
{
observer = (LdapObserver)owner;
}
this.ResetDefaults();
}

/// <summary>
 /// Reset this LdapConnection to its defaults.
 /// </summary>
public override void Reinitialize()
{
this.ResetDefaults();
}

private void ResetDefaults()
{
this.sslState = 0;
saslToken = null;
digestBuilder = null;
protocolVersion = 2;
currentAction = 0;
abandonMessageId = 0;
this.messageId = 1;
maxAttributes = -1;
attributes = new ObjectList();
pagedAttributeNames = new ObjectList();
references = new ObjectList();
reportReferencesAsEntries = false;
continuingPage = false;
baseDn = "";
newRdn = "";
this.deleteOldRdn = true;
newSuperior = "";
bindCredential = "";
resultCode = 0;
resultDescription = "";
matchedDn = "";
derefAliases = 0;
filter = "";
returnAttributeValues = true;
searchScope = 2;
sizeLimit = 0;
timeLimit = 0;
receiveBuffer = new Asn1Writer(AuthenticatorSettings.EmptyBytes);
sortControlText = "";
this.sortControl = new Asn1Writer();
pageSize = 0;
pageCookie = AuthenticatorSettings.EmptyBytes;
pagingControl = new Asn1Writer();
extendedName = AuthenticatorSettings.EmptyBytes;
extendedValue = AuthenticatorSettings.EmptyBytes;
ignoreUnidentifiedPackets = false;
responseControlOids = new ObjectList();
responseControlValues = new ObjectList();
requestControlOids = new ObjectList();
requestControlValues = new ObjectList();
friendlyGuid = false;
friendlySid = false;
spareFlag = false;
// Failures while setting the default port are ignored so that a reset always completes.
try
{
this.Ug(DefaultPort);
}
catch (CodedException)
{
}
this.OnLock(60);
this.role = DefaultPort;
}

/// <summary>
 /// Attach a listener to the LdapConnection.
 /// </summary>
 /// <param name="listener">A listener object.</param>
public override void AttachListener(System.Object listener)
{
if (listener is LdapObserver)
{
observer = (LdapObserver)listener;
}
base.AttachListener(listener);
}

/// <summary>
 /// Get one of the current response&#39;s attribute values as a string.
 /// </summary>
 /// <param name="name">An attribute name.</param>
 /// <returns>A string holding the value or an empty string if
 /// the attribute does not exist.</returns>
public string SetTargetFile(string name)
{
int i = 0;
// The first attribute with the given name wins. Unknown names return an empty string.
while (i < this.attributes.Size())
{
if (((DirectoryAttribute) this.attributes.Get(i)).GetStringValue().Equals(name))
{
string value = this.DecodeValue(this.GetAttributeBytes((DirectoryAttribute) this.attributes.Get(i), false));
return value;
}
i += 1;
}
return "";
}

/// <summary>
 /// Abandon the operation with the given message id.
 /// </summary>
public void AbandonOperation(int id)
{
this.abandonMessageId = id;
this.ExecuteAction(ActionAbandon);
}

/// <summary>
 /// Add an entry on the ldap server.
 /// </summary>
public void GetIgnoreExtraChars()
{
this.ExecuteAction(ActionAdd);
}

/// <summary>
 /// Bind to the ldap server.
 /// </summary>
public void GetLevel()
{
this.ExecuteAction(ActionBind);
}

/// <summary>
 /// Compare an attribute value of an entry on the ldap server.
 /// </summary>
public void IsFinished()
{
this.ExecuteAction(ActionCompare);
}

/// <summary>
 /// Delete an entry on the ldap server.
 /// </summary>
public void GetState()
{
this.ExecuteAction(ActionDelete);
}

/// <summary>
 /// Modify an entry on the ldap server.
 /// </summary>
public void ModifyEntry()
{
this.ExecuteAction(ActionModify);
}

/// <summary>
 /// Rename an ldap entry. The base DN is the entry&#39;s current dn and <paramref name="rdn"/> is the new RDN for the entry.
 /// </summary>
public void SetSourceFilePath(string rdn)
{
this.newRdn = rdn;
this.newSuperior = "";
this.deleteOldRdn = true;
this.ExecuteAction(ActionModifyDn);
}

/// <summary>
 /// Move an ldap entry below a new superior. The base DN is the entry&#39;s current dn.
 /// </summary>
public void ReadText(string superior)
{
this.newSuperior = superior;
// The entry keeps its current RDN and only its parent changes.
this.newRdn = this.GetFirstRdn(this.baseDn);
this.deleteOldRdn = true;
try
{
this.ExecuteAction(ActionModifyDn);
}
finally
{
// newSuperior is cleared afterwards so a later rename does not move the entry too.
this.newSuperior = "";
}
}

/// <summary>
 /// Search with the given filter. The enclosing parenthesis are optional.
 /// </summary>
public void SearchWithFilter(string searchFilter)
{
// A null filter becomes empty. A filter like "cn=a" becomes "(cn=a)", and one already in
// parentheses is kept as it is.
if (searchFilter == null)
{
this.filter = "";
}
else if (!searchFilter.StartsWith("(") || !searchFilter.EndsWith(")"))
{
this.filter = "(" + searchFilter + ")";
}
else
{
this.filter = searchFilter;
}
this.ExecuteAction(ActionSearch);
}

/// <summary>
 /// Unbind from the ldap server.
 /// </summary>
public void GetResponse()
{
this.ExecuteAction(ActionUnbind);
}

/// <summary>
 /// Call an extended operation.
 /// </summary>
public void ExtendedOperation(string name, byte[] value)
{
this.extendedName = StringUtil2.GetUtf8Bytes(name);
this.extendedValue = value;
this.ExecuteAction(ActionExtended);
}

/// <summary>
 /// List all groups using the list groups filter (by default &#34;objectclass=group&#34;).
 /// The enclosing parenthesis are optional.
 /// </summary>
public void GetContentKeyAlias()
{
if (!this.listGroupsFilter.StartsWith("(") || !this.listGroupsFilter.EndsWith(")"))
{
this.filter = "(" + this.listGroupsFilter + ")";
}
else
{
this.filter = this.listGroupsFilter;
}
this.ExecuteAction(ActionListGroups);
}

/// <summary>
 /// List all users that are members of a group, using the list group members filter
 /// (by default &#34;objectclass=user&#34;). The enclosing parenthesis are optional.
 /// </summary>
public void SendLine(string group)
{
// A configured filter without enclosing parentheses is wrapped before it is joined into the AND
// filter.
if (!this.listGroupMembersFilter.StartsWith("(") || !this.listGroupMembersFilter.EndsWith(")"))
{
if (group.Equals("Domain Users"))
{
// Members whose primary group is Domain Users are matched by primaryGroupID = 513 rather than by
// memberOf.
this.filter = "(&(" + this.listGroupMembersFilter + ")(primaryGroupID=513))";
}
else
{
// The group name is DN-escaped first and the resulting DN is then filter-escaped. Reversing the
// order would leave DN escape backslashes unescaped in the filter.
this.filter = "(&(" + this.listGroupMembersFilter + ")(memberOf=" + EscapeFilterValue("CN=" + EscapeDnValue(group) + "," + this.baseDn) + "))";
}
}
else if (group.Equals("Domain Users"))
{
this.filter = "(&" + this.listGroupMembersFilter + "(primaryGroupID=513))";
}
else
{
this.filter = "(&" + this.listGroupMembersFilter + "(memberOf=" + EscapeFilterValue("CN=" + EscapeDnValue(group) + "," + this.baseDn) + "))";
}
this.ExecuteAction(ActionListGroupMembers);
}

/// <summary>
 /// This method performs the following operations:
 /// 1) search for the user object below the base DN.
 /// 2) save the user&#39;s memberOf attribute values in a list.
 /// 3) for each item in the memberOf list, query that group object and report it.
 /// 4) when the user&#39;s primary group is Domain Users, query and report that group too.
 /// </summary>
public void GetUserGroups(string user)
{
this.listingUserGroups = true;
string savedBaseDn = this.baseDn;
try
{
this.SearchWithFilter("(&(objectClass=user)(distinguishedName=" + EscapeFilterValue("CN=" + EscapeDnValue(user) + "," + this.baseDn) + "))");
this.ExecuteAction(ActionSearch);
ObjectList groups = new ObjectList();
string primaryGroupId = this.SetTargetFile("primaryGroupID");
int i = 0;
while(i < this.attributes.Size())
{
if (((DirectoryAttribute) this.attributes.Get(i)).GetStringValue().Equals("memberOf"))
{
groups.Add(this.DecodeValue(this.GetAttributeBytes((DirectoryAttribute) this.attributes.Get(i), false)));
i += 1;
// Further values of memberOf follow as nameless attributes. The first named attribute after them
// ends the list.
while (i < this.attributes.Size() && ((DirectoryAttribute) this.attributes.Get(i)).GetStringValue().Equals(""))
{
groups.Add(this.DecodeValue(this.GetAttributeBytes((DirectoryAttribute) this.attributes.Get(i), false)));
i += 1;
}
break;
}
i += 1;
}
i = 0;
while(i < groups.Size())
{
this.attributes.Clear();
// The search base becomes the group's parent. For example, "CN=G,OU=X,DC=y" gives "OU=X,DC=y". A
// DN without a comma is used as it is, since IndexOf returns -1 and the cut starts at 0.
this.baseDn = ((string)groups.Get(i)).Substring(((string)groups.Get(i)).IndexOf(",") + 1);
this.filter = "(&(objectclass=group)(distinguishedName=" + EscapeFilterValue((string)groups.Get(i)) + "))";
this.ExecuteAction(ActionSearch);
this.NotifyUserEntry(this.SetTargetFile("name"), this.SetTargetFile("description"), this.SetTargetFile("distinguishedName"));
i += 1;
}
// A user whose primaryGroupID is 513 is not listed under memberOf for that group, so the group is
// looked up on its own.
if (primaryGroupId.Equals("513"))
{
this.attributes.Clear();
this.baseDn = savedBaseDn;
this.filter = "(&(objectclass=group)(distinguishedName=" + EscapeFilterValue("CN=Domain Users," + this.baseDn) + "))";
this.ExecuteAction(ActionSearch);
this.NotifyUserEntry(this.SetTargetFile("name"), this.SetTargetFile("description"), this.SetTargetFile("distinguishedName"));
}
}
finally
{
// The finally block restores the base DN and the flag, because each group search above moved the
// base DN.
this.listingUserGroups = false;
this.baseDn = savedBaseDn;
}
}

/// <summary>
 /// List all computers using the list computers filter (by default &#34;objectclass=computer&#34;).
 /// The enclosing parenthesis are optional.
 /// </summary>
public void ListComputers()
{
if (!this.listComputersFilter.StartsWith("(") || !this.listComputersFilter.EndsWith(")"))
{
this.filter = "(" + this.listComputersFilter + ")";
}
else
{
this.filter = this.listComputersFilter;
}
this.ExecuteAction(ActionListComputers);
}

/// <summary>
 /// Change the password (unicodePwd) of the user with the given cn below the base DN.
 /// When an old password is given, it is deleted and the new one added; otherwise the
 /// password is replaced.
 /// </summary>
public void SetPassword(string user, string oldPassword, string newPassword)
{
string savedBaseDn = this.baseDn;
try
{
// The target entry is the user's CN directly below the base DN. The finally block restores the
// base DN even when the change fails.
this.baseDn = "CN=" + EscapeDnValue(user) + "," + savedBaseDn;
this.attributes.Clear();
if (!StringUtil2.IsNullOrEmpty(oldPassword))
{
DirectoryAttribute oldAttribute = new DirectoryAttribute("unicodePwd");
// The password value is wrapped in double quotes and encoded as UTF-16LE, the form the unicodePwd
// attribute takes.
string quotedOld = "\"" + oldPassword + "\"";
oldAttribute.SetEncodedBytes(System.Text.Encoding.Unicode.GetBytes(quotedOld));
oldAttribute.SetModOp(1);
this.attributes.Add(oldAttribute);
}
DirectoryAttribute newAttribute = new DirectoryAttribute("unicodePwd");
string quotedNew = "\"" + newPassword + "\"";
newAttribute.SetEncodedBytes(System.Text.Encoding.Unicode.GetBytes(quotedNew));
// With an old password, the request deletes the old value (1) and adds the new one (0). Without
// one, it replaces (2).
newAttribute.SetModOp(StringUtil2.IsNullOrEmpty(oldPassword) ? 2 : 0);
this.attributes.Add(newAttribute);
this.ExecuteAction(ActionSetPassword);
}
finally
{
this.baseDn = savedBaseDn;
}
}

/// <summary>
/// Returns the protocol version the connection uses to communicate with the server.
/// </summary>
/// <returns>Protocol version.</returns>
public int GetDecryptedKeyName()
{
return this.protocolVersion;
}

/// <summary>
/// Set the protocol version that this connection uses to communicate with the server.
/// </summary>
/// <param name="version">Protocol version.</param>
public void SetProtocolVersion(int version)
{
this.protocolVersion = version;
}

/// <summary>
 /// Get or set a LDAP configuration setting.
 /// </summary>
 /// <param name="request">A configuration request.</param>
protected internal override string GetContentText(ConfigRequest request)
{
if (request.IsNamed("IgnoreUnidentifiedPackets"))
{
if (!request.IsRead())
{
this.ignoreUnidentifiedPackets = request.GetBool();
}
else
{
return this.ignoreUnidentifiedPackets.ToString() ?? "";
}
}
else if (request.IsNamed("RequestControls"))
{
if (!request.IsRead())
{
this.ParseControls(request.GetValue(), this.requestControlOids, this.requestControlValues);
}
else
{
return this.FormatControls(this.requestControlOids, this.requestControlValues);
}
}
else if (request.IsNamed("ResponseControls"))
{
if (!request.IsRead())
{
this.ParseControls(request.GetValue(), this.responseControlOids, this.responseControlValues);
}
else
{
return this.FormatControls(this.responseControlOids, this.responseControlValues);
}
}
else if (request.IsNamed("MaxAttributes"))
{
if (!request.IsRead())
{
this.maxAttributes = request.GetInt();
}
else
{
return string.Concat(this.maxAttributes, "");
}
}
else if (request.IsNamed("AuthMechanism") || request.IsNamed("AuthScheme"))
{
if (!request.IsRead())
{
this.SetState(request.GetInt());
}
else
{
return string.Concat(base.GetState(), "");
}
}
else if (request.IsNamed("FriendlyGUID"))
{
if (request.IsRead())
{
return this.IsFriendlyGuidEnabled().ToString() ?? "";
}
this.SetFriendlyGuidEnabled(request.GetBool());
}
else if (request.IsNamed("FriendlySID"))
{
if (request.IsRead())
{
return this.IsFriendlySidEnabled().ToString() ?? "";
}
this.SetFriendlySidEnabled(request.GetBool());
}
else if (request.IsNamed("ListGroupsFilter"))
{
if (request.IsRead())
{
return this.listGroupsFilter;
}
else
{
this.listGroupsFilter = request.GetRawValue();
}
}
else if (request.IsNamed("ListGroupMembersFilter"))
{
if (request.IsRead())
{
return this.listGroupMembersFilter;
}
else
{
this.listGroupMembersFilter = request.GetRawValue();
}
}
else if (request.IsNamed("ListComputersFilter"))
{
if (request.IsRead())
{
return this.listComputersFilter;
}
else
{
this.listComputersFilter = request.GetRawValue();
}
}
else
{
return base.GetContentText(request);
}
return "";
}

/// <summary>
 /// Toggle receiving; when enabled, pending received data is processed at once.
 /// </summary>
 /// <param name="enabled">true to enable receiving.</param>
public void SetReceiving(bool enabled)
{
this.SetUsePlatformClient(enabled);
if (this.GetLastResponse())
{
this.ProcessBytes(AuthenticatorSettings.EmptyBytes, false);
}
}

/// <summary>
 /// Returns true when no action is being performed.
 /// </summary>
public bool IsIdle()
{
return this.currentAction == 0;
}

/// <summary>
 /// Start TLS on the connection when explicit SSL is requested.
 /// </summary>
private void StartTls()
{
this.RH();
if (this.em == 2)
{
this.extendedName = StartTlsOid;
this.extendedValue = AuthenticatorSettings.EmptyBytes;
this.sslState = SslStarting;
this.SetReceiving(true);
try
{
this.SendRequest(ActionExtended);
}
catch (CodedException ex)
{
if (ex.GetCode() == 336)
{
throw new CodedException(336, "Explicit SSL Failed. Protocol Error.");
}
throw;
}
while (this.sslState == SslStarting)
{
if (!this.Ge())
{
throw new CodedException(336, "Explicit SSL Failed. Protocol Error.");
}
this.Tc();
}
}
}

internal void ResetSession2()
{
this.BeginReceive();
this.errorAction = 0;
}

/// <summary>
 /// Return the action currently being performed.
 /// </summary>
/// <returns>Current action, 0 when idle.</returns>
public int GetCurrentAction2()
{
return this.currentAction;
}

/// <summary>
 /// Perform an action.
 /// </summary>
public void ExecuteAction(int action)
{
this.PerformAction(action);
}

private void MoveEntryKeepingOldRdn(string superior)
{
this.newSuperior = superior;
this.newRdn = this.GetFirstRdn(this.baseDn);
this.deleteOldRdn = false;
try
{
this.ExecuteAction(ActionModifyDn);
}
finally
{
this.newSuperior = "";
}
}

private void PerformAction(int action)
{
if (action == ActionNone)
{
this.CloseSocketOverride();
return;
}
object sync = ((AuthenticatorSettings)this).a;
lock (sync)
{
// Only one action can run at a time. A second call while one is running fails with the busy code
// (334) instead of queuing.
if (this.currentAction != 0)
{
throw new CodedException(334, "Busy performing current action.");
}
this.ResetSession2();
if (this.biq == 0L)
{
this.Oa();
}
if (!this.Ge())
{
// Actions other than bind and unbind first run a bind when the check above fails. This happens
// inside the lock, before currentAction is set, so the nested call does not hit the busy check.
if ((action != ActionBind) && (action != ActionUnbind))
{
this.PerformAction(ActionBind);
}
}
this.currentAction = action;
}
this.matchedDn = "";
this.resultDescription = "";
this.resultCode = 0;
this.pageCookie = AuthenticatorSettings.EmptyBytes;
try
{
switch (action)
{
default:
{
return;
}
case ActionBind:
{
bool receiving = this.GetLastResponse();
try
{
if (!this.Ge())
{
this.StartTls();
}
this.SetReceiving(true);
this.saslToken = null;
// SASL binds repeat, sending each new token, until the server stops answering with
// saslBindInProgress (14).
do
{
// On the first round saslToken is null, so the mechanism starts from an empty challenge.
this.PrepareSaslToken();
this.SendRequest(action);
if (!this.Ge())
{
return;
}
}
while (this.resultCode == ResultSaslBindInProgress);
}
finally
{
this.SetReceiving(receiving);
}
return;
}
case ActionUnbind:
{
if (this.Ge())
{
this.SendRequest(action);
this.Ud(false);
return;
}
break;
}
case ActionSearch:
case ActionModify:
case ActionModifyDn:
case ActionAdd:
case ActionDelete:
case ActionCompare:
case ActionAbandon:
case ActionExtended:
{
this.SendRequest(action);
return;
}
case ActionListGroups:
case ActionListGroupMembers:
case ActionListComputers:
{
this.SendRequest(ActionSearch);
return;
}
case ActionSetPassword:
{
this.SendRequest(ActionModify);
break;
}
}
}
finally
{
object finishSync = ((AuthenticatorSettings)this).a;
lock (finishSync)
{
try
{
if (((AuthenticatorSettings)this).o != null)
{
if (((AuthenticatorSettings)this).o.v() == 201)
{
try
{
this.A(false, true);
}
catch (CodedException)
{
}
}
((AuthenticatorSettings)this).y();
}
}
finally
{
this.currentAction = 0;
if (this.biq != 0L)
{
this.Oa();
}
}
}
}
}

private void PrepareSaslToken()
{
string challenge = StringUtil2.ToBase64(this.saslToken == null ? AuthenticatorSettings.EmptyBytes : this.saslToken);
string authzId = "u:" + this.GetBaseDn();
string response = null;
int mechanism = base.GetState();
switch (mechanism)
{
case 1:
{
if (this.saslToken == null)
{
this.digestBuilder = new DigestCredentialBuilder();
this.digestBuilder.SetSecurityLevel(1);
this.digestBuilder.ParseChallenge(challenge);
response = this.digestBuilder.BuildCredentials(this.GetBaseDn(), this.GetBindDn(), authzId);
}
else
{
this.digestBuilder.ParseChallenge(challenge);
response = this.digestBuilder.GetSecurityLevel();
}
break;
}
case 2:
case 3:
case 6:
{
string spn = this.OL();
// Without a configured service principal name, "LDAP/" plus the host name is used.
if ((spn == null) || (spn.Length == 0))
{
spn = "LDAP/" + this.Gx();
}
// Mechanism 2 uses NTLM. Mechanisms 3 and 6 use Kerberos, and all three go out as GSS-SPNEGO.
response = base.NotifyGroupEntry((base.GetState() == 2) ? "NTLM" : "Kerberos", this.GetBaseDn(), this.GetBindDn(), spn, challenge);
break;
}
}
if (response != null)
{
// The mechanism returns text. It is converted to bytes before being sent as the SASL credentials.
this.saslToken = StringUtil2.CloneBytes(StringUtil2.GetLatin1Bytes(response));
}
else
{
this.saslToken = null;
}
}

private void SendRequest(int action)
{
((BaseCodec)this).S = this.biq != 0L ? new MessageBuffer(this.messageId) : null;
this.WriteRequest(action, ((BaseCodec)this).S);
}

private void WriteRequest(int action, MessageBuffer pending)
{
ByteBuffer2 trace = new ByteBuffer2();
// Response controls from the previous request are cleared before a new one is sent.
this.responseControlOids.SetCount(0);
this.responseControlValues.SetCount(0);
Asn1Writer message = new Asn1Writer();
Asn1Writer operation = new Asn1Writer();
Asn1Writer list = new Asn1Writer();
// The message id is used and then incremented. Below, messageId - 1 is the id of the request being
// built.
message.ak(this.messageId++);
switch (action)
{
case ActionBind:
{
this.AppendOperation("bindRequest", this.messageId - 1, trace);
this.AppendField(null, this.baseDn, trace);
operation.ak(this.protocolVersion);
operation.ax(this.EncodeValue(this.baseDn));
// State 0 sends a simple bind with the credential under context tag 0. Other states send a SASL
// bind with a mechanism name and an optional token.
if (base.GetState() == 0)
{
this.AppendField("simple", null, trace);
operation.TruncateToElement(this.EncodeValue(this.bindCredential), 128);
}
else
{
Asn1Writer sasl = new Asn1Writer();
string mechanismName = null;
switch (base.GetState())
{
case 1:
{
mechanismName = "DIGEST-MD5";
this.AppendField("sasl DIGEST-MD5", null, trace);
break;
}
case 2:
case 3:
case 6:
{
mechanismName = "GSS-SPNEGO";
this.AppendField("sasl GSS-SPNEGO", null, trace);
break;
}
}
sasl.ax(this.EncodeValue(mechanismName));
if (this.saslToken != null)
{
sasl.ax(this.saslToken);
this.AppendField("saslToken", this.ToBase64(this.saslToken), trace);
}
operation.M(sasl.SJ(), 163);
}
operation.aF(96);
break;
}
case ActionUnbind:
{
this.AppendOperation("unbindRequest", this.messageId - 1, trace);
operation.on(66);
break;
}
case ActionSearch:
{
this.AppendOperation("searchRequest", this.messageId - 1, trace);
this.AppendField(null, this.baseDn, trace);
operation.ax(this.EncodeValue(this.baseDn));
operation.aw(this.searchScope);
operation.aw(this.derefAliases);
operation.ak(this.sizeLimit);
operation.ak(this.timeLimit);
// The types-only flag is the inverse of returnAttributeValues.
operation.ai(!this.returnAttributeValues);
LdapFilterParser parser = new LdapFilterParser(this.EncodeValue(this.filter), 0);
operation.oa(parser.GetFilter());
this.AppendField("filter", this.filter, trace);
// On a continued page, the requested attribute names come from pagedAttributeNames, because the
// attributes list now holds received entry data.
if (this.continuingPage)
{
this.AppendField("size", this.pageSize + "", trace);
this.AppendField("pageCookie", this.ToBase64(this.pageCookie), trace);
int i = 0;
while(i < this.pagedAttributeNames.Size())
{
list.ax(this.EncodeValue((string) this.pagedAttributeNames.Get(i)));
i += 1;
}
}
else
{
int i = 0;
while(i < this.GetAttributeCount())
{
list.ax(this.EncodeValue(this.GetAttribute(i).GetStringValue()));
i += 1;
}
// The names requested on the first page are saved so later pages of the same search can repeat
// them.
if (this.pageSize > 0)
{
this.AppendField("size", this.pageSize + "", trace);
this.pagedAttributeNames.Clear();
i = 0;
while(i < this.GetAttributeCount())
{
this.pagedAttributeNames.Add(this.GetAttribute(i).GetStringValue());
i += 1;
}
}
}
list.Sk();
operation.oa(list);
operation.aF(99);
break;
}
case ActionModify:
{
this.AppendOperation("modifyRequest", this.messageId - 1, trace);
this.AppendField(null, this.baseDn, trace);
operation.ax(this.EncodeValue(this.baseDn));
operation.oa(this.BuildModifications(true));
operation.aF(ModifyRequestTag);
break;
}
case ActionModifyDn:
{
this.AppendOperation("modifyRDNRequest", this.messageId - 1, trace);
this.AppendField(null, this.baseDn, trace);
this.AppendField("newRDN", this.newRdn, trace);
operation.ax(this.EncodeValue(this.baseDn));
operation.ax(this.EncodeValue(this.newRdn));
// deleteOldRdn decides whether the old RDN value is removed from the entry.
operation.ai(this.deleteOldRdn);
if (this.newSuperior.Length != 0)
{
// The new superior is sent only when set, so a plain rename does not move the entry.
operation.TruncateToElement(this.EncodeValue(this.newSuperior), 128);
}
operation.aF(108);
break;
}
case ActionAdd:
{
this.AppendOperation("addRequest", this.messageId - 1, trace);
this.AppendField(null, this.baseDn, trace);
operation.ax(this.EncodeValue(this.baseDn));
operation.oa(this.BuildModifications(false));
operation.aF(104);
break;
}
case ActionDelete:
{
this.AppendOperation("delRequest", this.messageId - 1, trace);
this.AppendField(null, this.baseDn, trace);
operation.TruncateToElement(this.EncodeValue(this.baseDn), 74);
break;
}
case ActionCompare:
{
this.AppendOperation("compareDNRequest", this.messageId - 1, trace);
this.AppendField(null, this.baseDn, trace);
list.ax(this.EncodeValue(this.GetAttribute(0).GetStringValue()));
list.ax(this.GetAttributeBytes(this.GetAttribute(0), true));
list.Sk();
operation.ax(this.EncodeValue(this.baseDn));
operation.oa(list);
operation.aF(110);
break;
}
case ActionAbandon:
{
this.AppendOperation("abandonRequest", this.messageId - 1, trace);
this.AppendField("abandonMessageId", this.abandonMessageId + "", trace);
operation.A(this.abandonMessageId, 80);
break;
}
case ActionExtended:
{
this.AppendOperation("extendedReq", this.messageId - 1, trace);
operation.TruncateToElement(this.extendedName, 128);
// The request value is optional and is left out when empty.
if ((this.extendedValue != null) && (this.extendedValue.Length != 0))
{
operation.TruncateToElement(this.extendedValue, ContextTag1);
}
operation.aF(ExtendedRequestTag);
break;
}
}
message.oa(operation);
Asn1Writer controls = null;
if (action == ActionSearch)
{
// Paging and sort controls are added only to searches, and an empty writer means that control is
// not set.
if (this.pagingControl.A() != 0 || this.sortControl.A() != 0)
{
controls = new Asn1Writer();
controls.oa(this.pagingControl);
controls.oa(this.sortControl);
}
}
if (this.requestControlOids.Size() > 0)
{
if (controls == null)
{
controls = new Asn1Writer();
}
int i = 0;
for (; i < this.requestControlOids.Size(); i++)
{
Asn1Writer control = new Asn1Writer();
control.ax((byte[]) this.requestControlOids.Get(i));
// User request controls are always sent as non-critical. An empty value is left out.
control.ai(false);
byte[] value = (byte[]) this.requestControlValues.Get(i);
if (value.Length != 0)
{
control.ax(value);
}
control.Sk();
controls.oa(control);
}
}
if (controls != null)
{
// Tag 160 is context tag 0, constructed, which holds the controls after the operation.
controls.aF(160);
message.oa(controls);
}
message.Sk();
byte[] packet = message.SJ();
this.SendBytes(packet);
// Simple binds and password changes carry a secret in the packet, so for those only the summary is
// traced and the hex dump is left empty.
bool holdsSecret = (action == ActionBind && base.GetState() == 0) || this.currentAction == ActionSetPassword;
this.NotifyAttribute(0, trace.GetText(), holdsSecret ? "" : this.HexDump(packet));
// An unbind gets no response, and without a pending message nobody waits. In both cases the method
// returns right after sending.
if ((action == ActionUnbind) || pending == null)
{
return;
}
// The caller blocks, processing input, until the response handler marks this message finished.
while (!pending.y)
{
if (!this.Ge())
{
throw new CodedException(336, "Protocol error.");
}
this.Tc();
}
}

private string HexDump(byte[] data)
{
TextBuffer2 dump = new TextBuffer2();
TextBuffer2 printable = new TextBuffer2();
int length = data.Length;
// The length is rounded up to whole 16-byte rows, for example 20 bytes give 32. Padding columns
// are printed blank.
int paddedLength = length % 16 == 0 ? length : length + (16 - length % 16);
int offset = 0;
while(offset < paddedLength)
{
if (offset > 0)
{
dump.Append("\r\n");
}
dump.Append(StringUtil2.ToHex((long) offset, 4, true));
dump.Append("  ");
printable.SetLength(0);
int column = 0;
while(column < 16)
{
char shown;
if (offset < length)
{
dump.Append(StringUtil2.ToHex((long) data[offset], 1, true));
int code;
// Only printable ASCII, 32 to 126, is shown in the text column. Every other byte is shown as '.'.
if ((data[offset] >= 32) && (data[offset] <= 126))
{
code = data[offset];
}
else
{
code = 46;
}
shown = (char) code;
}
else
{
dump.Append("  ");
shown = ' ';
}
dump.Append(' ');
printable.Append(shown);
column += 1;
offset += 1;
}
dump.Append("  ").Append(printable.ToString());
}
return dump.ToString();
}

private string ResultCodeText(int code)
{
switch (code)
{
case 0:
{
return "success(" + code + ")";
}
case 1:
{
return "operationsError(" + code + ")";
}
case 2:
{
return "protocolError(" + code + ")";
}
case 3:
{
return "timeLimitExceeded(" + code + ")";
}
case 4:
{
return "sizeLimitExceeded(" + code + ")";
}
case 5:
{
return "compareFalse(" + code + ")";
}
case 6:
{
return "compareTrue(" + code + ")";
}
case 7:
{
return "authMethodNotSupported(" + code + ")";
}
case 8:
{
return "strongerAuthRequired(" + code + ")";
}
case 10:
{
return "referral(" + code + ")";
}
case 11:
{
return "adminLimitExceeded(" + code + ")";
}
case 12:
{
return "unavailableCriticalExtension(" + code + ")";
}
case 13:
{
return "confidentialityRequired(" + code + ")";
}
case 14:
{
return "saslBindInProgress(" + code + ")";
}
case 16:
{
return "noSuchAttribute(" + code + ")";
}
case 17:
{
return "undefinedAttributeType(" + code + ")";
}
case 18:
{
return "inappropriateMatching(" + code + ")";
}
case 19:
{
return "constraintViolation(" + code + ")";
}
case 20:
{
return "attributeOrValueExists(" + code + ")";
}
case 21:
{
return "invalidAttributeSyntax(" + code + ")";
}
case 32:
{
return "noSuchObject(" + code + ")";
}
case 33:
{
return "aliasProblem(" + code + ")";
}
case 34:
{
return "invalidDNSyntax(" + code + ")";
}
case 36:
{
return "aliasDereferencingProblem(" + code + ")";
}
case 48:
{
return "inappropriateAuthentication(" + code + ")";
}
case 49:
{
return "invalidCredentials(" + code + ")";
}
case 50:
{
return "insufficientAccessRights(" + code + ")";
}
case 51:
{
return "busy(" + code + ")";
}
case 52:
{
return "unavailable(" + code + ")";
}
case 53:
{
return "unwillingToPerform(" + code + ")";
}
case 54:
{
return "loopDetect(" + code + ")";
}
case 64:
{
return "namingViolation(" + code + ")";
}
case 65:
{
return "objectClassViolation(" + code + ")";
}
case 66:
{
return "notAllowedOnNonLeaf(" + code + ")";
}
case 67:
{
return "notAllowedOnRDN(" + code + ")";
}
case 68:
{
return "entryAlreadyExists(" + code + ")";
}
case 69:
{
return "objectClassModsProhibited(" + code + ")";
}
case 71:
{
return "affectsMultipleDSAs(" + code + ")";
}
case 80:
{
return "other(" + code + ")";
}
}
return "unknown(" + code + ")";
}

private string ToBase64(byte[] data)
{
Base64Codec codec = new Base64Codec(null, new System.Object());
codec.SetPlain(data);
codec.SetFormat(8);
codec.EncodePlain();
return StringUtil2.ToLatin1String(codec.GetEncoded());
}

private void AppendOperation(string name, int id, ByteBuffer2 trace)
{
trace.AppendString(name + "(" + id + ")");
}

private void AppendField(string name, string value, ByteBuffer2 trace)
{
// Trace fields are written as name="value", as a bare name, as a quoted value, or not at all when
// both are empty.
if (StringUtil2.IsNullOrEmpty(name) && StringUtil2.IsNullOrEmpty(value))
{
return;
}
else if (StringUtil2.IsNullOrEmpty(name) && !StringUtil2.IsNullOrEmpty(value))
{
trace.AppendString(" \"" + value + "\"");
}
else if (!StringUtil2.IsNullOrEmpty(name) && StringUtil2.IsNullOrEmpty(value))
{
trace.AppendString(" " + name);
}
else
{
trace.AppendString(" " + name + "=\"" + value + "\"");
}
}

private Asn1Writer BuildModifications(bool withOperations)
{
Asn1Writer result = new Asn1Writer();
Asn1Writer attribute = null;
Asn1Writer change;
Asn1Writer values = null;
int modOp = -1;
int i = 0;
// The loop runs one step past the last attribute so the group still open at the end is flushed. An
// attribute with a non-empty name starts a new group, and each nameless attribute after it adds
// one more value to that group.
for (; i <= this.GetAttributeCount(); i++)
{
if ((i == this.GetAttributeCount()) || (this.GetAttribute(i).GetStringValue().Length > 0))
{
if (values != null)
{
values.Sr();
attribute.oa(values);
attribute.Sk();
// Add requests pass withOperations false, so modOp stays -1 and the attribute is written without a
// change wrapper. Modify requests wrap each attribute in a change that carries its operation.
if (modOp != -1)
{
change = new Asn1Writer();
change.A(modOp, 10);
change.oa(attribute);
change.Sk();
result.oa(change);
}
else
{
result.oa(attribute);
}
}
attribute = new Asn1Writer();
values = new Asn1Writer();
if (i < this.GetAttributeCount())
{
attribute.ax(this.EncodeValue(this.GetAttribute(i).GetStringValue()));
modOp = withOperations ? this.GetAttribute(i).GetModOp() : -1;
}
}
if (i < this.GetAttributeCount())
{
byte[] value = this.GetAttributeBytes(this.GetAttribute(i), true);
// When a modify deletes (operation 1) with an empty value, no value is written, so the server
// removes the whole attribute rather than one value.
if ((this.currentAction != ActionModify) || (modOp != 1) || ((value != null) && (value.Length != 0)))
{
values.ax(value);
}
}
}
result.Sk();
return result;
}

private static string EscapeDnValue(string value)
{
if (value == null)
{
return "";
}
System.Text.StringBuilder escaped = new System.Text.StringBuilder();
for (int i = 0; i < value.Length; i++)
{
char c = value[i];
// A NUL character is written as \00 in DNs.
if (c == '\0')
{
escaped.Append("\\00");
}
else if (c == ',' || c == '+' || c == '"' || c == '\\' || c == '<' || c == '>' || c == ';' || c == '='
|| (i == 0 && (c == ' ' || c == '#'))
|| (i == value.Length - 1 && c == ' '))
{
escaped.Append('\\').Append(c);
}
else
{
escaped.Append(c);
}
}
return escaped.ToString();
}

private static string EscapeFilterValue(string value)
{
if (value == null)
{
return "";
}
System.Text.StringBuilder escaped = new System.Text.StringBuilder();
// Backslash, '*', parentheses and NUL become \XX hex escapes, so values are matched literally
// inside a filter.
foreach (char c in value)
{
switch (c)
{
case '\\':
escaped.Append("\\5c");
break;
case '*':
escaped.Append("\\2a");
break;
case '(':
escaped.Append("\\28");
break;
case ')':
escaped.Append("\\29");
break;
case '\0':
escaped.Append("\\00");
break;
default:
escaped.Append(c);
break;
}
}
return escaped.ToString();
}

/// <summary>
/// The first RDN is read up to the first comma outside quotes. For example, "CN=Web,OU=Apps" gives
/// "CN=Web", and "CN=\"a,b\",OU=x" keeps the quoted comma.
/// </summary>
private string GetFirstRdn(string dn)
{
string rdn = "";
bool inName = true;
bool inQuotes = false;
int i = 0;
for (; i < dn.Length; i++)
{
char c = dn[i];
if (inName)
{
// The first '=' ends the attribute name. After that, commas can end the RDN.
if (c == '=')
{
inName = false;
}
rdn += c.ToString();
}
else if (inQuotes)
{
if (c == '"')
{
inQuotes = false;
}
rdn += c.ToString();
}
else if (c == '"')
{
inQuotes = true;
rdn += c.ToString();
}
else if (c == '\\' && i + 1 < dn.Length)
{
rdn += c.ToString();
i += 1;
rdn += dn[i].ToString();
}
else if (c == ',')
{
inName = true;
break;
}
else
{
rdn += c.ToString();
}
}
return rdn;
}

private void ReadAttributes(Asn1Writer list)
{
this.attributes = new ObjectList();
int i = 0;
while(true)
{
Asn1Writer attribute = list.H(i, 447);
if (attribute == null)
{
return;
}
Asn1Writer values = attribute.ReadChildAt(1);
byte[] first = AuthenticatorSettings.EmptyBytes;
try
{
first = values.ReadBytesAt(0);
}
catch (CodedException)
{
}
// maxAttributes of -1 means no limit. Once the limit is reached, values are still read and skipped
// so the parse stays in step.
if ((this.maxAttributes == -1) || (this.attributes.Size() < this.maxAttributes))
{
this.attributes.Add(new DirectoryAttribute(this, this.DecodeValue(attribute.ReadBytesAt(0)), first, 0));
}
int index = 1;
while(true)
{
byte[] value = values.y(index++, 447);
if (value == null)
{
break;
}
if ((this.maxAttributes != -1) && (this.attributes.Size() >= this.maxAttributes))
{
continue;
}
// Extra values are stored as attributes with an empty name. Readers treat such an entry as a
// further value of the named attribute before it.
this.attributes.Add(new DirectoryAttribute(this, "", value, 0));
}
i += 1;
}
}

/// <summary>
 /// Get the attribute at the specified index position.
 /// </summary>
/// <param name="index">Index of the attribute.</param>
/// <returns>The attribute.</returns>
public DirectoryAttribute GetAttribute(int index)
{
this.CheckAttributeIndex(index);
return (DirectoryAttribute) this.attributes.Get(index);
}

internal void CheckAttributeIndex(int index)
{
// Valid indexes are 0 to count - 1. Anything else throws code 202.
if ((index < 0) || (index >= this.attributes.Size()))
{
throw new CodedException(202, "Invalid LDAPAttributeIndex.");
}
}

/// <summary>
 /// Get the attributes of the entry.
 /// </summary>
/// <returns>List of attributes.</returns>
public ObjectList GetAttributes()
{
return this.attributes;
}

/// <summary>
 /// Get the number of attributes.
 /// </summary>
/// <returns>Number of attributes.</returns>
public int GetAttributeCount()
{
return this.attributes.Size();
}

private void SetAttributeCount(int count)
{
// A negative count throws code 202. Other counts resize the list.
if (count < 0)
{
throw new CodedException(202, "Invalid LDAPAttributeCount.");
}
this.attributes.SetCount(count);
}

/// <summary>
 /// Add an attribute to the LdapConnection&#39;s attributes. The new attribute
 /// is appended to the list of attributes.
 /// </summary>
/// <param name="attribute">An attribute object.</param>
public void AddAttribute(DirectoryAttribute attribute)
{
attribute.SetConnection(this);
this.attributes.Add(attribute);
}

/// <summary>
 /// Remove an attribute from the LdapConnection&#39;s attribute list.
 /// </summary>
/// <param name="index">An attribute index.</param>
public void RemoveAttribute(int index)
{
this.attributes.RemoveAt(index);
}

/// <summary>
 /// Get a search reference by its index.
 /// </summary>
/// <param name="index">Index of a reference.</param>
/// <returns>The reference.</returns>
public StringValue GetReference(int index)
{
this.CheckReferenceIndex(index);
return (StringValue) this.references.Get(index);
}

internal void CheckReferenceIndex(int index)
{
if ((index < 0) || (index >= this.references.Size()))
{
throw new CodedException(202, "Invalid LDAPReferenceIndex.");
}
else if (this.references.Get(index) == null)
{
this.references.Put(new StringValue(), index);
}
}

/// <summary>
 /// Get the search references.
 /// </summary>
/// <returns>List of references.</returns>
public ObjectList GetReferences()
{
return this.references;
}

/// <summary>
 /// Get the number of search references in the result.
 /// </summary>
/// <returns>Number of search references.</returns>
public int GetReferenceCount()
{
return this.references.Size();
}

/// <summary>
 /// The DN used by operations.
 /// </summary>
public string GetBaseDn()
{
return this.baseDn;
}

/// <summary>
 /// The DN used by operations.
 /// </summary>
public void SetBaseDn(string dn)
{
// A null DN is stored as an empty string, so operations never see null.
this.baseDn = dn == null ? "" : dn;
}

/// <summary>
 /// Whether the old RDN is deleted. Used by modify DN operations.
 /// </summary>
public bool GetDeleteOldRdn()
{
return this.deleteOldRdn;
}

public void SetDeleteOldRdn(bool value)
{
this.deleteOldRdn = value;
}

/// <summary>
 /// The next message id.
 /// </summary>
public int GetMessageId()
{
return this.messageId;
}

/// <summary>
 /// The next message id.
 /// </summary>
public void SetMessageId(int id)
{
this.messageId = id;
}

/// <summary>
 /// The new RDN. Used by modify DN operations.
 /// </summary>
public string GetNewRdn()
{
return this.newRdn;
}

/// <summary>
 /// The new RDN. Used by modify DN operations.
 /// </summary>
public void SetNewRdn(string rdn)
{
this.newRdn = rdn == null ? "" : rdn;
}

/// <summary>
 /// The credential sent with a simple bind.
 /// </summary>
public string GetBindDn()
{
return this.bindCredential;
}

/// <summary>
 /// The credential sent with a simple bind.
 /// </summary>
public void SetBindDn(string value)
{
this.bindCredential = value == null ? "" : value;
}

/// <summary>
/// Set the type of authentication. Unknown values fall back to 0.
/// </summary>
/// <param name="mechanism">Authentication type.</param>
public override void SetState(int mechanism)
{
// Mechanism 6 is allowed outside the 0 to 3 range. Any other out-of-range value falls back to 0, a
// simple bind.
if (mechanism != 6)
{
if ((mechanism < 0) || (mechanism >= 4))
{
mechanism = 0;
}
}
base.SetState(mechanism);
}

public override string GetEncoding()
{
// Version 3 and later use UTF-8. Earlier versions use the encoding returned by ArticleFormatter.
if (this.protocolVersion >= 3)
{
return "UTF-8";
}
return ArticleFormatter.i();
}

/// <summary>
 /// Result code of the last response.
 /// </summary>
public int GetResultCode()
{
return this.resultCode;
}

/// <summary>
 /// Description of the last response.
 /// </summary>
public string GetResultDescription()
{
return this.resultDescription;
}

/// <summary>
 /// Matched DN of the last response.
 /// </summary>
public string GetMatchedDn()
{
return this.matchedDn;
}

/// <summary>
 /// Search alias dereferencing option.
 /// </summary>
public int GetTimeLimit()
{
return this.derefAliases;
}

/// <summary>
 /// Search alias dereferencing option.
 /// </summary>
public void SetTimeLimit(int value)
{
this.derefAliases = value;
}

/// <summary>
 /// Whether searches return attribute values, not just types.
 /// </summary>
public bool GetReturnAttributeValues()
{
return this.returnAttributeValues;
}

/// <summary>
 /// Whether searches return attribute values, not just types.
 /// </summary>
public void SetReturnAttributeValues(bool value)
{
this.returnAttributeValues = value;
}

/// <summary>
 /// Search scope.
 /// </summary>
public int GetSizeLimit()
{
return this.searchScope;
}

/// <summary>
 /// Search scope.
 /// </summary>
public void SetSizeLimit(int value)
{
this.searchScope = value;
}

/// <summary>
 /// Search size limit.
 /// </summary>
public int GetDerefPolicy()
{
return this.sizeLimit;
}

/// <summary>
 /// Search size limit.
 /// </summary>
public void SetDerefPolicy(int value)
{
this.sizeLimit = value;
}

/// <summary>
 /// Search time limit in seconds.
 /// </summary>
public int GetTypesOnlyFlag()
{
return this.timeLimit;
}

/// <summary>
 /// Search time limit in seconds.
 /// </summary>
public void SetTypesOnlyFlag(int value)
{
this.timeLimit = value;
}

/// <summary>
 /// Host name of the server.
 /// </summary>
public string GetHostName()
{
return this.Gx();
}

/// <summary>
 /// Host name of the server.
 /// </summary>
public void SetHostName(string host)
{
this.SetIfModifiedSince(host);
}

/// <summary>
 /// Port of the server.
 /// </summary>
public int GetPort3()
{
return this.GetMailboxSize();
}

/// <summary>
 /// Port of the server.
 /// </summary>
public void SetPort2(int port)
{
this.Ug(port);
}

/// <summary>
 /// Convert a string into lists of controls and values.
 /// </summary>
public void ParseControls(string text, ObjectList oids, ObjectList values)
{
PathSplitter tokens = new PathSplitter(text);
Base64Codec codec = new Base64Codec(null, ((AuthenticatorSettings) this).a);
codec.SetFormat(8);
// Parsing replaces the existing lists.
oids.SetCount(0);
values.SetCount(0);
while (tokens.HasMoreTokens())
{
string oid = tokens.NextToken();
byte[] value = AuthenticatorSettings.EmptyBytes;
// An OID without a following token gets an empty value.
if (tokens.HasMoreTokens())
{
codec.SetEncoded(StringUtil2.GetLatin1Bytes(tokens.NextToken()));
codec.Perform(1);
value = codec.GetPlain();
}
oids.Put(StringUtil2.GetLatin1Bytes(oid));
values.Put(value);
}
}

/// <summary>
 /// Convert lists of controls and values into a string.
 /// </summary>
public string FormatControls(ObjectList oids, ObjectList values)
{
TextBuffer2 text = new TextBuffer2();
Base64Codec codec = new Base64Codec(null, ((AuthenticatorSettings) this).a);
codec.SetFormat(8);
int i = 0;
while(i < oids.Size())
{
codec.SetPlain((byte[]) values.Get(i));
codec.Perform(2);
if (i > 0)
{
text.Append(' ');
}
text.Append(StringUtil2.ToLatin1String((byte[]) oids.Get(i)));
text.Append(' ');
byte[] encoded = codec.GetEncoded();
// An empty value is written as "-" so the OID and value tokens stay paired.
string value = encoded.Length != 0 ? StringUtil2.ToLatin1String(encoded) : "-";
text.Append(value);
i += 1;
}
return text.ToString();
}

/// <summary>
 /// The sort keys sent with the server side sort control.
 /// </summary>
public string GetServerControls()
{
return this.sortControlText;
}

public void SetServerControls(string keys)
{
this.sortControl = new Asn1Writer();
// Sort keys are separated by spaces. A leading '-' reverses the order and "/rule" names a matching
// rule, for example "-cn/caseIgnoreMatch".
this.sortControlText = StringUtil2.Normalize(keys);
// Empty keys leave sortControl empty, so searches send no sort control.
if (this.sortControlText.Length == 0)
{
return;
}
PathSplitter tokens = new PathSplitter(StringUtil2.Normalize(this.sortControlText));
Asn1Writer sortKeys = new Asn1Writer();
while (tokens.HasMoreTokens())
{
string matchingRule = null;
string key = tokens.NextToken();
bool reverse = key.StartsWith("-");
if (reverse)
{
key = StringUtil2.Substring(key, 1);
}
int slash = key.IndexOf("/");
if (slash != -1)
{
matchingRule = StringUtil2.Substring(key, slash + 1);
key = StringUtil2.Substring(key, 0, slash);
}
Asn1Writer sortKey = new Asn1Writer();
sortKey.ax(ArticleFormatter.GetBytes(key));
if (matchingRule != null)
{
sortKey.TruncateToElement(ArticleFormatter.GetBytes(matchingRule), 128);
}
// The reverse flag is tagged 129, context tag 1.
sortKey.B(reverse, 129);
sortKey.Sk();
sortKeys.oa(sortKey);
}
sortKeys.Sk();
this.sortControl.ax(SortControlOid);
this.sortControl.ai(false);
this.sortControl.ax(sortKeys.SJ());
this.sortControl.Sk();
}

/// <summary>
 /// Build the simple paged results control for the next search operation.
 /// </summary>
 internal void BuildPagingControl()
 {
 pagingControl = new Asn1Writer();
 // A page size of 0 leaves the control empty, which turns paging off.
 if (pageSize == 0)
 {
 return;
 }
 Asn1Writer seq = new Asn1Writer();
 seq.ak(pageSize);
 seq.ax(pageCookie);
 seq.Sk();
 pagingControl.ax(PagedResultsOid);
 pagingControl.ai(false);
 pagingControl.ax(seq.SJ());
 pagingControl.Sk();
 }

/// <summary>
 /// Page size.
 /// </summary>
 public int GetPageSize()
 {
 return pageSize;
 }

/// <summary>
 /// Page size; 0 turns paging off.
 /// </summary>
 public void SetPageSize(int size)
 {
 this.pageSize = size;
 // Changing the page size drops any cookie, so paging starts again from the first page.
 this.pageCookie = AuthenticatorSettings.EmptyBytes;
 this.BuildPagingControl();
 }

/// <summary>
/// Convert ldap result code into a string.
/// </summary>
/// <param name="code">Ldap result code</param>
/// <returns>Ldap result name.</returns>
internal static string ResultCodeName(int code)
{
switch (code)
{
case 0:
{
return "[ok]";
}
case 1:
{
return "[operations error]";
}
case 2:
{
return "[protocol error]";
}
case 3:
{
return "[time limit exceeded]";
}
case 4:
{
return "[size limit exceeded]";
}
case 5:
{
return "[false]";
}
case 6:
{
return "[true]";
}
case 7:
{
return "[auth method not supported]";
}
case 8:
{
return "[strong auth required]";
}
case 16:
{
return "[no such attribute]";
}
case 17:
{
return "[undefined attribute type]";
}
case 18:
{
return "[inappropriate matching]";
}
case 19:
{
return "[constraint violation]";
}
case 20:
{
return "[attribute or value exists]";
}
case 21:
{
return "[invalid attribute syntax]";
}
case 32:
{
return "[no such object]";
}
case 33:
{
return "[alias problem]";
}
case 34:
{
return "[invalid dn syntax]";
}
case 35:
{
return "[is leaf]";
}
case 36:
{
return "[alias dereferencing problem]";
}
case 48:
{
return "[inappropriate authentication]";
}
case 49:
{
return "[invalid credentials]";
}
case 50:
{
return "[insufficient access rights]";
}
case 51:
{
return "[busy]";
}
case 52:
{
return "[unavailable]";
}
case 53:
{
return "[unwilling to perform]";
}
case 54:
{
return "[loop detect]";
}
case 64:
{
return "[naming violation]";
}
case 65:
{
return "[object class violation]";
}
case 66:
{
return "[not allowed on non leaf]";
}
case 67:
{
return "[not allowed on rdn]";
}
case 68:
{
return "[entry already exists]";
}
case 69:
{
return "[object class mods prohibited]";
}
case 80:
{
return "[other]";
}
}
return "";
}

internal void ReadResponseControls(Asn1Writer list)
{
Asn1Writer control;
Asn1Writer value = null;
byte[] oid;
byte[] controlValue;
int i = 0;
while(true)
{
try
{
control = list.ReadChildAt(i);
oid = control.ReadBytesAt(0);
int position = 1;
try
{
value = control.ReadChildAt(position);
}
catch (CodedException)
{
}
// An element tagged 1 (ASN.1 BOOLEAN) is the optional criticality flag. It is skipped so that
// position points at the control value.
if ((value != null) && (value.A() == 1))
{
try
{
value = control.ReadChildAt(position = position + 1);
}
catch (CodedException)
{
}
}
// A control without a value gets an empty array.
controlValue = value != null ? control.ReadBytesAt(position) : AuthenticatorSettings.EmptyBytes;
}
catch (CodedException)
{
break;
}
try
{
// A paged results control supplies the cookie for the next page. While paging is active, the
// control is used internally and is not listed among the response controls.
if (ByteBuffer4.ArrayEquals(oid, PagedResultsOid))
{
value.TruncateToElement();
this.pageCookie = value.ReadBytesAt(1);
if (this.pagingControl.A() != 0)
{
i += 1;
continue;
}
}
this.responseControlOids.Put(oid);
this.responseControlValues.Put(controlValue);
}
catch (CodedException)
{
}
i += 1;
}
}

private void ReadReferences(int tag, Asn1Writer list, int id)
{
try
{
this.references.Clear();
int i = 0;
while (true)
{
string reference = this.DecodeValue(list.ReadBytesAt(i));
this.references.Add(new StringValue(reference));
// Only search result references are reported one by one. References inside a result are just
// stored.
if (tag == SearchResultReferenceTag)
{
this.NotifyReference(id, reference);
if (this.reportReferencesAsEntries)
{
this.NotifyEntry(id, reference);
}
}
i += 1;
}
}
catch (CodedException)
{
}
}

/// <summary>
 /// Get the value of an attribute as bytes. It is the responsibility of the caller to encode and escape
 /// this binary data properly.
 /// </summary>
/// <param name="attribute">Attribute object.</param>
/// <param name="raw">true for the raw bytes, false for the converted bytes.</param>
/// <returns>Byte array of the attribute value.</returns>
public byte[] GetAttributeBytes(DirectoryAttribute attribute, bool raw)
{
// A value given as a string is encoded again with the current protocol encoding each time, so a
// version change takes effect.
if (attribute.GetOriginalString() != null)
{
byte[] encoded = this.EncodeValue(attribute.GetOriginalString());
attribute.SetRawBytes(encoded);
attribute.SetConnection(this);
}
if (!raw)
{
return attribute.GetConvertedBytes();
}
else
{
return attribute.GetRawBytes();
}
}

/// <summary>
 /// Convert from the protocol encoding.
 /// </summary>
public string DecodeValue(byte[] data)
{
// The protocol version chooses the string conversion, so it must be set before values are decoded.
if (this.protocolVersion >= 3)
{
return StringUtil2.DecodeUtf8(data);
}
else
{
return StringUtil2.ToLatin1String(data);
}
}

/// <summary>
 /// Convert to the protocol encoding.
 /// </summary>
public byte[] EncodeValue(string text)
{
if (this.protocolVersion >= 3)
{
return StringUtil2.GetUtf8Bytes(text);
}
else
{
return StringUtil2.GetLatin1Bytes(text);
}
}

/// <summary>
 /// Whether GUID attributes are returned in friendly form.
 /// </summary>
public bool IsFriendlyGuidEnabled()
{
return this.friendlyGuid;
}

/// <summary>
 /// Whether GUID attributes are returned in friendly form.
 /// </summary>
public void SetFriendlyGuidEnabled(bool value)
{
this.friendlyGuid = value;
}

/// <summary>
 /// Whether SID attributes are returned in friendly form.
 /// </summary>
public bool IsFriendlySidEnabled()
{
return this.friendlySid;
}

/// <summary>
 /// Whether SID attributes are returned in friendly form.
 /// </summary>
public void SetFriendlySidEnabled(bool value)
{
this.friendlySid = value;
}

/// <summary>
 /// Process received LDAP packets.
 /// </summary>
 /// <param name="data">Received bytes.</param>
 /// <param name="last">Whether these are the last bytes.</param>
 public override void ProcessBytes(byte[] data, bool last)
 {
 this.receiveBuffer.c(data);
 try
 {
 while (this.receiveBuffer.HasMoreData())
 {
 if (!this.GetLastResponse())
 {
 return;
 }
 Asn1Writer response = this.receiveBuffer.c();
 Asn1Writer entry;
 Asn1Writer op;
 int id = response.ReadInteger(0);
 // With IgnoreUnidentifiedPackets on, a packet for another message id, or one arriving after the
 // current message is finished, stops processing of the buffer.
 if (this.ignoreUnidentifiedPackets && ((BaseCodec)this).S != null)
 {
 if (((((BaseCodec)this).S.v != id) && (id != this.messageId - 1)) || ((BaseCodec)this).S.y)
 {
 return;
 }
 }
 op = response.ReadChildAt(1);
 int tag = op.A();
 ByteBuffer2 trace = new ByteBuffer2();
 switch (tag)
 {
case 97:
{
this.AppendOperation("bindResponse", id, trace);
break;
}
case 103:
{
this.AppendOperation("modifyResponse", id, trace);
break;
}
case 105:
{
this.AppendOperation("addResponse", id, trace);
break;
}
case 107:
{
this.AppendOperation("delResponse", id, trace);
break;
}
case 109:
{
this.AppendOperation("modifyRDNResponse", id, trace);
break;
}
case 111:
{
this.AppendOperation("compareDNResponse", id, trace);
break;
}
case 101:
{
this.AppendOperation("searchResDone", id, trace);
break;
}
case 115:
{
this.AppendOperation("searchResRef", id, trace);
break;
}
case 100:
{
this.AppendOperation("searchResEntry", id, trace);
break;
}
case 120:
{
this.AppendOperation("extendedResp", id, trace);
break;
}
 }
 switch (tag)
 {
 case 97:
 case 101:
 case 103:
 case 105:
 case 107:
 case 109:
 case 111:
 // The result code, matched DN and description are the first three fields of every LDAP result. An
 // empty description is replaced by a short bracketed name.
 this.resultCode = op.ReadInteger(0);
 this.AppendField(this.ResultCodeText(this.resultCode), null, trace);
 this.matchedDn = this.DecodeValue(op.ReadBytesAt(1));
 this.AppendField(null, this.matchedDn, trace);
 this.resultDescription = this.DecodeValue(op.ReadBytesAt(2));
 if (this.resultDescription.Length == 0)
 {
 this.resultDescription = LdapConnection.ResultCodeName(this.resultCode);
 }
 else
 {
 this.AppendField("desc", this.resultDescription, trace);
 }
 // While a SASL bind is in progress, the server token is kept for the next bind round. The pending
 // message is marked finished so the bind loop can send again.
 if (this.resultCode == ResultSaslBindInProgress)
 {
 this.saslToken = op.ReadBytesAt(3);
 this.AppendField("saslToken", this.ToBase64(this.saslToken), trace);
 if (((BaseCodec)this).S != null)
 {
 ((BaseCodec)this).S.y = true;
 }
 }
 else
 {
 try
 {
 // Any referral list in the result is read. A result without one is ignored.
 this.ReadReferences(SearchResultDoneTag, op.ReadChildAt(3), id);
 }
 catch (System.Exception)
 {
 }
 // A searchResDone is reported later, with paging and response controls. Every other result is
 // reported here and then ends the pending message.
 if (tag != SearchResultDoneTag)
 {
 this.NotifyResult(id, this.matchedDn, this.resultCode, this.resultDescription);
 // The references list is replaced after reporting, so references from one result do not carry
 // over to the next operation.
 this.references = new ObjectList();
 if (((BaseCodec)this).S != null)
 {
 ((BaseCodec)this).S.y = true;
 }
 }
 }
 break;
 case 115:
 this.ReadReferences(SearchResultReferenceTag, op, id);
 break;
 case 100:
 this.matchedDn = this.DecodeValue(op.ReadBytesAt(0));
 this.AppendField(null, this.matchedDn, trace);
 entry = op.ReadChildAt(1);
 this.ReadAttributes(entry);
 if (this.currentAction == ActionListGroups)
 {
 this.NotifyUserEntry(this.SetTargetFile("name"), this.SetTargetFile("description"), this.SetTargetFile("distinguishedName"));
 }
 else if (this.currentAction == ActionListGroupMembers)
 {
 this.NotifyGroupEntry(this.SetTargetFile("name"), this.SetTargetFile("description"), this.SetTargetFile("lastLogon"), this.SetTargetFile("memberOf"), this.SetTargetFile("distinguishedName"));
 }
 else if (this.currentAction == ActionListComputers)
 {
 int logonCount;
 int.TryParse(this.SetTargetFile("logonCount"), out logonCount);
 this.NotifyComputerEntry(this.SetTargetFile("name"), this.SetTargetFile("operatingSystem"), this.SetTargetFile("lastLogon"), logonCount, this.SetTargetFile("distinguishedName"));
 }
 else if (!this.listingUserGroups)
 {
 this.NotifyEntry(id, this.matchedDn);
 }
 break;
 case 120:
 this.resultCode = op.ReadInteger(0);
 this.AppendField(this.ResultCodeText(this.resultCode), null, trace);
 this.matchedDn = this.DecodeValue(op.ReadBytesAt(1));
 this.AppendField(null, this.matchedDn, trace);
 this.resultDescription = this.DecodeValue(op.ReadBytesAt(2));
 if (this.resultDescription.Length == 0)
 {
 this.resultDescription = LdapConnection.ResultCodeName(this.resultCode);
 }
 else
 {
 this.AppendField("desc", this.resultDescription, trace);
 }
 try
 {
 this.extendedName = op.ReadBytesAt(3);
 }
 catch (CodedException)
 {
 this.extendedName = AuthenticatorSettings.EmptyBytes;
 }
 try
 {
 this.extendedValue = op.ReadBytesAt(4);
 }
 catch (CodedException)
 {
 this.extendedValue = AuthenticatorSettings.EmptyBytes;
 }
 // During StartTLS the extended response is used internally and is not forwarded to the listener.
 // A different response name or a non-zero result code fails the handshake with code 336.
 if (this.sslState == SslStarting)
 {
 if ((this.extendedName.Length != 0) && !ByteBuffer4.ArrayEquals(this.extendedName, StartTlsOid))
 {
 this.SetPendingError(new CodedException(336, "Protocol error."));
 }
 else if (this.resultCode != 0)
 {
 string message = "Cannot establish secure connection. Server error code [" + this.resultCode + "]";
 this.SetPendingError(new CodedException(336, message));
 }
 else
 {
 this.OZ();
 this.sslState = SslEstablished;
 }
 // The StartTLS name and value are cleared so they do not leak into a later extended operation.
 this.extendedName = this.extendedValue = AuthenticatorSettings.EmptyBytes;
 }
 else
 {
 this.NotifyExtended(id, this.matchedDn, this.resultCode, this.resultDescription, ArticleFormatter.GetString(this.extendedName), this.extendedValue);
 }
 if (((BaseCodec)this).S != null)
 {
 ((BaseCodec)this).S.y = true;
 }
 break;
 default:
 // An unknown response tag sets result code 336 and reports a protocol error.
 this.resultCode = 336;
 this.resultDescription = "unknown response type: " + op.A() + ".";
 this.AppendField(this.resultDescription, null, trace);
 this.SetPendingError(new CodedException(336, "LDAP protocol error. " + this.resultDescription));
 this.y(((AuthenticatorSettings)this).o);
 break;
 }
 switch (tag)
 {
 case 97:
 case 103:
 case 105:
 case 107:
 case 109:
 case 111:
 try
 {
 this.ReadResponseControls(response.ReadChildAt(2));
 }
 catch (CodedException)
 {
 }
 break;
 case 101:
 // The cookie is cleared before the controls are read. A response without a paged results control
 // then counts as the last page.
 this.pageCookie = AuthenticatorSettings.EmptyBytes;
 try
 {
 this.ReadResponseControls(response.ReadChildAt(2));
 }
 catch (CodedException)
 {
 }
 if (this.pageCookie.Length != 0)
 {
 this.AppendField("pageCookie", this.ToBase64(this.pageCookie), trace);
 // The listener gets a one-element array and sets its first element to true to stop paging. Each
 // further page is sent here, from inside receive processing, without waiting for a response.
 bool[] stop = new bool[]{false};
 this.NotifyPage(id, this.matchedDn, this.resultCode, this.resultDescription, stop);
 if ((this.pagingControl.A() != 0) && !stop[0])
 {
 this.BuildPagingControl();
 try
 {
 // A follow-up page request must repeat the attribute list of the first request. The entries just
 // received have replaced the attributes list, so the names saved in pagedAttributeNames are sent
 // instead. The finally block clears the flag even when sending fails.
 this.continuingPage = true;
 this.WriteRequest(ActionSearch, null);
 // Leaving the switch here skips marking the pending message finished, so the caller keeps waiting
 // for the next page.
 break;
 }
 finally
 {
 this.continuingPage = false;
 }
 }
 this.pageCookie = AuthenticatorSettings.EmptyBytes;
 this.BuildPagingControl();
 if (((BaseCodec)this).S != null)
 {
 ((BaseCodec)this).S.y = true;
 }
 }
 else
 {
 this.NotifyDone(id, this.matchedDn, this.resultCode, this.resultDescription);
 // Rebuilding the control after the last page leaves an empty cookie, so the next search starts
 // from the first page.
 this.BuildPagingControl();
 this.references = new ObjectList();
 if (((BaseCodec)this).S != null)
 {
 ((BaseCodec)this).S.y = true;
 }
 }
 break;
 }
 // Every received message is traced with direction 1, with its summary and a hex dump.
 this.NotifyAttribute(1, trace.GetText(), this.HexDump(response.bgk));
 }
 }
 catch (CodedException ex)
 {
 this.y(ex);
 }
 // The receive buffer is reset after processing, including after an error.
 this.receiveBuffer.k();
 }

/// <summary>
 /// Forwards the event to the observer.
 /// </summary>
 public override void OnBound(int code, string text)
 {
 if (this.observer != null)
 {
 this.observer.TV(code, text);
 }
 } 

/// <summary>
 /// Forwards the event to the observer.
 /// </summary>
 public override void OnDeliverSm(string text, int code, string detail, string extra)
 {
 if (this.observer != null)
 {
 this.observer.nV(text, code, detail);
 }
 }

    /// <summary>
 /// Forwards the event to the observer.
 /// </summary>
 public override void OnDisconnected(int code, string text)
 {
 if (this.observer != null)
 {
 this.observer.Ta(code, text);
 }
 }

    /// <summary>
 /// Forwards the event to the observer.
 /// </summary>
 public override void OnStatus(int code, string text)
 {
 if (this.observer != null)
 {
 this.observer.Tl(code, text);
 }
 }

    /// <summary>
 /// Called after an operation response is processed.
 /// </summary>
 /// <param name="id">Message id.</param>
 /// <param name="dn">Matched DN.</param>
 /// <param name="code">Result code.</param>
 /// <param name="description">Result description.</param>
 public void NotifyResult(int id, string dn, int code, string description)
 {
 if (this.observer != null)
 {
 this.observer.RT(id, dn, code, description);
 }
 } 

    /// <summary>
 /// Called for each search result entry.
 /// </summary>
 /// <param name="id">Message id.</param>
 /// <param name="dn">Entry DN.</param>
 public void NotifyEntry(int id, string dn)
 {
 if (this.observer != null)
 {
 this.observer.TX(id, dn);
 }
 }

    /// <summary>
 /// Called for each search result reference.
 /// </summary>
 /// <param name="id">Message id.</param>
 /// <param name="reference">The reference.</param>
 public void NotifyReference(int id, string reference)
 {
 if (this.observer != null)
 {
 this.observer.TJ(id, reference);
 }
 }

    /// <summary>
 /// Called when a search is done.
 /// </summary>
 /// <param name="id">Message id.</param>
 /// <param name="dn">Matched DN.</param>
 /// <param name="code">Result code.</param>
 /// <param name="description">Result description.</param>
 public void NotifyDone(int id, string dn, int code, string description)
 {
 if (this.observer != null)
 {
 this.observer.Rq(id, dn, code, description);
 }
 }

    /// <summary>
 /// Called when a page of a paged search is done.
 /// </summary>
 /// <param name="id">Message id.</param>
 /// <param name="dn">Matched DN.</param>
 /// <param name="code">Result code.</param>
 /// <param name="description">Result description.</param>
 /// <param name="stop">Set the first element to true to stop paging.</param>
 public void NotifyPage(int id, string dn, int code, string description, bool[] stop)
 {
 if (this.observer != null)
 {
 this.observer.h(id, dn, code, description, stop);
 }
 }

    /// <summary>
 /// Called after an extended response is processed.
 /// </summary>
 /// <param name="id">Message id.</param>
 /// <param name="dn">Matched DN.</param>
 /// <param name="code">Result code.</param>
 /// <param name="description">Result description.</param>
 /// <param name="name">Response name.</param>
 /// <param name="value">Response value.</param>
 public void NotifyExtended(int id, string dn, int code, string description, string name, byte[] value)
 {
 if (this.observer != null)
 {
 this.observer.h(id, dn, code, description, name, value);
 }
 }

  /// <summary>
 /// Called with the trace of a sent or received message.
 /// </summary>
 /// <param name="direction">0 for sent, 1 for received.</param>
 /// <param name="description">Message description.</param>
 /// <param name="dump">Hex dump of the message.</param>
 public void NotifyAttribute(int direction, string description, string dump)
 {
 if (this.observer != null)
 {
 this.observer.na(direction, description, dump);
 }
 }
 
 /// <summary>
 /// Called for each group found.
 /// </summary>
 public void NotifyUserEntry(string name, string description, string dn)
 {
 }

 /// <summary>
 /// Called for each group member found.
 /// </summary>
 public void NotifyGroupEntry(string name, string description, string lastLogon, string memberOf, string dn)
 {
 }

 /// <summary>
 /// Called for each computer found.
 /// </summary>
 public void NotifyComputerEntry(string name, string operatingSystem, string lastLogon, int logonCount, string dn)
 {
 }

 private static byte[] PagedResultsOid = StringUtil2.GetLatin1Bytes("1.2.840.113556.1.4.319");
 private static byte[] SortControlOid = StringUtil2.GetLatin1Bytes("1.2.840.113556.1.4.473");
 private static byte[] StartTlsOid = StringUtil2.GetLatin1Bytes("1.3.6.1.4.1.1466.20037");
}
}
