/*
 * Lists a connection's tables or views, narrowed by catalog, schema and name patterns, and
 * optionally sorted. Each method builds a data-access object and wraps each pattern in a
 * FilterItemInfo. It then either passes some patterns to the source or, when the QueryFullMetadata
 * option lists a given entry, fetches everything unfiltered. Filters the source did not apply are
 * collected and run through TableCollection.Filter before the result is turned into an array. Only
 * the table listing can hand its extra string array to an IColumnMetadataSource.
 */
using System;
using EvdeFen.Sql;
using MelmeTro.core.j2cs;
using DataAccess;

namespace MelmeTro.core
{
	internal abstract partial class EvdeFenConnection : ICoreConnection, IDataConnection, LogEventHandler
	{
		/// <summary>
		/// A_0, A_1 and A_2 act as catalog, schema and table patterns, matching how they are passed
		/// to ListSchemas and GetTables.
		/// </summary>
		internal TableInfo[] ListFilteredTables(string A_0, string A_1, string A_2, ConnectionFlags A_3, string[] A_4)
		{
			object obj = BuildDataAccess();
			object value = FilterItemInfo.Create(A_0, ResponseParser.DecodeStringAlternate(1, 333521033, '\u0017'));
			object value2 = FilterItemInfo.Create(A_1, ReturnValueCommand.DecodeTableEntry(1079457063, 17, 1, 1L));
			object value3 = FilterItemInfo.Create(A_2, MIMEPart.Ⴃ(null, 3, 'Ñ', 278969628));
			TableCollection tableCollection = new TableCollection();
			JavaArrayList<FilterItemInfo> javaArrayList = new JavaArrayList<FilterItemInfo>();
			// A result of -1 means the option lacks the entry, so the source is asked for narrowed
			// results instead of a full listing.
			if (Utilities.IndexOfIgnoreCase((string[])GetDbOption(DbOptions.QueryFullMetadata), nsoftware.IPWorks.ECertMgr.Ⴍ(9, 6, 675253983)) <= -1)
			{
				// Only patterns whose FilterType is 1 reach the source; any other kind is sent as
				// null and left to client filtering.
				object value4 = (((FilterItemInfo)value).FilterType != 1) ? null : A_0;
				object value5 = (((FilterItemInfo)value2).FilterType != 1) ? null : A_1;
				// The table pattern is sent only when the provider configuration enables
				// SupportsMetadataTableExactFilter, which defaults to false.
				object value6 = (!ProviderOptions.Configurations.GetConfigAsBoolean(DbOptions.SupportsMetadataTableExactFilter, false)) ? null : (((FilterItemInfo)value3).FilterType != 1) ? null : A_2;
				// With UseCache, matching schemas are listed first and tables are fetched once per
				// schema, so one call becomes N calls for N schemas.
				if (A_3.UseCache)
				{
					object obj2 = ListSchemas((string)value4, (string)value5);
					foreach (SchemaInfo item in (JavaArrayList<SchemaInfo>)obj2)
					{
						// Sources implementing IColumnMetadataSource also receive A_4; plain
						// IDataAccess sources do not.
						if (obj is IColumnMetadataSource)
						{
							tableCollection.Add(((IColumnMetadataSource)obj).GetTables(item.GetCatalogName(), item.GetSchemaName(), (string)value6, A_4));
						}
						else
						{
							tableCollection.Add(((IDataAccess)obj).GetTables(item.GetCatalogName(), item.GetSchemaName(), (string)value6));
						}
					}
				}
				else if (obj is IColumnMetadataSource)
				{
					tableCollection.Add(((IColumnMetadataSource)obj).GetTables((string)value4, (string)value5, (string)value6, A_4));
				}
				else
				{
					tableCollection.Add(((IDataAccess)obj).GetTables((string)value4, (string)value5, (string)value6));
				}
				// RequiresClientFilter decides whether a pattern already sent to the source still
				// has to be checked locally.
				if (RequiresClientFilter((FilterItemInfo)value))
				{
					javaArrayList.Add((FilterItemInfo)value);
				}
				if (RequiresClientFilter((FilterItemInfo)value2))
				{
					javaArrayList.Add((FilterItemInfo)value2);
				}
				// A table pattern that was not sent to the source is always applied on the client.
				if (value6 == null)
				{
					javaArrayList.Add((FilterItemInfo)value3);
				}
			}
			else
			{
				// In full-metadata mode nothing is filtered at the source, so every pattern whose
				// FilterType is not 0 is added for local filtering.
				tableCollection.Add(((IDataAccess)obj).GetTables(null, null, null));
				if (((FilterItemInfo)value).FilterType != 0)
				{
					javaArrayList.Add((FilterItemInfo)value);
				}
				if (((FilterItemInfo)value2).FilterType != 0)
				{
					javaArrayList.Add((FilterItemInfo)value2);
				}
				if (((FilterItemInfo)value3).FilterType != 0)
				{
					javaArrayList.Add((FilterItemInfo)value3);
				}
			}
			if (!A_3.UseEncryption)
			{
				// The type-1001 filter is added only when UseEncryption is false.
				javaArrayList.Add(new FilterItemInfo(1001, null, MIMEPart.Ⴃ(null, 2, 'Ú', 278969629)));
			}
			tableCollection.Filter(javaArrayList);
			// Sorting happens only when AllowRetry is set; otherwise the order comes from the
			// source and the filter.
			if (A_3.AllowRetry)
			{
				tableCollection.Sort();
			}
			return (TableInfo[])((Array)tableCollection.ToArray());
		}

