/*
 * Exposes a flat get/set and action API over one MailMessageBuilder and passes its client
 * callbacks on to an optional IFileSink. Almost every member reads or writes the builder, or a
 * sub-object it returns (GetAttachments, GetInlineImages, hy, GetSourceNpi, GetSystemType, qa,
 * GetDestinationAddress). The *Name members translate int codes to and from fixed upper-case
 * strings. Setters and actions catch CodedException and rethrow it wrapped in AdapterException,
 * while plain getters let every exception pass unchanged. The constructor creates and seeds the
 * builder and Dispose releases it; after Dispose, only SetListener and the On... handlers avoid
 * the now-null builder field.
 */
using System;
using System.IO;
namespace App.Messaging {
	/// <summary>
	/// Passes itself to its own builder and owns that builder through IDisposable. Settings are
	/// plain ints rather than enums. The public const groups below list the codes, but the *Name
	/// members map codes to strings with literal switch cases, so changing a constant alone changes
	/// no mapping.
	/// </summary>
	internal class MailFacade : HtmlParserSink, IClientEvents, IDisposable {

		#region Authentication types
		/// <summary>
		/// Codes used by the authentication members. 3 and 5 have no constant and no case in
		/// GetAuthenticationTypeName or SetAuthenticationTypeName, so if the builder ever reports 3
		/// or 5, the name getter ends in AdapterException.
		/// </summary>
		public const int AuthUserPassword = 0;
		public const int AuthCramMd5 = 1;
		public const int AuthNtlm = 2;
		public const int AuthSaslPlain = 4;
		public const int AuthKerberos = 6;
		public const int AuthXOAuth2 = 7;

		#endregion

		#region Proxy types
		/// <summary>
		/// Same four codes, in the same order, as the literals in GetProxyTypeName and
		/// SetProxyTypeName; they are read and written through the object that GetSourceNpi
		/// returns.
		/// </summary>
		public const int ProxyNone = 0;
		public const int ProxyTunnel = 1;
		public const int ProxySocks4 = 2;
		public const int ProxySocks5 = 3;

		#endregion

		#region Priority values
		/// <summary>
		/// Match the cases of GetPriorityName. The constructor passes 0 (PriorityUnspecified) to
		/// XZ, the same call SetPriority makes.
		/// </summary>
		public const int PriorityUnspecified = 0;
		public const int PriorityHigh = 1;
		public const int PriorityNormal = 2;
		public const int PriorityLow = 3;

		#endregion

		#region TLS modes
		/// <summary>
		/// Match GetEncryptionModeName. SetEncryptionMode hands these codes to SetPort, and the
		/// constructor's SetPort(3) is the code listed here as TlsNone.
		/// </summary>
		public const int TlsAutomatic = 0;
		public const int TlsImplicit = 1;
		public const int TlsExplicit = 2;
		public const int TlsNone = 3;

		#endregion

		#region Importance values
		/// <summary>
		/// Match GetImportanceName. These differ from the priority codes: 1 is Normal here but High
		/// in the priority group, so one group's values can't stand in for the other's.
		/// </summary>
		public const int ImportanceUnspecified = 0;
		public const int ImportanceNormal = 1;
		public const int ImportanceUrgent = 2;
		public const int ImportanceNonUrgent = 3;

		#endregion

		/// <summary>
		/// The one MailMessageBuilder that every property and action forwards to. The constructor
		/// sets it and Dispose sets it to null; after that, any member that dereferences it throws
		/// NullReferenceException.
		/// </summary>
		private MailMessageBuilder builder;
		/// <summary>
		/// Optional event sink. It may be null, which every On... handler checks, and SetListener
		/// may replace it at any time.
		/// </summary>
		private IFileSink listener;

		/// <summary>
		/// Chains to the one-argument constructor with a null sink, so events are dropped until
		/// SetListener supplies one.
		/// </summary>
		public MailFacade() : this((IFileSink)null) {
		}

		/// <summary>
		/// Stores the listener, then creates and seeds the builder. The seed values are empty
		/// strings, zeros, SetParseHtml(true), SetPort(3) and OnLock(60). They go through the same
		/// calls the public setters use, such as Ph for SetHost, SetPort for SetEncryptionMode and
		/// OnLock for SetTimeout.
		/// </summary>
		public MailFacade(IFileSink listener) {
			this.listener = listener;
			// A CodedException from any step is swallowed and the steps after it are skipped, so
			// the builder may be left partly seeded. If the MailMessageBuilder constructor itself
			// throws, builder stays null.
			try {
				// This instance fills both constructor arguments; the class is both an
				// HtmlParserSink and an IClientEvents.
				this.builder = new MailMessageBuilder(this, this);
				// 0 is AuthUserPassword, and SetState is also the call SetAuthenticationType
				// makes.
				this.builder.SetState(0);
				// Ph, Pt and Xu are the calls behind SetHost, SetUserName and SetPassword, and
				// each starts with an empty string.
				this.builder.Ph("");
				this.builder.Pt("");
				this.builder.Xu("");
				// PS backs SetSubject, XZ backs SetPriority (0 is PriorityUnspecified) and Pe
				// backs SetFromDisplayName.
				this.builder.PS("");
				this.builder.XZ(0);
				this.builder.Pe("");
				// SetCharset forwards to SetSourceHtml and SetTitle forwards to SetTextBody; both
				// start empty.
				this.builder.SetSourceHtml("");
				this.builder.SetTextBody("");
				// SetIsDraft forwards to SetParseHtml, so a new instance starts with true passed
				// to it.
				this.builder.SetParseHtml(true);
				// Xt backs SetImportance (0 is ImportanceUnspecified); LP, PK and Pb back
				// SetReadReceiptTo, SetDeliveryReceiptTo and SetInReplyTo.
				this.builder.Xt(0);
				this.builder.LP("");
				this.builder.PK("");
				this.builder.Pb("");
				// Xv backs SetSensitivity; 0 is the UNSPECIFIED case of GetSensitivityName.
				this.builder.Xv(0);
				// SetEncryptionMode forwards to SetPort, and 3 is TlsNone, which
				// GetEncryptionModeName reports as NONE.
				this.builder.SetPort(3);
				// Pv backs SetServerName.
				this.builder.Pv("");
				// OnLock backs SetTimeout, so 60 is the starting value given to it.
				this.builder.OnLock(60);
			} catch (CodedException) {
			}
		}

		/// <summary>
		/// Disposes the builder once and sets the field to null, so a second Dispose does nothing.
		/// </summary>
		public void Dispose() {
			if (this.builder != null) {
				this.builder.Dispose();
				this.builder = null;
			}
		}

		/// <summary>
		/// Replaces the event sink and leaves the builder alone. Passing null silences the On...
		/// handlers from the next event on.
		/// </summary>
		public void SetListener(IFileSink listener) {
			this.listener = listener;
		}

		/// <summary>
		/// Attachment members index into the collection from GetAttachments, fetched anew on each
		/// call. The list operations here are not inside try/catch, so their exceptions reach the
		/// caller unwrapped, and the collection decides which indexes are valid.
		/// </summary>
		public void RemoveAttachment(int index) {
			this.builder.GetAttachments().RemoveAt(index);
		}

		public void ClearAttachments() {
			this.builder.GetAttachments().Clear();
		}

		/// <summary>
		/// Adds an AttachmentPart built with no arguments, to be filled in later through the
		/// index-based setters.
		/// </summary>
		public void AddAttachment() {
			this.builder.GetAttachments().Add(new AttachmentPart());
		}

		/// <summary>
		/// Builds the part from a file name only; AddAttachmentFileWithType also passes a content
		/// type to the part's constructor.
		/// </summary>
		public void AddAttachmentFile(string fileName) {
			this.builder.GetAttachments().Add(new AttachmentPart(fileName));
		}

		public void AddAttachmentFileWithType(string fileName, string contentType) {
			this.builder.GetAttachments().Add(new AttachmentPart(fileName, contentType));
		}

		/// <summary>
		/// The Stream is cast to ByteStream before the part is built, so the caller must pass a
		/// stream that this cast accepts.
		/// </summary>
		public void AddAttachmentStream(string name, Stream stream) {
			this.builder.GetAttachments().Add(new AttachmentPart(name, (ByteStream)stream));
		}

		/// <summary>
		/// Same cast as AddAttachmentStream, plus a content type for the three-argument
		/// AttachmentPart constructor.
		/// </summary>
		public void AddAttachmentStreamWithType(string name, Stream stream, string contentType) {
			this.builder.GetAttachments().Add(new AttachmentPart(name, (ByteStream)stream, contentType));
		}

		/// <summary>
		/// Calls the Count() method of the attachment collection; the header count reads a Count
		/// property instead.
		/// </summary>
		public int GetAttachmentCount() {
			return this.builder.GetAttachments().Count();
		}

		/// <summary>
		/// Returns GetContent of the entry at index. The cast assumes the entry is an
		/// AttachmentPart, which holds for entries added through this class.
		/// </summary>
		public string GetAttachmentName(int index) {
			return ((AttachmentPart)this.builder.GetAttachments()[index]).GetContent();
		}

