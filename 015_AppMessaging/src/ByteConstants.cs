using System;

namespace App.Messaging
{
	/// <summary>
	/// Shared constants of the certificate, MIME and socket classes: the empty byte array (Empty),
	/// the line break (CrLf), the space and tab a header line is folded at (Space, Tab), and the
	/// platform's name (GetPlatformName) and major version (GetPlatformVersion).
	/// </summary>
	internal static class ByteConstants
	{
		public static readonly byte[] Empty = new byte[0];
		public static readonly byte[] CrLf = new byte[] { 13, 10 };
		public static readonly byte[] Space = new byte[] { 32 };
		public static readonly byte[] Tab = new byte[] { 9 };

		public static string GetPlatformName()
		{
			return Environment.OSVersion.VersionString;
		}

		public static int GetPlatformVersion()
		{
			return Environment.OSVersion.Version.Major;
		}
	}
}