		/// <summary>
		/// Follows the same steps as ListFilteredTables, but fetches views through IDataAccess only
		/// and takes no extra string array.
		/// </summary>
		internal TableInfo[] ListFilteredViews(string A_0, string A_1, string A_2, ConnectionFlags A_3)
		{
			object obj = BuildDataAccess();
			object value = FilterItemInfo.Create(A_0, ResponseParser.DecodeStringAlternate(4, 333521036, '*'));
			object value2 = FilterItemInfo.Create(A_1, ReturnValueCommand.DecodeTableEntry(1079457058, 5, 4, 14L));
			object value3 = FilterItemInfo.Create(A_2, MIMEPart.Ⴃ(null, 4, '_', 278969627));
			TableCollection tableCollection = new TableCollection();
			JavaArrayList<FilterItemInfo> javaArrayList = new JavaArrayList<FilterItemInfo>();
			if (Utilities.IndexOfIgnoreCase((string[])GetDbOption(DbOptions.QueryFullMetadata), TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.ITwofishEvents), 6, 1094172377)) <= -1)
			{
				object obj2 = (((FilterItemInfo)value).FilterType != 1) ? null : A_0;
				object value4 = (((FilterItemInfo)value2).FilterType != 1) ? null : A_1;
				object obj3 = (!ProviderOptions.Configurations.GetConfigAsBoolean(DbOptions.SupportsMetadataTableExactFilter, false)) ? null : (((FilterItemInfo)value3).FilterType != 1) ? null : A_2;
				if (A_3.UseCache)
				{
					object obj4 = ListSchemas((string)obj2, (string)value4);
					foreach (SchemaInfo item in (JavaArrayList<SchemaInfo>)obj4)
					{
						// Views are fetched once for each schema that ListSchemas returns.
						tableCollection.Add(((IDataAccess)obj).GetViews(item.GetCatalogName(), item.GetSchemaName(), (string)obj3));
					}
				}
				else
				{
					tableCollection.Add(((IDataAccess)obj).GetViews((string)obj2, (string)value4, (string)obj3));
				}
				if (RequiresClientFilter((FilterItemInfo)value))
				{
					javaArrayList.Add((FilterItemInfo)value);
				}
				if (RequiresClientFilter((FilterItemInfo)value2))
				{
					javaArrayList.Add((FilterItemInfo)value2);
				}
				// A view name pattern that was not sent to the source is always applied on the
				// client.
				if (obj3 == null)
				{
					javaArrayList.Add((FilterItemInfo)value3);
				}
			}
			else
			{
				tableCollection.Add(((IDataAccess)obj).GetViews(null, null, null));
				if (((FilterItemInfo)value).FilterType != 0)
				{
					javaArrayList.Add((FilterItemInfo)value);
				}
				if (((FilterItemInfo)value2).FilterType != 0)
				{
					javaArrayList.Add((FilterItemInfo)value2);
				}
				if (((FilterItemInfo)value3).FilterType != 0)
				{
					javaArrayList.Add((FilterItemInfo)value3);
				}
			}
			if (!A_3.UseEncryption)
			{
				javaArrayList.Add(new FilterItemInfo(1001, null, MIMEPart.Ⴃ(null, 5, '\u007F', 278969626)));
			}
			// All collected filters are applied in one pass over the combined view results.
			tableCollection.Filter(javaArrayList);
			if (A_3.AllowRetry)
			{
				tableCollection.Sort();
			}
			return (TableInfo[])((Array)tableCollection.ToArray());
		}
	}
}
