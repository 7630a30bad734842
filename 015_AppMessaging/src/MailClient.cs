using System;
using System.IO;

namespace App.Messaging {
   /**
   * Mail client that composes and sends messages.
   */
   internal class MailClient : MailClientBase , IClientEvents , IDisposable {
      /// <summary>
      /// The authentication codes are not contiguous: 3 and 5 are unused. GetAuthenticationTypeName
      /// throws for either value, and SetAuthenticationTypeName can never produce them.
      /// </summary>
      public const   int AuthUserPassword      = 0;
      public const   int AuthCramMd5           = 1;
      public const   int AuthNtlm              = 2;
      public const   int AuthSaslPlain         = 4;
      public const   int AuthKerberos          = 6;
      public const   int AuthXOAuth2           = 7;
      /// <summary>
      /// The proxy codes match the switch in GetProxyTypeName and SetProxyTypeName. Keep the
      /// constants and both switches in step.
      /// </summary>
      public const   int ProxyNone             = 0;
      public const   int ProxyTunnel           = 1;
      public const   int ProxySocks4           = 2;
      public const   int ProxySocks5           = 3;
      /// <summary>
      /// These are the values taken by SetSslMode and returned by GetSslMode. The constructor
      /// default is 3 (SslNone).
      /// </summary>
      public const   int SslAutomatic          = 0;
      public const   int SslImplicit           = 1;
      public const   int SslExplicit           = 2;
      public const   int SslNone               = 3;
      /// <summary>
      /// Priority codes run from 0 to 3. Any other stored value makes GetPriorityName throw.
      /// </summary>
      public const   int PriorityUnspecified   = 0;
      public const   int PriorityHigh          = 1;
      public const   int PriorityNormal        = 2;
      public const   int PriorityLow           = 3;
      /// <summary>
      /// The importance codes follow a different order from priority: 1 is Normal here, while
      /// PriorityNormal is 2. Do not use one set of constants for the other property.
      /// </summary>
      public const   int ImportanceUnspecified = 0;
      public const   int ImportanceNormal      = 1;
      public const   int ImportanceUrgent      = 2;
      public const   int ImportanceNonUrgent   = 3;
      private MessageBuilder builder           = null;
      private IMailEvents    listener          = null;

      /**
      * Creates a mail client.
      */
      public MailClient () : this(null) {
      }

      /**
      * Creates a mail client with an event listener.
      */
      public MailClient (IMailEvents e) {
         this.listener = e;
         // Every call in this block throws CodedException on failure, and the catch swallows it,
         // so construction never fails with that type. If the MessageBuilder constructor itself
         // throws, builder stays null, and every later member that reaches builder throws
         // NullReferenceException.
         try {
            // The client passes itself to the builder twice, once for each role the builder calls
            // back through. Protocol events raised by the builder come back through the On*
            // methods at the end of this class and are forwarded to the listener.
            this.builder = new MessageBuilder(this, this);
            // Authentication type 0 is AuthUserPassword, the same value SetAuthenticationType
            // would store.
            this.builder.SetState(0);
            // The user name, password, host and sender start as empty strings rather than null, so
            // their getters return "" until they are set.
            this.builder.Ph("");
            this.builder.Pt("");
            this.builder.Xu("");
            this.builder.PS("");
            // Priority 0 is PriorityUnspecified, so no priority is chosen until SetPriority or
            // SetPriorityName is called.
            this.builder.XZ(0);
            this.builder.Pe("");
            this.builder.L("");
            // Importance 0 is ImportanceUnspecified.
            this.builder.Xt(0);
            this.builder.LP("");
            this.builder.PK("");
            this.builder.Pb("");
            // Sensitivity 0 maps to "UNSPECIFIED" in GetSensitivityName.
            this.builder.Xv(0);
            // SetSslMode writes through this same builder call, so 3 here is SslNone. A new client
            // starts with SSL/TLS mode NONE, not AUTOMATIC.
            this.builder.SetPort(3);
            this.builder.Pv("");
            // SetTimeout writes through this same call, so a new client starts with a timeout of
            // 60.
            this.builder.OnLock(60);
         }
         catch (CodedException) {
         }
      }


      /**
      * Dispose the object, freeing up memory.
      */
      public void Dispose() {
         // The null check makes Dispose safe to call more than once. After the first call builder
         // is null, so any other member called afterwards throws NullReferenceException.
         if (this.builder != null) {
            this.builder.Dispose();
            // Clearing the field drops the reference to the disposed builder and lets the check
            // above skip it on a second call.
            this.builder = null;
         }
      }

      /**
      * Sets mail client event listener.
      */
      public void SetEventListener(IMailEvents e) {
         // The listener may be replaced or set to null at any time. Each On* method reads the
         // field when the event fires, so events raised after this call go to the new listener.
         this.listener = e;
      }

      /**
      * Removes an attachment from the attachment list.
      */
      public void RemoveAttachmentAt(int e) {
         // The index is used as given. There is no try block here, so whatever the list throws for
         // an out-of-range index reaches the caller unchanged, not as AdapterException.
         this.builder.GetAttachments().RemoveAt(e);
      }

      /**
      * Removes all attachments from the attachment list.
      */
      public void ClearAttachments() {
         // Only the attachment list is emptied. Headers, bodies and certificate settings are left
         // as they are.
         this.builder.GetAttachments().Clear();
      }

      /**
      * Adds an empty attachment to the attachment list.
      */
      public void AddAttachment() {
         // This adds a placeholder entry with no file or stream. Fill it in by index through
         // SetAttachmentName, SetAttachmentStream and SetAttachmentDescription.
         this.builder.GetAttachments().Add(new AttachmentPart());
      }

      /**
      * Adds an attachment to the attachment list.
      */
      public void AddAttachmentFile(string e) {
         this.builder.GetAttachments().Add(new AttachmentPart(e));
      }

      /**
      * Adds an attachment to the attachment list.
      */
      public void AddAttachmentFileNamed(string e, string l) {
         this.builder.GetAttachments().Add(new AttachmentPart(e, l));
      }

      /**
      * Adds an attachment to the attachment list.
      */
      public void AddAttachmentStream(string e, Stream l) {
         // The Stream is cast to ByteStream, so the caller must pass a ByteStream instance or the
         // cast throws InvalidCastException. A null stream passes the cast unchanged.
         this.builder.GetAttachments().Add(new AttachmentPart(e, (ByteStream)l));
      }

      /**
      * Adds an attachment to the attachment list.
      */
      public void AddAttachmentStreamNamed(string e, Stream l, string n) {
         // The same ByteStream requirement as AddAttachmentStream applies. The third argument goes
         // to the AttachmentPart constructor after the stream.
         this.builder.GetAttachments().Add(new AttachmentPart(e, (ByteStream)l, n));
      }

      /**
      * Returns the number of attachments in the attachment list.
      */
      public int GetAttachmentCount() {
         // Valid indexes for every per-attachment getter and setter run from 0 to this count minus
         // one.
         return this.builder.GetAttachments().Count();
      }

      /**
      * The name of an attachment.
      */
      public string GetAttachmentName(int e) {
         // The value returned is whatever AttachmentPart.GetContent yields for that entry.
         // Out-of-range indexes are not wrapped in AdapterException.
         return((AttachmentPart)this.builder.GetAttachments()[e]).GetContent();
      }

      /**
      * The name of an attachment.
      */
      public void SetAttachmentName(int e, string l) {
         // Only CodedException from the part is translated. A cast or index failure escapes this
         // try block unchanged.
         try {
            ((AttachmentPart)this.builder.GetAttachments()[e]).SetFileName2(l);
         }
         catch (CodedException n) {
            throw(new AdapterException(n));
         }
      }

      /**
      * Input stream from which to read the attachment.
      */
      public Stream GetAttachmentStream(int e) {
         // The stored value is cast back to Stream on the way out. It is the object held by the
         // part, not a copy.
         return (Stream)((AttachmentPart)this.builder.GetAttachments()[e]).GetContentTypeValue();
      }

      /**
      * Input stream from which to read the attachment.
      */
      public void SetAttachmentStream(int e, Stream l) {
         // The stream must be a ByteStream instance for the cast to succeed. The cast happens
         // inside the try block, but InvalidCastException is not caught.
         try {
            ((AttachmentPart)this.builder.GetAttachments()[e]).SetBody((ByteStream)l);
         }
         catch (CodedException n) {
            throw(new AdapterException(n));
         }
      }

      /**
      * The description of an attachment.
      */
      public string GetAttachmentDescription(int e) {
         // The value returned is whatever AttachmentPart.GetName yields for that entry.
         return((AttachmentPart)this.builder.GetAttachments()[e]).GetName();
      }

      /**
      * The description of an attachment.
      */
      public void SetAttachmentDescription(int e, string l) {
         try {
            ((AttachmentPart)this.builder.GetAttachments()[e]).SetName(l);
         }
         catch (CodedException n) {
            throw(new AdapterException(n));
         }
      }

      /**
      * Specifies the authentication mode.
      */
      public int GetAuthenticationType() {
         // This relies on the builder also being a TransferConnection. The raw int is returned
         // without checking it against the Auth* constants.
         return ((TransferConnection)this.builder).GetState();
      }

      /**
      * Specifies the authentication mode.
      */
      public string GetAuthenticationTypeName() {
         // The numeric-to-name map here must stay in step with the one in
         // SetAuthenticationTypeName and with the Auth* constants.
         try {
            int e = this.GetAuthenticationType();
            switch (e) {
               case 0: {
                  return("USER_PASSWORD");
               }
               case 1: {
                  return("CRAMMD5");
               }
               case 2: {
                  return("NTLM");
               }
               case 4: {
                  return("SASLPLAIN");
               }
               case 6: {
                  return("KERBEROS");
               }
               case 7: {
                  return("XOAUTH2");
               }
               default: {
                  // A stored value with no name (3, 5, or anything outside 0 to 7) is reported as
                  // a CodedException. The catch below rethrows it as AdapterException.
                  throw(new CodedException("The Enum value '"+e+"' is invalid."));
               }
            }
         }
         catch (CodedException n) {
            throw(new AdapterException(n));
         }
      }

