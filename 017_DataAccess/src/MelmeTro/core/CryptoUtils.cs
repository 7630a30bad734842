using System;
using System.Security.Cryptography;

namespace MelmeTro.core
{
	/// <summary>
	/// Windows data protection of stored values: the reverse of EIPDaemonS.ProtectData, for the values
	/// CredentialDecoder reads from a DSN.
	/// </summary>
	internal sealed class CryptoUtils
	{
		/// <summary>
		/// Unprotects base64 text with the entropy text, in the machine's scope when localMachine is set,
		/// else the user's.
		/// </summary>
		public static string DPDecrypt(string data, string entropy, bool localMachine)
		{
			byte[] plain = ProtectedData.Unprotect(Convert.FromBase64String(data), Utilities.GetBytes(entropy),
				localMachine ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser);
			return Utilities.GetString(plain);
		}
	}
}
