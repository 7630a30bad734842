/*
 * Defines the numeric vocabulary of the TDS wire protocol in one partial class: packet types and
 * status bits, header and packet sizes, token tags, login and pre-login option codes, data type
 * codes, done-status bits and stored procedure ids. There are no methods. All but a few members
 * are compile-time constants. The static version fields and the static byte arrays are the only
 * members that hold shared run-time state. Groups whose values are powers of two act as bit flags
 * to be combined with OR and tested with AND, while the other groups are codes compared for
 * equality. Several byte values appear under more than one name in different groups.
 */
using System;

namespace TDS.Core
{
    public partial class TDSProtocol
    {
        /// <summary>
        /// Status of the stream mode (netlibrary specific)
        /// </summary>
        public const short TDS_BUF_LOGIN = 0x02;
        /// <summary>
        /// These three are codes compared for equality, not bit flags: 0x0D | 0x02 equals 0x0F, so
        /// a mask test for TDS_BUF_LOGIN would also match TDS_BUF_NORMAL.
        /// </summary>
        public const short TDS_BUF_LOGOUT = 0x0D;
        public const short TDS_BUF_NORMAL = 0x0F;

        /// <summary>
        /// These are static long fields rather than const, so any code can reassign them at run
        /// time and every reader sees the change. The leading byte runs 0x70, 0x71, 0x72, 0x73,
        /// 0x74 down the list.
        /// </summary>
        public static long TDS_VERSION_SQLSVR_70 = 0x70000000; //BigEndian
        public static long TDS_VERSION_SQLSVR_2000 = 0x71000001; //BigEndian
        /// <summary>
        /// This differs from TDS_VERSION_SQLSVR_2000 only in the lowest byte, 0x00 against 0x01.
        /// </summary>
        public static long TDS_VERSION_SQLSVR_2000_SP1 = 0x71000000;
        public static long TDS_VERSION_SQLSVR_2005 = 0x72090002;
        public static long TDS_VERSION_SQLSVR_2008 = 0x730B0003;
        public static long TDS_VERSION_SQLSVR_2008_R2 = 0x730B0003;
        public static long TDS_VERSION_SQLSVR_2012 = 0x74000004;

        /// <summary>
        /// Size of a TDS Packet Header in bytes
        /// </summary>
        public const short PACKET_HEADER_SIZE = 8;
        /// <summary>
        /// Default size of a TDS Packet in bytes
        /// </summary>
        public const short PACKET_SIZE_DEFAULT = 4096;

        #region Flags
        /// <summary>
        /// FeatureExt feature id for federated authentication
        /// </summary>
        public const byte TDS_FEATURE_EXT_FEDAUTH = 0x02;
        /// <summary>
        /// Library codes are matched whole against a single value. The three values are 0x01, 0x02
        /// and the separate 0x7F.
        /// </summary>
        public const int TDS_FEDAUTH_LIBRARY_SECURITYTOKEN = 0x01;


        /// <summary>
        /// Federated authentication using ADAL (Active Directory Authentication Library)
        /// </summary>
        public const int TDS_FEDAUTH_LIBRARY_ADAL = 0x02;
        public const int TDS_FEDAUTH_LIBRARY_RESERVED = 0x7F;

        /// <summary>
        /// Workflow codes 1 to 3 are stored as bytes and are distinct values, not combinable bits.
        /// </summary>
        public const byte ADALWORKFLOW_ACTIVEDIRECTORYPASSWORD = 0x01;
        public const byte ADALWORKFLOW_ACTIVEDIRECTORYINTEGRATED = 0x02;
        public const byte ADALWORKFLOW_ACTIVEDIRECTORYMSI = 0x03;

        /// <summary>
        /// Info ids identify which piece of federated-authentication information follows. Like the
        /// other tag constants, they are compared for equality.
        /// </summary>
        public const byte FEDAUTH_INFO_ID_STSURL = 0x01;
        public const byte FEDAUTH_INFO_ID_SPN = 0x02;

        /// <summary>
        /// Feature ids 0x02 and 0x04 share a value space with FEATURE_EXT_TERMINATOR, which marks
        /// the end of a feature list.
        /// </summary>
        public const byte TDS_FEATURE_EXT_AE = 0x04;
        /// <summary>
        /// This is declared as int although it equals the byte 0xFF. Writing it into a byte buffer
        /// needs a cast, while comparing it to a byte widened to int works directly.
        /// </summary>
        public const int FEATURE_EXT_TERMINATOR = 0xFF;

        /// <summary>
        /// Token constants are one-byte tags that identify the kind of data that follows in a
        /// response stream. Each tag is matched for equality.
        /// </summary>
        public const byte PACKET_DATA_TOKEN_ALTMETADATA = 0x88;
        public const byte PACKET_DATA_TOKEN_ALTROW = 0xD3;
        public const byte PACKET_DATA_TOKEN_COLINFO = 0xA5;
        public const byte PACKET_DATA_TOKEN_COLMETADATA = 0x81;


        /// <summary>
        /// The three done tokens take adjacent values 0xFD, 0xFE and 0xFF at the top of the byte
        /// range.
        /// </summary>
        public const byte PACKET_DATA_TOKEN_DONE = 0xFD;
        public const byte PACKET_DATA_TOKEN_DONEINPROC = 0xFF;
        public const byte PACKET_DATA_TOKEN_DONEPROC = 0xFE;

