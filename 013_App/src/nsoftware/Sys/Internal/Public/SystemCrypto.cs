using System;

namespace nsoftware.Sys.Internal.Public
{
    /// <summary>
    /// Callback types of the Windows crypt32 API that the native structures carry.
    /// </summary>
    internal static class SystemCrypto
    {
        /// <summary>
        /// PFN_CRYPT_GET_SIGNER_CERTIFICATE: returns the signer's certificate context found in the
        /// message's certificate store.
        /// </summary>
        internal delegate IntPtr CryptGetSignerCertificateCallbackDelegate(IntPtr pvGetArg, int dwCertEncodingType, IntPtr pSignerId, IntPtr hMsgCertStore);
    }
}
