using EvdeFen.Sql;
using DataAccess;

namespace MelmeTro.core
{
	/// <summary>
	/// The metadata listings as collections, for the metadata contexts and the statements: 015's
	/// ConnectionBase FindTables, FindViews, FindProcedures, FindProcedureParameters and
	/// FindIndexes over this connection's listings, with the same options.
	/// </summary>
	internal abstract partial class EvdeFenConnection
	{
		internal TableCollection GetTableCollection(string catalog, string schema, string table)
		{
			return new TableCollection(ListFilteredTables(catalog, schema, table, FindListing(), null));
		}

		internal TableCollection GetViewCollection(string catalog, string schema, string view)
		{
			return new TableCollection(ListFilteredViews(catalog, schema, view, FindListing()));
		}

		/// <summary>
		/// The tables of the given types, listed with the caller's options.
		/// </summary>
		internal TableCollection GetTables(string catalog, string schema, string table, string[] types, ConnectionFlags flags)
		{
			return new TableCollection(ListFilteredTables(catalog, schema, table, flags, types));
		}

		/// <summary>
		/// With a table type extension the provider reports views under its own view types, so
		/// the views come with the tables when the types asked for name one of them (or none is
		/// named).
		/// </summary>
		internal TableCollection GetTablesWithTypeExtension(string catalog, string schema, string table, string[] types, ConnectionFlags flags)
		{
			TableCollection tables = GetTables(catalog, schema, table, types, flags);
			ITableTypeExtension extension = (ITableTypeExtension)GetDbOption(DbOptions.CustomizedTableTypeExtension);
			string[] viewTypes = extension.GetViewTypes();
			bool withViews = types == null;
			for (int i = 0; !withViews && viewTypes != null && i < viewTypes.Length; i++)
				withViews = Utilities.IndexOfIgnoreCase(types, viewTypes[i]) > -1;
			if (withViews)
				tables.Add(ListFilteredViews(catalog, schema, table, flags));
			if (flags.AllowRetry)
				tables.Sort();
			return tables;
		}

		internal SpCollection GetProcedureCollection(string catalog, string schema, string procedure)
		{
			return GetProcedures(catalog, schema, procedure, false);
		}

		/// <summary>
		/// 015's FindProceduresDetailed: the system procedures are kept only when includeSystem is
		/// set.
		/// </summary>
		internal SpCollection GetProcedures(string catalog, string schema, string procedure, bool includeSystem)
		{
			ParserFlags options = new ParserFlags();
			options.SkipWhitespace = false;
			options.KeepComments = !includeSystem;
			options.StrictMode = GetDbOptionAsBoolean(DbOptions.SortProcedures, true);
			return new SpCollection(ListProcedures(catalog, schema, procedure, options));
		}

		internal SpParameterCollection GetProcedureParameterCollection(string catalog, string schema, string procedure)
		{
			ValueCounter options = new ValueCounter();
			options.ReadAhead = true;
			options.TrimValues = true;
			return new SpParameterCollection(ListProcedureParameters(catalog, schema, procedure, options));
		}

		/// <summary>
		/// The indexes the chain reports for the table, sorted; the caller filters patterns.
		/// </summary>
		internal IndexCollection GetIndexCollection(string catalog, string schema, string table)
		{
			IndexCollection indexes = new IndexCollection(BuildDataAccess().GetIndexes(catalog, schema, table));
			indexes.Sort();
			return indexes;
		}

		/// <summary>
		/// The options of 015's FindTables: one source query per schema when catalog schemas are
		/// expanded, the system objects kept out, sorted unless SortTables is off.
		/// </summary>
		private ConnectionFlags FindListing()
		{
			ConnectionFlags flags = new ConnectionFlags();
			flags.UseCache = GetDbOptionAsBoolean(DbOptions.ExpandCatalogSchemas, true);
			flags.UseEncryption = false;
			flags.AllowRetry = GetDbOptionAsBoolean(DbOptions.SortTables, true);
			return flags;
		}
	}
}