        public const byte PACKET_DATA_TOKEN_ENVCHANGE = 0xE3;
        public const byte PACKET_DATA_TOKEN_ERROR = 0xAA;

        /// <summary>
        /// 0xAE is also the value of PACKET_DATA_TOKEN_CONTROL and TDS_UNITEXT. A C# switch
        /// therefore cannot carry case labels for FEATUREEXTACK and CONTROL together.
        /// </summary>
        public const byte PACKET_DATA_TOKEN_FEATUREEXTACK = 0xAE;
        /// <summary>
        /// This shares the value 0xEE with PACKET_DATA_TOKEN_ROWFMT. The same switch restriction
        /// applies.
        /// </summary>
        public const byte PACKET_DATA_TOKEN_FEDAUTHINFO = 0xEE;

        public const byte PACKET_DATA_TOKEN_INFO = 0xAB;

        public const byte PACKET_DATA_TOKEN_LOGINACK = 0xAD;

        public const byte PACKET_DATA_TOKEN_NBCROW = 0xD2;
        public const byte PACKET_DATA_TOKEN_OFFSET = 0x78;
        public const byte PACKET_DATA_TOKEN_ORDER = 0xA9;
        public const byte PACKET_DATA_TOKEN_RETURNSTATUS = 0x79;

        public const byte PACKET_DATA_TOKEN_RETURNVALUE = 0xAC;
        public const byte PACKET_DATA_TOKEN_ROW = 0xD1;

        public const byte PACKET_DATA_TOKEN_SESSIONSTATE = 0xE4;
        public const byte PACKET_DATA_TOKEN_SSPI = 0xED;
        public const byte PACKET_DATA_TOKEN_TABNAME = 0xA4;

        /// <summary>
        /// This value equals several flag constants such as TDS_DONE_MORE, so its meaning depends
        /// on where the byte is read.
        /// </summary>
        public const byte PACKET_DATA_TOKEN_TVP_ROW = 0x01;

        public const byte PACKET_DATA_TOKEN_MSG = 0x65;

        public const byte PACKET_DATA_TOKEN_PARAMFMT = 0xEC;
        public const byte PACKET_DATA_TOKEN_PARAMS = 0xD7;

        public const byte PACKET_DATA_TOKEN_EED = 0xE5;

        public const byte PACKET_DATA_TOKEN_CAPABILITY = 0xE2;
        public const byte PACKET_DATA_TOKEN_LANGUAGE = 0x21;

        public const byte PACKET_DATA_TOKEN_ROWFMT2 = 0x61;

        public const byte PACKET_DATA_TOKEN_ROWFMT = 0xEE;

        /// <summary>
        /// This duplicates PACKET_DATA_TOKEN_FEATUREEXTACK, so a lookup keyed by tag byte holds
        /// only one of the two names.
        /// </summary>
        public const byte PACKET_DATA_TOKEN_CONTROL = 0xAE;
        public const byte PACKET_DATA_TOKEN_DBPRC = 0xE6;


        /// <summary>
        /// Row status bits are single powers of two and can be combined. For example, a nullable
        /// identity column carries 0x20 | 0x40 = 0x60. No constant uses bit 0x08.
        /// </summary>
        public const byte TDS_ROW_HIDDER = 0x01;
        public const byte TDS_ROW_KEY = 0x02;
        public const byte TDS_ROW_VERSION = 0x04;
        public const byte TDS_ROW_UPDATABLE = 0x10;

        public const byte TDS_ROW_NULLALLOWED = 0x20;
        public const byte TDS_ROW_IDENTITY = 0x40;
        public const byte TDS_ROW_PADCHAR = 0x80;

        #region  Byte order

        /// <summary>
        /// Least sig byte in int2, first
        /// </summary>
        public const byte TDS_INT2_LSB_HI = 2;
        /// <summary>
        /// Least sig byte in int2, last
        /// </summary>
        public const byte TDS_INT2_LSB_LO = 3;
        /// <summary>
        /// Least sig byte in int4, first
        /// </summary>
        public const byte TDS_INT4_LSB_HI = 0;
        /// <summary>
        /// Least sig byte in int4, last
        /// </summary>
        public const byte TDS_INT4_LSB_LO = 1;

        #endregion

        #region Character set
        /// <summary>
        /// The byte-order, character-set and float-format codes together use each value from 0 to
        /// 17 exactly once, so no two of these codes collide.
        /// </summary>
        public const byte TDS_CHAR_ASCII = 6;
        public const byte TDS_CHAR_EBCDIC = 7;
        #endregion


        #region Float Representation
        /// <summary>
        /// These float codes fill the gaps 4, 5, 10 and 11 in the shared 0 to 17 numbering.
        /// </summary>
        public const byte TDS_FLT_IEEE_HI = 4;
        public const byte TDS_FLT_VAXD = 5;
        public const byte TDS_FLT_IEEE_LO = 10;
        public const byte TDS_FLT_ND5000 = 11;
        #endregion

