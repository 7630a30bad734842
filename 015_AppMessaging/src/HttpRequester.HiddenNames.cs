namespace App.Messaging
{
	internal partial class HttpRequester
	{
		/// <summary>
		/// Names whose values are masked when a request is logged ("sensitiveurlparams", and the
		/// Authorization header under basic authentication).
		/// </summary>
		private ItemList<string> sensitiveParamNames;
	}
}
