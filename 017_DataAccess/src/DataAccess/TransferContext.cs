namespace DataAccess
{
	/// <summary>
	/// One numbered "-kne" key entry of the settings StringResultList collects, read by
	/// ClientBase under the entry's prefix.
	/// </summary>
	internal sealed class TransferContext : ClientBase
	{
		public TransferContext(string target, FileTransfer settings, int mode) : base(target, settings, mode)
		{
		}
	}
}
