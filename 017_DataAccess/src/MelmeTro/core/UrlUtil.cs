using System;

namespace MelmeTro.core
{
	/// <summary>
	/// The parts of a URL (or file path).
	/// </summary>
	public class UrlUtil
	{
		private readonly Uri uri;

		public UrlUtil(string url)
		{
			uri = new Uri(url, UriKind.RelativeOrAbsolute);
		}

		/// <summary>
		/// The path part of the URL, unescaped.
		/// </summary>
		public string GetPath()
		{
			return uri.IsAbsoluteUri ? Uri.UnescapeDataString(uri.AbsolutePath) : uri.OriginalString;
		}

		/// <summary>
		/// The local file path the URL names.
		/// </summary>
		public string GetLocalPath()
		{
			return uri.IsAbsoluteUri ? uri.LocalPath : uri.OriginalString;
		}
	}
}
