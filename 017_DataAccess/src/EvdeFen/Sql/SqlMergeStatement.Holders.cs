namespace EvdeFen.Sql
{
	partial class SqlMergeStatement
	{
		/// <summary>
		/// ConnectionSettings9's definition parts: value, extended properties, required and hidden.
		/// </summary>
		internal sealed class br
		{
			internal string Ⴗ;

			internal string Ⴍ;

			internal bool Ⴀ;

			internal bool Ⴐ;
		}
	}
}
