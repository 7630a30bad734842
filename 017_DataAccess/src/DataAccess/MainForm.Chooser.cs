namespace DataAccess
{
	internal partial class MainForm
	{
		/// <summary>
		/// The certificate chooser as the gateway window opens it for the SSL and SSH client
		/// certificates: in the given mode, on the store and row of the certificate chosen before
		/// (none: the first tab).
		/// </summary>
		public MainForm(Certificate certificate, int mode) : this(mode)
		{
			ShowRowDetails(certificate);
		}

		/// <summary>
		/// The chosen certificate: the current row, null when none is chosen.
		/// </summary>
		public object GetResource()
		{
			return GetCurrentRow();
		}
	}
}
