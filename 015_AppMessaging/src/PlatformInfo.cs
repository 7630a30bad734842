namespace App.Messaging
{
	/// <summary>
	/// The root of the socket and certificate components under the names these classes use: the
	/// shared lock (ijk), the pending error (e), the error event (hm, L), the event sink (u) and
	/// the platform constants (EmptyBytes and CrLf come from AuthenticatorSettings; the proxy line
	/// breaks, the file error codes, the buffer size, and the platform security provider and FIPS
	/// flags that AuthenticatorSettings keeps).
	/// </summary>
	internal class PlatformInfo : AuthenticatorSettings
	{
		public static readonly byte[] iir = AuthenticatorSettings.EmptyBytes;

		/// <summary>The line break that ends a proxy request's header block.</summary>
		public static readonly byte[] ijb = AuthenticatorSettings.CrLf;

		/// <summary>The delimiter a proxy reply is read by: lines end at LF.</summary>
		public static readonly byte[] ija = AuthenticatorSettings.LineFeed;

		/// <summary>A file cannot be opened or does not exist.</summary>
		public new const int a = 303;

		/// <summary>A file or stream cannot be written.</summary>
		public const int K = 304;

		/// <summary>The size of the buffers files and streams are copied through.</summary>
		public const int X = 16384;

		public const int DefaultBufferSize = X;

		/// <summary>Whether the platform's own security provider is used.</summary>
		public static bool G
		{
			get { return UsePlatformProvider; }
			set { UsePlatformProvider = value; }
		}

		/// <summary>FIPS compliant mode.</summary>
		public static bool ijf
		{
			get { return FipsMode; }
		}

		public static void SetUseNativeApi(bool value)
		{
			UsePlatformProvider = value;
		}

		public static bool IgnoresBindFailure()
		{
			return IgnoreBindFailures();
		}

		/// <summary>The error met while the component worked, until it is thrown or cleared.</summary>
		internal MailException e;

		private object eventSink;

		internal PlatformInfo(object owner) : base(owner)
		{
		}

		protected internal object ijk
		{
			get { return SyncRoot; }
		}

		/// <summary>Clears the pending error before a new wait.</summary>
		public void E()
		{
			e = null;
		}

		/// <summary>Reports the error through the error event and carries on.</summary>
		public void L(MailException error)
		{
			hm(error.ErrorCodeValue(), error.Message);
		}

		public void hm(int code, string message)
		{
			CC(code, message);
		}

		public void u(object sink)
		{
			eventSink = sink;
		}

		/// <summary>
		/// The settings every such component has: none beyond the root's, so an unknown setting
		/// reads as empty.
		/// </summary>
		protected internal virtual string GetOrSetProperty(ConfigParser property)
		{
			return "";
		}
	}
}
