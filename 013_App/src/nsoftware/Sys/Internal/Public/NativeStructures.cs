/*
 * Mirrors native Windows CryptoAPI certificate and message structures and RAS dial-up constants
 * for exchange with unmanaged code. Where the native type embeds another, the structs nest by
 * value; CERT_INFO, for example, holds CRYPT_BLOB, CRYPT_ALGORITHM_IDENTIFIER,
 * CERT_PUBLIC_KEY_INFO and MYFILETIME. Where the native type refers to another, they use raw
 * pointers, so a certificate is read by following CERT_CONTEXT.pCertInfo and then rgExtension. No
 * struct carries a StructLayout attribute, so each uses C#'s default sequential layout, and its
 * field order and widths define the bytes the native side sees.
 */
using System;
using System.ComponentModel;

namespace nsoftware.Sys.Internal.Public
{
    /// <summary>
    /// Eight bytes with no padding: two single bytes, a 2-byte reserved short and a 4-byte
    /// algorithm id, in that order.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal struct BLOBHEADER
    {
        internal byte bType;
        internal byte bVersion;
        internal short reserved;
        internal int aiKeyAlg;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal struct CERT_CHAIN_POLICY_STATUS
    {
        public int cbSize;
        public uint dwError;
        public uint lChainIndex;
        public uint lElementIndex;
        public unsafe void* pvExtraPolicyStatus;
    }

    /// <summary>
    /// These raw pointers are not tracked by the garbage collector: the cbCertEncoded bytes at
    /// pbCertEncoded, the parsed CERT_INFO and the store handle all live in native memory outside
    /// its control.
    /// </summary>
    internal struct CERT_CONTEXT
    {
        public int dwCertEncodingType;
        public unsafe byte* pbCertEncoded;
        public uint cbCertEncoded;
        public unsafe CERT_INFO* pCertInfo;
        public unsafe void* hCertStore;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal struct CERT_EXTENSION
    {
        public unsafe byte* pszObjId;
        public bool fCritical;
        public CRYPT_BLOB Value;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal struct CERT_INFO
    {
        public uint dwVersion;
        public CRYPT_BLOB SerialNumber;
        public CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;
        public CRYPT_BLOB Issuer;
        public MYFILETIME NotBefore;
        public MYFILETIME NotAfter;
        public CRYPT_BLOB Subject;
        public CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;
        public CRYPT_BIT_BLOB IssuerUniqueId;
        public CRYPT_BIT_BLOB SubjectUniqueId;
        /// <summary>
        /// cExtension is the element count of rgExtension; entries are rgExtension[0] through
        /// rgExtension[cExtension - 1], and there are none when it is 0.
        /// </summary>
        public uint cExtension;
        public unsafe CERT_EXTENSION* rgExtension;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal struct CERT_PUBLIC_KEY_INFO
    {
        public CRYPT_ALGORITHM_IDENTIFIER Algorithm;
        public CRYPT_BIT_BLOB PublicKey;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal struct CERT_REQUEST_INFO
    {
        public int dwVersion;
        public CRYPT_BLOB Subject;
        public CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;
        public int cAttribute;
        public unsafe void* rgAttribute;
    }

    internal struct CERT_TRUST_STATUS
    {
        public int dwErrorStatus;
        public int dwInfoStatus;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal struct CRYPT_ALGORITHM_IDENTIFIER
    {
        public unsafe byte* pszObjId;
        public CRYPT_BLOB Parameters;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal struct CRYPT_BIT_BLOB
    {
        /// <summary>
        /// cUnusedBits counts padding bits in the last byte, so the bit length is cbData * 8 -
        /// cUnusedBits; for example, 3 bytes with 4 unused bits hold 20 bits.
        /// </summary>
        public int cbData;
        public unsafe byte* pbData;
        public int cUnusedBits;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal struct CRYPT_BLOB
    {
        public int cbData;
        public IntPtr pbData;
    }

    internal struct CRYPT_SIGN_MESSAGE_PARA
    {
        public int cbSize;
        public int dwMsgEncodingType;
        public unsafe CERT_CONTEXT* pSigningCert;
        public CRYPT_ALGORITHM_IDENTIFIER HashAlgorithm;
        public unsafe void* pvHashAuxInfo;
        /// <summary>
        /// Each count gives the length of the array after it; rgpMsgCert is a double pointer
        /// because it is an array of CERT_CONTEXT pointers.
        /// </summary>
        public int cMsgCert;
        public unsafe CERT_CONTEXT** rgpMsgCert;
        public int cMsgCrl;
        public unsafe void** rgpMsgCrl;
        public int cAuthAttr;
        public unsafe void* rgAuthAttr;
        public int cUnauthAttr;
        public unsafe void* rgUnauthAttr;
        public int dwFlags;
        public int dwInnerContentType;
    }

    internal struct CRYPT_VERIFY_MESSAGE_PARA
    {
        public int cbSize;
        public int dwMsgAndCertEncodingType;
        public IntPtr hCryptProv;
        /// <summary>
        /// The delegate field makes this struct hold a managed reference, so it cannot go through
        /// an unsafe pointer and must be marshalled, which turns the delegate into a native
        /// function pointer.
        /// </summary>
        public SystemCrypto.CryptGetSignerCertificateCallbackDelegate pfnGetSignerCertificate;
        public IntPtr pvGetArg;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum EncryptionTypes
    {
        ET_None = 0,
        ET_Require = 1,
        ET_RequireMax = 2,
        ET_Optional = 3,
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum EntryFramingProtocols
    {
        /// <summary>
        /// Powers of two, so values combine with bitwise OR even without a Flags attribute; the
        /// same holds for EntryOptions, EntryProtocols, NodeTypes, RASCREDMASK, RASNOTIFICATION and
        /// RDEOptions.
        /// </summary>
        RASFP_Ppp = 1,
        RASFP_Slip = 2,
        RASFP_Ras = 4,
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum EntryOptions
    {
        RASEO_UseCountryAndAreaCodes = 1,
        RASEO_SpecificIpAddr = 2,
        RASEO_SpecificNameServers = 4,
        RASEO_IpHeaderCompression = 8,
        RASEO_RemoteDefaultGateway = 16,
        RASEO_DisableLcpExtensions = 32,
        RASEO_TerminalBeforeDial = 64,
        RASEO_TerminalAfterDial = 128,
        RASEO_ModemLights = 256,
        RASEO_SwCompression = 512,
        RASEO_RequireEncryptedPw = 1024,
        RASEO_RequireMsEncryptedPw = 2048,
        RASEO_RequireDataEncryption = 4096,
        RASEO_NetworkLogon = 8192,
        RASEO_UseLogonCredentials = 16384,
        RASEO_PromoteAlternates = 32768,
        RASEO_SecureLocalFiles = 65536,
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum EntryProtocols
    {
        RASNP_NetBEUI = 1,
        RASNP_Ipx = 2,
        RASNP_Ip = 4,
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum EntryTypes
    {
        /// <summary>
        /// These are sequential codes, not bits; 3 equals 1 | 2, so OR-ing two of them would be
        /// ambiguous.
        /// </summary>
        RASET_Phone = 1,
        RASET_Vpn = 2,
        RASET_Direct = 3,
        RASET_Internet = 4,
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal struct GUID
    {
        /// <summary>
        /// 4 + 2 + 2 + 8 bytes give the 16-byte GUID layout, with the last eight bytes split into
        /// separate fields in GUIDData.
        /// </summary>
        public int Data1;
        public short Data2;
        public short Data3;
        public GUIDData Data8;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal struct GUIDData
    {
        public byte head;
        public byte byte1;
        public byte byte2;
        public byte byte3;
        public byte byte4;
        public byte byte5;
        public byte byte6;
        public byte byte7;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal struct LUID
    {
        private int LowPart;
        private int HighPart;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal struct MYFILETIME
    {
        /// <summary>
        /// The halves form one 64-bit value as ((ulong)dwHighDateTime &lt;&lt; 32) | dwLowDateTime;
        /// for example, high 1 and low 0 give 4294967296.
        /// </summary>
        public uint dwLowDateTime;
        public uint dwHighDateTime;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal struct MY_RASDIALDLG
    {
        public int dwSize;
        public int hwndOwnder;
        public int dwFlags;
        public int xDlg;
        public int yDlg;
        public int dwSubEntry;
        public int dwError;
        public IntPtr reserved1;
        public IntPtr reserved2;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum NodeTypes
    {
        BROADCAST_NODETYPE = 1,
        PEER_TO_PEER_NODETYPE = 2,
        MIXED_NODETYPE = 4,
        HYBRID_NODETYPE = 8,
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum RASCONNSTATE
    {
        RASCS_OpenPort = 0,
        RASCS_PortOpened = 1,
        RASCS_ConnectDevice = 2,
        RASCS_DeviceConnected = 3,
        RASCS_AllDevicesConnected = 4,
        RASCS_Authenticate = 5,
        RASCS_AuthNotify = 6,
        RASCS_AuthRetry = 7,
        RASCS_AuthCallback = 8,
        RASCS_AuthChangePassword = 9,
        RASCS_AuthProject = 10,
        RASCS_AuthLinkSpeed = 11,
        RASCS_AuthAck = 12,
        RASCS_ReAuthenticate = 13,
        RASCS_Authenticated = 14,
        RASCS_PrepareForCallback = 15,
        RASCS_WaitForModemReset = 16,
        RASCS_WaitForCallback = 17,
        RASCS_Projected = 18,
        RASCS_StartAuthentication = 19,
        RASCS_CallbackComplete = 20,
        RASCS_LogonNetwork = 21,
        RASCS_SubEntryConnected = 22,
        RASCS_SubEntryDisconnected = 23,
        /// <summary>
        /// States from 4096 are RASCS_PAUSED plus 0 to 3, and Connected and Disconnected are
        /// RASCS_DONE plus 0 and 1. So (state &amp; 4096) marks a paused state and (state &amp;
        /// 8192) a finished one, while states 0 to 23 match neither.
        /// </summary>
        RASCS_Interactive = 4096,
        RASCS_RetryAuthentication = 4097,
        RASCS_CallbackSetByCaller = 4098,
        RASCS_PasswordExpired = 4099,
        RASCS_Connected = 8192,
        RASCS_Disconnected = 8193,
        /// <summary>
        /// These repeat the values of RASCS_Interactive and RASCS_Connected, so ToString on 4096 or
        /// 8192 may return either name.
        /// </summary>
        RASCS_PAUSED = 4096,
        RASCS_DONE = 8192,
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum RASCREDMASK
    {
        RASCM_UserName = 1,
        RASCM_Password = 2,
        RASCM_Domain = 4,
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal struct RASIPADDR
    {
        public byte FirstOctet;
        public byte SecondOctet;
        public byte ThirdOctet;
        public byte FourthOctet;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum RASNOTIFICATION
    {
        RASCN_Connection = 1,
        RASCN_Disconnection = 2,
        RASCN_BandwidthAdded = 4,
        RASCN_BandwidthRemoved = 8,
        RASCN_All = 15,
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum RDEOptions
    {
        RDEOPT_UsePrefixSuffix = 1,
        RDEOPT_PausedStates = 2,
        RDEOPT_IgnoreModemSpeaker = 4,
        RDEOPT_SetModemSpeaker = 8,
        RDEOPT_IgnoreSoftwareCompression = 16,
        RDEOPT_SetSoftwareCompression = 32,
        RDEOPT_DisableConnectedUI = 64,
        RDEOPT_DisableReconnectUI = 128,
        RDEOPT_DisableReconnect = 256,
        RDEOPT_NoUser = 512,
        RDEOPT_PauseOnScript = 1024,
        RDEOPT_Router = 2048,
        RDEOPT_CustomDial = 4096,
        RDEOPT_UseCustomScripting = 8192,
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal struct RSAPUBKEY
    {
        public int magic;
        public int bitlen;
        public int pubexp;
    }

    /// <summary>
    /// The int rasconnstate can be cast to RASCONNSTATE, and the delegate instance must stay
    /// referenced while native code may call it.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal delegate void RasDialFunc(int unMsg, int rasconnstate, int dwError);
}