		/// <summary>
		/// Writes through SetFileName2. Only CodedException is wrapped; anything else from the
		/// indexer or the cast passes through as is.
		/// </summary>
		public void SetAttachmentName(int index, string value) {
			try {
				((AttachmentPart)this.builder.GetAttachments()[index]).SetFileName2(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Casts GetContentTypeValue of the part to Stream; the setter below writes through SetBody
		/// after casting to ByteStream.
		/// </summary>
		public Stream GetAttachmentStream(int index) {
			return (Stream)((AttachmentPart)this.builder.GetAttachments()[index]).GetContentTypeValue();
		}

		public void SetAttachmentStream(int index, Stream value) {
			try {
				((AttachmentPart)this.builder.GetAttachments()[index]).SetBody((ByteStream)value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads SH() of the part; SetAttachmentContentType writes through SetName.
		/// </summary>
		public string GetAttachmentContentType(int index) {
			return ((AttachmentPart)this.builder.GetAttachments()[index]).SH();
		}

		public void SetAttachmentContentType(int index, string value) {
			try {
				((AttachmentPart)this.builder.GetAttachments()[index]).SetName(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// The cast to TransferConnection fixes which GetState is bound, while the setter calls
		/// SetState on the builder directly.
		/// </summary>
		public int GetAuthenticationType() {
			return ((TransferConnection)this.builder).GetState();
		}

		/// <summary>
		/// Maps the code to its upper-case name. An unlisted code, or a CodedException from the
		/// read, is caught inside the same try and rethrown as AdapterException. For example, a
		/// stored 3 gives the message The Enum value '3' is invalid.
		/// </summary>
		public string GetAuthenticationTypeName() {
			try {
				int svalue = GetAuthenticationType();
				switch (svalue) {
					case 0:
						return "USER_PASSWORD";
					case 1:
						return "CRAMMD5";
					case 2:
						return "NTLM";
					case 4:
						return "SASLPLAIN";
					case 6:
						return "KERBEROS";
					case 7:
						return "XOAUTH2";
					default:
						throw new CodedException("The Enum value '" + svalue + "' is invalid.");
				}
			} catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Passes the code on unchecked; any range check belongs to SetState, and its
		/// CodedException is wrapped.
		/// </summary>
		public void SetAuthenticationType(int nValue) {
			try {
				this.builder.SetState(nValue);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Accepts the names that GetAuthenticationTypeName produces, in any letter case, since
		/// ToUpper is applied first: 'ntlm' selects 2. Null and unknown names throw CodedException,
		/// which the outer catch wraps into AdapterException.
		/// </summary>
		public void SetAuthenticationTypeName(string svalue) {
			try {
				if (svalue == null) {
					throw new CodedException("The Enum string value can't be null.");
				}
				// ToUpper without arguments uses the current culture, so lower-case input matches
				// only when that culture upper-cases each letter to the capital in the case label.
				switch (svalue.ToUpper()) {
					case "USER_PASSWORD":
						// Goes through SetAuthenticationType, which wraps its own failures, rather
						// than calling SetState here.
						SetAuthenticationType(0);
						break;
					case "CRAMMD5":
						SetAuthenticationType(1);
						break;
					case "NTLM":
						SetAuthenticationType(2);
						break;
					case "SASLPLAIN":
						SetAuthenticationType(4);
						break;
					case "KERBEROS":
						SetAuthenticationType(6);
						break;
					case "XOAUTH2":
						SetAuthenticationType(7);
						break;
					default:
						throw new CodedException("The Enum string value '" + svalue + "' is invalid.");
				}
			} catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads hf(); SetHost writes through Ph, the call the constructor seeds with an empty
		/// string.
		/// </summary>
		public string GetHost() {
			return this.builder.hf();
		}

		public void SetHost(string value) {
			try {
				this.builder.Ph(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads hL(); SetUserName writes through Pt.
		/// </summary>
		public string GetUserName() {
			return this.builder.hL();
		}

		public void SetUserName(string value) {
			try {
				this.builder.Pt(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Write-only here: the value goes to Xc, which the constructor does not seed.
		/// </summary>
		public void SetClientDomain(string value) {
			try {
				this.builder.Xc(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Returns the bool from the builder's GetSourceAddress; SetUseSsl writes through Ud, and
		/// the constructor seeds neither.
		/// </summary>
		public bool GetUseSsl() {
			return this.builder.GetSourceAddress();
		}

		public void SetUseSsl(bool value) {
			try {
				this.builder.Ud(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads eh(); the setter's Xu is seeded with an empty string at construction.
		/// </summary>
		public string GetPassword() {
			return this.builder.eh();
		}

		public void SetPassword(string value) {
			try {
				this.builder.Xu(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Passes null to Um. Um is called only here and in UseDefaultCertificate, which passes a
		/// new ProxySettings2.
		/// </summary>
		public void ClearCertificate() {
			try {
				this.builder.Um(null);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public void UseDefaultCertificate() {
			try {
				this.builder.Um(new ProxySettings2());
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Each proxy member calls GetSourceNpi anew instead of keeping its result, and reads or
		/// writes one value on the object it returns.
		/// </summary>
		public bool GetProxyEnabled() {
			return this.builder.GetSourceNpi().E();
		}

		public void SetProxyEnabled(bool value) {
			try {
				this.builder.GetSourceNpi().w(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Returns i() of the proxy object; GetProxyTypeName turns this code into a name.
		/// </summary>
		public int GetProxyType() {
			return this.builder.GetSourceNpi().i();
		}

		/// <summary>
		/// 0 to 3 map to NONE, TUNNEL, SOCKS4 and SOCKS5, as the Proxy constants do; any other code
		/// ends as AdapterException.
		/// </summary>
		public string GetProxyTypeName() {
			try {
				int svalue = this.GetProxyType();
				switch (svalue) {
					case 0:
						return "NONE";
					case 1:
						return "TUNNEL";
					case 2:
						return "SOCKS4";
					case 3:
						return "SOCKS5";
					default:
						throw new CodedException("The Enum value '" + svalue + "' is invalid.");
				}
			} catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public void SetProxyType(int nValue) {
			try {
				this.builder.GetSourceNpi().p(nValue);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Inverse of GetProxyTypeName after ToUpper: 'socks5' selects 3, while null or any other
		/// text ends as AdapterException.
		/// </summary>
		public void SetProxyTypeName(string svalue) {
			try {
				if (svalue == null) {
					throw new CodedException("The Enum string value can't be null.");
				}
				switch (svalue.ToUpper()) {
					case "NONE":
						SetProxyType(0);
						break;
					case "TUNNEL":
						SetProxyType(1);
						break;
					case "SOCKS4":
						SetProxyType(2);
						break;
					case "SOCKS5":
						SetProxyType(3);
						break;
					default:
						throw new CodedException("The Enum string value '" + svalue + "' is invalid.");
				}
			} catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads j() of the proxy object; SetProxyHost writes through B.
		/// </summary>
		public string GetProxyHost() {
			return this.builder.GetSourceNpi().j();
		}

		public void SetProxyHost(string value) {
			try {
				this.builder.GetSourceNpi().B(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads Q() of the proxy object; SetProxyUserName writes through F.
		/// </summary>
		public string GetProxyUserName() {
			return this.builder.GetSourceNpi().Q();
		}

		public void SetProxyUserName(string value) {
			try {
				this.builder.GetSourceNpi().F(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Returns O() of the proxy object. The setter passes the int on with no range check here,
		/// so any limits are applied inside that object's c.
		/// </summary>
		public int GetProxyPort() {
			return this.builder.GetSourceNpi().O();
		}

		public void SetProxyPort(int value) {
			try {
				this.builder.GetSourceNpi().c(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads N() of the proxy object; SetProxyPassword writes through its one-argument E, not
		/// the no-argument E that GetProxyEnabled reads.
		/// </summary>
		public string GetProxyPassword() {
			return this.builder.GetSourceNpi().N();
		}

		public void SetProxyPassword(string value) {
			try {
				this.builder.GetSourceNpi().E(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads hV(); SetSubject writes through PS, seeded empty by the constructor.
		/// </summary>
		public string GetSubject() {
			return this.builder.hV();
		}

		public void SetSubject(string value) {
			try {
				this.builder.PS(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// GetBody reads GetSourceFilePath and SetBody writes SetSourceFilePath, so the value
		/// passes through that builder pair unchanged.
		/// </summary>
		public string GetBody() {
			return this.builder.GetSourceFilePath();
		}

		public void SetBody(string value) {
			try {
				this.builder.SetSourceFilePath(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Read-only flag from he(); this class has no setter for it.
		/// </summary>
		public bool GetIsHtml() {
			return this.builder.he();
		}

		/// <summary>
		/// Part members work on the collection from GetInlineImages and cast each entry to
		/// InlineImage. As with attachments, RemoveAt, Clear and Add are not wrapped.
		/// </summary>
		public void RemovePartAt(int index) {
			this.builder.GetInlineImages().RemoveAt(index);
		}

		public void ClearParts() {
			this.builder.GetInlineImages().Clear();
		}

		public void AddPart() {
			this.builder.GetInlineImages().Add(new InlineImage());
		}

		/// <summary>
		/// Builds an InlineImage with its one-string constructor; InlineImage decides how the text
		/// becomes data.
		/// </summary>
		public void AddPartFromText(string text) {
			this.builder.GetInlineImages().Add(new InlineImage(text));
		}

		public int GetPartCount() {
			return this.builder.GetInlineImages().Count();
		}

		/// <summary>
		/// Returns what F() gives for the part, with no copy made here. GetPartText decodes the
		/// same F() result.
		/// </summary>
		public byte[] GetPartData(int index) {
			return ((InlineImage)this.builder.GetInlineImages()[index]).F();
		}

		public string GetPartText(int index) {
			try {
				// Decodes the stored bytes into text using the value from GetCharset on the builder's
				// AuthenticatorSettings view.
				return StringEncoder.B(((InlineImage)this.builder.GetInlineImages()[index]).F(), ((AuthenticatorSettings)this.builder).GetCharset());
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Clones the array, so later changes to the caller's buffer don't reach the part; null
		/// stays null.
		/// </summary>
		public void SetPartData(int index, byte[] value) {
			try {
				((InlineImage)this.builder.GetInlineImages()[index]).j(value != null ? (byte[])value.Clone() : null);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Passes the buffer, offset and count to StringUtil2.CopyRange instead of cloning;
		/// CopyRange handles the bounds.
		/// </summary>
		public void SetPartDataRange(int index, byte[] value, int offset, int count) {
			try {
				((InlineImage)this.builder.GetInlineImages()[index]).j(StringUtil2.CopyRange(value, offset, count));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Converts with StringUtil2.GetLatin1Bytes. GetPartText decodes with the builder's
		/// GetCharset, so writing a string here and reading it back uses two different conversions.
		/// </summary>
		public void SetPartDataFromString(int index, string value) {
			try {
				((InlineImage)this.builder.GetInlineImages()[index]).j(StringUtil2.GetLatin1Bytes(value));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads p() of the part; SetPartContentType writes through B(value).
		/// </summary>
		public string GetPartContentType(int index) {
			return ((InlineImage)this.builder.GetInlineImages()[index]).p();
		}

		public void SetPartContentType(int index, string value) {
			try {
				((InlineImage)this.builder.GetInlineImages()[index]).B(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads the no-argument B() of the part, not the one-argument B that SetPartContentType
		/// calls; SetPartCharset writes through H.
		/// </summary>
		public string GetPartCharset(int index) {
			return ((InlineImage)this.builder.GetInlineImages()[index]).B();
		}

		public void SetPartCharset(int index, string value) {
			try {
				((InlineImage)this.builder.GetInlineImages()[index]).H(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads Q() of the part; SetPartName writes through O.
		/// </summary>
		public string GetPartName(int index) {
			return ((InlineImage)this.builder.GetInlineImages()[index]).Q();
		}

		public void SetPartName(int index, string value) {
			try {
				((InlineImage)this.builder.GetInlineImages()[index]).O(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Returns ee(); SetPriority writes through XZ.
		/// </summary>
		public int GetPriority() {
			return this.builder.ee();
		}

		/// <summary>
		/// 0 to 3 map to UNSPECIFIED, HIGH, NORMAL and LOW, as the Priority constants do; any other
		/// value from ee() ends as AdapterException.
		/// </summary>
		public string GetPriorityName() {
			try {
				int svalue = this.GetPriority();
				switch (svalue) {
					case 0:
						return "UNSPECIFIED";
					case 1:
						return "HIGH";
					case 2:
						return "NORMAL";
					case 3:
						return "LOW";
					default:
						throw new CodedException("The Enum value '" + svalue + "' is invalid.");
				}
			} catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public void SetPriority(int nValue) {
			try {
				this.builder.XZ(nValue);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Inverse of GetPriorityName after ToUpper: 'low' selects 3, and null or unknown text ends
		/// as AdapterException.
		/// </summary>
		public void SetPriorityName(string svalue) {
			try {
				if (svalue == null) {
					throw new CodedException("The Enum string value can't be null.");
				}
				switch (svalue.ToUpper()) {
					case "UNSPECIFIED":
						SetPriority(0);
						break;
					case "HIGH":
						SetPriority(1);
						break;
					case "NORMAL":
						SetPriority(2);
						break;
					case "LOW":
						SetPriority(3);
						break;
					default:
						throw new CodedException("The Enum string value '" + svalue + "' is invalid.");
				}
			} catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Read-only here: GetResponse is the only builder call used for it.
		/// </summary>
		public string GetSender() {
			return this.builder.GetResponse();
		}

		/// <summary>
		/// The ChannelHost cast selects that type's GetLocalHost; SetMessageId calls SetLocalHost
		/// on the builder directly.
		/// </summary>
		public string GetMessageId() {
			return ((ChannelHost)this.builder).GetLocalHost();
		}

		public void SetMessageId(string value) {
			try {
				this.builder.SetLocalHost(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// A bare int with no constant group or name mapping; hb() reads it and Po writes it
		/// unchecked.
		/// </summary>
		public int GetEncoding() {
			return this.builder.hb();
		}

		public void SetEncoding(int value) {
			try {
				this.builder.Po(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads hj(); SetFromDisplayName writes through Pe, seeded empty.
		/// </summary>
		public string GetFromDisplayName() {
			return this.builder.hj();
		}

		public void SetFromDisplayName(string value) {
			try {
				this.builder.Pe(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads hr(); SetReplyTo writes through PY, which the constructor does not seed.
		/// </summary>
		public string GetReplyTo() {
			return this.builder.hr();
		}

		public void SetReplyTo(string value) {
			try {
				this.builder.PY(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads GetHtmlBody, while SetCharset writes SetSourceHtml, seeded empty. This is not the
		/// charset GetPartText decodes with; that one comes through the AuthenticatorSettings cast.
		/// </summary>
		public string GetCharset() {
			return this.builder.GetHtmlBody();
		}

		public void SetCharset(string value) {
			try {
				this.builder.SetSourceHtml(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads et(); SetLanguage writes through LI.
		/// </summary>
		public string GetLanguage() {
			return this.builder.et();
		}

		public void SetLanguage(string value) {
			try {
				this.builder.LI(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Header members use the list from hy(), fetched on each call, whose entries are cast to
		/// ObjectReference. Its count is a property, unlike the attachment and part collections.
		/// </summary>
		public void RemoveHeaderAt(int index) {
			this.builder.hy().RemoveAt(index);
		}

		public void ClearHeaders() {
			this.builder.hy().Clear();
		}

		public void AddHeader() {
			this.builder.hy().Add(new ObjectReference());
		}

		public void AddHeaderName(string name) {
			this.builder.hy().Add(new ObjectReference(name));
		}

		/// <summary>
		/// The int goes unchanged to ObjectReference's two-argument constructor.
		/// </summary>
		public void AddHeaderNameWithValue(string name, int value) {
			this.builder.hy().Add(new ObjectReference(name, value));
		}

		public int GetHeaderCount() {
			return this.builder.hy().Count;
		}

		/// <summary>
		/// The header name is read through GetClassName and written through SetClassName.
		/// </summary>
		public string GetHeaderName(int index) {
			return ((ObjectReference)this.builder.hy()[index]).GetClassName();
		}

		public void SetHeaderName(int index, string value) {
			try {
				((ObjectReference)this.builder.hy()[index]).SetClassName(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// The value goes through GetDisplayName and SetDisplayName, the text through GetLocation
		/// and SetLocation, and the number through GetScope and SetScope.
		/// </summary>
		public string GetHeaderValue(int index) {
			return ((ObjectReference)this.builder.hy()[index]).GetDisplayName();
		}

		public void SetHeaderValue(int index, string value) {
			try {
				((ObjectReference)this.builder.hy()[index]).SetDisplayName(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public string GetHeaderText(int index) {
			return ((ObjectReference)this.builder.hy()[index]).GetLocation();
		}

		public void SetHeaderText(int index, string value) {
			try {
				((ObjectReference)this.builder.hy()[index]).SetLocation(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public int GetHeaderNumber(int index) {
			return ((ObjectReference)this.builder.hy()[index]).GetScope();
		}

		public void SetHeaderNumber(int index, int value) {
			try {
				((ObjectReference)this.builder.hy()[index]).SetScope(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// GetTitle reads GetTextBody and SetTitle writes SetTextBody, seeded empty by the
		/// constructor.
		/// </summary>
		public string GetTitle() {
			return this.builder.GetTextBody();
		}

		public void SetTitle(string value) {
			try {
				this.builder.SetTextBody(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads GetMessageText; SetKeywords writes through PG.
		/// </summary>
		public string GetKeywords() {
			return this.builder.GetMessageText();
		}

		public void SetKeywords(string value) {
			try {
				this.builder.PG(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads GetParseHtml; the setter's SetParseHtml is seeded with true, so that is its
		/// starting input.
		/// </summary>
		public bool GetIsDraft() {
			return this.builder.GetParseHtml();
		}

		public void SetIsDraft(bool value) {
			try {
				this.builder.SetParseHtml(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads hO(); SetComments writes through PF.
		/// </summary>
		public string GetComments() {
			return this.builder.hO();
		}

		public void SetComments(string value) {
			try {
				this.builder.PF(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Returns hZ(); SetImportance writes through Xt, seeded with 0.
		/// </summary>
		public int GetImportance() {
			return this.builder.hZ();
		}

		/// <summary>
		/// 0 to 3 map to UNSPECIFIED, NORMAL, URGENT and NON_URGENT, as the Importance constants
		/// do.
		/// </summary>
		public string GetImportanceName() {
			try {
				int svalue = this.GetImportance();
				switch (svalue) {
					case 0:
						return "UNSPECIFIED";
					case 1:
						return "NORMAL";
					case 2:
						return "URGENT";
					case 3:
						return "NON_URGENT";
					default:
						throw new CodedException("The Enum value '" + svalue + "' is invalid.");
				}
			} catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public void SetImportance(int nValue) {
			try {
				this.builder.Xt(nValue);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// NON_URGENT keeps its underscore, so 'non_urgent' selects 3 but 'non-urgent' or
		/// 'nonurgent' ends as AdapterException.
		/// </summary>
		public void SetImportanceName(string svalue) {
			try {
				if (svalue == null) {
					throw new CodedException("The Enum string value can't be null.");
				}
				switch (svalue.ToUpper()) {
					case "UNSPECIFIED":
						SetImportance(0);
						break;
					case "NORMAL":
						SetImportance(1);
						break;
					case "URGENT":
						SetImportance(2);
						break;
					case "NON_URGENT":
						SetImportance(3);
						break;
					default:
						throw new CodedException("The Enum string value '" + svalue + "' is invalid.");
				}
			} catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads ey(); SetReadReceiptTo writes through LP, seeded empty.
		/// </summary>
		public string GetReadReceiptTo() {
			return this.builder.ey();
		}

		public void SetReadReceiptTo(string value) {
			try {
				this.builder.LP(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads hP(); SetDeliveryReceiptTo writes through PK, seeded empty.
		/// </summary>
		public string GetDeliveryReceiptTo() {
			return this.builder.hP();
		}

		public void SetDeliveryReceiptTo(string value) {
			try {
				this.builder.PK(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads hA(); SetInReplyTo writes through Pb, seeded empty.
		/// </summary>
		public string GetInReplyTo() {
			return this.builder.hA();
		}

		public void SetInReplyTo(string value) {
			try {
				this.builder.Pb(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Sensitivity has no const group; its codes exist only as the literals 0 to 3 in the two
		/// name members.
		/// </summary>
		public int GetSensitivity() {
			return this.builder.ew();
		}

		/// <summary>
		/// 0 to 3 map to UNSPECIFIED, PERSONAL, PRIVATE and COMPANY_CONFIDENTIAL; any other value
		/// from ew() ends as AdapterException.
		/// </summary>
		public string GetSensitivityName() {
			try {
				int svalue = GetSensitivity();
				switch (svalue) {
					case 0:
						return "UNSPECIFIED";
					case 1:
						return "PERSONAL";
					case 2:
						return "PRIVATE";
					case 3:
						return "COMPANY_CONFIDENTIAL";
					default:
						throw new CodedException("The Enum value '" + svalue + "' is invalid.");
				}
			} catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public void SetSensitivity(int nValue) {
			try {
				this.builder.Xv(nValue);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// COMPANY_CONFIDENTIAL must be given with its underscore; 'private' selects 2.
		/// </summary>
		public void SetSensitivityName(string svalue) {
			try {
				if (svalue == null) {
					throw new CodedException("The Enum string value can't be null.");
				}
				switch (svalue.ToUpper()) {
					case "UNSPECIFIED":
						this.SetSensitivity(0);
						break;
					case "PERSONAL":
						this.SetSensitivity(1);
						break;
					case "PRIVATE":
						this.SetSensitivity(2);
						break;
					case "COMPANY_CONFIDENTIAL":
						this.SetSensitivity(3);
						break;
					default:
						throw new CodedException("The Enum string value '" + svalue + "' is invalid.");
				}
			} catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// ms receives a certificate holder: null here, a default CertificateHolder in the next
		/// method, and filled-in holders from the SetSigningCertificate* overloads that follow.
		/// </summary>
		public void ClearSigningCertificate() {
			try {
				this.builder.ms(null);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public void UseDefaultSigningCertificate() {
			try {
				this.builder.ms(new CertificateHolder());
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Builds the holder from a single name string.
		/// </summary>
		public void SetSigningCertificateFile(string name) {
			try {
				this.builder.ms(new CertificateHolder(name));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Clones the blob before CertificateHolder sees it, so the caller may reuse the buffer;
		/// null passes through as null.
		/// </summary>
		public void SetSigningCertificateBytes(byte[] blob) {
			try {
				this.builder.ms(new CertificateHolder(blob != null ? (byte[])blob.Clone() : null));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Store form with store type, store name, password and subject; the WithKey overload adds
		/// a fifth string, key.
		/// </summary>
		public void SetSigningCertificateStore(int storeType, string store, string storePassword, string subject) {
			try {
				this.builder.ms(new CertificateHolder(storeType, store, storePassword, subject));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public void SetSigningCertificateStoreWithKey(int storeType, string store, string storePassword, string subject, string key) {
			try {
				this.builder.ms(new CertificateHolder(storeType, store, storePassword, subject, key));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Like SetSigningCertificateStore, but the last argument is an encoded byte array, cloned
		/// first.
		/// </summary>
		public void SetSigningCertificateStoreBytes(int storeType, string store, string storePassword, byte[] encoded) {
			try {
				this.builder.ms(new CertificateHolder(storeType, store, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// The store is given as bytes, cloned before use; null stays null.
		/// </summary>
		public void SetSigningCertificateBytesStore(int storeType, byte[] store, string storePassword, string subject) {
			try {
				this.builder.ms(new CertificateHolder(storeType, store != null ? (byte[])store.Clone() : null, storePassword, subject));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public void SetSigningCertificateBytesStoreWithKey(int storeType, byte[] store, string storePassword, string subject, string key) {
			try {
				this.builder.ms(new CertificateHolder(storeType, store != null ? (byte[])store.Clone() : null, storePassword, subject, key));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Clones both arrays separately, and each may be null on its own.
		/// </summary>
		public void SetSigningCertificateBytesWithBytes(int storeType, byte[] store, string storePassword, byte[] encoded) {
			try {
				this.builder.ms(new CertificateHolder(storeType, store != null ? (byte[])store.Clone() : null, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// The SetSigningCertificate*Data, Password, FilePath and RawData setters and the
		/// GetSigningCertificate* readers from here on use the object from GetSystemType(), fetched
		/// on each call. The GetEncryptionCertificate* members up to
		/// GetEncryptionCertificateKeyName use it too.
		/// </summary>
		public string GetSigningCertificateSubject() {
			return this.builder.GetSystemType().GetNotBefore();
		}

		/// <summary>
		/// Returns GetEncoded of that object; the matching setters write SetPrivateKey.
		/// </summary>
		public byte[] GetSigningCertificateData() {
			return this.builder.GetSystemType().GetEncoded();
		}

		/// <summary>
		/// Clones before calling SetPrivateKey; the Range and FromString variants below build their
		/// arrays with CopyRange and GetLatin1Bytes instead.
		/// </summary>
		public void SetSigningCertificateData(byte[] value) {
			try {
				this.builder.GetSystemType().SetPrivateKey(value != null ? (byte[])value.Clone() : null);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public void SetSigningCertificateDataRange(byte[] value, int offset, int count) {
			try {
				this.builder.GetSystemType().SetPrivateKey(StringUtil2.CopyRange(value, offset, count));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public void SetSigningCertificateDataFromString(string value) {
			try {
				this.builder.GetSystemType().SetPrivateKey(StringUtil2.GetLatin1Bytes(value));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Returns GetNotAfter; the Serial reader returns GetEnhancedKeyUsage, which
		/// SetSigningCertificatePassword writes.
		/// </summary>
		public string GetSigningCertificateIssuer() {
			return this.builder.GetSystemType().GetNotAfter();
		}

		public string GetSigningCertificateSerial() {
			return this.builder.GetSystemType().GetEnhancedKeyUsage();
		}

		public void SetSigningCertificatePassword(string value) {
			try {
				this.builder.GetSystemType().SetEnhancedKeyUsage(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Returns GetMd5Fingerprint; the Algorithm and FriendlyName readers return GetIssuerName
		/// and GetEncodedPrimary.
		/// </summary>
		public string GetSigningCertificateThumbprint() {
			return this.builder.GetSystemType().GetMd5Fingerprint();
		}

		public string GetSigningCertificateAlgorithm() {
			return this.builder.GetSystemType().GetIssuerName();
		}

		public string GetSigningCertificateFriendlyName() {
			return this.builder.GetSystemType().GetEncodedPrimary();
		}

		/// <summary>
		/// Reports HasPrivateKey of the GetSystemType object.
		/// </summary>
		public bool GetSigningCertificateHasPrivateKey() {
			return this.builder.GetSystemType().HasPrivateKey();
		}

		/// <summary>
		/// Returns GetKeyAlgorithmText; StoreLocation returns GetPemPrimary and FilePath returns
		/// GetKeyAlgorithmName, which SetKeyAlgorithm writes.
		/// </summary>
		public string GetSigningCertificateStoreName() {
			return this.builder.GetSystemType().GetKeyAlgorithmText();
		}

		public string GetSigningCertificateStoreLocation() {
			return this.builder.GetSystemType().GetPemPrimary();
		}

		public string GetSigningCertificateFilePath() {
			return this.builder.GetSystemType().GetKeyAlgorithmName();
		}

		public void SetSigningCertificateFilePath(string value) {
			try {
				this.builder.GetSystemType().SetKeyAlgorithm(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Returns the int from GetKeySize; KeyName and Container return GetKeyParams and
		/// GetSignatureAlgorithm.
		/// </summary>
		public int GetSigningCertificateStoreType() {
			return this.builder.GetSystemType().GetKeySize();
		}

		public string GetSigningCertificateKeyName() {
			return this.builder.GetSystemType().GetKeyParams();
		}

		public string GetSigningCertificateContainer() {
			return this.builder.GetSystemType().GetSignatureAlgorithm();
		}

		/// <summary>
		/// Returns GetStoreBytes, with no copy made here; the setters below write SetStoreBytes,
		/// cloning, copying a range or converting a string.
		/// </summary>
		public byte[] GetSigningCertificateRawData() {
			return this.builder.GetSystemType().GetStoreBytes();
		}

		public void SetSigningCertificateRawData(byte[] value) {
			try {
				this.builder.GetSystemType().SetStoreBytes(value != null ? (byte[])value.Clone() : null);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public void SetSigningCertificateRawDataRange(byte[] value, int offset, int count) {
			try {
				this.builder.GetSystemType().SetStoreBytes(StringUtil2.CopyRange(value, offset, count));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public void SetSigningCertificateRawDataFromString(string value) {
			try {
				this.builder.GetSystemType().SetStoreBytes(StringUtil2.GetLatin1Bytes(value));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads GetPassword from GetSystemType(), the same object the SetSigningCertificate*
		/// setters above use, not from qa().
		/// </summary>
		public string GetEncryptionCertificateSubject() {
			return this.builder.GetSystemType().GetPassword();
		}

		public void SetEncryptionCertificateSubject(string value) {
			try {
				this.builder.GetSystemType().SetPassword(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Returns GetStoreType of the GetSystemType object; the name mapping below covers 0 to 19.
		/// </summary>
		public int GetEncryptionCertificateType() {
			return this.builder.GetSystemType().GetStoreType();
		}

		/// <summary>
		/// Twenty codes, 0 to 19, each with one upper-case name. The same table appears in
		/// GetEncryptionCertificateFormatName and GetSignatureFormatName and in their three
		/// setters, so a new code has to be added to all six switches.
		/// </summary>
		public string GetEncryptionCertificateTypeName() {
			try {
				int svalue = GetEncryptionCertificateType();
				switch (svalue) {
					case 0:
						return "USER";
					case 1:
						return "MACHINE";
					case 2:
						return "PFXFILE";
					case 3:
						return "PFXBLOB";
					case 4:
						return "JKSFILE";
					case 5:
						return "JKSBLOB";
					case 6:
						return "PEMKEY_FILE";
					case 7:
						return "PEMKEY_BLOB";
					case 8:
						return "PUBLIC_KEY_FILE";
					case 9:
						return "PUBLIC_KEY_BLOB";
					case 10:
						return "SSHPUBLIC_KEY_BLOB";
					case 11:
						return "P7BFILE";
					case 12:
						return "P7BBLOB";
					case 13:
						return "SSHPUBLIC_KEY_FILE";
					case 14:
						return "PPKFILE";
					case 15:
						return "PPKBLOB";
					case 16:
						return "XMLFILE";
					case 17:
						return "XMLBLOB";
					case 18:
						return "JWKFILE";
					case 19:
						return "JWKBLOB";
					default:
						throw new CodedException("The Enum value '" + svalue + "' is invalid.");
				}
			} catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public void SetEncryptionCertificateType(int nValue) {
			try {
				this.builder.GetSystemType().SetStoreType(nValue);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Accepts exactly the twenty names of GetEncryptionCertificateTypeName after ToUpper:
		/// 'pfxfile' selects 2, but 'PFX_FILE' ends as AdapterException, because only the PEMKEY,
		/// PUBLIC_KEY and SSHPUBLIC_KEY names carry underscores.
		/// </summary>
		public void SetEncryptionCertificateTypeName(string svalue) {
			try {
				if (svalue == null) {
					throw new CodedException("The Enum string value can't be null.");
				}
				switch (svalue.ToUpper()) {
					case "USER":
						SetEncryptionCertificateType(0);
						break;
					case "MACHINE":
						SetEncryptionCertificateType(1);
						break;
					case "PFXFILE":
						SetEncryptionCertificateType(2);
						break;
					case "PFXBLOB":
						SetEncryptionCertificateType(3);
						break;
					case "JKSFILE":
						SetEncryptionCertificateType(4);
						break;
					case "JKSBLOB":
						SetEncryptionCertificateType(5);
						break;
					case "PEMKEY_FILE":
						SetEncryptionCertificateType(6);
						break;
					case "PEMKEY_BLOB":
						SetEncryptionCertificateType(7);
						break;
					case "PUBLIC_KEY_FILE":
						SetEncryptionCertificateType(8);
						break;
					case "PUBLIC_KEY_BLOB":
						SetEncryptionCertificateType(9);
						break;
					case "SSHPUBLIC_KEY_BLOB":
						SetEncryptionCertificateType(10);
						break;
					case "P7BFILE":
						SetEncryptionCertificateType(11);
						break;
					case "P7BBLOB":
						SetEncryptionCertificateType(12);
						break;
					case "SSHPUBLIC_KEY_FILE":
						SetEncryptionCertificateType(13);
						break;
					case "PPKFILE":
						SetEncryptionCertificateType(14);
						break;
					case "PPKBLOB":
						SetEncryptionCertificateType(15);
						break;
					case "XMLFILE":
						SetEncryptionCertificateType(16);
						break;
					case "XMLBLOB":
						SetEncryptionCertificateType(17);
						break;
					case "JWKFILE":
						SetEncryptionCertificateType(18);
						break;
					case "JWKBLOB":
						SetEncryptionCertificateType(19);
						break;
					default:
						throw new CodedException("The Enum string value '" + svalue + "' is invalid.");
				}
			} catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads GetSubjectName, while the setter writes SetAlias on the same object.
		/// </summary>
		public string GetEncryptionCertificateFile() {
			return this.builder.GetSystemType().GetSubjectName();
		}

		public void SetEncryptionCertificateFile(string value) {
			try {
				this.builder.GetSystemType().SetAlias(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Issuer, Serial, Password and Thumbprint return GetDnsNames, GetSerialNumber,
		/// GetPublicKeyText and GetSignatureHashText.
		/// </summary>
		public string GetEncryptionCertificateIssuer() {
			return this.builder.GetSystemType().GetDnsNames();
		}

		public string GetEncryptionCertificateSerial() {
			return this.builder.GetSystemType().GetSerialNumber();
		}

		public string GetEncryptionCertificatePassword() {
			return this.builder.GetSystemType().GetPublicKeyText();
		}

		public string GetEncryptionCertificateThumbprint() {
			return this.builder.GetSystemType().GetSignatureHashText();
		}

		/// <summary>
		/// Reads GetKeyUsageText, while the int StoreLocation pair below uses GetKeyUsageBits and
		/// SetKeyUsageBits.
		/// </summary>
		public string GetEncryptionCertificateStoreName() {
			return this.builder.GetSystemType().GetKeyUsageText();
		}

		public void SetEncryptionCertificateStoreName(string value) {
			try {
				this.builder.GetSystemType().SetKeyUsageText(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public int GetEncryptionCertificateStoreLocation() {
			return this.builder.GetSystemType().GetKeyUsageBits();
		}

		public void SetEncryptionCertificateStoreLocation(int value) {
			try {
				this.builder.GetSystemType().SetKeyUsageBits(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public string GetEncryptionCertificateKeyName() {
			return this.builder.GetSystemType().GetThumbprintHex();
		}

		/// <summary>
		/// XJ receives a holder the way ms does: null here, a default holder next, then the
		/// filled-in overloads, with every byte array cloned.
		/// </summary>
		public void ClearEncryptionCertificate() {
			try {
				this.builder.XJ(null);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public void UseDefaultEncryptionCertificate() {
			try {
				this.builder.XJ(new CertificateHolder());
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Builds the holder from a single name string, as SetSigningCertificateFile does for ms.
		/// </summary>
		public void SetEncryptionCertificateFromFile(string name) {
			try {
				this.builder.XJ(new CertificateHolder(name));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Clones the blob first; null stays null.
		/// </summary>
		public void SetEncryptionCertificateFromBytes(byte[] blob) {
			try {
				this.builder.XJ(new CertificateHolder(blob != null ? (byte[])blob.Clone() : null));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Store form with store type, store name, password and subject; the WithKey overload adds
		/// a key string.
		/// </summary>
		public void SetEncryptionCertificateStore(int storeType, string store, string storePassword, string subject) {
			try {
				this.builder.XJ(new CertificateHolder(storeType, store, storePassword, subject));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public void SetEncryptionCertificateStoreWithKey(int storeType, string store, string storePassword, string subject, string key) {
			try {
				this.builder.XJ(new CertificateHolder(storeType, store, storePassword, subject, key));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// The encoded array is cloned before the holder is built.
		/// </summary>
		public void SetEncryptionCertificateStoreBytes(int storeType, string store, string storePassword, byte[] encoded) {
			try {
				this.builder.XJ(new CertificateHolder(storeType, store, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// The store bytes are cloned before the holder is built; the WithKey and WithBytes
		/// overloads below do the same with every array they take.
		/// </summary>
		public void SetEncryptionCertificateBytesStore(int storeType, byte[] store, string storePassword, string subject) {
			try {
				this.builder.XJ(new CertificateHolder(storeType, store != null ? (byte[])store.Clone() : null, storePassword, subject));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public void SetEncryptionCertificateBytesStoreWithKey(int storeType, byte[] store, string storePassword, string subject, string key) {
			try {
				this.builder.XJ(new CertificateHolder(storeType, store != null ? (byte[])store.Clone() : null, storePassword, subject, key));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public void SetEncryptionCertificateBytesWithBytes(int storeType, byte[] store, string storePassword, byte[] encoded) {
			try {
				this.builder.XJ(new CertificateHolder(storeType, store != null ? (byte[])store.Clone() : null, storePassword, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// From here the encryption readers and writers cast the builder to ChannelHost and call
		/// qa() again on each access, using the same holder methods as the GetSystemType group.
		/// </summary>
		public string GetEncryptionCertificateData() {
			return ((ChannelHost)this.builder).qa().GetNotBefore();
		}

		public byte[] GetEncryptionCertificateRawData() {
			return ((ChannelHost)this.builder).qa().GetEncoded();
		}

		/// <summary>
		/// Clones before SetPrivateKey; the Range and FromString variants use CopyRange and
		/// GetLatin1Bytes instead.
		/// </summary>
		public void SetEncryptionCertificateData(byte[] value) {
			try {
				((ChannelHost)this.builder).qa().SetPrivateKey(value != null ? (byte[])value.Clone() : null);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public void SetEncryptionCertificateDataRange(byte[] value, int offset, int count) {
			try {
				((ChannelHost)this.builder).qa().SetPrivateKey(StringUtil2.CopyRange(value, offset, count));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public void SetEncryptionCertificateDataFromString(string value) {
			try {
				((ChannelHost)this.builder).qa().SetPrivateKey(StringUtil2.GetLatin1Bytes(value));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public string GetEncryptionCertificateFriendlyName() {
			return ((ChannelHost)this.builder).qa().GetNotAfter();
		}

		public string GetEncryptionCertificateAlgorithm() {
			return ((ChannelHost)this.builder).qa().GetEnhancedKeyUsage();
		}

		/// <summary>
		/// Writes SetEnhancedKeyUsage, the value that GetEncryptionCertificateAlgorithm reads.
		/// </summary>
		public void SetEncryptionCertificatePasswordValue(string value) {
			try {
				((ChannelHost)this.builder).qa().SetEnhancedKeyUsage(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Returns the string from GetMd5Fingerprint; the holder's HasPrivateKey bool is read by
		/// GetEncryptionCertificateIsValid.
		/// </summary>
		public string GetEncryptionCertificateHasPrivateKey() {
			return ((ChannelHost)this.builder).qa().GetMd5Fingerprint();
		}

		public string GetEncryptionCertificateStorePath() {
			return ((ChannelHost)this.builder).qa().GetIssuerName();
		}

		public string GetEncryptionCertificateContainer() {
			return ((ChannelHost)this.builder).qa().GetEncodedPrimary();
		}

		public bool GetEncryptionCertificateIsValid() {
			return ((ChannelHost)this.builder).qa().HasPrivateKey();
		}

		/// <summary>
		/// Returns GetKeyAlgorithmText; StoreProvider and StoreAlias return GetPemPrimary and
		/// GetKeyAlgorithmName, and SetEncryptionCertificateAlias writes SetKeyAlgorithm.
		/// </summary>
		public string GetEncryptionCertificateStoreKey() {
			return ((ChannelHost)this.builder).qa().GetKeyAlgorithmText();
		}

		public string GetEncryptionCertificateStoreProvider() {
			return ((ChannelHost)this.builder).qa().GetPemPrimary();
		}

		public string GetEncryptionCertificateStoreAlias() {
			return ((ChannelHost)this.builder).qa().GetKeyAlgorithmName();
		}

		public void SetEncryptionCertificateAlias(string value) {
			try {
				((ChannelHost)this.builder).qa().SetKeyAlgorithm(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Returns the int from GetKeySize of the qa() object.
		/// </summary>
		public int GetEncryptionCertificateKeyLength() {
			return ((ChannelHost)this.builder).qa().GetKeySize();
		}

		public string GetEncryptionCertificateKeyUsage() {
			return ((ChannelHost)this.builder).qa().GetKeyParams();
		}

		public string GetEncryptionCertificateExtensions() {
			return ((ChannelHost)this.builder).qa().GetSignatureAlgorithm();
		}

		/// <summary>
		/// Returns GetStoreBytes, with no copy made here; the three setters that follow clone, copy
		/// a range or convert a string.
		/// </summary>
		public byte[] GetEncryptionCertificateBlob() {
			return ((ChannelHost)this.builder).qa().GetStoreBytes();
		}

		public void SetEncryptionCertificateBlob(byte[] value) {
			try {
				((ChannelHost)this.builder).qa().SetStoreBytes(value != null ? (byte[])value.Clone() : null);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public void SetEncryptionCertificateBlobRange(byte[] value, int offset, int count) {
			try {
				((ChannelHost)this.builder).qa().SetStoreBytes(StringUtil2.CopyRange(value, offset, count));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public void SetEncryptionCertificateBlobFromString(string value) {
			try {
				((ChannelHost)this.builder).qa().SetStoreBytes(StringUtil2.GetLatin1Bytes(value));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads GetPassword on qa(); the setter writes SetPassword.
		/// </summary>
		public string GetEncryptionCertificateInfo() {
			return ((ChannelHost)this.builder).qa().GetPassword();
		}

		public void SetEncryptionCertificateInfo(string value) {
			try {
				((ChannelHost)this.builder).qa().SetPassword(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Returns GetStoreType on qa(); the same 0 to 19 table as GetEncryptionCertificateTypeName
		/// maps it to a name.
		/// </summary>
		public int GetEncryptionCertificateFormat() {
			return ((ChannelHost)this.builder).qa().GetStoreType();
		}

		public string GetEncryptionCertificateFormatName() {
			try {
				int svalue = GetEncryptionCertificateFormat();
				switch (svalue) {
					case 0:
						return "USER";
					case 1:
						return "MACHINE";
					case 2:
						return "PFXFILE";
					case 3:
						return "PFXBLOB";
					case 4:
						return "JKSFILE";
					case 5:
						return "JKSBLOB";
					case 6:
						return "PEMKEY_FILE";
					case 7:
						return "PEMKEY_BLOB";
					case 8:
						return "PUBLIC_KEY_FILE";
					case 9:
						return "PUBLIC_KEY_BLOB";
					case 10:
						return "SSHPUBLIC_KEY_BLOB";
					case 11:
						return "P7BFILE";
					case 12:
						return "P7BBLOB";
					case 13:
						return "SSHPUBLIC_KEY_FILE";
					case 14:
						return "PPKFILE";
					case 15:
						return "PPKBLOB";
					case 16:
						return "XMLFILE";
					case 17:
						return "XMLBLOB";
					case 18:
						return "JWKFILE";
					case 19:
						return "JWKBLOB";
					default:
						throw new CodedException("The Enum value '" + svalue + "' is invalid.");
				}
			} catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public void SetEncryptionCertificateFormat(int nValue) {
			try {
				((ChannelHost)this.builder).qa().SetStoreType(nValue);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Same twenty names as SetEncryptionCertificateTypeName, but applied to qa() through
		/// SetEncryptionCertificateFormat.
		/// </summary>
		public void SetEncryptionCertificateFormatName(string svalue) {
			try {
				if (svalue == null) {
					throw new CodedException("The Enum string value can't be null.");
				}
				switch (svalue.ToUpper()) {
					case "USER":
						this.SetEncryptionCertificateFormat(0);
						break;
					case "MACHINE":
						this.SetEncryptionCertificateFormat(1);
						break;
					case "PFXFILE":
						this.SetEncryptionCertificateFormat(2);
						break;
					case "PFXBLOB":
						this.SetEncryptionCertificateFormat(3);
						break;
					case "JKSFILE":
						this.SetEncryptionCertificateFormat(4);
						break;
					case "JKSBLOB":
						this.SetEncryptionCertificateFormat(5);
						break;
					case "PEMKEY_FILE":
						this.SetEncryptionCertificateFormat(6);
						break;
					case "PEMKEY_BLOB":
						this.SetEncryptionCertificateFormat(7);
						break;
					case "PUBLIC_KEY_FILE":
						this.SetEncryptionCertificateFormat(8);
						break;
					case "PUBLIC_KEY_BLOB":
						this.SetEncryptionCertificateFormat(9);
						break;
					case "SSHPUBLIC_KEY_BLOB":
						this.SetEncryptionCertificateFormat(10);
						break;
					case "P7BFILE":
						this.SetEncryptionCertificateFormat(11);
						break;
					case "P7BBLOB":
						this.SetEncryptionCertificateFormat(12);
						break;
					case "SSHPUBLIC_KEY_FILE":
						this.SetEncryptionCertificateFormat(13);
						break;
					case "PPKFILE":
						this.SetEncryptionCertificateFormat(14);
						break;
					case "PPKBLOB":
						this.SetEncryptionCertificateFormat(15);
						break;
					case "XMLFILE":
						this.SetEncryptionCertificateFormat(16);
						break;
					case "XMLBLOB":
						this.SetEncryptionCertificateFormat(17);
						break;
					case "JWKFILE":
						this.SetEncryptionCertificateFormat(18);
						break;
					case "JWKBLOB":
						this.SetEncryptionCertificateFormat(19);
						break;
					default:
						throw new CodedException("The Enum string value '" + svalue + "' is invalid.");
				}
			} catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads GetSubjectName, while the setter writes SetAlias on qa().
		/// </summary>
		public string GetEncryptionCertificateSource() {
			return ((ChannelHost)this.builder).qa().GetSubjectName();
		}

		public void SetEncryptionCertificateSource(string value) {
			try {
				((ChannelHost)this.builder).qa().SetAlias(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Version, Usage, SubjectAlt and Notes return GetDnsNames, GetSerialNumber,
		/// GetPublicKeyText and GetSignatureHashText of qa().
		/// </summary>
		public string GetEncryptionCertificateVersion() {
			return ((ChannelHost)this.builder).qa().GetDnsNames();
		}

		public string GetEncryptionCertificateUsage() {
			return ((ChannelHost)this.builder).qa().GetSerialNumber();
		}

		public string GetEncryptionCertificateSubjectAlt() {
			return ((ChannelHost)this.builder).qa().GetPublicKeyText();
		}

		public string GetEncryptionCertificateNotes() {
			return ((ChannelHost)this.builder).qa().GetSignatureHashText();
		}

		/// <summary>
		/// Key usage as text through GetKeyUsageText and SetKeyUsageText, while the Count pair
		/// below uses the int GetKeyUsageBits and SetKeyUsageBits.
		/// </summary>
		public string GetEncryptionCertificateLabel() {
			return ((ChannelHost)this.builder).qa().GetKeyUsageText();
		}

		public void SetEncryptionCertificateLabel(string value) {
			try {
				((ChannelHost)this.builder).qa().SetKeyUsageText(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public int GetEncryptionCertificateCount() {
			return ((ChannelHost)this.builder).qa().GetKeyUsageBits();
		}

		public void SetEncryptionCertificateCount(int value) {
			try {
				((ChannelHost)this.builder).qa().SetKeyUsageBits(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Returns GetThumbprintHex of qa().
		/// </summary>
		public string GetEncryptionCertificateOwner() {
			return ((ChannelHost)this.builder).qa().GetThumbprintHex();
		}

		/// <summary>
		/// Reads Ob(); SetIsSigned writes through mg. Neither is seeded by the constructor.
		/// </summary>
		public bool GetIsSigned() {
			return this.builder.Ob();
		}

		public void SetIsSigned(bool value) {
			try {
				this.builder.mg(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Signature members go through GetDestinationAddress, called on each access, and use the
		/// same holder methods in the same pattern as the two groups above.
		/// </summary>
		public string GetSignatureNotBefore() {
			return this.builder.GetDestinationAddress().GetNotBefore();
		}

		public byte[] GetSignatureData() {
			return this.builder.GetDestinationAddress().GetEncoded();
		}

		/// <summary>
		/// Clones before SetPrivateKey; null stays null.
		/// </summary>
		public void SetSignatureData(byte[] value) {
			try {
				this.builder.GetDestinationAddress().SetPrivateKey(value != null ? (byte[])value.Clone() : null);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Passes offset and count to CopyRange, which handles the bounds.
		/// </summary>
		public void SetSignatureDataRange(byte[] value, int offset, int count) {
			try {
				this.builder.GetDestinationAddress().SetPrivateKey(StringUtil2.CopyRange(value, offset, count));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public void SetSignatureDataFromString(string value) {
			try {
				this.builder.GetDestinationAddress().SetPrivateKey(StringUtil2.GetLatin1Bytes(value));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public string GetSignatureNotAfter() {
			return this.builder.GetDestinationAddress().GetNotAfter();
		}

		/// <summary>
		/// Reads GetEnhancedKeyUsage, the value SetSignatureEnhancedKeyUsage writes.
		/// </summary>
		public string GetSignatureEnhancedKeyUsage() {
			return this.builder.GetDestinationAddress().GetEnhancedKeyUsage();
		}

		public void SetSignatureEnhancedKeyUsage(string value) {
			try {
				this.builder.GetDestinationAddress().SetEnhancedKeyUsage(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public string GetSignatureMd5Fingerprint() {
			return this.builder.GetDestinationAddress().GetMd5Fingerprint();
		}

		public string GetSignatureIssuerName() {
			return this.builder.GetDestinationAddress().GetIssuerName();
		}

		public string GetSignatureFriendlyName() {
			return this.builder.GetDestinationAddress().GetEncodedPrimary();
		}

		/// <summary>
		/// Reports HasPrivateKey of the GetDestinationAddress object.
		/// </summary>
		public bool HasSignaturePrivateKey() {
			return this.builder.GetDestinationAddress().HasPrivateKey();
		}

		public string GetSignatureStoreName() {
			return this.builder.GetDestinationAddress().GetKeyAlgorithmText();
		}

		public string GetSignatureStoreLocation() {
			return this.builder.GetDestinationAddress().GetPemPrimary();
		}

		/// <summary>
		/// Reads GetKeyAlgorithmName, the value SetSignatureKeyAlgorithm writes through
		/// SetKeyAlgorithm.
		/// </summary>
		public string GetSignatureKeyAlgorithm() {
			return this.builder.GetDestinationAddress().GetKeyAlgorithmName();
		}

		public void SetSignatureKeyAlgorithm(string value) {
			try {
				this.builder.GetDestinationAddress().SetKeyAlgorithm(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Returns the int from GetKeySize; SerialNumber and SignatureAlgorithm read GetKeyParams
		/// and GetSignatureAlgorithm.
		/// </summary>
		public int GetSignatureStoreType() {
			return this.builder.GetDestinationAddress().GetKeySize();
		}

		public string GetSignatureSerialNumber() {
			return this.builder.GetDestinationAddress().GetKeyParams();
		}

		public string GetSignatureSignatureAlgorithm() {
			return this.builder.GetDestinationAddress().GetSignatureAlgorithm();
		}

		/// <summary>
		/// Returns GetStoreBytes, with no copy made here; the setters clone, copy a range or
		/// convert a string.
		/// </summary>
		public byte[] GetSignatureRawData() {
			return this.builder.GetDestinationAddress().GetStoreBytes();
		}

		public void SetSignatureRawData(byte[] value) {
			try {
				this.builder.GetDestinationAddress().SetStoreBytes(value != null ? (byte[])value.Clone() : null);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public void SetSignatureRawDataRange(byte[] value, int offset, int count) {
			try {
				this.builder.GetDestinationAddress().SetStoreBytes(StringUtil2.CopyRange(value, offset, count));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public void SetSignatureRawDataFromString(string value) {
			try {
				this.builder.GetDestinationAddress().SetStoreBytes(StringUtil2.GetLatin1Bytes(value));
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads GetPassword; the setter writes SetPassword on the same object.
		/// </summary>
		public string GetSignatureInfo() {
			return this.builder.GetDestinationAddress().GetPassword();
		}

		public void SetSignatureInfo(string value) {
			try {
				this.builder.GetDestinationAddress().SetPassword(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Returns GetStoreType; GetSignatureFormatName maps it with the shared 0 to 19 table.
		/// </summary>
		public int GetSignatureFormat() {
			return this.builder.GetDestinationAddress().GetStoreType();
		}

		public string GetSignatureFormatName() {
			try {
				int svalue = GetSignatureFormat();
				switch (svalue) {
					case 0:
						return "USER";
					case 1:
						return "MACHINE";
					case 2:
						return "PFXFILE";
					case 3:
						return "PFXBLOB";
					case 4:
						return "JKSFILE";
					case 5:
						return "JKSBLOB";
					case 6:
						return "PEMKEY_FILE";
					case 7:
						return "PEMKEY_BLOB";
					case 8:
						return "PUBLIC_KEY_FILE";
					case 9:
						return "PUBLIC_KEY_BLOB";
					case 10:
						return "SSHPUBLIC_KEY_BLOB";
					case 11:
						return "P7BFILE";
					case 12:
						return "P7BBLOB";
					case 13:
						return "SSHPUBLIC_KEY_FILE";
					case 14:
						return "PPKFILE";
					case 15:
						return "PPKBLOB";
					case 16:
						return "XMLFILE";
					case 17:
						return "XMLBLOB";
					case 18:
						return "JWKFILE";
					case 19:
						return "JWKBLOB";
					default:
						throw new CodedException("The Enum value '" + svalue + "' is invalid.");
				}
			} catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public void SetSignatureFormat(int nValue) {
			try {
				this.builder.GetDestinationAddress().SetStoreType(nValue);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Same twenty names as the other two store-type setters, applied through
		/// SetSignatureFormat; 'jwkblob' selects 19.
		/// </summary>
		public void SetSignatureFormatName(string svalue) {
			try {
				if (svalue == null) {
					throw new CodedException("The Enum string value can't be null.");
				}
				switch (svalue.ToUpper()) {
					case "USER":
						SetSignatureFormat(0);
						break;
					case "MACHINE":
						SetSignatureFormat(1);
						break;
					case "PFXFILE":
						SetSignatureFormat(2);
						break;
					case "PFXBLOB":
						SetSignatureFormat(3);
						break;
					case "JKSFILE":
						SetSignatureFormat(4);
						break;
					case "JKSBLOB":
						SetSignatureFormat(5);
						break;
					case "PEMKEY_FILE":
						SetSignatureFormat(6);
						break;
					case "PEMKEY_BLOB":
						SetSignatureFormat(7);
						break;
					case "PUBLIC_KEY_FILE":
						SetSignatureFormat(8);
						break;
					case "PUBLIC_KEY_BLOB":
						SetSignatureFormat(9);
						break;
					case "SSHPUBLIC_KEY_BLOB":
						SetSignatureFormat(10);
						break;
					case "P7BFILE":
						SetSignatureFormat(11);
						break;
					case "P7BBLOB":
						SetSignatureFormat(12);
						break;
					case "SSHPUBLIC_KEY_FILE":
						SetSignatureFormat(13);
						break;
					case "PPKFILE":
						SetSignatureFormat(14);
						break;
					case "PPKBLOB":
						SetSignatureFormat(15);
						break;
					case "XMLFILE":
						SetSignatureFormat(16);
						break;
					case "XMLBLOB":
						SetSignatureFormat(17);
						break;
					case "JWKFILE":
						SetSignatureFormat(18);
						break;
					case "JWKBLOB":
						SetSignatureFormat(19);
						break;
					default:
						throw new CodedException("The Enum string value '" + svalue + "' is invalid.");
				}
			} catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads GetSubjectName, while the setter writes SetAlias.
		/// </summary>
		public string GetSignatureSource() {
			return this.builder.GetDestinationAddress().GetSubjectName();
		}

		public void SetSignatureSource(string value) {
			try {
				this.builder.GetDestinationAddress().SetAlias(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public string GetSignatureDnsNames() {
			return this.builder.GetDestinationAddress().GetDnsNames();
		}

		/// <summary>
		/// The three Thumbprint readers return GetSerialNumber, GetPublicKeyText and
		/// GetSignatureHashText, in that order.
		/// </summary>
		public string GetSignatureThumbprintMD5() {
			return this.builder.GetDestinationAddress().GetSerialNumber();
		}

		public string GetSignatureThumbprintSHA1() {
			return this.builder.GetDestinationAddress().GetPublicKeyText();
		}

		public string GetSignatureThumbprintSHA256() {
			return this.builder.GetDestinationAddress().GetSignatureHashText();
		}

		/// <summary>
		/// Text form through GetKeyUsageText and SetKeyUsageText; the Flags pair uses the int
		/// GetKeyUsageBits and SetKeyUsageBits.
		/// </summary>
		public string GetSignatureKeyUsage() {
			return this.builder.GetDestinationAddress().GetKeyUsageText();
		}

		public void SetSignatureKeyUsage(string value) {
			try {
				this.builder.GetDestinationAddress().SetKeyUsageText(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public int GetSignatureKeyUsageFlags() {
			return this.builder.GetDestinationAddress().GetKeyUsageBits();
		}

		public void SetSignatureKeyUsageFlags(int value) {
			try {
				this.builder.GetDestinationAddress().SetKeyUsageBits(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Returns GetThumbprintHex of the GetDestinationAddress object.
		/// </summary>
		public string GetSignatureCertificateVersion() {
			return this.builder.GetDestinationAddress().GetThumbprintHex();
		}

		/// <summary>
		/// Returns OQ(), while SetEncryptionMode writes through SetPort.
		/// </summary>
		public int GetEncryptionMode() {
			return this.builder.OQ();
		}

		/// <summary>
		/// 0 to 3 map to AUTOMATIC, IMPLICIT, EXPLICIT and NONE, as the Tls constants do.
		/// </summary>
		public string GetEncryptionModeName() {
			try {
				int svalue = GetEncryptionMode();
				switch (svalue) {
					case 0:
						return "AUTOMATIC";
					case 1:
						return "IMPLICIT";
					case 2:
						return "EXPLICIT";
					case 3:
						return "NONE";
					default:
						throw new CodedException("The Enum value '" + svalue + "' is invalid.");
				}
			} catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		public void SetEncryptionMode(int nValue) {
			try {
				this.builder.SetPort(nValue);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// 'none' selects 3, the value the constructor already passes to SetPort.
		/// </summary>
		public void SetEncryptionModeName(string svalue) {
			try {
				if (svalue == null) {
					throw new CodedException("The Enum string value can't be null.");
				}
				switch (svalue.ToUpper()) {
					case "AUTOMATIC":
						SetEncryptionMode(0);
						break;
					case "IMPLICIT":
						SetEncryptionMode(1);
						break;
					case "EXPLICIT":
						SetEncryptionMode(2);
						break;
					case "NONE":
						SetEncryptionMode(3);
						break;
					default:
						throw new CodedException("The Enum string value '" + svalue + "' is invalid.");
				}
			} catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads hS(); SetServerName writes through Pv, seeded empty.
		/// </summary>
		public string GetServerName() {
			return this.builder.hS();
		}

		public void SetServerName(string value) {
			try {
				this.builder.Pv(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// The cast to BaseCodec selects its IsFinished, and that int is returned; SetTimeout
		/// writes through OnLock, which the constructor seeds with 60.
		/// </summary>
		public int GetTimeout() {
			return ((BaseCodec)this.builder).IsFinished();
		}

		public void SetTimeout(int value) {
			try {
				this.builder.OnLock(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Reads hg(); SetContentId writes through PJ.
		/// </summary>
		public string GetContentId() {
			return this.builder.hg();
		}

		public void SetContentId(string value) {
			try {
				this.builder.PJ(value);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Hands the file name to the builder's AddAttachment. This is a different route from
		/// AddAttachmentFile, which builds an AttachmentPart itself.
		/// </summary>
		public void SendPrivateFile(string fileName) {
			try {
				this.builder.AddAttachment(fileName);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Returns the string from L on the AuthenticatorSettings view of the builder for the given
		/// file name.
		/// </summary>
		public string GetFileText(string fileName) {
			try {
				return ((AuthenticatorSettings)this.builder).L(fileName);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Each action member makes a single builder call inside the same CodedException to
		/// AdapterException wrapper; for ConnectServer that call is t().
		/// </summary>
		public void ConnectServer() {
			try {
				this.builder.t();
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// The value GetLevel returns is discarded; only its effects and exceptions reach the
		/// caller.
		/// </summary>
		public void DisconnectServer() {
			try {
				this.builder.GetLevel();
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Calls TJ(); only a CodedException from it is wrapped.
		/// </summary>
		public void ReceiveMessages() {
			try {
				this.builder.TJ();
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Forwards to Cancel on the builder.
		/// </summary>
		public void SendMessages() {
			try {
				this.builder.Cancel();
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// The id goes to ReadText, and nothing is returned.
		/// </summary>
		public void DeleteMessage(string messageId) {
			try {
				this.builder.ReadText(messageId);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Returns the string from ExtractHeader for the given id unchanged.
		/// </summary>
		public string RenameMessage(string messageId) {
			try {
				return this.builder.ExtractHeader(messageId);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Forwards to Reset on the builder.
		/// </summary>
		public void OpenMailbox() {
			try {
				this.builder.Reset();
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// The result of GetDecryptedKeyName is discarded.
		/// </summary>
		public void CloseMailbox() {
			try {
				this.builder.GetDecryptedKeyName();
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Forwards to Send on the builder.
		/// </summary>
		public void ValidateMailbox() {
			try {
				this.builder.Send();
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Casts the Stream to ByteStream, as AddAttachmentStream does, before SetInputStream.
		/// </summary>
		public void SetMessageStream(Stream stream) {
			try {
				this.builder.SetInputStream((ByteStream)stream);
			}
			catch (CodedException e) {
				throw new AdapterException(e);
			}
		}

		/// <summary>
		/// Each handler calls one IFileSink method when a listener is set and otherwise drops the
		/// event. The handlers are virtual, so a subclass can reroute them, and they never touch
		/// builder, so they still run after Dispose. Log messages go to WriteHeader.
		/// </summary>
		public virtual void OnLogMessage(string message, int level, string source) {
			if (this.listener != null) {
				this.listener.WriteHeader(message, level, source);
			}
		}

		/// <summary>
		/// Progress percent goes to SetStatus.
		/// </summary>
		public virtual void OnProgress(int percent) {
			if (this.listener != null) {
				this.listener.SetStatus(percent);
			}
		}

		/// <summary>
		/// Warnings go to SetMessage with their code and text.
		/// </summary>
		public virtual void OnWarning(int code, string description) {
			if (this.listener != null) {
				this.listener.SetMessage(code, description);
			}
		}

		/// <summary>
		/// Errors go to SetDetail with their code and text.
		/// </summary>
		public virtual void OnError(int code, string description) {
			if (this.listener != null) {
				this.listener.SetDetail(code, description);
			}
		}

		/// <summary>
		/// The handled array is passed as the same reference, so a flag the listener writes into it
		/// is seen by whoever raised the event. With no listener, the array is left as it came.
		/// </summary>
		public virtual void OnCertificateReceived(byte[] data, string name, string contentType, string status, bool[] handled) {
			if (this.listener != null) {
				this.listener.WriteBlock(data, name, contentType, status, handled);
			}
		}

		/// <summary>
		/// Forwards the string to Flush.
		/// </summary>
		public virtual void OnDebugMessage(string status) {
			if (this.listener != null) {
				this.listener.Flush(status);
			}
		}

		/// <summary>
		/// The new state code goes to SetCode.
		/// </summary>
		public virtual void OnStateChanged(int state) {
			if (this.listener != null) {
				this.listener.SetCode(state);
			}
		}

		/// <summary>
		/// The byte count stays a long on its way to WriteRange, together with the direction and
		/// percent.
		/// </summary>
		public virtual void OnTransferProgress(int direction, long bytesTransferred, int percent) {
			if (this.listener != null) {
				this.listener.WriteRange(direction, bytesTransferred, percent);
			}
		}

	}
}
