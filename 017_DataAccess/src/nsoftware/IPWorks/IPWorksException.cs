namespace nsoftware.IPWorks
{
	/// <summary>
	/// The error a component such as ESSLFilter throws when its engine fails: it wraps the engine's
	/// AppException and keeps its code and message, as EHttpRequest reads them back with GetCode.
	/// </summary>
	internal partial class IPWorksException : DataAccess.AppException
	{
		public IPWorksException(DataAccess.AppException ex)
			: base(ex, ex.GetCode(), ex.Message)
		{
		}
	}
}
