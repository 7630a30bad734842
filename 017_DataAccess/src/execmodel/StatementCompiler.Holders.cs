namespace execmodel
{
	internal partial class StatementCompiler
	{
		/// <summary>
		/// The alias map of a compilation (BackMap: a source table's alias to its scopes), which
		/// ScopePropagation looks its sources up in; empty until a compilation fills it.
		/// </summary>
		internal sealed class AliasCache
		{
			internal MelmeTro.core.j2cs.JavaHashtable BackMap;
		}
	}
}
