namespace DataAccess
{
	/// <summary>
	/// One numbered "-hk" host-key entry of the settings ResultListBase collects: its certificate
	/// file and fingerprint, read by ClientBase under the entry's prefix.
	/// </summary>
	internal sealed class ColumnReader : ClientBase
	{
		public ColumnReader(string target, FileTransfer settings, int mode) : base(target, settings, mode)
		{
		}
	}
}
