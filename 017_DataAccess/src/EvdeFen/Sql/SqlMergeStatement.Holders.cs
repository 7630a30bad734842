namespace EvdeFen.Sql
{
	partial class SqlMergeStatement
	{
		/// <summary>
		/// ConnectionSettings9's definition parts: value, extended properties, required and hidden.
		/// </summary>
		internal sealed class DefinitionDetails
		{
			internal string Value;

			internal string ExtendedProperties;

			internal bool Required;

			internal bool Hidden;
		}
	}
}
