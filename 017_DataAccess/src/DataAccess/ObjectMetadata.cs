namespace DataAccess
{
	/// <summary>
	/// One entry of a file service's directory listing, as RemoteFileService.ListFiles fills it and
	/// the file operations read it: its name, full path, kind (file or folder), size, last
	/// modification, the creation, access and write times as text, and its attribute flags.
	/// </summary>
	internal sealed class ObjectMetadata
	{
		internal string Catalog;
		internal string Owner;
		internal string Hash;
		internal long Size;
		internal long Offset;
		internal string Alias;
		internal string Path;
		internal string Comment;
		internal string Kind;
	}
}
