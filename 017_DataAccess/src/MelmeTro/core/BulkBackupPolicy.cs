namespace MelmeTro.core
{
	/// <summary>
	/// Whether a bulk write keeps a backup of the table it replaces (BulkWriteOptions.BackupPolicy).
	/// </summary>
	public static class BulkBackupPolicy
	{
		public const int BACKUP_OFF = 0;
		public const int BACKUP_ON = 1;
	}
}
