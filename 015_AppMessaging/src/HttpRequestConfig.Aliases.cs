using System.Collections.Generic;

namespace App.Messaging
{
	/// <summary>
	/// The names the request runners and executors read the settings by.
	/// </summary>
	internal partial class HttpRequestConfig
	{
		/// <summary>
		/// Names whose values are masked in logged requests (see SetSensitiveParams).
		/// </summary>
		private ItemList<string> sensitiveParamNames;

		private bool streaming;

		public void SetStreaming(bool value)
		{
			this.streaming = value;
		}

		public bool GetStreaming()
		{
			return this.streaming;
		}

		/// <summary>
		/// The Accept header; it is kept in the "method" setting, which the "accept" input fills.
		/// </summary>
		public void SetAccept(string value)
		{
			this.SetMethod(value);
		}

		public void SetAcceptType(string value)
		{
			this.SetMethod(value);
		}

		public void SetAuthorizationHeader(string value)
		{
			this.SetAuthentication(value);
		}
	}
}
