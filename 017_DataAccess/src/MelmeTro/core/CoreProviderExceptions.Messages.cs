namespace MelmeTro.core
{
	public partial class CoreProviderExceptions
	{
		/// <summary>
		/// The message formatted with its arguments, as CoreLogMessages gives its own; there is no
		/// table of translations here.
		/// </summary>
		public static string LocalizedMessage(string message, params object[] args)
		{
			return MIRORELLocalizedException.LocalizedMessage(null, message, args);
		}
	}
}
