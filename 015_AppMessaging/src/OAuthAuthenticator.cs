/*
 * Obtains OAuth access tokens over HTTP for several client profiles and grant types and returns
 * them as a Bearer authorization header. GetAuthorizationHeader2 picks a flow from the profile and
 * grant type. Interactive flows build an authorization URL, open a browser and run a local web
 * server whose requests arrive in CombinePath, which checks the state value and pulls out the code
 * or token. Token endpoints are reached through PostTokenRequest, which refills the shared
 * parameters list from the JSON reply and copies the token fields into the instance. Settings are
 * read and written by name through GetContentText, and ResetFields restores the per-session
 * defaults.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Globalization;


using System.Net;
using System.Net.Sockets;


namespace App.Messaging
{
internal sealed class OAuthAuthenticator : HttpRequester2
{
  /// <summary>
  /// Codes passed to CodedException by the checks below; for example, 809 is thrown whenever a flow
  /// needs an authorization code it does not have.
  /// </summary>
  public const int ErrorNoAccessToken = 801;
  public const int ErrorMissingServerAuthUrl = 802;
  public const int ErrorMissingClientId = 803;
  public const int ErrorMissingClientSecret = 804;
  public const int ErrorInvalidConfiguration = 805;
  public const int ErrorUnsupportedTokenType = 806;
  public const int ErrorMissingScope = 807;
  public const int ErrorMissingCertificate = 808;
  public const int ErrorMissingAuthorizationCode = 809;
  public const int ErrorMissingServerTokenUrl = 810;
  public const int ErrorServiceResponse = 811;
  public const int ErrorServiceNotFound = 812;
  public const int ErrorInvalidSignatureAlgorithm = 814;
  public const int ErrorSignatureFailed = 815;

  /// <summary>
  /// Client profile values stored in profile. GetAuthorizationHeader2 switches on them, using the
  /// literals 1 and 2 for the web server and device cases.
  /// </summary>
  private const int ProfileApplication = 0;
  private const int ProfileWebServer = 1;
  private const int ProfileDevice = 2;
  private const int ProfileMobile = 3;
  private const int ProfileBrowser = 4;
  private const int ProfileJwt = 5;

  /// <summary>
  /// Values of tokenType: ExtractHeader sets them, and GetAuthorizationHeader2 refuses anything but
  /// Bearer.
  /// </summary>
  private const int TokenTypeBearer = 0;
  private const int TokenTypeMac = 1;

  /// <summary>
  /// Grant types take effect only under the application and mobile profiles (see IsGrantType). The
  /// GrantType setting clamps values outside 0 to 3 back to GrantAuthorizationCode.
  /// </summary>
  public const int GrantAuthorizationCode = 0;
  public const int GrantImplicit = 1;
  public const int GrantPassword = 2;
  public const int GrantClientCredentials = 3;

  public const int GrantCount = 3;

  /// <summary>
  /// RS256 is the only JWT algorithm AuthorizeWithJwt will sign with. The setting also accepts the
  /// RSA-SHA256 spelling as an alias for it.
  /// </summary>
  private const string AlgorithmRs256 = "RS256";
  private const string AlgorithmRsaSha256 = "RSA-SHA256";

  /// <summary>
  /// Office 365 discovery endpoint, queried after a code exchange, and the default resource sent to
  /// the token endpoint before the real service resource is known.
  /// </summary>
  private const string DiscoveryServicesUrl = "https://api.office.com/discovery/v2.0/me/services";
  private const string DiscoveryResource = "https://api.office.com/discovery/";
  private IAuthenticationHost host;
  private string accessToken;
  private string authorizationCode;
  private string scope;
  private string authorizationUrl;
  /// <summary>
  /// When true, each interactive flow rebuilds authorizationUrl itself. Setting AuthorizationURL to
  /// a non-empty value clears it for one flow, and the flow then sets it back to true.
  /// </summary>
  private bool autoAuthorizationUrl = true;
  private string clientId;
  private int profile;
  private string clientSecret;
  /// <summary>
  /// Holds two kinds of NamedValue. Enabled entries are request parameters that
  /// BuildAuthorizationUrl puts in the URL; entries created with false are fields read back from a
  /// redirect or a token response. PostTokenRequest clears the whole list, request entries
  /// included.
  /// </summary>
  private ObjectList parameters = new ObjectList();
  private string refreshToken;
  private string redirectUri;
  private string serverAuthUrl;
  private string serverTokenUrl;
  /// <summary>
  /// Local listener for the browser redirect; its requests are handled by CombinePath. requestQueue
  /// holds the requests CombinePath receives on a thread other than bit, until UpdateConnections
  /// flushes them.
  /// </summary>
  private RequestHandler webServer;
  private WriteBatch requestQueue;
  private bool reuseWebServer = true;
  private string webServerHost = "localhost";
  private int webServerPort;
  private JsonParser json;
  /// <summary>
  /// Device flow timing: the seconds between polls and the remaining budget. A reply's expires_in
  /// replaces the budget, and PollDeviceToken subtracts one interval per poll.
  /// </summary>
  private int pollingInterval = 5;
  private int remainingSeconds = 1000;
  private int tokenType;
  private string successResponse;
  private string failedResponse;
  /// <summary>
  /// Zero means the web server wait has no deadline; otherwise timeoutDeadline is computed when the
  /// waiting starts.
  /// </summary>
  private int browserResponseTimeout;
  private long timeoutDeadline;
  /// <summary>
  /// Set by ResetSession and cleared at the start of GetAuthorizationHeader2. The wait loops and
  /// device polling stop when they see it.
  /// </summary>
  private bool cancelled;
  private int grantType;
  private bool webServerUseSsl;
  private int webServerCertStoreType;
  private string jwtAssertion;
  private int jwtCertStoreType;
  private string tokenInfoUrl = "";
  private ObjectList tokenInfoNames = new ObjectList();
  private ObjectList tokenInfoValues = new ObjectList();
  private string webServerCertStore = "";
  private string webServerCertStorePassword = "";
  private string webServerCertSubject = "*";
  private string jwtCertStore = "";
  private string jwtCertStorePassword = "";
  private string jwtCertSubject = "*";
  private string jwtSubject = "";
  private string jwtIssuer = "";
  private string jwtAudience = "";
  private string jwtAlgorithm = "";
  private int jwtValidityTime = 3600;
  private string serviceAccountJson = "";
  /// <summary>
  /// Parallel lists of extra form fields appended to token requests. Index i of one list pairs with
  /// index i of the other, and FormVarCount resizes both together.
  /// </summary>
  private StringList formVarNames = new StringList();
  private StringList formVarValues = new StringList();
  private string office365Capability = "";
  private string office365ApiVersion = "";
  private string office365Endpoint = "";
  /// <summary>
  /// When false, a code exchange leaves out redirect_uri if it is empty.
  /// </summary>
  private bool includeEmptyRedirectUri = true;

  /// <summary>
  /// Holding the monitor on a, wakes waiting threads and then waits in 20 ms slices until the queue
  /// reports idle. The calling thread returns only after the queue has drained.
  /// </summary>
  private void WaitForQueue()
	{
	  lock (a)
	  {
		Platform.PulseAll(a);
		while (!this.requestQueue.IsIdle())
		   Platform.WaitFor(a, 20);
		Platform.PulseAll(a);
	  }
	}

  /// <summary>
  /// Handles one request from the local redirect listener: ae identifies the connection and ag is
  /// the request target. A call from a thread other than bit is queued, and its caller blocks in
  /// WaitForQueue without touching the listener.
  /// </summary>
  internal void CombinePath(string ae, string ag)
	{
	  if (bit != null && Platform.CurrentThread() != bit)
	  {
		this.requestQueue.Enqueue(ae, ag);
		WaitForQueue();
		return;
	  }
	  // Splits the target at the first '?' only when the '?' comes after position 0. For
	  // "/?code=abc&state=xyz" the path is "/" and the query is "code=abc&state=xyz".
	  string ak = ag;
	  string al = System.String.Empty;
	  int an = ag.IndexOf("?");
	  if (an > 0)
	  {
		ak = StringUtil2.Substring(ag, 0, an);
		al = StringUtil2.Substring(ag, an + 1);
	  }
	  bool ao = false;
	  StringList ap = new StringList();
	  Split(StringUtil2.Decode(3, al), "&", ap);
	  // A state mismatch marks the request as failed before any code or token is read, so a
	  // redirect whose state differs gets the failure page.
	  if (!StateMatches(ap))
	  {
		ao = false;
	  }
	  else
	  if (IsGrantType(1))
	  {
		// Implicit grant: the redirect itself carries the token fields. Every pair is kept as a
		// response entry, and access_token, refresh_token, token_type and expires_in are copied
		// into the instance. Only access_token marks success.
		StringList
		bg = new StringList();
		for (int bk = 0; bk < ap.Size(); ++bk)
		{
		  bg.Clear();
		  Split(ap.Get(bk), "=", bg);
		  // Pairs that do not split into exactly two pieces are skipped.
		  if (bg.Size() == 2)
		  {
			this.parameters.Add(new NamedValue(bg.Get(0), bg.Get(1), false));
			string bl = bg.Get(0).ToLower(CultureInfo.InvariantCulture);
			if (bl.Equals("access_token"))
			{
			  SetAccessToken(bg.Get(1));
			  ao = true;
			}
			else
			if (bl.Equals("refresh_token"))
			{
			  SetTargetFile(bg.Get(1));
			}
			else
			if (bl.Equals("token_type"))
			{
			  ExtractHeader(bg.Get(1));
			}
			else
			if (bl.Equals("expires_in"))
			{
			  SetExpiresIn(bg.Get(1));
			}
		  }
		}
	  }
	  else
	  {
		// Code flows: the first code parameter, with its name matched without case, becomes
		// authorizationCode and ends the scan.
		StringList
		bn = new StringList();
		for (int bo = 0; bo < ap.Size(); ++bo)
		{
		  bn.Clear();
		  Split(ap.Get(bo), "=", bn);
		  if (bn.Size() == 2 && EqualsIgnoreCase(bn.Get(0), "code"))
		  {
			this.authorizationCode = bn.Get(1);
			ao = true;
			break;
		  }
		}
	  }
	  // Any path other than "/", such as "/favicon.ico", gets a 404, and the listener stays open
	  // for the real redirect.
	  bool au = false;
	  if (ak != null && !ak.Equals("/"))
	  {
		au = true;
	  }
	  // Header and body travel in one-element arrays so that the host can replace either one in
	  // RaiseResponseReady before it is sent.
	  string[]
	  aw = new string[]
	  {
		 "Content-Type: text/html\r\n"
	  };
	  string[]
	  ax = new string[]
	  {
		ao ? this.successResponse : this.failedResponse
	  };
	  if (au)
	  {
		aw[0] = "HTTP/1.1 404 Not Found\r\nConnection: Close\r\n";
		ax[0] = "Not Found";
	  }
	  RaiseResponseReady(ak, al, aw, ax);
	  // Completes whatever header text is present. A missing status line gets a 200 line in front,
	  // a trailing CRLF is ensured, and Content-Length is added from ax[0].Length when absent. The
	  // default header therefore becomes the 200 line, the Content-Type line, a Content-Length
	  // line and a blank line before the body.
	  string be = aw[0];
	  if (!be.StartsWith("HTTP/", StringComparison.Ordinal))
	  {
		be = "HTTP/1.1 200 OK\r\n" + be;
	  }
	  if (!be.EndsWith("\r\n", StringComparison.Ordinal))
	  {
		be = be + "\r\n";
	  }
	  if (be.IndexOf("Content-Length") < 0)
	  {
		be = be + "Content-Length: " + ax[0].Length + "\r\n";
	  }
	  be = be + "\r\n" + ax[0];
	  this.webServer.SendBytes(ae, StringUtil2.GetUtf8Bytes(be));
	  this.webServer.CloseConnection(ae);
	  // Only a request to the root path stops accepting and listening, whether it succeeded or
	  // failed. Requests that got a 404 leave the listener running.
	  if (!au)
	  {
		this.webServer.SetAccepting(false);
		this.webServer.StopListening();
	  }
	}

  /// <summary>
  /// Passes when no enabled state parameter was sent. Otherwise the query must hold a state pair
  /// whose value equals the stored one exactly, and a query without state fails. The name is
  /// compared without case and the value with case.
  /// </summary>
  private bool StateMatches(StringList ae)
	{
	  int ag = FindParameter("state", true);
	  if (ag < 0)
	  {
		return true;
	  }
	  string ak = ((NamedValue)this.parameters.Get(ag)).GetValue();
	  StringList al = new StringList();
	  for (int an = 0; an < ae.Size(); ++an)
	  {
		al.Clear();
		Split(ae.Get(an), "=", al);
		if (al.Size() == 2 && EqualsIgnoreCase(al.Get(0), "state"))
		{
		  return al.Get(1).Equals(ak);
		}
	  }
	  return false;
	}

  /// <summary>
  /// Draws 16 random bytes and formats them as 32 lowercase hex characters. BuildAuthorizationUrl
  /// stores the result as the state parameter that StateMatches checks later.
  /// </summary>
  private static string NewState()
	{
	  byte[] ae = new byte[16];
	  using (System.Security.Cryptography.RandomNumberGenerator ag = System.Security.Cryptography.RandomNumberGenerator.Create())
	  {
		ag.GetBytes(ae);
	  }
	  return BitConverter.ToString(ae).Replace("-", "").ToLowerInvariant();
	}

  /// <summary>
  /// These event methods forward to the host only when the constructor found one; with no host,
  /// each event is dropped. The progress, transfer and finished events forward only when their
  /// first argument is 1.
  /// </summary>
  public void RaiseResponseReady(string ae, string ag, string[] ak, string[] al)
	{
	  if (this.host != null)
	  {
		this.host.RX(ae, ag, ak, al);
	  }
	}

  public void RaiseLaunchBrowser(string[] ae, string[] ag)
	{
	  if (this.host != null)
	  {
		this.host.qG(ae, ag);
	  }
	}

  public override void OnBound(int ae, string ag)
	{
	  if (this.host != null)
	  {
		this.host.qa(ae, ag);
	  }
	}

  public override void OnDeliverSm(string ae, int ag, string ak, string al)
	{
	  if (this.host != null)
	  {
		// The last argument is not passed on to the host.
		this.host.nh(ae, ag, ak);
	  }
	}

  public override void NotifyRedirect(string ae, bool[] ag)
	{
	  if (this.host != null)
	  {
		this.host.qe(ae, ag);
	  }
	}

  public override void OnDisconnected(int ae, string ag)
	{
	  // The base handler runs before the host is told.
	  base.OnDisconnected(ae, ag);
	  if (this.host != null)
	  {
		this.host.ql(ae, ag);
	  }
	}

  public override void NotifyHeader(string ae, string ag)
	{
	  if (this.host != null)
	  {
		this.host.qJ(ae, ag);
	  }
	}

  public override void NotifyCookie(string ae, string ag, string ak, string al, string an, bool ao)
	{
	  if (this.host != null)
	  {
		this.host.P(ae, ag, ak, al, an, ao);
	  }
	}

  public override void OnProgressStep(int ae)
	{
	  if (ae == 1 && this.host != null)
	  {
		this.host.ma(ae);
	  }
	}

  public override void NotifyTransferData(int ae, long ag, int ak, byte[] al)
	{
	  if (ae == 1 && this.host != null)
	  {
		this.host.RJ(ae, ag, ak, al);
	  }
	}

  public override void OnFinished(int ae)
	{
	  if (ae == 1 && this.host != null)
	  {
		this.host.mV(ae);
	  }
	}

  public override void OnStatus(int ae, string ag)
	{
	  if (this.host != null)
	  {
		this.host.qX(ae, ag);
	  }
	}

  public override void NotifyResponseStatus(string ae, int ag, string ak)
	{
	  if (this.host != null)
	  {
		this.host.nP(ae, ag, ak);
	  }
	}

  public override void NotifyDebug(int ae, string ag, string ak)
	{
	  if (this.host != null)
	  {
		this.host.nY(ae, ag, ak);
	  }
	}

  /// <summary>
  /// The host is taken from ae only when it implements IAuthenticationHost. The listener, the queue
  /// and the parser each get this instance and ag. ResetFields runs last, so the per-session fields
  /// start from their defaults.
  /// </summary>
  public OAuthAuthenticator(object ae, object ag) : base(ae, ag)
	{
	  if (ae is IAuthenticationHost)
	  {
		this.host = (IAuthenticationHost)ae;
	  }
	  this.webServer = new RequestHandler(this, ag);
	  this.requestQueue = new WriteBatch(this, ag);
	  this.json = new JsonParser(this, ag);
	  this.successResponse = "<html><body><h3 style='color:green;margin:30px'>" + "OAuth Get Authorization Successful!" + "</h3></body></html>";
	  this.failedResponse = "<html><body><h3 style='color:red;margin:30px'>" + "OAuth Get Authorization Failed!" + "</h3></body></html>";
	  SetFollowRedirects(1);
	  ResetFields();
	}

  /// <summary>
  /// Accessor pairs over the configuration fields, some named unlike their field. GetPagerId
  /// returns the access token, and SetTargetFile stores the refresh token; CombinePath and
  /// PostTokenRequest also call SetTargetFile when a refresh_token field arrives.
  /// </summary>
  public string GetPagerId()
	{
	  return this.accessToken;
	}

  public void SetAccessToken(string ae)
	{
	  this.accessToken = ae;
	}

  public string GetDecryptedKeyName()
	{
	  return this.authorizationCode;
	}

  public void SetSourceFilePath(string ae)
	{
	  this.authorizationCode = ae;
	}

  public string ResetState()
	{
	  return this.scope;
	}

  public void ReadPcapFile(string ae)
	{
	  this.scope = ae;
	}

  public string GetHashAlgorithm()
	{
	  return this.clientId;
	}

  public void SetClientId(string ae)
	{
	  this.clientId = ae;
	}

  public int GetPostDataAfterNegotiate()
	{
	  return this.profile;
	}

  public void SetProfile(int ae)
	{
	  this.profile = ae;
	}

  public string GetTimeout2()
	{
	  return this.clientSecret;
	}

  public void SetClientSecret(string ae)
	{
	  this.clientSecret = ae;
	}

  /// <summary>
  /// Returns the live list, so a caller's changes affect the next authorization URL and later
  /// lookups.
  /// </summary>
  public ObjectList GetPort()
	{
	  return this.parameters;
	}

  public string GetIgnoreExtraChars()
	{
	  return this.refreshToken;
	}

  public void SetTargetFile(string ae)
	{
	  this.refreshToken = ae;
	}

  public string GetAuthenticateAfterHeader()
	{
	  return this.redirectUri;
	}

  public void SendCommand(string ae)
	{
	  this.redirectUri = ae;
	}

  public string IsFinished()
	{
	  return this.serverAuthUrl;
	}

  public void SetServerAuthUrl(string ae)
	{
	  this.serverAuthUrl = ae;
	}

  public string GetText()
	{
	  return this.serverTokenUrl;
	}

  public void SetServerTokenUrl(string ae)
	{
	  this.serverTokenUrl = ae;
	}

  /// <summary>
  /// Matches bearer or mac without case. Any other value leaves tokenType unchanged, so an unknown
  /// token_type in a reply keeps the earlier type.
  /// </summary>
  public void ExtractHeader(string ae)
	{
	  ae = ae.ToLower(CultureInfo.InvariantCulture);
	  if (ae.Equals("bearer"))
	  {
		this.tokenType = 0;
	  }
	  else
	  if (ae.Equals("mac"))
	  {
		this.tokenType = 1;
	  }
	}

  /// <summary>
  /// Reports tokenType as text; a value other than 0 or 1 gives "Unknown".
  /// </summary>
  public string IsIntermediateNotification()
	{
	  switch (this.tokenType)
	  {
		case 0:
		   return "Bearer";

		case 1:
		   return "MAC";
	  }
	  return "Unknown";
	}

  public int GetRemainingPollSeconds()
	{
	  return this.remainingSeconds;
	}

  /// <summary>
  /// A grant type counts only under the application or mobile profile and is false for every other
  /// profile. The implicit branch of CombinePath and the response type in BuildAuthorizationUrl
  /// therefore depend on the profile as well as on the grant type.
  /// </summary>
  private bool IsGrantType(int ae)
	{
	  return ae == this.grantType && (this.profile == ProfileApplication || this.profile == ProfileMobile);
	}

  private static bool IsNullOrEmpty(string ae)
	{
	  return ae == null || !(ae.Length > 0);
	}

  /// <summary>
  /// Both arguments must be non-empty, so two empty strings compare as unequal. Otherwise the
  /// invariant lowercase forms are compared.
  /// </summary>
  private static bool EqualsIgnoreCase(string ae, string ag)
	{
	  if (IsNullOrEmpty(ae) || IsNullOrEmpty(ag))
	  {
		return false;
	  }
	  return ae.ToLower(CultureInfo.InvariantCulture).Equals(ag.ToLower(CultureInfo.InvariantCulture));
	}

  /// <summary>
  /// A null or empty value leaves remainingSeconds unchanged.
  /// </summary>
  private void SetExpiresIn(string ae)
	{
	  if (!IsNullOrEmpty(ae))
	  {
		this.remainingSeconds = j(ae);
	  }
	}

  /// <summary>
  /// Looks only among response entries and returns an empty string when the name is absent.
  /// </summary>
  private string GetParameter(string ae)
	{
	  int ag = FindParameter(ae, false);
	  if (ag < 0)
	  {
		return System.String.Empty;
	  }
	  return ((NamedValue)this.parameters.Get(ag)).GetValue();
	}

  /// <summary>
  /// Lowercases the wanted name and compares it exactly with the stored names, so only entries
  /// stored in lowercase can match. ag selects enabled (request) or disabled (response) entries.
  /// Returns the index of the first match, or -1.
  /// </summary>
  private int FindParameter(string ae, bool ag)
	{
	  ae = ae.ToLower(CultureInfo.InvariantCulture);
	  for (int ak = 0; ak < this.parameters.Size(); ++ak)
	  {
		NamedValue al = (NamedValue)this.parameters.Get(ak);
		if (al.IsEnabled() == ag && al.GetName().Equals(ae))
		{
		  return ak;
		}
	  }
	  return -1;
	}

  /// <summary>
  /// Adds a request parameter only when none of that name exists and the value is non-empty. A
  /// value set earlier through SetResponseValue therefore wins, and an empty redirect_uri or scope
  /// is left out of the URL.
  /// </summary>
  private void AddParameter(string ae, string ag)
	{
	  if (FindParameter(ae, true) < 0)
	  {
		if (!IsNullOrEmpty(ag))
		{
		  this.parameters.Add(new NamedValue(ae, ag));
		}
	  }
	}

  /// <summary>
  /// Inserts or overwrites an enabled request parameter under the lowercased name.
  /// </summary>
  public void SetResponseValue(string ae, string ag)
	{
	  ae = ae.ToLower(CultureInfo.InvariantCulture);
	  int ak = FindParameter(ae, true);
	  if (ak >= 0)
	  {
		((NamedValue)this.parameters.Get(ak)).SetValue(ag);
	  }
	  else
	  {
		this.parameters.Add(new NamedValue(ae.ToLower(CultureInfo.InvariantCulture), ag));
	  }
	}

  /// <summary>
  /// Runs the flow for the current profile, or only a refresh when a refresh token is held. Each
  /// flow returns at once if a token is already held, so that token is simply checked again.
  /// Afterwards a token must exist and be of Bearer type, or 801 or 806 is thrown. A profile value
  /// outside the switch runs no flow and ends in 801 unless a token is held. The result is "Bearer
  /// " followed by the token passed through StringUtil2.Encode(3, ...).
  /// </summary>
  public string GetAuthorizationHeader2()
	{
	  this.cancelled = false;

	  if (IsNullOrEmpty(this.refreshToken))
	  {
		switch (this.profile)
		{
		  case ProfileApplication:
		  case ProfileMobile:
			 // Grant type chooses the flow only for these two profiles; 0 and any unknown value
			 // use the code flow through the local web server.
			 switch (this.grantType)
			 {
				case 1:
				   this.AuthorizeImplicit();
				   break;
				case 2:
				   this.AuthorizeWithPassword();
				   break;
				case 3:
				   this.AuthorizeWithClientCredentials();
				   break;
				case 0:
				default:
				   this.AuthorizeWithWebServer();
				   break;
			 }
			 break;

		  case 1:
			 this.AuthorizeWithCode();
			 break;

		  case 2:
			 this.AuthorizeDevice();
			 break;

		  case ProfileBrowser:
			 this.AuthorizeBrowser();
			 break;

		  case ProfileJwt:
			 this.AuthorizeWithJwt();
			 break;
		}
	  }
	  else
	  {
		// The refresh runs even when an access token is already held.
		this.RequestToken(true);
	  }
	  if (IsNullOrEmpty(this.accessToken))
	  {
		throw new CodedException(ErrorNoAccessToken, "The server did not return an access token.");
	  }
	  // A MAC token is refused here even though it was received.
	  if (this.tokenType != 0)
	  {
		throw new CodedException(ErrorUnsupportedTokenType, "Unsupported token type. Only the Bearer token type is allowed.");
	  }
	  return "Bearer" + " " + StringUtil2.Encode(3, this.accessToken);
	}

  /// <summary>
  /// Returns the per-session state to its defaults: tokens, code, scope, parameters, token info,
  /// JWT settings, form fields, Office 365 settings and grant type. Client id and secret, server
  /// URLs, profile, web server settings, device polling values, service account text and token type
  /// are left as they are, so they survive Reinitialize.
  /// </summary>
  private void ResetFields()
	{
	  this.accessToken = System.String.Empty;
	  this.authorizationCode = System.String.Empty;
	  this.scope = System.String.Empty;
	  this.authorizationUrl = System.String.Empty;
	  this.autoAuthorizationUrl = true;
	  this.parameters.Clear();
	  this.refreshToken = System.String.Empty;
	  this.redirectUri = System.String.Empty;
	  this.cancelled = false;
	  this.browserResponseTimeout = 0;
	  this.timeoutDeadline = 0;
	  this.tokenInfoNames.Clear();
	  this.tokenInfoValues.Clear();
	  this.tokenInfoUrl = "https://www.googleapis.com/oauth2/v1/tokeninfo";
	  this.jwtCertStore = System.String.Empty;
	  this.jwtCertStoreType = 0;
	  this.jwtCertStorePassword = System.String.Empty;
	  this.jwtCertSubject = "*";
	  this.jwtSubject = System.String.Empty;
	  this.jwtIssuer = System.String.Empty;
	  this.jwtAudience = System.String.Empty;
	  this.jwtValidityTime = 3600;
	  this.jwtAlgorithm = "RS256";
	  this.jwtAssertion = System.String.Empty;
	  this.formVarNames.Clear();
	  this.formVarValues.Clear();
	  this.office365Capability = System.String.Empty;
	  this.office365ApiVersion = System.String.Empty;
	  this.office365Endpoint = System.String.Empty;
	  this.grantType = 0;
	}

  public string GetServiceAccountJson()
	{
	  return this.serviceAccountJson;
	}

  /// <summary>
  /// Accepts either a path to an existing file or the JSON text itself. When the file exists, its
  /// bytes are read and decoded as UTF-8; otherwise the argument is parsed directly. private_key
  /// becomes the JWT certificate store (store type 7, empty password, subject "*"), and
  /// client_email becomes the JWT issuer. Any failure is swallowed, leaving unchanged whatever had
  /// not yet been set. serviceAccountJson always keeps the raw argument.
  /// </summary>
  public void LoadServiceAccountKey(string ae)
	{
	  this.serviceAccountJson = ae;
	  string ag = ae;
	  FileInputStream ak = null;
	  try
	  {
		FileHandle al = new FileHandle(ag);
		if (al.Exists())
		{
		  ak = new FileInputStream(al);
		  // Reads the file in a single call, sized by Available().
		  byte[] ap = new byte[ak.Available()];
		  ak.ReadOrMinusOne(ap, 0, ap.Length);
		  ag = StringUtil2.DecodeUtf8(ap);
		}

		// The parser wraps the document, which is why the paths below start with /json.
		JsonParser au = new JsonParser(null, new object());
		au.SetBuildDom(true);
		au.SetWrapped(true);
		au.AppendText(ag);
		string an = ReadJsonPath(au, "/json/private_key");
		if (an.Length > 0)
		{
		  this.jwtCertStore = an;
		  this.jwtCertStoreType = 7;
		  this.jwtCertStorePassword = System.String.Empty;
		  this.jwtCertSubject = "*";
		}
		string ao = ReadJsonPath(au, "/json/client_email");
		if (ao.Length > 0)
		{
		  this.jwtIssuer = ao;
		}
		return;
	  }
	  catch (System.Exception)
	  {
		return;
	  }
	  finally
	  {
		if (ak != null)
		{
		  try
		  {
			ak.Close();
		  }
		  catch (System.Exception)
		  {
		  }
		  ak = null;
		}
	  }
	}

  public void StartWebServer()
	{
	  this.webServer.HandleRequest(this.webServerHost, this.webServerPort);
	}

  public void StopWebServer()
	{
	  this.webServer.ResetState();
	}

  public override void Reinitialize()
	{
	  ResetFields();
	  this.SetPostData(AuthenticatorSettings.EmptyBytes);
	  this.Perform(4);
	}

  /// <summary>
  /// Setting cancelled first lets any wait loop or device poll in progress stop at its next check.
  /// </summary>
  public override void ResetSession()
	{
	  this.cancelled = true;
	  base.ResetSession();
	}

  /// <summary>
  /// Sends the access token to tokenInfoUrl in the query string and stores each top-level field of
  /// the JSON reply in the token info lists, with names lowercased. A failed request is rethrown as
  /// it is only when the body is empty. Otherwise the fields are kept and the failure is rethrown
  /// with its code and the reply's error field as the message. A body that does not start with '{'
  /// raises 811.
  /// </summary>
  public void ValidateAccessToken()
	{
	  this.tokenInfoValues.Clear();
	  this.tokenInfoNames.Clear();
	  CodedException ae = null;
	  try
	  {
		this.SetPostData(AuthenticatorSettings.EmptyBytes);
		this.SetUrl(this.tokenInfoUrl + "?access_token=" + GetPagerId());
		this.Perform(1);
	  }
	  catch (CodedException ap)
	  {
		ae = ap;
	  }
	  string ag = ArticleFormatter.GetString(this.GetResponseBody());
	  if (ae != null && IsNullOrEmpty(ag))
	  {
		throw ae;
	  }
	  string ak = System.String.Empty;
	  ag = ag.Trim();
	  if (ag.StartsWith("{", StringComparison.Ordinal))
	  {
		this.json.GetLevel();
		this.json.SetBuildDom(true);
		this.json.SetWrapped(true);
		this.json.AppendText(ag);
		this.json.ValidateXPath("/");
		for (JsonPathNode al = this.json.CurrentNode.GetFirstChild(); al != null; al = al.GetNextSibling())
		{
		  string an = al.GetName().ToLower(CultureInfo.InvariantCulture);
		  string ao = al.GetValueText();
		  if (an.Equals("error"))
		  {
			ak = ao;
		  }
		  this.tokenInfoNames.Add(an);
		  this.tokenInfoValues.Add(ao);
		}
	  }
	  else
	  {
		throw new CodedException(ErrorServiceResponse, "Unexpected response: " + ag);
	  }
	  if (ae != null)
	  {
		throw new CodedException(ae.GetCode(), ak);
	  }
	}

  public bool GetUseSsl()
	{
	  return this.webServerUseSsl;
	}

  public int GetCertStoreType()
	{
	  return this.webServerCertStoreType;
	}

  public string GetCertStore()
	{
	  return this.webServerCertStore;
	}

  public string GetCertStorePassword()
	{
	  return this.webServerCertStorePassword;
	}

  public string GetCertSubject()
	{
	  return this.webServerCertSubject;
	}

  /// <summary>
  /// Reads or writes a setting by name. Reads return the value as text; writes store it and return
  /// an empty string. Names not listed go to the base class.
  /// </summary>
  protected internal override string GetContentText(ConfigRequest ae)
	{
	  if (ae.IsNamed("AuthorizationURL"))
	  {
		if (ae.IsRead())
		{
		  return this.authorizationUrl;
		}
		// A non-empty value turns off automatic URL building for the next flow; an empty one turns
		// it back on.
		this.authorizationUrl = ae.GetRawValue();
		this.autoAuthorizationUrl = IsNullOrEmpty(this.authorizationUrl);
		return "";
	  }
	  if (ae.IsNamed("WebServerPort"))
	  {
		if (ae.IsRead())
		{
		  return System.String.Empty + this.webServerPort;
		}
		this.webServerPort = ae.GetInt();
		return "";
	  }
	  if (ae.IsNamed("WebServerHost"))
	  {
		if (ae.IsRead())
		{
		  return this.webServerHost;
		}
		this.webServerHost = ae.GetRawValue();
		return "";
	  }
	  if (ae.IsNamed("ReUseWebServer"))
	  {
		if (ae.IsRead())
		{
		  return this.reuseWebServer.ToString() ?? "";
		}
		this.reuseWebServer = ae.GetBool();
		return "";
	  }
	  if (ae.IsNamed("AuthorizationTokenType"))
	  {
		if (ae.IsRead())
		{
		  return IsIntermediateNotification();
		}
		ExtractHeader(ae.GetRawValue());
		return "";
	  }
	  if (ae.IsNamed("WebServerResponse"))
	  {
		if (ae.IsRead())
		{
		  return this.successResponse;
		}
		this.successResponse = ae.GetRawValue();
		return "";
	  }
	  if (ae.IsNamed("WebServerFailedResponse"))
	  {
		if (ae.IsRead())
		{
		  return this.failedResponse;
		}
		this.failedResponse = ae.GetRawValue();
		return "";
	  }
	  if (ae.IsNamed("PollingInterval"))
	  {
		if (ae.IsRead())
		{
		  return System.String.Empty + this.pollingInterval;
		}
		this.pollingInterval = ae.GetInt();
		return "";
	  }
	  if (ae.IsNamed("BrowserResponseTimeout"))
	  {
		if (ae.IsRead())
		{
		  return System.String.Empty + this.browserResponseTimeout;
		}
		this.browserResponseTimeout = ae.GetInt();
		return "";
	  }
	  // DeviceUserCode is read-only here. A write matches no later branch and goes to the base
	  // class.
	  if (ae.IsNamed("DeviceUserCode") && ae.IsRead())
	  {
		return GetParameter("user_code");
	  }
	  else
	  if (ae.IsNamed("TokenInfoURL"))
	  {
		if (ae.IsRead())
		{
		  return this.tokenInfoUrl ?? "";
		}
		this.tokenInfoUrl = ae.GetValue();
		return "";
	  }
	  else
	  if (ae.IsNamed("ValidateToken"))
	  {
		// Validation runs for both reads and writes of this name.
		ValidateAccessToken();
		return "";
	  }
	  else
	  if (ae.IsNamed("TokenInfoFieldCount"))
	  {
		if (ae.IsRead())
		{
		  return System.String.Empty + this.tokenInfoNames.Size();
		}
		return "";
	  }
	  else
	  if (ae.IsNamed("TokenInfoFieldName"))
	  {
		if (ae.IsRead())
		{
		  return System.String.Empty + this.tokenInfoNames.Get(ae.GetIndex());
		}
		return "";
	  }
	  else
	  if (ae.IsNamed("TokenInfoFieldValue"))
	  {
		if (ae.IsRead())
		{
		  return System.String.Empty + this.tokenInfoValues.Get(ae.GetIndex());
		}
		return "";
	  }
	  else
	  if (ae.IsNamed("WebServerUseSSL"))
	  {
		if (ae.IsRead())
		{
		  return this.webServerUseSsl.ToString() ?? "";
		}
		this.webServerUseSsl = ae.GetBool();
		return "";
	  }
	  else
	  if (ae.IsNamed("WebServerSSLCertStoreType"))
	  {
		if (ae.IsRead())
		{
		  return System.String.Empty + this.webServerCertStoreType;
		}
		this.webServerCertStoreType = ae.GetInt();
		return "";
	  }
	  else
	  if (ae.IsNamed("WebServerSSLCertStore"))
	  {
		if (ae.IsRead())
		{
		  return this.webServerCertStore;
		}
		this.webServerCertStore = ae.GetRawValue();
		return "";
	  }
	  else
	  if (ae.IsNamed("WebServerSSLCertStorePassword"))
	  {
		if (ae.IsRead())
		{
		  return this.webServerCertStorePassword;
		}
		this.webServerCertStorePassword = ae.GetRawValue();
		return "";
	  }
	  else
	  if (ae.IsNamed("WebServerSSLCertSubject"))
	  {
		if (ae.IsRead())
		{
		  return this.webServerCertSubject;
		}
		this.webServerCertSubject = ae.GetRawValue();
		return "";
	  }
	  else
	  if (ae.IsNamed("JWTCertStoreType"))
	  {
		if (ae.IsRead())
		{
		  return System.String.Empty + this.jwtCertStoreType;
		}
		this.jwtCertStoreType = ae.GetInt();
		return "";
	  }
	  else
	  if (ae.IsNamed("JWTCertStore"))
	  {
		if (ae.IsRead())
		{
		  return this.jwtCertStore;
		}
		this.jwtCertStore = ae.GetRawValue();
		return "";
	  }
	  else
	  if (ae.IsNamed("JWTCertStorePassword"))
	  {
		if (ae.IsRead())
		{
		  return this.jwtCertStorePassword;
		}
		this.jwtCertStorePassword = ae.GetRawValue();
		return "";
	  }
	  else
	  if (ae.IsNamed("JWTCertSubject"))
	  {
		if (ae.IsRead())
		{
		  return this.jwtCertSubject;
		}
		this.jwtCertSubject = ae.GetRawValue();
		return "";
	  }
	  else
	  if (ae.IsNamed("JWTIssuer"))
	  {
		if (ae.IsRead())
		{
		  return this.jwtIssuer;
		}
		this.jwtIssuer = ae.GetRawValue();
		return "";
	  }
	  else
	  if (ae.IsNamed("JWTAudience"))
	  {
		if (ae.IsRead())
		{
		  return this.jwtAudience;
		}
		this.jwtAudience = ae.GetRawValue();
		return "";
	  }
	  else
	  if (ae.IsNamed("JWTSubject"))
	  {
		if (ae.IsRead())
		{
		  return this.jwtSubject;
		}
		this.jwtSubject = ae.GetRawValue();
		return "";
	  }
	  else
	  if (ae.IsNamed("JWTSignatureAlgorithm"))
	  {
		if (ae.IsRead())
		{
		  return GetJwtSignatureAlgorithm();
		}
		SetJwtSignatureAlgorithm(ae.GetRawValue());
		return "";
	  }
	  else
	  if (ae.IsNamed("JWTValidityTime"))
	  {
		if (ae.IsRead())
		{
		  return System.String.Empty + this.jwtValidityTime;
		}
		this.jwtValidityTime = ae.GetInt();
		return "";
	  }
	  else
	  if (ae.IsNamed(System.String.Empty))
	  {
		if (ae.IsRead())
		{
		  return GetServiceAccountJson();
		}
		LoadServiceAccountKey(ae.GetRawValue());
		return "";
	  }
	  else
	  if (ae.IsNamed("FormVarCount"))
	  {
		if (ae.IsRead())
		{
		  return System.String.Empty + this.formVarNames.Size();
		}
		// Resizes both form lists to the same length so that names and values stay paired.
		int ag = ae.GetInt();
		this.formVarNames.SetSize(ag);
		this.formVarValues.SetSize(ag);
		return "";
	  }
	  else
	  if (ae.IsNamed("FormVarValue"))
	  {
		// An index at or beyond the current count reads as an empty string, and a write to it is
		// ignored.
		int ak = ae.GetIndex();
		if (ak >= this.formVarValues.Size())
		{
		  return "";
		}
		if (ae.IsRead())
		{
		  return this.formVarValues.Get(ak);
		}
		this.formVarValues.SetText(ak, ae.GetRawValue());
		return "";
	  }
	  else
	  if (ae.IsNamed("FormVarName"))
	  {
		int al = ae.GetIndex();
		if (al >= this.formVarNames.Size())
		{
		  return "";
		}
		if (ae.IsRead())
		{
		  return this.formVarNames.Get(al);
		}
		this.formVarNames.SetText(al, ae.GetRawValue());
		return "";
	  }
	  else
	  if (ae.IsNamed("Office365Resource"))
	  {
		if (ae.IsRead())
		{
		  return GetOffice365Resource();
		}
		SetOffice365Resource(ae.GetRawValue());
		return "";
	  }
	  else
	  if (ae.IsNamed("Office365ServiceCapability"))
	  {
		if (ae.IsRead())
		{
		  return this.office365Capability;
		}
		this.office365Capability = ae.GetRawValue();
		return "";
	  }
	  else
	  if (ae.IsNamed("Office365ServiceAPIVersion"))
	  {
		if (ae.IsRead())
		{
		  return this.office365ApiVersion;
		}
		this.office365ApiVersion = ae.GetRawValue();
		return "";
	  }
	  else
	  if (ae.IsNamed("Office365ServiceEndpoint"))
	  {
		// Read-only; the endpoint is filled in by DiscoverOffice365Service.
		if (ae.IsRead())
		{
		  return this.office365Endpoint;
		}
		return "";
	  }
	  else
	  if (ae.IsNamed("GrantType"))
	  {
		if (ae.IsRead())
		{
		  return AuthenticatorSettings.ToInvariantString(this.grantType);
		}
		this.grantType = ae.GetInt();
		// Values outside 0 to 3 fall back to the code grant, so writing 7 stores 0.
		if (this.grantType < GrantAuthorizationCode || this.grantType > GrantClientCredentials)
		{
		  this.grantType = GrantAuthorizationCode;
		}
		return "";
	  }
	  else
	  if (ae.IsNamed("IncludeEmptyRedirectURI"))
	  {
		if (ae.IsRead())
		{
		  if (!this.includeEmptyRedirectUri)
		  {
			return "False";
		  }
		  return "True";
		}
		// The write falls through to the shared empty return below.
		this.includeEmptyRedirectUri = ae.GetBool();
	  }
	  else
	  {
		return base.GetContentText(ae);
	  }
	  return "";
	}

  /// <summary>
  /// After the base work, even when it throws, the thread bit flushes any requests that CombinePath
  /// queued from other threads.
  /// </summary>
  internal override void UpdateConnections(int ae)
	{
	  try
	  {
		base.UpdateConnections(ae);
	  }
	  finally
	  {
		if (Platform.CurrentThread() == bit)
		{
		  if (!this.requestQueue.IsIdle())
		  {
			this.requestQueue.Flush();
		  }
		}
	  }
	}

  /// <summary>
  /// Stores the value under the form field named resource, adding the pair when it is missing, so
  /// the value is sent with every later token request.
  /// </summary>
  private void SetOffice365Resource(string ae)
	{
	  int ag = this.formVarNames.IndexOf("resource");
	  if (ag > -1)
	  {
		this.formVarValues.SetText(ag, ae);
	  }
	  else
	  {
		this.formVarNames.Append("resource");
		this.formVarValues.Append(ae);
	  }
	}

  private string GetOffice365Resource()
	{
	  int ae = this.formVarNames.IndexOf("resource");
	  if (ae > -1)
	  {
		return this.formVarValues.Get(ae);
	  }
	  return System.String.Empty;
	}

  /// <summary>
  /// Stores RSA-SHA256, in any case, as RS256, and GetJwtSignatureAlgorithm maps RS256 back.
  /// Writing "rsa-sha256" therefore reads back as "RSA-SHA256"; other values are kept unchanged.
  /// </summary>
  private void SetJwtSignatureAlgorithm(string ae)
	{
	  if (EqualsIgnoreCase(ae, "RSA-SHA256"))
	  {
		this.jwtAlgorithm = "RS256";
	  }
	  else
	  {
		this.jwtAlgorithm = ae;
	  }
	}

  private string GetJwtSignatureAlgorithm()
	{
	  if (EqualsIgnoreCase(this.jwtAlgorithm, "RS256"))
	  {
		return "RSA-SHA256";
	  }
	  return this.jwtAlgorithm;
	}

  /// <summary>
  /// Code flow through the local listener. Without a code, it makes sure a redirect URI exists,
  /// opens the browser and serves requests while webServer.GetPagerId() holds, the flow is not
  /// cancelled and no timeout has passed. It then exchanges the code for tokens.
  /// </summary>
  private void AuthorizeWithWebServer()
	{
	  if (!IsNullOrEmpty(this.accessToken))
	  {
		return;
	  }
	  if (IsNullOrEmpty(this.authorizationCode))
	  {
		if (IsNullOrEmpty(this.redirectUri))
		{
		  if (!this.webServer.GetContentKeyAlias())
		  {
			StartWebServer();
		  }
		  // The scheme follows webServerUseSsl, and the port comes from the listener's
		  // GetLocalPort rather than from the configured webServerPort.
		  this.redirectUri = ((this.webServerUseSsl) ? "https" : "http") + "://" + this.webServerHost + ":" + this.webServer.GetLocalPort();
		}
		if (this.autoAuthorizationUrl)
		{
		  this.authorizationUrl = BuildAuthorizationUrl();
		}
		this.autoAuthorizationUrl = true;
		// The browser command and the URL go out in arrays so that the host can change either one
		// in RaiseLaunchBrowser. An empty command, which the mobile profile forces, means no
		// browser is started here.
		string[] ae = new string[]
		{
		   GetBrowserCommand()
		};
		if (this.profile == ProfileMobile)
		{
		  ae[0] = "";
		}
		string[] ag = new string[]
		{
		  this.authorizationUrl
		};
		this.RaiseLaunchBrowser(ag, ae);
		this.authorizationUrl = ag[0];
		if (!IsNullOrEmpty(ae[0]))
		{
		  LaunchBrowser(ae[0], this.authorizationUrl);
		}
		// When webServer.GetContentKeyAlias() is false, the same check that decided whether to
		// start the listener, no redirect can be awaited, and 809 is thrown.
		if (this.webServer.GetContentKeyAlias())
		{
		  this.webServer.SetAccepting(true);
		  if (this.browserResponseTimeout > 0)
		  {
			// The deadline is computed once, before the loop. Each pass calls Tc on this instance
			// and on the listener.
			this.timeoutDeadline = ArrayUtil.y() + this.browserResponseTimeout * q;
		  }
		  while (this.webServer.GetPagerId() && !this.cancelled)
		  {
			Tc();
			this.webServer.Tc();
			if (this.cancelled)
			{
			  this.webServer.SetAccepting(false);
			}
			if (this.browserResponseTimeout > 0 && ArrayUtil.y() > this.timeoutDeadline)
			{
			  this.webServer.SetAccepting(false);
			  StopWebServer();
			  // A timeout shuts the listener down whatever reuseWebServer says, then throws code
			  // 201.
			  throw new CodedException(201, "Timeout.");
			}
		  }
		  // With reuse on, the listener stays up for the next flow, and the stored redirect URI
		  // keeps pointing at it.
		  if (!this.reuseWebServer)
		  {
			StopWebServer();
		  }
		}
		else
		{
		  throw new CodedException(ErrorMissingAuthorizationCode, "The AuthorizationCode property must be set before calling this method.");
		}
	  }
	  // Also reached after a cancel; with no code, RequestToken then throws 809.
	  RequestToken(false);
	}

  /// <summary>
  /// Same browser and listener sequence as the code flow, but no token request follows, because the
  /// token arrives in the redirect and CombinePath stores it. If the listener is not running, the
  /// method just ends, and GetAuthorizationHeader2 then reports the missing token.
  /// </summary>
  private void AuthorizeImplicit()
	{
	  if (!IsNullOrEmpty(this.accessToken))
	  {
		return;
	  }
	  if (IsNullOrEmpty(this.redirectUri))
	  {
		if (!this.webServer.GetContentKeyAlias())
		{
		  StartWebServer();
		}
		this.redirectUri = ((this.webServerUseSsl) ? "https" : "http") + "://" + this.webServerHost + ":" + this.webServer.GetLocalPort();
	  }
	  if (this.autoAuthorizationUrl)
	  {
		this.authorizationUrl = BuildAuthorizationUrl();
	  }
	  this.autoAuthorizationUrl = true;
	  string[] ae = new string[]
	  {
		 GetBrowserCommand()
	  };
	  if (this.profile == ProfileMobile)
	  {
		ae[0] = "";
	  }
	  string[] ag = new string[]
	  {
		this.authorizationUrl
	  };
	  this.RaiseLaunchBrowser(ag, ae);
	  this.authorizationUrl = ag[0];
	  if (!IsNullOrEmpty(ae[0]))
	  {
		LaunchBrowser(ae[0], this.authorizationUrl);
	  }
	  if (this.webServer.GetContentKeyAlias())
	  {
		this.webServer.SetAccepting(true);
		if (this.browserResponseTimeout > 0)
		{
		  this.timeoutDeadline = ArrayUtil.y() + this.browserResponseTimeout * q;
		}
		while (this.webServer.GetPagerId() && !this.cancelled)
		{
		  Tc();
		  this.webServer.Tc();
		  if (this.cancelled)
		  {
			this.webServer.SetAccepting(false);
		  }
		  if (this.browserResponseTimeout > 0 && ArrayUtil.y() > this.timeoutDeadline)
		  {
			this.webServer.SetAccepting(false);
			StopWebServer();
			throw new CodedException(201, "Timeout.");
		  }
		}
		if (!this.reuseWebServer)
		{
		  StopWebServer();
		}
	  }
	}

  /// <summary>
  /// Web server profile: the caller supplies the code. Without one, the authorization URL is built
  /// so the caller can read it and send the user there, and then 809 is thrown.
  /// </summary>
  private void AuthorizeWithCode()
	{
	  if (!IsNullOrEmpty(this.accessToken))
	  {
		return;
	  }
	  if (IsNullOrEmpty(this.authorizationCode))
	  {
		if (this.autoAuthorizationUrl)
		{
		  this.authorizationUrl = BuildAuthorizationUrl();
		}
		this.autoAuthorizationUrl = true;
		throw new CodedException(ErrorMissingAuthorizationCode, "The AuthorizationCode property must be set before calling this method.");
	  }
	  RequestToken(false);
	}

  /// <summary>
  /// Builds a JWT assertion from header and claims segments, each encoded with
  /// StringUtil2.Encode(14, ...) and joined by a dot, adds the encoded signature after another dot,
  /// and posts it to the token endpoint. AppendJsonField leaves out claims with empty values.
  /// </summary>
  private void AuthorizeWithJwt()
	{
	  if (!IsNullOrEmpty(this.accessToken))
	  {
		return;
	  }
	  this.jwtAssertion = System.String.Empty;
	  TextBuffer2 header = new TextBuffer2();
	  BeginJsonObject(header);
	  AppendJsonField("typ", "JWT", header);
	  AppendJsonField("alg", this.jwtAlgorithm, header);
	  EndJsonObject(header);
	  this.jwtAssertion = StringUtil2.Encode(14, header.ToString());
	  // exp is iat plus jwtValidityTime; with iat 1000000 and the default 3600, exp is 1003600.
	  long issuedAt = CommandEncoder.r().x() / 1000L;
	  TextBuffer2 claims = new TextBuffer2();
	  BeginJsonObject(claims);
	  AppendJsonField("iss", this.jwtIssuer, claims);
	  AppendJsonField("scope", this.scope, claims);
	  AppendJsonField("aud", this.jwtAudience, claims);
	  AppendJsonField("iat", issuedAt, claims);
	  AppendJsonField("exp", issuedAt + this.jwtValidityTime, claims);
	  AppendJsonField("sub", this.jwtSubject, claims);
	  EndJsonObject(claims);
	  this.jwtAssertion = this.jwtAssertion + "." + StringUtil2.Encode(14, claims.ToString());
	  // The algorithm is checked only after the unsigned part is built. Only RS256, in any case,
	  // is signed; anything else throws 814.
	  if (IsNullOrEmpty(this.jwtAlgorithm) || !StringUtil2.EqualsIgnoreCase(this.jwtAlgorithm, AlgorithmRs256))
	  {
		throw new CodedException(ErrorInvalidSignatureAlgorithm, "Invalid JWT signature algorithm.");
	  }
	  byte[] signature = SignJwt(this.jwtAssertion, this.jwtCertStoreType, this.jwtCertStore, this.jwtCertStorePassword, this.jwtCertSubject);
	  this.jwtAssertion = this.jwtAssertion + "." + StringUtil2.DecodeUtf8(StringUtil2.Encode(14, signature));
	  RequestToken(false);
	}

  /// <summary>
  /// The device flow takes two calls. On the first call no device code is held, so
  /// BuildAuthorizationUrl requests one, storing it as authorizationCode and the verification URL
  /// as authorizationUrl, and 809 is thrown so the caller can show DeviceUserCode. The next call
  /// finds the code and polls for the token.
  /// </summary>
  private void AuthorizeDevice()
	{
	  if (!IsNullOrEmpty(this.accessToken))
	  {
		return;
	  }
	  if (IsNullOrEmpty(this.authorizationCode))
	  {
		this.authorizationUrl = BuildAuthorizationUrl();
		throw new CodedException(ErrorMissingAuthorizationCode, "DeviceUserCode must be set before calling this method.");
	  }
	  PollDeviceToken();
	}

  /// <summary>
  /// Posts client_id and scope to the authorization endpoint with error checking on, then keeps
  /// device_code, expires_in and interval from the reply. A missing interval leaves pollingInterval
  /// as configured.
  /// </summary>
  private void RequestDeviceCode()
	{
	  if (IsNullOrEmpty(this.clientId))
	  {
		throw new CodedException(ErrorMissingClientId, "The ClientId property must be set before calling this method.");
	  }
	  if (IsNullOrEmpty(this.serverAuthUrl))
	  {
		throw new CodedException(ErrorMissingServerAuthUrl, "The ServerAuthURL property must be set before calling this method.");
	  }
	  ByteBuffer2 ae = new ByteBuffer2();
	  ae.AppendString("client_id=");
	  ae.AppendUrlEncoded(this.clientId);
	  if (!IsNullOrEmpty(this.scope))
	  {
		ae.AppendString("&scope=");
		ae.AppendUrlEncoded(this.scope);
	  }
	  this.PostTokenRequest(this.serverAuthUrl, ae.GetText(), true);
	  this.authorizationCode = GetParameter("device_code");
	  SetExpiresIn(GetParameter("expires_in"));
	  string ag = GetParameter("interval");
	  if (!IsNullOrEmpty(ag))
	  {
		this.pollingInterval = j(ag);
	  }
	}

  /// <summary>
  /// Polls while the flow is not cancelled, time remains, no token has arrived and the last error
  /// was authorization_pending. Errors are not thrown on each poll. With 1000 seconds and a 5
  /// second interval, it polls at most 200 times.
  /// </summary>
  private void PollDeviceToken()
	{
	  if (IsNullOrEmpty(this.clientId))
	  {
		throw new CodedException(ErrorMissingClientId, "The ClientId property must be set before calling this method.");
	  }
	  if (IsNullOrEmpty(this.clientSecret))
	  {
		throw new CodedException(ErrorMissingClientSecret, "The ClientSecret property must be set before calling this method.");
	  }
	  if (IsNullOrEmpty(this.serverTokenUrl))
	  {
		throw new CodedException(ErrorMissingServerTokenUrl, "The ServerTokenURL property must be set before calling this method.");
	  }
	  if (IsNullOrEmpty(this.authorizationCode))
	  {
		throw new CodedException(ErrorMissingAuthorizationCode, "No AuthorizationCode specified. Call GetAuthorizationURL first to populate AuthorizationCode automatically.");
	  }
	  ByteBuffer2 ae = new ByteBuffer2();
	  ae.AppendString("code=");
	  ae.AppendUrlEncoded(this.authorizationCode);
	  ae.AppendString("&client_id=");
	  ae.AppendUrlEncoded(this.clientId);
	  ae.AppendString("&client_secret=");
	  ae.AppendUrlEncoded(this.clientSecret);
	  ae.AppendString("&grant_type=http://oauth.net/grant_type/device/1.0");
	  string ag = "authorization_pending";
	  while (!this.cancelled && this.remainingSeconds > 0 && IsNullOrEmpty(this.accessToken) && EqualsIgnoreCase(ag, "authorization_pending"))
	  {
		WaitSeconds(this.pollingInterval);
		this.remainingSeconds -= this.pollingInterval;
		this.PostTokenRequest(this.serverTokenUrl, ae.GetText(), false);
		ag = GetParameter("error");
	  }
	  // Any error left at the end is thrown, including authorization_pending when time runs out or
	  // the flow is cancelled.
	  if (!IsNullOrEmpty(ag))
	  {
		throw new CodedException(ErrorServiceResponse, "Error: " + ag);
	  }
	}

  /// <summary>
  /// The browser profile cannot get a token here. When no code is held, the URL is built first so
  /// the caller can still read it, and 809 is always thrown.
  /// </summary>
  private void AuthorizeBrowser()
	{
	  if (!IsNullOrEmpty(this.accessToken))
	  {
		return;
	  }
	  if (IsNullOrEmpty(this.authorizationCode))
	  {
		if (this.autoAuthorizationUrl)
		{
		  this.authorizationUrl = BuildAuthorizationUrl();
		}
		this.autoAuthorizationUrl = true;
	  }
	  throw new CodedException(ErrorMissingAuthorizationCode, "GetAuthorization is not supported when ClientProfile is set to cfBrowser.");
	}

  /// <summary>
  /// Posts to the token endpoint. A true ae means a refresh; false means a code exchange or, under
  /// the JWT profile, the JWT assertion grant. The JWT profile skips the checks on client id,
  /// secret and code.
  /// </summary>
  private void RequestToken(bool ae)
	{
	  if (this.profile != ProfileJwt)
	  {
		if (IsNullOrEmpty(this.clientId))
		{
		  throw new CodedException(ErrorMissingClientId, "The ClientId property must be set before calling this method.");
		}
		if (IsNullOrEmpty(this.clientSecret))
		{
		  throw new CodedException(ErrorMissingClientSecret, "The ClientSecret property must be set before calling this method.");
		}
		if (!ae && IsNullOrEmpty(this.authorizationCode))
		{
		  throw new CodedException(ErrorMissingAuthorizationCode, "No AuthorizationCode specified.");
		}
	  }
	  if (IsNullOrEmpty(this.serverTokenUrl))
	  {
		throw new CodedException(ErrorMissingServerTokenUrl, "The ServerTokenURL property must be set before calling this method.");
	  }
	  ByteBuffer2 ag = new ByteBuffer2();
	  if (this.profile == ProfileJwt)
	  {
		ag.AppendString("grant_type=");
		ag.AppendUrlEncoded("urn:ietf:params:oauth:grant-type:jwt-bearer");
		ag.AppendString("&assertion=");
		ag.AppendUrlEncoded(this.jwtAssertion);
	  }
	  else
	  {
		if (ae)
		{
		  ag.AppendString("refresh_token=");
		  ag.AppendUrlEncoded(this.refreshToken);
		}
		else
		{
		  ag.AppendString("code=");
		  ag.AppendUrlEncoded(this.authorizationCode);
		  // redirect_uri is sent when it is set, or when includeEmptyRedirectUri is true, in which
		  // case it can go out empty.
		  if (this.redirectUri.Length > 0 || this.includeEmptyRedirectUri)
		  {
			ag.AppendString("&redirect_uri=");
			ag.AppendUrlEncoded(this.redirectUri);
		  }
		}
		ag.AppendString("&client_id=");
		ag.AppendUrlEncoded(this.clientId);
		ag.AppendString("&client_secret=");
		ag.AppendUrlEncoded(this.clientSecret);
		ag.AppendString("&grant_type=" + (ae ? "refresh_token" : "authorization_code"));
	  }
	  // When an Office 365 capability and API version are set but no resource is, the discovery
	  // resource is used first; discovery later replaces it with the service's own resource.
	  if (!IsNullOrEmpty(this.office365Capability) && !IsNullOrEmpty(this.office365ApiVersion) && IsNullOrEmpty(GetOffice365Resource()))
	  {
		SetOffice365Resource(DiscoveryResource);
	  }
	  int ak;
	  // Form field names are added as they are; only the values are URL-encoded.
	  for (ak = 0; ak < this.formVarNames.Size(); ++ak)
	  {
		ag.AppendString("&");
		ag.AppendString(this.formVarNames.Get(ak));
		ag.AppendString("=");
		ag.AppendUrlEncoded(this.formVarValues.Get(ak));
	  }
	  PostTokenRequest(this.serverTokenUrl, ag.GetText(), true);
	  // Only a code exchange leads to discovery, and discovery itself ends in a refresh, so it
	  // does not start discovery again.
	  if (!ae && !IsNullOrEmpty(this.accessToken) && !IsNullOrEmpty(this.office365Capability) && !IsNullOrEmpty(this.office365ApiVersion))
	  {
		DiscoverOffice365Service();
	  }
	}

  /// <summary>
  /// Calls the discovery endpoint with the new token as a Bearer header and restores the previous
  /// authorization header in finally, even when the call throws. From the value array it takes the
  /// first entry whose capability and API version match without case, stores that entry's endpoint
  /// and refreshes the token for its resource. No match throws 812.
  /// </summary>
  private void DiscoverOffice365Service()
	{
	  CodedException ae = null;
	  string ag = GetAuthorizationHeader();
	  string ak = null;
	  try
	  {
		base.IsIntermediateNotification();
		SetAuthorizationHeader("Bearer" + " " + StringUtil2.Encode(3, this.accessToken));
		SetUrl(DiscoveryServicesUrl);
		Perform(1);
	  }
	  catch (CodedException ax)
	  {
		ae = ax;
	  }
	  finally
	  {
		SetAuthorizationHeader(ag);
	  }
	  string al = ArticleFormatter.GetString(this.GetResponseBody());
	  if (ae != null && IsNullOrEmpty(al))
	  {
		throw ae;
	  }
	  al = al.Trim();
	  if (al.StartsWith("{", StringComparison.Ordinal))
	  {
		this.json.GetLevel();
		this.json.SetBuildDom(true);
		this.json.SetWrapped(true);
		this.json.AppendText(al);
		string an = "/json/value";
		if (this.json.ContainsPath(an))
		{
		  this.json.ValidateXPath(an);
		  int ap = this.json.GetSelectedNodeIndex();
		  // Array entries are addressed from 1, /json/value/[1] up to the count
		  // GetSelectedNodeIndex reports.
		  for (int au = 1; au <= ap; ++au)
		  {
			string aw = an + "/[" + au + "]";
			this.json.ValidateXPath(aw);
			string be = ReadJsonValue(System.String.Empty + "capability");
			string ao = ReadJsonValue(System.String.Empty + "serviceApiVersion");
			if (StringUtil2.EqualsIgnoreCase(be, this.office365Capability) && StringUtil2.EqualsIgnoreCase(ao, this.office365ApiVersion))
			{
			  this.office365Endpoint = ReadJsonValue(System.String.Empty + "serviceEndpointUri");
			  ak = ReadJsonValue(System.String.Empty + "serviceResourceId");
			  break;
			}
		  }
		}
	  }
	  else
	  {
		throw new CodedException(ErrorServiceResponse, "Unexpected response: " + al);
	  }
	  if (ae != null)
	  {
		throw ae;
	  }
	  if (!IsNullOrEmpty(ak))
	  {
		SetOffice365Resource(ak);
		RequestToken(true);
		return;
	  }
	  throw new CodedException(ErrorServiceNotFound, "An Office 365 service matching the specified capability and API version could not be found.");
	}

  /// <summary>
  /// Reads a path relative to the current element and steps back up with ".." so that the next read
  /// starts from the same element. A missing path gives an empty string.
  /// </summary>
  private string ReadJsonValue(string ae)
	{
	  string ag = System.String.Empty;
	  if (this.json.ContainsPath(ae))
	  {
		this.json.ValidateXPath(ae);
		ag = this.json.GetCurrentValueText();
		this.json.ValidateXPath("..");
	  }
	  return ag;
	}

  private static string GetBrowserCommand()
	{
	  string ae = "win";
	  if (ae.IndexOf("win") >= 0)
	  {
		return "cmd.exe /C start";
	  }
	  if (ae.IndexOf("mac") >= 0)
	  {
		return "open";
	  }
	  return "xdg-open";
	}

  /// <summary>
  /// The characters ^ &amp; | &lt; &gt; in the URL get a caret in front of them, then the command
  /// line is split at its first space into program and arguments. "cmd.exe /C start" plus a URL
  /// becomes program cmd.exe with arguments " /C start" and the URL. Only IOException is wrapped in
  /// CodedException.
  /// </summary>
  private static void LaunchBrowser(string ae, string ag)
	{
	  string ak = "win";
	  try
	  {
		if (ak.IndexOf("win") >= 0)
		{
		  ag = System.Text.RegularExpressions.Regex.Replace(ag, "[\\^&|<>]", "^$0");
		}
		ae = ae + " " + ag;
		ag = ae.Substring(ae.IndexOf(' '));
		ae = ae.Substring(0, ae.IndexOf(' '));
		System.Diagnostics.Process.Start(ae, ag);
	  }
	  catch (System.IO.IOException al)
	  {
		throw new CodedException(al);
	  }
	}

  /// <summary>
  /// Appends tokens to ak without clearing it, so callers clear the list between uses.
  /// </summary>
  private void Split(string ae, string ag, StringList ak)
	{
	  QueryStringTokenizer al = new QueryStringTokenizer(ae, ag, false);
	  while (al.HasMoreTokens())
	  {
		ak.Append(al.NextToken());
	  }
	}

  /// <summary>
  /// Stops early once cancelled is set, and calls Tc on every pass while waiting.
  /// </summary>
  private void WaitSeconds(int ae)
	{
	  CommandEncoder ag = new CommandEncoder().Dx(ae);
	  while (!this.cancelled && ag.Ds(CommandEncoder.r()) > 0)
	  {
		Tc();
	  }
	}

  /// <summary>
  /// Posts form data, clears every entry in parameters (request entries included), then loads each
  /// top-level field of the JSON reply as a response entry. Token fields are copied out before a
  /// captured request failure is rethrown, so even a failed call updates them. An empty body
  /// rethrows the failure, and a non-JSON body throws 811. When ak is true, an error field also
  /// throws 811: {"error":"invalid_grant"} gives "Error: invalid_grant".
  /// </summary>
  private void PostTokenRequest(string ae, string ag, bool ak)
	{
	  CodedException al = null;
	  try
	  {
		SetPostData(StringUtil2.GetUtf8Bytes(ag));
		SetContentType("application/x-www-form-urlencoded");
		SetUrl(ae);
		Perform(2);
	  }
	  catch (CodedException be)
	  {
		al = be;
	  }
	  string an = ArticleFormatter.GetString(this.GetResponseBody());
	  if (al != null && IsNullOrEmpty(an))
	  {
		throw al;
	  }
	  this.parameters.Clear();
	  an = an.Trim();
	  if (an.StartsWith("{", StringComparison.Ordinal))
	  {
		this.json.GetLevel();
		this.json.SetBuildDom(true);
		this.json.SetWrapped(true);
		this.json.AppendText(an);
		this.json.ValidateXPath("/");
		for (JsonPathNode ao = this.json.CurrentNode.GetFirstChild(); ao != null; ao = ao.GetNextSibling())
		{
		  this.parameters.Add(new NamedValue(ao.GetName(), ao.GetValueText(), false));
		}
	  }
	  else
	  {
		throw new CodedException(ErrorServiceResponse, "Unexpected response: " + an);
	  }
	  int ap;
	  for (ap = 0; ap < this.parameters.Size(); ++ap)
	  {
		NamedValue au = (NamedValue)this.parameters.Get(ap);
		if (!au.IsEnabled())
		{
		  string aw = au.GetName().ToLower(CultureInfo.InvariantCulture);
		  if (aw.Equals("access_token"))
		  {
			SetAccessToken(au.GetValue());
		  }
		  else
		  if (aw.Equals("refresh_token"))
		  {
			SetTargetFile(au.GetValue());
		  }
		  else
		  if (aw.Equals("token_type"))
		  {
			ExtractHeader(au.GetValue());
		  }
		  else
		  if (aw.Equals("expires_in"))
		  {
			SetExpiresIn(au.GetValue());
		  }
		}
	  }
	  if (al != null)
	  {
		throw al;
	  }
	  if (ak)
	  {
		string ax = GetParameter("error");
		if (!IsNullOrEmpty(ax))
		{
		  throw new CodedException(ErrorServiceResponse, "Error: " + ax);
		}
	  }
	}

  /// <summary>
  /// Any parser exception yields an empty string, as a missing path does.
  /// </summary>
  private static string ReadJsonPath(JsonParser ae, string ag)
	{
	  try
	  {
		if (ae.ContainsPath(ag))
		{
		  ae.ValidateXPath(ag);
		  return ae.GetCurrentValueText();
		}
	  }
	  catch (System.Exception)
	  {
	  }
	  return System.String.Empty;
	}

  /// <summary>
  /// The device profile requests a device code instead and returns the verification URL from the
  /// reply. Other profiles append every enabled parameter to the server URL, joining with '&amp;'
  /// when the URL already has a query. Defaults are added only when absent, and when no state
  /// exists a new one is created and kept for StateMatches.
  /// </summary>
  public string BuildAuthorizationUrl()
	{
	  if (IsNullOrEmpty(this.serverAuthUrl))
	  {
		throw new CodedException(ErrorMissingServerAuthUrl, "The ServerAuthURL property must be set before calling this method.");
	  }
	  if (IsNullOrEmpty(this.clientId))
	  {
		throw new CodedException(ErrorMissingClientId, "The ClientId property must be set before calling this method.");
	  }
	  if (this.profile == ProfileDevice)
	  {
		RequestDeviceCode();
		return GetParameter("verification_url");
	  }
	  ByteBuffer2 ae = new ByteBuffer2();
	  ae.SetText(this.serverAuthUrl);
	  ae.AppendChar(((this.serverAuthUrl.IndexOf("?") < 0) ? '?' : '&'));
	  AddParameter("client_id", this.clientId);
	  // token for the browser profile or the implicit grant, code otherwise.
	  AddParameter("response_type", (this.profile == ProfileBrowser || IsGrantType(GrantImplicit)) ? "token" : "code");
	  AddParameter("redirect_uri", this.redirectUri);
	  AddParameter("scope", this.scope);
	  if (FindParameter("state", true) < 0)
	  {
		AddParameter("state", NewState());
	  }
	  for (int ag = 0; ag < this.parameters.Size(); ++ag)
	  {
		NamedValue ak = (NamedValue)this.parameters.Get(ag);
		if (ak.IsEnabled())
		{
		  ae.AppendUrlEncoded(ak.GetName());
		  ae.AppendChar('=');
		  ae.AppendUrlEncoded(ak.GetValue());
		  ae.AppendChar('&');
		}
	  }
	  // Drops the trailing '&'. client_id is always among the enabled parameters, so there is
	  // always one to drop.
	  ae.RemoveFrom(ae.CountBytes() - 1);
	  return ae.GetText();
	}

  /// <summary>
  /// Password grant that sends clientId as username and clientSecret as password, both in the body
  /// and as request credentials. The credentials are cleared in finally even when the post fails.
  /// It posts even when a token is already held.
  /// </summary>
  private void AuthorizeWithPassword()
	{
	  ByteBuffer2 ae = new ByteBuffer2();
	  ae.AppendString("grant_type=password");
	  ae.AppendString("&username=");
	  ae.AppendUrlEncoded(this.clientId);
	  ae.AppendString("&password=");
	  ae.AppendUrlEncoded(this.clientSecret);
	  if (this.scope.Length > 0)
	  {
		ae.AppendString("&scope=");
		ae.AppendUrlEncoded(this.scope);
	  }
	  int ag;
	  for (ag = 0; ag < this.formVarNames.Size(); ++ag)
	  {
		ae.AppendString("&");
		ae.AppendString(this.formVarNames.Get(ag));
		ae.AppendString("=");
		ae.AppendUrlEncoded(this.formVarValues.Get(ag));
	  }
	  try
	  {
		SetUserName(this.clientId);
		SetPassword(this.clientSecret);
		PostTokenRequest(this.serverTokenUrl, ae.GetText(), true);
	  }
	  finally
	  {
		SetUserName(System.String.Empty);
		SetPassword(System.String.Empty);
	  }
	}

  /// <summary>
  /// The client is identified only through the request credentials set around the post, not in the
  /// body, and they are cleared afterwards.
  /// </summary>
  private void AuthorizeWithClientCredentials()
	{
	  ByteBuffer2 ae = new ByteBuffer2();
	  ae.AppendString("grant_type=client_credentials");
	  if (this.scope.Length > 0)
	  {
		ae.AppendString("&scope=");
		ae.AppendUrlEncoded(this.scope);
	  }
	  int ag;
	  for (ag = 0; ag < this.formVarNames.Size(); ++ag)
	  {
		ae.AppendString("&");
		ae.AppendString(this.formVarNames.Get(ag));
		ae.AppendString("=");
		ae.AppendUrlEncoded(this.formVarValues.Get(ag));
	  }
	  try
	  {
		SetUserName(this.clientId);
		SetPassword(this.clientSecret);
		PostTokenRequest(this.serverTokenUrl, ae.GetText(), true);
	  }
	  finally
	  {
		SetUserName(System.String.Empty);
		SetPassword(System.String.Empty);
	  }
	}

  /// <summary>
  /// Signs the UTF-8 bytes with SHA-256 using the key from the described certificate. Any failure
  /// becomes 815, with the original exception attached.
  /// </summary>
  private static byte[] SignJwt(string ae, int ag, string ak, string al, string an)
	{
	  byte[] ao = null;
	  try
	  {
		ao = CryptographyHelper.SignBytes(KeyCodec.N(new CertificateHolder(ag, ak, al, an)), StringUtil2.GetUtf8Bytes(ae), "sha256");
	  }
	  catch (System.Exception ap)
	  {
		throw new CodedException(ap, ErrorSignatureFailed, "The JWT signature operation failed: " + CodedException.GetMessage(ap));
	  }
	  return ao;
	}

  /// <summary>
  /// Writes "name":value followed by a comma. Strings are quoted and escaped, other values such as
  /// the long timestamps go unquoted, and null or empty strings are skipped. For example, ("iat",
  /// 12345L) appends "iat":12345,.
  /// </summary>
  private static void AppendJsonField(string ae, object ag, TextBuffer2 ak)
	{
	  if (ag == null || ag is string && ag.Equals(""))
	  {
		return;
	  }
	  ak.Append("\"").Append(ae).Append("\":");
	  if (ag is string)
	  {
		ak.Append("\"");
	  }
	  ak.Append(EscapeJson(ag == null ? System.String.Empty : ag.ToString()));
	  if (ag is string)
	  {
		ak.Append("\"");
	  }
	  ak.Append(",");
	}

  private static void BeginJsonObject(TextBuffer2 ae)
	{
	  ae.Append("{");
	}

  /// <summary>
  /// Removes the comma left by the last field, so an object with no fields becomes {}.
  /// </summary>
  private static void EndJsonObject(TextBuffer2 ae)
	{
	  if (ae.Length > 0 && ae[ae.Length - 1] == ',')
	  {
		ae.SetLength(ae.Length - 1);
	  }
	  ae.Append("}");
	}

  /// <summary>
  /// Escapes the quote, backslash, slash and the listed control characters; all other characters
  /// are copied as they are.
  /// </summary>
  private static string EscapeJson(string ae)
	{
	  string ag = System.String.Empty;
	  for (int ak = 0; ak < ae.Length; ++ak)
	  {
		char al = ae[ak];
		if (al == '"')
		{
		  ag += "\\\"";
		}
		else
		if (al == '\n')
		{
		  ag += "\\n";
		}
		else
		if (al == '\r')
		{
		  ag += "\\r";
		}
		else
		if (al == '\t')
		{
		  ag += "\\t";
		}
		else
		if (al == '\b')
		{
		  ag += "\\b";
		}
		else
		if (al == '\f')
		{
		  ag += "\\f";
		}
		else
		if (al == '/')
		{
		  ag += "\\/";
		}
		else
		if (al == '\\')
		{
		  ag += "\\\\";
		}
		else
		{
		  ag += al.ToString();
		}
	  }
	  return ag;
	}
}
}