        /// <summary>
        /// TDS_TWO_I4 takes 8 and 9. The TDS_L and TDS_LOG codes that follow restart at 0, so they
        /// form a separate value space that overlaps the format codes.
        /// </summary>
        public const byte TDS_TWO_I4_LSB_HI = 8;
        public const byte TDS_TWO_I4_LSB_LO = 9;
        public const byte TDS_LDEFSQL = 0;
        public const byte TDS_LXSQL = 1;
        public const byte TDS_LSQL = 2;
        public const byte TDS_LSQL2_1 = 3;
        public const byte TDS_LSQL2_2 = 4;
        /// <summary>
        /// These continue the 0 to 4 sequence above with 5, 6 and 7, followed by
        /// TDS_LOG_SECSESS_ACK at 8.
        /// </summary>
        public const byte TDS_LOG_SUCCEED = 5;
        public const byte TDS_LOG_FAIL = 6;
        public const byte TDS_LOG_NEG = 7;
        /// <summary>
        /// Client expects Secure Session Ack
        /// </summary>
        public const byte TDS_LOG_SECSESS_ACK = 8;
        /// <summary>
        /// 1, 2 and 4 are distinct bits, so these three can be OR-ed together.
        /// </summary>
        public const byte TDS_LSERVER = 1;
        public const byte TDS_LREMUSER = 2;
        public const byte TDS_LINTERNAL_RPC = 4;

               
        /// <summary>
        /// Each V1 to V4 group holds four bytes that read 5, 0, 0, 0 when emitted in order. The
        /// three groups hold identical values.
        /// </summary>
        public const byte TDS_5_0_V1 = 5;
        public const byte TDS_5_0_V2 = 0;
        public const byte TDS_5_0_V3 = 0;
        public const byte TDS_5_0_V4 = 0;

        public const byte TDS_CT_5_0_V1 = 5;
        public const byte TDS_CT_5_0_V2 = 0;
        public const byte TDS_CT_5_0_V3 = 0;
        public const byte TDS_CT_5_0_V4 = 0;

        public const byte TDS_DB_5_0_V1 = 5;
        public const byte TDS_DB_5_0_V2 = 0;
        public const byte TDS_DB_5_0_V3 = 0;
        public const byte TDS_DB_5_0_V4 = 0;

        /// <summary>
        /// These form a two-state choice in which 0x0 means no conversion.
        /// </summary>
        public const byte TDS_CVT_SHORT = 0x1;
        public const byte TDS_NOCVT_SHORT = 0x0;

        /// <summary>
        /// FLT4 takes 12 to 15 and TWO_I2 takes 16 and 17, completing the 0 to 17 format numbering.
        /// </summary>
        public const byte TDS_FLT4_IEEE_HI = 12;
        public const byte TDS_FLT4_IEEE_LO = 13;
        public const byte TDS_FLT4_VAXF = 14;
        public const byte TDS_FLT4_ND50004 = 15;
        public const byte TDS_TWO_I2_LSB_HI = 16;
        public const byte TDS_TWO_I2_LSB_LO = 17;

        /// <summary>
        /// Client connected for notify service
        /// </summary>
        public const byte TDS_NOTIFY = 0x1;
        /// <summary>
        /// The zero value is the absence of the TDS_NOTIFY bit.
        /// </summary>
        public const byte TDS_NO_NOTIFY = 0x0;

        /// <summary>
        /// The security login options are bits 0x01 to 0x08, so any subset combines into one byte
        /// without overlap.
        /// </summary>
        public const byte TDS_SEC_LOG_ENCRYPT = 0x01;
        public const byte TDS_SEC_LOG_CHALLENGE = 0x02;
        public const byte TDS_SEC_LOG_LABELS = 0x04;
        public const byte TDS_SEC_LOG_APPDEFINED = 0x08;


        /// <summary>
        /// This is a single bit. Testing it requires masking with 0x01.
        /// </summary>
        public const byte TDS_SEC_BULK_LABELED = 0x01;



        /// <summary>
        /// The high-availability login options are bits 0x01, 0x02 and 0x04.
        /// </summary>
        public const byte TDS_HA_LOG_SESSION = 0x01;
        public const byte TDS_HA_LOG_RESUME = 0x02;
        public const byte TDS_HA_LOG_FAILOVERSRV = 0x04;


        /// <summary>
        /// A final status has no bits set, so it is recognised by equality with 0. Masking with
        /// TDS_DONE_FINAL always yields 0. As an example, 0x11 decodes as MORE (0x01) plus COUNT
        /// (0x10).
        /// </summary>
        public const byte TDS_DONE_FINAL = 0x00;

        /// <summary>
        /// More result from excution
        /// </summary>
        public const byte TDS_DONE_MORE = 0x01;
        /// <summary>
        /// Error occured during excution
        /// </summary>
        public const byte TDS_DONE_ERROR = 0x02;
        /// <summary>
        /// Transaction remains open
        /// </summary>
        public const byte TDS_DONE_INXACT = 0x04;
        /// <summary>
        /// Procedure call result
        /// </summary>
        public const byte TDS_DONE_PROC = 0x08;
        /// <summary>
        /// Count is valid
        /// </summary>
        public const byte TDS_DONE_COUNT = 0x10;
        /// <summary>
        /// Client attention
        /// </summary>
        public const byte TDS_DONE_ATTN = 0x20;
        /// <summary>
        /// Event Notification
        /// </summary>
        public const byte TDS_DONE_EVENT = 0x40;


