namespace MelmeTro.core
{
	using System.Windows.Forms;

	public partial class SQLBrokerForm
	{
		/// <summary>
		/// The message a second start posts (RestoreAppCommand) to bring this window back (WM_APP + 1).
		/// </summary>
		public const int SQLBROKER_RESTOREWINDOW = 0x8001;

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == SQLBROKER_RESTOREWINDOW)
			{
				RefreshView();
				return;
			}
			base.WndProc(ref m);
		}
	}
}
