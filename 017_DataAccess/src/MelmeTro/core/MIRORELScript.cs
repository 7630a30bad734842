namespace MelmeTro.core
{
	/// <summary>
	/// A script found for a call: its name, the location it is resolved from, its file, and its
	/// text when it is built in rather than read from a file.
	/// </summary>
	public class MIRORELScript
	{
		public string ScriptName;
		public string BaseLocation;
		public string ResolvedFilePath;
		public string FileContent;
	}
}