        /// <summary>
        /// Not in transaction
        /// </summary>
        public const byte TDS_NOT_IN_TRAN = 0;
        /// <summary>
        /// Transaction succeeded
        /// </summary>
        public const byte TDS_TRAN_SUCCEED = 1;
        /// <summary>
        /// Transaction in progress
        /// </summary>
        public const byte TDS_TRAN_PROGRESS = 2;
        /// <summary>
        /// Statment aborted
        /// </summary>
        public const byte TDS_STMT_ABORT = 3;
        /// <summary>
        /// Transaction aborted
        /// </summary>
        public const byte TDS_TRAN_ABORT = 4;


        /// <summary>
        /// RPC Flags
        /// </summary>
        public const byte TDS_RPC_UNUSED = 0x00;
        /// <summary>
        /// Recompile procedure
        /// </summary>
        public const byte TDS_RPC_RECOMPILE = 0x01;
        /// <summary>
        /// Server sends parameter info
        /// </summary>
        public const byte TDS_RPC_PARAMS = 0x02;

        /// <summary>
        /// These share the values 0x01 and 0x20 with TDS_ROW_HIDDER and TDS_ROW_NULLALLOWED.
        /// </summary>
        public const byte TDS_PARAM_RETURN = 0x01;
        public const byte TDS_PARAM_NULLALLOWED = 0x20;

        #endregion

        #region Login

        /// <summary>
        /// This is a two-state option value, off or on.
        /// </summary>
        public const byte PL_OPTION_DATA_OFF = 0x00;
        public const byte PL_OPTION_DATA_ON = 0x01;

        /// <summary>
        /// Environment change types run sequentially from 0x01 to 0x14, with no constant for 0x0E.
        /// They are compared for equality.
        /// </summary>
        public const byte ENVCHANGE_DATABASE = 0x01;
        public const byte ENVCHANGE_LANGUAGE = 0x02;
        public const byte ENVCHANGE_CHARACTER_SET = 0x03;
        public const byte ENVCHANGE_PACKET_SIZE = 0x04;
        public const byte ENVCHANGE_DATA_SORTING_LOCAL_ID = 0x05;
        public const byte ENVCHANGE_DATA_SORTING_COMPARISON_FLAGS = 0x06;
        public const byte ENVCHANGE_SQL_COLLATION = 0x07;
        public const byte ENVCHANGE_BEGIN_TRAN = 0x08;
        public const byte ENVCHANGE_COMMIT_TRAN = 0x09;
        public const byte ENVCHANGE_ROLLBACK_TRAN = 0x0A;
        public const byte ENVCHANGE_ENLIST_DTC_TRAN = 0x0B;
        public const byte ENVCHANGE_DEFECT_TRAN = 0x0C;
        public const byte ENVCHANGE_DATABASE_MIRRORING_PARTNER = 0x0D;
        public const byte ENVCHANGE_PROMOTE_TRAN = 0x0F;
        public const byte ENVCHANGE_MGR_ADDRESS_TRAN = 0x10;
        public const byte ENVCHANGE_END_TRAN = 0x11;
        public const byte ENVCHANGE_RESET_ACK = 0x12;
        public const byte ENVCHANGE_USER_INSTANCE = 0x13;
        public const byte ENVCHANGE_ROUNTING_INFO = 0x14;

        /// <summary>
        /// Pre-login option tokens use 0 to 7. The terminator 0xFF lies outside that range and
        /// cannot be mistaken for a token.
        /// </summary>
        public const byte PL_OPTION_TOKEN_VERSION = 0x00;
        public const byte PL_OPTION_TOKEN_ENCRYPTION = 0x01;
        public const byte PL_OPTION_TOKEN_INSTOPT = 0x02;
        public const byte PL_OPTION_TOKEN_THREADID = 0x03;
        public const byte PL_OPTION_TOKEN_MARS = 0x04;
        public const byte PL_OPTION_TOKEN_TRACEID = 0x05;
        public const byte PL_OPTION_TOKEN_FEDAUTHREQUIRED = 0x06;
        public const byte PL_OPTION_TOKEN_NONCEOPT = 7 ; //Nonce - This option contains a client nonce. This token MUST be sent if FedAuthRequired is 01h.
        public const byte PL_OPTION_TOKEN_TERMINATOR = 0xFF;

        /// <summary>
        /// Encryption modes are whole values. 0x03 equals 0x01 | 0x02 numerically, so masking for
        /// ENCRYPT_ON would wrongly match ENCRYPT_REQ.
        /// </summary>
        public const byte PL_OPTION_ENCRYPT_OFF  = 0x00;
        public const byte PL_OPTION_ENCRYPT_ON = 0x01;
        public const byte PL_OPTION_ENCRYPT_NOT_SUP = 0x02;
        public const byte PL_OPTION_ENCRYPT_REQ = 0x03;
        #endregion

