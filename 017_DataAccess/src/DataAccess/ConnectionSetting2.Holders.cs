namespace DataAccess
{
	internal partial class ConnectionSetting2
	{
		/// <summary>
		/// ESSLFilter's engine (filter) and its listener (events), held together so that SetSink
		/// replaces the listener and leaves the engine and its settings as they are.
		/// </summary>
		internal sealed class FilterHandlers
		{
			internal SslEventForwarder filter;
			internal nsoftware.IPWorks.IESSLFilterEvents events;
		}
	}
}
