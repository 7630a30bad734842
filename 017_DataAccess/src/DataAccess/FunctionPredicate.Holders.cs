namespace DataAccess
{
	/// <summary>
	/// A decoder type key and the outer type of a holder the obfuscator moved here (the function
	/// predicate itself is left out, README).
	/// </summary>
	internal partial class FunctionPredicate
	{
		/// <summary>
		/// FileLocator's path, its file, and the error kept for a path FileInfo refused.
		/// </summary>
		internal sealed class FileLookupState
		{
			internal string FileName;

			internal System.IO.FileInfo TargetFile;

			internal System.IO.FileNotFoundException MissingFileError;
		}
	}
}
