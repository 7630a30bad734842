namespace MelmeTro.Formatters
{
	public partial class capitalizeall
	{
		/// <summary>
		/// The workers, flags and file stream of a connection buffer.
		/// </summary>
		internal sealed class fx
		{
			internal MelmeTro.core.j2cs.JavaVector Ⴈ;
			internal bool Ⴃ;
			internal bool Ⴗ;
			internal global::DataAccess.FileWriteStream Ⴐ;
		}
	}
}
