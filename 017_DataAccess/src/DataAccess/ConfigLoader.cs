/*
 * Keeps one string in a FeedSession.StringHolder, taken from the constructor argument or, by
 * default, from a decoded value.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;

namespace DataAccess
{
	internal sealed class ConfigLoader
	{
		private FeedSession.StringHolder holder;
		internal ConfigLoader():this(ResponseParser.DecodeStringAlternate(7, 333513045, '\u00AD'))
		{
		}

		internal ConfigLoader(string @this)
		{
			holder = new FeedSession.StringHolder();
			holder.Text = ResponseParser.DecodeStringAlternate(6, 333513044, '\u00D7');
			// This replaces the value set on the line above, so the holder ends up with the
			// argument.
			holder.Text = @this;
		}

		static ConfigLoader()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
