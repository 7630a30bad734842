/*
 * Runs a message-submission session over one of two wire formats, chosen by protocolMode. Mode 0
 * frames binary PDUs behind a 16-byte big-endian header. Mode 1 exchanges CimdMessage frames
 * bounded by bytes 2 and 3. Settings live in fields, reached through setters or the named-request
 * dispatcher GetContentText. Bind and Unbind open and close the session, and the submit, query,
 * cancel and replace methods each build a request, send it and usually wait for the matching
 * reply. ProcessBytes reassembles incoming frames, answers deliveries and keep-alives itself, and
 * passes replies to the waiting sender through shared fields guarded by the object a. Deliveries
 * and status events go to an optional SmppSessionListener.
 */
using System;
using System.Text;

namespace App.Messaging
{
	/// <summary>
	/// CheckProtocol accepts protocolMode values -1, 0 and 1. With -1, most send methods pass the
	/// check but enter neither protocol branch, so they send nothing and return empty results.
	/// </summary>
	internal sealed class SmppSession : ChannelHost {
		/// <summary>
		/// The position of each entry is its 7-bit code. EncodeGsm7Char searches this table
		/// linearly to turn a code point into that position, and DecodeGsm7 indexes it directly
		/// with a received byte.
		/// </summary>
		public static int[] Gsm7CodePoints;
		/// <summary>
		/// Sparse 128-slot table filled by the static constructor. A nonzero slot i means that code
		/// point is written as escape byte 27 followed by i; a zero slot means no mapping.
		/// </summary>
		public static int[] Gsm7ExtendedCodes;
		/// <summary>
		/// Indexed by smppVersion, which SetSmppVersion limits to 0..2; SendBindPdu writes the
		/// selected byte into the bind request.
		/// </summary>
		public static byte[] SmppVersionCodes;
		/// <summary>
		/// Indexed by serviceTypeIndex. SetServiceType rejects any index outside this array, and
		/// each submit, data and cancel PDU writes the selected string first.
		/// </summary>
		public static string[] ServiceTypes;
		public static int[] CimdFlagValues;
		/// <summary>
		/// Indexed by messageType 0..2. GetEsmClass ORs the selected mask into the esm class, and
		/// SetEsmClass maps bits 2 and 5 of a received esm class back to an index.
		/// </summary>
		public static int[] MessageTypeMasks;

		public const int ErrSmpp = 620, ErrChangeWhileConnected = 621, ErrDisconnected = 622, ErrInvalidValue = 623, ErrUnsupportedVersion = 624, ErrMessageTooLong = 625, ErrInvalidProtocol = 626, ErrOther = 627, ErrInvalidMessageId = 628;
		public const int DataCodingDefault = 0, DataCodingBinary = 4, DataCodingUcs2 = 8, DataCodingOther = 10;
		public const int Option0 = 0, Option1 = 1, Option2 = 2, Option3 = 3, Option32 = 32;
		public const int SmppVersion50 = 0, SmppVersion34 = 1, SmppVersion33 = 2;
		public const int ServiceTypeDefault = 0, ServiceTypeCmt = 1, ServiceTypeCpt = 2, ServiceTypeVmn = 3, ServiceTypeVma = 4, ServiceTypeWap = 5, ServiceTypeUssd = 6, ServiceTypeCbs = 7;
		public const int TonUnknown = 0, TonInternational = 1, TonNational = 2, TonNetworkSpecific = 3, TonSubscriberNumber = 4, TonAlphanumeric = 5, TonAbbreviated = 6;
		public const int NpiUnknown = 0, NpiIsdn = 1, NpiData = 3, NpiTelex = 4, NpiLandMobile = 6, NpiNational = 8, NpiPrivate = 9, NpiErmes = 10, NpiInternet = 14, NpiWapClient = 18;
		public const int RecipientAddress = 0, RecipientDistributionList = 1;
		public const int MessageModeDefault = 0, MessageModeDatagram = 1, MessageModeForward = 2, MessageModeStoreAndForward = 3;
		public const int MessageTypeDefault = 0, MessageTypeDeliveryReceipt = 1, MessageTypeConversationAbort = 2;
		public const int AnsiFeaturesNone = 0, AnsiFeature1 = 1, AnsiFeature2 = 2, AnsiFeature3 = 3;
		public const int GsmFeaturesNone = 0, GsmFeaturesUdhi = 1, GsmFeaturesReplyPath = 2, GsmFeaturesUdhiAndReplyPath = 3;
		public const int McReceiptNone = 0, McReceiptAlways = 1, McReceiptOnFailure = 2, McReceiptOnSuccess = 3;
		public const int SmeAckNone = 0, SmeAckDelivery = 1, SmeAckManual = 2, SmeAckBoth = 3;
		public const int Level0 = 0, Level1 = 1, Level2 = 2, Level3 = 3;
		public const int OpLogin = 1, OpLogout = 2, OpSubmit = 3, OpEnquire = 4, OpDeliveryRequest = 5, OpCancel = 6, OpDeliverMessage = 20, OpDeliverStatusReport = 23, OpSetParams = 8, OpGetParams = 9, OpAlive = 40, OpGeneralError = 98, OpNack = 99;
		public const int ParamUserIdentity = 10, ParamPassword = 11, ParamSubaddress = 12, ParamDestinationAddress = 21, ParamOriginatingAddress = 23, ParamDataCodingScheme = 30, ParamUserDataHeader = 32, ParamUserData = 33, ParamUserDataBinary = 34, ParamMoreMessages = 44, ParamValidityRelative = 50, ParamValidityAbsolute = 51, ParamProtocolId = 52, ParamFirstDeliveryRelative = 53, ParamFirstDeliveryAbsolute = 54, ParamStatusReportRequest = 56, ParamCancelMode = 59, ParamServiceCentreTimestamp = 60, ParamStatusCode = 61, ParamStatusErrorCode = 62, ParamDischargeTime = 63, ParamPriority = 67, ParamErrorCode = 900, ParamErrorText = 901;

		/// <summary>
		/// Bit 31 alone (int.MinValue). A response command id is the request id ORed with it, e.g.
		/// submit 4 is answered by 0x80000004, which is why SendAndWait builds expectedResponseId
		/// from it.
		/// </summary>
		private const int ResponseFlag = -2147483648;

		/// <summary>
		/// 0 selects the binary PDU path and 1 the CimdMessage path. Every public operation
		/// branches on it after CheckProtocol.
		/// </summary>
		private int protocolMode;
		/// <summary>
		/// Set by Bind after the login exchange succeeds. Cleared by Unbind and OnDisconnected.
		/// While it is set, credentials and version cannot be changed, and SubmitPart skips its
		/// automatic bind.
		/// </summary>
		private bool mIsConnected;
		private int serviceTypeIndex;
		private int sourceTon;
		private int destinationTon;
		private int messageMode;
		private int messageType;
		private int ansiFeatures;
		private int gsmFeatures;
		private int mcReceipt;
		private int smeAcknowledgement;
		private bool intermediateNotification;
		private int protocolId;
		private int dataCoding;
		/// <summary>
		/// receivedCount, pduLength and readState form the mode-0 reassembly machine in
		/// ProcessBytes. State 0 collects the 16 header bytes, state 1 collects the body up to
		/// pduLength, and state 2 dispatches the finished PDU and resets to 0.
		/// </summary>
		private int receivedCount;
		private int pduLength;
		/// <summary>
		/// Shared scratch frame that every request builder, and the deliver reply, replaces with a
		/// new BinaryFrame. It is not meant to survive between calls.
		/// </summary>
		private BinaryFrame outPdu;
		private int lastCommandId;
		private int lastCommandStatus;
		private int lastResponseSequence;
		private int readState;
		/// <summary>
		/// Set before a request goes out so that ProcessBytes, or SendCommandAndRecvResp, treats
		/// the next matching frame as the awaited reply. Cleared once that reply, or a disconnect
		/// or error frame, arrives.
		/// </summary>
		private bool mIsWaitingResponse;
		private int expectedResponseId;
		/// <summary>
		/// 0, 1 and 2 select the bind command 9, 2 or 1 in SendBindPdu. SetBindMode rejects other
		/// values, and the two boolean setters write only 0, 1 or 2.
		/// </summary>
		private int bindMode;
		/// <summary>
		/// The msgIn* fields hold the most recent incoming delivery. Each delivery overwrites the
		/// fields it carries, and fields it does not carry keep their earlier values.
		/// </summary>
		private byte msgInSourceTon;
		private byte msgInSourceNpi;
		private byte msgInDestinationTon;
		private byte msgInDestinationNpi;
		private byte msgInEsmClass;
		private byte msgInProtocolId;
		private byte msgInPriority;
		private byte msgInRegisteredDelivery;
		private bool msgInReplaceIfPresent;
		private byte msgInDataCoding;
		private byte msgInSmDefaultMsgId;
		/// <summary>
		/// One-shot status for the reply to the next delivery or status report. It takes precedence
		/// over the listener's code and is reset to 0 once it has been used.
		/// </summary>
		private int messageInError;
		private bool splitLargeMessages;
		private int splitMessageMethod;
		/// <summary>
		/// Concatenation reference placed in split-message headers. GetNewSMPPMsgSeqNumber advances
		/// it under the lock and wraps it within one byte.
		/// </summary>
		private int udhReference;
		private int subAddress;
		private int statusReportRequest;
		private bool detectCimdUdh;
		private bool useGsm7Bit;
		private SmppSessionListener listener;

		/// <summary>
		/// Fills the sparse escape table. Every slot not assigned here stays 0, which
		/// EncodeGsm7Char skips and DecodeGsm7 turns into char 0.
		/// </summary>
		static SmppSession() {
			Gsm7CodePoints = new int[]{0x40, 0xA3, 0x24, 0xA5, 0xE8, 0xE9, 0xF9, 0xEC, 0xF2, 0xC7, 0xA, 0xD8, 0xF8, 0xD, 0xC5, 0xE5, 0x394, 0x5F, 0x3A6, 0x393, 0x39B, 0x3A9, 0x3A0, 0x3A8, 0x3A3, 0x398, 0x39E, 0x1B, 0xC6, 0xE6, 0xDF, 0xC9, 0x20, 0x21, 0x22, 0x23, 0xA4, 0x25, 0x26, 0x27, 0x28, 0x29, 0x2A, 0x2B, 0x2C, 0x2D, 0x2E, 0x2F, 0x30, 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3A, 0x3B, 0x3C, 0x3D, 0x3E, 0x3F, 0xA1, 0x41, 0x42, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x4A, 0x4B, 0x4C, 0x4D, 0x4E, 0x4F, 0x50, 0x51, 0x52, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59, 0x5A, 0xC4, 0xD6, 0xD1, 0xDC, 0xA7, 0xBF, 0x61, 0x62, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6A, 0x6B, 0x6C, 0x6D, 0x6E, 0x6F, 0x70, 0x71, 0x72, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7A, 0xE4, 0xF6, 0xF1, 0xFC, 0xE0};
			Gsm7ExtendedCodes = new int[128];
			SmppVersionCodes = new byte[]{0x50, 0x34, 0x33};
			ServiceTypes = new String[]{"", "CMT", "CPT", "VMN", "VMA", "WAP", "USSD", "CBS"};
			CimdFlagValues = new int[]{1, 2};
			MessageTypeMasks = new int[]{0, 4, 32};
			Gsm7ExtendedCodes[10] = 12;
			Gsm7ExtendedCodes[13] = 512;
			Gsm7ExtendedCodes[20] = 94;
			Gsm7ExtendedCodes[27] = 142;
			Gsm7ExtendedCodes[40] = 123;
			Gsm7ExtendedCodes[41] = 125;
			Gsm7ExtendedCodes[47] = 92;
			Gsm7ExtendedCodes[60] = 91;
			Gsm7ExtendedCodes[61] = 126;
			Gsm7ExtendedCodes[62] = 93;
			Gsm7ExtendedCodes[64] = 124;
			Gsm7ExtendedCodes[101] = 8364;
		}

		/// <summary>
		/// Returns one byte for a basic-table match, two bytes (27 and the slot index) for an
		/// escape-table match, and EmptyBytes when neither table holds ch. The basic table is
		/// searched first, so a value present in both yields the single byte. For example, 123 sits
		/// in escape slot 40 and yields {27, 40}.
		/// </summary>
		public static byte[] EncodeGsm7Char (int ch) {
			for (int i = 0; i < Gsm7CodePoints.Length; i++) {
				if (ch == Gsm7CodePoints[i]) {
					return new byte[]{(byte) (i & 0xFF)};
				}
			}
			for (int i = 0; i < Gsm7ExtendedCodes.Length; i++) {
				if (Gsm7ExtendedCodes[i] > 0 && ch == Gsm7ExtendedCodes[i]) {
					return new byte[]{27, (byte) (i & 0xFF)};
				}
			}
			// An empty result is how encode7bits recognises an unencodable character and raises
			// its exception.
			return AuthenticatorSettings.EmptyBytes;
		}

		private string userId = "";

		private string password = "";

		/// <summary>
		/// Index into SmppVersionCodes, not a version number. The initial 1 selects the second code
		/// byte.
		/// </summary>
		private int smppVersion = 1;

		private string systemType = "";

		private int sourceNpi = 1;

		private int destinationNpi = 1;

		private ObjectList recipients = new ObjectList();

		private string sourceAddress = "";

		private string destinationAddress = "";

		private string localAddress = "";

		private int priority = 1;

		private bool binaryDataCoding = true;

		private string lastResponse = "";

		/// <summary>
		/// Holds the PDU being reassembled, header included. ProcessBytes replaces it with a new
		/// array for each PDU and grows it as the body arrives.
		/// </summary>
		private byte[] readBuffer = AuthenticatorSettings.EmptyBytes;

		/// <summary>
		/// Copy of the last PDU accepted as a reply. SendAndWait wraps it for its caller, and after
		/// a disconnect with ignoreDisconnect set it still holds the previous reply.
		/// </summary>
		private byte[] responseBuffer = AuthenticatorSettings.EmptyBytes;

		/// <summary>
		/// Its 16-byte length is also the smallest command length ProcessBytes accepts.
		/// </summary>
		private byte[] headerBuffer = new byte[16];

		/// <summary>
		/// Shared by both paths. The PDU path post-increments it for every request. GetNewMessageId
		/// turns it into odd CimdMessage numbers and resets it to 1 when it leaves 1..128.
		/// </summary>
		private int sequenceNumber = 1;

		/// <summary>
		/// When false, submit and raw-send calls write the request and return at once with a
		/// sequence number instead of a reply.
		/// </summary>
		private bool synchronousSend = true;

		private string addressRange = "";

		private string msgInServiceType = "";

