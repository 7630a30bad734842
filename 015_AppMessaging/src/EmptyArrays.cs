using System;

namespace App.Messaging
{
	/// <summary>
	/// Shared constants of the protocol and codec classes: the empty byte array (Bytes), the
	/// line break as bytes (CrLfBytes) and as text (CrLf), the space and tab a header line is folded
	/// at (Space, Tab), and the platform's name (GetPlatformName) and major version (PlatformLevel).
	/// NtlmAuthenticator derives from it.
	/// </summary>
	internal class EmptyArrays
	{
		public static readonly byte[] Bytes = new byte[0];
		public static readonly byte[] CrLfBytes = new byte[] { 13, 10 };
		public static readonly string CrLf = "\r\n";
		public static readonly byte[] Space = new byte[] { 32 };
		public static readonly byte[] Tab = new byte[] { 9 };

		public static string GetPlatformName()
		{
			return Environment.OSVersion.VersionString;
		}

		public static int PlatformLevel()
		{
			return Environment.OSVersion.Version.Major;
		}
	}
}
