using App.Messaging;

namespace DataAccess
{
	internal sealed partial class ConfigParser
	{
		/// <summary>
		/// The path resolved against the base path (015's MirorelHelpers.CombinePath): null stays
		/// null, an empty path is the base, a "~" path outside a web host starts at the request's
		/// root (ResultState.Locale), a rooted path stays as it is.
		/// </summary>
		internal static string CombinePath(FeedContext context, string basePath, string path)
		{
			if (context != null && path != null && path.Length > 0 && path[0] == '~' && ContextProvider.GetDefaultContext() == null)
			{
				return path.Length > 1 ? CombinePath(context, context.ResultState.Locale, path.Replace("~/", "")) : context.ResultState.Locale;
			}
			return MirorelHelpers.CombinePath(null, basePath, path);
		}

		/// <summary>
		/// 015's MirorelHelpers.ResolveAgainst.
		/// </summary>
		internal static string CombinePath(string basePath, string path)
		{
			return CombinePath((FeedContext)null, basePath, path);
		}

		/// <summary>
		/// The script path relative to the host's root (015's MirorelHelpers.NormalizeRootPath, which
		/// IncludeDirective takes a script's name from, as ResultRowProcessor does).
		/// </summary>
		internal static string NormalizeName(string path)
		{
			return MirorelHelpers.NormalizeRootPath(path);
		}

		/// <summary>
		/// A script's file path (015's MirorelHelpers.ResolveFilePath): relative to the directory of
		/// the script running now, made absolute unless it is an http(s) address; empty for none.
		/// </summary>
		internal static string ResolveFilePath(FeedContext context, string path)
		{
			if (context == null || path == null || path.Length == 0 || (path[0] == '~' && ContextProvider.GetDefaultContext() != null)
				|| path.StartsWith(System.Uri.UriSchemeHttp + System.Uri.SchemeDelimiter) || path.StartsWith(System.Uri.UriSchemeHttps + System.Uri.SchemeDelimiter))
			{
				return MirorelHelpers.ResolveFilePath(null, path);
			}
			return MirorelHelpers.ResolveFilePath(null, CombinePath(context, (string)context.Options.GetValue(), path));
		}

		/// <summary>
		/// The text of the file, null when it cannot be read (015's MirorelHelpers.TryReadFile).
		/// </summary>
		internal static string ReadFile(string path)
		{
			return MirorelHelpers.TryReadFile(path);
		}

		/// <summary>
		/// The number, 0 when the text is none (015's MirorelHelpers.ParseIntOrZero).
		/// </summary>
		internal static int ParseOptionFlags(string text)
		{
			return MirorelHelpers.ParseIntOrZero(text);
		}

		/// <summary>
		/// The address of the page the host serves (015's MirorelHelpers.GetServerRoot).
		/// </summary>
		internal static string FormatUrl()
		{
			return MirorelHelpers.GetServerRoot();
		}

		/// <summary>
		/// The path with forward slashes (015's MirorelHelpers.ToForwardSlashes), as PropertyResolver
		/// (015's MirorelItem) shows the script's folder and the request's root.
		/// </summary>
		internal static string ToForwardSlashes(string path)
		{
			return MirorelHelpers.ToForwardSlashes(path);
		}
	}
}