      /**
      * Specifies the authentication mode.
      */
      public void SetAuthenticationType(int e) {
         try {
            // The value is passed on without range checking here. An unsupported code set this way
            // is only noticed later, when GetAuthenticationTypeName throws.
            this.builder.SetState(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * Specifies the authentication mode.
      */
      public void SetAuthenticationTypeName(string e) {
         try {
            // A null name is rejected explicitly. Without this check, ToUpper on null would throw
            // NullReferenceException, which the CodedException catch would not convert.
            if (e == null)
               throw(new CodedException("The Enum string value can't be null."));
            // Matching is case-insensitive because the input is upper-cased first. For example,
            // "ntlm" and "NTLM" both select 2.
            switch (e.ToUpper()) {
               case "USER_PASSWORD": {
                  this.SetAuthenticationType(0);
                  break;
               }
               case "CRAMMD5": {
                  this.SetAuthenticationType(1);
                  break;
               }
               case "NTLM": {
                  this.SetAuthenticationType(2);
                  break;
               }
               case "SASLPLAIN": {
                  this.SetAuthenticationType(4);
                  break;
               }
               case "KERBEROS": {
                  this.SetAuthenticationType(6);
                  break;
               }
               case "XOAUTH2": {
                  this.SetAuthenticationType(7);
                  break;
               }
               default:
                  // An unknown name leaves the current authentication type unchanged and surfaces
                  // as AdapterException.
                  throw(new CodedException("The Enum string value '"+e+"' is invalid."));
            }
         }
         catch (CodedException n) {
            throw(new AdapterException(n));
         }
      }

      /**
      * The user name to authenticate with.
      */
      public string GetUserName() {
         return this.builder.hf();
      }

      /**
      * The user name to authenticate with.
      */
      public void SetUserName(string e) {
         try {
            // Ph is also the call the constructor uses to seed an empty user name.
            this.builder.Ph(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The password to authenticate with.
      */
      public string GetPassword() {
         return this.builder.hL();
      }

      /**
      * The password to authenticate with.
      */
      public void SetPassword(string e) {
         try {
            this.builder.Pt(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The authentication domain.
      */
      public void SetDomain(string e) {
         try {
            // No matching getter exists in this class. The domain can be set here but not read
            // back through it.
            this.builder.Xc(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * Whether TLS is enabled.
      */
      public bool IsTlsEnabled() {
         // The value is read through GetSourceAddress, while SetTlsEnabled writes through Ud. Both
         // calls must keep addressing the same flag.
         return this.builder.GetSourceAddress();
      }

      /**
      * Whether TLS is enabled.
      */
      public void SetTlsEnabled(bool e) {
         try {
            this.builder.Ud(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The mail server host.
      */
      public string GetHost() {
         return this.builder.eh();
      }

      /**
      * The mail server host.
      */
      public void SetHost(string e) {
         try {
            this.builder.Xu(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * Removes the proxy settings.
      */
      public void ClearProxy() {
         try {
            // Passing null removes the proxy settings object altogether. SetDefaultProxy installs
            // a fresh ProxySettings2 instead.
            this.builder.Um(null);
         }
         catch (CodedException e) {
            throw(new AdapterException(e));
         }
      }

      /**
      * Applies default proxy settings.
      */
      public void SetDefaultProxy() {
         try {
            // Each call installs a new settings object, so any proxy host, port or credentials set
            // earlier are replaced.
            this.builder.Um(new ProxySettings2());
         }
         catch (CodedException e) {
            throw(new AdapterException(e));
         }
      }

      /**
      * Use proxy server.
      */
      public bool IsProxyEnabled() {
         // Every proxy getter and setter below goes through GetSourceNpi, so each one depends on a
         // settings object being installed, either by default or by SetDefaultProxy.
         return this.builder.GetSourceNpi().E();
      }

      /**
      * Use proxy server.
      */
      public void SetProxyEnabled(bool e) {
         try {
            this.builder.GetSourceNpi().w(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The type of connection or firewall.
      */
      public int GetProxyType() {
         return this.builder.GetSourceNpi().i();
      }

      /**
      * The type of connection or firewall.
      */
      public string GetProxyTypeName() {
         try {
            int e = this.GetProxyType();
            // The names must match SetProxyTypeName and the Proxy* constants (0 to 3).
            switch (e) {
               case 0: {
                  return("NONE");
               }
               case 1: {
                  return("TUNNEL");
               }
               case 2: {
                  return("SOCKS4");
               }
               case 3: {
                  return("SOCKS5");
               }
               default: {
                  throw(new CodedException("The Enum value '"+e+"' is invalid."));
               }
            }
         }
         catch (CodedException n) {
            throw(new AdapterException(n));
         }
      }

      /**
      * The type of connection or firewall.
      */
      public void SetProxyType(int e) {
         try {
            // The value is not range checked here. An out-of-range value makes GetProxyTypeName
            // throw later.
            this.builder.GetSourceNpi().p(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The type of connection or firewall.
      */
      public void SetProxyTypeName(string e) {
         try {
            // A null name is rejected before ToUpper would dereference it.
            if (e == null)
               throw(new CodedException("The Enum string value can't be null."));
            // Matching is case-insensitive. For example, "socks5" selects 3.
            switch (e.ToUpper()) {
               case "NONE": {
                  this.SetProxyType(0);
                  break;
               }
               case "TUNNEL": {
                  this.SetProxyType(1);
                  break;
               }
               case "SOCKS4": {
                  this.SetProxyType(2);
                  break;
               }
               case "SOCKS5": {
                  this.SetProxyType(3);
                  break;
               }
               default:
                  throw(new CodedException("The Enum string value '"+e+"' is invalid."));
            }
         }
         catch (CodedException n) {
            throw(new AdapterException(n));
         }
      }

      /**
      * The address of an HTTP or SOCKS proxy server.
      */
      public string GetProxyHost() {
         return this.builder.GetSourceNpi().j();
      }

      /**
      * The address of an HTTP or SOCKS proxy server.
      */
      public void SetProxyHost(string e) {
         try {
            this.builder.GetSourceNpi().B(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * An account name to authenticate to the HTTP or SOCKS proxy server .
      */
      public string GetProxyUserName() {
         return this.builder.GetSourceNpi().Q();
      }

      /**
      * An account name to authenticate to the HTTP or SOCKS proxy server .
      */
      public void SetProxyUserName(string e) {
         try {
            this.builder.GetSourceNpi().F(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The TCP port of the HTTP or SOCKS proxy server.
      */
      public int GetProxyPort() {
         return this.builder.GetSourceNpi().O();
      }

      /**
      * The TCP port of the HTTP or SOCKS proxy server.
      */
      public void SetProxyPort(int e) {
         try {
            this.builder.GetSourceNpi().c(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * An password to authenticate to the HTTP or SOCKS proxy server.
      */
      public string GetProxyPassword() {
         return this.builder.GetSourceNpi().N();
      }

      /**
      * An password to authenticate to the HTTP or SOCKS proxy server.
      */
      public void SetProxyPassword(string e) {
         try {
            this.builder.GetSourceNpi().E(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The sender address.
      */
      public string GetFromAddress() {
         return this.builder.hV();
      }

      /**
      * The sender address.
      */
      public void SetFromAddress(string e) {
         try {
            this.builder.PS(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * Whether the client is authenticated.
      */
      public bool IsAuthenticated() {
         // The value is read through the builder's IsIdle. There is no setter; the state changes
         // only through the builder, for example during Authenticate.
         return this.builder.IsIdle();
      }

      /**
      * The priority of an outgoing mail message.
      */
      public int GetPriority() {
         return this.builder.ee();
      }

      /**
      * The priority of an outgoing mail message.
      */
      public string GetPriorityName() {
         try {
            int e = this.GetPriority();
            // The names must match SetPriorityName and the Priority* constants.
            switch (e) {
               case 0: {
                  return("UNSPECIFIED");
               }
               case 1: {
                  return("HIGH");
               }
               case 2: {
                  return("NORMAL");
               }
               case 3: {
                  return("LOW");
               }
               default: {
                  throw(new CodedException("The Enum value '"+e+"' is invalid."));
               }
            }
         }
         catch (CodedException n) {
            throw(new AdapterException(n));
         }
      }

      /**
      * The priority of an outgoing mail message.
      */
      public void SetPriority(int e) {
         try {
            // The constructor seeds this same call with 0 (PriorityUnspecified).
            this.builder.XZ(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The priority of an outgoing mail message.
      */
      public void SetPriorityName(string e) {
         try {
            if (e == null)
               throw(new CodedException("The Enum string value can't be null."));
            // Matching is case-insensitive, and a null name is rejected just above.
            switch (e.ToUpper()) {
               case "UNSPECIFIED": {
                  this.SetPriority(0);
                  break;
               }
               case "HIGH": {
                  this.SetPriority(1);
                  break;
               }
               case "NORMAL": {
                  this.SetPriority(2);
                  break;
               }
               case "LOW": {
                  this.SetPriority(3);
                  break;
               }
               default:
                  throw(new CodedException("The Enum string value '"+e+"' is invalid."));
            }
         }
         catch (CodedException n) {
            throw(new AdapterException(n));
         }
      }

      /**
      * The reply-to address.
      */
      public string GetReplyTo() {
         // This relies on the builder also being a TransferConnection. There is no matching setter
         // in this class.
         return ((TransferConnection)this.builder).GetResponse();
      }

      /**
      * The charset to use for encoding the mail message.
      */
      public string GetCharset() {
         // The charset is stored through the builder's local-host accessors. The getter and setter
         // must keep using the same pair.
         return this.builder.GetLocalHost();
      }

      /**
      * The charset to use for encoding the mail message.
      */
      public void SetCharset(string e) {
         try {
            this.builder.SetLocalHost(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The mail server port.
      */
      public int GetPort() {
         return this.builder.hb();
      }

      /**
      * The mail server port.
      */
      public void SetPort(int e) {
         try {
            // The port is written with Po. The builder's SetPort call is the SSL mode setter, not
            // this one.
            this.builder.Po(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The subject of the mail message.
      */
      public string GetSubject() {
         return this.builder.hj();
      }

      /**
      * The subject of the mail message.
      */
      public void SetSubject(string e) {
         try {
            this.builder.Pe(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The date header of the mail message.
      */
      public string GetDateHeader() {
         return this.builder.hr();
      }

      /**
      * The date header of the mail message.
      */
      public void SetDateHeader(string e) {
         try {
            this.builder.PY(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The language of the mail message.
      */
      public string GetLanguage() {
         return this.builder.et();
      }

      /**
      * The language of the mail message.
      */
      public void SetLanguage(string e) {
         try {
            this.builder.LI(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * Removes a header from the header list.
      */
      public void RemoveHeaderAt(int e) {
         // The header list has no try block, so index errors from the list reach the caller as
         // they are.
         this.builder.hy().RemoveAt(e);
      }

      /**
      * Removes all headers from the header list.
      */
      public void ClearHeaders() {
         this.builder.hy().Clear();
      }

      /**
      * Adds an empty header to the header list.
      */
      public void AddHeader() {
         // This adds a placeholder header to be filled in by index with SetHeaderName,
         // SetHeaderValue, SetHeaderParameter and SetHeaderOrder.
         this.builder.hy().Add(new ObjectReference());
      }

      /**
      * Adds a header to the header list.
      */
      public void AddHeaderNamed(string e) {
         this.builder.hy().Add(new ObjectReference(e));
      }

      /**
      * Adds a header to the header list.
      */
      public void AddHeaderWithIntValue(string e, int l) {
         // The int argument goes to the ObjectReference constructor together with the name.
         this.builder.hy().Add(new ObjectReference(e, l));
      }

      /**
      * Returns the number of headers in the header list.
      */
      public int GetHeaderCount() {
         // Valid indexes for the per-header accessors run from 0 to this count minus one.
         return this.builder.hy().Count;
      }

      /**
      * The name of a header.
      */
      public string GetHeaderName(int e) {
         // A header's name is held as the entry's class name, its value as the display name, its
         // parameter as the location, and its order as the scope. The getters and setters below
         // must keep using these same pairs.
         return((ObjectReference)this.builder.hy()[e]).GetClassName();
      }

      /**
      * The name of a header.
      */
      public void SetHeaderName(int e, string l) {
         try {
            ((ObjectReference)this.builder.hy()[e]).SetClassName(l);
         }
         catch (CodedException n) {
            throw(new AdapterException(n));
         }
      }

      /**
      * The value of a header.
      */
      public string GetHeaderValue(int e) {
         return((ObjectReference)this.builder.hy()[e]).GetDisplayName();
      }

      /**
      * The value of a header.
      */
      public void SetHeaderValue(int e, string l) {
         try {
            ((ObjectReference)this.builder.hy()[e]).SetDisplayName(l);
         }
         catch (CodedException n) {
            throw(new AdapterException(n));
         }
      }

      /**
      * The parameter of a header.
      */
      public string GetHeaderParameter(int e) {
         return((ObjectReference)this.builder.hy()[e]).GetLocation();
      }

      /**
      * The parameter of a header.
      */
      public void SetHeaderParameter(int e, string l) {
         try {
            ((ObjectReference)this.builder.hy()[e]).SetLocation(l);
         }
         catch (CodedException n) {
            throw(new AdapterException(n));
         }
      }

      /**
      * The order of a header.
      */
      public int GetHeaderOrder(int e) {
         // The order is an int stored per header. This class does not check it for range or
         // duplicates.
         return((ObjectReference)this.builder.hy()[e]).GetScope();
      }

      /**
      * The order of a header.
      */
      public void SetHeaderOrder(int e, int l) {
         try {
            ((ObjectReference)this.builder.hy()[e]).SetScope(l);
         }
         catch (CodedException n) {
            throw(new AdapterException(n));
         }
      }

      /**
      * The plain text body of the mail message.
      */
      public string GetBody() {
         return this.builder.H();
      }

      /**
      * The plain text body of the mail message.
      */
      public void SetBody(string e) {
         try {
            // L is also the call the constructor uses to seed an empty plain-text body.
            this.builder.L(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The HTML body of the mail message.
      */
      public string GetBodyHtml() {
         return this.builder.qR();
      }

      /**
      * The HTML body of the mail message.
      */
      public void SetBodyHtml(string e) {
         try {
            // The HTML body has no constructor default here, unlike the plain-text body.
            this.builder.PG(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The alternative body of the mail message.
      */
      public string GetAltBody() {
         return this.builder.hO();
      }

      /**
      * The alternative body of the mail message.
      */
      public void SetAltBody(string e) {
         try {
            this.builder.PF(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The importance of an outgoing mail message.
      */
      public int GetImportance() {
         return this.builder.hZ();
      }

      /**
      * The importance of an outgoing mail message.
      */
      public string GetImportanceName() {
         try {
            int e = this.GetImportance();
            // The names must match SetImportanceName and the Importance* constants. Note that 1
            // means NORMAL here.
            switch (e) {
               case 0: {
                  return("UNSPECIFIED");
               }
               case 1: {
                  return("NORMAL");
               }
               case 2: {
                  return("URGENT");
               }
               case 3: {
                  return("NON_URGENT");
               }
               default: {
                  throw(new CodedException("The Enum value '"+e+"' is invalid."));
               }
            }
         }
         catch (CodedException n) {
            throw(new AdapterException(n));
         }
      }

      /**
      * The importance of an outgoing mail message.
      */
      public void SetImportance(int e) {
         try {
            // The constructor seeds this same call with 0 (ImportanceUnspecified).
            this.builder.Xt(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The importance of an outgoing mail message.
      */
      public void SetImportanceName(string e) {
         try {
            if (e == null)
               throw(new CodedException("The Enum string value can't be null."));
            // Matching is case-insensitive, and a null name is rejected just above.
            switch (e.ToUpper()) {
               case "UNSPECIFIED": {
                  this.SetImportance(0);
                  break;
               }
               case "NORMAL": {
                  this.SetImportance(1);
                  break;
               }
               case "URGENT": {
                  this.SetImportance(2);
                  break;
               }
               case "NON_URGENT": {
                  this.SetImportance(3);
                  break;
               }
               default:
                  throw(new CodedException("The Enum string value '"+e+"' is invalid."));
            }
         }
         catch (CodedException n) {
            throw(new AdapterException(n));
         }
      }

      /**
      * Destination mailbox for bounced mail.
      */
      public string GetReturnPath() {
         return this.builder.ey();
      }

      /**
      * Destination mailbox for bounced mail.
      */
      public void SetReturnPath(string e) {
         try {
            // The constructor seeds the return path with an empty string through this same call.
            this.builder.LP(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The Message Id.
      */
      public string GetMessageId() {
         return this.builder.hP();
      }

      /**
      * The Message Id.
      */
      public void SetMessageId(string e) {
         try {
            // The constructor seeds the message id with an empty string through this same call.
            this.builder.PK(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The Message Id of the message being replied to.
      */
      public string GetInReplyTo() {
         return this.builder.hA();
      }

      /**
      * The Message Id of the message being replied to.
      */
      public void SetInReplyTo(string e) {
         try {
            // The constructor seeds the in-reply-to value with an empty string through this same
            // call.
            this.builder.Pb(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The sensitivity level of the mail message.
      */
      public int GetSensitivity() {
         return this.builder.ew();
      }

      /**
      * The sensitivity level of the mail message.
      */
      public string GetSensitivityName() {
         try {
            int e = this.GetSensitivity();
            // Sensitivity codes run from 0 to 3. There are no named constants for them in this
            // class, so this switch and SetSensitivityName are the only map.
            switch (e) {
               case 0: {
                  return("UNSPECIFIED");
               }
               case 1: {
                  return("PERSONAL");
               }
               case 2: {
                  return("PRIVATE");
               }
               case 3: {
                  return("COMPANY_CONFIDENTIAL");
               }
               default: {
                  throw(new CodedException("The Enum value '"+e+"' is invalid."));
               }
            }
         }
         catch (CodedException n) {
            throw(new AdapterException(n));
         }
      }

      /**
      * The sensitivity level of the mail message.
      */
      public void SetSensitivity(int e) {
         try {
            // The constructor seeds this same call with 0, which maps to UNSPECIFIED.
            this.builder.Xv(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The sensitivity level of the mail message.
      */
      public void SetSensitivityName(string e) {
         try {
            if (e == null)
               throw(new CodedException("The Enum string value can't be null."));
            // Matching is case-insensitive, and a null name is rejected just above.
            switch (e.ToUpper()) {
               case "UNSPECIFIED": {
                  this.SetSensitivity(0);
                  break;
               }
               case "PERSONAL": {
                  this.SetSensitivity(1);
                  break;
               }
               case "PRIVATE": {
                  this.SetSensitivity(2);
                  break;
               }
               case "COMPANY_CONFIDENTIAL": {
                  this.SetSensitivity(3);
                  break;
               }
               default:
                  throw(new CodedException("The Enum string value '"+e+"' is invalid."));
            }
         }
         catch (CodedException n) {
            throw(new AdapterException(n));
         }
      }

      /**
      * Clears the certificate store.
      */
      public void ClearContent() {
         try {
            // Passing null removes the certificate-store holder altogether. SetEmptyContent
            // installs an empty CertificateHolder instead.
            this.builder.ms(null);
         }
         catch (CodedException e) {
            throw(new AdapterException(e));
         }
      }

      /**
      * Sets an empty certificate store.
      */
      public void SetEmptyContent() {
         try {
            // Every GetCertificateStore* and SetCertificateStore* member goes through
            // GetSystemType, which returns the holder installed by the ms calls here.
            this.builder.ms(new CertificateHolder());
         }
         catch (CodedException e) {
            throw(new AdapterException(e));
         }
      }

      /**
      * Sets the certificate store.
      */
      public void SetContentFromText(string e) {
         try {
            this.builder.ms(new CertificateHolder(e));
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * Sets the certificate store.
      */
      public void SetContentFromBytes(byte[] e) {
         try {
            // The array is cloned so that later changes to the caller's array do not alter the
            // stored data. A null array is passed on as null, not cloned.
            this.builder.ms(new CertificateHolder((e != null) ? ((byte[])e.Clone()) : null));
         }
         catch (CodedException o) {
            throw(new AdapterException(o));
         }
      }

      /**
      * Sets the certificate store.
      */
      public void SetContentWithEncoding(int e, string l, string n, string o) {
         try {
            // The int and string arguments go, in order, to the matching CertificateHolder
            // constructor.
            this.builder.ms(new CertificateHolder(e, l, n, o));
         }
         catch (CodedException z) {
            throw(new AdapterException(z));
         }
      }

      /**
      * Sets the certificate store.
      */
      public void SetContentWithEncodingAndCharset(int e, string l, string n, string o, string z) {
         try {
            this.builder.ms(new CertificateHolder(e, l, n, o, z));
         }
         catch (CodedException ae) {
            throw(new AdapterException(ae));
         }
      }

      /**
      * Sets the certificate store.
      */
      public void SetContentWithEncodingBytes(int e, string l, string n, byte[] o) {
         try {
            // Only the byte array is cloned. The strings are immutable and are passed on directly.
            this.builder.ms(new CertificateHolder(e, l, n, ((o != null) ? ((byte[])o.Clone()) : null)));
         }
         catch (CodedException aw) {
            throw(new AdapterException(aw));
         }
      }

      /**
      * Sets the certificate store.
      */
      public void SetContentBytesWithEncoding(int e, byte[] l, string n, string o) {
         try {
            // The array is cloned for the same reason as in SetContentFromBytes, and null is
            // passed on unchanged.
            this.builder.ms(new CertificateHolder(e, ((l != null) ? ((byte[])l.Clone()) : null), n, o));
         }
         catch (CodedException an) {
            throw(new AdapterException(an));
         }
      }

      /**
      * Sets the certificate store.
      */
      public void SetContentBytesWithEncodingAndCharset(int e, byte[] l, string n, string o, string z) {
         try {
            this.builder.ms(new CertificateHolder(e, ((l != null) ? ((byte[])l.Clone()) : null), n, o, z));
         }
         catch (CodedException ap) {
            throw(new AdapterException(ap));
         }
      }

      /**
      * Sets the certificate store.
      */
      public void SetContentBytesWithEncodingBytes(int e, byte[] l, string n, byte[] o) {
         try {
            // Both arrays are cloned independently, so the caller may reuse either buffer after
            // the call returns.
            this.builder.ms(new CertificateHolder(e, ((l != null) ? ((byte[])l.Clone()) : null), n, ((o != null) ? ((byte[])o.Clone()) : null)));
         }
         catch (CodedException aw) {
            throw(new AdapterException(aw));
         }
      }

      /**
      * The certificate store data as text.
      */
      public string GetCertificateStoreNotBefore() {
         // This getter and its SetCertificateStoreData* setters work on the holder currently
         // installed. Replacing the holder through an ms call discards any values set here.
         return this.builder.GetSystemType().GetNotBefore();
      }

      /**
      * The certificate store data.
      */
      public byte[] GetCertificateStoreDataBytes() {
         // The array is whatever the holder returns. No copy is made on the way out.
         return this.builder.GetSystemType().GetEncoded();
      }

      /**
      * The certificate store data.
      */
      public void SetCertificateStoreDataBytes(byte[] e) {
         try {
            // The array is cloned before it is stored, and null is passed on unchanged.
            this.builder.GetSystemType().SetPrivateKey((e != null) ? ((byte[])e.Clone()) : null);
         }
         catch (CodedException o) {
            throw(new AdapterException(o));
         }
      }

      /**
      * The certificate store data.
      */
      public void SetCertificateStoreDataSegment(byte[] e, int l, int n) {
         try {
            // The array and the two ints go to StringUtil2.CopyRange as given. No copy or bounds check is
            // made here.
            this.builder.GetSystemType().SetPrivateKey(StringUtil2.CopyRange(e, l, n));
         }
         catch (CodedException o) {
            throw(new AdapterException(o));
         }
      }

      /**
      * The certificate store data as text.
      */
      public void SetCertificateStoreDataText(string e) {
         try {
            // The text is converted by StringUtil2.GetLatin1Bytes before it is stored through the same setter
            // as the byte forms.
            this.builder.GetSystemType().SetPrivateKey(StringUtil2.GetLatin1Bytes(e));
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The certificate store path.
      */
      public string GetCertificateStoreNotAfter() {
         return this.builder.GetSystemType().GetNotAfter();
      }

      /**
      * The certificate store password.
      */
      public string GetCertificateStoreEnhancedKeyUsage() {
         return this.builder.GetSystemType().GetEnhancedKeyUsage();
      }

      /**
      * The certificate store path.
      */
      public void SetCertificateStoreEnhancedKeyUsage(string e) {
         try {
            // The value is written with SetEnhancedKeyUsage, and GetCertificateStoreEnhancedKeyUsage reads
            // it from GetEnhancedKeyUsage.
            this.builder.GetSystemType().SetEnhancedKeyUsage(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The certificate store alias.
      */
      public string GetCertificateStoreMd5Fingerprint() {
         return this.builder.GetSystemType().GetMd5Fingerprint();
      }

      /**
      * The certificate store file name.
      */
      public string GetCertificateStoreIssuerName() {
         return this.builder.GetSystemType().GetIssuerName();
      }

      /**
      * The certificate store thumbprint.
      */
      public string GetCertificateStoreThumbprint() {
         return this.builder.GetSystemType().GetEncodedPrimary();
      }

      /**
      * True if the certificate store is loaded.
      */
      public bool HasCertificateStorePrivateKey() {
         // The loaded flag is the holder's HasPrivateKey result. It is not tracked separately
         // here.
         return this.builder.GetSystemType().HasPrivateKey();
      }

      /**
      * The certificate store serial number.
      */
      public string GetCertificateStoreSerial() {
         return this.builder.GetSystemType().GetKeyAlgorithmText();
      }

      /**
      * The certificate store issuer.
      */
      public string GetCertificateStoreIssuer() {
         return this.builder.GetSystemType().GetPemPrimary();
      }

      /**
      * The certificate store subject name.
      */
      public string GetCertificateStoreKeyAlgorithm() {
         return this.builder.GetSystemType().GetKeyAlgorithmName();
      }

      /**
      * The certificate store subject name.
      */
      public void SetCertificateStoreKeyAlgorithm(string e) {
         try {
            this.builder.GetSystemType().SetKeyAlgorithm(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The certificate store key length.
      */
      public int GetCertificateStoreKeyLength() {
         return this.builder.GetSystemType().GetKeySize();
      }

      /**
      * The certificate store hash algorithm.
      */
      public string GetCertificateStoreSerialNumber() {
         return this.builder.GetSystemType().GetKeyParams();
      }

      /**
      * The certificate store container.
      */
      public string GetCertificateStoreSignatureAlgorithm() {
         return this.builder.GetSystemType().GetSignatureAlgorithm();
      }

      /**
      * The certificate store key.
      */
      public byte[] GetCertificateStoreKeyBytes() {
         return this.builder.GetSystemType().GetStoreBytes();
      }

      /**
      * The certificate store key.
      */
      public void SetCertificateStoreKeyBytes(byte[] e) {
         try {
            // The array is cloned before it is stored, and null is passed on unchanged.
            this.builder.GetSystemType().SetStoreBytes((e != null) ? ((byte[])e.Clone()) : null);
         }
         catch (CodedException o) {
            throw(new AdapterException(o));
         }
      }

      /**
      * The certificate store key.
      */
      public void SetCertificateStoreKeySegment(byte[] e, int l, int n) {
         try {
            // The array and the two ints go to StringUtil2.CopyRange unchecked.
            this.builder.GetSystemType().SetStoreBytes(StringUtil2.CopyRange(e, l, n));
         }
         catch (CodedException o) {
            throw(new AdapterException(o));
         }
      }

      /**
      * The certificate store key as text.
      */
      public void SetCertificateStoreKeyText(string e) {
         try {
            this.builder.GetSystemType().SetStoreBytes(StringUtil2.GetLatin1Bytes(e));
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The certificate store name.
      */
      public string GetCertificateStoreName() {
         return this.builder.GetSystemType().GetPassword();
      }

      /**
      * The certificate store name.
      */
      public void SetCertificateStoreName(string e) {
         try {
            this.builder.GetSystemType().SetPassword(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The type of key store and whether the content being passed in is a file or binary
      * array blob.
      */
      public int GetCertificateStoreType() {
         // Store type codes run from 0 to 19. The same map appears for the signing key and the
         // encryption key, and all copies must stay identical.
         return this.builder.GetSystemType().GetStoreType();
      }

      /**
      * The type of key store and whether the content being passed in is a file or binary
      * array blob.
      */
      public string GetCertificateStoreTypeName() {
         try {
            int e = this.GetCertificateStoreType();
            // Each code pairs a store kind with FILE or BLOB, which decides whether the holder's
            // data is read as a path or as raw content.
            switch (e) {
               case 0: {
                  return("USER");
               }
               case 1: {
                  return("MACHINE");
               }
               case 2: {
                  return("PFXFILE");
               }
               case 3: {
                  return("PFXBLOB");
               }
               case 4: {
                  return("JKSFILE");
               }
               case 5: {
                  return("JKSBLOB");
               }
               case 6: {
                  return("PEMKEY_FILE");
               }
               case 7: {
                  return("PEMKEY_BLOB");
               }
               case 8: {
                  return("PUBLIC_KEY_FILE");
               }
               case 9: {
                  return("PUBLIC_KEY_BLOB");
               }
               case 10: {
                  return("SSHPUBLIC_KEY_BLOB");
               }
               case 11: {
                  return("P7BFILE");
               }
               case 12: {
                  return("P7BBLOB");
               }
               case 13: {
                  return("SSHPUBLIC_KEY_FILE");
               }
               case 14: {
                  return("PPKFILE");
               }
               case 15: {
                  return("PPKBLOB");
               }
               case 16: {
                  return("XMLFILE");
               }
               case 17: {
                  return("XMLBLOB");
               }
               case 18: {
                  return("JWKFILE");
               }
               case 19: {
                  return("JWKBLOB");
               }
               default: {
                  // Any code outside 0 to 19 surfaces as AdapterException.
                  throw(new CodedException("The Enum value '"+e+"' is invalid."));
               }
            }
         }
         catch (CodedException n) {
            throw(new AdapterException(n));
         }
      }

      /**
      * The type of key store and whether the content being passed in is a file or binary
      * array blob.
      */
      public void SetCertificateStoreType(int e) {
         try {
            // The value is not range checked here. An unsupported code only shows up later, when
            // GetCertificateStoreTypeName throws.
            this.builder.GetSystemType().SetStoreType(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The type of key store and whether the content being passed in is a file or binary
      * array blob.
      */
      public void SetCertificateStoreTypeName(string e) {
         try {
            // A null name is rejected before ToUpper would dereference it.
            if (e == null)
               throw(new CodedException("The Enum string value can't be null."));
            // Matching is case-insensitive. For example, "pfxfile" selects 2.
            switch (e.ToUpper()) {
               case "USER": {
                  this.SetCertificateStoreType(0);
                  break;
               }
               case "MACHINE": {
                  this.SetCertificateStoreType(1);
                  break;
               }
               case "PFXFILE": {
                  this.SetCertificateStoreType(2);
                  break;
               }
               case "PFXBLOB": {
                  this.SetCertificateStoreType(3);
                  break;
               }
               case "JKSFILE": {
                  this.SetCertificateStoreType(4);
                  break;
               }
               case "JKSBLOB": {
                  this.SetCertificateStoreType(5);
                  break;
               }
               case "PEMKEY_FILE": {
                  this.SetCertificateStoreType(6);
                  break;
               }
               case "PEMKEY_BLOB": {
                  this.SetCertificateStoreType(7);
                  break;
               }
               case "PUBLIC_KEY_FILE": {
                  this.SetCertificateStoreType(8);
                  break;
               }
               case "PUBLIC_KEY_BLOB": {
                  this.SetCertificateStoreType(9);
                  break;
               }
               case "SSHPUBLIC_KEY_BLOB": {
                  this.SetCertificateStoreType(10);
                  break;
               }
               case "P7BFILE": {
                  this.SetCertificateStoreType(11);
                  break;
               }
               case "P7BBLOB": {
                  this.SetCertificateStoreType(12);
                  break;
               }
               case "SSHPUBLIC_KEY_FILE": {
                  this.SetCertificateStoreType(13);
                  break;
               }
               case "PPKFILE": {
                  this.SetCertificateStoreType(14);
                  break;
               }
               case "PPKBLOB": {
                  this.SetCertificateStoreType(15);
                  break;
               }
               case "XMLFILE": {
                  this.SetCertificateStoreType(16);
                  break;
               }
               case "XMLBLOB": {
                  this.SetCertificateStoreType(17);
                  break;
               }
               case "JWKFILE": {
                  this.SetCertificateStoreType(18);
                  break;
               }
               case "JWKBLOB": {
                  this.SetCertificateStoreType(19);
                  break;
               }
               default:
                  throw(new CodedException("The Enum string value '"+e+"' is invalid."));
            }
         }
         catch (CodedException o) {
            throw(new AdapterException(o));
         }
      }

      /**
      * The certificate store authority.
      */
      public string GetCertificateStoreAuthority() {
         return this.builder.GetSystemType().GetSubjectName();
      }

      /**
      * The certificate store authority.
      */
      public void SetCertificateStoreAuthority(string e) {
         try {
            // The authority is written through SetAlias, while GetCertificateStoreAuthority reads
            // from GetSubjectName. The two accessors are not a symmetric pair.
            this.builder.GetSystemType().SetAlias(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The certificate store usage.
      */
      public string GetCertificateStoreDnsNames() {
         return this.builder.GetSystemType().GetDnsNames();
      }

      /**
      * The certificate store expiry.
      */
      public string GetCertificateStoreThumbprintMD5() {
         return this.builder.GetSystemType().GetSerialNumber();
      }

      /**
      * The certificate store version.
      */
      public string GetCertificateStoreThumbprintSHA1() {
         return this.builder.GetSystemType().GetPublicKeyText();
      }

      /**
      * The certificate store owner.
      */
      public string GetCertificateStoreThumbprintSHA256() {
         return this.builder.GetSystemType().GetSignatureHashText();
      }

      /**
      * The certificate store issuer name.
      */
      public string GetCertificateStoreKeyUsage() {
         return this.builder.GetSystemType().GetKeyUsageText();
      }

      /**
      * The certificate store issuer name.
      */
      public void SetCertificateStoreKeyUsage(string e) {
         try {
            // The value is written with SetKeyUsageText, which is also what
            // GetCertificateStoreKeyUsage reads.
            this.builder.GetSystemType().SetKeyUsageText(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The certificate store key usage.
      */
      public int GetCertificateStoreKeyUsageFlags() {
         return this.builder.GetSystemType().GetKeyUsageBits();
      }

      /**
      * The certificate store key usage.
      */
      public void SetCertificateStoreKeyUsageFlags(int e) {
         try {
            // The usage is an int passed on unchanged. This class does not check it against any
            // set of flags.
            this.builder.GetSystemType().SetKeyUsageBits(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The certificate store friendly name.
      */
      public string GetCertificateStoreCertificateVersion() {
         return this.builder.GetSystemType().GetThumbprintHex();
      }

      /**
      * Clears the signing key.
      */
      public void ClearSigningContent() {
         try {
            // The signing key uses its own holder, set through XJ and read through qa. Clearing it
            // does not affect the certificate store or the encryption key.
            this.builder.XJ(null);
         }
         catch (CodedException e) {
            throw(new AdapterException(e));
         }
      }

      /**
      * Sets an empty signing key.
      */
      public void SetEmptySigningContent() {
         try {
            // Each call installs a new holder, discarding any signing-key fields set earlier
            // through the qa accessors.
            this.builder.XJ(new CertificateHolder());
         }
         catch (CodedException e) {
            throw(new AdapterException(e));
         }
      }

      /**
      * Sets the signing key.
      */
      public void SetSigningContentFromText(string e) {
         try {
            this.builder.XJ(new CertificateHolder(e));
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * Sets the signing key.
      */
      public void SetSigningContentFromBytes(byte[] e) {
         try {
            // The array is cloned so later changes to the caller's array do not alter the stored
            // signing data. A null array is passed on as null.
            this.builder.XJ(new CertificateHolder((e != null) ? ((byte[])e.Clone()) : null));
         }
         catch (CodedException o) {
            throw(new AdapterException(o));
         }
      }

      /**
      * Sets the signing key.
      */
      public void SetSigningContentWithEncoding(int e, string l, string n, string o) {
         try {
            this.builder.XJ(new CertificateHolder(e, l, n, o));
         }
         catch (CodedException z) {
            throw(new AdapterException(z));
         }
      }

      /**
      * Sets the signing key.
      */
      public void SetSigningContentWithEncodingAndCharset(int e, string l, string n, string o, string z) {
         try {
            this.builder.XJ(new CertificateHolder(e, l, n, o, z));
         }
         catch (CodedException ae) {
            throw(new AdapterException(ae));
         }
      }

      /**
      * Sets the signing key.
      */
      public void SetSigningContentWithEncodingBytes(int e, string l, string n, byte[] o) {
         try {
            // Only the byte array is cloned. The strings are passed on directly.
            this.builder.XJ(new CertificateHolder(e, l, n, ((o != null) ? ((byte[])o.Clone()) : null)));
         }
         catch (CodedException aw) {
            throw(new AdapterException(aw));
         }
      }

      /**
      * Sets the signing key.
      */
      public void SetSigningContentBytesWithEncoding(int e, byte[] l, string n, string o) {
         try {
            // The array is cloned, and null is passed on unchanged.
            this.builder.XJ(new CertificateHolder(e, ((l != null) ? ((byte[])l.Clone()) : null), n, o));
         }
         catch (CodedException an) {
            throw(new AdapterException(an));
         }
      }

      /**
      * Sets the signing key.
      */
      public void SetSigningContentBytesWithEncodingAndCharset(int e, byte[] l, string n, string o, string z) {
         try {
            this.builder.XJ(new CertificateHolder(e, ((l != null) ? ((byte[])l.Clone()) : null), n, o, z));
         }
         catch (CodedException ap) {
            throw(new AdapterException(ap));
         }
      }

      /**
      * Sets the signing key.
      */
      public void SetSigningContentBytesWithEncodingBytes(int e, byte[] l, string n, byte[] o) {
         try {
            // Both arrays are cloned independently.
            this.builder.XJ(new CertificateHolder(e, ((l != null) ? ((byte[])l.Clone()) : null), n, ((o != null) ? ((byte[])o.Clone()) : null)));
         }
         catch (CodedException aw) {
            throw(new AdapterException(aw));
         }
      }

      /**
      * The signing key data as text.
      */
      public string GetSigningKeyNotBefore() {
         // Every GetSigningKey* and SetSigningKey* member below works on the holder from qa,
         // mirroring the certificate-store members one for one.
         return this.builder.qa().GetNotBefore();
      }

      /**
      * The signing key data.
      */
      public byte[] GetSigningKeyDataBytes() {
         return this.builder.qa().GetEncoded();
      }

      /**
      * The signing key data.
      */
      public void SetSigningKeyDataBytes(byte[] e) {
         try {
            // The array is cloned before it is stored, and null is passed on unchanged.
            this.builder.qa().SetPrivateKey((e != null) ? ((byte[])e.Clone()) : null);
         }
         catch (CodedException o) {
            throw(new AdapterException(o));
         }
      }

      /**
      * The signing key data.
      */
      public void SetSigningKeyDataSegment(byte[] e, int l, int n) {
         try {
            // The arguments go to StringUtil2.CopyRange unchecked.
            this.builder.qa().SetPrivateKey(StringUtil2.CopyRange(e, l, n));
         }
         catch (CodedException o) {
            throw(new AdapterException(o));
         }
      }

      /**
      * The signing key data as text.
      */
      public void SetSigningKeyDataText(string e) {
         try {
            this.builder.qa().SetPrivateKey(StringUtil2.GetLatin1Bytes(e));
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The signing key path.
      */
      public string GetSigningKeyNotAfter() {
         return this.builder.qa().GetNotAfter();
      }

      /**
      * The signing key password.
      */
      public string GetSigningKeyEnhancedKeyUsage() {
         return this.builder.qa().GetEnhancedKeyUsage();
      }

      /**
      * The signing key path.
      */
      public void SetSigningKeyEnhancedKeyUsage(string e) {
         try {
            // The value is written with SetEnhancedKeyUsage, which is also what
            // GetSigningKeyEnhancedKeyUsage reads.
            this.builder.qa().SetEnhancedKeyUsage(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The signing key alias.
      */
      public string GetSigningKeyMd5Fingerprint() {
         return this.builder.qa().GetMd5Fingerprint();
      }

      /**
      * The signing key file name.
      */
      public string GetSigningKeyIssuerName() {
         return this.builder.qa().GetIssuerName();
      }

      /**
      * The signing key thumbprint.
      */
      public string GetSigningKeyThumbprint() {
         return this.builder.qa().GetEncodedPrimary();
      }

      /**
      * True if the signing key is loaded.
      */
      public bool HasSigningKeyPrivateKey() {
         return this.builder.qa().HasPrivateKey();
      }

      /**
      * The signing key serial number.
      */
      public string GetSigningKeySerial() {
         return this.builder.qa().GetKeyAlgorithmText();
      }

      /**
      * The signing key issuer.
      */
      public string GetSigningKeyIssuer() {
         return this.builder.qa().GetPemPrimary();
      }

      /**
      * The signing key subject name.
      */
      public string GetSigningKeyKeyAlgorithm() {
         return this.builder.qa().GetKeyAlgorithmName();
      }

      /**
      * The signing key subject name.
      */
      public void SetSigningKeyKeyAlgorithm(string e) {
         try {
            this.builder.qa().SetKeyAlgorithm(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The signing key length.
      */
      public int GetSigningKeyLength() {
         return this.builder.qa().GetKeySize();
      }

      /**
      * The signing key hash algorithm.
      */
      public string GetSigningKeySerialNumber() {
         return this.builder.qa().GetKeyParams();
      }

      /**
      * The signing key container.
      */
      public string GetSigningKeySignatureAlgorithm() {
         return this.builder.qa().GetSignatureAlgorithm();
      }

      /**
      * The signing key.
      */
      public byte[] GetSigningKeyBytes() {
         return this.builder.qa().GetStoreBytes();
      }

      /**
      * The signing key.
      */
      public void SetSigningKeyBytes(byte[] e) {
         try {
            // The array is cloned before it is stored, and null is passed on unchanged.
            this.builder.qa().SetStoreBytes((e != null) ? ((byte[])e.Clone()) : null);
         }
         catch (CodedException o) {
            throw(new AdapterException(o));
         }
      }

      /**
      * The signing key.
      */
      public void SetSigningKeySegment(byte[] e, int l, int n) {
         try {
            this.builder.qa().SetStoreBytes(StringUtil2.CopyRange(e, l, n));
         }
         catch (CodedException o) {
            throw(new AdapterException(o));
         }
      }

      /**
      * The signing key as text.
      */
      public void SetSigningKeyText(string e) {
         try {
            this.builder.qa().SetStoreBytes(StringUtil2.GetLatin1Bytes(e));
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The signing key name.
      */
      public string GetSigningKeyName() {
         return this.builder.qa().GetPassword();
      }

      /**
      * The signing key name.
      */
      public void SetSigningKeyName(string e) {
         try {
            this.builder.qa().SetPassword(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The type of key store and whether the content being passed in is a file or binary
      * array blob.
      */
      public int GetSigningKeyType() {
         // Store type codes 0 to 19 match the certificate-store and encryption-key maps.
         return this.builder.qa().GetStoreType();
      }

      /**
      * The type of key store and whether the content being passed in is a file or binary
      * array blob.
      */
      public string GetSigningKeyTypeName() {
         try {
            int e = this.GetSigningKeyType();
            switch (e) {
               case 0: {
                  return("USER");
               }
               case 1: {
                  return("MACHINE");
               }
               case 2: {
                  return("PFXFILE");
               }
               case 3: {
                  return("PFXBLOB");
               }
               case 4: {
                  return("JKSFILE");
               }
               case 5: {
                  return("JKSBLOB");
               }
               case 6: {
                  return("PEMKEY_FILE");
               }
               case 7: {
                  return("PEMKEY_BLOB");
               }
               case 8: {
                  return("PUBLIC_KEY_FILE");
               }
               case 9: {
                  return("PUBLIC_KEY_BLOB");
               }
               case 10: {
                  return("SSHPUBLIC_KEY_BLOB");
               }
               case 11: {
                  return("P7BFILE");
               }
               case 12: {
                  return("P7BBLOB");
               }
               case 13: {
                  return("SSHPUBLIC_KEY_FILE");
               }
               case 14: {
                  return("PPKFILE");
               }
               case 15: {
                  return("PPKBLOB");
               }
               case 16: {
                  return("XMLFILE");
               }
               case 17: {
                  return("XMLBLOB");
               }
               case 18: {
                  return("JWKFILE");
               }
               case 19: {
                  return("JWKBLOB");
               }
               default: {
                  throw(new CodedException("The Enum value '"+e+"' is invalid."));
               }
            }
         }
         catch (CodedException n) {
            throw(new AdapterException(n));
         }
      }

      /**
      * The type of key store and whether the content being passed in is a file or binary
      * array blob.
      */
      public void SetSigningKeyType(int e) {
         try {
            // The value is not range checked here. An unsupported code makes GetSigningKeyTypeName
            // throw later.
            this.builder.qa().SetStoreType(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The type of key store and whether the content being passed in is a file or binary
      * array blob.
      */
      public void SetSigningKeyTypeName(string e) {
         try {
            if (e == null)
               throw(new CodedException("The Enum string value can't be null."));
            // Matching is case-insensitive, and a null name is rejected just above.
            switch (e.ToUpper()) {
               case "USER": {
                  this.SetSigningKeyType(0);
                  break;
               }
               case "MACHINE": {
                  this.SetSigningKeyType(1);
                  break;
               }
               case "PFXFILE": {
                  this.SetSigningKeyType(2);
                  break;
               }
               case "PFXBLOB": {
                  this.SetSigningKeyType(3);
                  break;
               }
               case "JKSFILE": {
                  this.SetSigningKeyType(4);
                  break;
               }
               case "JKSBLOB": {
                  this.SetSigningKeyType(5);
                  break;
               }
               case "PEMKEY_FILE": {
                  this.SetSigningKeyType(6);
                  break;
               }
               case "PEMKEY_BLOB": {
                  this.SetSigningKeyType(7);
                  break;
               }
               case "PUBLIC_KEY_FILE": {
                  this.SetSigningKeyType(8);
                  break;
               }
               case "PUBLIC_KEY_BLOB": {
                  this.SetSigningKeyType(9);
                  break;
               }
               case "SSHPUBLIC_KEY_BLOB": {
                  this.SetSigningKeyType(10);
                  break;
               }
               case "P7BFILE": {
                  this.SetSigningKeyType(11);
                  break;
               }
               case "P7BBLOB": {
                  this.SetSigningKeyType(12);
                  break;
               }
               case "SSHPUBLIC_KEY_FILE": {
                  this.SetSigningKeyType(13);
                  break;
               }
               case "PPKFILE": {
                  this.SetSigningKeyType(14);
                  break;
               }
               case "PPKBLOB": {
                  this.SetSigningKeyType(15);
                  break;
               }
               case "XMLFILE": {
                  this.SetSigningKeyType(16);
                  break;
               }
               case "XMLBLOB": {
                  this.SetSigningKeyType(17);
                  break;
               }
               case "JWKFILE": {
                  this.SetSigningKeyType(18);
                  break;
               }
               case "JWKBLOB": {
                  this.SetSigningKeyType(19);
                  break;
               }
               default:
                  throw(new CodedException("The Enum string value '"+e+"' is invalid."));
            }
         }
         catch (CodedException o) {
            throw(new AdapterException(o));
         }
      }

      /**
      * The signing key authority.
      */
      public string GetSigningKeyAuthority() {
         return this.builder.qa().GetSubjectName();
      }

      /**
      * The signing key authority.
      */
      public void SetSigningKeyAuthority(string e) {
         try {
            // Written through SetAlias but read through GetSubjectName, as with the certificate
            // store.
            this.builder.qa().SetAlias(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The signing key usage.
      */
      public string GetSigningKeyDnsNames() {
         return this.builder.qa().GetDnsNames();
      }

      /**
      * The signing key expiry.
      */
      public string GetSigningKeyThumbprintMD5() {
         return this.builder.qa().GetSerialNumber();
      }

      /**
      * The signing key version.
      */
      public string GetSigningKeyThumbprintSHA1() {
         return this.builder.qa().GetPublicKeyText();
      }

      /**
      * The signing key owner.
      */
      public string GetSigningKeyThumbprintSHA256() {
         return this.builder.qa().GetSignatureHashText();
      }

      /**
      * The signing key issuer name.
      */
      public string GetSigningKeyKeyUsage() {
         return this.builder.qa().GetKeyUsageText();
      }

      /**
      * The signing key issuer name.
      */
      public void SetSigningKeyKeyUsage(string e) {
         try {
            this.builder.qa().SetKeyUsageText(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The signing key usage flags.
      */
      public int GetSigningKeyUsageFlags() {
         return this.builder.qa().GetKeyUsageBits();
      }

      /**
      * The signing key usage flags.
      */
      public void SetSigningKeyUsageFlags(int e) {
         try {
            this.builder.qa().SetKeyUsageBits(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The signing key friendly name.
      */
      public string GetSigningKeyCertificateVersion() {
         return this.builder.qa().GetThumbprintHex();
      }

      /**
      * Whether encryption is enabled.
      */
      public bool IsEncryptionEnabled() {
         // This flag is independent of whether an encryption key holder has any data loaded. Check
         // IsEncryptionKeyLoaded separately.
         return this.builder.Ob();
      }

      /**
      * Whether encryption is enabled.
      */
      public void SetEncryptionEnabled(bool e) {
         try {
            this.builder.mg(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The encryption key data as text.
      */
      public string GetEncryptionKeyNotBefore() {
         // Every GetEncryptionKey* and SetEncryptionKey* member below works on the holder from
         // GetDestinationAddress, mirroring the signing-key members one for one.
         return this.builder.GetDestinationAddress().GetNotBefore();
      }

      /**
      * The encryption key data.
      */
      public byte[] GetEncryptionKeyDataBytes() {
         return this.builder.GetDestinationAddress().GetEncoded();
      }

      /**
      * The encryption key data.
      */
      public void SetEncryptionKeyDataBytes(byte[] e) {
         try {
            // The array is cloned before it is stored, and null is passed on unchanged.
            this.builder.GetDestinationAddress().SetPrivateKey((e != null) ? ((byte[])e.Clone()) : null);
         }
         catch (CodedException o) {
            throw(new AdapterException(o));
         }
      }

      /**
      * The encryption key data.
      */
      public void SetEncryptionKeyDataSegment(byte[] e, int l, int n) {
         try {
            // The arguments go to StringUtil2.CopyRange unchecked.
            this.builder.GetDestinationAddress().SetPrivateKey(StringUtil2.CopyRange(e, l, n));
         }
         catch (CodedException o) {
            throw(new AdapterException(o));
         }
      }

      /**
      * The encryption key data as text.
      */
      public void SetEncryptionKeyDataText(string e) {
         try {
            this.builder.GetDestinationAddress().SetPrivateKey(StringUtil2.GetLatin1Bytes(e));
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The encryption key path.
      */
      public string GetEncryptionKeyNotAfter() {
         return this.builder.GetDestinationAddress().GetNotAfter();
      }

      /**
      * The encryption key password.
      */
      public string GetEncryptionKeyEnhancedKeyUsage() {
         return this.builder.GetDestinationAddress().GetEnhancedKeyUsage();
      }

      /**
      * The encryption key path.
      */
      public void SetEncryptionKeyEnhancedKeyUsage(string e) {
         try {
            // The value is written with SetEnhancedKeyUsage, which is also what
            // GetEncryptionKeyEnhancedKeyUsage reads.
            this.builder.GetDestinationAddress().SetEnhancedKeyUsage(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The encryption key alias.
      */
      public string GetEncryptionKeyMd5Fingerprint() {
         return this.builder.GetDestinationAddress().GetMd5Fingerprint();
      }

      /**
      * The encryption key file name.
      */
      public string GetEncryptionKeyIssuerName() {
         return this.builder.GetDestinationAddress().GetIssuerName();
      }

      /**
      * The encryption key thumbprint.
      */
      public string GetEncryptionKeyThumbprint() {
         return this.builder.GetDestinationAddress().GetEncodedPrimary();
      }

      /**
      * True if the encryption key is loaded.
      */
      public bool HasEncryptionKeyPrivateKey() {
         return this.builder.GetDestinationAddress().HasPrivateKey();
      }

      /**
      * The encryption key serial number.
      */
      public string GetEncryptionKeySerial() {
         return this.builder.GetDestinationAddress().GetKeyAlgorithmText();
      }

      /**
      * The encryption key issuer.
      */
      public string GetEncryptionKeyIssuer() {
         return this.builder.GetDestinationAddress().GetPemPrimary();
      }

      /**
      * The encryption key subject name.
      */
      public string GetEncryptionKeyKeyAlgorithm() {
         return this.builder.GetDestinationAddress().GetKeyAlgorithmName();
      }

      /**
      * The encryption key subject name.
      */
      public void SetEncryptionKeyKeyAlgorithm(string e) {
         try {
            this.builder.GetDestinationAddress().SetKeyAlgorithm(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The encryption key length.
      */
      public int GetEncryptionKeyLength() {
         return this.builder.GetDestinationAddress().GetKeySize();
      }

      /**
      * The encryption key hash algorithm.
      */
      public string GetEncryptionKeySerialNumber() {
         return this.builder.GetDestinationAddress().GetKeyParams();
      }

      /**
      * The encryption key container.
      */
      public string GetEncryptionKeySignatureAlgorithm() {
         return this.builder.GetDestinationAddress().GetSignatureAlgorithm();
      }

      /**
      * The encryption key.
      */
      public byte[] GetEncryptionKeyBytes() {
         return this.builder.GetDestinationAddress().GetStoreBytes();
      }

      /**
      * The encryption key.
      */
      public void SetEncryptionKeyBytes(byte[] e) {
         try {
            // The array is cloned before it is stored, and null is passed on unchanged.
            this.builder.GetDestinationAddress().SetStoreBytes((e != null) ? ((byte[])e.Clone()) : null);
         }
         catch (CodedException o) {
            throw(new AdapterException(o));
         }
      }

      /**
      * The encryption key.
      */
      public void SetEncryptionKeySegment(byte[] e, int l, int n) {
         try {
            this.builder.GetDestinationAddress().SetStoreBytes(StringUtil2.CopyRange(e, l, n));
         }
         catch (CodedException o) {
            throw(new AdapterException(o));
         }
      }

      /**
      * The encryption key as text.
      */
      public void SetEncryptionKeyText(string e) {
         try {
            this.builder.GetDestinationAddress().SetStoreBytes(StringUtil2.GetLatin1Bytes(e));
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The encryption key name.
      */
      public string GetEncryptionKeyName() {
         return this.builder.GetDestinationAddress().GetPassword();
      }

      /**
      * The encryption key name.
      */
      public void SetEncryptionKeyName(string e) {
         try {
            this.builder.GetDestinationAddress().SetPassword(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The type of key store and whether the content being passed in is a file or binary
      * array blob.
      */
      public int GetEncryptionKeyType() {
         // Store type codes 0 to 19 match the other two maps in this class.
         return this.builder.GetDestinationAddress().GetStoreType();
      }

      /**
      * The type of key store and whether the content being passed in is a file or binary
      * array blob.
      */
      public string GetEncryptionKeyTypeName() {
         try {
            int e = this.GetEncryptionKeyType();
            switch (e) {
               case 0: {
                  return("USER");
               }
               case 1: {
                  return("MACHINE");
               }
               case 2: {
                  return("PFXFILE");
               }
               case 3: {
                  return("PFXBLOB");
               }
               case 4: {
                  return("JKSFILE");
               }
               case 5: {
                  return("JKSBLOB");
               }
               case 6: {
                  return("PEMKEY_FILE");
               }
               case 7: {
                  return("PEMKEY_BLOB");
               }
               case 8: {
                  return("PUBLIC_KEY_FILE");
               }
               case 9: {
                  return("PUBLIC_KEY_BLOB");
               }
               case 10: {
                  return("SSHPUBLIC_KEY_BLOB");
               }
               case 11: {
                  return("P7BFILE");
               }
               case 12: {
                  return("P7BBLOB");
               }
               case 13: {
                  return("SSHPUBLIC_KEY_FILE");
               }
               case 14: {
                  return("PPKFILE");
               }
               case 15: {
                  return("PPKBLOB");
               }
               case 16: {
                  return("XMLFILE");
               }
               case 17: {
                  return("XMLBLOB");
               }
               case 18: {
                  return("JWKFILE");
               }
               case 19: {
                  return("JWKBLOB");
               }
               default: {
                  throw(new CodedException("The Enum value '"+e+"' is invalid."));
               }
            }
         }
         catch (CodedException n) {
            throw(new AdapterException(n));
         }
      }

      /**
      * The type of key store and whether the content being passed in is a file or binary
      * array blob.
      */
      public void SetEncryptionKeyType(int e) {
         try {
            // The value is not range checked here. An unsupported code makes
            // GetEncryptionKeyTypeName throw later.
            this.builder.GetDestinationAddress().SetStoreType(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The type of key store and whether the content being passed in is a file or binary
      * array blob.
      */
      public void SetEncryptionKeyTypeName(string e) {
         try {
            if (e == null)
               throw(new CodedException("The Enum string value can't be null."));
            // Matching is case-insensitive, and a null name is rejected just above.
            switch (e.ToUpper()) {
               case "USER": {
                  this.SetEncryptionKeyType(0);
                  break;
               }
               case "MACHINE": {
                  this.SetEncryptionKeyType(1);
                  break;
               }
               case "PFXFILE": {
                  this.SetEncryptionKeyType(2);
                  break;
               }
               case "PFXBLOB": {
                  this.SetEncryptionKeyType(3);
                  break;
               }
               case "JKSFILE": {
                  this.SetEncryptionKeyType(4);
                  break;
               }
               case "JKSBLOB": {
                  this.SetEncryptionKeyType(5);
                  break;
               }
               case "PEMKEY_FILE": {
                  this.SetEncryptionKeyType(6);
                  break;
               }
               case "PEMKEY_BLOB": {
                  this.SetEncryptionKeyType(7);
                  break;
               }
               case "PUBLIC_KEY_FILE": {
                  this.SetEncryptionKeyType(8);
                  break;
               }
               case "PUBLIC_KEY_BLOB": {
                  this.SetEncryptionKeyType(9);
                  break;
               }
               case "SSHPUBLIC_KEY_BLOB": {
                  this.SetEncryptionKeyType(10);
                  break;
               }
               case "P7BFILE": {
                  this.SetEncryptionKeyType(11);
                  break;
               }
               case "P7BBLOB": {
                  this.SetEncryptionKeyType(12);
                  break;
               }
               case "SSHPUBLIC_KEY_FILE": {
                  this.SetEncryptionKeyType(13);
                  break;
               }
               case "PPKFILE": {
                  this.SetEncryptionKeyType(14);
                  break;
               }
               case "PPKBLOB": {
                  this.SetEncryptionKeyType(15);
                  break;
               }
               case "XMLFILE": {
                  this.SetEncryptionKeyType(16);
                  break;
               }
               case "XMLBLOB": {
                  this.SetEncryptionKeyType(17);
                  break;
               }
               case "JWKFILE": {
                  this.SetEncryptionKeyType(18);
                  break;
               }
               case "JWKBLOB": {
                  this.SetEncryptionKeyType(19);
                  break;
               }
               default:
                  throw(new CodedException("The Enum string value '"+e+"' is invalid."));
            }
         }
         catch (CodedException o) {
            throw(new AdapterException(o));
         }
      }

      /**
      * The encryption key authority.
      */
      public string GetEncryptionKeyAuthority() {
         return this.builder.GetDestinationAddress().GetSubjectName();
      }

      /**
      * The encryption key authority.
      */
      public void SetEncryptionKeyAuthority(string e) {
         try {
            // Written through SetAlias but read through GetSubjectName, as with the other two
            // holders.
            this.builder.GetDestinationAddress().SetAlias(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The encryption key usage.
      */
      public string GetEncryptionKeyDnsNames() {
         return this.builder.GetDestinationAddress().GetDnsNames();
      }

      /**
      * The encryption key expiry.
      */
      public string GetEncryptionKeyThumbprintMD5() {
         return this.builder.GetDestinationAddress().GetSerialNumber();
      }

      /**
      * The encryption key version.
      */
      public string GetEncryptionKeyThumbprintSHA1() {
         return this.builder.GetDestinationAddress().GetPublicKeyText();
      }

      /**
      * The encryption key owner.
      */
      public string GetEncryptionKeyThumbprintSHA256() {
         return this.builder.GetDestinationAddress().GetSignatureHashText();
      }

      /**
      * The encryption key issuer name.
      */
      public string GetEncryptionKeyKeyUsage() {
         return this.builder.GetDestinationAddress().GetKeyUsageText();
      }

      /**
      * The encryption key issuer name.
      */
      public void SetEncryptionKeyKeyUsage(string e) {
         try {
            this.builder.GetDestinationAddress().SetKeyUsageText(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The encryption key usage flags.
      */
      public int GetEncryptionKeyUsageFlags() {
         return this.builder.GetDestinationAddress().GetKeyUsageBits();
      }

      /**
      * The encryption key usage flags.
      */
      public void SetEncryptionKeyUsageFlags(int e) {
         try {
            this.builder.GetDestinationAddress().SetKeyUsageBits(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The encryption key friendly name.
      */
      public string GetEncryptionKeyCertificateVersion() {
         return this.builder.GetDestinationAddress().GetThumbprintHex();
      }

      /**
      * Specifies SSL/TLS should be started implicitly or explicitly
      */
      public int GetSslMode() {
         // The mode is read through OQ but written through the builder's SetPort (see SetSslMode).
         // The constructor default is 3, which is NONE.
         return this.builder.OQ();
      }

      /**
      * Specifies SSL/TLS should be started implicitly or explicitly
      */
      public string GetSslModeName() {
         try {
            int e = this.GetSslMode();
            // The names must match SetSslModeName and the Ssl* constants.
            switch (e) {
               case 0: {
                  return("AUTOMATIC");
               }
               case 1: {
                  return("IMPLICIT");
               }
               case 2: {
                  return("EXPLICIT");
               }
               case 3: {
                  return("NONE");
               }
               default: {
                  throw(new CodedException("The Enum value '"+e+"' is invalid."));
               }
            }
         }
         catch (CodedException n) {
            throw(new AdapterException(n));
         }
      }

      /**
      * Specifies SSL/TLS should be started implicitly or explicitly
      */
      public void SetSslMode(int e) {
         try {
            // The builder's SetPort stores the SSL/TLS mode, not the server port; the server port
            // is set through Po. The constructor's SetPort(3) uses this same path.
            this.builder.SetPort(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * Specifies SSL/TLS should be started implicitly or explicitly
      */
      public void SetSslModeName(string e) {
         try {
            if (e == null)
               throw(new CodedException("The Enum string value can't be null."));
            // Matching is case-insensitive, and a null name is rejected just above.
            switch (e.ToUpper()) {
               case "AUTOMATIC": {
                  this.SetSslMode(0);
                  break;
               }
               case "IMPLICIT": {
                  this.SetSslMode(1);
                  break;
               }
               case "EXPLICIT": {
                  this.SetSslMode(2);
                  break;
               }
               case "NONE": {
                  this.SetSslMode(3);
                  break;
               }
               default:
                  throw(new CodedException("The Enum string value '"+e+"' is invalid."));
            }
         }
         catch (CodedException n) {
            throw(new AdapterException(n));
         }
      }

      /**
      * The path of the log file.
      */
      public string GetLogPath() {
         return this.builder.hS();
      }

      /**
      * The path of the log file.
      */
      public void SetLogPath(string e) {
         try {
            // The constructor seeds the log path with an empty string through this same call.
            this.builder.Pv(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The timeout.
      */
      public int GetTimeout() {
         // This relies on the builder also being a BaseCodec. The int returned is the value stored
         // by OnLock, which is 60 on a new client.
         return ((BaseCodec)this.builder).IsFinished();
      }

      /**
      * The timeout.
      */
      public void SetTimeout(int e) {
         try {
            // The value is passed on without a range check. The constructor default is 60.
            this.builder.OnLock(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * The client name.
      */
      public string GetClientName() {
         return this.builder.hg();
      }

      /**
      * The client name.
      */
      public void SetClientName(string e) {
         try {
            this.builder.PJ(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * Sends a raw command.
      */
      public void SendRawCommand(string e) {
         try {
            // The text is handed to the builder as given. No formatting or line ending is added
            // here.
            this.builder.u(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * Executes a command and returns the result.
      */
      public string ExecuteCommand(string e) {
         try {
            // This relies on the builder also being an AuthenticatorSettings. The reply string
            // comes straight from that call.
            return ((AuthenticatorSettings)this.builder).L(e);
         }
         catch (CodedException n) {
            throw(new AdapterException(n));
         }
      }

      /**
      * Connects to the mail server.
      */
      public void Connect() {
         try {
            // Failures arrive as CodedException and are rethrown as AdapterException, like every
            // other operation here.
            this.builder.t();
         }
         catch (CodedException e) {
            throw(new AdapterException(e));
         }
      }

      /**
      * Disconnects from the mail server.
      */
      public void Disconnect() {
         try {
            // Disconnect is carried out by the builder's GetLevel call. Any CodedException it
            // raises is translated.
            this.builder.GetLevel();
         }
         catch (CodedException e) {
            throw(new AdapterException(e));
         }
      }

      /**
      * Authenticates with the mail server.
      */
      public void Authenticate() {
         try {
            // Authentication uses the type, user name, password and domain already set on the
            // builder, so those must be set before this call.
            this.builder.TJ();
         }
         catch (CodedException e) {
            throw(new AdapterException(e));
         }
      }

      /**
      * Ends the session.
      */
      public void Quit() {
         try {
            // Quit is carried out by the builder's Send call.
            this.builder.Send();
         }
         catch (CodedException e) {
            throw(new AdapterException(e));
         }
      }

      /**
      * Sends a command.
      */
      public void SendCommand(string e) {
         try {
            // Unlike SendCommandWithReply, any reply is not returned to the caller.
            this.builder.ReadText(e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /**
      * Sends a command and returns the reply.
      */
      public string SendCommandWithReply(string e) {
         try {
            return this.builder.ExtractHeader(e);
         }
         catch (CodedException n) {
            throw(new AdapterException(n));
         }
      }

      /**
      * Starts TLS.
      */
      public void StartTls() {
         try {
            // StartTls is carried out by the builder's Reinitialize call.
            this.builder.Reinitialize();
         }
         catch (CodedException e) {
            throw(new AdapterException(e));
         }
      }

      /**
      * Resets the session.
      */
      public void ResetSession() {
         try {
            ((HtmlParserBase)this.builder).g();
         }
         catch (CodedException e) {
            throw(new AdapterException(e));
         }
      }

      /**
      * Sends the message.
      */
      public void SendMessage() {
         try {
            // The message is built from the builder's current state: headers, bodies, attachments
            // and any signing or encryption holders.
            this.builder.Tz();
         }
         catch (CodedException e) {
            throw(new AdapterException(e));
         }
      }

      /**
      * Sends a message read from a stream.
      */
      public void SendMessageStream(Stream e) {
         try {
            // The stream must be a ByteStream instance for the cast to succeed, and the cast
            // failure is not translated to AdapterException.
            this.builder.t((ByteStream)e);
         }
         catch (CodedException l) {
            throw(new AdapterException(l));
         }
      }

      /// <summary>
      /// Each On* handler is called by the builder and forwards the event only when a listener is
      /// set, so with no listener the event is dropped. These handlers are virtual, so a subclass
      /// can intercept events without a listener.
      /// </summary>
      public virtual void OnDebugLog(string e, int l, string n) {
         if (this.listener != null) {
            this.listener.DU(e, l, n);
         }
      }

      public virtual void OnProgress(int e) {
         if (this.listener != null) {
            this.listener.Ce(e);
         }
      }

      public virtual void OnServerResponse(int e, string l) {
         if (this.listener != null) {
            this.listener.Ie(e, l);
         }
      }

      public virtual void OnCommandFailed(int e, string l) {
         if (this.listener != null) {
            this.listener.Io(e, l);
         }
      }

      /// <summary>
      /// The bool array is shared by reference, so a value the listener writes into it is seen by
      /// the builder after this call returns. With no listener, the array is left untouched.
      /// </summary>
      public virtual void OnCertificateReceived(byte[] e, string l, string n, string o, bool[] z) {
         if (this.listener != null) {
            this.listener.f(e, l, n, o, z);
         }
      }

      public virtual void OnDebugMessage(string e) {
         if (this.listener != null) {
            this.listener.Co(e);
         }
      }

      public virtual void OnMessageCount(int e) {
         if (this.listener != null) {
            this.listener.CK(e);
         }
      }

      /// <summary>
      /// The three arguments are forwarded to the listener unchanged, including the long count.
      /// </summary>
      public virtual void OnDataTransferred(int e, long l, int n) {
         if (this.listener != null) {
            this.listener.DR(e, l, n);
         }
      }
   }
}