		private string msgInSourceAddress = "";

		private string msgInDestinationAddress = "";

		private string msgInScheduledDelivery = "";

		private string msgInValidityPeriod = "";

		private string msgInMessage = "";

		private string msgInTimestamp = "";

		private string msgInReceiptedMessageId = "";

		/// <summary>
		/// Text decoded with StringUtil2.Decode(8, …) and appended as raw bytes to the end of
		/// submit and data requests in both modes, whenever it is non-empty.
		/// </summary>
		private string customTlv = "";

		/// <summary>
		/// When false, the submit builders return the encoded request as text instead of sending
		/// it. SubmitPart also skips its automatic bind and unbind, and SubmitText does not split.
		/// </summary>
		private bool sendSubmitPdu = true;

		/// <summary>
		/// Tagged split header used when mode 0 splits with a method other than 0. SubmitText
		/// resets it at the start of each call so that an earlier split's tags are not attached to
		/// a later message.
		/// </summary>
		private byte[] udhHeader = AuthenticatorSettings.EmptyBytes;

		/// <summary>
		/// Mode-1 receive buffer. ProcessBytes appends bytes until byte 3 closes a frame, and
		/// SMPP50Conn searches it for the banner.
		/// </summary>
		private ByteBuffer4 cimdBuffer = new ByteBuffer4();

		/// <summary>
		/// FIFO of received mode-1 frames that HandleCimdMessage did not consume, mostly replies.
		/// WaitForCimdMessage takes from its head.
		/// </summary>
		private ObjectList cimdQueue = new ObjectList();

		private string waitForBanner = "";

		/// <summary>
		/// Mode-0 limit on encoded bytes per message. SubmitText and DoSplitLargeMessages split
		/// above it, subtracting 6 per part when a header is embedded.
		/// </summary>
		private int maxSmsLength = 140;

		/// <summary>
		/// Mode-1 limit on encoded bytes. SubmitText halves it for raw submissions, e.g. 160
		/// becomes 80.
		/// </summary>
		private int staticMaxSmsLength = 160;

		/// <summary>
		/// When useGsm7Bit is on, selects whether septets are packed into bytes. In mode 0 it also
		/// makes a data coding of 0 go out with 0x20 set.
		/// </summary>
		private bool gsm7Compression = true;

		/// <summary>
		/// Any CodedException from InitSMPP is swallowed so construction still completes. The
		/// listener is captured only when owner implements SmppSessionListener.
		/// </summary>
		public SmppSession (Object owner, Object options) : base(owner, options) {
			try {
				InitSMPP();
			}
			catch (CodedException) {
			}
			if (owner is SmppSessionListener) {
				listener = (SmppSessionListener) owner;
			}
		}

		public override void Reinitialize () {
			InitSMPP();
		}

		/// <summary>
		/// A non-listener owner leaves the previously captured listener in place, and the base
		/// class is informed in either case.
		/// </summary>
		public override void AttachListener (Object owner) {
			if (owner is SmppSessionListener) {
				listener = (SmppSessionListener) owner;
			}
			base.AttachListener(owner);
		}

		/// <summary>
		/// Connecting binds with the stored userId and password. Disconnecting calls Unbind only
		/// when base.GetSourceAddress() is true.
		/// </summary>
		public void SetConnected (bool connect) {
			if (connect) {
				this.Bind(userId, password);
				return;
			}
			if (base.GetSourceAddress()) {
				Unbind();
			}
		}

		/// <summary>
		/// True whenever no request is awaiting a reply.
		/// </summary>
		public bool GetIgnoreExtraChars () {
			return !mIsWaitingResponse;
		}

		/// <summary>
		/// Throws 621 while connected. Bind also overwrites userId with its own argument.
		/// </summary>
		public void SetUserId (string value) {
			if (mIsConnected) {
				throw new CodedException(ErrChangeWhileConnected, "You cannot change UserId while connected.");
			}
			userId = value;
		}

		/// <summary>
		/// Returns the userId set by SetUserId or the last Bind.
		/// </summary>
		public string GetTargetFilePath () {
			return userId;
		}

		public void SetPassword (string value) {
			if (mIsConnected) {
				throw new CodedException(ErrChangeWhileConnected, "You cannot change Password while connected.");
			}
			password = value;
		}

		/// <summary>
		/// Returns the password set by SetPassword or the last Bind.
		/// </summary>
		public string GetDestinationStream () {
			return password;
		}

		public void SetHost (string value) {
			SetIfModifiedSince(value);
		}

		public string GetPort () {
			return Gx();
		}

		public void SetPort3 (int value) {
			Ug(value);
		}

		public int GetParseFlags () {
			return GetMailboxSize();
		}

		/// <summary>
		/// Uses error code 202, not the class's 62x codes.
		/// </summary>
		public void SetBindMode (int value) {
			if (value < 0 || value >= 3) {
				throw new CodedException(202, "BindMode must be between 0 and 2.");
			}
			bindMode = value;
		}

		/// <summary>
		/// Only reads bindMode and changes no state.
		/// </summary>
		public int ResetState () {
			return bindMode;
		}

		/// <summary>
		/// Passing false resets bindMode to 0 whatever it was. For example, SetBindAsReceiver(true)
		/// followed by SetBindAsTransmitter(false) ends at 0, not 2.
		/// </summary>
		public void SetBindAsTransmitter (bool value) {
			if (value) {
				bindMode = 1;
				return;
			}
			bindMode = 0;
		}

		public bool GetBindAsTransmitter () {
			return bindMode == 1;
		}

		public void SetBindAsReceiver (bool value) {
			if (value) {
				bindMode = 2;
				return;
			}
			bindMode = 0;
		}

		public bool IsBindAsReceiver () {
			return bindMode == 2;
		}

		/// <summary>
		/// The value is an index: 0, 1 or 2 selects the byte 0x50, 0x34 or 0x33 that SendBindPdu
		/// writes.
		/// </summary>
		public void SetSmppVersion (int value) {
			if (mIsConnected) {
				throw new CodedException(ErrChangeWhileConnected, "You cannot change SMPPVersion while connected.");
			}
			if (value < 0 || value > 2) {
				throw new CodedException(624, "Unsupported SMPPVersion.");
			}
			smppVersion = value;
		}

		/// <summary>
		/// Returns the smppVersion index, not the version byte.
		/// </summary>
		public int GetLevel () {
			return smppVersion;
		}

		/// <summary>
		/// Becomes bits 0-1 of the registered-delivery byte built by GetRegisteredDelivery.
		/// </summary>
		public void SetMcReceipt (int value) {
			if (value < 0 || value > 3) {
				String msg = "MC receipt must be between 0 and " + 3 + ".";
				throw new CodedException(623, msg);
			}
			mcReceipt = value;
		}

		/// <summary>
		/// Returns mcReceipt.
		/// </summary>
		public int GetState () {
			return mcReceipt;
		}

		/// <summary>
		/// Becomes bits 2-3 of the registered-delivery byte.
		/// </summary>
		public void SetSmeAcknowledgement (int value) {
			if (value < 0 || value > 3) {
				String msg = "SME acknowledgement receipt must be between 0 and " + 3 + ".";
				throw new CodedException(623, msg);
			}
			smeAcknowledgement = value;
		}

		public int GetSmeAcknowledgement () {
			return smeAcknowledgement;
		}

		/// <summary>
		/// Becomes bit 4 of the registered-delivery byte.
		/// </summary>
		public void SetIntermediateNotification (bool value) {
			intermediateNotification = value;
		}

		public bool IsIntermediateNotification () {
			return intermediateNotification;
		}

		/// <summary>
		/// In mode 0 this string is written in the submit_sm validity slot. In mode 1,
		/// WriteSourceAddress sends it as the validity field, relative when it has three characters
		/// or fewer.
		/// </summary>
		public void SetSourceAddress (string value) {
			sourceAddress = value;
		}

		public string GetSourceAddress () {
			return sourceAddress;
		}

		/// <summary>
		/// In mode 0 this string is written in the submit_sm scheduled-delivery slot. In mode 1,
		/// WriteDestinationAddress sends it as the first-delivery field.
		/// </summary>
		public void SetDestinationAddress (string value) {
			destinationAddress = value;
		}

		public string GetDestinationAddress () {
			return destinationAddress;
		}

		/// <summary>
		/// Mode 0 writes the value as the priority byte unchanged. Mode 1 maps it through
		/// WritePriority, which sends nothing for 1.
		/// </summary>
		public void SetPriority (int value) {
			if (value < 0 || value > 3) {
				String msg = "Message Priority must be between 0 and " + 3 + ".";
				throw new CodedException(623, msg);
			}
			priority = value;
		}

		public int GetPriority () {
			return priority;
		}

		public string GetLastResponse () {
			return lastResponse;
		}

		/// <summary>
		/// The bound comes from ServiceTypes.Length, so it follows that table rather than a fixed
		/// number.
		/// </summary>
		public void SetServiceType (int value) {
			if (value < 0 || value >= ServiceTypes.Length) {
				String msg = "Service type must be between 0 and " + (ServiceTypes.Length - 1) + ".";
				throw new CodedException(623, msg);
			}
			serviceTypeIndex = value;
		}

		public int GetServiceType () {
			return serviceTypeIndex;
		}

		/// <summary>
		/// The limit is counted in string characters. A longer value throws 623 and leaves the old
		/// value in place.
		/// </summary>
		public void SetSystemType (string value) {
			if (value.Length > 12) {
				String msg = "System type cannot be longer than 12 bytes.";
				throw new CodedException(623, msg);
			}
			systemType = value;
		}

		public string GetSystemType () {
			return systemType;
		}

		/// <summary>
		/// Never returns null for a valid index, because EnsureRecipient first fills an empty slot
		/// with a new LoginCredentials.
		/// </summary>
		public LoginCredentials GetRecipient (int index) {
			EnsureRecipient(index);
			return (LoginCredentials) recipients.Get(index);
		}

		/// <summary>
		/// Throws 202 for any index outside the list, including index 0 of an empty list. Otherwise
		/// it lazily creates the entry so that later GetName and GetAccessLevel calls have an
		/// object.
		/// </summary>
		internal void EnsureRecipient (int index) {
			if (index < 0 || index >= recipients.Size()) {
				throw new CodedException(202, "Invalid SMPPRecipientIndex.");
			}
			if (recipients.Get(index) == null) {
				recipients.Put(new LoginCredentials(), index);
			}
		}

		public ObjectList GetRecipients () {
			return recipients;
		}

		/// <summary>
		/// Unlike AddRecipientEntry, this method applies no 255-entry cap.
		/// </summary>
		public void AddRecipient (LoginCredentials recipient) {
			recipients.Add(recipient);
		}

		public void RemoveRecipientAt (int index) {
			recipients.RemoveAt(index);
		}

		/// <summary>
		/// Replaces all recipients with one entry built with a 0 second argument. This is the form
		/// SMPP34SubmitSM sends as a plain submit_sm when GetAccessLevel() returns 0.
		/// </summary>
		public void SetSingleRecipient (String recipient) {
			recipients.Clear();
			recipients.Add(new LoginCredentials(recipient, 0));
		}

		/// <summary>
		/// Throws 202 when the list is empty.
		/// </summary>
		public string GetFirstRecipientAddress () {
			return GetRecipient(0).GetName();
		}

		/// <summary>
		/// Becomes bits 0-1 of the esm class, and SetEsmClass overwrites it from every received
		/// delivery.
		/// </summary>
		public void SetMessageMode (int value) {
			if (value < 0 || value > 3) {
				String msg = "MessageMode must be between 0 and " + 3 + ".";
				throw new CodedException(623, msg);
			}
			messageMode = value;
		}

		public int GetMessageMode () {
			return messageMode;
		}

		/// <summary>
		/// Index into MessageTypeMasks, whose masks 0, 4 and 32 set esm-class bits 2 and 5.
		/// </summary>
		public void SetMessageType (int value) {
			if (value < 0 || value > 2) {
				String msg = "MessageType must be between 0 and " + 2 + ".";
				throw new CodedException(623, msg);
			}
			messageType = value;
		}

		public int GetMessageType () {
			return messageType;
		}

		public int GetGsmFeatures () {
			return gsmFeatures;
		}

		/// <summary>
		/// Becomes esm-class bits 6-7. SetEsmClass rewrites it from each delivery, and
		/// OnSMPPDeliver parses an embedded header only when the received value is 1.
		/// </summary>
		public void SetGsmFeatures (int value) {
			if (value < 0 || value > 3) {
				String msg = "GSMSpecificFeatures must be between 0 and " + 3 + ".";
				throw new CodedException(623, msg);
			}
			gsmFeatures = value;
		}

		public int GetAnsiFeatures () {
			return ansiFeatures;
		}

		/// <summary>
		/// Becomes esm-class bits 3-4.
		/// </summary>
		public void SetAnsiFeatures (int value) {
			if (value < 0 || value > 3) {
				String msg = "ANSISpecificFeatures must be between 0 and " + 3 + ".";
				throw new CodedException(623, msg);
			}
			ansiFeatures = value;
		}

		/// <summary>
		/// "localhost", compared without regard to case, is replaced by GetLocalHost(). The result
		/// is the source address in mode-0 PDUs and field 23 in mode 1.
		/// </summary>
		public string GetLocalAddress () {
			if (StringUtil2.EqualsIgnoreCase(localAddress, "localhost")) {
				return GetLocalHost();
			}
			return localAddress;
		}

		/// <summary>
		/// Null is stored as "" so the length checks and string writes that use this field do not
		/// meet null.
		/// </summary>
		public void SetLocalAddress (string value) {
			localAddress = value != null ? value : "";
		}

		public string GetAddressRange () {
			return addressRange;
		}

		public void SetAddressRange (string value) {
			addressRange = value;
		}

		public int GetSourceTon () {
			return sourceTon;
		}

		/// <summary>
		/// No range check; the TON and NPI values are written as single bytes into each mode-0
		/// address block.
		/// </summary>
		public void SetSourceTon (int value) {
			sourceTon = value;
		}

		public int GetSourceNpi () {
			return sourceNpi;
		}

		public void SetSourceNpi (int value) {
			sourceNpi = value;
		}

		public int GetDestinationTon () {
			return destinationTon;
		}

		public void SetDestinationTon (int value) {
			destinationTon = value;
		}

		public int GetDestinationNpi () {
			return destinationNpi;
		}

		public void SetDestinationNpi (int value) {
			destinationNpi = value;
		}

		public int GetDataCoding () {
			return dataCoding;
		}

		/// <summary>
		/// A nonzero value in mode 1 adds field 30 and lets binaryDataCoding decide between binary
		/// and text user data. In mode 0 the byte is written as data_coding.
		/// </summary>
		public void SetDataCoding (int value) {
			dataCoding = value;
		}

