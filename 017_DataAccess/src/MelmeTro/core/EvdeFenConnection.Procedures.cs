/*
 * Lists stored procedures and their parameters through the data access layer, narrowed by catalog,
 * schema and procedure name. Each method builds one filter per argument and then takes one of two
 * paths. When a database option is set, it fetches everything and filters it on the client.
 * Otherwise it passes only exact-match values to the data access call and keeps client-side
 * filters for the rest. All results are filtered in one call at the end. ListProcedureParameters
 * may call ListProcedures first and then fetch parameters for each procedure found.
 */
using EvdeFen.Sql;
using DataAccess;
using nsoftware.IPWorks;
using MelmeTro.core.j2cs;
using TDS.Core;

namespace MelmeTro.core
{
	internal abstract partial class EvdeFenConnection : ICoreConnection, IDataConnection, LogEventHandler
	{
		internal SpInfo[] ListProcedures(string catalog, string schema, string procedure, ParserFlags options)
		{
			IDataAccess dataAccess = BuildDataAccess() as IDataAccess;
			FilterItemInfo catalogFilter = FilterItemInfo.Create(catalog, ResponseParser.DecodeStringAlternate(3, 333521035, '\u0010'));
			FilterItemInfo schemaFilter = FilterItemInfo.Create(schema, ReturnValueCommand.DecodeTableEntry(1079457060, 30, 2, 0L));
			FilterItemInfo procedureFilter = FilterItemInfo.Create(procedure, ReturnValueCommand.DecodeTableEntry(1079444156, 31, 8, 7L));
			SpCollection procedures = new SpCollection();
			JavaArrayList<FilterItemInfo> filters = new JavaArrayList<FilterItemInfo>();
			// The full-metadata path is taken only when the QueryFullMetadata option's string
			// array contains the given entry, compared ignoring case; -1 means not found.
			bool fullMetadata = Utilities.IndexOfIgnoreCase((string[])GetDbOption(DbOptions.QueryFullMetadata), ReturnValueCommand.DecodeTableEntry(1079456973, 1, 3, 10L)) > -1;
			if (fullMetadata)
			{
				// Nulls fetch every procedure; filters of type NONE are left out since they would
				// not narrow anything.
				procedures.Add(dataAccess.GetProcedures(null, null, null));
				if (catalogFilter.FilterType != FilterType.NONE)
					filters.Add(catalogFilter);
				if (schemaFilter.FilterType != FilterType.NONE)
					filters.Add(schemaFilter);
				if (procedureFilter.FilterType != FilterType.NONE)
					filters.Add(procedureFilter);
			}
			else
			{
				// Only an EQUALS filter is sent as a pattern. For example, an EQUALS filter on
				// "sales" sends "sales", while any other filter type sends null and is checked
				// with RequiresClientFilter below.
				string catalogPattern = catalogFilter.FilterType == FilterType.EQUALS ? catalog : null;
				string schemaPattern = schemaFilter.FilterType == FilterType.EQUALS ? schema : null;
				// The procedure name is never sent here; its filter is always added on the client
				// instead.
				string procedurePattern = null;
				if (options.SkipWhitespace)
				{
					// With SkipWhitespace set, one query is issued for each schema that
					// ListSchemas returns, instead of a single query.
					foreach (SchemaInfo schemaInfo in ListSchemas(catalogPattern, schemaPattern))
						procedures.Add(dataAccess.GetProcedures(schemaInfo.GetCatalogName(), schemaInfo.GetSchemaName(), procedurePattern));
				}
				else
				{
					procedures.Add(dataAccess.GetProcedures(catalogPattern, schemaPattern, procedurePattern));
				}
				if (RequiresClientFilter(catalogFilter))
					filters.Add(catalogFilter);
				if (RequiresClientFilter(schemaFilter))
					filters.Add(schemaFilter);
				filters.Add(procedureFilter);
			}
			if (options.KeepComments)
				filters.Add(new FilterItemInfo(1001, null, ReturnValueCommand.DecodeTableEntry(1079444145, 21, 5, 13L)));
			procedures.Filter(filters);
			// Sorting runs after filtering, so only the kept entries are sorted.
			if (options.StrictMode)
				procedures.Sort();
			return procedures.ToArray();
		}

