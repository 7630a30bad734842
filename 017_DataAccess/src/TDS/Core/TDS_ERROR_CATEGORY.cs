namespace TDS.Core
{
	/// <summary>
	/// The class (severity) a TDS server error is reported with, by what failed.
	/// </summary>
	public enum TDS_ERROR_CATEGORY
	{
		TRANSACTION_MANAGMENT = TDSProtocol.CLASS_USER_ERR_GENERAL
	}
}
