namespace App.Messaging
{
	/// <summary>
	/// A template read from its file each time it is loaded (Load): the text is kept as written, with
	/// its white space, and run as a script.
	/// </summary>
	internal sealed class TemplateResource : IRowSource
	{
		private readonly string templatePath;
		private readonly string workingDirectory;
		private ScriptCompiler compiler;

		public TemplateResource(string path, string directory)
		{
			templatePath = path;
			workingDirectory = directory;
		}

		public void Load()
		{
			ScriptCompiler loaded = MirorelHelpers.IsEmpty(workingDirectory) ? new ScriptCompiler(templatePath) : new ScriptCompiler(templatePath, workingDirectory);
			loaded.SetPreserveWhitespace(true);
			loaded.LoadFile();
			compiler = loaded;
		}

		public ScriptBlock GetRows()
		{
			return compiler.GetRows();
		}

		public void Filter(RequestContext context)
		{
			compiler.Filter(context);
		}
	}
}
