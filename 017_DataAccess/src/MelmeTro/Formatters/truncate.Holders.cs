namespace MelmeTro.Formatters
{
	/// <summary>
	/// The formatter truncate exists nowhere; its holder piece stands, nested as ReplicateStatement's
	/// table step names it.
	/// </summary>
	public partial class truncate
	{
		/// <summary>
		/// The source table's columns a REPLICATE table step reloads on every reset.
		/// </summary>
		internal sealed class ReplicateColumns
		{
			internal MelmeTro.core.ColumnCollection Columns;
		}
	}
}