        #region Packet Types and packet related info
        /// <summary>
        /// Packet types are stored as short although the largest is 0x12. The values 0x05 and 0x09
        /// to 0x0D have no constant.
        /// </summary>
        public const short PACKET_TYPE_UNKNOWN = 0x00;

        
        public const short PACKET_TYPE_SQL_BATCH = 0x01;
        public const short PACKET_TYPE_PRE_TDS7 = 0x02;
        public const short PACKET_TYPE_RPC = 0x03;
        public const short PACKET_TYPE_TABULAR_RESULT = 0x04;
        public const short PACKET_TYPE_ATTENTION = 0x06;
        public const short PACKET_TYPE_BULK_LOAD = 0x07;
        public const short PACKET_TYPE_FEDAUTH_MESSAGE = 0x08;
        public const short PACKET_TYPE_TRANSACTION_REQUEST = 0x0e;
        public const short PACKET_TYPE_TDS_LOGIN = 0x10;
        public const short PACKET_TYPE_SSPI = 0x11;
        public const short PACKET_TYPE_PRE_LOGIN = 0x12;

        /// <summary>
        /// Status values combine as bits. NORMAL is the empty set. For example, the last packet of
        /// a message that also resets the connection has 0x01 | 0x08 = 0x09.
        /// </summary>
        public const short PACKET_STATUS_NORMAL = 0x00;
        public const short PACKET_STATUS_EOM = 0x01;
        public const short PACKET_STATUS_IGNORE_EVENT = 0x02;
        public const short PACKET_STATUS_RESET_CONNECTION = 0x08;
        public const short PACKET_STATUS_RESET_CONNECTION_SKIP_TRAN = 0x10;
        #endregion

        #region Login 7 Option Flags
        /// <summary>
        /// The values 0x00 to 0x02 in this group are field values, not positioned bits:
        /// ORDER_68000, CHARSET_EBDDIC and DUMPLOAD_OFF all equal 0x01, so OR-ing them without
        /// shifting would make them indistinguishable.
        /// </summary>
        public const byte OPTION_FLAGS_1_ORDER_X86 = 0x00;
        public const byte OPTION_FLAGS_1_ORDER_68000 = 0x01;
        public const byte OPTION_FLAGS_1_CHARSET_ASCII = 0x00;
        public const byte OPTION_FLAGS_1_CHARSET_EBDDIC = 0x01;
        public const byte OPTION_FLAGS_1_FLOAT_IEEE_754 = 0x00;
        public const byte OPTION_FLAGS_1_FLOAT_VAX = 0x01;
        public const byte OPTION_FLAGS_1_FLOAT_ND5000 = 0x02;
        public const byte OPTION_FLAGS_1_DUMPLOAD_ON = 0x00;
        public const byte OPTION_FLAGS_1_DUMPLOAD_OFF = 0x01;
        public const byte OPTION_FLAGS_1_USE_DB_OFF = 0x00;
        /// <summary>
        /// These are already at their bit positions, 0x20, 0x40 and 0x80, so they can be OR-ed
        /// straight into the option byte.
        /// </summary>
        public const byte OPTION_FLAGS_1_USE_DB_ON = 0x20;
        public const byte OPTION_FLAGS_1_INIT_DB_WARN = 0x00;
        public const byte OPTION_FLAGS_1_INIT_DB_FATAL = 0x40;
        public const byte OPTION_FLAGS_1_SET_LANG_OFF = 0x00;
        public const byte OPTION_FLAGS_1_SET_LANG_ON = 0x80;

        /// <summary>
        /// INIT_LANG_FATAL is 0x01 and ODBC_ON is 0x02. The USER_ values, 0 to 3, overlap both of
        /// them.
        /// </summary>
        public const byte OPTION_FLAGS_2_INIT_LANG_WARN = 0x00;
        public const byte OPTION_FLAGS_2_INIT_LANG_FATAL = 0x01;
        public const byte OPTION_FLAGS_2_ODBC_OFF = 0x00;
        public const byte OPTION_FLAGS_2_ODBC_ON = 0x02;
        public const byte OPTION_FLAGS_2_USER_NORMAL = 0x00;
        public const byte OPTION_FLAGS_2_USER_SERVER = 0x01;
        public const byte OPTION_FLAGS_2_USER_REMUSER = 0x02;
        public const byte OPTION_FLAGS_2_USER_SQLREPL = 0x03;
        /// <summary>
        /// INTEGRATED_SECURITY_ON is 0x01, the same as INIT_LANG_FATAL, so the two cannot share one
        /// byte without shifting one of them.
        /// </summary>
        public const byte OPTION_FLAGS_2_INTEGRATED_SECURTY_OFF = 0x00;
        public const byte OPTION_FLAGS_2_INTEGRATED_SECURITY_ON = 0x01;

        /// <summary>
        /// SQL_TSQL and OLEDB_ON both equal 0x01.
        /// </summary>
        public const byte OPTION_TYPE_FLAGS_SQL_DFLT = 0x00;
        public const byte OPTION_TYPE_FLAGS_SQL_TSQL = 0x01;
        public const byte OPTION_TYPE_FLAGS_OLEDB_OFF = 0x00;
        public const byte OPTION_TYPE_FLAGS_OLEDB_ON = 0x01;

        /// <summary>
        /// Only HAS_EXTENSION_FIELDS, 0x10, is pre-positioned. The 0x01 values here collide with
        /// one another.
        /// </summary>
        public const byte OPTION_FLAGS_3_NO_CHANGE_PASSWORD = 0x00;
        public const byte OPTION_FLAGS_3_CHANGE_PASSWORD = 0x01;
        public const byte OPTION_FLAGS_3_MUST_RESTRICT_COLLATION = 0x00;
        public const byte OPTION_FLAGS_3_NOT_RESTRICT_COLLATION = 0x01;
        public const byte OPTION_FLAGS_3_NO_EXTENSION_FIELDS = 0x00;
        public const byte OPTION_FLAGS_3_HAS_EXTENSION_FIELDS = 0x10;
        #endregion

