using System;

namespace MelmeTro.core
{
	/// <summary>
	/// Resolves the special folders named in a path as %NAME% (such as %APPDATA%), from the
	/// environment.
	/// </summary>
	public static class SpecialFolders
	{
		public static string Resolve(string path)
		{
			return path == null ? null : Environment.ExpandEnvironmentVariables(path);
		}
	}
}