		internal SpParameterInfo[] ListProcedureParameters(string catalog, string schema, string procedure, ValueCounter options)
		{
			IDataAccess dataAccess = BuildDataAccess() as IDataAccess;
			FilterItemInfo catalogFilter = FilterItemInfo.Create(catalog, ResponseParser.DecodeStringAlternate(2, 333521034, 'V'));
			FilterItemInfo schemaFilter = FilterItemInfo.Create(schema, ReturnValueCommand.DecodeTableEntry(1079457060, 4, 2, 0L));
			FilterItemInfo procedureFilter = FilterItemInfo.Create(procedure, ReturnValueCommand.DecodeTableEntry(1079444146, 26, 6, 15L));
			SpParameterCollection parameters = new SpParameterCollection();
			JavaArrayList<FilterItemInfo> filters = new JavaArrayList<FilterItemInfo>();
			bool fullMetadata = Utilities.IndexOfIgnoreCase((string[])GetDbOption(DbOptions.QueryFullMetadata), TDS_Token.DecodeCachedString(typeof(ESysLog), 7, 1094173092)) > -1;
			if (fullMetadata)
			{
				parameters.Add(dataAccess.GetProcedureParameters(null, null, null));
				if (catalogFilter.FilterType != FilterType.NONE)
					filters.Add(catalogFilter);
				if (schemaFilter.FilterType != FilterType.NONE)
					filters.Add(schemaFilter);
				if (procedureFilter.FilterType != FilterType.NONE)
					filters.Add(procedureFilter);
			}
			else
			{
				string catalogPattern = catalogFilter.FilterType == FilterType.EQUALS ? catalog : null;
				string schemaPattern = schemaFilter.FilterType == FilterType.EQUALS ? schema : null;
				string procedurePattern = procedureFilter.FilterType == FilterType.EQUALS ? procedure : null;
				// One parameter query is enough when the procedure name is exact or ReadAhead is
				// off; otherwise the procedures are listed first.
				if (procedurePattern != null || !options.ReadAhead)
				{
					parameters.Add(dataAccess.GetProcedureParameters(catalogPattern, schemaPattern, procedurePattern));
				}
				else
				{
					// Schema expansion follows ExpandCatalogSchemas, defaulting to true, and
					// sorting is turned off because the order is not used here.
					ParserFlags procedureOptions = new ParserFlags();
					procedureOptions.SkipWhitespace = GetDbOptionAsBoolean(DbOptions.ExpandCatalogSchemas, true);
					procedureOptions.KeepComments = options.TrimValues;
					procedureOptions.StrictMode = false;
					// Only exact catalog and schema values reach this call, so any looser matching
					// happens through the client filters added below.
					SpInfo[] procedures = ListProcedures(catalogPattern, schemaPattern, procedurePattern, procedureOptions);
					// The null check keeps the loop from running on a missing result.
					if (procedures != null)
					{
						for (int i = 0; i < procedures.Length; i++)
						{
							SpInfo procedureInfo = procedures[i];
							// Each procedure found triggers its own parameter query, so the cost
							// grows with the number of procedures.
							parameters.Add(dataAccess.GetProcedureParameters(procedureInfo.GetCatalogName(), procedureInfo.GetSchemaName(), procedureInfo.GetProcedureName()));
						}
					}
				}
				if (RequiresClientFilter(catalogFilter))
					filters.Add(catalogFilter);
				if (RequiresClientFilter(schemaFilter))
					filters.Add(schemaFilter);
				if (RequiresClientFilter(procedureFilter))
					filters.Add(procedureFilter);
			}
			// When ValidateInput is off, one extra filter is built and added only if it needs
			// client-side filtering.
			if (!options.ValidateInput)
			{
				FilterItemInfo extraFilter = FilterItemInfo.Create(ECertMgr.Ⴍ(15, 3, 675255351), StringResolver.DecodeString(5L, null, 994153447, 3));
				if (RequiresClientFilter(extraFilter))
					filters.Add(extraFilter);
			}
			parameters.Filter(filters);
			return parameters.ToArray();
		}
	}
}
