namespace MelmeTro.core
{
	/// <summary>
	/// Logging of the gateway or of one service: whether it is on, the file, the level (LogMode)
	/// and how the file rotates.
	/// </summary>
	public partial class SQLBrokerLogInfo
	{
		public bool Enabled;
		public string LogFile;
		public int LogMode;
		public int LogRotation;
	}
}
