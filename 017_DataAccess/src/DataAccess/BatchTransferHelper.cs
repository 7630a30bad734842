/*
 * Configures a StreamFormatter and nests BatchContext, which groups a DbCommand with an
 * IBulkTransfer, an IBatchOperationMgr, an IRealDbDataAccessEvent, a Version and an IsActive flag.
 */
namespace DataAccess
{
	internal sealed class BatchTransferHelper : StreamFormatter
	{
		public BatchTransferHelper()
		{
			this.ConfigureWithFlag(7, 5, false);
			this.Depth = 3;
		}

		static BatchTransferHelper()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
		
		/// <summary>
		/// It has no logic of its own, so its fields start null or false and callers set and read
		/// them directly.
		/// </summary>
		internal sealed class BatchContext
		{
			internal global::System.Data.Common.DbCommand Command;
			
			internal global::MelmeTro.core.IBulkTransfer BulkTransfer;
			
			internal global::EvdeFen.Sql.IBatchOperationMgr BatchManager;
			
			internal global::prirolor.IRealDbDataAccessEvent DataAccessEvent;
			
			internal global::prirolor.Version Version;
			
			internal bool IsActive;
			
			internal BatchContext()
			{
			}
		}
	}
}
