namespace App.Messaging
{
	/// <summary>
	/// The root of the socket and certificate components: the pending error (pendingMailError),
	/// the error event (ReportMailError), the event sink (SetEventSink), the file error codes and
	/// the buffer size; the shared lock, the byte constants and the platform security provider and
	/// FIPS flags are AuthenticatorSettings'.
	/// </summary>
	internal class PlatformInfo : AuthenticatorSettings
	{
		/// <summary>A file cannot be opened or does not exist.</summary>
		public const int FileOpenError = 303;

		/// <summary>A file or stream cannot be written.</summary>
		public const int FileWriteError = 304;

		/// <summary>The size of the buffers files and streams are copied through.</summary>
		public const int DefaultBufferSize = 16384;

		public static void SetUseNativeApi(bool value)
		{
			UsePlatformProvider = value;
		}

		public static bool IgnoresBindFailure()
		{
			return IgnoreBindFailures();
		}

		/// <summary>The error met while the component worked, until it is thrown or cleared.</summary>
		internal MailException pendingMailError;

		private object eventSink;

		internal PlatformInfo(object owner) : base(owner)
		{
		}

		/// <summary>Clears the pending error before a new wait.</summary>
		public void ClearError()
		{
			pendingMailError = null;
		}

		/// <summary>Reports the error through the error event and carries on.</summary>
		public void ReportMailError(MailException error)
		{
			CC(error.ErrorCodeValue(), error.Message);
		}

		public void SetEventSink(object sink)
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