		public int GetProtocolId () {
			return protocolId;
		}

		public void SetProtocolId (int value) {
			protocolId = value;
		}

		/// <summary>
		/// Reads the last received delivery. These getters return the stored values, and the values
		/// change whenever a new delivery is parsed.
		/// </summary>
		public string GetMessageInServiceType () {
			return msgInServiceType;
		}

		public byte GetMessageInSourceTon () {
			return msgInSourceTon;
		}

		public byte GetMessageInSourceNpi () {
			return msgInSourceNpi;
		}

		public string GetMessageInSourceAddress () {
			return msgInSourceAddress;
		}

		public byte GetMessageInDestinationTon () {
			return msgInDestinationTon;
		}

		public byte GetMessageInDestinationNpi () {
			return msgInDestinationNpi;
		}

		public string GetMessageInDestinationAddress () {
			return msgInDestinationAddress;
		}

		public byte GetMessageInEsmClass () {
			return msgInEsmClass;
		}

		public byte GetMessageInProtocolId () {
			return msgInProtocolId;
		}

		public byte GetMessageInPriority () {
			return msgInPriority;
		}

		public string GetMessageInScheduledDelivery () {
			return msgInScheduledDelivery;
		}

		public string GetMessageInValidityPeriod () {
			return msgInValidityPeriod;
		}

		public byte GetMessageInRegisteredDelivery () {
			return msgInRegisteredDelivery;
		}

		public bool IsMessageInReplaceIfPresent () {
			return msgInReplaceIfPresent;
		}

		public byte GetMessageInDataCoding () {
			return msgInDataCoding;
		}

		public byte GetMessageInSmDefaultMsgId () {
			return msgInSmDefaultMsgId;
		}

		public string GetMessageInMessage () {
			return msgInMessage;
		}

		public int GetProtocolMode () {
			return protocolMode;
		}

		/// <summary>
		/// Not validated here. CheckProtocol rejects an out-of-range value at the next operation
		/// that calls it.
		/// </summary>
		public void SetProtocolMode (int value) {
			protocolMode = value;
		}

		public bool IsUseGsm7Bit () {
			return useGsm7Bit;
		}

		/// <summary>
		/// InitSMPP resets this flag to false, so it must be set again after Reinitialize.
		/// </summary>
		public void SetUseGsm7Bit (bool value) {
			useGsm7Bit = value;
		}

		/// <summary>
		/// Dispatches one named setting. A read returns the value as text, and bool values print as
		/// "True" or "False" through C# conversion. A write applies the value and returns "".
		/// HexString and DoSplitLargeMessages return a result on write. The MessageIn* names answer
		/// only reads; a write to one of them falls through to base.GetContentText along with any
		/// unknown name.
		/// </summary>
		protected internal override String GetContentText (ConfigRequest a) {
			if (a.IsNamed("AddressRange")) {
				if (a.IsRead()) {
					return GetAddressRange();
				}
				SetAddressRange(a.GetRawValue());
			}
			else if (a.IsNamed("SourceTON")) {
				if (a.IsRead()) {
					return GetSourceTon() + "";
				}
				SetSourceTon(a.GetInt());
			}
			else if (a.IsNamed("SourceNPI")) {
				if (a.IsRead()) {
					return GetSourceNpi() + "";
				}
				SetSourceNpi(a.GetInt());
			}
			else if (a.IsNamed("DestinationTON")) {
				if (a.IsRead()) {
					return GetDestinationTon() + "";
				}
				SetDestinationTon(a.GetInt());
			}
			else if (a.IsNamed("DestinationNPI")) {
				if (a.IsRead()) {
					return GetDestinationNpi() + "";
				}
				SetDestinationNpi(a.GetInt());
			}
			else if (a.IsNamed("ANSISpecificFeatures")) {
				if (a.IsRead()) {
					return GetAnsiFeatures() + "";
				}
				SetAnsiFeatures(a.GetInt());
			}
			else if (a.IsNamed("GSMSpecificFeatures")) {
				if (a.IsRead()) {
					return GetGsmFeatures() + "";
				}
				SetGsmFeatures(a.GetInt());
			}
			else if (a.IsNamed("MessageInError")) {
				if (a.IsRead()) {
					return messageInError + "";
				}
				messageInError = a.GetInt();
			}
			else if (a.IsNamed("MessageMode")) {
				if (a.IsRead()) {
					return GetMessageMode() + "";
				}
				SetMessageMode(a.GetInt());
			}
			else if (a.IsNamed("MessageType")) {
				if (a.IsRead()) {
					return GetMessageType() + "";
				}
				SetMessageType(a.GetInt());
			}
			else if (a.IsNamed("ProtocolId")) {
				if (a.IsRead()) {
					return GetProtocolId() + "";
				}
				SetProtocolId(a.GetInt());
			}
			else if (a.IsNamed("DataCoding")) {
				if (a.IsRead()) {
					return GetDataCoding() + "";
				}
				SetDataCoding(a.GetInt());
			}
			else if (a.IsNamed("HexString")) {
				if (a.IsRead()) {
					return "";
				}
				return SubmitText(StringUtil2.ToLatin1String(StringUtil2.Decode(8, StringUtil2.GetLatin1Bytes(a.GetRawValue()))), true, true);
			}
			else if (a.IsNamed("MCReceipt")) {
				if (a.IsRead()) {
					return GetState() + "";
				}
				SetMcReceipt(a.GetInt());
			}
			else if (a.IsNamed("SMEAcknowledgement")) {
				if (a.IsRead()) {
					return GetSmeAcknowledgement() + "";
				}
				SetSmeAcknowledgement(a.GetInt());
			}
			else if (a.IsNamed("IntermediateNotification")) {
				if (a.IsRead()) {
					return IsIntermediateNotification() + "";
				}
				SetIntermediateNotification(a.GetBool());
			}
			else if (a.IsNamed("BindAsTransmitter")) {
				if (a.IsRead()) {
					return GetBindAsTransmitter() + "";
				}
				SetBindAsTransmitter(a.GetBool());
			}
			else if (a.IsNamed("BindAsReceiver")) {
				if (a.IsRead()) {
					return IsBindAsReceiver() + "";
				}
				SetBindAsReceiver(a.GetBool());
			}
			else if (a.IsNamed("SynchronousSendMessage") || a.IsNamed("SynchronousSendCommand")) {
				if (a.IsRead()) {
					return synchronousSend + "";
				}
				synchronousSend = a.GetBool();
			}
			else if (a.IsNamed("MessageInServiceType") && a.IsRead()) {
				return msgInServiceType;
			}
			else if (a.IsNamed("MessageInSourceAddressTON") && a.IsRead()) {
				return msgInSourceTon + "";
			}
			else if (a.IsNamed("MessageInSourceAddressNPI") && a.IsRead()) {
				return msgInSourceNpi + "";
			}
			else if (a.IsNamed("MessageInSourceAddress") && a.IsRead()) {
				return msgInSourceAddress;
			}
			else if (a.IsNamed("MessageInDestinationAddressTON") && a.IsRead()) {
				return msgInDestinationTon + "";
			}
			else if (a.IsNamed("MessageInDestinationAddressNPI") && a.IsRead()) {
				return msgInDestinationNpi + "";
			}
			else if (a.IsNamed("MessageInDestinationAddress") && a.IsRead()) {
				return msgInDestinationAddress;
			}
			else if (a.IsNamed("MessageInESMClass") && a.IsRead()) {
				return msgInEsmClass + "";
			}
			else if (a.IsNamed("MessageInProtID") && a.IsRead()) {
				return msgInProtocolId + "";
			}
			else if (a.IsNamed("MessageInPriority") && a.IsRead()) {
				return msgInPriority + "";
			}
			else if (a.IsNamed("messageInScheduledDelivery") && a.IsRead()) {
				return msgInScheduledDelivery;
			}
			else if (a.IsNamed("MessageInValidityPeriod") && a.IsRead()) {
				return msgInValidityPeriod;
			}
			else if (a.IsNamed("MessageInRegisteredDelivery") && a.IsRead()) {
				return msgInRegisteredDelivery + "";
			}
			else if (a.IsNamed("MessageInReplaceIfPresent") && a.IsRead()) {
				return msgInReplaceIfPresent + "";
			}
			else if (a.IsNamed("MessageInDataCoding") && a.IsRead()) {
				return msgInDataCoding + "";
			}
			else if (a.IsNamed("MessageInSMDefaultMsgId") && a.IsRead()) {
				return msgInSmDefaultMsgId + "";
			}
			else if (a.IsNamed("MessageInMessage") && a.IsRead()) {
				return msgInMessage;
			}
			else if (a.IsNamed("MessageInTimestamp") && a.IsRead()) {
				return msgInTimestamp;
			}
			else if (a.IsNamed("MessageInReceiptedMessageId") && a.IsRead()) {
				return msgInReceiptedMessageId;
			}
			else if (a.IsNamed("CustomTLV")) {
				if (a.IsRead()) {
					return customTlv;
				}
				customTlv = a.GetRawValue();
			}
			else if (a.IsNamed("SplitLargeMessages")) {
				if (a.IsRead()) {
					return splitLargeMessages + "";
				}
				splitLargeMessages = a.GetBool();
			}
			else if (a.IsNamed("DoSplitLargeMessages") && !a.IsRead()) {
				return DoSplitLargeMessages(a.GetRawValue());
			}
			else if (a.IsNamed("SplitMessageMethod")) {
				if (a.IsRead()) {
					return splitMessageMethod + "";
				}
				splitMessageMethod = a.GetInt();
			}
			else if (a.IsNamed("ParseIncomingMessagePDU")) {
				if (!a.IsRead()) {
					OnSMPPDeliver(StringUtil2.Decode(8, StringUtil2.GetLatin1Bytes(a.GetRawValue())));
				}
			}
			else if (a.IsNamed("SendSubmitPDU")) {
				if (a.IsRead()) {
					return sendSubmitPdu + "";
				}
				sendSubmitPdu = a.GetBool();
			}
			else if (a.IsNamed("SubAddr")) {
				if (a.IsRead()) {
					return this.subAddress + "";
				}
				this.subAddress = a.GetInt();
			}
			else if (a.IsNamed("WaitForBanner")) {
				if (a.IsRead()) {
					return waitForBanner;
				}
				waitForBanner = a.GetRawValue();
			}
			else if (a.IsNamed("StatusReportRequest")) {
				if (a.IsRead()) {
					return this.statusReportRequest + "";
				}
				this.statusReportRequest = a.GetInt();
			}
			else if (a.IsNamed("MaxSMSLength")) {
				if (a.IsRead()) {
					return maxSmsLength + "";
				}
				maxSmsLength = a.GetInt();
			}
			else if (a.IsNamed("StaticMaxSMSLength")) {
				if (a.IsRead()) {
					return staticMaxSmsLength + "";
				}
				staticMaxSmsLength = a.GetInt();
			}
			else if (a.IsNamed("DetectCIMDUDH")) {
				if (a.IsRead()) {
					return detectCimdUdh + "";
				}
				detectCimdUdh = a.GetBool();
			}
			else if (a.IsNamed("UseGSM7bitEncoding")) {
				if (a.IsRead()) {
					return useGsm7Bit + "";
				}
				useGsm7Bit = a.GetBool();
			}
			else if (a.IsNamed("UseGSM7bitEncodingCompression")) {
				if (a.IsRead()) {
					return gsm7Compression + "";
				}
				gsm7Compression = a.GetBool();
			}
			else if (a.IsNamed("binaryDataCoding")) {
				if (a.IsRead()) {
					return binaryDataCoding + "";
				}
				binaryDataCoding = a.GetBool();
			}
			else {
				// Names not matched above are handled by the base class.
				return base.GetContentText(a);
			}
			return "";
		}

		/// <summary>
		/// Caps the list at 255 entries, since SMPP34SubmitSM writes the recipient count as a
		/// single byte. The 256th call throws 623 and leaves the list unchanged.
		/// </summary>
		public void AddRecipientEntry (int addrTon, String address) {
			if (recipients.Size() < 255) {
				LoginCredentials recipient = new LoginCredentials(address, addrTon);
				recipients.Add(recipient);
				return;
			}
			String msg = "Cannot add recipient: already reached max recipient count.";
			throw new CodedException(623, msg);
		}

		/// <summary>
		/// Stores the credentials before taking the lock, so they change even when already
		/// connected. In that case nothing is sent. mIsConnected is set before OnBound because
		/// OnBound notifies only while it is true. An exception from the login step leaves
		/// mIsConnected false.
		/// </summary>
		public void Bind (String u, String p) {
			CheckProtocol(-1);
			userId = u;
			password = p;
			lock (((AuthenticatorSettings)this).a) {
				if (!mIsConnected) {
					// The sequence reset and Ud(true) happen only when base.GetSourceAddress() is
					// false. An existing link therefore keeps its sequence numbering.
					if (!base.GetSourceAddress()) {
						sequenceNumber = 1;
						Ud(true);
					}
					if (protocolMode == 0) {
						SendBindPdu();
					}
					else if (protocolMode == 1) {
						SMPP50Conn();
					}
					mIsConnected = true;
					OnBound(0, "OK.");
				}
			}
		}

		/// <summary>
		/// Writes the fields in order: user, password, system type, version byte, source TON,
		/// source NPI, address range. It waits for the reply but does not inspect it. bindMode 0, 1
		/// and 2 send command 9, 2 and 1.
		/// </summary>
		public void SendBindPdu () {
			CheckProtocol(0);
			outPdu = new BinaryFrame();
			outPdu.WriteAsciiString(userId);
			outPdu.WriteAsciiString(password);
			outPdu.WriteAsciiString(systemType);
			outPdu.AppendByte(SmppVersionCodes[smppVersion]);
			outPdu.WriteByteValue(sourceTon);
			outPdu.WriteByteValue(sourceNpi);
			outPdu.WriteAsciiString(addressRange);
			switch (bindMode) {
			case 0:
				SendRequest(9, outPdu);
				break;
			case 1:
				SendRequest(2, outPdu);
				break;
			case 2:
				SendRequest(1, outPdu);
				break;
			}
		}

		/// <summary>
		/// Waits with ignoreDisconnect set, so a server that closes the link after the unbind does
		/// not raise 622.
		/// </summary>
		public void SendUnbindPdu () {
			CheckProtocol(0);
			SendAndWait(6, null, true);
		}

