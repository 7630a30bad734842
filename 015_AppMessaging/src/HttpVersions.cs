/*
 * Names the three version strings that SetHttpVersion stores; the private constructor prevents
 * instances.
 */
namespace App.Messaging
{
	internal sealed class HttpVersions
	{
		public const string Http20 = "2.0";

		public const string Http11 = "1.1";

		public const string Http10 = "1.0";

		private HttpVersions()
		{
		}
	}
}