        /// <summary>
        /// These parallel the byte TDS_DONE_ set with the same values for shared names. They are
        /// short so that DONE_SRVERROR 0x100 fits: 0x100 | 0x10 | 0x01 = 0x111, which needs nine
        /// bits.
        /// </summary>
        public const short DONE_FINAL = 0x00;
        public const short DONE_MORE = 0x01;
        public const short DONE_ERROR = 0x02;
        public const short DONE_INXACT = 0x04;
        public const short DONE_COUNT = 0x10;
        public const short DONE_ATTN = 0x20;
        public const short DONE_RPCINBATCH = 0x80;
        public const short DONE_SRVERROR = 0x100;



        /// <summary>
        /// Informational, non-error
        /// </summary>
        public const byte CLASS_INFO = 0;
        /// <summary>
        /// Name Not Found or Permission Denied
        /// </summary>
        public const byte CLASS_USER_ERR_ENTITY_NOT_EXIST = 11;
        /// <summary>
        /// The severity classes shown are 0 and 11 to 18, 20 and 21. No constant is defined for 19.
        /// </summary>
        public const byte CLASS_USER_ERR_12 = 12;
        /// <summary>
        /// Deadlock / Isolation conflict
        /// </summary>
        public const byte CLASS_USER_ERR_TRAN_DEAD_LOCK = 13;
        public const byte CLASS_USER_ERR_SECURITY = 14;
        public const byte CLASS_USER_ERR_SYNTAX = 15;
        public const byte CLASS_USER_ERR_GENERAL = 16;
        /// <summary>
        /// Out of Resource / Global Rule Violation
        /// </summary>
        public const byte CLASS_ADMIN_ERR_RESOURCE = 17;
        public const byte CLASS_ADMIN_ERR_DB_ENGINE = 18;
        public const byte CLASS_ADMIN_ERR_FATAL_CURRENT_TASK = 20;
        public const byte CLASS_ADMIN_ERR_FATAL_CURRENT_DATABASE = 21;

        //Fixed-length Datatypes
        public const byte TYPE_NULLTYPE = 0x1F;
        /// <summary>
        /// These fixed-length type codes hold the same values as several TDS_ constants further
        /// down, such as 0x30, 0x34 and 0x38.
        /// </summary>
        public const byte TYPE_INT1TYPE = 0x30;
        public const byte TYPE_BITTYPE = 0x32;
        public const byte TYPE_INT2TYPE = 0x34;
        public const byte TYPE_INT4TYPE = 0x38;
        public const byte TYPE_DATETIM4TYPE = 0x3A;
        public const byte TYPE_FLT4TYPE = 0x3B;
        public const byte TYPE_MONEYTYPE = 0x3C;
        public const byte TYPE_DATETIMETYPE = 0x3D;
        public const byte TYPE_FLT8TYPE = 0x3E;
        public const byte TYPE_MONEY4TYPE = 0x7A;
        public const byte TYPE_INT8TYPE = 0x7F;

        //Variable-length Datatypes
        public const byte TYPE_GUIDTYPE = 0x24;
        /// <summary>
        /// Each variable-length type code is one byte. No two TYPE_ constants share a value.
        /// </summary>
        public const byte TYPE_INTNTYPE = 0x26;
        public const byte TYPE_DECIMALTYPE = 0x37;
        public const byte TYPE_NUMERICTYPE = 0x3F;
        public const byte TYPE_BITNTYPE = 0x68;
        public const byte TYPE_DECIMALNTYPE = 0x6A;
        public const byte TYPE_NUMERICNTYPE = 0x6C;
        public const byte TYPE_FLTNTYPE = 0x6D;
        public const byte TYPE_MONEYNTYPE = 0x6E;
        public const byte TYPE_DATETIMNTYPE = 0x6F;
        public const byte TYPE_DATENTYPE = 0x28;
        public const byte TYPE_TIMENTYPE = 0x29;
        public const byte TYPE_DATETIME2NTYPE = 0x2A;
        public const byte TYPE_DATETIMEOFFSETNTYPE = 0x2B;
        public const byte TYPE_CHARTYPE = 0x2F;
        public const byte TYPE_VARCHARTYPE = 0x27;
        public const byte TYPE_BINARYTYPE = 0x2D;
        public const byte TYPE_VARBINARYTYPE = 0x25;
        public const byte TYPE_BIGVARBINTYPE = 0xA5;
        public const byte TYPE_BIGVARCHRTYPE = 0xA7;
        public const byte TYPE_BIGBINARYTYPE = 0xAD;
        public const byte TYPE_BIGCHARTYPE = 0xAF;
        public const byte TYPE_NVARCHARTYPE = 0xE7;
        public const byte TYPE_NCHARTYPE = 0xEF;
        public const byte TYPE_XMLTYPE = 0xF1;
        public const byte TYPE_UDTTYPE = 0xF0;
        public const byte TYPE_TEXTTYPE = 0x23;
        public const byte TYPE_IMAGETYPE = 0x22;
        public const byte TYPE_NTEXTTYPE = 0x63;
        public const byte TYPE_SSVARIANTTYPE = 0x62;

