namespace DataAccess
{
	/// <summary>
	/// The outer type of FileLocator's state holder and a decoder type key; the function operator
	/// itself is left out (README).
	/// </summary>
	internal sealed class FunctionPredicate
	{
		/// <summary>FileLocator's path, its file and the error kept for a path that gives no file.</summary>
		internal sealed class FileLookupState
		{
			internal string FileName;
			internal System.IO.FileInfo TargetFile;
			internal System.IO.FileNotFoundException MissingFileError;
		}
	}
}