		/// <summary>
		/// The finally block clears mIsConnected and calls Ud(false) even when the logout exchange
		/// throws, but only if base.GetSourceAddress() is true.
		/// </summary>
		public void Unbind () {
			CheckProtocol(-1);
			lock (((AuthenticatorSettings)this).a) {
				try {
					if (mIsConnected) {
						if (protocolMode == 0) {
							SendUnbindPdu();
						}
						else if (protocolMode == 1) {
							SMPP50FinishSession();
						}
					}
				}
				finally {
					if (base.GetSourceAddress()) {
						mIsConnected = false;
						Ud(false);
					}
				}
			}
		}

		/// <summary>
		/// Mode 0 sends enquire_link (21) without waiting. Mode 1 sends an alive command and
		/// requires a successful reply.
		/// </summary>
		public void SendEnquireLink () {
			CheckProtocol(-1);
			lock (((AuthenticatorSettings)this).a) {
				if (protocolMode == 0) {
					SendPduAsync(21, null);
				}
				else if (protocolMode == 1) {
					CimdAlive();
				}
			}
		}

		/// <summary>
		/// In mode 0, synchronous sending returns the bytes of the reply frame, and asynchronous
		/// sending returns EmptyBytes. In mode 1, SendCommand decides what is returned.
		/// </summary>
		public byte[] SendRawPdu (int cmd, byte[] b) {
			CheckProtocol(-1);
			if (protocolMode == 0) {
				if (synchronousSend) {
					return SendRequest(cmd, new BinaryFrame(b)).ToArray();
				}
				SendPduAsync(cmd, new BinaryFrame(b));
			}
			else if (protocolMode == 1) {
				return SendCommand(cmd, b);
			}
			return AuthenticatorSettings.EmptyBytes;
		}

		protected internal BinaryFrame SendRequest (int cmd, BinaryFrame body) {
			return SendAndWait(cmd, body, false);
		}

		/// <summary>
		/// The sequence is captured before SendPdu increments it. For example, with sequenceNumber
		/// 7 the request goes out as 7, the counter becomes 8, and ProcessBytes accepts only a
		/// reply with the expected id and seq 7. Resetting lastResponseSequence to -1 stops an
		/// earlier reply from ending the loop. If the link drops, the loop ends and throws 622
		/// unless ignoreDisconnect is set.
		/// </summary>
		protected internal BinaryFrame SendAndWait (int cmd, BinaryFrame body, bool ignoreDisconnect) {
			CheckProtocol(0);
			mIsWaitingResponse = true;
			expectedResponseId = cmd | ResponseFlag;
			this.GetDate();
			lastResponseSequence = -1;
			int startSequence = sequenceNumber;
			SendPdu(cmd, 0, body);
			lock (((AuthenticatorSettings)this).a) {
				while (mIsWaitingResponse && base.GetSourceAddress()) {
					Tc();
					// The loop keeps calling Tc until ProcessBytes has recorded the awaited
					// sequence.
					mIsWaitingResponse = !(lastResponseSequence == startSequence);
					Platform.PulseAll(((AuthenticatorSettings)this).a);
				}
				if (!base.GetSourceAddress() && !ignoreDisconnect) {
					throw new CodedException(622, "Server disconnected before responding.");
				}
			}
			return new BinaryFrame(responseBuffer);
		}

		/// <summary>
		/// Same as SendPdu with status 0. Both consume one sequence number.
		/// </summary>
		protected internal void SendPduAsync (int cmd, BinaryFrame body) {
			WritePdu(cmd, sequenceNumber++, 0, body);
		}

		protected internal void SendPdu (int cmd, int status, BinaryFrame body) {
			WritePdu(cmd, sequenceNumber++, status, body);
		}

		/// <summary>
		/// A null body becomes a 16-byte header-only PDU. Otherwise the first 16 bytes of the body
		/// array are overwritten with total length, command, status and sequence, all big-endian.
		/// For example, an enquire_link reply is 16 bytes with command 0x80000015.
		/// </summary>
		protected internal void WritePdu (int cmd, int seq, int status, BinaryFrame body) {
			byte[] b = body != null ? body.ToArray() : new byte[16];
			StringUtil2.WriteBigEndian(b.Length, b, 0, 4);
			StringUtil2.WriteBigEndian(cmd, b, 4, 4);
			StringUtil2.WriteBigEndian(status, b, 8, 4);
			StringUtil2.WriteBigEndian(seq, b, 12, 4);
			String cmdStr = CmdToString(cmd);
			String statusStr = ErrToString(status);
			OnPduTrace(0, b, b.Length, cmd, cmdStr, statusStr, seq);
			O(b, 2);
		}

		/// <summary>
		/// Submits s as text rather than only encoding it. Header detection follows detectCimdUdh,
		/// and the return value is the submission result.
		/// </summary>
		public String EncodeText (String s1) {
			return SubmitText(s1, false, detectCimdUdh);
		}