        //TDS Data Types
        public const byte TDS_BIT = 0x32;
        /// <summary>
        /// The TDS_ set overlaps the TYPE_ set only partly. For example, 0x68 is TYPE_BITNTYPE here
        /// but TDS_BOUNDARY, and 0x24 is TYPE_GUIDTYPE but TDS_BLOB, so a type byte must be read
        /// against one table only.
        /// </summary>
        public const byte TDS_DATETIME = 0x3D;
        public const byte TDS_TIME = 0x33;
        public const byte TDS_DATE = 0x31;
        public const byte TDS_SHORTDATE = 0x3A;

        public const byte TDS_FLT4 = 0x3B;
        public const byte TDS_FLT8 = 0x3E;

        public const byte TDS_INT1 = 0x30;
        public const byte TDS_INT2 = 0x34;
        public const byte TDS_INT4 = 0x38;

        /// <summary>
        /// The unsigned integer codes 0x40 to 0x43, along with TDS_UINTN 0x44, have no counterpart
        /// in the TYPE_ set.
        /// </summary>
        public const byte TDS_UINT1 = 0x40;
        public const byte TDS_UINT2 = 0x41;
        public const byte TDS_UINT4 = 0x42;
        public const byte TDS_UINT8 = 0x43;

        public const byte TDS_MONEY = 0x3C;
        public const byte TDS_SHORTMONEY = 0x7A;

        public const byte TDS_DATETIMEN = 0x6F;
        public const byte TDS_TIMEN = 0x93;
        public const byte TDS_DATEN = 0x7B;
        public const byte TDS_BIGDATETIMEN = 0xBB;
        public const byte TDS_BIGTIMEN = 0xBC;

        public const byte TDS_DECN = 0x6A;

        public const byte TDS_FLTN = 0x6D;

        public const byte TDS_IMAGE = 0x22;

        public const byte TDS_INTN = 0x26;

        public const byte TDS_UINTN = 0x44;

        public const byte TDS_LONGBINARY = 0xE1;
        /// <summary>
        /// 0xAF matches TYPE_BIGCHARTYPE.
        /// </summary>
        public const byte TDS_LONGCHAR = 0xAF;

        public const byte TDS_MONEYN = 0x6E;

        public const byte TDS_NUMN = 0x6C;

        public const byte TDS_TEXT = 0x23;
        /// <summary>
        /// 0xAE is also a token tag value, so the same byte means different things depending on
        /// whether it is read as a type code or as a token.
        /// </summary>
        public const byte TDS_UNITEXT = 0xAE;

        public const byte TDS_CHAR = 0x2F;
        public const byte TDS_BINARY = 0x2D;
        public const byte TDS_VARBINARY = 0x25;
        public const byte TDS_SENSITIVITY = 0x67;
        public const byte TDS_BOUNDARY = 0x68;
        public const byte TDS_VARCHAR = 0x27;
        public const byte TDS_BLOB = 0x24;
        public const byte TDS_VOID = 0x1F;
        public const byte TDS_BIGINT = 0xBF;

        #region Flags in column information  

        /// <summary>
        /// Each column flag is a distinct bit. UPDATEABLE_UNKNOWN, 0x04, is listed after
        /// UPDATEABLE, 0x08.
        /// </summary>
        public const short COLUMN_FLAG_NULLABLE = 0x01;
        public const short COLUMN_FLAG_CASE_SEN = 0x02;
        public const short COLUMN_FLAG_UPDATEABLE = 0x08;
        public const short COLUMN_FLAG_UPDATEABLE_UNKNOWN = 0x04;
        public const short COLUMN_FLAG_IDENTITY = 0x10;

        /// <summary>
        /// The status bits run from 0x04 to 0x20, and each one can be tested independently.
        /// </summary>
        public const byte COLUMN_INFO_STATUS_EXPRESSION = 0x04;
        public const byte COLUMN_INFO_STATUS_KEY = 0x08;
        public const byte COLUMN_INFO_STATUS_HIDDEN = 0x10;
        public const byte COLUMN_INFO_STATUS_DIFFERENT_NAME = 0x20;

        #endregion


        /// <summary>
        /// Each of these arrays is a single shared instance, so any write to one of its elements is
        /// seen by every reader. As an unsigned 16-bit value, the two 0xFF bytes read as 0xFFFF.
        /// </summary>
        public static byte[] CHARBIN_NULL_16 = { 0xFF, 0xFF };
        public static byte[] CHARBIN_NULL_32 = { 0xFF, 0xFF, 0xFF, 0xFF };
        /// <summary>
        /// -1 is the two's-complement value of the four 0xFF bytes in CHARBIN_NULL_32. An int read
        /// from those bytes can therefore be compared with this constant.
        /// </summary>
        public const int CHARBIN_NULL_32_INT = -1;

        public const byte GEN_NULL = 0x00;

        /// <summary>
        /// The terminator is a four-byte zero. PLP_NULL is eight 0xFF bytes, which read as -1 as a
        /// long or as ulong.MaxValue.
        /// </summary>
        public const int PLP_TERMINATOR = 0x00000000;
        public static byte[] PLP_NULL = { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };

