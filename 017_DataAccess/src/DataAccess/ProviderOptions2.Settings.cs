namespace DataAccess
{
	internal sealed partial class ProviderOptions2
	{
		/// <summary>
		/// Holds one IPWorks SSH connection and one output stream as a pair.
		/// </summary>
		internal sealed class ProviderSettings
		{
			internal PageConnection Primary;
			internal OutputStream Secondary;
		}
	}
}
