namespace DataAccess
{
	partial class RandomFillWriter
	{
		/// <summary>
		/// ConnectionHandler2's status texts (Alias, Label, Location) and its secure flag
		/// (IsEnabled); a value kept in the field without construction.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct PathOptions
		{
			internal string Alias;
			internal string Label;
			internal string Location;
			internal bool IsEnabled;
		}
	}
}