		/// <summary>
		/// Reads unpacked input with one code per byte. A byte of 0x1B consumes the next byte and
		/// looks it up in the escape table; every other byte is looked up in the basic table.
		/// </summary>
		private static String DecodeGsm7 (byte[] b, int st, int count, int srcCharset, bool isWin1252) {
			byte[] septets = StringUtil2.CopyRange(b, st, count);
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < septets.Length; i++) {
				byte ch = septets[i];
				if (ch == 0x1B) {
					i++;
					ch = septets[i];
					int extended = Gsm7ExtendedCodes[ch];
					sb.Append((char) extended);
				}
				else {
					int chi = Gsm7CodePoints[ch] & 0xFF;
					sb.Append((char) (chi & 0xFF));
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// The output buffer is l*2 because each character takes at most two bytes. Without
		/// packing, a positive maxPartByteSize stops the loop before a character that would
		/// overflow, and charCount tells the caller where to resume. For example, with a limit of
		/// 134 and 133 bytes used, a two-byte escaped character is left for the next part.
		/// </summary>
		private static byte[] encode7bits (String encodedStr, int st, int l, int fillBits, int maxPartByteSize, int[] charCount, bool pack) {
			byte[] b = new byte[l * 2];
			int dstLen = 0;
			charCount[0] = 0;
			for (int i = st; i < encodedStr.Length && i < st + l; i++) {
				byte[] gsmCh = EncodeGsm7Char(encodedStr[i]);
				// A character absent from both tables aborts the whole encoding with a
				// CodedException.
				if (gsmCh == null || gsmCh.Length == 0) {
					throw new CodedException("Can not encode char in 7 bits:" + encodedStr[i]);
				}
				if (!pack && maxPartByteSize > 0 && dstLen + gsmCh.Length > maxPartByteSize) {
					break;
				}
				charCount[0]++;
				ArrayUtil.Copy(gsmCh, 0, b, dstLen, gsmCh.Length);
				dstLen += gsmCh.Length;
			}
			byte[] bOut = StringUtil2.CopyRange(b, 0, dstLen);
			if (!pack) {
				return bOut;
			}
			// In the packing case, every character is encoded first, and PackSeptets then recounts
			// how many fit in the bit budget.
			return PackSeptets(bOut, fillBits, maxPartByteSize, charCount);
		}

		/// <summary>
		/// Packs 7-bit codes into bytes, least significant bits first, after fillBits zero bits.
		/// Eight codes take 7 bytes, and 3 codes take 3 bytes: two are emitted in the loop and the
		/// last 5 leftover bits are flushed. The budget is maxPartByteSize*8 - fillBits bits, or
		/// unlimited when the size is not positive. An escape byte needs 14 bits and is not
		/// counted, so an escaped pair counts as one character, as in encode7bits.
		/// </summary>
		private static byte[] PackSeptets (byte[] bResult, int fillBits, int maxPartByteSize, int[] charCount) {
			byte[] p = new byte[bResult.Length];
			int pLen = 0;
			charCount[0] = 0;
			int nb = maxPartByteSize * 8 - fillBits;
			if (maxPartByteSize <= 0) {
				nb = int.MaxValue;
			}
			int bitsUsed = 0;
			int resBitCount = fillBits;
			byte leftBits = 0;
			int leftBitsCount = 0;
			for (int i = 0; i < bResult.Length; i++) {
				byte ch = bResult[i];
				int r = nb - bitsUsed;
				if (ch == 0x1B) {
					if (r < 14) {
						break;
					}
				}
				else {
					if (r < 7) {
						break;
					}
					charCount[0]++;
				}
				// resBitCount is how many low bits of the next byte are already filled. When it is
				// 0, the code starts a new byte and just holds it in leftBits.
				if (resBitCount == 0) {
					leftBits = ch;
					resBitCount = 7;
					leftBitsCount = 7;
				}
				else {
					// Shifts the new code up by the filled bits and merges the held bits into one
					// full byte. The code's high bits are kept for the next byte. With fillBits 1,
					// the first byte is the code shifted left once, so the text starts on a 7-bit
					// boundary after a 6-byte header (48+1 = 49 bits).
					int rightShiftBits = resBitCount;
					byte cv = (byte) (((byte) (ch << rightShiftBits & 0xFF) | leftBits) & 0xFF);
					p[pLen++] = cv;
					leftBits = (byte) (ch >> 8 - rightShiftBits & 0xFF);
					leftBitsCount = rightShiftBits - 1;
					resBitCount--;
					if (i == 0) {
						bitsUsed += 8 - fillBits;
					}
					else {
						bitsUsed += 8;
					}
				}
			}
			// Flushes the partly filled final byte. When a group of eight codes has just
			// completed, leftBitsCount is 0 and nothing is added.
			if (leftBitsCount > 0) {
				byte c2 = (byte) (leftBits & 0xFF);
				p[pLen++] = c2;
			}
			return StringUtil2.CopyRange(p, 0, pLen);
		}

		/// <summary>
		/// l is used as the end index, not a count, and callers pass 0 and the full length. Each
		/// listed character becomes an underscore-led ASCII sequence, and escape-table characters
		/// get an "_XX" prefix, e.g. '{' becomes "_XX(" (4 bytes). Any other char is appended as it
		/// is. The output can therefore be longer than the input, and split limits apply to this
		/// expanded length.
		/// </summary>
		private byte[] toGSMCharSet (String origMsg, int st, int l) {
			ByteBuffer2 b = new ByteBuffer2();
			for (int c = st; c < l; c++) {
				char ch = origMsg[c];
				switch (ch) {
				case '@':
					b.AppendString("_Oa");
					break;
				case '£':
					b.AppendString("_L-");
					break;
				case '¥':
					b.AppendString("_Y-");
					break;
				case 'è':
					b.AppendString("_e`");
					break;
				case 'é':
					b.AppendString("_e\'");
					break;
				case 'ù':
					b.AppendString("_u`");
					break;
				case 'ì':
					b.AppendString("_i`");
					break;
				case 'ò':
					b.AppendString("_o`");
					break;
				case 'Ç':
					b.AppendString("_C,");
					break;
				case 'Ø':
					b.AppendString("_O/");
					break;
				case 'ø':
					b.AppendString("_o/");
					break;
				case 'Å':
					b.AppendString("_A*");
					break;
				case 'å':
					b.AppendString("_a*");
					break;
				case '\u0394':
					b.AppendString("_gd");
					break;
				case '_':
					b.AppendString("_--");
					break;
				case '\u03A6':
					b.AppendString("_gf");
					break;
				case '\u0393':
					b.AppendString("_gg");
					break;
				case '\u039B':
					b.AppendString("_gl");
					break;
				case '\u03A9':
					b.AppendString("_go");
					break;
				case '\u03A0':
					b.AppendString("_gp");
					break;
				case '\u03A8':
					b.AppendString("_gi");
					break;
				case '\u03A3':
					b.AppendString("_gs");
					break;
				case '\u0398':
					b.AppendString("_gt");
					break;
				case '\u039E':
					b.AppendString("_gx");
					break;
				case '\u001B':
					b.AppendString("_XX");
					break;
				case 'Æ':
					b.AppendString("_AE");
					break;
				case 'æ':
					b.AppendString("_ae");
					break;
				case 'ß':
					b.AppendString("_ss");
					break;
				case 'É':
					b.AppendString("_E\'");
					break;
				case '\"':
					b.AppendString("_qq");
					break;
				case '¤':
					b.AppendString("_ox");
					break;
				case '¡':
					b.AppendString("_!!");
					break;
				case 'Ä':
					b.AppendString("_A\"");
					break;
				case 'Ö':
					b.AppendString("_O\"");
					break;
				case 'Ñ':
					b.AppendString("_N~");
					break;
				case 'Ü':
					b.AppendString("_U\"");
					break;
				case '§':
					b.AppendString("_so");
					break;
				case '¿':
					b.AppendString("_??");
					break;
				case 'ä':
					b.AppendString("_a\"");
					break;
				case 'ö':
					b.AppendString("_o\"");
					break;
				case 'ñ':
					b.AppendString("_n~");
					break;
				case 'ü':
					b.AppendString("_u\"");
					break;
				case 'à':
					b.AppendString("_a`");
					break;
				case '^':
					b.AppendString("_XX_gl");
					break;
				case '{':
					b.AppendString("_XX(");
					break;
				case '|':
					b.AppendString("_XX_!!");
					break;
				case '}':
					b.AppendString("_XX)");
					break;
				case '\\':
					b.AppendString("_XX/");
					break;
				case '[':
					b.AppendString("_XX<");
					break;
				case '~':
					b.AppendString("_XX=");
					break;
				case ']':
					b.AppendString("_XX>");
					break;
				case '\u20ac':
					b.AppendString("_XXe");
					break;
				default:
					b.AppendChar(ch);
					break;
				}
			}
			return b.GetBuffer();
		}

		/// <summary>
		/// useGsm7Bit wins in either mode and yields septets, packed when gsm7Compression is on.
		/// Otherwise non-raw mode-1 text goes through toGSMCharSet, and everything else becomes
		/// Latin-1 bytes. For example, "{" is 4 bytes in mode-1 text and 1 byte in mode 0.
		/// </summary>
		private byte[] gsmCharSetEncoding (bool raw, String srcMsg) {
			if (useGsm7Bit) {
				int[] charCount = new int[1];
				return encode7bits(srcMsg, 0, srcMsg.Length, 0, 0, charCount, gsm7Compression);
			}
			if (protocolMode == 1 && !raw) {
				return toGSMCharSet(srcMsg, 0, srcMsg.Length);
			}
			return StringUtil2.GetLatin1Bytes(srcMsg);
		}

		/// <summary>
		/// Returns "" when the encoded text fits. Otherwise it returns one entry per part, joined
		/// by ';'. Each entry is the Encode(8) text of the 6 header bytes, a comma, then the
		/// Encode(8) text of the body; without a header the first half is empty. For example, 300
		/// bytes with limit 140 and a header gives 134-byte parts, (300+133)/134 = 3 parts of 134,
		/// 134 and 32.
		/// </summary>
		private String DoSplitLargeMessages (String aMessage) {
			byte[] mbB = gsmCharSetEncoding(false, aMessage);
			int neg = protocolMode == 1 ? staticMaxSmsLength : maxSmsLength;
			if (mbB.Length <= neg) {
				return "";
			}
			// Each call takes a new concatenation reference, even though nothing is sent.
			byte firstByte = (byte) GetNewSMPPMsgSeqNumber();
			ObjectList msgParts = new ObjectList();
			bool withUdh = protocolMode == 1 || splitMessageMethod == 0;
			int n = withUdh ? 6 : 0;
			if (useGsm7Bit) {
				DoSplitLargeMessage(aMessage, neg, firstByte, withUdh, gsm7Compression, msgParts);
			}
			else {
				int maxPartByteSize = neg - n;
				int numParts = (mbB.Length + maxPartByteSize - 1) / maxPartByteSize;
				if (numParts > 255) {
					throw new CodedException(625, "Message part count cannot be longer than 0x0FF.");
				}
				int srcPos = 0;
				for (int i = 0; i < numParts; i++) {
					int partByteSize = Math.Min(mbB.Length - srcPos, neg - n);
					byte[] partB = new byte[n + partByteSize];
					if (n > 0) {
						// The header bytes are 5, 0, 3, reference, total, index, with the index
						// starting at 1.
						partB[0] = 5;
						partB[1] = 0;
						partB[2] = 3;
						partB[3] = firstByte;
						partB[4] = (byte) numParts;
						partB[5] = (byte) (i + 1);
					}
					ArrayUtil.Copy(mbB, srcPos, partB, n, partByteSize);
					srcPos += partByteSize;
					msgParts.Add(partB);
				}
			}
			ByteBuffer2 sb = new ByteBuffer2();
			for (int i = 0; i < msgParts.Size(); i++) {
				byte[] b = (byte[]) msgParts.Get(i);
				String s1 = StringUtil2.ToLatin1String(StringUtil2.Encode(8, b, 0, n));
				String s2 = StringUtil2.ToLatin1String(StringUtil2.Encode(8, b, n, b.Length - n));
				sb.AppendString(s1 + "," + s2);
				if (i != msgParts.Size() - 1) {
					sb.AppendString(";");
				}
			}
			return sb.GetText();
		}

		/// <summary>
		/// s7c is the fill that aligns septets after a 6-byte header: 7 - 48 % 7 = 1, or 0 with no
		/// header. Each pass packs as many characters as fit in neg - n bytes and advances i by
		/// charCount. The total byte is left 0 until every part exists, then patched into each
		/// part. The 256th part throws 625.
		/// </summary>
		private static void DoSplitLargeMessage (String authH, int neg, byte firstByte, bool withUdh, bool optme, ObjectList msgParts) {
			int n = withUdh ? 6 : 0;
			int s7c = withUdh ? 7 - n * 8 % 7 : 0;
			int i = 0;
			int j = 1;
			while (i < authH.Length) {
				int[] charCount = new int[1];
				byte[] gsm7bit = encode7bits(authH, i, authH.Length - i, s7c, neg - n, charCount, optme);
				i += charCount[0];
				byte[] partB = new byte[n + gsm7bit.Length];
				if (n > 0) {
					partB[0] = 5;
					partB[1] = 0;
					partB[2] = 3;
					partB[3] = firstByte;
					partB[4] = 0;
					partB[5] = (byte) j;
				}
				j++;
				ArrayUtil.Copy(gsm7bit, 0, partB, n, gsm7bit.Length);
				msgParts.Add(partB);
				if (msgParts.Size() > 255) {
					throw new CodedException(625, "Message part count cannot be longer than 0x0FF.");
				}
			}
			if (withUdh) {
				for (int k = 0; k < msgParts.Size(); k++) {
					((byte[]) msgParts.Get(k))[4] = (byte) (msgParts.Size() & 0xFF);
				}
			}
		}

		/// <summary>
		/// The limit is staticMaxSmsLength / 2 for raw mode 1, staticMaxSmsLength for mode-1 text,
		/// and maxSmsLength for mode 0. Splitting needs splitLargeMessages, sendSubmitPdu and an
		/// oversized encoding. Parts are submitted one by one, their results are joined with spaces
		/// (e.g. "id1 id2 id3"), and the joined text is stored in lastResponse.
		/// </summary>
		private String SubmitText (String s, bool raw, bool detectUdh) {
			CheckProtocol(-1);
			byte[] mbB = gsmCharSetEncoding(raw, s);
			String ret = "";
			udhHeader = AuthenticatorSettings.EmptyBytes;
			int neg = protocolMode == 1 ? raw ? staticMaxSmsLength / 2 : staticMaxSmsLength : maxSmsLength;
			if (splitLargeMessages && sendSubmitPdu && mbB.Length > neg) {
				// In mode 0 with split method 0, alt 1 is passed as forceBit, so GetEsmClass sends
				// GSM features 1 in esm-class bits 6-7 for every part.
				int alt = 0;
				if (protocolMode == 0 && splitMessageMethod == 0) {
					alt = 1;
				}
				byte firstByte = (byte) GetNewSMPPMsgSeqNumber();
				bool withUdh = protocolMode == 1 || splitMessageMethod == 0;
				int n = withUdh ? 6 : 0;
				// Computed from the byte length first. With useGsm7Bit, the count is replaced by
				// the number of parts DoSplitLargeMessage actually produced.
				int numParts = (mbB.Length + (neg - n) - 1) / (neg - n);
				ObjectList mparts = new ObjectList();
				if (useGsm7Bit) {
					DoSplitLargeMessage(s, neg - n, firstByte, withUdh, gsm7Compression, mparts);
					numParts = mparts.Size();
				}
				if (numParts > 255) {
					throw new CodedException(625, "Message part count cannot be longer than 0x0FF.");
				}
				// Without an embedded header, mode 0 builds a tagged header instead: tag 524 with
				// a 2-byte reference, 526 with a 1-byte total and 527 with a 1-byte index. The
				// index byte is the last one and is patched per part.
				if (!withUdh) {
					ByteBuffer4 udhHdr = new ByteBuffer4();
					udhHdr.Append(StringUtil2.ToBigEndian(524, 2));
					udhHdr.Append(StringUtil2.ToBigEndian(2, 2));
					udhHdr.Append(StringUtil2.ToBigEndian(firstByte, 2));
					udhHdr.Append(StringUtil2.ToBigEndian(526, 2));
					udhHdr.Append(StringUtil2.ToBigEndian(1, 2));
					udhHdr.Append(StringUtil2.ToBigEndian(numParts, 1));
					udhHdr.Append(StringUtil2.ToBigEndian(527, 2));
					udhHdr.Append(StringUtil2.ToBigEndian(1, 2));
					udhHdr.Append(StringUtil2.ToBigEndian(0, 1));
					udhHeader = udhHdr.ToArray();
				}
				int srcIndex = 0;
				for (int i = 0; i < numParts; i++) {
					byte[] partB = null;
					if (useGsm7Bit) {
						partB = (byte[]) mparts.Get(i);
					}
					else {
						int partByteSize = Math.Min(mbB.Length - srcIndex, neg - n);
						partB = new byte[partByteSize + n];
						if (withUdh) {
							partB[0] = 5;
							partB[1] = 0;
							partB[2] = 3;
							partB[3] = firstByte;
							partB[4] = (byte) numParts;
							partB[5] = (byte) (i + 1);
						}
						else {
							udhHeader[udhHeader.Length - 1] = (byte) (i + 1);
						}
						// Copies from i*(neg - n). This equals srcIndex because every earlier part
						// took the full neg - n bytes.
						Platform.CopyBytes(mbB, i * (neg - n), partB, n, partB.Length - n);
						srcIndex += partByteSize;
					}
					ret += SubmitPart(partB, raw, true, alt);
					if (i != numParts - 1) {
						ret += " ";
					}
				}
				lastResponse = ret;
			}
			else {
				ret = SubmitBytes(mbB, raw, detectUdh);
			}
			return ret;
		}

		/// <summary>
		/// Advances the one-byte reference under the lock, wrapping from 255 to 0. For example, 255
		/// becomes 0, not 256.
		/// </summary>
		private int GetNewSMPPMsgSeqNumber () {
			lock (((AuthenticatorSettings)this).a) {
				this.udhReference++;
				if (this.udhReference > 255) {
					this.udhReference = 0;
				}
				return this.udhReference;
			}
		}

		private String SubmitBytes (byte[] mbB, bool raw, bool detectUdh) {
			return SubmitPart(mbB, raw, detectUdh, 0);
		}

		/// <summary>
		/// When not connected and sendSubmitPdu is set, it binds around this one submission and
		/// unbinds in finally, even on failure. A split message sent while disconnected therefore
		/// binds and unbinds once per part.
		/// </summary>
		private String SubmitPart (byte[] mbB, bool raw, bool detectUdh, int forceBit) {
			CheckProtocol(-1);
			bool mOnHold0 = !mIsConnected;
			try {
				if (mOnHold0 && sendSubmitPdu) {
					this.Bind(userId, password);
				}
				if (protocolMode == 0) {
					return this.SMPP34SubmitSM(mbB, forceBit);
				}
				if (protocolMode == 1) {
					return SendCommandToSubmitMessage(mbB, raw, detectUdh);
				}
			}
			finally {
				if (mOnHold0 && sendSubmitPdu) {
					Unbind();
				}
			}
			return "";
		}

		/// <summary>
		/// Bodies over 254 bytes throw 625. A single recipient whose GetAccessLevel() is 0 goes as
		/// submit_sm (4). Any other recipient set goes as submit_multi (33), with a count byte and
		/// per entry either flag 1 plus TON, NPI and address, or flag 2 plus a name.
		/// </summary>
		private String SMPP34SubmitSM (byte[] bData, int forceBit) {
			CheckProtocol(0);
			int commandId;
			if (bData.Length > 254) {
				String msg = "Message body too long: cannot be longer than " + 254 + ".";
				throw new CodedException(625, msg);
			}
			outPdu = new BinaryFrame();
			outPdu.WriteAsciiString(ServiceTypes[this.serviceTypeIndex]);
			outPdu.WriteByteValue(this.sourceTon);
			outPdu.WriteByteValue(sourceNpi);
			outPdu.WriteAsciiString(GetLocalAddress());
			if (recipients.Size() == 1 && GetRecipient(0).GetAccessLevel() == 0) {
				commandId = 4;
				outPdu.WriteByteValue(destinationTon);
				outPdu.WriteByteValue(this.destinationNpi);
				outPdu.WriteAsciiString(GetRecipient(0).GetName());
			}
			else {
				commandId = 33;
				outPdu.WriteByteValue(recipients.Size());
				for (int i = 0; i < recipients.Size(); i++) {
					if (GetRecipient(i).GetAccessLevel() == 0) {
						outPdu.WriteByteValue(1);
						outPdu.WriteByteValue(destinationTon);
						outPdu.WriteByteValue(this.destinationNpi);
						outPdu.WriteAsciiString(GetRecipient(i).GetName());
					}
					else {
						outPdu.WriteByteValue(2);
						outPdu.WriteAsciiString(GetRecipient(i).GetName());
					}
				}
			}
			outPdu.WriteByteValue(GetEsmClass(forceBit));
			outPdu.WriteByteValue(this.GetProtocolId());
			outPdu.WriteByteValue(priority);
			// destinationAddress and sourceAddress fill the two string slots after priority.
			// OnSMPPDeliver reads the same positions as scheduled delivery and validity.
			outPdu.WriteAsciiString(destinationAddress);
			outPdu.WriteAsciiString(sourceAddress);
			outPdu.AppendByte(GetRegisteredDelivery());
			outPdu.WriteBoolean(false);
			// The variable holds the data-coding byte. A value of 0 combined with packed GSM 7-bit
			// gets 0x20 ORed in, e.g. 0 becomes 0x20.
			int esmClz = this.dataCoding;
			if (esmClz == 0 && useGsm7Bit && gsm7Compression) {
				esmClz |= 0x20;
			}
			outPdu.WriteByteValue(esmClz);
			outPdu.WriteByteValue(0);
			outPdu.WriteBlock(bData);
			// The tagged split header is appended only for split method 1.
			if (splitMessageMethod == 1 && udhHeader != null && udhHeader.Length != 0) {
				outPdu.WriteBytes(udhHeader);
			}
			if (customTlv.Length > 0) {
				outPdu.WriteBytes(StringUtil2.GetLatin1Bytes(StringUtil2.Decode(8, customTlv)));
			}
			// Returns the Encode(8) text of the built frame instead of sending it. One sequence
			// number is still consumed.
			if (!sendSubmitPdu) {
				byte[] seq = outPdu.ToArray();
				StringUtil2.WriteBigEndian(seq.Length, seq, 0, 4);
				StringUtil2.WriteBigEndian(commandId, seq, 4, 4);
				StringUtil2.WriteBigEndian(sequenceNumber++, seq, 12, 4);
				return StringUtil2.ToLatin1String(StringUtil2.Encode(8, outPdu.ToArray()));
			}
			// The asynchronous form returns the sequence number used as text, e.g. "12", without
			// waiting.
			if (!synchronousSend) {
				int seq = sequenceNumber;
				SendPdu(commandId, 0, outPdu);
				return seq + "";
			}
			BinaryFrame pd = SendRequest(commandId, outPdu);
			if (pd.GetValidLength() == 0) {
				throw new CodedException(622, "Server disconnected before responding.");
			}
			lastResponse = ((PacketBuffer) pd).ReadNullTerminatedString();
			// For submit_multi, each unsuccessful entry in the reply is reported through OnStatus
			// with code 620 instead of throwing. The two skipped bytes precede the address.
			if (commandId == 33) {
				int noUnSuccess = pd.ReadByte();
				for (int k = 0; k < noUnSuccess; k++) {
					pd.ReadByte();
					pd.ReadByte();
					String addr = ((PacketBuffer) pd).ReadNullTerminatedString();
					int e1 = pd.ReadInt32Next();
					String msg = "Message submission failed for \"" + addr + "\": " + ErrToString(e1) + ".";
					OnStatus(620, msg);
				}
			}
			return lastResponse;
		}

		/// <summary>
		/// Binds automatically when not connected and unbinds in finally, all under the lock. Mode
		/// 0 sends data_sm and mode 1 sends a forced-binary text submission.
		/// </summary>
		public String SubmitData (byte[] mbB) {
			CheckProtocol(-1);
			bool mOnHold0 = false;
			lock (((AuthenticatorSettings)this).a) {
				try {
					mOnHold0 = !mIsConnected;
					if (mOnHold0) {
						this.Bind(userId, password);
					}
					if (protocolMode == 0) {
						return SMPP34Data(mbB);
					}
					if (protocolMode == 1) {
						return SendBinaryMessageUsingSMPP50(mbB);
					}
				}
				finally {
					if (mOnHold0) {
						Unbind();
					}
				}
			}
			return "";
		}

		/// <summary>
		/// The cap of 65535 bytes is checked before building. The payload goes into tagged field
		/// 1060 of a data_sm (259) to the first recipient only, and the reply's message id becomes
		/// lastResponse.
		/// </summary>
		private String SMPP34Data (byte[] mbB) {
			if (mbB.Length > 65535) {
				String msg = "Data body too long: cannot be longer than " + 65535 + ".";
				throw new CodedException(625, msg);
			}
			lock (((AuthenticatorSettings)this).a) {
				outPdu = new BinaryFrame();
				outPdu.WriteAsciiString(ServiceTypes[this.serviceTypeIndex]);
				outPdu.WriteByteValue(this.sourceTon);
				outPdu.WriteByteValue(sourceNpi);
				outPdu.WriteAsciiString(GetLocalAddress());
				outPdu.WriteByteValue(destinationTon);
				outPdu.WriteByteValue(destinationNpi);
				outPdu.WriteAsciiString(GetRecipient(0).GetName());
				outPdu.WriteByteValue(GetEsmClass());
				outPdu.AppendByte(GetRegisteredDelivery());
				outPdu.WriteByteValue(2);
				if (customTlv.Length > 0) {
					outPdu.WriteBytes(StringUtil2.GetLatin1Bytes(StringUtil2.Decode(8, customTlv)));
				}
				outPdu.WriteTagged(1060, mbB);
				BinaryFrame pd = SendRequest(259, outPdu);
				lastResponse = ((PacketBuffer) pd).ReadNullTerminatedString();
				return lastResponse;
			}
		}

		/// <summary>
		/// Mode 0 sends query_sm (3) and reads the reply's message id, a status string and two
		/// status bytes. Mode 1 needs "address:timestamp" split at the first colon, e.g.
		/// "12345:67890" gives field 21 "12345" and field 60 "67890". A missing colon, or one at
		/// position 0, throws 628. Both modes report through OnMessageStatus.
		/// </summary>
		public void QueryMessageStatus (String e) {
			CheckProtocol(-1);
			lock (((AuthenticatorSettings)this).a) {
				String mStatus = "";
				int mErrorCode = 0;
				int mERC = 0;
				if (protocolMode == 0) {
					outPdu = new BinaryFrame();
					outPdu.WriteAsciiString(e);
					outPdu.WriteByteValue(this.sourceTon);
					outPdu.WriteByteValue(sourceNpi);
					outPdu.WriteAsciiString(GetLocalAddress());
					PacketBuffer pd = SendRequest(3, outPdu);
					e = pd.ReadNullTerminatedString();
					mStatus = pd.ReadNullTerminatedString();
					mErrorCode = pd.ReadByte();
					mERC = pd.ReadByte();
				}
				else if (protocolMode == 1) {
					if (e == null || e.IndexOf(":") <= 0) {
						throw new CodedException(628, "Invalid CIMD2 message id. Format is <Destination address>:<Service centre time stamp>.");
					}
					CimdMessage pd = new CimdMessage(4, GetNewMessageId());
					int ind = e.IndexOf(":");
					pd.SetField(21, StringUtil2.Substring(e, 0, ind));
					pd.SetField(ParamServiceCentreTimestamp, StringUtil2.Substring(e, ind + 1));
					CimdMessage a = SendCommandAndRecvResp(pd, false);
					IsCommandSucceeded(a, true);
					while (a.HasNextField()) {
						int tag = a.ReadCode();
						if (tag == ParamStatusCode) {
							mErrorCode = a.ResetOffset();
						}
						else if (tag == ParamStatusErrorCode) {
							mERC = a.ResetOffset();
						}
						else if (tag == ParamDischargeTime) {
							mStatus = a.ReadStringValue();
						}
						else {
							a.SkipValue();
						}
					}
				}
				OnMessageStatus(e, mErrorCode, mERC, mStatus);
			}
		}

		/// <summary>
		/// Mode 0 sends cancel_sm (8) addressed to the first recipient and ignores the reply
		/// content. Mode 1 delegates to ProcessDeleteMessage.
		/// </summary>
		public void CancelMessage (String e) {
			CheckProtocol(-1);
			lock (((AuthenticatorSettings)this).a) {
				if (protocolMode == 0) {
					outPdu = new BinaryFrame();
					outPdu.WriteAsciiString(ServiceTypes[this.serviceTypeIndex]);
					outPdu.WriteAsciiString(e);
					outPdu.WriteByteValue(this.sourceTon);
					outPdu.WriteByteValue(sourceNpi);
					outPdu.WriteAsciiString(GetLocalAddress());
					outPdu.WriteByteValue(destinationTon);
					outPdu.WriteByteValue(this.destinationNpi);
					outPdu.WriteAsciiString(GetRecipient(0).GetName());
					SendRequest(8, outPdu);
					return;
				}
				if (protocolMode == 1) {
					ProcessDeleteMessage(e);
				}
			}
		}

		/// <summary>
		/// Only mode 0 is supported. The 255 limit is checked on character count before Latin-1
		/// encoding. The two empty strings fill the scheduled and validity slots, and the reply
		/// content is ignored.
		/// </summary>
		public void ReplaceMessage (String e, String a) {
			CheckProtocol(0);
			if (a.Length > 255) {
				String msg = "Message body too long: cannot be longer than " + 255 + ".";
				throw new CodedException(625, msg);
			}
			lock (((AuthenticatorSettings)this).a) {
				outPdu = new BinaryFrame();
				outPdu.WriteAsciiString(e);
				outPdu.WriteByteValue(this.sourceTon);
				outPdu.WriteByteValue(sourceNpi);
				outPdu.WriteAsciiString(GetLocalAddress());
				outPdu.WriteAsciiString("");
				outPdu.WriteAsciiString("");
				outPdu.AppendByte(GetRegisteredDelivery());
				outPdu.WriteBoolean(false);
				outPdu.WriteBlock(StringUtil2.GetLatin1Bytes(a));
				SendRequest(7, outPdu);
			}
		}

		/// <summary>
		/// Resets the connection target, port 2775, the mode-1 queue and the three encoding flags.
		/// Other settings keep their values.
		/// </summary>
		private void InitSMPP () {
			UH(AuthenticatorSettings.EmptyBytes);
			OnLock(10);
			this.SetHost("");
			SetPort3(2775);
			cimdQueue.Clear();
			useGsm7Bit = false;
			gsm7Compression = true;
			binaryDataCoding = true;
		}

		/// <summary>
		/// In mode 1, each byte is appended to cimdBuffer. Byte 3 closes a frame, which
		/// HandleCimdMessage may consume; otherwise it is queued. Byte 2 flushes any stray bytes
		/// before the frame start. In mode 0, a 20-byte PDU arriving as 10 + 10 bytes fills 10
		/// header bytes, then 6 more (length 20 is read), then 4 body bytes grow the buffer to 20
		/// and dispatch it.
		/// </summary>
		public override void ProcessBytes (byte[] arr, bool flag) {
			int i = 0;
			int arrLen = arr.Length;
			if (protocolMode == 1 && arrLen > 0) {
				for (i = 0; i < arrLen; i++) {
					cimdBuffer.AppendByte(arr[i]);
					if (arr[i] == 3) {
						CimdMessage cr = new CimdMessage(cimdBuffer.ToArray());
						OnPduTrace(1, cimdBuffer.ToArray(), cimdBuffer.GetLength(), cr.ReadNullTerminatedString(), cr.ToArray(), cr.ErrorMessage(), cr.ReadBoolean());
						cimdBuffer.Reset();
						if (!HandleCimdMessage(cr)) {
							cimdQueue.Put(cr);
						}
					}
					else if (arr[i] == 2) {
						ProcessPendingUnknownBytes();
					}
				}
				return;
			}
			while (arrLen > 0) {
				int len;
				if (readState == 0 && arrLen > 0) {
					len = Math.Min(headerBuffer.Length - receivedCount, arrLen);
					ArrayUtil.Copy(arr, i, headerBuffer, receivedCount, len);
					receivedCount += len;
					i += len;
					arrLen -= len;
					if (receivedCount == headerBuffer.Length) {
						int mLen = StringUtil2.GetInt(headerBuffer, 0, 4);
						// A declared length below 16 resets the machine and throws 620. The
						// remaining bytes of this chunk are not processed.
						if (mLen < headerBuffer.Length) {
							readState = 0;
							receivedCount = 0;
							throw new CodedException(620, "SMPP protocol error: invalid command length.");
						}
						pduLength = mLen;
						readBuffer = new byte[headerBuffer.Length];
						ArrayUtil.Copy(headerBuffer, 0, readBuffer, 0, receivedCount);
						readState = 1;
					}
				}
				if (readState == 1 && arrLen > 0) {
					len = Math.Min(pduLength - receivedCount, arrLen);
					if (receivedCount + len > readBuffer.Length) {
						// Doubles the buffer but never beyond pduLength, so the final array is
						// exactly the PDU size.
						byte[] grown = new byte[Math.Min(pduLength, Math.Max(readBuffer.Length * 2, receivedCount + len))];
						ArrayUtil.Copy(readBuffer, 0, grown, 0, receivedCount);
						readBuffer = grown;
					}
					ArrayUtil.Copy(arr, i, readBuffer, receivedCount, len);
					receivedCount += len;
					i += len;
					arrLen -= len;
				}
				if (readState == 1 && receivedCount == pduLength) {
					readState = 2;
				}
				if (readState == 2) {
					int mLen = StringUtil2.GetInt(readBuffer, 0, 4);
					lastCommandId = StringUtil2.GetInt(readBuffer, 4, 4);
					lastCommandStatus = StringUtil2.GetInt(readBuffer, 8, 4);
					int seq = StringUtil2.GetInt(readBuffer, 12, 4);
					String cmdStr = CmdToString(lastCommandId);
					String statusStr = ErrToString(lastCommandStatus);
					OnPduTrace(1, readBuffer, mLen, lastCommandId, cmdStr, statusStr, seq);
					try {
						// A nonzero status is recorded only through SetPendingError, and the
						// response fields are left unchanged.
						if (lastCommandStatus != 0) {
							String msg = "SMPP protocol error: " + ErrToString(lastCommandStatus) + ".";
							SetPendingError(new CodedException(620, msg));
						}
						else if (mIsWaitingResponse && lastCommandId == expectedResponseId && seq == sequenceNumber - 1) {
							lastResponseSequence = seq;
							responseBuffer = StringUtil2.CloneBytes(readBuffer);
							Platform.PulseAll(((AuthenticatorSettings)this).a);
						}
						else if (lastCommandId == 5) {
							int savedEsmClass = GetEsmClass();
							try {
								int e = OnSMPPDeliver(readBuffer);
								outPdu = new BinaryFrame();
								outPdu.WriteByteValue(0);
								if (messageInError != 0 || e != 0) {
									int status = this.messageInError;
									messageInError = 0;
									if (status == 0) {
										status = e;
									}
									WritePdu(5 | ResponseFlag, seq, status, outPdu);
								}
								else {
									WritePdu(5 | ResponseFlag, seq, 0, outPdu);
								}
								SetPendingError(null);
							}
							finally {
								SetEsmClass(savedEsmClass);
							}
						}
						else if (lastCommandId == 21) {
							WritePdu(21 | ResponseFlag, seq, 0, null);
						}
						else {
							// Any other PDU is stored as a response without checking its id,
							// though mIsWaitingResponse is left as it is.
							lastResponseSequence = seq;
							responseBuffer = StringUtil2.CloneBytes(readBuffer);
						}
					}
					catch (CodedException fe) {
						SetPendingError(fe);
					}
					// Runs after every dispatch, including failures caught above, so the next
					// bytes start a new header.
					readState = 0;
					receivedCount = 0;
				}
			}
		}

		/// <summary>
		/// Reads the fields in deliver_sm order. Data-coding bit 2 means binary, bit 3 UTF-16BE,
		/// and anything else is decoded through the GSM table. A 6-byte concatenation header (5, 0,
		/// 3, ref, total, seq) is parsed only when the received esm class gives GSM features 1, and
		/// without that header the message text is not updated. Trailing tags may supply a payload
		/// (1060, used only if the text is empty), a receipted id (30) and part numbers (524, 526,
		/// 527).
		/// </summary>
		private int OnSMPPDeliver (byte[] b) {
			BinaryFrame mInB = new BinaryFrame(b);
			msgInServiceType = ((PacketBuffer) mInB).ReadNullTerminatedString();
			msgInSourceTon = mInB.ReadByte();
			msgInSourceNpi = mInB.ReadByte();
			msgInSourceAddress = ((PacketBuffer) mInB).ReadNullTerminatedString();
			msgInDestinationTon = mInB.ReadByte();
			msgInDestinationNpi = mInB.ReadByte();
			msgInDestinationAddress = ((PacketBuffer) mInB).ReadNullTerminatedString();
			msgInEsmClass = mInB.ReadByte();
			msgInProtocolId = mInB.ReadByte();
			msgInPriority = mInB.ReadByte();
			msgInScheduledDelivery = ((PacketBuffer) mInB).ReadNullTerminatedString();
			msgInValidityPeriod = ((PacketBuffer) mInB).ReadNullTerminatedString();
			msgInRegisteredDelivery = mInB.ReadByte();
			msgInReplaceIfPresent = mInB.ReadBoolean();
			msgInDataCoding = mInB.ReadByte();
			msgInSmDefaultMsgId = mInB.ReadByte();
			bool isBinary = (4 & msgInDataCoding) == 4;
			bool is16b = (8 & msgInDataCoding) == 8;
			bool isWin1252 = (32 & msgInDataCoding) == 32 && msgInDataCoding >> 7 == 0;
			SetEsmClass(msgInEsmClass);
			int partSeq = 0;
			int partTotal = 0;
			int partRef = 0;
			byte[] body = mInB.ReadPrefixedBytes();
			if (gsmFeatures == 1) {
				if (body != null && body.Length >= 6 && body[0] == 5 && body[1] == 0 && body[2] == 3) {
					partRef = body[3];
					partTotal = body[4];
					partSeq = body[5];
					if (isBinary) {
						msgInMessage = StringUtil2.ToLatin1String(body, 6, body.Length - 6);
					}
					else if (is16b) {
						msgInMessage = StringUtil2.GetString(body, 6, body.Length - 6, "UTF-16BE");
					}
					else {
						msgInMessage = DecodeGsm7(body, 6, body.Length - 6, 0, isWin1252);
					}
				}
			}
			else {
				if (isBinary) {
					msgInMessage = StringUtil2.ToLatin1String(body, 0, body.Length);
				}
				else if (is16b) {
					msgInMessage = StringUtil2.GetString(body, 0, body.Length, "UTF-16BE");
				}
				else {
					msgInMessage = DecodeGsm7(body, 0, body.Length, 0, isWin1252);
				}
			}
			while (mInB.ReadNullTerminatedString()) {
				short tag = mInB.ReadInt16Next();
				short len = mInB.ReadInt16Next();
				if (msgInMessage.Length == 0 && tag == 1060) {
					msgInMessage = StringUtil2.ToLatin1String(mInB.ReadExactBytes(len));
				}
				else if (tag == 30) {
					msgInReceiptedMessageId = StringUtil2.ToLatin1String(mInB.ReadExactBytes(len));
				}
				else if (tag == 524) {
					partRef = mInB.ReadInt16Next();
				}
				else if (tag == 527) {
					partSeq = mInB.ReadByte();
				}
				else if (tag == 526) {
					partTotal = mInB.ReadByte();
				}
				else {
					mInB.SkipBytes(len);
				}
			}
			// The listener receives this one-element array and may change the code that
			// ProcessBytes sends back. It starts at 254 when o is non-null.
			int[] errCode = new int[1];
			if (base.o != null) {
				errCode[0] = 254;
			}
			this.OnSubmitResponse(msgInSourceAddress, msgInScheduledDelivery, msgInValidityPeriod, msgInMessage, partSeq, partTotal, partRef, msgInDestinationAddress, errCode);
			return errCode[0];
		}

		/// <summary>
		/// Forwards l, p and m; the error argument is not passed on.
		/// </summary>
		public override void OnDeliverSm (String l, int p, String m, String error) {
			if (listener != null) {
				listener.Ch(l, p, m);
			}
		}

		/// <summary>
		/// Notifies only while mIsConnected is true, which is why Bind sets it before calling this.
		/// </summary>
		public override void OnBound (int errcode, String a) {
			if (listener != null && mIsConnected) {
				listener.VV(errcode, a);
			}
		}

		/// <summary>
		/// Clears the connected flag before notifying, so the listener already sees the
		/// disconnected state.
		/// </summary>
		public override void OnDisconnected (int errcode, String a) {
			mIsConnected = false;
			if (listener != null) {
				listener.Va(errcode, a);
			}
		}

		public override void OnIdle () {
			if (listener != null) {
				listener.Ch();
			}
		}

		public override void OnStatus (int e, String a) {
			if (listener != null) {
				listener.Vl(e, a);
			}
		}

		/// <summary>
		/// rcv is 0 for frames sent and 1 for frames received, at every call site in this class.
		/// </summary>
		public void OnPduTrace (int rcv, byte[] b, int packetLen, int command, String commandText, String statusText, int sequence) {
			if (listener != null) {
				listener.R(rcv, b, packetLen, command, commandText, statusText, sequence);
			}
		}

		/// <summary>
		/// Called for incoming deliveries in both modes. The e array lets the listener choose the
		/// status of the reply.
		/// </summary>
		public void OnSubmitResponse (String origAdd, String a1, String a2, String smppMessage, int seqno, int size, int reference, String to, int[] e) {
			if (listener != null) {
				listener.T(origAdd, a1, a2, smppMessage, seqno, size, reference, to, e);
			}
		}

		public void OnMessageStatus (String id, int code, int errorCode, String status) {
			if (listener != null) {
				listener.DD(id, code, errorCode, status);
			}
		}

		/// <summary>
		/// With a banner set, calls Td and then keeps calling Tc until the banner bytes appear in
		/// cimdBuffer. The queue is cleared so earlier frames cannot be taken for the login reply.
		/// Login sends user, password and sub-address as fields 10, 11 and 12.
		/// </summary>
		private void SMPP50Conn () {
			CheckProtocol(1);
			if (waitForBanner != null && waitForBanner.Length > 0) {
				Td();
				while (cimdBuffer.IndexOfAll(StringUtil2.GetLatin1Bytes(waitForBanner)) < 0) {
					Tc();
				}
			}
			cimdQueue.Clear();
			CimdMessage pd = new CimdMessage(1, GetNewMessageId());
			pd.SetField(10, userId);
			pd.SetField(11, password);
			pd.ReadBytesAt(12, this.subAddress);
			IsCommandSucceeded(SendCommandAndRecvResp(pd, false), true);
		}

		/// <summary>
		/// A missing reply throws 620. When checkError is set, an error frame also throws 620 with
		/// its code and text.
		/// </summary>
		private void IsCommandSucceeded (CimdMessage pd, bool checkError) {
			((AuthenticatorSettings)this).y();
			if (pd == null) {
				throw new CodedException(620, "No response from server.");
			}
			if (checkError && pd.HasError()) {
				throw new CodedException(620, pd.Reset() + ": " + pd.ErrorMessage());
			}
		}

		/// <summary>
		/// Logout tolerates a disconnect, and a null reply is accepted without checks.
		/// </summary>
		private void SMPP50FinishSession () {
			CheckProtocol(1);
			CimdMessage pd = SendCommandAndRecvResp(2, true);
			if (pd != null) {
				IsCommandSucceeded(pd, true);
			}
		}

		private void CimdAlive () {
			CheckProtocol(1);
			IsCommandSucceeded(SendCommandAndRecvResp(OpAlive, false), true);
		}

		/// <summary>
		/// Adds one field 21 per recipient whose GetAccessLevel() is 0, and skips the others.
		/// Header detection treats byte 0 as the header length and walks the elements. For 05 00 03
		/// r t s, j goes 1 to 2, then 2+3+1 = 6, which ends the walk; j-- gives 5, equal to byte 0,
		/// so a header is found.
		/// </summary>
		private String SendCommandToSubmitMessage (byte[] encText, bool asBinary, bool detectUdh) {
			CheckProtocol(1);
			CimdMessage pd = new CimdMessage(3, GetNewMessageId());
			if (GetLocalAddress() != null && GetLocalAddress().Length > 0) {
				pd.SetField(23, GetLocalAddress());
			}
			for (int i = 0; i < recipients.Size(); i++) {
				if (GetRecipient(i).GetAccessLevel() == 0) {
					pd.SetField(21, GetRecipient(i).GetName());
				}
			}
			pd.ReadBytesAt(52, this.GetProtocolId());
			WritePriority(pd);
			WriteDestinationAddress(pd);
			WriteSourceAddress(pd);
			pd.ReadBytesAt(ParamStatusReportRequest, this.statusReportRequest);
			byte[] sendTxt = null;
			bool hasUdh = false;
			if (detectUdh && encText.Length > encText[0] && encText[0] > 0) {
				int j = 1;
				while (j < encText[0]) {
					j++;
					j += encText[j] + 1;
				}
				j--;
				hasUdh = j >= 2 && j == encText[0];
			}
			// The detected header, including its length byte, goes into field 32 and the rest
			// becomes the text. In a concatenation element (id 0), more-messages is 1 when the
			// total and sequence bytes are equal, e.g. part 3 of 3, and 0 otherwise.
			if (hasUdh && encText.Length > encText[0]) {
				byte[] udhdr = new byte[encText[0] + 1];
				Platform.CopyBytes(encText, 0, udhdr, 0, udhdr.Length);
				sendTxt = new byte[encText.Length - udhdr.Length];
				Platform.CopyBytes(encText, udhdr.Length, sendTxt, 0, sendTxt.Length);
				pd.WriteField(32, StringUtil2.Encode(8, udhdr));
				// Steps over each element by its length byte plus one, then one more for the next
				// id.
				for (int j = 1; j < udhdr.Length; j += udhdr[j + 1] + 1, j++) {
					if (udhdr[j] == 0) {
						pd.ReadBytesAt(ParamMoreMessages, udhdr[j + 3] == udhdr[j + 4] ? 1 : 0);
						break;
					}
				}
			}
			else {
				sendTxt = encText;
			}
			// A nonzero data coding adds field 30 and replaces the caller's binary choice with
			// binaryDataCoding.
			if (this.dataCoding != 0) {
				pd.ReadBytesAt(ParamDataCodingScheme, this.dataCoding);
				asBinary = binaryDataCoding;
			}
			if (asBinary) {
				pd.WriteField(ParamUserDataBinary, StringUtil2.Encode(8, sendTxt));
			}
			else {
				pd.WriteField(33, sendTxt);
			}
			if (customTlv.Length > 0) {
				pd.WriteBytes(StringUtil2.GetLatin1Bytes(StringUtil2.Decode(8, customTlv)));
			}
			if (!sendSubmitPdu) {
				return StringUtil2.ToLatin1String(StringUtil2.Encode(8, ((PacketBuffer) pd).ToArray()));
			}
			// Returns as text the value pd.ReadBoolean() yields, the same value used as the
			// sequence in traces, and does not wait for a reply.
			if (!synchronousSend) {
				int seqNum = pd.ReadBoolean();
				SendWOWaitingCommand(pd);
				return seqNum + "";
			}
			// Per-address errors are read from the reply fields rather than thrown. Each address
			// 21 is followed either by error 900, which is reported through OnStatus, or by
			// timestamp 60, which is appended as "address:timestamp ". An error with no address
			// throws 620. The trimmed result has the same form QueryMessageStatus and
			// ProcessDeleteMessage accept.
			CimdMessage a = SendCommandAndRecvResp(pd, false);
			IsCommandSucceeded(a, false);
			lastResponse = "";
			while (a.HasNextField()) {
				int tag = a.ReadCode();
				if (tag == 21) {
					String address = a.ReadStringValue();
					tag = a.ReadCode();
					if (tag == ParamErrorCode) {
						String msg = "Message submission failed for \"" + address + "\": " + CimdMessage.ErrorDescription(a.ResetOffset()) + ".";
						OnStatus(620, msg);
					}
					else if (tag == ParamServiceCentreTimestamp) {
						lastResponse = lastResponse + address + ":" + a.ReadStringValue() + " ";
					}
					else {
						a.SkipValue();
					}
				}
				else {
					if (tag == ParamErrorCode) {
						throw new CodedException(620, a.Reset() + ": " + a.ErrorMessage());
					}
					a.SkipValue();
				}
			}
			if (lastResponse.Length > 0) {
				lastResponse = lastResponse.Trim();
			}
			return lastResponse;
		}

		/// <summary>
		/// Sends destinationAddress as first-delivery time: three characters or fewer go as field
		/// 53, longer values as field 54, and empty sends nothing. For example, "24" is sent as
		/// field 53.
		/// </summary>
		private void WriteDestinationAddress (CimdMessage pd) {
			if (GetDestinationAddress() == null || GetDestinationAddress().Length <= 0) {
				return;
			}
			if (GetDestinationAddress().Length <= 3) {
				pd.SetField(ParamFirstDeliveryRelative, GetDestinationAddress());
				return;
			}
			pd.SetField(ParamFirstDeliveryAbsolute, GetDestinationAddress());
		}

		/// <summary>
		/// Sends sourceAddress as validity: three characters or fewer go as field 50, longer values
		/// as field 51, and empty sends nothing.
		/// </summary>
		private void WriteSourceAddress (CimdMessage pd) {
			if (GetSourceAddress() == null || GetSourceAddress().Length <= 0) {
				return;
			}
			if (GetSourceAddress().Length <= 3) {
				pd.SetField(ParamValidityRelative, GetSourceAddress());
				return;
			}
			pd.SetField(ParamValidityAbsolute, GetSourceAddress());
		}

		/// <summary>
		/// Maps priority 0, 2 and 3 to field values 9, 3 and 1. Priority 1 adds no field.
		/// </summary>
		private void WritePriority (CimdMessage pd) {
			switch (GetPriority()) {
			case 0:
				pd.ReadBytesAt(ParamPriority, 9);
				break;
			case 2:
				pd.ReadBytesAt(ParamPriority, 3);
				break;
			case 3:
				pd.ReadBytesAt(ParamPriority, 1);
				break;
			}
		}

		/// <summary>
		/// Temporarily forces data coding 245 and synchronous sending, then restores both in
		/// finally even when the submission throws. With the nonzero coding,
		/// SendCommandToSubmitMessage lets binaryDataCoding choose between field 34 and field 33.
		/// </summary>
		private String SendBinaryMessageUsingSMPP50 (byte[] mbB) {
			int savedDataCoding = this.dataCoding;
			bool savedSynchronous = synchronousSend;
			try {
				this.dataCoding = 245;
				synchronousSend = true;
				return SubmitBytes(mbB, true, true);
			}
			finally {
				this.dataCoding = savedDataCoding;
				synchronousSend = savedSynchronous;
			}
		}

		/// <summary>
		/// An empty or null id sends cancel mode 1. "address:timestamp" with the colon after
		/// position 0 sends mode 2 with both parts. Anything else, including ":x", sends mode 0
		/// with the whole string as the address.
		/// </summary>
		private void ProcessDeleteMessage (String e) {
			CimdMessage pd = new CimdMessage(6, GetNewMessageId());
			if (e == null || e.Length <= 0) {
				pd.ReadBytesAt(ParamCancelMode, 1);
			}
			else if (e.IndexOf(":") > 0) {
				pd.ReadBytesAt(ParamCancelMode, 2);
				int ind = e.IndexOf(":");
				pd.SetField(21, StringUtil2.Substring(e, 0, ind));
				pd.SetField(ParamServiceCentreTimestamp, StringUtil2.Substring(e, ind + 1));
			}
			else {
				pd.ReadBytesAt(ParamCancelMode, 0);
				pd.SetField(21, e);
			}
			IsCommandSucceeded(SendCommandAndRecvResp(pd, false), true);
		}

		/// <summary>
		/// Appends the raw bytes to a fresh frame. Synchronous sending waits, tolerating a
		/// disconnect only for command 2, and returns the reply's bytes. Asynchronous sending, or
		/// no reply, returns EmptyBytes.
		/// </summary>
		private byte[] SendCommand (int c, byte[] b) {
			CimdMessage pd = new CimdMessage(c, GetNewMessageId());
			if (b != null) {
				pd.WriteRaw(b);
			}
			if (synchronousSend) {
				CimdMessage a = SendCommandAndRecvResp(pd, c == 2);
				if (a != null) {
					return ((PacketBuffer) a).ToArray();
				}
			}
			else {
				SendWOWaitingCommand(pd);
			}
			return AuthenticatorSettings.EmptyBytes;
		}

		private CimdMessage SendCommandAndRecvResp (int c, bool b) {
			return SendCommandAndRecvResp(new CimdMessage(c, GetNewMessageId()), b);
		}

		/// <summary>
		/// The waiting flag is set before sending. Frames that do not match are passed to
		/// HandleCimdMessage, whose result is ignored here, so unhandled ones are dropped. A
		/// general-error or nack frame clears the flag, so the loop ends and returns that frame.
		/// The finally block clears the flag and wakes other waiters.
		/// </summary>
		private CimdMessage SendCommandAndRecvResp (CimdMessage a, bool ignoreDisconnect) {
			mIsWaitingResponse = true;
			CimdMessage pd = null;
			this.GetDate();
			SendWOWaitingCommand(a);
			lock (((AuthenticatorSettings)this).a) {
				try {
					while (mIsWaitingResponse) {
						pd = WaitForCimdMessage(ignoreDisconnect);
						if (pd != null) {
							if (a.MatchesResponse(pd)) {
								break;
							}
							HandleCimdMessage(pd);
						}
					}
				}
				finally {
					mIsWaitingResponse = false;
					Platform.PulseAll(((AuthenticatorSettings)this).a);
				}
			}
			return pd;
		}

		/// <summary>
		/// The checksum must be written before the frame is serialised. Stray buffered input is
		/// flushed to the trace before the outgoing frame is traced and written.
		/// </summary>
		private void SendWOWaitingCommand (CimdMessage a) {
			a.WriteChecksum();
			byte[] b = ((PacketBuffer) a).ToArray();
			ProcessPendingUnknownBytes();
			OnPduTrace(0, b, b.Length, a.ReadNullTerminatedString(), a.ToArray(), a.ErrorMessage(), a.ReadBoolean());
			O(b, 2);
		}

		/// <summary>
		/// When the buffer holds more than one byte and does not start with byte 2, everything
		/// before the first 2 (or all of it) is traced as "Other Data" and removed. For example,
		/// "xy" followed by 2 leaves just the 2.
		/// </summary>
		private void ProcessPendingUnknownBytes () {
			if (cimdBuffer.GetLength() > 1 && cimdBuffer.ByteAt(0) != 2) {
				int indOfStx = 0;
				for (; indOfStx < cimdBuffer.GetLength(); indOfStx++) {
					if (cimdBuffer.ByteAt(indOfStx) == 2) {
						break;
					}
				}
				OnPduTrace(1, cimdBuffer.GetRange(0, indOfStx), indOfStx, -1, "Other Data", "", -1);
				cimdBuffer.RemoveRange(0, indOfStx);
			}
		}

		/// <summary>
		/// Keeps calling Tc until a frame is queued, then removes and returns the oldest one. A
		/// dropped link returns null when dontRaiseEx is set and throws 622 otherwise.
		/// </summary>
		private CimdMessage WaitForCimdMessage (bool dontRaiseEx) {
			lock (((AuthenticatorSettings)this).a) {
				while (cimdQueue.Size() == 0) {
					Tc();
					if (!base.GetSourceAddress()) {
						if (dontRaiseEx) {
							mIsWaitingResponse = false;
							return null;
						}
						throw new CodedException(622, "Server disconnected before responding.");
					}
				}
				try {
					return (CimdMessage) cimdQueue.Get(0);
				}
				finally {
					cimdQueue.RemoveAt(0);
				}
			}
		}

		/// <summary>
		/// Consumes error (98), nack (99), delivery (20), status report (23) and alive (40) frames
		/// and returns true. Every other type returns false so the caller queues it as a possible
		/// reply. Error and nack frames also end any pending wait.
		/// </summary>
		private bool HandleCimdMessage (CimdMessage message) {
			CimdMessage pd = null;
			int a = message.ReadNullTerminatedString();
			switch (a) {
			case 98:
				mIsWaitingResponse = false;
				SetPendingError(new CodedException(620, message.Reset() + ": " + message.ErrorMessage()));
				break;
			case 99:
				mIsWaitingResponse = false;
				SetPendingError(new CodedException(620, "Nack error: " + message.ReadStringValue()));
				break;
			case 20: {
				int partSeq = 0;
				int partTotal = 0;
				int partRef = 0;
				msgInDataCoding = 0;
				byte[] binaryText = null;
				// Only the last four header bytes are checked, so a concatenation element must
				// come last: the byte 3, then reference, total and sequence.
				while (message.HasNextField()) {
					int tag = message.ReadCode();
					if (tag == 21) {
						msgInDestinationAddress = message.ReadStringValue();
					}
					else if (tag == 23) {
						msgInSourceAddress = message.ReadStringValue();
					}
					else if (tag == ParamServiceCentreTimestamp) {
						msgInTimestamp = message.ReadStringValue();
					}
					else if (tag == 32) {
						byte[] udh = message.ReadBinaryValue();
						if (udh != null && udh.Length >= 6 && udh[udh.Length - 4] == 3) {
							partRef = udh[udh.Length - 3];
							partTotal = udh[udh.Length - 2];
							partSeq = udh[udh.Length - 1];
						}
					}
					else if (tag == 33) {
						msgInMessage = message.ReadStringValue();
					}
					else if (tag == ParamUserDataBinary) {
						binaryText = message.ReadBinaryValue();
					}
					else if (tag == 52) {
						msgInProtocolId = (byte) message.ResetOffset();
					}
					else if (tag == ParamDataCodingScheme) {
						msgInDataCoding = (byte) message.ResetOffset();
					}
					else {
						message.SkipValue();
					}
				}
				// Binary user data replaces any text field. Data coding 8 decodes it as UTF-16,
				// and any other value as Latin-1.
				if (binaryText != null) {
					if (msgInDataCoding == 8) {
						msgInMessage = StringUtil2.GetString(binaryText, "UTF-16");
					}
					else {
						msgInMessage = StringUtil2.ToLatin1String(binaryText);
					}
				}
				int[] errCode = new int[1];
				this.OnSubmitResponse(msgInSourceAddress, "", "", msgInMessage, partSeq, partTotal, partRef, msgInDestinationAddress, errCode);
				pd = message.CreateResponse();
				// As in mode 0, messageInError takes precedence over the listener's code, and the
				// code is sent back in field 900.
				if (messageInError != 0 || errCode[0] != 0) {
					int code = this.messageInError;
					messageInError = 0;
					if (code == 0) {
						code = errCode[0];
					}
					pd.ReadBytesAt(ParamErrorCode, code);
				}
				SendWOWaitingCommand(pd);
				break;
			}
			case 23: {
				String status = "";
				int statusCode = 0;
				int statusErrorCode = 0;
				String id = "";
				// Each address adds " address" and each timestamp ":timestamp", so one report
				// yields an id such as "12345:67890" after trimming, the same form
				// QueryMessageStatus accepts.
				while (message.HasNextField()) {
					int tag = message.ReadCode();
					if (tag == 21) {
						id = id + " " + message.ReadStringValue();
					}
					else if (tag == ParamServiceCentreTimestamp) {
						id = id + ":" + message.ReadStringValue();
					}
					else if (tag == ParamStatusCode) {
						statusCode = message.ResetOffset();
					}
					else if (tag == ParamStatusErrorCode) {
						statusErrorCode = message.ResetOffset();
					}
					else if (tag == ParamDischargeTime) {
						status = message.ReadStringValue();
					}
					else {
						message.SkipValue();
					}
				}
				OnMessageStatus(id.Trim(), statusCode, statusErrorCode, status);
				pd = message.CreateResponse();
				if (messageInError != 0) {
					pd.ReadBytesAt(ParamErrorCode, messageInError);
					messageInError = 0;
				}
				SendWOWaitingCommand(pd);
				break;
			}
			case 40:
				pd = message.CreateResponse();
				SendWOWaitingCommand(pd);
				break;
			default:
				return false;
			}
			return true;
		}

		/// <summary>
		/// Yields odd numbers 1..255: counter 1 gives 1, 2 gives 3, 128 gives 255, and 129 resets
		/// to 1. It advances the same counter as the PDU path.
		/// </summary>
		private int GetNewMessageId () {
			if (sequenceNumber > 128 || sequenceNumber < 1) {
				sequenceNumber = 1;
			}
			return sequenceNumber++ * 2 - 1;
		}

		/// <summary>
		/// fromIdent -1 checks only that protocolMode lies in -1..1. Any other fromIdent requires
		/// that exact mode and otherwise throws 626.
		/// </summary>
		private void CheckProtocol (int fromIdent) {
			if (protocolMode < -1 || protocolMode >= 2) {
				throw new CodedException(626, "Invalid protocol.");
			}
			if (fromIdent == -1) {
				return;
			}
			if (protocolMode != fromIdent) {
				throw new CodedException(626, "This feature is not supported for current protocol.");
			}
		}

		private int GetEsmClass () {
			return GetEsmClass(0);
		}

		/// <summary>
		/// A positive argument replaces the stored GSM features. For example, mode 3, type 1 (mask
		/// 4), ANSI 0 and GSM 1 give 3|4|0|64 = 71.
		/// </summary>
		private int GetEsmClass (int overwriteGsmSpecFeats) {
			int gsmSpecificFeatures = overwriteGsmSpecFeats > 0 ? overwriteGsmSpecFeats : gsmFeatures;
			return messageMode | MessageTypeMasks[this.messageType] | this.ansiFeatures << 3 | gsmSpecificFeatures << 6;
		}

		/// <summary>
		/// Inverse of GetEsmClass: 71 gives GSM 1, ANSI 0, type 1 and mode 3. When bits 2 and 5
		/// match no mask, e.g. both set, messageType keeps its old value.
		/// </summary>
		private void SetEsmClass (int id) {
			gsmFeatures = (id & 0xC0) >> 6;
			this.ansiFeatures = (id & 24) >> 3;
			int mType = id & 36;
			for (int i = 0; i < MessageTypeMasks.Length; i++) {
				if (mType == MessageTypeMasks[i]) {
					this.messageType = i;
					break;
				}
			}
			messageMode = id & 0x3;
		}

		private byte GetRegisteredDelivery () {
			// Example: mcReceipt 1, smeAcknowledgement 2 and intermediate notification on give 1 |
			// 8 | 16 = 25.
			return (byte) ((byte) ((byte) (mcReceipt & 0x3) | (byte) ((smeAcknowledgement & 0x3) << 2)) | (byte) ((intermediateNotification ? 1 : 0) << 4));
		}

		/// <summary>
		/// Maps a status code to text for traces and error messages. Codes not listed get a generic
		/// description.
		/// </summary>
		private String ErrToString (int err) {
			switch (err) {
			case 0:
				return "no error";
			case 1:
				return "message length is invalid";
			case 2:
				return "command length is invalid";
			case 3:
				return "command id is invalid";
			case 4:
				return "invalid bind status";
			case 5:
				return "already bound";
			case 6:
				return "invalid priority value";
			case 7:
				return "invalid registered delivery value";
			case 8:
				return "MC error (system unavailable)";
			case 10:
				return "invalid source address";
			case 11:
				return "invalid destination address";
			case 12:
				return "invalid message id";
			case 13:
				return "bind operation failed";
			case 14:
				return "invalid password";
			case 15:
				return "invalid user id";
			case 17:
				return "cancel operation failed";
			case 19:
				return "replace operation failed";
			case 20:
				return "message queue full";
			case 21:
				return "invalid service type";
			case 51:
				return "invalid number of recipients";
			case 52:
				return "invalid distribution list name";
			case 64:
				return "invalid recipient type";
			case 66:
				return "submit with replace option invalid";
			case 67:
				return "invalid esm class";
			case 68:
				return "cannot submit to distribution list";
			case 69:
				return "submit operation failed";
			case 72:
				return "invalid source TON (Type Of Number)";
			case 73:
				return "invalid source NPI (Numbering Plan Indicator)";
			case 80:
				return "invalid destination TON (Type Of Number)";
			case 81:
				return "invalid destination NPI (Numbering Plan Indicator)";
			case 83:
				return "invalid system type";
			case 84:
				return "invalid replace if present value";
			case 85:
				return "invalid number of messages";
			case 88:
				return "message throttled (exceeded message limit)";
			case 97:
				return "invalid scheduled delivery value";
			case 98:
				return "invalid expiration date";
			case 99:
				return "invalid message id";
			case 100:
				return "receiver temporary application error (retry message)";
			case 101:
				return "receiver permanent application error (do not retry message)";
			case 102:
				return "receiver reject errpr (message rejected)";
			case 103:
				return "query operation failed";
			case 192:
				return "error in TLV options";
			case 193:
				return "TLV not allowed for this PDU";
			case 194:
				return "invalid TLV length";
			case 195:
				return "missing an expected TLV";
			case 196:
				return "invalid TLV value";
			case 254:
				return "delivery failure";
			case 255:
				return "unknown error";
			case 256:
				return "unauthorized use of service type";
			case 257:
				return "operation prohibited due to use";
			case 258:
				return "service type unavailable";
			case 259:
				return "service type denied due to use";
			case 260:
				return "invalid data coding scheme";
			case 261:
				return "invalid source address sub unit";
			case 262:
				return "invalid destination address sub unit";
			case 263:
				return "invalid broadcast frequency interval";
			case 264:
				return "invalid broadcast alias name";
			case 265:
				return "invalid broadcast area format";
			case 266:
				return "invalid number of broadcast areas";
			case 267:
				return "invalid broadcast content type";
			case 268:
				return "invalid broadcast message class";
			case 269:
				return "broadcast operation failed";
			case 270:
				return "query broadcast operation failed";
			case 271:
				return "cancel broadcast operation failed";
			}
			return "no error description available";
		}

		/// <summary>
		/// Strips bit 31 before the lookup and appends " Response" when it was set. For example,
		/// 0x80000004 becomes "Submit SM Response".
		/// </summary>
		private String CmdToString (int id) {
			String cmd = "";
			bool isResp = (id & ResponseFlag) == ResponseFlag;
			if (isResp) {
				id &= int.MaxValue;
			}
			switch (id) {
			case 0:
				cmd = "" + "No Operation";
				break;
			case 1:
				cmd = "Bind As Receiver";
				break;
			case 2:
				cmd = "" + "Bind As Transmitter";
				break;
			case 3:
				cmd = "" + "Query SM";
				break;
			case 4:
				cmd = "" + "Submit SM";
				break;
			case 5:
				cmd = "" + "Deliver SM";
				break;
			case 6:
				cmd = "" + "Unbind";
				break;
			case 7:
				cmd = "" + "Replace SM";
				break;
			case 8:
				cmd = "" + "Cancel SM";
				break;
			case 9:
				cmd = "" + "Bind As Transceiver";
				break;
			case 21:
				cmd = "" + "Enquire Link";
				break;
			case 33:
				cmd = "" + "Submit Multi";
				break;
			case 259:
				cmd = "" + "Data SM";
				break;
			default:
				cmd = "" + "Unrecognized command";
				break;
			}
			if (isResp) {
				cmd += " Response";
			}
			return cmd;
		}
	}

}
