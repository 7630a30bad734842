using System;

namespace App.Messaging
{
	/// <summary>
	/// Shared constants of the certificate, MIME and socket classes: the empty byte array (Empty,
	/// y), the line break (R), the space and tab a header line is folded at (ikw, x), and the
	/// platform's name (d) and major version (GetPlatformVersion).
	/// </summary>
	internal static class ByteConstants
	{
		public static readonly byte[] Empty = new byte[0];
		public static readonly byte[] y = Empty;
		public static readonly byte[] R = new byte[] { 13, 10 };
		public static readonly byte[] ikw = new byte[] { 32 };
		public static readonly byte[] x = new byte[] { 9 };

		public static string d()
		{
			return Environment.OSVersion.VersionString;
		}

		public static int GetPlatformVersion()
		{
			return Environment.OSVersion.Version.Major;
		}
	}
}
