/*
 * Builds tabular metadata results for a TDS server: a listing of tables and views, an empty
 * result, and a listing of columns. Each builder reads its arguments from the request parameters,
 * case-insensitively by name or by position when unnamed. It then fills a row vector from the data
 * source and wraps it with a fixed column layout in a TdsResultSet. Data-source failures surface
 * as protocol errors with code 20.
 */
using System;
using EvdeFen.Sql;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using TDS.Core;

namespace DataAccess
{
	internal sealed partial class MetadataBuilder
	{
		/// <summary>
		/// Lists the tables and views that match a table-name pattern, an optional schema and an
		/// optional type, searching schema by schema.
		/// </summary>
		public static ITDSResult BuildTableResult(DaemonDataSource dataSource, TDS_ParameterData[] parameters, SqlTable table, bool detailed)
		{
			object columns = ColumnCatalog.BuildResultColumns(ColumnCatalog.ColumnSetSeven, null);
			JavaVector rows = new JavaVector();
			string tableName = null;
			string schemaName = null;
			string tableType = null;
			// A named parameter only fills the slot whose name it matches, and unnamed ones fill
			// slots by position 0, 1 and 2. If two parameters target one slot, the later one wins.
			for (int i = 0; i < parameters.Length; i++)
			{
				string paramName = parameters[i].ParamName;
				if (!Utilities.IsNullOrEmpty(paramName))
				{
					if (Converter.GetEqualsIgnoreCase(paramName, ConfigText35))
					{
						tableName = (string)parameters[i].Value;
					}
					else if (Converter.GetEqualsIgnoreCase(paramName, ConfigText36))
					{
						schemaName = (string)parameters[i].Value;
					}
					else if (Converter.GetEqualsIgnoreCase(paramName, CatalogParamName))
					{
						tableType = (string)parameters[i].Value;
					}
				}
				else if (i == 0)
				{
					tableName = (string)parameters[i].Value;
				}
				else if (i == 1)
				{
					schemaName = (string)parameters[i].Value;
				}
				else if (i == 2)
				{
					tableType = (string)parameters[i].Value;
				}
			}
			// The table name is required and is checked before the data source is touched.
			if (Utilities.IsNullOrEmpty(tableName))
			{
				throw new TDSProtocolException(20, TDSErrors.GetErrExpectParameterMissed(ConfigText34, ConfigText35));
			}
			try
			{
				JavaVector tableRows = new JavaVector();
				JavaVector viewRows = new JavaVector();
				SchemaInfo[] schemas = dataSource.GetSchemas(null) as SchemaInfo[];
				// With no type given both kinds are listed. The view comparison runs only when the
				// type is not the table type, so a type matching neither string gives an empty
				// result.
				bool includeTables = tableType == null
					|| Converter.GetEqualsIgnoreCase(tableType, ResponseParser.DecodeStringAlternate(1, 333521331, '¸'));
				bool includeViews = tableType == null
					|| (!includeTables && Converter.GetEqualsIgnoreCase(tableType, TDS_Token.DecodeCachedString(typeof(BlockAsymmetricAlgorithm), 4, 1094124475)));
				if (includeTables || includeViews)
				{
					for (int i = 0; i < schemas.Length; i++)
					{
						SchemaInfo schema = schemas[i];
						// An empty schema name searches every schema, using each schema's own name
						// as the filter. Otherwise only the schema equal to it, ignoring case, is
						// searched.
						string schemaFilter = schemaName;
						if (Utilities.IsNullOrEmpty(schemaFilter))
						{
							schemaFilter = schema.GetSchemaName();
						}
						else if (!Utilities.EqualIgnoreCase(schemaFilter, schema.GetSchemaName()))
						{
							continue;
						}
						NameParts nameParts = NameParts.Parse(tableName);
						if (includeTables)
						{
							TableCollection tables = new TableCollection(dataSource.GetTables(null, schema.GetSchemaName()));
							// Position 0 means the parsed name applies no filter, so every table
							// in the schema is kept.
							if (nameParts.Position != 0)
							{
								tables.Filter(nameParts.Position, nameParts.Text);
							}
							// Only this schema's tables are lost on failure; the loop goes on to
							// the remaining schemas.
							try
							{
								tableRows.AddAll(BuildTableVectorFromSqlTable(tables, schemaFilter, table, detailed) as JavaVector);
							}
							catch (Exception)
							{
								// a schema whose tables cannot be described is skipped
							}
						}
						if (includeViews)
						{
							TableCollection views = new TableCollection(dataSource.GetViews(null, schema.GetSchemaName()));
							if (nameParts.Position != 0)
							{
								views.Filter(nameParts.Position, nameParts.Text);
							}
							try
							{
								viewRows.AddAll(BuildTableVectorFromSqlTable(views, schemaFilter, table, detailed) as JavaVector);
							}
							catch (Exception)
							{
								// a schema whose views cannot be described is skipped
							}
						}
					}
				}
				// Views are placed before tables in the final rows.
				rows.AddAll(viewRows);
				rows.AddAll(tableRows);
			}
			catch (Exception ex)
			{
				throw new TDSProtocolException(20, ProtocolException.FormatException(ex));
			}
			object result = new TdsResultSet((JavaVector)columns, rows);
			return result as ITDSResult;
		}

		/// <summary>
		/// Returns a result with the eighth column layout and no rows.
		/// </summary>
		public static ITDSResult CreateEmptyResult2()
		{
			object columns = ColumnCatalog.BuildResultColumns(ColumnCatalog.ColumnSetEight, null);
			object result = new TdsResultSet((JavaVector)columns, new JavaVector());
			return result as ITDSResult;
		}

		/// <summary>
		/// Lists the columns of one table, using the same name-or-position parameter scheme with
		/// two slots. The catalog comes from the supplied table rather than from a parameter.
		/// </summary>
		public static ITDSResult BuildColumnResult(DaemonDataSource dataSource, TDS_COLLATION collation, TDS_ParameterData[] parameters, SqlTable table)
		{
			object columns = ColumnCatalog.BuildResultColumns(ColumnCatalog.ColumnSetNine, null);
			object rows = new JavaVector();
			string tableName = null;
			string schemaName = null;
			for (int i = 0; i < parameters.Length; i++)
			{
				string paramName = parameters[i].ParamName;
				if (!Utilities.IsNullOrEmpty(paramName))
				{
					if (Converter.GetEqualsIgnoreCase(paramName, ConfigText41))
					{
						tableName = (string)parameters[i].Value;
					}
					else if (Converter.GetEqualsIgnoreCase(paramName, ConfigText42))
					{
						schemaName = (string)parameters[i].Value;
					}
				}
				else if (i == 0)
				{
					tableName = (string)parameters[i].Value;
				}
				else if (i == 1)
				{
					schemaName = (string)parameters[i].Value;
				}
			}
			if (Utilities.IsNullOrEmpty(tableName))
			{
				throw new TDSProtocolException(20, TDSErrors.GetErrExpectParameterMissed(ColumnParamErrorName, ConfigText41));
			}
			try
			{
				// Row building is delegated entirely to BuildColumnMetadata, and any failure there
				// becomes a protocol error.
				rows = BuildColumnMetadata(tableName, table.GetCatalog(), schemaName, dataSource, collation);
			}
			catch (Exception ex)
			{
				throw new TDSProtocolException(20, ProtocolException.FormatException(ex));
			}
			object result = new TdsResultSet((JavaVector)columns, rows as JavaVector);
			return result as ITDSResult;
		}
	}
}
