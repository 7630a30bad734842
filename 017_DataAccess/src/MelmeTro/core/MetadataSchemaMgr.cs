using System.Collections;
using App.Messaging;
using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	/// <summary>
	/// Works out the column metadata of a parsed statement from the columns of the tables it names:
	/// 015's SqlMetadataVisitor under 017's name, over 017's formula resolver and table columns.
	/// </summary>
	internal sealed partial class MetadataSchemaMgr : SqlMetadataVisitor
	{
		public MetadataSchemaMgr(IDataConnection connection, IFormulaResolver resolver, string catalog, string schema, string table, JavaHashtable<string, ColumnCollection> schemas)
			: base(connection, new ResolverFormulas(resolver), catalog, schema, table, ToColumnMap(schemas))
		{
		}

		/// <summary>
		/// 017's table columns (a ColumnCollection by table key) as 015's column map; none stays none.
		/// </summary>
		internal static KeyValueMap<string, ColumnInfoCollection> ToColumnMap(Hashtable schemas)
		{
			if (schemas == null)
			{
				return null;
			}
			KeyValueMap<string, ColumnInfoCollection> columnMap = new KeyValueMap<string, ColumnInfoCollection>();
			foreach (DictionaryEntry entry in schemas)
			{
				columnMap[(string)entry.Key] = new ColumnInfoCollection(((ColumnCollection)entry.Value).ToArray());
			}
			return columnMap;
		}

		/// <summary>
		/// The prepared formulas and constants of 017's resolver, as the visitor asks for them.
		/// </summary>
		private sealed class ResolverFormulas : IFormulaFactory
		{
			private readonly IFormulaResolver resolver;

			public ResolverFormulas(IFormulaResolver resolver)
			{
				this.resolver = resolver;
			}

			public IFormula CreateFormula(string text)
			{
				return resolver.GetPreparedFunction(text);
			}

			public SqlValue CreateValue(string text)
			{
				return resolver.GetPreparedConstants(text);
			}
		}
	}
}