        /// <summary>
        /// These are short versions of the same numbers 1 to 15 that the PROCID_ constants hold as
        /// int.
        /// </summary>
        public const short SP_CURSOR = 1;
        public const short SP_CURSOR_OPEN = 2;
        public const short SP_CURSOR_PREPARE = 3;
        public const short SP_CURSOR_EXECUTE = 4;
        public const short SP_CURSOR_PREPEXEC = 5;
        public const short SP_CURSOR_UNPREPARE = 6;
        public const short SP_CURSOR_FETCH = 7;
        public const short SP_CURSOR_OPTION = 8;
        public const short SP_CURSOR_CLOSE = 9;
        public const short SP_EXECUTE_SQL = 10;
        public const short SP_PREPARE = 11;
        public const short SP_EXECUTE = 12;
        public const short SP_PREP_EXEC = 13;
        public const short SP_PREP_EXEC_RPC = 14;
        public const short SP_UNPREPARE = 15;


        #region SP_HEADER
        /// <summary>
        /// Header types are the sequential codes 1 to 3 and are compared for equality.
        /// </summary>
        public const int HEADER_TYPE_QUERY_NOTIFICATIONS = 0x0001;
        public const int HEADER_TYPE_TRANSACTION_DESCRIPTOR = 0x0002;
        public const int HEADER_TYPE_TRACE_ACTIVITY = 0x0003;

        #region RPC
        /// <summary>
        /// The RPC options are the bits 0x01, 0x02 and 0x04 and can be combined.
        /// </summary>
        public const short RPC_OPTION_FLAG_WITH_RECMOP = 0x0001;
        public const short RPC_OPTION_FLAG_NO_METADATA = 0x0002;
        public const short RPC_OPTION_FLAG_REUSE_METADATA = 0x0004;

        /// <summary>
        /// BY_REF and DEFAULT_VALUE are separate bits, so a parameter can carry both, giving 0x03.
        /// </summary>
        public const short PARAM_DATA_FLAG_BY_REF = 0x0001;
        public const short PARAM_DATA_FLAG_DEFAULT_VALUE = 0x0002;


        public const int PROCID_SP_CURSOR = 1;
        public const int PROCID_SP_CURSOROPEN = 2;
        public const int PROCID_SP_CURSORPREPARE = 3;
        public const int PROCID_SP_CURSOREXECUTE = 4;
        public const int PROCID_SP_CURSORPREPEXEC = 5;
        public const int PROCID_SP_CURSORUNPREPARE = 6;
        public const int PROCID_SP_CURSORFETCH = 7;
        public const int PROCID_SP_CURSOROPTION = 8;
        public const int PROCID_SP_CURSORCLOSE = 9;
        public const int PROCID_SP_EXECUTESQL = 10;
        public const int PROCID_SP_PREPARE = 11;
        public const int PROCID_SP_EXECUTE = 12;
        public const int PROCID_SP_PREPEXEC = 13;
        public const int PROCID_SP_PREPEXECRPC = 14;
        public const int PROCID_SP_UNPREPARE = 15;


        /// <summary>
        /// This is a shared two-byte array of 0xFF values, which reads as 0xFFFF as an unsigned
        /// short. Element writes affect every user of the array.
        /// </summary>
        public static byte[] PROC_ID_SWITCH = { 0xff, 0xff };
        #endregion

        #region Transaction Manager
        /// <summary>
        /// Request codes are 0, 1 and 5 to 9. Nothing is defined for 2 to 4.
        /// </summary>
        public const int TM_GET_DTC_ADDRESS = 0x00;
        public const int TM_PROPAGATE_XACT = 0x01;
        public const int TM_BEGIN_XACT = 0x05;
        public const int TM_PROMOTE_XACT = 0x06;
        public const int TM_COMMIT_XACT = 0x07;
        public const int TM_ROLLBACK_XACT = 0x08;
        public const int TM_SAVE_XACT = 0x09;
        #endregion
        #endregion

        /// <summary>
        /// 0xF3 is not used by any TYPE_ or TDS_ type constant.
        /// </summary>
        public const byte TVP_TYPE = 0xF3;

        #region Scale & Length Token
        /// <summary>
        /// Each field is its own one-element array whose single byte is zero until some code writes
        /// to it.
        /// </summary>
        public static byte[] SCALE_LENGTH_TIMENTYPE = new byte[1];
        public static byte[] SCALE_LENGTH_DATETIME2NTYPE = new byte[1];
        public static byte[] SCALE_LENGTH_DATETIMEOFFSETNTYPE = new byte[1];
        #endregion

        #region Datatype
        /// <summary>
        /// RETURN_METADATA and OUTPUT both equal 0x01.
        /// </summary>
        public const byte RETURN_METADATA = 0x01;
        public const byte OUTPUT = 0x01;
        #endregion


        /// <summary>
        /// These are int values within the byte range. 0xFE and 0xFF are adjacent but distinct, so
        /// they are compared for equality.
        /// </summary>
        public const int BATCH_FLAG = 0x80;
        public const int BATCH_FLAG_72 = 0xFF;
        public const int NO_EXEC_FLAG = 0xFE;
    }
}
