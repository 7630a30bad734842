namespace MelmeTro.core
{
	/// <summary>
	/// The engine's profile archive: a dialect profile or location ending in its file extension is
	/// read by a JarProfileManager. The extension is a name the hidden string tables hold; it stays
	/// unfilled, so no path matches it.
	/// </summary>
	internal static class SQLEngine
	{
		internal static readonly string FileExtension;
	}
}
