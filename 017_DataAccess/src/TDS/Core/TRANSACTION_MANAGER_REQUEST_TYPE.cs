namespace TDS.Core
{
	/// <summary>
	/// The request types of a transaction manager request (TDS_TransMgrReq.RequestType).
	/// </summary>
	public static class TRANSACTION_MANAGER_REQUEST_TYPE
	{
		public const short TM_BEGIN_XACT = TDSProtocol.TM_BEGIN_XACT;
		public const short TM_COMMIT_XACT = TDSProtocol.TM_COMMIT_XACT;
		public const short TM_ROLLBACK_XACT = TDSProtocol.TM_ROLLBACK_XACT;
	}
}
