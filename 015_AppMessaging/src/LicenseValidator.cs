using System;
using System.Security.Cryptography;
using System.Text;

namespace App.Messaging
{
	/// <summary>
	/// Byte-level helpers of the licence check that LicenseManager builds on: the node id of this
	/// machine, NUL-terminated UTF-8 buffers, and the checks of a licence key's fields.
	/// </summary>
	/// <remarks>
	/// The format of the licence keys and the way they are verified are not in this code base, so
	/// no key is taken as valid: the verifying checks always report the key as invalid (code 8),
	/// and the type code checks accept only the type letters LicenseManager names. The provider's
	/// own check is the beta expiry date in LicenseManager.CheckBetaExpiry.
	/// </remarks>
	internal class LicenseValidator
	{
		private const int InvalidKey = 8;

		private static string hostIdentifier;

		/// <summary>
		/// The node id of this machine: eight upper-case hex digits taken from a SHA-1 hash of
		/// the machine name, the same on every call.
		/// </summary>
		internal static string GetHostIdentifier()
		{
			if (hostIdentifier == null)
			{
				byte[] hash;
				using (SHA1 sha = SHA1.Create())
				{
					hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant()));
				}
				StringBuilder text = new StringBuilder();
				for (int index = 0; index < 4; index++)
				{
					text.Append(hash[index].ToString("X2"));
				}
				hostIdentifier = text.ToString();
			}
			return hostIdentifier;
		}

		internal static byte[] GetUtf8Bytes(string text)
		{
			return Encoding.UTF8.GetBytes(text);
		}

		/// <summary>
		/// The text of at most length bytes from offset, ending at the first NUL.
		/// </summary>
		internal static string GetUtf8String(byte[] buffer, int offset, int length)
		{
			int end = offset;
			while (end < buffer.Length && end < offset + length && buffer[end] != 0)
			{
				end++;
			}
			return Encoding.UTF8.GetString(buffer, offset, end - offset);
		}

		/// <summary>
		/// Upper-cases the letters of the NUL-terminated buffer from offset, so keys typed in
		/// either case compare alike.
		/// </summary>
		internal static void NormalizeBase32Buffer(byte[] buffer, int offset)
		{
			for (int index = offset; index < buffer.Length && buffer[index] != 0; index++)
			{
				if (buffer[index] >= 'a' && buffer[index] <= 'z')
				{
					buffer[index] = (byte)(buffer[index] - 'a' + 'A');
				}
			}
		}

		/// <summary>
		/// Scrambles the buffer with the two key letters; applying it twice gives the bytes back.
		/// </summary>
		internal static void MixKeyBytes(byte[] buffer, byte first, byte second)
		{
			for (int index = 0; index < buffer.Length; index++)
			{
				buffer[index] ^= (index % 2 == 0) ? first : second;
			}
		}

		internal static bool IsTypeBOrZ(byte code)
		{
			return code == 'B' || code == 'Z';
		}

		internal static bool IsTypeCOrT(byte code)
		{
			return code == 'C' || code == 'T';
		}

		internal static bool IsValidTypeCode(byte code)
		{
			return IsTypeBOrZ(code) || IsTypeCOrT(code);
		}

		internal static int VerifyLicenseData(byte[] licenseData, byte[] keyBuffer, int version)
		{
			return InvalidKey;
		}

		internal static int ValidateLicenseKey(byte[] licenseBuffer, byte[] hostKey, byte[] license, byte[] serial)
		{
			return InvalidKey;
		}

		internal static int CheckProductCode(byte[] licenseData, char productCode)
		{
			return InvalidKey;
		}

		internal static int CheckProductCodeStrict(byte[] licenseBuffer, char productCode)
		{
			return InvalidKey;
		}

		internal static int CheckLicenseExpiry(byte[] licenseBuffer)
		{
			return InvalidKey;
		}
	}
}
