using EvdeFen.Sql;

namespace MelmeTro.core
{
	/// <summary>
	/// A statement's result read through another result, each selected column mapped to its
	/// position there: 015's PagedResultWrapper (whose errors it reports as WrapperResultSet) under
	/// 017's names. A subclass fills _identifiers in BuildIdentifiers, as 015's CachedResultSet fills
	/// the column mappings.
	/// </summary>
	internal class WrapperResultSet : App.Messaging.PagedResultWrapper
	{
		protected internal ColumnIdentifier[] _identifiers;

		public WrapperResultSet(IResultSet source, SqlStatement stmt, EvdeFenConnection conn, bool useAliasNames)
			: base(source, stmt, conn, useAliasNames)
		{
		}

		protected internal SqlStatement _stmt
		{
			get { return statement; }
		}

		protected internal virtual void BuildIdentifiers()
		{
			base.BuildColumnMappings();
		}

		protected internal override void BuildColumnMappings()
		{
			BuildIdentifiers();
			if (_identifiers == null)
				return;
			columnMappings = new ColumnMapping[_identifiers.Length];
			for (int i = 0; i < _identifiers.Length; i++)
				columnMappings[i] = new ColumnMapping(_identifiers[i].Index, _identifiers[i].Name);
		}

		/// <summary>A selected column's position in the source (-1: none) and name.</summary>
		protected internal sealed class ColumnIdentifier
		{
			internal readonly int Index;
			internal readonly string Name;

			public ColumnIdentifier(int index, string name)
			{
				Index = index;
				Name = name;
			}
		}
	}
}
