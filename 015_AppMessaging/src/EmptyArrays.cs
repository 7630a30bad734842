using System;

namespace App.Messaging
{
	/// <summary>
	/// Shared constants of the protocol and codec classes: the empty byte array (s, Bytes), the
	/// line break as bytes (t) and as text (X), the space and tab a header line is folded at (G,
	/// cxm), and the platform's name (j) and major version (c, PlatformLevel). NtlmAuthenticator
	/// derives from it.
	/// </summary>
	internal class EmptyArrays
	{
		public static readonly byte[] s = new byte[0];
		public static readonly byte[] Bytes = s;
		public static readonly byte[] t = new byte[] { 13, 10 };
		public static readonly string X = "\r\n";
		public static readonly byte[] G = new byte[] { 32 };
		public static readonly byte[] cxm = new byte[] { 9 };

		public static string j()
		{
			return Environment.OSVersion.VersionString;
		}

		public static int c()
		{
			return Environment.OSVersion.Version.Major;
		}

		public static int PlatformLevel()
		{
			return c();
		}
	}
}
